/*
 * Samples every mapped interface channel on a timer and stores the calibrated values in the shared
 * DS buffers. These are a 1024-row log ring indexed by DS.nLogIn and a 16-row display ring whose
 * newest row is DS.nTopDataLastest. ThreadProc or HidThreadProc starts the timer, takes one sample
 * at once and then blocks on the shared AutoResetEvent, which the caller or TimerTick sets to end
 * logging. Periods under 500 ms use the winmm periodic timer, and longer periods use a
 * System.Threading.Timer split into chunks. Until an analogue trigger is met the timer polls fast
 * without advancing the log; easy logging halves the count and doubles the period each time the
 * target is reached.
 */
using System;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Threading;
using System.Net.Sockets;

namespace EasySense_Software
{
	/// <summary>
	/// Thread class to do real time logging on a secondary thread - in the time this main thread will be free
	/// to do other things, like plot the data as its being taken
	/// </summary>
	public class ThreadRealTimeLogging
	{
        /// <summary>
        /// Stage1 waits for the channel to be on the opposite side of the level, Stage2 waits for
        /// it to reach the tested side, and Triggered lets samples be logged.
        /// </summary>
        private enum TriggerState
        {
            Stage1,
            Stage2,
            Triggered
        };

		private MainFrame m_Parent;
		private TimeSpan m_tsInterval;
		private int m_nNumSamplesToTake;
		private bool m_bEasyLogging;
		private int m_nNumSamplesTaken;
		/// <summary>
		/// Re-entry guard for TimerTick, switched with Interlocked so that a tick firing while the
		/// previous one still runs is skipped.
		/// </summary>
		private int m_nInTimer;
		/// <summary>
		/// Counts the ticks skipped because a previous tick was still running.
		/// </summary>
		private int m_nMissed;
		/// <summary>
		/// Shared with the caller; setting it ends the wait in ThreadProc. TimerTick also sets it
		/// on a read failure or when normal logging reaches its sample count.
		/// </summary>
		private AutoResetEvent m_eventFinished;
        private bool m_bAdjustNextEasyLog;
	    private uint m_uTimerHandle;
        private Win32TimingFunctions.EVENT_TYPE m_uTypeEvent;
        /// <summary>
        /// Timer period in milliseconds: below 500 selects the winmm timer, 500 or more the chunked
        /// System.Threading.Timer. StartTimer and StopTimer both test it, so it must not cross 500
        /// between a start and the matching stop.
        /// </summary>
        private uint m_uElapse;	    
	    private uint m_uResolution;
	    private IntPtr m_lUserData;
	    /// <summary>
	    /// Kept in a field so the delegate passed to timeSetEvent stays reachable while native code
	    /// can still call it.
	    /// </summary>
	    private Win32TimingFunctions.TIMECALLBACK m_callback;
        
        private float m_fTriggerLevel;
        private CalroVan.InterfaceBase.TriggerOnType m_nTriggerOn;
        private CalroVan.InterfaceBase.TriggerComparisonType m_nTriggerComparisonAnalogue;
        private int m_nTriggerAnalogueChannel;
        private bool m_bInTestMode;
        private ThreadRealTimeLogging.TriggerState m_nTriggerState;
        private bool m_bTestHigher;
        private System.Threading.Timer m_timer;
        private TimerCallback m_timerCallback;
        /// <summary>
        /// Number of chunks that make up one sample on the System.Threading.Timer path.
        /// </summary>
        private int m_nNumCountsPerSample;
        /// <summary>
        /// On the winmm path it adds up milliseconds toward a 200 ms display update; on the chunked
        /// path it counts chunks toward one sample.
        /// </summary>
        private int m_nCurrentNumCounts;
	    private CalroVan.InterfaceEasySenseHidStream _HidStream;
        /// <summary>
        /// Unit type read from the interface. Value 23 sends reads through the HID stream, and once
        /// that stream is given up it is set to 8, so reads go through ReadAllChannels.
        /// </summary>
        private int _Interface;
        private int _ChannelNo;
        private float _fNum100Chunks;
        private float _fNum500Chunks;
        private int _NumChunks;
        private long _ActualElapse;
        private float _CalVal;
        private int _TopDisplayNewIndex;

