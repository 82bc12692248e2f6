/*
 * Manages best-fit lines, per-channel statistics, test mode and the start and stop of real-time
 * logging for the graph mode, plus the UI timer handlers that move incoming readings into channel
 * data. Start sets up one of two paths: a ThreadRealTimeLogging thread whose readings
 * TimerEventProcessor drains from DS.afLogData every 100 ms, or an interface stream that
 * RealTimeStreamTimerEventProcessor polls. Stop tears down whichever path Start set up. Both
 * handlers store each reading at index m_nNumSamplesTaken, run PreFunctionDoSample and call Stop
 * once m_nNumSamplesToTake is reached. In easy-log mode a full buffer is instead halved and the
 * interval doubled. Every ChannelInfo change is written back into DS.alChannelInfo.
 */
using System;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Threading;
using System.IO.Ports;

using JalreNex;
using CalroVan;
namespace EasySense_Software
{
	public partial class Mode_GraphBase : ModeBase
	{
		#region BestFits
		/// <summary>
		/// Builds a manual BestFitInfo from the event arguments: nP1 is the Y channel, nP2 the axis
		/// type, nP3 the X channel, nP4 and nP5 the reading range, nP6 to nP9 the two end points,
		/// and nP10 the list index to replace when bModified is true.
		/// </summary>
		private void DoManualBestFit(EventArgsGeneralUse e, bool bModified)
		{
			// Clears the status text and returns the graph to normal selection before validating,
			// so an early return still leaves the graph in normal selection.
			m_Parent.SetStatusText("");
			m_graphical.NormalSelectionMode();

			BestFitInfo bf = new BestFitInfo();

			bf.bManual = true;
			bf.nYChannel = e.nP1;
			bf.nGraphAxis = (DS.GraphAxisType)e.nP2;
			bf.nXChannel = e.nP3;
			// Min and Max let the two end readings arrive in either order; for example 40 and 10
			// give the range 10 to 40.
			bf.nFirstReading = Math.Min(e.nP4, e.nP5);
			bf.nLastReading = Math.Max(e.nP4, e.nP5);
			// The span must cover at least three readings: 10 and 11 are rejected, while 10 and 12
			// pass.
			if(bf.nLastReading - bf.nFirstReading < 2)
			{
				RTLHelp.RTLMessageBoxShow(MT.LU("BESTF_S4"));
				return;
			}

			bf.fX1 = e.fP6;
			bf.fY1 = e.fP7;
			bf.fX2 = e.fP8;
			bf.fY2 = e.fP9;

			// Slope and intercept of the line through the two end points; for example (1, 3) and
			// (3, 7) give fM = 2 and fC = 3 - 2 × 1 = 1.
			bf.fM = (bf.fY2 - bf.fY1) / (bf.fX2 - bf.fX1);
			bf.fC = bf.fY1 - bf.fM * bf.fX1;

			// When editing, the entry at index nP10 is replaced in place, so the other fits keep
			// their positions; a new fit is appended at the end.
			if(bModified)
			{
				DS.alBestFits[e.nP10] = bf;
			}
			else
			{
				DS.alBestFits.Add(bf);
			}
			m_graphical.Invalidate(true);
		}

		/// <summary>
		/// Only shows the status prompt for moving a best-fit end point.
		/// </summary>
		private void ManualBestFitMoveEndPointToDo()
		{
			m_Parent.SetStatusText(MT.LU("BESTF_S5"));
		}

		/// <summary>
		/// Removes the fit at index nP1; later fits move down one index, so any stored index into
		/// DS.alBestFits past that point shifts.
		/// </summary>
		private void BestFitDelete(EventArgsGeneralUse e)
		{
			DS.alBestFits.RemoveAt(e.nP1);
			m_graphical.Invalidate(true);
		}

		/// <summary>
		/// Computes bf.fRR as 1 - SSres / SStot for the fit's line over its reading range, skipping
		/// NaN Y readings. It reads each X value in the same units the axis type uses, and the
		/// result goes back through the ref parameter.
		/// </summary>
		private void CalcRR(ref BestFitInfo bf)
		{
			float fMean = 0;
			float fX;
			float fY;
			int nNumReadings = 0;
			// First pass: mean of the non-NaN Y readings in the inclusive range nFirstReading to
			// nLastReading.
			for(int nLoop = bf.nFirstReading; nLoop <= bf.nLastReading; nLoop++)
			{
				fY = DS.GetChannelData(bf.nYChannel, nLoop);
				if(!float.IsNaN(fY))
				{
					fMean += fY;
					nNumReadings++;
				}
			}
			fMean /= nNumReadings;

			float fR1 = 0;
			float fR2 = 0;
			for(int nLoop = bf.nFirstReading; nLoop <= bf.nLastReading; nLoop++)
			{
				fY = DS.GetChannelData(bf.nYChannel, nLoop);
				if(!float.IsNaN(fY))
				{
					// Rebuilds the X value the fitted line was drawn against, so that fFitY is
					// evaluated on the same axis as the end points.
					switch(bf.nGraphAxis)
					{
						case DS.GraphAxisType.Time:
						{
							long lTicks;
							// Continuous mode derives time from the reading index and the fixed
							// interval, for example 0.5 s × reading 4 = 2 s; other modes read the
							// stored timestamp.
							if(DS.nDataMode == DS.DataModeType.Continuous)
							{
								lTicks = DS.tsInterval.Ticks * nLoop;
							}
							else
							{
								lTicks = DS.atsTimeStamps[nLoop].Ticks;
							}
							// TimeSpan ticks are 100 ns, so dividing by 1e7 gives seconds, the
							// unit the time axis uses here.
							fX = (float)(lTicks) / 1e7f;
							break;
						}
						case DS.GraphAxisType.Reading:
						{
							fX = (float)nLoop;
							break;
						}
						case DS.GraphAxisType.Sensor:
						{
							fX = DS.GetChannelData(bf.nXChannel, nLoop);
							break;
						}
						default:
						{
							fX = 0;
							break;
						}
					}

					// fR1 is the total sum of squares about the mean, and fR2 the residual sum of
					// squares against the line.
					fR1 += (fY - fMean) * (fY - fMean);

					float fFitY = bf.fM * fX + bf.fC;
					fR2 += (fY - fFitY) * (fY - fFitY);
				}
			}
			// For example, a residual sum of 1 against a total of 4 gives 1 - 0.25 = 0.75.
			bf.fRR = 1 - fR2 / fR1;
		}
		#endregion // BestFits

