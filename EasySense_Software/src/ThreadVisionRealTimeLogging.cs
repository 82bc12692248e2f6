/*
 * Runs one logging session on its own thread. Readings from every mapped channel are written into
 * the shared DS buffers on each timer tick. Intervals under 500 ms use a multimedia timer
 * (timeSetEvent); longer ones use a System.Threading.Timer split into sub-500 ms ticks. An
 * optional analogue trigger samples at 25 ms until the level is met, then switches to the
 * configured interval. ThreadProc starts the timer and blocks on the finish event, which TimerTick
 * sets on a read error or when the sample count is reached. Between slow samples, and only when
 * Vision.CheckDcIn is false, the device is suspended and the tick count is corrected on resume.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Threading;
using CalroVan;
using JalreNex;

namespace EasySense_Software
{
  public class ThreadVisionRealTimeLogging
  {
    /// <summary>
    /// Eight 16-bit fields in the Win32 SYSTEMTIME layout, for the GetSystemTime import.
    /// </summary>
    private struct SYSTEMTIME
    {
      public short wYear;
      public short wMonth;
      public short wDayOfWeek;
      public short wDay;
      public short wHour;
      public short wMinute;
      public short wSecond;
      public short wMilliSeconds;
    }

    public delegate void SuspendDelegate(int SuspendPeriod);

    /// <summary>
    /// Through_Up and Through_Down start at Stage1 (the value must first be on the far side of the
    /// level). Above and Below start at Stage2 (waiting to reach the level). Any other trigger type
    /// starts at Triggered.
    /// </summary>
    enum TriggerState
    {
      Stage1,
      Stage2,
      Triggered,
    }
    private const int WAIT_OBJECT_0					= 0;
    private const uint INFINITE						= 0xFFFFFFFF;
    /// <summary>
    /// In milliseconds. CalcSuspend never suspends when the sample interval is below 10 s.
    /// </summary>
    private const int MIN_SLEEP_INTERSAMPLE         = 10 * 1000;
    /// <summary>
    /// Shortest suspend, in seconds, that is worth doing.
    /// </summary>
    private const int MIN_SUSPEND_TIME              = 3;
    /// <summary>
    /// Time in milliseconds reserved after a suspend before the next sample. CLOCK_SYNC_TIME is
    /// added to it unless the longest sensor settle time exceeds it.
    /// </summary>
    private const int SUSPEND_PROCESS_TIME          = 5000;
    private const int CLOCK_SYNC_TIME               = 1000;
    private const int PRE_SUSPEND_ERROR             = 1000;
    private const int WATCDOG_INTERVAL              = 5000;

    private MainFrame	            m_Parent;
    private System.TimeSpan			m_tsInterval;
    private int						    m_nNumSamplesToTake;
    private bool					      m_bEasyLogging;
    private int						    m_nNumSamplesTaken;

    private int						    m_nInTimer;
    private int						    m_nMissed;

    private AutoResetEvent	    m_eventFinished;
    private bool					    m_bAdjustNextEasyLog;
    private uint					    m_uTimerHandle;
    private Win32TimingFunctions.EVENT_TYPE	m_uTypeEvent;
    private uint					    m_uElapse;
    private uint					    m_uResolution;
    private IntPtr					m_lUserData;
    private Win32TimingFunctions.TIMECALLBACK m_callback;
    private float					    m_fTriggerLevel;
    private InterfaceBase.TriggerOnType		m_nTriggerOn;
    private InterfaceBase.TriggerComparisonType m_nTriggerComparisonAnalogue;
    private int						    m_nTriggerAnalogueChannel;
    private bool					    m_bInTestMode;
    private TriggerState			m_nTriggerState;
    private bool					    m_bTestHigher;
    private System.Threading.Timer	m_timer;
    private TimerCallback			  m_timerCallback;
    private int						    m_nNumCountsPerSample;
    /// <summary>
    /// Shared by both timer paths. On the multimedia path it adds up milliseconds toward the 200 ms
    /// display update. On the threading-timer path it counts ticks toward m_nNumCountsPerSample,
    /// and 0 means a sample was just saved.
    /// </summary>
    private int						    m_nCurrentNumCounts;
    /// <summary>
    /// Static, so MsDateTime can use it without an instance. It is set by CalcMsOffset in each
    /// constructor.
    /// </summary>
    private static int				_MsOffset = 0;
    private bool _SaveData                      = false;
    private bool _SaveTopDisplay                = false;
    private int _TopDisplayNewIndex             = 0;
    private float _CalVal                       = 0;
    private long _ActualElapse                  = 0;

    private DateTime _SuspendTime;
    private DateTime _ResumeTime;

    public SuspendDelegate _CallSuspend;
    private int _SuspendPeriod;
    [DllImport("launchpad.dll", SetLastError = true)]
    public extern static bool lpSuspendFor(int dwSeconds);

    [DllImport("coredll.dll")]
    private extern static IntPtr CreateEvent(int dwReserved1, bool bManualReset, bool bInitialState, string Name);

    [DllImport("coredll.dll", SetLastError = true)]
    static extern IntPtr RequestPowerNotifications(IntPtr messageQueueHandle, int flags);

    [DllImport("coredll.dll", SetLastError = true)]
    extern static bool StopPowerNotifications(IntPtr requestHandle);

    [DllImport("coredll.dll")]
    extern static int WaitForMultipleObjects(uint nCount, IntPtr[] hHandles, int fWaitAll, uint dwMilliseconds);

    [DllImport("coredll.dll", SetLastError = true)]
    static extern int ReadMsgQueue(IntPtr hMsgQ, byte[] lpBuffer, uint cbBufferSize, out uint lpNumberOfBytesRead, uint dwTimeout, out uint pdwFlags);

    [DllImport("coredll.dll", SetLastError = true)]
    static extern int CloseMsgQueue(IntPtr hMsgQ);

    [DllImport("coredll.dll", SetLastError = true)]
    public static extern int GetTickCount();

    [DllImport("coredll.dll", SetLastError = true)]
    extern static void GetSystemTime(ref SYSTEMTIME lpSystemTime);

    private bool _WatchDogRunning               = false;

    private int _MaxSettleTime = 0;
    private int _TimeToSample = 0;

    private int _Channel = 0;

    private System.Threading.Timer _WatchdogTimer;
    private TimerCallback _WatchDogCallback;
    /// <summary>
    /// Every Interval ms, the watchdog calls Vision.lpSystemActivity. It is stopped before a
    /// suspend and restarted in Resume.
    /// </summary>
    private void StartWatchDog(int Interval)
    {
      _WatchDogCallback = new TimerCallback(WatchDog_Tick);
      _WatchdogTimer = new System.Threading.Timer(_WatchDogCallback, null, Interval, Interval);
      _WatchDogRunning = true;
    }

    private void StopWatchDog()
    {
      try
      {
        // Change(-1, -1) disables the timer without disposing it, so StartWatchDog can replace it
        // later.
        _WatchdogTimer.Change(-1, -1);
        _WatchDogRunning = false;
      }
      catch
      {
        _WatchDogRunning = false;
      }
    }

    private void WatchDog_Tick(object StateInfo)
    {
      Vision.lpSystemActivity();
    }

    public ThreadVisionRealTimeLogging(MainFrame parent, System.TimeSpan tsInterval, int nNumSamplesToTake, bool bEasyLog, AutoResetEvent areStop, float fTriggerLevel, InterfaceBase.TriggerOnType nTriggerOn, InterfaceBase.TriggerComparisonType nTriggerComparisonAnalogue, int nTriggerAnalogueChannel, bool bTestMode)
    {
      m_Parent = parent;
      m_tsInterval = tsInterval;
      m_nNumSamplesToTake = nNumSamplesToTake;
      m_bEasyLogging = bEasyLog;

      DS.nLogIn = 0;
      DS.nLogOut = 0;
      DS.nTopDataLastest = 0;
      m_eventFinished = areStop;
      DS.bCommsErrorInLogThread = false;
      m_bAdjustNextEasyLog = false;

      //If bTestMode is true then triggering is not enabled.
      m_bInTestMode = bTestMode;
      m_fTriggerLevel = fTriggerLevel;
      m_nTriggerOn = nTriggerOn;
      m_nTriggerComparisonAnalogue = nTriggerComparisonAnalogue;
      m_nTriggerAnalogueChannel = nTriggerAnalogueChannel;
      // If the comparison type matches none of the four cases, the state keeps its default value,
      // Stage1, and m_bTestHigher stays false.
      if (m_nTriggerOn == InterfaceBase.TriggerOnType.Analogue)
      {
        switch (m_nTriggerComparisonAnalogue)
        {
          case InterfaceBase.TriggerComparisonType.Above:
            m_nTriggerState = TriggerState.Stage2;
            m_bTestHigher = true;
            break;

          case InterfaceBase.TriggerComparisonType.Below:
            m_nTriggerState = TriggerState.Stage2;
            m_bTestHigher = false;
            break;

          case InterfaceBase.TriggerComparisonType.Through_Up:
            m_nTriggerState = TriggerState.Stage1;
            m_bTestHigher = true;
            break;

          case InterfaceBase.TriggerComparisonType.Through_Down:
            m_nTriggerState = TriggerState.Stage1;
            m_bTestHigher = false;
            break;
        }
      }
      else
        m_nTriggerState = TriggerState.Triggered;

      if (m_nTriggerState == TriggerState.Triggered)
      {
        DS.bLoggingTriggered = true;
      }
      else
      {
        DS.bLoggingTriggered = false;
      }

      // Busy-waits for up to one second until the clock second changes.
      CalcMsOffset(out _MsOffset);

      _CallSuspend = new SuspendDelegate(Suspend);

      // Leaves _Channel equal to the channel count. TimerTick reuses the same field as its loop
      // counter.
      for (_Channel = 0; _Channel < DS.nNumberInterfaceSensorsPossible; _Channel++)
      {
        int MaxSettleTime = m_Parent.m_if.GetSettleTime(_Channel);
        if (MaxSettleTime > _MaxSettleTime)
          _MaxSettleTime = MaxSettleTime;
      }

      // Example: a longest settle time of 8000 ms gives 8000. A settle time of 2000 ms, or exactly
      // 5000 ms, gives 5000 + 1000 = 6000.
      if (_MaxSettleTime > SUSPEND_PROCESS_TIME)
        _TimeToSample = _MaxSettleTime;
      else
        _TimeToSample = SUSPEND_PROCESS_TIME + CLOCK_SYNC_TIME;

      m_uTimerHandle = 0;
      m_uTypeEvent = Win32TimingFunctions.EVENT_TYPE.TIME_PERIODIC;
      if (m_nTriggerState == TriggerState.Triggered)
      {
        //Sample at the normal rate
        m_uElapse = (uint)(m_tsInterval.Ticks / System.TimeSpan.TicksPerMillisecond);
      }
      else
      {
        //Sample at a 40Hz rate until triggered.
        m_uElapse = (uint)(25);
      }
      //Set resolution to 1ms
      m_uResolution = 1;
      m_lUserData = IntPtr.Zero;
      m_callback = new Win32TimingFunctions.TIMECALLBACK(TIMECALLBACK_SendMessage);

      m_timerCallback = new TimerCallback(ThreadTimerCallback);
      // Created stopped. StartTimer arms it only when m_uElapse is 500 ms or more.
      m_timer = new System.Threading.Timer(m_timerCallback, null, Timeout.Infinite, Timeout.Infinite);

      StartWatchDog(WATCDOG_INTERVAL);
    }

    public void ThreadProc()
    {
      m_nNumSamplesTaken = 0;
      m_nInTimer = 0;
      m_nMissed = 0;

      System.GC.Collect();

      StartTimer();

      // Runs outside any timer callback so that a sample is saved at time zero. The timer's first
      // tick comes one period later.
      TimerTick(true, true);	//Takes first sample when manual 'Log' button is pressed

      // Blocks until TimerTick sets the event (on a read error, or when a fixed-count session
      // completes) or the caller sets it.
      m_eventFinished.WaitOne();

      // Runs while m_uElapse still holds its final value, so it kills the multimedia timer only if
      // that timer is in use.
      StopTimer();
      m_timer.Dispose();
      StopWatchDog();
      _WatchdogTimer.Dispose();
      System.GC.Collect();
    }

    private void TIMECALLBACK_SendMessage(uint wTimerID, uint msg, uint dwUser, uint dw1, uint dw2)
    {
      // Example: at a 25 ms elapse, the 8th tick reaches 200 and publishes to the top display. At
      // 100 ms this happens every 2nd tick. Every tick on this path saves log data.
      m_nCurrentNumCounts += (int)m_uElapse;

      if (m_nCurrentNumCounts >= 200)
      {
        m_nCurrentNumCounts = 0;
        _SaveTopDisplay = true;
      }
      else
      {
        _SaveTopDisplay = false;
      }
      TimerTick(true, _SaveTopDisplay);
    }

    private void ThreadTimerCallback(object stateInfo)
    {
      m_nCurrentNumCounts++;

      // Example: an interval of 1200 ms gives 2 ticks of 600 ms, so every 2nd tick saves a log
      // sample. The top display is updated on every tick.
      if (m_nCurrentNumCounts >= m_nNumCountsPerSample)
      {
        m_nCurrentNumCounts = 0;
        _SaveData = true;
      }
      else
      {
        _SaveData = false;
      }
      TimerTick(_SaveData, true);
      // Checked right after a saving tick, when the counter is back to 0. Suspend blocks in
      // lpSuspendFor until the device wakes, and then Resume turns the sensor rails back on and
      // rearms the timers.
      if (CalcSuspend(out _SuspendPeriod))
      {
        if(_WatchDogRunning)
          StopWatchDog();
        m_Parent.m_if.SensorRailsOff();
        Suspend(_SuspendPeriod);
        Resume();
      }
    }

    private void TimerTick(bool bSaveData, bool bSaveTopDisplay)
    {
      // Re-entry guard. If a previous tick still holds the flag, this tick is skipped and counted
      // in m_nMissed. Every path leaves through Done, which clears the flag.
      if (Interlocked.Exchange(ref m_nInTimer, 1) != 0)
        m_nMissed++;
      else 
      {
        // Get data from Vision
        if (!m_Parent.m_if.ReadAllChannels())
        {
          DS.bCommsErrorInLogThread = true;
          m_eventFinished.Set();
        }
        else
        {
          // If we are too far up in the ring sequenceial buffer must reset index
          _TopDisplayNewIndex = DS.nTopDataLastest + 1;
          // The top display uses a 16-row ring (rows 0..15).
          if (_TopDisplayNewIndex == 16)
            _TopDisplayNewIndex = 0;

          //Save data locally - for max speed do not call a function
          for(_Channel=0; _Channel<DS.nNumberInterfaceSensorsPossible; _Channel++)
          {
            if (DS.anChannelMap[_Channel] >= 0)
            {
              if (!m_Parent.m_if.GetAnalogueCalibratedValue(_Channel, out _CalVal))
              {
                DS.bCommsErrorInLogThread = true;
                m_eventFinished.Set();
                goto Done;
              }

              // The row at DS.nLogIn is overwritten on every tick. It becomes a kept sample only
              // when the index advances below. Before triggering, the index stays at 0, so row 0
              // holds the latest reading that TestTrigger reads.
              DS.afLogData[DS.nLogIn, _Channel] = _CalVal;
              DS.afTopData[_TopDisplayNewIndex, _Channel] = _CalVal;
            }
          }

          if (bSaveTopDisplay)
          {
            // The new index is published only after all channels are written, so a reader never
            // sees a half-filled row.
            Interlocked.Exchange(ref DS.nTopDataLastest, _TopDisplayNewIndex);
          }
          if (m_bInTestMode)  //no triggering.
            goto Done;

          //Test trigger
          if (!TestTrigger())
            goto Done;

          if (!bSaveData)
            goto Done;

          // Update buffer location pointer, check for wrap around
          Interlocked.Increment(ref DS.nLogIn);
          // Wraps the 1024-row log ring: 1023 increments to 1024, which is then swapped to 0.
          Interlocked.CompareExchange(ref DS.nLogIn, 0, 1024);

          m_nNumSamplesTaken++;
          // If we have taken the correct number of samples tell the interface to shutdown
          if (!m_bEasyLogging)
          {
            if (m_nNumSamplesTaken == m_nNumSamplesToTake)
              m_eventFinished.Set();
          }
          else
          {
            // Easy logging never stops by count. Example with a target of 100: the 100th sample
            // sets the flag. The 101st halves the count to 50 and doubles m_uElapse, so the next
            // 50 samples fill it again at half the rate.
            if (m_bAdjustNextEasyLog)
            {
              m_bAdjustNextEasyLog = false;
              m_nNumSamplesTaken /= 2;

              // StopTimer must run before m_uElapse changes, because it chooses the timer type
              // from the current value. A switch from under 500 ms to 500 ms or more moves the
              // session onto the threading timer.
              StopTimer();
              m_uElapse *= 2;
              StartTimer();
            }

            if (m_nNumSamplesTaken == m_nNumSamplesToTake)
              m_bAdjustNextEasyLog = true;
          }
        }
        Done: Interlocked.Exchange(ref m_nInTimer, 0);
      }
    }

    /// <summary>
    /// Returns true when the current sample counts as triggered. Example, Through_Up at level 2.0:
    /// readings of 2.5 keep Stage1, 1.8 moves to Stage2, and 2.1 (at least 2.0) triggers. A channel
    /// that is out of range or unmapped (-1) never triggers.
    /// </summary>
    private bool TestTrigger()
    {
      if (m_nTriggerState == TriggerState.Triggered)
        return true;
      else if (m_nTriggerState == TriggerState.Stage1)
      {
        if (m_nTriggerAnalogueChannel >= DS.nNumberInterfaceSensorsPossible)
          return false;
        else if (DS.anChannelMap[m_nTriggerAnalogueChannel] == -1)
          return false;
        else
        {
          if (m_bTestHigher)
          {
            if (DS.afLogData[0, m_nTriggerAnalogueChannel] < m_fTriggerLevel)
              m_nTriggerState = TriggerState.Stage2;
          }
          else
          {
            if (DS.afLogData[0, m_nTriggerAnalogueChannel] > m_fTriggerLevel)
              m_nTriggerState = TriggerState.Stage2;
          }
          return false;
        }
      }
      else
      {
        if (m_nTriggerAnalogueChannel >= DS.nNumberInterfaceSensorsPossible)
          return false;
        else if (DS.anChannelMap[m_nTriggerAnalogueChannel] == -1)
          return false;
        else
        {
          if (m_bTestHigher)
          {
            if (DS.afLogData[0, m_nTriggerAnalogueChannel] >= m_fTriggerLevel)
            {
              m_nTriggerState = TriggerState.Triggered;
              goto Triggered;
            }
          }
          else
          {
            if (DS.afLogData[0, m_nTriggerAnalogueChannel] <= m_fTriggerLevel)
            {
              m_nTriggerState = TriggerState.Triggered;
              goto Triggered;
            }
          }
          return false;

        Triggered:
          DS.bLoggingTriggered = true;
          // Leaves the 25 ms pre-trigger rate. The sample that triggered still returns true, so it
          // is saved.
          StopTimer();
          m_uElapse = (uint)(m_tsInterval.Ticks / System.TimeSpan.TicksPerMillisecond);
          StartTimer();
          return true;
        }
      }
    }

    private void StopTimer()
    {
      if (m_uElapse < 500)
        Win32TimingFunctions.timeKillEvent(m_uTimerHandle);
    }

    private void StartTimer()
    {
      if (m_uElapse < 500)
      {
		    m_uTimerHandle = Win32TimingFunctions.timeSetEvent(m_uElapse, m_uResolution, m_callback, m_lUserData, m_uTypeEvent);
        m_nCurrentNumCounts = 0;
      }
      else
      {
        // Example: 1200 ms gives a split of 2.4, so 2 loops and ticks of 1200 / 2 = 600 ms. 60000
        // ms gives 120 ticks of 500 ms. Each tick is at least 500 ms and under 1000 ms.
        float _Split = (float)m_uElapse / (float)500;
        int _Loops = (int)_Split;
        _ActualElapse = m_uElapse / _Loops;
        m_nNumCountsPerSample = _Loops;
        m_nCurrentNumCounts = 0;
        m_timer.Change(_ActualElapse, _ActualElapse);
      }
    }

    private bool CalcSuspend(out int SuspendPeriod)
    {
      SuspendPeriod = 0;

      // Get out if we are on DC power
      if (Vision.CheckDcIn())
        return false;

      // Get out if not easy logging and all samples have been taken
      if (m_nNumSamplesTaken == m_nNumSamplesToTake && !m_bEasyLogging)
        return false;

      // Get out if the interval is less than minimum sleep interval
      if (m_uElapse < MIN_SLEEP_INTERSAMPLE)
        return false;

      // Get out unless a sample has just been taken
      if (m_nCurrentNumCounts != 0)
        return false;

      // Calculate the suspend period
      int _SleepTime = (int)m_uElapse - _TimeToSample;  //allow processing and settling time

      // Round to seconds
      _SleepTime /= 1000;

      // Get out if not above minimum
      if (_SleepTime < MIN_SUSPEND_TIME)
        return false;

      SuspendPeriod = _SleepTime;

      return true;

    }
    
    /// <summary>
    /// Like CalcMsOffset, this busy-waits for the clock second to change and returns
    /// Environment.TickCount % 1000 at that moment.
    /// </summary>
    private void SyncSecs(out int Offset)
    {
      Offset = 0;

      // Sync to next second
      int LastSecond = DateTime.Now.Second;
      int Second;

      while (true)
      {
        Second = DateTime.Now.Second;
        if (LastSecond != Second)
        {
          Offset = Environment.TickCount % 1000;
          break;
        }
      }      
    }

    /// <summary>
    /// Busy-waits until DateTime.Now moves to the next second, so Resume restarts on a second
    /// boundary.
    /// </summary>
    private void SyncSecs()
    {
      // Sync to next second
      int LastSecond = DateTime.Now.Second;
      int Second;

      while (true)
      {
        Second = DateTime.Now.Second;
        if (LastSecond != Second)
        {
          break;
        }
      }
    }

    /// <summary>
    /// Busy-waits for up to one second, so the constructor does not return until the next second
    /// boundary.
    /// </summary>
    private void CalcMsOffset(out int nOffset)
    {
      // Millisecond tick count at which the clock second actually ticks over.  This is used
      // as an offset when the clock internal is being used.
      nOffset = 0;

      // Sync to next second
      int _LastSecond = DateTime.Now.Second;
      int _CurrentSecond;

      while (true)
      {
        _CurrentSecond = DateTime.Now.Second;
        if (_LastSecond != _CurrentSecond)
        {
          nOffset = Environment.TickCount % 1000;
          break;
        }
      }
    }

    public static DateTime MsDateTime
    {
      get
      {
        int _Ms = Environment.TickCount % 1000;
        // Shifts the tick count's millisecond phase so that 0 falls on the second rollover.
        // Example with an offset of 300: a tick phase of 450 gives 150, and a phase of 100 gives
        // 1000 - (300 - 100) = 800.
        int _NewMs = ((_Ms >= _MsOffset) ? (_Ms - _MsOffset) : (1000 - (_MsOffset - _Ms)));
        DateTime dtNow2 = DateTime.Now;
        return new DateTime(dtNow2.Year, dtNow2.Month, dtNow2.Day, dtNow2.Hour, dtNow2.Minute, dtNow2.Second, _NewMs);
      }
    }

    private void Resume()
    {
      m_Parent.m_if.SensorRailsOn();
      SyncSecs();

      _ResumeTime = MsDateTime;

      TimeSpan _TimeSuspended = _ResumeTime - _SuspendTime;
      double _TimeMs = _TimeSuspended.TotalMilliseconds;
      float _Split2 = (float)_TimeMs / (float)500;
      int _Loops2 = (int)_Split2;
      // Credits the time spent suspended as 500 ms ticks, so the next sample keeps its schedule.
      // Example: 54,300 ms adds 108 ticks; with 120 ticks per sample, 12 more ticks remain until
      // the next sample.
      m_nCurrentNumCounts += _Loops2;

      try
      {
        // Rearms the threading timer with the period StartTimer last computed.
        m_timer.Change(_ActualElapse, _ActualElapse);
      }
      catch{}

      StartWatchDog(WATCDOG_INTERVAL);
    }

    public void Suspend(int SuspendPeriod)
    {
      try
      {
        // The timer is halted before sleeping so that no tick fires during the suspend. The time
        // recorded next is what Resume measures from.
        m_timer.Change(-1, -1);
      }
      catch{}

      _SuspendTime = MsDateTime;

      lpSuspendFor(SuspendPeriod);
    }

    public void PseudoSuspend(int SuspendPeriod)
    {
      try
      {
        m_timer.Change(-1, -1);
      }
      catch { }

      _SuspendTime = MsDateTime;

      // Thread.Sleep takes milliseconds, whereas Suspend passes its value to lpSuspendFor's
      // dwSeconds parameter.
      System.Threading.Thread.Sleep(SuspendPeriod);
    }
  }
}