		/// <summary>
		/// Initializes a new instance of the ThreadRealTimeLogging class.
		/// </summary>
		public ThreadRealTimeLogging(MainFrame parent,
                                     TimeSpan tsInterval,
                                     int nNumSamplesToTake,
                                     bool bEasyLog,
                                     AutoResetEvent areStop,
                                     float fTriggerLevel,
                                     CalroVan.InterfaceBase.TriggerOnType nTriggerOn,
                                     CalroVan.InterfaceBase.TriggerComparisonType nTriggerComparisonAnalogue,
                                     int nTriggerAnalogueChannel,
                                     bool bTestMode)
		{		
			m_Parent = parent;
            m_tsInterval = tsInterval;
            m_nNumSamplesToTake = nNumSamplesToTake;
            m_bEasyLogging = bEasyLog;
		    // Both log indices and the newest display row start at 0. TestTrigger reads row 0,
		    // which holds the latest reading only because DS.nLogIn stays 0 until the trigger
		    // fires.
		    DS.nLogIn  = DS.nLogOut  = DS.nTopDataLastest = 0;
			m_eventFinished = areStop;
            DS.bCommsErrorInLogThread = false;
            m_bAdjustNextEasyLog = false;
            m_bInTestMode = bTestMode;

            // Analogue Triggering
            m_fTriggerLevel = fTriggerLevel;
            m_nTriggerOn = nTriggerOn;
            m_nTriggerComparisonAnalogue = nTriggerComparisonAnalogue;
            m_nTriggerAnalogueChannel = nTriggerAnalogueChannel;
            // With an analogue trigger, the plain higher and lower comparisons start in Stage2 and
            // need only the crossing. The After variants start in Stage1 and first need a value on
            // the other side of the level. Any other trigger choice starts already triggered.
            if (m_nTriggerOn == CalroVan.InterfaceBase.TriggerOnType.OnAnalogueChannelValue)
            {
                switch (m_nTriggerComparisonAnalogue)
                {
                    case CalroVan.InterfaceBase.TriggerComparisonType.TriggerHigherThanValue:
                        m_nTriggerState = TriggerState.Stage2;
                        m_bTestHigher = true;
                        break;

                    case CalroVan.InterfaceBase.TriggerComparisonType.TriggerLowerThanValue:
                        m_nTriggerState = TriggerState.Stage2;
                        m_bTestHigher = false;
                        break;

                    case CalroVan.InterfaceBase.TriggerComparisonType.TriggerAfterHigherThanValue:
                        m_nTriggerState = TriggerState.Stage1;
                        m_bTestHigher = true;
                        break;

                    case CalroVan.InterfaceBase.TriggerComparisonType.TriggerAfterLowerThanValue:
                        m_nTriggerState = TriggerState.Stage1;
                        m_bTestHigher = false;
                        break;
                }
            }
            else
            {                
                m_nTriggerState = TriggerState.Triggered;
            }
            if (m_nTriggerState == TriggerState.Triggered)
            {
                DS.bLoggingTriggered = true;
            }
            else
            {
                DS.bLoggingTriggered = false;
            }

            _Interface = m_Parent.m_if.GetUnitType();

            m_uTimerHandle = 0;
            m_uTypeEvent = Win32TimingFunctions.EVENT_TYPE.TIME_PERIODIC;
            // A tick is 100 ns, so dividing by 10000 gives milliseconds; for example, a 100 ms
            // interval is 1,000,000 ticks and gives 100. Before triggering the timer polls every
            // 25 ms instead, or every 20 ms for unit type 23 when the interval is under 25 ms.
            if (m_nTriggerState == TriggerState.Triggered)
            {
                m_uElapse = (uint)(m_tsInterval.Ticks/10000);
            }
            else if (_Interface != 23)
            {
                m_uElapse = 25;
            }
            else
            {
                if (m_tsInterval.TotalMilliseconds < 25)
                {
                    m_uElapse = 20;
                }
                else
                {
                    m_uElapse = 25;
                }
            }
            m_uResolution = 1;
            m_lUserData = IntPtr.Zero;
            m_callback = new Win32TimingFunctions.TIMECALLBACK(TIMECALLBACK_SendMessage);
            m_timerCallback = new System.Threading.TimerCallback(ThreadTimerCallback);
            // A due time and period of -1 create the timer disabled; StartTimer arms it with
            // Change only for periods of 500 ms or more.
            m_timer = new System.Threading.Timer(m_timerCallback, null, -1, -1);
		}

		/// <summary>
		/// The main thread function that actually runs in another thread
		/// </summary>
		public void ThreadProc()
		{
            m_nNumSamplesTaken = 0;
            m_nInTimer = 0;
            m_nMissed = 0;

            GC.Collect();

            StartTimer();

            // Takes the first sample right away instead of one period after the timer starts; both
            // flags are true, so it is logged and shown.
            TimerTick(true, true);

            // Wait here until the MainFrame app says its time to finish - note that the timer
            // objects callback will be called every so many milliseconds to take the required samples
            m_eventFinished.WaitOne();

            // StopTimer kills only the winmm timer; the System.Threading.Timer is halted by the
            // Dispose that follows.
            StopTimer();

            m_timer.Dispose();
		}