		#region Statistics
		/// <summary>
		/// Toggles the statistics display. Statistics are recomputed only when the display is
		/// turned on, because CalcStatistics does nothing while the flag is off.
		/// </summary>
		protected void menuStatistics_Click(object sender, System.EventArgs e)
		{
			if(DS.bShowStatistics)
			{
				DS.bShowStatistics = false;
			}
			else
			{
				DS.bShowStatistics = true;
				CalcStatistics();
			}
			m_Parent.SetToolbarAndMenuState();
			m_graphical.Invalidate(true);
		}

		/// <summary>
		/// Stores the min, max, mean and sample standard deviation of each channel's non-NaN
		/// readings in that channel's fStats fields. It returns early when the display is off, when
		/// there are no channels, or when every channel is empty.
		/// </summary>
		protected void CalcStatistics()
		{
			if(!DS.bShowStatistics)
			{
				return;
			}

			if(DS.NumChannels == 0)
			{
				return;
			}

			// Finds the largest channel size only so the method can skip the work when no channel
			// has any data.
			int nMaxRecordedSize = 0;
			for(int nLoop = 0; nLoop < DS.NumChannels; nLoop++)
			{
				ChannelInfo ci = (ChannelInfo)DS.alChannelInfo[nLoop];
				nMaxRecordedSize = Math.Max(nMaxRecordedSize, ci.nDataSize);
			}

			if(nMaxRecordedSize == 0)
			{
				return;
			}
			for(int nLoopChan = 0; nLoopChan < DS.NumChannels; nLoopChan++)
			{
				ChannelInfo ci = (ChannelInfo)DS.alChannelInfo[nLoopChan];
				// Starting at the infinities lets the first reading replace both. A channel whose
				// readings are all NaN keeps them, storing +infinity as min and -infinity as max,
				// with mean 0.
				double dMin = Double.PositiveInfinity;
				double dMax = Double.NegativeInfinity;
				int nCount = 0;
				double dMean = 0;
				for(int nLoopRec = 0; nLoopRec < ci.nDataSize; nLoopRec++)
				{
					if(!float.IsNaN(ci.fData[nLoopRec]))
					{
						dMin = Math.Min(dMin, (double)(ci.fData[nLoopRec]));
						dMax = Math.Max(dMax, (double)(ci.fData[nLoopRec]));
						nCount++;
						// The sum is kept in double and divided once after the loop.
						dMean += ci.fData[nLoopRec];
					}
				}
				if(nCount != 0)
				{
					dMean /= nCount;
				}
				else
				{
					dMean = 0;
				}
				double dSD = 0;
				for(int nLoopRec = 0; nLoopRec < ci.nDataSize; nLoopRec++)
				{
					if(!float.IsNaN(ci.fData[nLoopRec]))
					{
						dSD += ((ci.fData[nLoopRec] - dMean) * (ci.fData[nLoopRec] - dMean));
					}
				}
				// Divides by n - 1 for the sample deviation. For example, 2, 4, 6 have mean 4,
				// squared deviations summing to 8, 8 / 2 = 4 and SD 2. A single reading gives 0.
				if(nCount > 1)
				{
					dSD /= (nCount - 1);
				}
				else
				{
					dSD = 0;
				}
				dSD = Math.Sqrt(dSD);

				ci.fStatsMin = (float)dMin;
				ci.fStatsMax = (float)dMax;
				ci.fStatsMean = (float)dMean;
				ci.fStatsSD = (float)dSD;
            
				// Writes the updated ChannelInfo back into the list so the stats stored on it are
				// kept.
				DS.alChannelInfo[nLoopChan] = ci;
			}
		}
		#endregion // Statistics

		#region Test Mode
		/// <summary>
		/// Toggles test mode on or off, depending on m_bInTestMode.
		/// </summary>
		protected void menuTestMode_Click(object sender, System.EventArgs e)
		{
			if(!m_bInTestMode)
			{
				DoTestModeSetup();
			}
			else
			{
				DoTestModeStop();
			}
		}
		#endregion // Test Mode

