/*
 * Reads and writes named values in the registry under one key path kept in a static field.
 * SetLocation must set that path before the one-argument Get or Set is used. Every exception is
 * swallowed, giving null, 0 or no write.
 */
using System;
using Microsoft.Win32;


namespace JalreNex
{
    #region SystemData
    public class AppDataStore
    {
        private static string m_strRegLoc;

        static AppDataStore()
        {
            m_strRegLoc = null;
        }

        public static void SetLocation(string strRegLoc)
        {
            m_strRegLoc = strRegLoc;
        }

        public static string Get(string strKey)
        {
            try
            {
                return (string)Registry.GetValue(m_strRegLoc, strKey, null);
            }
            catch
            {
                return null;
            }
        }


        public static UInt32 Get(string strRegLoc, string strKey)
        {
            try
            {
                // A DWORD comes back as an int, so the unchecked cast recovers values above
                // int.MaxValue: -1 becomes 4294967295. A missing value converts to 0.
                return unchecked((UInt32)Convert.ToInt32(Registry.GetValue(strRegLoc, strKey, null)));
            }
            catch
            {
                return 0;
            }
        }
        
        public static void Set(string strKey, string strParam)
        {
            try
            {
                Registry.SetValue(m_strRegLoc, strKey, strParam, RegistryValueKind.String);
            }
            catch
            {
            }
        }

    }
    #endregion

}
