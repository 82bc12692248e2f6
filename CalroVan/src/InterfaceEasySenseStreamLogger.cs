/*
 * Collects a fast or scope log on a background thread and hands it back as calibrated values.
 * SetupStreamLog stores the settings, works out the pre-trigger count, starts the stream for the
 * channel mask and then LogThreadProc, which reads raw samples, runs IsTriggered on each until it
 * fires, then fills m_alSamples up to m_nLogs. The thread and the callers share the volatile flags
 * and the sample list. Callers poll FastAndScopeIsScanFinished, then call
 * RetrieveLastDataSetWithDelete_Open, RetrieveDataSet_GetAnalogueInfo, the channel info and
 * RetrieveDataSet_GetAnalogueSamples once per sample, in that order.
 */
using System;
using System.Collections;
using System.Threading;
using JalreNex;

namespace CalroVan
{
	/// <summary>
	/// Fast and scope logging in stream mode (loggers with the stream command): the samples are
	/// streamed over the open port (InterfaceEasySenseHidStream) and kept here, so nothing is
	/// stored in the logger. The trigger is tested here on the streamed samples, with the
	/// pre-trigger samples kept in front of it; the log ends after the number of samples asked
	/// for, or when it is aborted.
	/// </summary>
	public class InterfaceEasySenseStreamLogger
	{
		private InterfaceEasySense m_ies;
		private IntPtr m_hSerial;
		private InterfaceEasySenseHidStream m_stream;
		private Thread m_thread;
		/// <summary>
		/// Set by the logging thread as its last step; Stop clears it so no finished signal is
		/// sent.
		/// </summary>
		private AutoResetEvent m_areDone;

		// Set up.
		private InterfaceBase.TriggerOnType m_nTriggerOn;
		private DateTime m_dtStart;
		private InterfaceBase.TriggerComparisonType m_nComparison;
		private int m_nTriggerChannel;
		private float m_fTriggerValue;
		private TimeSpan m_tsInterval;
		/// <summary>
		/// Channel bit mask, bit i for channel i (0 to 7), cut to 8 bits in SetupStreamLog.
		/// </summary>
		private int m_nChannels;
		private int m_nLogs;
		/// <summary>
		/// Samples kept in front of the trigger, e.g. 200 logs at N_25PC gives 200 / 4 = 50.
		/// </summary>
		private int m_nPreTrigger;

		// State, shared with the logging thread.
		private volatile bool m_bFinished = false;
		private volatile bool m_bAbort = false;
		private volatile bool m_bForceTrigger = false;
		private volatile bool m_bCommsError = false;
		/// <summary>
		/// Each entry is an int[8] of raw readings indexed by hardware channel.
		/// </summary>
		private ArrayList m_alSamples = new ArrayList();
		/// <summary>
		/// Count of samples before the triggering one, so it is also the index of the triggering
		/// sample.
		/// </summary>
		private int m_nPreTriggerSample;
		private DateTime m_dtTriggered;

		// Retrieve.
		private int[] m_anChannel;
		/// <summary>
		/// Next sample that RetrieveDataSet_GetAnalogueSamples returns.
		/// </summary>
		private int m_nRetrieveIndex;

		public InterfaceEasySenseStreamLogger(InterfaceEasySense ies, IntPtr hSerial)
		{
			m_ies = ies;
			m_hSerial = hSerial;
		}

		/// <summary>
		/// Returns false when the logger does not acknowledge the start; no thread then runs and
		/// m_bFinished stays false.
		/// </summary>
		public bool SetupStreamLog(InterfaceBase.TriggerOnType nTriggerOn, DateTime dtStart,
			InterfaceBase.TriggerComparisonType nTriggerComparison, int nAnalogueTriggerChannel,
			float fAnalogueValue, InterfaceBase.TriggerDigitalChannelType nDigitalTriggerChannel,
			InterfaceBase.TriggerPrePositionType nPreTriggerPos, TimeSpan tsInterval, int nChannelsToLog,
			int nLogsToTake, AutoResetEvent areLogFinished)
		{
			m_nTriggerOn = nTriggerOn;
			m_dtStart = dtStart;
			m_nComparison = nTriggerComparison;
			m_nTriggerChannel = nAnalogueTriggerChannel;
			m_fTriggerValue = fAnalogueValue;
			m_tsInterval = tsInterval;
			m_nChannels = nChannelsToLog & 0xff;
			m_nLogs = nLogsToTake;
			m_areDone = areLogFinished;
			m_nPreTrigger = 0;
			// A pre-trigger share is only used for the trigger types other than None and Time; any
			// other position leaves it 0, e.g. 100 logs at N_75PC gives 100 * 3 / 4 = 75.
			if(nTriggerOn != InterfaceBase.TriggerOnType.None && nTriggerOn != InterfaceBase.TriggerOnType.Time)
			{
				switch(nPreTriggerPos)
				{
					case InterfaceBase.TriggerPrePositionType.N_25PC: m_nPreTrigger = nLogsToTake / 4; break;
					case InterfaceBase.TriggerPrePositionType.N_50PC: m_nPreTrigger = nLogsToTake / 2; break;
					case InterfaceBase.TriggerPrePositionType.N_75PC: m_nPreTrigger = nLogsToTake * 3 / 4; break;
					case InterfaceBase.TriggerPrePositionType.N_100PC: m_nPreTrigger = nLogsToTake; break;
				}
			}
			m_alSamples.Clear();
			// All flags are reset so the same object can run a new log.
			m_bFinished = m_bAbort = m_bForceTrigger = m_bCommsError = false;

			m_stream = new InterfaceEasySenseHidStream(m_ies);
			if(!m_stream.Start(m_nChannels, tsInterval))
				return false;
			m_thread = new Thread(new ThreadStart(LogThreadProc));
			m_thread.IsBackground = true;
			m_thread.Start();
			return true;
		}