		#region Start/Stop
		/// <summary>
		/// Starts logging. The remote path is handed to Start_Remote_Logging. The local path resets
		/// or keeps channel data, prepares the interface, and sets up either a logging thread or a
		/// stream plus a polling timer.
		/// </summary>
		protected virtual void Start()
		{
			// Test mode uses the same m_threadLogging, m_timer and m_eventFinished fields, so it
			// must end before they are replaced.
			if(m_bInTestMode)
			{
				DoTestModeStop();
			}

			// need at least one channel!
			if(DS.NumChannels == 0)
			{
				RTLHelp.RTLMessageBoxShow(MT.LU("START_S1"));
				return;
			}

			DS.nAnalysisMode = DS.AnalysisModeType.None; // if new data, turn off all analyses

			if(m_bLoggingIsRemote)
			{
				// Remote logging is refused for unit types 23 and 13; the interface is closed
				// before returning.
				if(m_Parent.m_if.GetUnitType() == 23
					|| m_Parent.m_if.GetUnitType() == 13)
				{
					RTLHelp.RTLMessageBoxShow(MT.LU("LOGGING_S2"));
					m_Parent.m_if.Close();
					return;
				}
				Start_Remote_Logging();
			}
			else
			{
				int nMaxRecordedSize = DS.GetMaxChannelSize();
				bool bIsSnapShotCopy = false;
				// Overlay mode with recorded data becomes a snapshot copy: existing channels are
				// kept, and the run takes as many samples as the longest channel holds.
				if(m_bOverlayMode && nMaxRecordedSize > 0)
				{
					bIsSnapShotCopy = true;
				}

				m_bActuallyEasyLogging = false;
				if(!bIsSnapShotCopy)
				{
					// If CheckDirtyAndSave returns false, Start aborts before any data is cleared.
					if(!m_Parent.CheckDirtyAndSave())
					{
						return;
					}

					// all this is when not on an overlay start
					DS.alChannelInfo.Clear();
					// clear all comments
					for(int nLoop = 0; nLoop < DS.astrComments.Length; nLoop++)
					{
						DS.astrComments[nLoop] = null;
					}

					SetupNewChannels(NewSetupAction.Keep_Current_Channel_Selection, NewSetupActionP2.Normal);
					// These values are zero-based. For example, 100 samples at 0.5 s give reading
					// 99 and a time of 99 × 0.5 s = 49.5 s as the display maxima.
					DS.nMaxDisplayReading = m_nSetupNumSamples - 1; // -1 for zero base
					DS.tsMaxDisplayTime = new TimeSpan((m_nSetupNumSamples - 1) * m_tsSetupIntersample.Ticks);
					DS.ResetTimeFormat();
					DS.tsInterval = m_tsSetupIntersample;

					m_graphical.Repopulate(false, ViewGraphical.RepopType.Normal);
					m_graphical.Invalidate(true);

					m_dlv.ClearDataButKeepHeaders();

					m_nNumSamplesToTake = m_nSetupNumSamples;

					if(DS.nProgMode == DS.ProgramModeType.Graph_EasyLog)
					{
						m_bActuallyEasyLogging = true;
					}
				}
				else
				{
					// Existing channels are marked as not updating before SetupNewChannels runs in
					// SnapShotCopy mode.
					m_nNumSamplesToTake = nMaxRecordedSize;
					for(int nLoop = 0; nLoop < DS.NumChannels; nLoop++)
					{
						ChannelInfo ci = (ChannelInfo)DS.alChannelInfo[nLoop];
						ci.bUpdating = false;
						DS.alChannelInfo[nLoop] = ci;
					}
					SetupNewChannels(NewSetupAction.Keep_Current_Channel_Selection, NewSetupActionP2.SnapShotCopy);
				}

				// The interface is opened, checked against the wizard's interface and told the
				// program mode, in that order. Each failure after a successful Open closes it
				// again.
				if(!m_Parent.m_if.Open())
				{
					RTLHelp.RTLMessageBoxShow(MT.LU("START_S2"));
					return;
				}
				if(!m_Parent.Wizard_IsInterfaceStillSame())
				{
					RTLHelp.RTLMessageBoxShow(MT.LU("START_S4"));
					m_Parent.m_if.Close();
					return;
				}
				InterfaceBase.ProgramMode nMode;
				if(m_bActuallyEasyLogging)
				{
					nMode = InterfaceBase.ProgramMode.ProgramModeEasyLog;
				}
				else
				{
					nMode = InterfaceBase.ProgramMode.ProgramModeLogging;
				}
				if(!m_Parent.m_if.IndicateProgramMode(nMode))
				{
					RTLHelp.RTLMessageBoxShow(MT.LU("START_S2"));
					m_Parent.m_if.Close();
					return;
				}

				// Resets the write index that both timer handlers use to store readings.
				m_nNumSamplesTaken = 0;

				PreFunctionInit();

				DS.bRunning = true;
				m_Parent.SetToolbarAndMenuState();

				// Integer division by 10,000,000 ticks drops the sub-second part, so a start at
				// 12:00:05.730 is recorded as 12:00:05.
				DS.dtStartTime = new DateTime(DateTime.Now.Ticks / 10000000 * 10000000);
				m_Parent.SetDocumentTitleToTime();

				m_nOldTopDisplayIndex = 0;

				bool bIsTriggered;
				// Threaded path: the ThreadRealTimeLogging object receives the interval, sample
				// count, easy-log flag, finish event and trigger settings. The thread is created
				// here and started near the end of Start.
				if(!m_Parent.m_if.GetCapabilities().bNeedsStreamingForRealTime)
				{
					m_eventFinished = new AutoResetEvent(false);
					m_classRealTimeLogging = new ThreadRealTimeLogging(m_Parent, DS.tsInterval, m_nNumSamplesToTake, 
						m_bActuallyEasyLogging, m_eventFinished, 
						m_fTriggerLevel, m_nTriggerOn, m_nTriggerComparisonAnalogue, m_nTriggerAnalogueChannel,
						false);

					int nUnitType = m_Parent.m_if.GetUnitType();
					// Unit type 23 runs HidThreadProc; every other unit type runs ThreadProc.
					if(nUnitType != 23)
					{
						m_threadLogging = new Thread(new ThreadStart(m_classRealTimeLogging.ThreadProc));
					}
					else
					{
						m_threadLogging = new Thread(new ThreadStart(m_classRealTimeLogging.HidThreadProc));
					}
					// trying to give optimal performance on dual core/hyper threading machines
					// can usurp normal threads... means that usb reads return very few bytes, if any
					m_threadLogging.Priority = ThreadPriority.Highest;
					bIsTriggered = DS.bLoggingTriggered;
				}
				else  // is a streaming setup
				{
					// make 500ms data stream polling period
					// only update display if not too fast
					if(DS.tsInterval.TotalMilliseconds <= 500)
					{
						m_StreamRealTime.nUpdateReadingCount = 0;
						m_StreamRealTime.nUpdateReadingLimit = 1;
						m_StreamRealTime.nUpdateHeaderCount = 0;
						m_StreamRealTime.nUpdateHeaderLimit = 500 / (int)DS.tsInterval.TotalMilliseconds;
						m_StreamRealTime.tsStreamInterval = DS.tsInterval;
					}
					else
					{
						m_StreamRealTime.nUpdateReadingCount = 0;
						m_StreamRealTime.nUpdateReadingLimit = (int)(DS.tsInterval.TotalMilliseconds / 500);
						m_StreamRealTime.nUpdateHeaderCount = 0;
						m_StreamRealTime.nUpdateHeaderLimit = 1;
						m_StreamRealTime.tsStreamInterval = new TimeSpan(0, 0, 0, 0, 500);
					}

					m_StreamRealTime.bActuallyEasyLogging = m_bActuallyEasyLogging;
					m_StreamRealTime.fTriggerLevel = m_fTriggerLevel;
					m_StreamRealTime.nTriggerOn = m_nTriggerOn;
					m_StreamRealTime.nTriggerComparisonAnalogue = m_nTriggerComparisonAnalogue;
					m_StreamRealTime.nTriggerAnalogueChannel = m_nTriggerAnalogueChannel;
					// For an analogue trigger, the Higher comparisons start at Stage2 and the
					// Lower ones at Stage1; bTestHigher is true for the Max and Min comparisons
					// and false for the constant ones. Any other trigger starts as already
					// triggered.
					if(m_StreamRealTime.nTriggerOn == InterfaceBase.TriggerOnType.TriggerOnAnalogue)
					{
						switch(m_nTriggerComparisonAnalogue)
						{
							case InterfaceBase.TriggerComparisonType.HigherThanMax:
							{
								m_StreamRealTime.nTriggerState = TriggerState.Stage2;
								m_StreamRealTime.bTestHigher = true;
								break;
							}
							case InterfaceBase.TriggerComparisonType.HigherThanConstant:
							{
								m_StreamRealTime.nTriggerState = TriggerState.Stage2;
								m_StreamRealTime.bTestHigher = false;
								break;
							}
							case InterfaceBase.TriggerComparisonType.LowerThanMin:
							{
								m_StreamRealTime.nTriggerState = TriggerState.Stage1;
								m_StreamRealTime.bTestHigher = true;
								break;
							}
							case InterfaceBase.TriggerComparisonType.LowerThanConstant:
							{
								m_StreamRealTime.nTriggerState = TriggerState.Stage1;
								m_StreamRealTime.bTestHigher = false;
								break;
							}
						}
					}
					else
					{
						m_StreamRealTime.nTriggerState = TriggerState.Triggered;
					}

					bIsTriggered = m_StreamRealTime.nTriggerState == TriggerState.Triggered;
				}

				// While waiting for the trigger, a status message is shown; each timer handler
				// clears it once triggering happens.
				if(bIsTriggered)
				{
					m_bStillWaitingForTrigger = false;
				}
				else
				{
					m_bStillWaitingForTrigger = true;
					m_Parent.SetStatusText(MT.LU("LOGGING_S5"));
				}

				// When the server is running, it receives the new setup, the current data and the
				// start-of-logging notice before its busy state is set and the local redirect is
				// paused; Stop undoes the last two.
				if(SSServer.ServerStarted)
				{
					SSServer_SendNewSetup(SSServer.ToClients.All);
					SSGraphModeSendNewData(SSServer.ToClients.All);
					SSGraphModeStartLogging(SSSerialise.StartLoggingType.RealTime);
					m_Parent.DoSSServer_SetViewerBusyState(true, "", "");
					SSLocalLoggerRedirect.Pause();
				}

				JalreNex.KeepAwake.Start();
				if(!m_Parent.m_if.GetCapabilities().bNeedsStreamingForRealTime)
				{
					// The thread starts only after all shared state above is set. The UI timer
					// then drains the queued readings every 100 ms.
					m_threadLogging.Start();

					m_timer = new System.Windows.Forms.Timer();
					m_timer.Tick += new EventHandler(TimerEventProcessor);
					m_timer.Interval = 100; // 0.1 sec
					m_timer.Enabled = true;
				}
				else
				{
					// The timer is faster at 10 ms for intervals of 100 ms or less, so stream
					// items are polled often enough.
					m_Parent.m_if.RealTimeStreamStart(m_StreamRealTime.tsStreamInterval);

					m_timer = new System.Windows.Forms.Timer();
					m_timer.Tick += new EventHandler(RealTimeStreamTimerEventProcessor);
					// timer length depends on logging rate
					// < 100ms, then set the timer to be 10ms
					// > 100ms is fine, set to 100ms timer
					if(DS.tsInterval.TotalMilliseconds <= 100)
					{
						m_timer.Interval = 10;
					}
					else
					{
						m_timer.Interval = 100;
					}
					m_timer.Enabled = true;
				}
			}
		}