        public void HidThreadProc()
        {
            m_nNumSamplesTaken = 0;
            m_nInTimer = 0;
            m_nMissed = 0;

            System.GC.Collect();

            // A HID stream is opened only for periods under 500 ms, and its interval equals the
            // timer period. For longer periods _Interface becomes 8, so TimerTick uses
            // ReadAllChannels.
            if (m_uElapse < 500)
            {
                _HidStream = new CalroVan.InterfaceEasySenseHidStream(m_Parent.m_if);

                TimeSpan tsEasySenseHidLogInterval = new TimeSpan(0, 0, 0, 0, (int)m_uElapse);
                _HidStream.SetupHidLogStream(tsEasySenseHidLogInterval);
            }
            else
            {
                _Interface = 8;
            }
            

            Thread.Sleep(500);

            StartTimer();

            TimerTick(true, true);

            m_eventFinished.WaitOne();

            StopTimer();

            m_timer.Dispose();
            // No stream exists when the period started at 500 ms or more, and TestTrigger or easy
            // logging may already have stopped and disposed it; any exception from these calls is
            // discarded.
            try
            {
                _HidStream.StopStream();
                _HidStream.Dispose();

                GC.Collect();
            }
            catch
            {
            }
        }

	    /// <summary>
	    /// winmm callback: every tick is logged, but the display row is published only once at
	    /// least 200 ms have built up. With a 25 ms period that is every 8th tick, and with 150 ms
	    /// it is every 2nd tick, because the count is reset to 0 rather than reduced by 200.
	    /// </summary>
	    private void TIMECALLBACK_SendMessage(uint wTimerID, uint msg, uint dwUser, uint dw1, uint dw2)
        {
            m_nCurrentNumCounts += (int)m_uElapse;

            bool bSaveData;

	        if (m_nCurrentNumCounts >= 200)
            {
                m_nCurrentNumCounts = 0;
                bSaveData = true;
            }
            else
            {
                bSaveData = false;
            }

            TimerTick(true, bSaveData);
        }

        /// <summary>
        /// Chunked-timer callback: the display row is published on every chunk, but a sample is
        /// logged only on the chunk that completes m_nNumCountsPerSample. For a 2000 ms period on
        /// the non-HID path, that is every 4th 500 ms chunk.
        /// </summary>
        private void ThreadTimerCallback(object stateInfo)
	    {
	        m_nCurrentNumCounts ++;
            bool bSaveData;
            if (m_nCurrentNumCounts == m_nNumCountsPerSample)
            {
                m_nCurrentNumCounts = 0;
                bSaveData = true;
            }
            else
            {
                bSaveData = false;
            }

            TimerTick(bSaveData, true);
	    }