		private void LogThreadProc()
		{
			bool bTriggered = false;
			float fLast = float.NaN;
			// NaN as the previous value makes both edge tests false on the first sample, since any
			// comparison with NaN is false.
			while(!m_bAbort)
			{
				int[] anRaw;
				bool bNew;
				// A broken frame or port error ends the log, but the stream is still stopped and
				// the event still set below.
				if(!m_stream.ReadNext(out anRaw, out bNew))
				{
					m_bCommsError = true;
					break;
				}
				if(!bNew)
				{
					// No whole frame has arrived yet; poll again shortly.
					Thread.Sleep(1);
					continue;
				}
				// ReadNext hands back the stream's own array, which the next frame overwrites, so
				// each kept sample needs its own copy.
				int[] anSample = (int[])anRaw.Clone();
				if(!bTriggered)
				{
					bTriggered = IsTriggered(anSample, ref fLast);
					if(bTriggered)
					{
						// Only the pre-trigger samples stay in front of a trigger; Auto's forced
						// trigger keeps the readings taken.
						if(!m_bForceTrigger && m_alSamples.Count > m_nPreTrigger)
							m_alSamples.RemoveRange(0, m_alSamples.Count - m_nPreTrigger);
						// E.g. 180 samples held at the trigger with 50 pre-trigger: 130 are
						// dropped and the triggering sample lands at index 50.
						m_nPreTriggerSample = m_alSamples.Count;
						m_dtTriggered = DateTime.Now;
					}
				}
				lock(m_alSamples.SyncRoot)
				{
					m_alSamples.Add(anSample);
					// Before the trigger the last sweep is kept: Auto shows it when no trigger comes.
					if(!bTriggered && m_alSamples.Count > m_nLogs)
						m_alSamples.RemoveAt(0);
				}
				// The count includes the pre-trigger samples, so 200 logs with 50 before the
				// trigger end after 150 more.
				if(bTriggered && m_alSamples.Count >= m_nLogs)
					break;
			}
			// Aborted before any trigger: every sample held counts as pre-trigger and the trigger
			// time is now.
			if(!bTriggered)
			{
				m_nPreTriggerSample = m_alSamples.Count;
				m_dtTriggered = DateTime.Now;
			}
			// The stream is stopped before m_bFinished is set, so retrieval's later table reads
			// find the port quiet.
			m_stream.StopStream();
			m_bFinished = true;
			if(m_areDone != null)
				m_areDone.Set();
		}

		private bool IsTriggered(int[] anSample, ref float fLast)
		{
			// A forced trigger wins over every trigger type.
			if(m_bForceTrigger)
				return true;
			switch(m_nTriggerOn)
			{
				case InterfaceBase.TriggerOnType.None:
					return true;
				case InterfaceBase.TriggerOnType.Time:
					return DateTime.Now >= m_dtStart;
				case InterfaceBase.TriggerOnType.Analogue:
				{
					// The previous value is updated on every sample, so edge tests compare two
					// consecutive samples: with a level of 2.0, 1.8 then 2.1 fires RisingEdge.
					int ch = m_nTriggerChannel % 8;
					float fValue = m_ies.Calibrate(anSample[ch], ref m_ies.m_aSensorCalInfo[ch]);
					float fBefore = fLast;
					fLast = fValue;
					switch(m_nComparison)
					{
						case InterfaceBase.TriggerComparisonType.Higher: return fValue > m_fTriggerValue;
						case InterfaceBase.TriggerComparisonType.Lower: return fValue < m_fTriggerValue;
						case InterfaceBase.TriggerComparisonType.RisingEdge: return fBefore < m_fTriggerValue && fValue >= m_fTriggerValue;
						case InterfaceBase.TriggerComparisonType.FallingEdge: return fBefore > m_fTriggerValue && fValue <= m_fTriggerValue;
					}
					return false;
				}
			}
			// Enter and the digital inputs trigger by ForceTrigger.
			return false;
		}