		/// <summary>
		/// Stops logging. It ends the thread or the stream, drops the timer, resets the interface
		/// and then updates the statistics and graph for the data that was gathered.
		/// </summary>
		protected virtual void Stop()
		{
			if(m_bLoggingIsRemote)
			{
				Stop_Remote_Logging();
			}
			else
			{
				JalreNex.KeepAwake.Stop();
				if(!m_Parent.m_if.GetCapabilities().bNeedsStreamingForRealTime)
				{
					// Signals the logging thread to finish and waits for it before touching the
					// interface, then pauses 50 ms.
					m_eventFinished.Set();
					m_threadLogging.Join();
					Thread.Sleep(50);
				}
				else
				{
					m_Parent.m_if.RealTimeStreamStop();
				}

				// m_timer is set to null so later code does not reuse a timer from a finished run.
				if(m_timer != null)
				{
					m_timer.Enabled = false;
				}
				m_timer = null;
				DS.bRunning = false;
				if(m_bStillWaitingForTrigger)
				{
					m_Parent.SetStatusText("");
				}
				m_Parent.SetToolbarAndMenuState();
				m_Parent.m_if.IndicateProgramMode(InterfaceBase.ProgramMode.ProgramModeNormal);
				m_Parent.m_if.Close();

				// if at least one function has DoStopModifications,
				// then when we stop the program we need to
				// 1) recalculate everything
				//   OR
				// 2) remove any  moots that were found in program mode
				bool bRedrawGraphAndList = false;
				bool bResizeGraph = false;
				// If any pre-function's DoStopModifications returns true, the graph and list are
				// redrawn; if any has bAutoMinMax set, the graph is resized.
				foreach(FunctionBase fb in DS.alPreFunctions)
				{
					if(fb.DoStopModifications())
					{
						bRedrawGraphAndList = true;
					}
				}

				foreach(FunctionBase fb in DS.alPreFunctions)
				{
					if(fb.bAutoMinMax)
					{
						bResizeGraph = true;
					}
				}

				if(DS.bShowStatistics)
				{
					CalcStatistics();
					bRedrawGraphAndList = true;
				}

				// A run that ends short of m_nNumSamplesToTake, such as a partial snapshot copy,
				// needs the finished graph resized to the data actually held.
				if(m_nNumSamplesToTake != DS.GetMaxChannelSize())
				// can happen if snapshot copy, and not full dataset
				{
					ResizeFinishedGraph();
					bResizeGraph = true;
				}

				// A resize also repopulates the graph and refreshes the list's time column before
				// the graph is invalidated.
				if(bRedrawGraphAndList || bResizeGraph)
				{
					if(bResizeGraph)
					{
						m_graphical.Repopulate(false, ViewGraphical.RepopType.Normal);
						m_dlv.ResetTimeColumnText();
						m_dlv.Invalidate(true);
					}
					m_graphical.Invalidate(true);
				}

				// clear header data
				for(int nLoop = 0; nLoop < DS.NumChannels; nLoop++)
				{
					// Sets every header value to NaN so no stale live readings stay shown after
					// logging ends.
					m_topDisplay.SetData(nLoop, Single.NaN);
				}

				if(SSServer.ServerStarted)
				{
					SSGraphModeStopLogging();
					m_Parent.DoSSServer_SetViewerBusyState(false, "", "");
					SSLocalLoggerRedirect.Resume();
				}
			}
		}
		#endregion // Start/Stop

