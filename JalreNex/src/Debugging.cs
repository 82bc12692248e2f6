/*
 * Gathers three static helpers. The first is a key-to-string lookup filled from an equals-style
 * text file. The second is a 35-channel millisecond timer that keeps a count, total, minimum and
 * maximum for each channel. The third chooses a language folder.
 * ApplicationConfigStrings.ReadInValues must run before Get, because only that call sorts the
 * table Get binary-searches. PerformanceStats keeps its figures in parallel arrays indexed by
 * channel, and channel 0 is the shared mark that RecordRelativeTime measures from.
 * LanguageObjects.Init must run before GetObjectLocation, SetLanguage or InitLocaleID, since it
 * fills the option list and picks the current index they use.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace JalreNex
{
  //**********************************
  public class ApplicationConfigStrings
      //**********************************
  {
    /// <summary>
    /// The table has a fixed 130 slots, which ReadInValues fills in file order starting at slot 0.
    /// </summary>
    static ApplicationConfigStrings()
    //******************************
    {
      m_nNextIndex = 0;

      m_aMembers = new ConfigMember[130];
    }
    //****************************************************
    public static void ReadInValues(string strFileName)
    //****************************************************
    {
      // Each non-empty line gives a token and a result string; the token becomes the key and the
      // trimmed result its value. Calling this again appends after the entries already held and
      // sorts the whole table again.
      CommaFileReader cfr = new CommaFileReader(CommaFileReader.FileType.Equals, strFileName);
      using (cfr)
      {
        string strToken;
        string[] strNum;
        string strResult;

        while (cfr.Peek() >= 0)
        {
          cfr.ReadStringParameters(out strToken, out strNum, out strResult);
          if (strToken == null)  // Empty Lines.
          {
            continue;
          }
          // This is reached only when another non-empty line arrives with all 130 slots used, so a
          // file of exactly 130 entries loads and the 131st throws.
          if (m_nNextIndex == m_aMembers.Length)
          {
            throw new Exception("Make the ApplicationConfigStrings array bigger.");
          }
          strResult = strResult.Trim();
          m_aMembers[m_nNextIndex] = new ConfigMember(strToken, strResult);
          ++m_nNextIndex;
        }
      }

      // Get depends on this order, since BinarySearch uses the same ConfigMember.CompareTo. Slots
      // past m_nNextIndex are still null and are sorted along with the entries.
      Array.Sort(m_aMembers);  // Prepare for the Lookup Function.
    }
    //*************************************
    public static string Get(string strIndex)
      //**************************************
    {
      // The probe carries only the key, and its null result is never read. An absent key gives a
      // negative index and so null; when a key appears twice, which entry is found depends on the
      // search.
      ConfigMember cm = new ConfigMember(strIndex, null);
      int n = Array.BinarySearch(m_aMembers, cm);
      if (n < 0)
        return null;

      return m_aMembers[n].m_strResult;
    }
    //*****************************
    class ConfigMember : IComparable
      //******************************
    {
      public ConfigMember(string strIndex, string strResult)
        //*******************************************
      {
        m_strIndex = strIndex;
        m_strResult = strResult;
      }
      /// <summary>
      /// Orders by key with string.CompareTo, a culture-sensitive comparison in which "Key" and
      /// "key" are different keys. Any object that is not a ConfigMember throws.
      /// </summary>
      public int CompareTo(object obj)
        //**************************
      {
        if (obj is ConfigMember)
        {
          ConfigMember value = (ConfigMember)obj;
          return m_strIndex.CompareTo(value.m_strIndex);
        }
        else
          throw new Exception("Object is not ConfigMember.");
      }
      public string m_strIndex;
      public string m_strResult;
    }

    static ConfigMember[] m_aMembers;
    static int m_nNextIndex;
  }

  //**********************************
  public static class PerformanceStats
      //**********************************
  {
    /// <summary>
    /// Every per-channel array below has this length, so valid channels run from 0 to 34.
    /// </summary>
    private const int size = 35;

    /// <summary>
    /// The channels of the scope read; channel 0 is the base of RecordBaseAndDif.
    /// </summary>
    public enum cnst
    {
      Query = 1,
      Transact,
      Processor,
      Draw
    }

    static PerformanceStats()
    //******************************
    {
      // Turns ticks per second into ticks per millisecond, so each elapsed count divided by it is
      // in whole milliseconds. For example, at 10,000,000 ticks per second the divisor is 10,000,
      // and 25,000 ticks report as 2 ms.
      Win32.QueryPerformanceFrequency(out m_frequency);
      m_frequency /= 1000;
    }
    public static void Clear()
      //***************************************
    {
      for (int i = 0; i < PerformanceStats.size; i++)
      {
        // Minimum starts high so the first sample's Math.Min takes that sample; before any Clear
        // the array holds 0 and the minimum stays 0. Resetting the start to 0 makes the next
        // RepeatTime on the channel only set a fresh mark.
        PerformanceStats.m_Min[i] = uint.MaxValue;
        PerformanceStats.m_Total[i] = 0;
        PerformanceStats.m_Max[i] = 0;
        PerformanceStats.m_CurrentStart[i] = 0;
        PerformanceStats.m_Number[i] = 0;
        PerformanceStats.m_LastCalcedValue[i] = 0;
        PerformanceStats.m_anEventCount[i] = 0;
      }
    }
    //*************************************
    public static void Start(int nChan)
      //*************************************
    {
      Win32.QueryPerformanceCounter(out PerformanceStats.m_CurrentStart[nChan]);
    }
    //************************************
    public static void Stop(int nChan)
      //************************************
    {
      ulong endtime;

      Win32.QueryPerformanceCounter(out endtime);
      // Elapsed ticks since this channel's Start, truncated to whole milliseconds, then folded
      // into the last value, count, total, minimum and maximum.
      endtime -= PerformanceStats.m_CurrentStart[nChan];

      endtime /= PerformanceStats.m_frequency;

      PerformanceStats.m_LastCalcedValue[nChan] = endtime;

      PerformanceStats.m_Number[nChan]++;
      PerformanceStats.m_Total[nChan] += endtime;
      PerformanceStats.m_Min[nChan] = Math.Min(PerformanceStats.m_Min[nChan], endtime);
      PerformanceStats.m_Max[nChan] = Math.Max(PerformanceStats.m_Max[nChan], endtime);
    }
    //**************************************
    public static void RepeatTime(int nChan)
      //**************************************
    {
      ulong endtime;

      Win32.QueryPerformanceCounter(out endtime);
      // A zero start means the channel has no earlier mark, so the first call only sets the mark
      // and records nothing.
      if (PerformanceStats.m_CurrentStart[nChan] == 0)
      {
        PerformanceStats.m_CurrentStart[nChan] = endtime;
        return;
      }

      // The time from the Last RepeatTime() is calculated.
      endtime = endtime - PerformanceStats.m_CurrentStart[nChan];
      // Adding the interval back to the old start gives the current counter, so the next call
      // measures from now. With start 1,000 and counter 4,000, the interval is 3,000 ticks and the
      // new start is 4,000.
      PerformanceStats.m_CurrentStart[nChan] = endtime + PerformanceStats.m_CurrentStart[nChan];

      endtime /= PerformanceStats.m_frequency;

      PerformanceStats.m_Number[nChan]++;
      PerformanceStats.m_Total[nChan] += endtime;
      PerformanceStats.m_Min[nChan] = Math.Min(PerformanceStats.m_Min[nChan], endtime);
      PerformanceStats.m_Max[nChan] = Math.Max(PerformanceStats.m_Max[nChan], endtime);
      PerformanceStats.m_LastCalcedValue[nChan] = endtime;
    }
    //*****************************************
    public static void RecordBaseAndDif()
      //***************************************
    {
      // Sets the base mark in channel 0; from the second call on, it also records the gap between
      // successive base marks in channel 0's own statistics.
      RepeatTime(0);
    }
    //***************************************
    public static void RecordRelativeTime(int nChan)
      //***************************************
    {
      // Channel 0 holds the base mark itself, so it cannot also record times relative to that
      // mark.
      if (nChan == 0)
      {
        MessageBox.Show("Error");
        return;
      }
      ulong endtime;

      Win32.QueryPerformanceCounter(out endtime);
      // Measures from channel 0's last mark, not from this channel's own start, and leaves that
      // mark unchanged. Several channels called after one RecordBaseAndDif therefore each get
      // their offset from the same base.
      endtime -= PerformanceStats.m_CurrentStart[0];

      endtime /= PerformanceStats.m_frequency;

      PerformanceStats.m_LastCalcedValue[nChan] = endtime;

      PerformanceStats.m_Number[nChan]++;
      PerformanceStats.m_Total[nChan] += endtime;
      PerformanceStats.m_Min[nChan] = Math.Min(PerformanceStats.m_Min[nChan], endtime);
      PerformanceStats.m_Max[nChan] = Math.Max(PerformanceStats.m_Max[nChan], endtime);
    }
    //**************************************
    public static float GetValue(int nChan)
      //***************************************
    {
      // The latest sample in milliseconds, taken from Stop, RepeatTime or RecordRelativeTime; it
      // is 0 before any sample and after Clear.
      return (float)m_LastCalcedValue[nChan];
    }
    //***************************************
    public static void IncEventCount(int nChan)
      //**************************************
    {
      // Counts events separately from timing samples; only Show and Clear read or reset this
      // count.
      PerformanceStats.m_anEventCount[nChan]++;
    }

    //***************************
    public static void Show()
      //*******************************
    {
      string s = "";
      string[] anStrings = new string[2 * PerformanceStats.size];
      int nNextString = 0;
      for (int i = 0; i < PerformanceStats.size; ++i)
      {

        // The mean divides total by count in integers, so it is truncated: samples of 2 and 3 ms
        // give a mean of 2.
        if (PerformanceStats.m_Number[i] != 0)
        {
          string stmp = string.Format("{0,2} Min:{1,4}ms Mean:{2,4}ms Max:{3,4}ms Number:{4,4} Events:{5,4}\n",
            new Object[] { i, PerformanceStats.m_Min[i], PerformanceStats.m_Total[i] / PerformanceStats.m_Number[i],
            PerformanceStats.m_Max[i], PerformanceStats.m_Number[i], PerformanceStats.m_anEventCount[i]});
          s += stmp;
          anStrings[nNextString++] = stmp;
        }

        // A channel with both timings and events gets this line as well as the one above.
        if (PerformanceStats.m_anEventCount[i] != 0)
        {
          string stmp = i.ToString() + "     Events:" + PerformanceStats.m_anEventCount[i].ToString() + "\n";
          s += stmp;
          anStrings[nNextString++] = stmp;
        }

        // Blank lines after channels 4 and 19 split the list into groups. The dialog receives only
        // anStrings, whose unused trailing slots stay null.
        if (i == 19 || i == 4)
        {
          s += "\n";
          anStrings[nNextString++] = "\n";
        }
      }

      DialogPS d = new DialogPS();
      d.AddStrings(anStrings);
      d.ShowDialog();

    }

    private static ulong[] m_Min = new ulong[PerformanceStats.size];
    private static ulong[] m_Total = new ulong[PerformanceStats.size];
    private static ulong[] m_Max = new ulong[PerformanceStats.size];
    private static ulong[] m_CurrentStart = new ulong[PerformanceStats.size];
    private static ulong[] m_Number = new ulong[PerformanceStats.size];

    private static ulong[] m_LastCalcedValue = new ulong[PerformanceStats.size];
    private static int[] m_anEventCount = new int[PerformanceStats.size];
    private static ulong m_frequency;
  }

  //**********************************
  public static class LanguageObjects
      //**********************************
  {
    //**********************
    static LanguageObjects()
    {
      m_alOptions = new System.Collections.ArrayList();
      // -1 means Init has not yet chosen a language; Init always replaces it with an index into
      // m_alOptions.
      m_nCurrent = -1;
      m_nDefault = 0;
      m_nLocale = 1033;    // US 
      m_bRememberNotSet = false;
    }
    //****************************************************
    public static void Init(string strAppLocation)
      //****************************************************
    {
      // Each subfolder whose name begins with "objects" is one language candidate, described by
      // the Language.txt inside it.
      string[] astrFolders = Directory.GetDirectories(strAppLocation, "objects*");

      string strLanguage = AppDataStore.Get("Language");

      string strReg = @"HKEY_LOCAL_MACHINE\nls\overrides";
      // A folder's Locale value is copied into m_nLocale only when it equals this expected locale.
      uint nExpectedLocale = (uint)Convert.ToInt32(AppDataStore.Get(strReg, "LCID"));

      // Check all folders and find all versions of the language.
      foreach (string strFolder in astrFolders)
      {
        string strLanguageObject = Path.Combine(strFolder, "Language.txt");

        try
        {
          // Read in Language.txt.
          string strLanguage2 = null;
          bool bDefault = false;
          uint nLocale = 1033;
          CommaFileReader cfr = new CommaFileReader(CommaFileReader.FileType.Equals, strLanguageObject);

          using (cfr)
          {
            string strToken;
            string[] strNum;
            string strResult;

            while (cfr.Peek() >= 0)
            {
              cfr.ReadStringParameters(out strToken, out strNum, out strResult);
              if (strToken == null)  // Empty Lines.
              {
                continue;
              }

              // Tokens are matched ignoring case, and each value is taken from the first parameter
              // after the token.
              if (string.Compare(strToken, "Language", true) == 0)
              {
                strLanguage2 = strNum[0];
                // m_alOptions.Count is the index this folder gets if it is added after the read,
                // so a match with the saved name makes it current.
                if (strLanguage == strLanguage2)
                  m_nCurrent = m_alOptions.Count;
              }
              else
                if (string.Compare(strToken, "Default", true) == 0)
                {
                  // Text other than true or false makes bool.Parse throw a FormatException, which
                  // the catch below does not handle, so it leaves Init.
                  bDefault = bool.Parse(strNum[0]);
                  if (bDefault)
                    m_nDefault = m_alOptions.Count;
                }
                else
                  if (string.Compare(strToken, "Locale", true) == 0)
                  {
                    nLocale = (uint)Convert.ToInt32(strNum[0]);
                    if (nExpectedLocale == nLocale)
                      m_nLocale = (uint)Convert.ToInt32(strNum[0]);
                  }
            }
          }

          // A folder becomes an option only if its file named a language; a folder without a
          // Language line is dropped, even if it set Default.
          if (!string.IsNullOrEmpty(strLanguage2))
          {
            Dirs dir = new Dirs(strFolder, strLanguage2, nLocale);
            m_alOptions.Add(dir);

          }
        }
        catch (FileNotFoundException)
        {
          // It is ok, since we just ignore the lack of the Language file.
        }

      }
      // With no usable folder, a single "Config Error" entry points at the plain objects folder,
      // so the current index chosen below is valid.
      if (m_alOptions.Count == 0)
      {
        Dirs dir = new Dirs(Path.Combine(strAppLocation, "objects"), "Config Error", 1033);
        m_alOptions.Add(dir);
        m_nDefault = 0;
      }
      if (m_nCurrent < 0)
      {
        // m_nDefault can point past the list when the folder that set Default was dropped. For
        // example, if one folder is added and a second sets Default true but has no Language line,
        // m_nDefault is 1 while the list holds one entry, so index 0 is used.
        if (m_nDefault < m_alOptions.Count)
          m_nCurrent = m_nDefault;
        else
          m_nCurrent = 0;
        // The start-up question is flagged only when there is a real choice of two or more options
        // and no language has been saved yet.
        if (m_alOptions.Count < 2 ? true : strLanguage != null)
          m_bRememberNotSet = false;
        else
        {
          m_bRememberNotSet = true;
        }
      }
    }
    //*********************************************
    public static string GetObjectLocation(string strFileName)
      //*********************************************
    {
      string strFolder;

      // Init must run first; before it, m_nCurrent is -1 and this indexing throws.
      strFolder = ((Dirs)m_alOptions[m_nCurrent]).m_strSubDir;
      return Path.Combine(strFolder, strFileName);
    }
    //*******************************************
    public static bool SetLanguage(Show nShow)
      //*******************************************
    {
      // The flag is read and cleared together, so ShowIfProblem shows the dialog at most once
      // after Init, while Always ignores the flag.
      bool b = m_bRememberNotSet;
      m_bRememberNotSet = false;   // Just so that it will be one chance top ask at start-up.

      if (nShow == Show.Always)
        b = true;

      if (!b)
        return false;

      DialogAskLanguage levelDialogLanguage = new DialogAskLanguage();

      //Set Choices
      string[] stringarray = new string[m_alOptions.Count];

      int i = 0;
      // Names are listed in m_alOptions order, so the index the dialog returns maps straight back
      // to the same entry.
      foreach (Dirs de in m_alOptions)
      {
        stringarray[i++] = de.m_strLanguage;
      }

      levelDialogLanguage.SetOptions(stringarray);
      levelDialogLanguage.Current = m_nCurrent;

      //If OK, store new settings
      if (levelDialogLanguage.ShowDialog() != DialogResult.OK)
        return false;

      // Only after OK does the choice change, get saved under "Language" for the next Init, and
      // push its locale to the system; the return value reports whether this happened.
      m_nCurrent = levelDialogLanguage.Current;

      AppDataStore.Set("Language", ((Dirs)m_alOptions[m_nCurrent]).m_strLanguage);

      //Tell OS we changed Locale
      Vision.SetUserDefaultLCID(((Dirs)m_alOptions[m_nCurrent]).m_nLocale);

      return true;
    }
    //*****************************
    public static bool ShowLanguageMenu
      //*****************************
    {
      get
      {
        // The menu is offered only when there is a real choice of two or more options.
        if (m_alOptions.Count < 2)
          return false;
        return true;
      }
    }
    public static void InitLocaleID()
    {
      // This is only called at the beginning, or when updating info.
      Vision.SetUserDefaultLCID(((Dirs)m_alOptions[m_nCurrent]).m_nLocale);
    }

    /// <summary>
    /// Entries are stored boxed in m_alOptions, so each cast gives a copy, and editing that copy
    /// would not change the list.
    /// </summary>
    private struct Dirs
    {
      public Dirs(string strSubDir, string strLanguage, uint nLocale)
      {
        m_strSubDir = strSubDir;
        m_strLanguage = strLanguage;
        m_nLocale = nLocale;
      }
      public string m_strSubDir;
      public string m_strLanguage;
      public uint m_nLocale;
    }

    /// <summary>
    /// Yes and BeforeLanguageLoad have the same values as Always and ShowIfProblem, so SetLanguage
    /// treats each pair alike.
    /// </summary>
    public enum Show
    {
      Always,
      ShowIfProblem,
      // The names the callers use.
      Yes = Always,
      BeforeLanguageLoad = ShowIfProblem
    }
    
    /// <summary>
    /// Holds the language options in folder order, or only the fallback entry when none was found;
    /// m_nCurrent and m_nDefault index into it.
    /// </summary>
    private static System.Collections.ArrayList m_alOptions;
    private static int m_nCurrent;
    private static int m_nDefault;
    private static uint m_nLocale;
    private static bool m_bRememberNotSet;
  }
}