	    /// <summary>
	    /// Reads all channels, then writes each mapped channel's calibrated value into the current
	    /// log row and the next display row. When the trigger has passed and bSaveData is set, it
	    /// advances the log index and counts the sample. A read or calibration failure sets
	    /// DS.bCommsErrorInLogThread and the finish event, and skips the rest of the tick.
	    /// </summary>
	    private void TimerTick(bool bSaveData, bool bSaveTopDisplay)
        {
            // When another tick still holds the guard, this tick is counted as missed and dropped;
            // every other path releases the guard at ProcessEnd.
            if(Interlocked.Exchange(ref m_nInTimer, 1) != 0)
            {
                m_nMissed ++;
                return;
            }

            if (_Interface != 23)
            {
                if (!m_Parent.m_if.ReadAllChannels())
                {
                    DS.bCommsErrorInLogThread = true;

                    m_eventFinished.Set();

                    goto ProcessEnd;
                }
            }
            else
            {
                if (!(m_Parent.m_if.HidReadAllChannels(_HidStream)))
                {
                    DS.bCommsErrorInLogThread = true;

                    m_eventFinished.Set();

                    goto ProcessEnd;
                }
            }

            // save in TOP
            _TopDisplayNewIndex = DS.nTopDataLastest + 1;
            // Display rows wrap at 16, so row 15 is followed by row 0. The row is filled even when
            // it is not published below, and the next tick then overwrites the same row.
            if (_TopDisplayNewIndex == 16)
            {
                _TopDisplayNewIndex = 0;
            }

            // save the calibrated data
            _ChannelNo = 0;
            while (_ChannelNo < DS.nNumberInterfaceSensorsPossible)
            {
                // A negative map entry marks a channel with no sensor; it is skipped and its cells
                // keep their older values.
                if (DS.anChannelMap[_ChannelNo] < 0)
                {
                    _ChannelNo ++;
                    continue;
                }

                if (!m_Parent.m_if.GetAnalogueCalibratedValue(_ChannelNo, out _CalVal))
                {
                    DS.bCommsErrorInLogThread = true;
                    
                    m_eventFinished.Set();

                    goto ProcessEnd;
                }

                // The log row at DS.nLogIn is written on every tick but kept only when the index
                // advances after it, so the next tick overwrites readings from unsaved ticks.
                DS.afLogData[DS.nLogIn, _ChannelNo] = _CalVal;
                
                DS.afTopData[_TopDisplayNewIndex, _ChannelNo] = _CalVal;
                
                _ChannelNo ++;
            }            

            if (bSaveTopDisplay)
            {
                // The index is swapped atomically so the display side never reads a partly written
                // index.
                Interlocked.Exchange(ref DS.nTopDataLastest, _TopDisplayNewIndex);
            }

            // In test mode the readings still reach the display and the current log row, but the
            // trigger is never tested and the log never advances.
            if (!m_bInTestMode)
            {
                // test for triggering
                if (TestTrigger())
                {
                    if (bSaveData)
                    {
                        // save in LOG
                        Interlocked.Increment(ref DS.nLogIn);
                        // wrap on 1024
                        Interlocked.CompareExchange(ref DS.nLogIn, 0, 1024);
                        
                        m_nNumSamplesTaken ++;

                        if(!m_bEasyLogging)
                        {   // normal logging
                            // Normal logging ends when the count reaches the target; the timer
                            // keeps running until the waiting thread wakes and stops it.
                            if(m_nNumSamplesTaken == m_nNumSamplesToTake)
                            {
                                m_eventFinished.Set();
                            }
                        }
                        else
                            if(m_nNumSamplesTaken == m_nNumSamplesToTake)
                            {   // easy logging

                                // stop
                                m_nNumSamplesTaken /= 2;	// half the number taken already
                                m_nNumSamplesTaken ++;		// +1 for 0
                                // The timer is stopped before m_uElapse is doubled because
                                // StopTimer chooses the timer kind from m_uElapse; doubling first
                                // could push it past 500 and leave the winmm timer running.
                                // Example: a target of 100 at 200 ms leaves 51 counted and a 400
                                // ms period, so 49 more samples reach 100 again.
                                StopTimer();
                                // make the timer period twice as long
                                m_uElapse *= 2;
                                // For unit type 23 the HID stream follows the new period while it
                                // stays under 500 ms. At 500 ms or more the stream is closed,
                                // _Interface 8 switches reads to ReadAllChannels and the interface
                                // is reopened, matching the switch to the chunked timer.
                                if (_Interface == 23)
                                {
                                    if (m_uElapse < 500)
                                    {
                                        TimeSpan tsMS = TimeSpan.FromMilliseconds(m_uElapse);

                                        _HidStream.ChangeSampleInterval(tsMS);
                                    }
                                    else
                                    {
                                        // stop
                                        _HidStream.StopStream();
                                        _HidStream.Dispose();

                                        GC.Collect();

                                        _Interface = 8;

                                        m_Parent.m_if.Open();
                                    }
                                }

                                // start
                                StartTimer();
                            }
                    }
                }
            }

            ProcessEnd:
            Interlocked.Exchange(ref m_nInTimer, 0);
        }