		#region Test Mode
		/// <summary>
		/// Opens the interface in logging mode and runs a logging thread at 250 ms for up to
		/// 1,000,000 readings, without resetting channels or sample counters. It shares
		/// TimerEventProcessor and the thread fields with normal threaded logging.
		/// </summary>
		private void DoTestModeSetup()
		{
			// Uses the same open, interface check and program-mode sequence as Start, closing the
			// interface on each later failure.
			if(!m_Parent.m_if.Open())
			{
				RTLHelp.RTLMessageBoxShow(MT.LU("TMSTART_S1"));
				return;
			}
			if(!m_Parent.Wizard_IsInterfaceStillSame())
			{
				RTLHelp.RTLMessageBoxShow(MT.LU("START_S4"));
				m_Parent.m_if.Close();
				return;
			}
			if(!m_Parent.m_if.IndicateProgramMode(InterfaceBase.ProgramMode.ProgramModeLogging))
			{
				RTLHelp.RTLMessageBoxShow(MT.LU("TMSTART_S1"));
				m_Parent.m_if.Close();
				return;
			}

			// Test mode never runs as easy logging.
			m_bActuallyEasyLogging = false;

			DS.bRunning = true;
			m_bInTestMode = true;
			m_Parent.SetToolbarAndMenuState();

			m_nOldTopDisplayIndex = 0;

			m_eventFinished = new AutoResetEvent(false);
			m_classRealTimeLogging = new ThreadRealTimeLogging(m_Parent, new TimeSpan(0, 0, 0, 0, 250), 1000000, 
				m_bActuallyEasyLogging, 
				m_eventFinished, 
				0, InterfaceBase.TriggerOnType.TriggerOnAnalogue, InterfaceBase.TriggerComparisonType.HigherThanConstant, 0,
				true);

			int nUnitType = m_Parent.m_if.GetUnitType();
			if(nUnitType != 23)
			{
				m_threadLogging = new Thread(new ThreadStart(m_classRealTimeLogging.ThreadProc));
			}
			else
			{
				m_threadLogging = new Thread(new ThreadStart(m_classRealTimeLogging.HidThreadProc));
			}
			// trying to give optimal performance on dual core/hyper threading machines
			// can usurp normal threads... means that usb reads return very few bytes, if any
			m_threadLogging.Priority = ThreadPriority.Highest;
			m_threadLogging.Start();

			m_timer = new System.Windows.Forms.Timer();
			m_timer.Tick += new EventHandler(TimerEventProcessor);
			// one timer event called every 100ms, but requesting 250ms readings
			m_timer.Interval = 100; // 0.1 sec
			m_timer.Enabled = true;

			JalreNex.KeepAwake.Start();
		}