		/// <summary>
		/// The return is false only on a comms error; bResult tells whether the thread has ended.
		/// </summary>
		public bool FastAndScopeIsScanFinished(out bool bResult)
		{
			bResult = m_bFinished;
			return !m_bCommsError;
		}

		/// <summary>
		/// Ends the log now with the samples taken so far.
		/// </summary>
		public void AbortLogging()
		{
			m_bAbort = true;
			// Join waits until the thread has stopped the stream and set m_bFinished.
			if(m_thread != null)
				m_thread.Join();
		}

		/// <summary>
		/// Ends the stream and the logging thread (the scope mode leaving).
		/// </summary>
		public void Stop()
		{
			m_areDone = null;
			AbortLogging();
		}

		public void ForceTrigger()
		{
			m_bForceTrigger = true;
		}

		public bool TestScopeCommsError()
		{
			return m_bCommsError;
		}

		/// <summary>
		/// False until the log has ended, or when it holds no samples.
		/// </summary>
		public bool RetrieveLastDataSetWithDelete_Open(out InterfaceBase.RetrieveDataType nRetrieveType)
		{
			nRetrieveType = InterfaceBase.RetrieveDataType.Continuous;
			if(!m_bFinished || m_alSamples.Count == 0)
				return false;
			// The logged channels in order; their calibration tables are read now that the
			// stream has stopped.
			ArrayList alChannels = new ArrayList();
			for(int i = 0; i < 8; i++)
			{
				if((m_nChannels & (1 << i)) == 0)
					continue;
				string strName, strUnits;
				float fMin, fMax;
				int nDps, nSensorID;
				bool bIsNoSensor;
				InterfaceBase.SensorClass nClass;
				if(!m_ies.GetAnalogueChannelInfo(i, out strName, out strUnits, out fMin, out fMax, out nDps, out nClass, out nSensorID, out bIsNoSensor))
					return false;
				alChannels.Add(i);
			}
			// Maps retrieval channel order to hardware channels, e.g. mask 0x05 gives {0, 2}.
			m_anChannel = (int[])alChannels.ToArray(typeof(int));
			m_nRetrieveIndex = 0;
			return true;
		}

		public bool RetrieveDataSet_GetAnalogueInfo(out int nNumChannels, out int nNumSamples, out bool bPreTriggerExists, out int nPreTriggerSample, out TimeSpan tsInterval, out DateTime dtStartTime, out string strDescription)
		{
			nNumChannels = m_anChannel.Length;
			nNumSamples = m_alSamples.Count;
			bPreTriggerExists = m_nPreTriggerSample > 0;
			nPreTriggerSample = m_nPreTriggerSample;
			tsInterval = m_tsInterval;
			// Back-dates the trigger time by the pre-trigger samples: 50 samples at 10 ms start
			// 0.5 s earlier.
			dtStartTime = m_dtTriggered - new TimeSpan(m_tsInterval.Ticks * m_nPreTriggerSample);
			strDescription = "";
			return true;
		}

		public bool RetrieveDataSet_GetAnalogueChannelInfo(int nChannel, out string strName, out string strUnits, out float fMin, out float fMax, out int nDps, out InterfaceBase.SensorClass nSensorClass)
		{
			strName = strUnits = "";
			fMin = fMax = 0;
			nDps = 0;
			nSensorClass = InterfaceBase.SensorClass.SC00_NoSensor;
			if(nChannel < 0 || nChannel >= m_anChannel.Length)
				return false;
			InterfaceBase.SensorCalInfo sci = m_ies.m_aSensorCalInfo[m_anChannel[nChannel]];
			strName = sci.strName;
			strUnits = sci.strUnits;
			// Min and max come from the calibration end points in whichever order they are stored.
			fMin = Math.Min(sci.fFirst, sci.fLast);
			fMax = Math.Max(sci.fFirst, sci.fLast);
			nDps = sci.nDps;
			nSensorClass = sci.nSensorClass;
			return true;
		}

		public bool RetrieveDataSet_GetAnalogueSamples(ref float[] fAnalogueData)
		{
			if(m_nRetrieveIndex >= m_alSamples.Count)
				return false;
			int[] anSample = (int[])m_alSamples[m_nRetrieveIndex++];
			for(int j = 0; j < m_anChannel.Length; j++)
				fAnalogueData[j] = m_ies.Calibrate(anSample[m_anChannel[j]], ref m_ies.m_aSensorCalInfo[m_anChannel[j]]);
			return true;
		}
	}
}