        /// <summary>
        /// Returns true when this tick may be logged. Example with level 2.0 and
        /// TriggerAfterHigherThanValue: a reading of 2.5 stays in Stage1, 1.5 moves to Stage2 but
        /// still returns false, and a later 2.1 fires the trigger. An out-of-range or unmapped
        /// trigger channel keeps it returning false.
        /// </summary>
        private bool TestTrigger()
        {
            bool bReturn;

            // have we already passed the test?
            if (m_nTriggerState == TriggerState.Triggered)
            {
                bReturn = true;
                goto EndTest;
            }
            else
            {
                if (m_nTriggerState == TriggerState.Stage1)
                {
                    if (m_nTriggerAnalogueChannel >= DS.nNumberInterfaceSensorsPossible)
                    {
                        bReturn = false;
                        goto EndTest;
                    }
                    if (DS.anChannelMap[m_nTriggerAnalogueChannel] == -1)
                    {
                        bReturn = false;
                        goto EndTest;
                    }

                    // always test for OnAnalogueChannelValue here after a value has been returned
                    // looking for the opposite criteria i.e. higher follows lower
                    if (m_bTestHigher)
                    {
                        // Row 0 is the newest reading here because DS.nLogIn stays 0 until the
                        // trigger fires.
                        if (DS.afLogData[0, m_nTriggerAnalogueChannel] < m_fTriggerLevel)
                        {
                            m_nTriggerState = TriggerState.Stage2;
                        }
                    }
                    else
                    {
                        if (DS.afLogData[0, m_nTriggerAnalogueChannel] > m_fTriggerLevel)
                        {
                            m_nTriggerState = TriggerState.Stage2;
                        }
                    }
                    bReturn = false;
                    goto EndTest;
                }


                if (m_nTriggerAnalogueChannel >= DS.nNumberInterfaceSensorsPossible)
                {
                    bReturn = false;
                    goto EndTest;
                }
                if (DS.anChannelMap[m_nTriggerAnalogueChannel] == -1)
                {
                    bReturn = false;
                    goto EndTest;
                }

                // test
                if (m_bTestHigher)
                {
                    if (DS.afLogData[0, m_nTriggerAnalogueChannel] >= m_fTriggerLevel)
                    {
                        m_nTriggerState = TriggerState.Triggered;
                    }
                    else
                    {
                        bReturn = false;
                        goto EndTest;
                    }
                }
                else
                {
                    if (DS.afLogData[0, m_nTriggerAnalogueChannel] <= m_fTriggerLevel)
                    {
                        m_nTriggerState = TriggerState.Triggered;
                    }
                    else
                    {
                        bReturn = false;
                        goto EndTest;
                    }
                }
            }
                


            // test has passed
            DS.bLoggingTriggered = true;

            // slow to normal rate
            StopTimer();
            // The fast polling timer was stopped just above while m_uElapse still held the polling
            // period; any HID stream is then moved to the requested interval and read once.
            if (_HidStream != null)
            {
                _HidStream.ChangeSampleInterval(m_tsInterval);

                m_Parent.m_if.HidReadAllChannels(_HidStream);
            }

            // make the timer period the actual sampling interval we want
            m_uElapse = (uint)(m_tsInterval.Ticks/10000);
            // As in easy logging, a requested interval of 500 ms or more gives up the HID stream
            // and moves to ReadAllChannels and the chunked timer.
            if (_HidStream != null)
            {
                if (m_uElapse >= 500)
                {
                    _HidStream.StopStream();
                    _HidStream.Dispose();

                    _Interface = 8;

                    m_Parent.m_if.Open();
                }
            }

            // start
            StartTimer();

            // Returning true lets the tick that fired the trigger be logged as the first sample
            // when bSaveData is set.
            bReturn = true;

            EndTest:
            return bReturn;
        }

        /// <summary>
        /// Kills only the winmm timer; the chunked System.Threading.Timer keeps running until the
        /// next StartTimer re-arms it with Change or Dispose halts it.
        /// </summary>
        private void StopTimer()
        {
            if (m_uElapse < 500)
            {
                Win32TimingFunctions.timeKillEvent(m_uTimerHandle);
            }
        }

	    private void StartTimer()
	    {
	        // The winmm timer runs periodically with 1 ms resolution, and the returned handle is
	        // kept for StopTimer.
	        if (m_uElapse < 500)
	        {
	            m_uTimerHandle = Win32TimingFunctions.timeSetEvent(m_uElapse, m_uResolution, m_callback, m_lUserData, m_uTypeEvent);
	            m_nCurrentNumCounts = 0;
	        }
	        else
	        {
	            // m_uElapse is at least 500 here, so there is at least one chunk (five on the HID
	            // path) and no division by zero. Example: 1300 ms gives 2 chunks of 650 ms, or on
	            // the HID path 13 chunks of 100 ms.
	            if (_Interface != 23)
	            {
	                _fNum500Chunks = (float)m_uElapse/500;
	                _NumChunks = (int)_fNum500Chunks;
	                _ActualElapse = m_uElapse/_NumChunks;
	            }
	            else
	            {
	                _fNum100Chunks = (float)m_uElapse/100;
	                _NumChunks = (int)_fNum100Chunks;
	                _ActualElapse = m_uElapse/_NumChunks;
	            }

	            // The chunk count is reset so the first sample falls a full period after the timer
	            // is armed.
	            m_nNumCountsPerSample = _NumChunks;
	            m_nCurrentNumCounts = 0;

	            m_timer.Change(_ActualElapse, _ActualElapse);
	        }
	    }
	}
}