		/// <summary>
		/// Ends test mode: signals and joins the thread, pauses 400 ms, drops the timer, clears the
		/// running and test-mode flags, then resets the interface mode and closes it.
		/// </summary>
		protected void DoTestModeStop()
		{
			m_eventFinished.Set();
			m_threadLogging.Join();
			Thread.Sleep(400);
			JalreNex.KeepAwake.Stop();

			if(m_timer != null)
			{
				m_timer.Enabled = false;
			}
			m_timer = null;

			DS.bRunning = false;
			m_bInTestMode = false;

			m_Parent.SetToolbarAndMenuState();
			m_Parent.m_if.IndicateProgramMode(InterfaceBase.ProgramMode.ProgramModeNormal);
			m_Parent.m_if.Close();
		}
		#endregion // Test Mode

		#region TimerEventProcessors
		/// <summary>
		/// Runs on the UI timer during threaded logging and test mode. It drains queued readings
		/// from DS.afLogData into channel data, stops on a communications error or a full run, then
		/// refreshes the header values from DS.afTopData.
		/// </summary>
		private void TimerEventProcessor(Object myObject, EventArgs e)
		{
			bool bNeedToUpdateHeaderData = false;
			// if code taking too long to process, too much of cpu eaten up 
			// and we might exceed the queue size
			// thread will stop filling the queue and we might miss readings!!!!!
			while(true)
			{
				// Clears the waiting-for-trigger status once the shared DS.bLoggingTriggered flag
				// is set.
				if(m_bStillWaitingForTrigger && DS.bLoggingTriggered)
				{
					m_bStillWaitingForTrigger = false;
					m_Parent.SetStatusText("");
				}
				if(DS.bCommsErrorInLogThread)
				{
					// The timer is disabled before the message box, so no further ticks are
					// handled while it is open; Stop then tears the run down.
					m_timer.Enabled = false;
					RTLHelp.RTLMessageBoxShow(MT.LU("LOGGING_S1"));
					Stop();
					return;
				}

				// The queue is empty when its read and write positions match.
				if(DS.nLogIn == DS.nLogOut)
					break;

				DS.bDirty = true;

				// DS.anChannelMap maps each sensor slot to a data channel; a negative value means
				// the slot is not in use.
				for(_Channel = 0; _Channel < DS.nNumberInterfaceSensorsPossible; _Channel++)
				{
					_DataChannel = DS.anChannelMap[_Channel];
					if(_DataChannel >= 0)
					{
						_CalVal = DS.afLogData[DS.nLogOut, _Channel];
						_TempChannel = (ChannelInfo)DS.alChannelInfo[_DataChannel];
						_TempChannel.fData[m_nNumSamplesTaken] = _CalVal;
						_TempChannel.nDataSize++;
						DS.alChannelInfo[_DataChannel] = _TempChannel;
					}
				}
				// The read position wraps at 1024; for example, after slot 1023 it returns to 0.
				DS.nLogOut++;
				if(DS.nLogOut == 1024)
				{
					DS.nLogOut = 0;
				}

				PreFunctionDoSample(m_nNumSamplesTaken);
				if(SSServer.ServerStarted)
				{
					SSGraphSendNewSamplePoint(m_nNumSamplesTaken);
				}

				m_nNumSamplesTaken++;
				if(m_bActuallyEasyLogging)
				{
					// In easy-log mode, a full buffer keeps the readings at even indexes, doubles
					// the interval and drops the count to half plus one. For example, with 100 to
					// take, 51 readings stay and the interval goes from 1 s to 2 s. Logging then
					// continues into the freed space.
					if(m_nNumSamplesTaken == m_nNumSamplesToTake)
					{
						//reduce all channel data: fNewData[x] = fOldData[x2+0]
						for(_Channel = 0; _Channel < DS.NumChannels; _Channel++)
						{
							ChannelInfo ci = (ChannelInfo)DS.alChannelInfo[_Channel];
							int nNewSize = m_nNumSamplesTaken / 2;
							nNewSize++;// allow for zero base: 10 readings = 0->9, 10/2 = 5-> 0->4
							for(_Index = 0; _Index < nNewSize; _Index++)
							{
								ci.fData[_Index] = ci.fData[_Index * 2];
							}
							ci.nDataSize = nNewSize;
							DS.alChannelInfo[_Channel] = ci;
						}
						// reduce dwInterval
						DS.tsInterval = new TimeSpan(DS.tsInterval.Ticks * 2);

						// Uses the count from before halving, so the display spans 100 × 2 s = 200
						// s in the example above.
						DS.tsMaxDisplayTime = new TimeSpan(m_nNumSamplesTaken * DS.tsInterval.Ticks);
						DS.ResetTimeFormat();
						m_graphical.HalfPredictions();

						m_nNumSamplesTaken /= 2;
						m_nNumSamplesTaken++; // zero base count!
						{
							m_graphical.Repopulate(false, ViewGraphical.RepopType.Normal);
							m_graphical.Invalidate(true);

							m_dlv.Repopulate(false);
						}

						bNeedToUpdateHeaderData = false;

						// serial logging - doing an easy log compress
						if(SSServer.ServerStarted)
						{
							SSServer.NotifyClients(SSSerialise.SeGraphEasyLogCompress(2));
						}
					}
					else
					{
						m_dlv.AddNewPoint();
						bNeedToUpdateHeaderData = true;
						m_graphical.AddNewPoint();
					}
				}
				else // is just logging
				{
					m_dlv.AddNewPoint();
					bNeedToUpdateHeaderData = true;
					m_graphical.AddNewPoint();
				}

				// Stops once the requested count is reached, making the last reading visible
				// first.
				if(m_nNumSamplesTaken == m_nNumSamplesToTake)
				{
					if(bNeedToUpdateHeaderData)
					{
						m_dlv.AddNewPoint_EnsureVisible();
					}
					Stop();
					return;
				}

				// Exits when the queue has drained; otherwise Sleep(1) yields briefly before the
				// next reading.
				if(DS.nLogIn == DS.nLogOut) 
					break;
				Thread.Sleep(1);
			}

			// Scrolling the list to the newest reading happens once per tick rather than once per
			// reading.
			if(bNeedToUpdateHeaderData)
			{
				m_dlv.AddNewPoint_EnsureVisible();
			}

			// now do the s->h updates here!
			_SingleRef = DS.nTopDataLastest;
			// DS.nTopDataLastest selects the newest row of DS.afTopData. If it has not changed
			// since the last tick, the header is left alone; Start resets m_nOldTopDisplayIndex to
			// 0.
			if(_SingleRef == m_nOldTopDisplayIndex)
			{
				return;
			}
			m_nOldTopDisplayIndex = _SingleRef;
			for(_Channel = 0; _Channel < DS.nNumberInterfaceSensorsPossible; _Channel++)
			{
				_DataChannel = DS.anChannelMap[_Channel];
				if(_DataChannel >= 0)
				{
					_CalVal = DS.afTopData[_SingleRef, _Channel];
					m_topDisplay.SetData(_DataChannel, _CalVal);
				}
			}

			// all the s->h updates
			if(SSServer.ServerStarted)
			{
				// The server header array is indexed by data channel, and channels with no mapped
				// sensor stay NaN.
				float[] afValues = new float[DS.NumChannels]; // some channels may not be present
				// set them to NaN
				for(int nLoopChan = 0; nLoopChan < afValues.Length; nLoopChan++)
				{
					afValues[nLoopChan] = Single.NaN;
				}
				for(int nLoop = 0; nLoop < DS.nNumberInterfaceSensorsPossible; nLoop++)
				{
					int nChan = DS.anChannelMap[nLoop];
					if(nChan >= 0)
					{
						float fVal = DS.afTopData[_SingleRef, nLoop];
						afValues[nChan] = fVal;
					}
				}
				SSServer.NotifyClients(SSSerialise.SeGraphUpdateHeader(afValues));
			}
		}

		/// <summary>
		/// Runs on the UI timer for streaming interfaces. Each new stream item counts toward two
		/// limits: every nUpdateReadingLimit items one reading is stored (if the trigger allows
		/// it), and every nUpdateHeaderLimit items the header is refreshed.
		/// </summary>
		private void RealTimeStreamTimerEventProcessor(Object myObject, EventArgs e)
		{
			if(m_bStillWaitingForTrigger && m_StreamRealTime.nTriggerState == TriggerState.Triggered)
			{
				m_bStillWaitingForTrigger = false;
				m_Parent.SetStatusText("");
			}

			while(true)
			{
				bool bNeedToUpdateHeaderData;
				float[] afValues = new float[DS.anChannelMap.Length];
				bool bNewDataAvailable = false;
				// A failed stream read stops logging, with the timer disabled before the message
				// box, as in TimerEventProcessor.
				if(!m_Parent.m_if.RealTimeStreamGetData(ref afValues, ref bNewDataAvailable))
				{
					m_timer.Enabled = false;
					RTLHelp.RTLMessageBoxShow(MT.LU("LOGGING_S1"));
					Stop();
					return;
				}
				// Returning when no item is waiting ends the tick; the next tick polls again.
				if(!bNewDataAvailable)
				{
					return;
				}

				m_StreamRealTime.nUpdateReadingCount++;
				// readings and pre function processing
				if(m_StreamRealTime.nUpdateReadingCount == m_StreamRealTime.nUpdateReadingLimit)
				{
					m_StreamRealTime.nUpdateReadingCount = 0;

					DS.bDirty = true;

					// Readings are stored only when RealTimeStreamTestTrigger returns true for
					// these values; before that, items still count toward the header refresh
					// below.
					if(RealTimeStreamTestTrigger(afValues))
					{
						for(int nLoop = 0; nLoop < DS.nNumberInterfaceSensorsPossible; nLoop++)
						{
							int nChan = DS.anChannelMap[nLoop];
							if(nChan >= 0)
							{
								float fVal = afValues[nLoop];
								ChannelInfo ci = (ChannelInfo)DS.alChannelInfo[nChan];
								ci.fData[m_nNumSamplesTaken] = fVal;
								ci.nDataSize++;
								DS.alChannelInfo[nChan] = ci;
							}
						}

						PreFunctionDoSample(m_nNumSamplesTaken);
						if(SSServer.ServerStarted)
						{
							SSGraphSendNewSamplePoint(m_nNumSamplesTaken);
						}

						m_nNumSamplesTaken++;
						if(m_bActuallyEasyLogging)
						{
							// Easy-log compression works as in TimerEventProcessor, followed by
							// adjustment of the stream settings.
							if(m_nNumSamplesTaken == m_nNumSamplesToTake)
							{
								//reduce all channel data: fNewData[x] = fOldData[x2+0]
								for(int nChan = 0; nChan < DS.NumChannels; nChan++)
								{
									ChannelInfo ci = (ChannelInfo)DS.alChannelInfo[nChan];
									int nNewSize = m_nNumSamplesTaken / 2;
									nNewSize++;// allow for zero base: 10 readings = 0->9, 10/2 = 5-> 0->4
									for(int nLoopReadings = 0; nLoopReadings < nNewSize; nLoopReadings++)
									{
										ci.fData[nLoopReadings] = ci.fData[nLoopReadings * 2];
									}
									ci.nDataSize = nNewSize;
									DS.alChannelInfo[nChan] = ci;
								}
								// reduce dwInterval
								DS.tsInterval = new TimeSpan(DS.tsInterval.Ticks * 2);

								DS.tsMaxDisplayTime = new TimeSpan(m_nNumSamplesTaken * DS.tsInterval.Ticks);
								DS.ResetTimeFormat();
								m_graphical.HalfPredictions();

								m_nNumSamplesTaken /= 2;
								m_nNumSamplesTaken++; // zero base count!
								{
									m_graphical.Repopulate(false, ViewGraphical.RepopType.Normal);
									m_graphical.Invalidate(true);

									m_dlv.Repopulate(false);
								}

								bNeedToUpdateHeaderData = false;

								// serial logging - doing an easy log compress
								if(SSServer.ServerStarted)
								{
									SSServer.NotifyClients(SSSerialise.SeGraphEasyLogCompress(2));
								}

								// Easy log streaming mode - halve the streaming ratio
								if(m_StreamRealTime.tsStreamInterval.TotalMilliseconds < 240)
								{
									m_StreamRealTime.nUpdateReadingLimit *= 2;
									m_StreamRealTime.tsStreamInterval = new TimeSpan(
										m_StreamRealTime.tsStreamInterval.Ticks * 2);
								}
								else if(m_StreamRealTime.tsStreamInterval.TotalMilliseconds == 240)
								{
									m_Parent.m_if.RealTimeStreamStop();
									m_StreamRealTime.tsStreamInterval = new TimeSpan(0, 0, 0, 0, 480);
									m_StreamRealTime.nUpdateHeaderCount = 0;
									m_StreamRealTime.nUpdateHeaderLimit = 1;
									m_StreamRealTime.nUpdateReadingCount = 0;
									m_StreamRealTime.nUpdateReadingLimit = 1;
									m_Parent.m_if.RealTimeStreamStart(m_StreamRealTime.tsStreamInterval);
									// timers are fine at 100ms...
									m_timer.Interval = 100;
								}
								else
								{
									m_StreamRealTime.nUpdateReadingLimit *= 2;
									m_StreamRealTime.tsStreamInterval = new TimeSpan(
										m_StreamRealTime.tsStreamInterval.Ticks * 2);
								}
							}
							else
							{
								m_dlv.AddNewPoint();
								bNeedToUpdateHeaderData = true;
								m_graphical.AddNewPoint();
							}
						}
						else // is just logging
						{
							m_dlv.AddNewPoint();
							bNeedToUpdateHeaderData = true;
							m_graphical.AddNewPoint();
						}

						// A run that reaches its sample count makes the last reading visible and
						// stops.
						if(m_nNumSamplesTaken == m_nNumSamplesToTake)
						{
							if(bNeedToUpdateHeaderData)
							{
								m_dlv.AddNewPoint_EnsureVisible();
							}
							Stop();
							return;
						}
						if(bNeedToUpdateHeaderData)
						{
							m_dlv.AddNewPoint_EnsureVisible();
						}
					}
				}

				// header data
				m_StreamRealTime.nUpdateHeaderCount++;
				// Shows the raw latest values in the header, including while waiting for a
				// trigger, and sends them to server clients indexed by data channel.
				if(m_StreamRealTime.nUpdateHeaderCount == m_StreamRealTime.nUpdateHeaderLimit)
				{
					m_StreamRealTime.nUpdateHeaderCount = 0;
					for(int nLoop = 0; nLoop < DS.nNumberInterfaceSensorsPossible; nLoop++)
					{
						int nChan = DS.anChannelMap[nLoop];
						if(nChan >= 0)
						{
							m_topDisplay.SetData(nChan, afValues[nLoop]);
						}
					}

					// all the s->h updates
					if(SSServer.ServerStarted)
					{
						float[] afValues2 = new float[DS.NumChannels]; // some channels may not be present
						// set them to NaN
						for(int nLoop = 0; nLoop < afValues2.Length; nLoop++)
						{
							afValues2[nLoop] = Single.NaN;
						}
						for(int nLoop = 0; nLoop < DS.nNumberInterfaceSensorsPossible; nLoop++)
						{
							int nChan = DS.anChannelMap[nLoop];
							if(nChan >= 0)
							{
								afValues2[nChan] = afValues[nLoop];
							}
						}
						SSServer.NotifyClients(SSSerialise.SeGraphUpdateHeader(afValues2));
					}
				}
			}
		}
		#endregion // TimerEventProcessors

	}
}
