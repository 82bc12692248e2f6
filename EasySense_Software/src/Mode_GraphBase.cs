/*
 * Builds and drives the graph screen, docking the list view, graph, optional scope view and top
 * display into the centre panel, then mapping each selected sensor and each pre-function to a
 * channel before refreshing those views. When the server is started it serialises the channel
 * setup and sample values to clients, splitting the values into packets of about 10 KB that end
 * with a separate end message. As a client it reads a type byte from each received message,
 * decodes it and writes the values into the matching channel buffers. Menu and toolbar handlers
 * copy the table or graph to the clipboard, delete selected samples, erase a channel or merge a
 * file. State is shared through DS.alChannelInfo, DS.abSelections and DS.atsTimeStamps and the
 * views m_dlv, m_graphical and m_topDisplay, which are repopulated or invalidated after each
 * change.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Microsoft.Win32;
using JalreNex;
using CalroVan;

namespace EasySense_Software
{
	/// <summary>
	/// Main Graph mode.  Base class - Mode_GraphMeters and Mode_GraphSensors
	/// provide complete drawing of their graphs viewports
	/// </summary>
	public partial class Mode_GraphBase : ModeBase
	{
		// Methods

		public override void Redisplay()
		{
			// Layout stays suspended until every view has been re-docked, so the panel is laid out
			// once, at ResumeLayout, and not after every Add.
			m_Parent.CentrePanel.SuspendLayout();
			m_panelSub.Controls.Clear();
			
			m_Parent.CentrePanel.Focus();

			// Dock views in
			m_dlv.Dock = DockStyle.Left;
			// The splitter docks directly to the right of m_dlv, and its zero minimums let the
			// user drag either side down to nothing.
			m_splitter.Dock = DockStyle.Left;
			m_splitter.MinExtra = 0;
			m_splitter.MinSize = 0;
			m_graphical.Dock = DockStyle.Fill;

			// Windows Forms docks the last added control first, so the Fill view is added first
			// and gets whatever space the edge-docked controls leave. In scope mode m_scope takes
			// the right edge, giving list, splitter, graph and scope from left to right.
			if (DS.nProgMode == DS.ProgramModeType.Graph_Scope)
			{
				m_scope.Dock = DockStyle.Right;
				m_panelSub.Controls.Add(m_graphical);
				m_panelSub.Controls.Add(m_scope);
				m_panelSub.Controls.Add(m_splitter);
				m_panelSub.Controls.Add(m_dlv);
			}
			else
			{
				m_panelSub.Controls.Add(m_graphical);
				m_panelSub.Controls.Add(m_splitter);
				m_panelSub.Controls.Add(m_dlv);
			}

			m_topDisplay.Dock = DockStyle.Top;
			m_panelSub.Dock = DockStyle.Fill;

			// Clear centrePanel
			m_Parent.CentrePanel.Controls.Clear();

			// Setup some magic #s
			int nMinHeight = SystemInformation.PrimaryMonitorMaximizedWindowSize.Height / 9;
			// With a maximized height of 900 pixels, nMinHeight is 100: the top display can shrink
			// to 100 pixels and the area below the splitter to 150.
			int nMinUnDockedHeightExtra = 150;

			// Add the controls
			m_topDisplay.Dock = DockStyle.Top;
			m_splitterTop.Dock = DockStyle.Top;
			m_splitterTop.MinSize = nMinHeight;
			m_splitterTop.MinExtra = nMinUnDockedHeightExtra;
			m_panelSub.Dock = DockStyle.Fill;
			// The same reverse docking order applies here: m_topDisplay, added last, takes the top
			// edge, m_splitterTop sits under it and m_panelSub fills the rest.
			m_Parent.CentrePanel.Controls.Add(m_panelSub);
			m_Parent.CentrePanel.Controls.Add(m_splitterTop);
			m_Parent.CentrePanel.Controls.Add(m_topDisplay);

			m_Parent.CentrePanel.ResumeLayout(true);
			// The split position is set only after layout resumes, when the docked sizes are
			// known, so the top display starts at its minimum height.
			m_splitterTop.SplitPosition = nMinHeight;

			base.Redisplay();
		}


		public override bool InitialRead()
		{
			// Sensor details are read before the channels are built, because SetupNewChannels
			// reads the selection, name and range of every entry in m_Parent.m_wd.
			m_Parent.Wizard_ReadSensorDetails();

			SetupNewChannels(NewSetupAction.All_Channels_Visible, NewSetupActionP2.Normal);

			return true;
		}

		public override void DoWizard()
		{
			// Abstract - override where neccessary
		}

		/// <summary>
		/// Copies the eight trigger fields into the wizard dialog. Wizard_GetTriggerState copies
		/// the same fields back, so a field added to one method must also be added to the other.
		/// </summary>
		protected void Wizard_SetTriggerState(DialogGraphicalWizard dlg)
		{
			dlg.fTriggerValue = m_fTriggerLevel;
			dlg.dtTriggerTime = m_dtTriggerTime;
			dlg.nTriggerOn = m_nTriggerOn;
			dlg.nTriggerComparisonAnalogue = m_nTriggerComparisonAnalogue;
			dlg.nTriggerComparisonDigital = m_nTriggerComparisonDigital;
			dlg.nTriggerAnalogueChannel = m_nTriggerAnalogueChannel;
			dlg.nTriggerDigitalChannel = m_nTriggerDigitalChannel;
			dlg.nPreTriggerPos = m_nTriggerPrePosition;
		}

		protected void Wizard_GetTriggerState(DialogGraphicalWizard dlg)
		{
			m_fTriggerLevel = dlg.fTriggerValue;
			m_dtTriggerTime = dlg.dtTriggerTime;
			m_nTriggerOn = dlg.nTriggerOn;
			m_nTriggerComparisonAnalogue = dlg.nTriggerComparisonAnalogue;
			m_nTriggerComparisonDigital = dlg.nTriggerComparisonDigital;
			m_nTriggerAnalogueChannel = dlg.nTriggerAnalogueChannel;
			m_nTriggerDigitalChannel = dlg.nTriggerDigitalChannel;
			m_nTriggerPrePosition = dlg.nPreTriggerPos;
		}



		/// <summary>
		/// Builds the channel list in two passes, sensors then pre-functions, and then repopulates
		/// the views. DS.nPreFunctionBase holds the channel count from before this call, and the
		/// snapshot-copy path uses it to turn the current count into an index relative to that
		/// starting point.
		/// </summary>
		protected void SetupNewChannels(NewSetupAction setupAction, NewSetupActionP2 nAction2)
		{
			// Find base index for functions (tells us where we are now)
			DS.nPreFunctionBase = DS.NumChannels;

			// *** Sensor channels ***
			int n;
			for (n = 0; n < DS.nNumberInterfaceSensorsPossible; n++)
			{
				// Sensor is visible - map
				if (m_Parent.m_wd[n].bSelected)
				{
					// A selected sensor's map entry records DS.NumChannels at this moment, which
					// is where its channel is appended. An unselected sensor gets -1 so that
					// lookups can skip it.
					DS.anChannelMap[n] = DS.NumChannels;

					string strName = m_Parent.m_wd[n].strName;
					float fMin = m_Parent.m_wd[n].fRangeMin;
					float fMax = m_Parent.m_wd[n].fRangeMax;

					// handle suffix information setup by copy from snapshot download
					if (nAction2 == NewSetupActionP2.SnapShotCopy)
					{
						// In snapshot-copy mode overrides are looked up by the relative index
						// (channel count minus nPreFunctionBase) and then copied to the absolute
						// index. In the other case the absolute index is used directly.
						DS.Override_Override(DS.NumChannels - DS.nPreFunctionBase, ref strName, ref fMin, ref fMax);
						DS.Override_CopyIfOverridden(DS.NumChannels - DS.nPreFunctionBase, DS.NumChannels);
					}
					else
						DS.Override_Override(DS.NumChannels, ref strName, ref fMin, ref fMax);

					// append channel
					DS.AppendChannelFull(strName, m_Parent.m_wd[n].strName, m_Parent.m_wd[n].strUnits,
						fMin, fMax, m_Parent.m_wd[n].fRangeMin, m_Parent.m_wd[n].fRangeMax,
						m_Parent.m_wd[n].nDps, m_Parent.m_wd[n].nSensorClass);
				}
				else
					DS.anChannelMap[n] = -1;
			}

			// *** Pre functions ***
			for (n = 0; n < DS.alPreFunctions.Count; n++)
			{
				// Each pre-function records its destination as the channel count just before its
				// own channel is appended. Its channel is marked Virtual because no sensor on the
				// interface supplies it.
				FunctionBase fb = (FunctionBase)DS.alPreFunctions[n];
				fb.nDestinationChannel = DS.NumChannels;
				string strName, strUnits;
				float fMin, fMax;
				int nDps;
				fb.GetChannelDetails(out strName, out strUnits, out fMin, out fMax, out nDps);
				DS.AppendChannel(strName, strUnits, fMin, fMax, nDps, InterfaceBase.SensorClass.Virtual);
			}

			// *****************************
			//		REPOPULATE
			// *****************************
			bool bInitialVisible;
			// Only All_Channels_Visible makes the repopulated views show every channel at first.
			// Any other action starts them hidden.
			if (setupAction == NewSetupAction.All_Channels_Visible)
				bInitialVisible = true;
			else
				bInitialVisible = false;

			m_dlv.Repopulate(bInitialVisible);

			m_topDisplay.Repopulate();

			// The count mode is for the Q3 external sensors. Looks for the first negative reading
			// and starts the scale from then. The first few samples were showing incorrectly during testing
			// andd there is no need to see them on the graph, to start them from the first negative value fixes the problem

			if (DS.nGraphAxis == DS.GraphAxisType.Reading) 
			{
				// The same axis and interface-name test appears in SSClient_NewGraphSetup and
				// SSClient_NewGraphDataEnd, so a change to the rule must be made in all three
				// places.
				if(	m_Parent.m_if.GetCapabilities().strName == "EasySense_Q3" ||
					m_Parent.m_if.GetCapabilities().strName == "EasySense_Q5" ) 
				{
					m_graphical.Repopulate(bInitialVisible, ViewGraphical.RepopType.FindFirstNegative);
				} 
				else 
				{
					m_graphical.Repopulate(bInitialVisible, ViewGraphical.RepopType.Normal);
				}
			} 
			else 
			{
				m_graphical.Repopulate(bInitialVisible, ViewGraphical.RepopType.Normal);
			}

			m_Parent.CentrePanelInvalidate(true);
		}


		

		/// <summary>
		/// Sends the sample setup (data mode, maximum channel size, interval) together with one
		/// descriptor per channel, and then the open file's name without its folder. The target
		/// decides whether every client or only new clients receive them.
		/// </summary>
		public override void SSServer_SendNewSetup(SSServer.ToClients nToClients)
		{
			if (!SSServer.ServerStarted)
				return;

			// The setup and the channel array are filled from the current DS values at the time of
			// the call. Call this again after any change to the channels so clients rebuild their
			// buffers.
			SSSerialise.NewGraphSampleSetup NGSS = new SSSerialise.NewGraphSampleSetup(DS.nDataMode, DS.m_nMaxChannelSize, DS.tsInterval);
			SSSerialise.NewGraphChannel[] aChannels = new SSSerialise.NewGraphChannel[DS.alChannelInfo.Count];
			int n = 0;
			foreach (ChannelInfo ci in DS.alChannelInfo)
				aChannels[n++] = new SSSerialise.NewGraphChannel(ci.strName, ci.strUnits, ci.fMin, ci.fMax, ci.nDps, ci.nSensorClass);


			if (nToClients == SSServer.ToClients.All)
			{
				SSServer.NotifyClients(SSSerialise.SeNewGraphSetup(NGSS, aChannels));
				SSServer.NotifyClients(SSSerialise.SeFileName(Path.GetFileName(DS.strOpenFilename)));
			}
			else
			{
				SSServer.NotifyNewClients(SSSerialise.SeNewGraphSetup(NGSS, aChannels));
				SSServer.NotifyNewClients(SSSerialise.SeFileName(Path.GetFileName(DS.strOpenFilename)));
			}
		}
		/// <summary>
		/// Streams every sample index from 0 to the longest channel's size in packets, and then
		/// sends an end message so the client can resize and repopulate. Nothing is sent, not even
		/// the end message, when there are no channels or no samples.
		/// </summary>
		public void SSGraphModeSendNewData(SSServer.ToClients nToClients)
		{
			if (!SSServer.ServerStarted)
				return;

			// Send new data
			int nMaxChannelSize = DS.GetMaxChannelSize();

			if (DS.alChannelInfo.Count == 0)
				return;
			if (nMaxChannelSize == 0)
				return;

			// We want packets of 10K if possible so
			// 10 * 1024	= 10240 bytes per packet
			// 4			= bytes per float
			// #channels	= floats per sample point
			// Time info is extra bytes (only in Snapshot mode) so #floats is .5
			int nSamplesPerPacket = (10 * 1024);
			// Worked through: 10240 bytes / 4 = 2560 floats. With 4 channels that is 640 samples
			// per packet, and Timestamp mode halves it to 320 to leave room for the time stamps.
			// The result is capped at the total size, so short data goes in one packet.
			nSamplesPerPacket /= 4;
			nSamplesPerPacket /= DS.alChannelInfo.Count;
			if (DS.nDataMode == DS.DataModeType.Timestamp)
				nSamplesPerPacket /= 2;
			if (nSamplesPerPacket > nMaxChannelSize)
				nSamplesPerPacket = nMaxChannelSize;


			// New protocol - up to 10Kb packets
			int nStart = 0;
			// For 1000 samples and 640 per packet, the loop sends indices 0 to 639 and then 640 to
			// 999. The last packet holds only the 360 samples that are left.
			while (nStart < nMaxChannelSize)
			{
				int nLeft = nMaxChannelSize - nStart;
				int nThisSize = nLeft;
				if (nThisSize > nSamplesPerPacket)
					nThisSize = nSamplesPerPacket;


				float[,] ad = new float[nThisSize, DS.alChannelInfo.Count];
				TimeSpan[] atsd = null;
				if (DS.nDataMode == DS.DataModeType.Timestamp)
					atsd = new TimeSpan[nThisSize];

				for (int n = 0; n < nThisSize; n++)
				{
					if (DS.nDataMode == DS.DataModeType.Timestamp)
						atsd[n] = DS.atsTimeStamps[nStart + n];

					int ch = 0;
					foreach (ChannelInfo ci in DS.alChannelInfo)
					{
						// Channels may have different lengths. A sample index past a channel's
						// nDataSize is sent as NaN, which the receiving handlers write into the
						// buffer without extending that channel's size.
						if ((nStart + n) < ci.nDataSize)
							ad[n, ch] = ci.fData[nStart + n];
						else
							ad[n, ch] = float.NaN;

						ch++;
					}
				}

				// Timestamp mode sends per-sample TimeSpans along with the values in a
				// snapshot-data message. The other modes send only a start index and values, so
				// the client derives the time from the index.
				if (DS.nDataMode != DS.DataModeType.Timestamp)
				{
					SSSerialise.NewGraphData NGD = new SSSerialise.NewGraphData(nStart, ad);
					if (nToClients == SSServer.ToClients.All)
						SSServer.NotifyClients(SSSerialise.SeNewGraphData(NGD));
					else
						SSServer.NotifyNewClients(SSSerialise.SeNewGraphData(NGD));
				}
				else
				{
					SSSerialise.NewGraphSnapshotData NSD = new SSSerialise.NewGraphSnapshotData(nStart, atsd, ad);
					if (nToClients == SSServer.ToClients.All)
						SSServer.NotifyClients(SSSerialise.SeGraphNewSnapshotData(NSD));
					else
						SSServer.NotifyNewClients(SSSerialise.SeGraphNewSnapshotData(NSD));
				}

				nStart += nSamplesPerPacket;
			}

			if (nToClients == SSServer.ToClients.All)
				SSServer.NotifyClients(SSSerialise.SeGraphSendDataEnd());
			else
				SSServer.NotifyNewClients(SSSerialise.SeGraphSendDataEnd());
		}
		public void SSGraphModeStartLogging(SSSerialise.StartLoggingType nStartLoggingType)
		{
			SSServer.NotifyClients(SSSerialise.SeGraphStartLogging(nStartLoggingType));
		}
		public void SSGraphModeStopLogging()
		{
			SSServer.NotifyClients(SSSerialise.SeGraphStopLogging());
		}
		/// <summary>
		/// Sends one sample index across all channels, using NaN for channels shorter than the
		/// index. It also sends the index of the first channel whose bUpdating is set, or -1 if no
		/// channel has it set.
		/// </summary>
		public void SSGraphSendNewSamplePoint(int nSampleIndex)
		{
			float[] afData = new float[DS.alChannelInfo.Count];

			int nSelectedChannel = -1;
			int n = 0;
			foreach (ChannelInfo ci in DS.alChannelInfo)
			{
				// Find selected channel - first one found
				if ((nSelectedChannel < 0) && (ci.bUpdating))
					nSelectedChannel = n;
				if (nSampleIndex < ci.nDataSize)
					afData[n] = ci.fData[nSampleIndex];
				else
					afData[n] = float.NaN;
				n++;
			}

			SSSerialise.NewGraphSamplePoint NGSP = new SSSerialise.NewGraphSamplePoint(nSampleIndex, nSelectedChannel, afData);
			SSServer.NotifyClients(SSSerialise.SeGraphNewSamplePoint(NGSP));
		}

		/// <summary>
		/// The setup goes before the data because the client's setup handler recreates the channel
		/// buffers. Values sent before it would be written into the old buffers or rejected by the
		/// bounds checks.
		/// </summary>
		public override void SSServer_SendCurrentState(SSServer.ToClients nToClients)
		{
			if (!SSServer.ServerStarted)
				return;

			// Initial data - setup and data
			SSServer_SendNewSetup(nToClients);
			SSGraphModeSendNewData(nToClients);
		}

		public override void SSClient_HandleEvent(byte[] abData)
		{
			// The message type is read from byte 9, so shorter or null buffers are ignored.
			// Unknown type values fall through the switch and do nothing.
			if (abData == null || abData.Length <= 9)
				return;

			switch ((SSSerialise.SSMessages)(abData[9]))
			{
				case SSSerialise.SSMessages.NewGraphSetup:
				{
					// Decode
					SSSerialise.NewGraphSampleSetup NGSS;
					SSSerialise.NewGraphChannel[] aChannels;
					SSSerialise.DeNewGraphSetup(abData, out NGSS, out aChannels);

					// Handle Now
					SSClient_NewGraphSetup(NGSS, aChannels);

					break;
				}
				case SSSerialise.SSMessages.NewGraphData:
				{
					// Decode
					SSSerialise.NewGraphData NGD;
					SSSerialise.DeNewGraphData(abData, out NGD);

					// Handle now
					SSClient_NewGraphData(NGD);

					break;
				}
				case SSSerialise.SSMessages.GraphStartLogging:
				{
					// Decode
					SSSerialise.StartLoggingType nStartLoggingType;
					SSSerialise.DeGraphStartLogging(abData, out nStartLoggingType);

					// Handle Now
					SSClient_GraphStartLogging(nStartLoggingType);

					break;
				}
				case SSSerialise.SSMessages.GraphStopLogging:
				{
					// Decode
					SSSerialise.DeGraphStopLogging(abData);

					// Handle Now
					SSClient_GraphStopLogging();

					break;
				}
				case SSSerialise.SSMessages.GraphNewSamplePoint:
				{
					// Decode
					SSSerialise.NewGraphSamplePoint NGSP;
					SSSerialise.DeGraphNewSamplePoint(abData, out NGSP);

					// Handle Now
					SSClient_NewGraphSamplePoint(NGSP);

					break;
				}
				case SSSerialise.SSMessages.GraphEasyLogCompress:
				{
					// Decode
					int nRatio;
					SSSerialise.DeGraphEasyLogCompress(abData, out nRatio);

					// Handle Now
					SSClient_EasyLogCompress(nRatio);

					break;
				}
				case SSSerialise.SSMessages.GraphUpdateHeader:
				{
					// Decode
					float[] afData;
					SSSerialise.DeGraphUpdateHeader(abData, out afData);

					// Handle Now
					SSClient_UpdateHeader(afData);

					break;
				}
				case SSSerialise.SSMessages.GraphSnapshotSample:
				{
					// Decode
					SSSerialise.NewGraphSnapshotPoint NGSSP;
					SSSerialise.DeGraphSnapshotSample(abData, out NGSSP);

					// Handle Now
					SSClient_NewGraphSnapshotPoint(NGSSP);

					break;
				}
				case SSSerialise.SSMessages.GraphNewDataEnd:
				{
					// Handle now
					SSClient_NewGraphDataEnd();

					break;
				}
				case SSSerialise.SSMessages.GraphNewTimestampData:
				{
					// Decode
					SSSerialise.NewGraphSnapshotData NSD;
					SSSerialise.DeGraphNewSnapshotData(abData, out NSD);

					// Handle now
					SSClient_NewGraphData_Snapshot(NSD);

					break;
				}
				case SSSerialise.SSMessages.GraphSendScopeRollData:
				{
					// Decode
					SSSerialise.NewGraphScopeRollPoint NGSRP;
					SSSerialise.DeGraphScopeRollSample(abData, out NGSRP);

					// Handle Now
					SSClient_GraphScopeRollSample(NGSRP);

					break;
				}
			}
		}

		/// <summary>
		/// Recreates the data buffers for the announced mode and sample count, clears the graph's
		/// old data and appends one channel per received descriptor. The display limits are set
		/// from the count: 101 samples at a 0.5 s interval give a maximum reading index of 100 and
		/// a maximum time of 50 s.
		/// </summary>
		protected virtual void SSClient_NewGraphSetup(SSSerialise.NewGraphSampleSetup NGSS, SSSerialise.NewGraphChannel[] aChannels)
		{
			// Basic setup for new data
			DS.NewData(NGSS.DataMode, NGSS.NumSamples);
			m_graphical.ClearAllDataAfterNew();

			// Setup channels
			foreach (SSSerialise.NewGraphChannel ch in aChannels)
				DS.AppendChannel(ch.Name, ch.Units, ch.Min, ch.Max, ch.Dps, ch.SensorClass);

			DS.nMaxDisplayReading = NGSS.NumSamples - 1;
			DS.tsMaxDisplayTime = new TimeSpan((NGSS.NumSamples - 1) * NGSS.Interval.Ticks);
			// The time format is reset before tsInterval is replaced, so the reset works from
			// whatever interval was set before this call.
			DS.ResetTimeFormat();
			DS.tsInterval = NGSS.Interval;

			bool bInitialVisible = true;
			m_dlv.Repopulate(bInitialVisible);

			m_topDisplay.Repopulate();

			// The count mode is for the Q3 external sensors. Looks for the first negative reading
			// and starts the scale from then. The first few samples were showing incorrectly during testing
			// andd there is no need to see them on the graph, to start them from the first negative value fixes the problem

			if (DS.nGraphAxis == DS.GraphAxisType.Reading) 
			{
				if(	m_Parent.m_if.GetCapabilities().strName == "EasySense_Q3" ||
					m_Parent.m_if.GetCapabilities().strName == "EasySense_Q5" ) 
				{
					m_graphical.Repopulate(bInitialVisible, ViewGraphical.RepopType.FindFirstNegative);
				} 
				else 
				{
					m_graphical.Repopulate(bInitialVisible, ViewGraphical.RepopType.Normal);
				}
			} 
			else 
			{
				m_graphical.Repopulate(bInitialVisible, ViewGraphical.RepopType.Normal);
			}

			m_Parent.CentrePanelInvalidate(true);

		}

		/// <summary>
		/// Writes a block of rows starting at StartIndexOfData into the channels in list order. The
		/// columns map to channels by position, and extra channels on either side are ignored. A
		/// start of 100 with 50 rows fills indices 100 to 149.
		/// </summary>
		protected virtual void SSClient_NewGraphData(SSSerialise.NewGraphData NGD)
		{
			if (NGD.Data == null || NGD.StartIndexOfData < 0)
				return;

			int nChannels = NGD.Data.GetLength(1);
			for (int i = 0; i < NGD.Data.GetLength(0); i++)
			{
				int nIndex = NGD.StartIndexOfData + i;
				// An index can only be negative here if the start plus the row number overflows
				// int, and the loop stops at that point.
				if (nIndex < 0)
					break;

				int ii = 0;
				foreach (ChannelInfo ci in DS.alChannelInfo)
				{
					if (ii >= nChannels)
						break;
					// Rows past a channel's allocated buffer are dropped for that channel only.
					// The other channels still receive their values.
					if (nIndex < ci.fData.Length)
					{
						float fData = NGD.Data[i, ii];
						ci.fData[nIndex] = fData;
						// Only a real value extends nDataSize, to one past its index, so NaN
						// padding from shorter channels never makes a channel look longer.
						if (!float.IsNaN(fData)  &&  (nIndex >= ci.nDataSize))
							ci.nDataSize = nIndex + 1;
						// else - leave as was - can have gaps now
					}
					ii++;
				}
			}
		}
		/// <summary>
		/// Same copy rules as SSClient_NewGraphData, and each row's TimeSpan is also stored into
		/// DS.atsTimeStamps when both the incoming time array and the local array reach that index.
		/// </summary>
		protected void SSClient_NewGraphData_Snapshot(SSSerialise.NewGraphSnapshotData NSD)
		{
			if (NSD.Data == null || NSD.StartIndexOfData < 0)
				return;

			int nChannels = NSD.Data.GetLength(1);
			for (int i = 0; i < NSD.Data.GetLength(0); i++)
			{
				int nIndex = NSD.StartIndexOfData + i;
				if (nIndex < 0)
					break;

				if (NSD.TimeData != null && i < NSD.TimeData.Length && nIndex < DS.atsTimeStamps.Length)
					DS.atsTimeStamps[nIndex] = NSD.TimeData[i];

				int ii = 0;
				foreach (ChannelInfo ci in DS.alChannelInfo)
				{
					if (ii >= nChannels)
						break;
					if (nIndex < ci.fData.Length)
					{
						float fData = NSD.Data[i, ii];
						ci.fData[nIndex] = fData;
						if (!float.IsNaN(fData)  &&  (nIndex >= ci.nDataSize))
							ci.nDataSize = nIndex + 1;
						// else - leave as was - can have gaps now
					}
					ii++;
				}
			}
		}

		/// <summary>
		/// Runs once all packets have arrived. The graph is resized to the finished data before the
		/// views are repopulated with every channel visible.
		/// </summary>
		protected virtual void SSClient_NewGraphDataEnd()
		{
			ResizeFinishedGraph();

			bool bInitialVisible = true;
			m_dlv.Repopulate(bInitialVisible);
			m_topDisplay.Repopulate();

			// The count mode is for the Q3 external sensors. Looks for the first negative reading
			// and starts the scale from then. The first few samples were showing incorrectly during testing
			// andd there is no need to see them on the graph, to start them from the first negative value fixes the problem

			if (DS.nGraphAxis == DS.GraphAxisType.Reading) 
			{
				if(	m_Parent.m_if.GetCapabilities().strName == "EasySense_Q3" ||
					m_Parent.m_if.GetCapabilities().strName == "EasySense_Q5" ) 
				{
					m_graphical.Repopulate(bInitialVisible, ViewGraphical.RepopType.FindFirstNegative);
				} 
				else 
				{
					m_graphical.Repopulate(bInitialVisible, ViewGraphical.RepopType.Normal);
				}
			} 
			else 
			{
				m_graphical.Repopulate(bInitialVisible, ViewGraphical.RepopType.Normal);
			}

			m_Parent.CentrePanelInvalidate(true);
		}

		protected virtual void SSClient_GraphStartLogging(SSSerialise.StartLoggingType nStartLoggingType)
		{
		}
		/// <summary>
		/// Resizes and redraws the finished graph, then sets every channel's top-display value to
		/// NaN, since a client has no live reading once logging stops.
		/// </summary>
		protected virtual void SSClient_GraphStopLogging()
		{
			ResizeFinishedGraph();
			m_graphical.Repopulate(false, ViewGraphical.RepopType.Normal);
			m_dlv.ResetTimeColumnText();
			m_dlv.Invalidate(true);
			m_graphical.Invalidate(true);

			// Client only - set time display to N/A
			for (int n = 0; n < DS.NumChannels; n++)
				m_topDisplay.SetData(n, float.NaN);
		}
		/// <summary>
		/// Rejects the whole point if its index lies outside any channel's buffer, so that all
		/// channels stay aligned. m_nNumSamplesTaken then becomes the index plus one.
		/// </summary>
		protected virtual void SSClient_NewGraphSamplePoint(SSSerialise.NewGraphSamplePoint NGSP)
		{
			if (NGSP.Data == null || NGSP.SamplePointIndex < 0)
				return;
			foreach (ChannelInfo ci in DS.alChannelInfo)
			{
				if (NGSP.SamplePointIndex >= ci.fData.Length)
					return;
			}

			int n = 0;
			foreach (ChannelInfo ci in DS.alChannelInfo)
			{
				if (n >= NGSP.Data.Length)
					break;
				float fData = NGSP.Data[n];
				ci.fData[NGSP.SamplePointIndex] = fData;
				if (!float.IsNaN(fData)  &&  (NGSP.SamplePointIndex >= ci.nDataSize))
					ci.nDataSize = NGSP.SamplePointIndex + 1;
				// else - leave as was - can have gaps now
				n++;
			}
			m_nNumSamplesTaken = NGSP.SamplePointIndex + 1;

			// The list and graph add the new point before the list scrolls it into view.
			m_dlv.AddNewPoint();
			m_graphical.AddNewPoint();
			m_dlv.AddNewPoint_EnsureVisible();
		}

		/// <summary>
		/// Halves the data in place by keeping every second sample and doubling the interval. With
		/// 9 samples taken, nHalfNum is 5, indices 0, 2, 4, 6 and 8 move to 0 to 4, and nDataSize
		/// becomes 5.
		/// </summary>
		protected virtual void SSClient_EasyLogCompress(int nRatio)
		{
			// Compress the data in the data structures
			for (_Channel = 0; _Channel < DS.NumChannels; _Channel++)
			{
				ChannelInfo ci = (ChannelInfo)(DS.alChannelInfo[_Channel]);

				int nHalfNum = m_nNumSamplesTaken / 2;
				nHalfNum++;

				for (_Index = 0; _Index < nHalfNum; _Index++)
					ci.fData[_Index] = ci.fData[_Index * 2];
				ci.nDataSize = nHalfNum;

				DS.alChannelInfo[_Channel] = ci;
			}
			DS.tsInterval = new TimeSpan(DS.tsInterval.Ticks * 2);
			// This runs while m_nNumSamplesTaken still holds the pre-compression count, multiplied
			// by the already doubled interval.
			DS.tsMaxDisplayTime = new TimeSpan(m_nNumSamplesTaken * DS.tsInterval.Ticks);
			DS.ResetTimeFormat();


			m_graphical.HalfPredictions();

			// The count is updated after the time calculation above and after HalfPredictions. For
			// 9 samples it becomes 9 / 2 + 1 = 5, which matches nHalfNum.
			m_nNumSamplesTaken /= 2;
			m_nNumSamplesTaken++;

			m_graphical.Repopulate(false, ViewGraphical.RepopType.Normal);
			m_graphical.Invalidate(true);
			m_dlv.Repopulate(false);
		}
		protected virtual void SSClient_UpdateHeader(float[] afData)
		{
			if (afData == null)
				return;
			// The loop stops at whichever is shorter, the received values or the local channels,
			// so a mismatched channel count never indexes past either one.
			for (int n = 0; n < afData.Length && n < DS.NumChannels; n++)
				m_topDisplay.SetData(n, afData[n]);
		}
		protected virtual void SSClient_NewGraphSnapshotPoint(SSSerialise.NewGraphSnapshotPoint NGSSP)
		{
			// Do nothing - subclasses must override this if they accept
			//  snapshot sampling
		}
		protected virtual void SSClient_GraphScopeRollSample(SSSerialise.NewGraphScopeRollPoint NGSRP)
		{
			// ** This class does not implement
			//  Scope Roll **
		}
		public override void Resize(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// Redraws the graph after the base class has handled the level change.
		/// </summary>
		public override void LevelChanged()
		{
			// When re-entering Graph mode, the topdisplay and graphical need to be refreshed
			base.LevelChanged();
			m_graphical.Invalidate(true);
		}
		
		/// <summary>
		/// Dispatches by which toolbar button raised the event. The first match handles it and
		/// returns, and a sender matching none of the buttons is ignored.
		/// </summary>
		public override void HandleToolbar(object sender, EventArgs e)
		{
			if (sender == m_Parent.m_tsbNew)
			{
				menuNew_Click(sender, e);
				return;
			}
			if (sender == m_Parent.m_tsbStart)
			{
				Start();
				return;
			}
			if (sender == m_Parent.m_tsbStop)
			{
				Stop();
				return;
			}
			if (sender == m_Parent.m_tsbGraphOptions)
			{
				menuGraphOptions_Click(sender, e);
				return;
			}
			if (sender == m_Parent.m_tsbOverlay)
			{
				menuOverlayMode_Click(sender, e);
				return;
			}
			if (sender == m_Parent.m_tsbValues)
			{
				menuValues_Click(sender, e);
				return;
			}
			if (sender == m_Parent.m_tsbInterval)
			{
				menuInterval_Click(sender, e);
				return;
			}
			if (sender == m_Parent.m_tsbDifference)
			{
				menuDifference_Click(sender, e);
				return;
			}
			if (sender == m_Parent.m_tsbArea)
			{
				menuArea_Click(sender, e);
				return;
			}
			if (sender == m_Parent.m_tsbGradient)
			{
				menuGradient_Click(sender, e);
				return;
			}
			if (sender == m_Parent.m_tsbBackToMeters)
			{
				m_Parent.GoBackToMeters();
				return;
			}
			if (sender == m_Parent.m_tsbDelete)
			{
				menuDelete_Click(sender, e);
				return;
			}
		}

		protected void menuHome_Click(object sender, System.EventArgs e)
		{
			// BeginInvoke queues the home action on the parent's message loop, so it runs after
			// this click handler has returned and not inside it.
			m_Parent.BeginInvoke(m_Parent.m_DoHome);
		}

		protected void menuNew_Click(object sender, System.EventArgs e)
		{
			// Sensor details are refreshed before DoWizard, which subclasses override, so the
			// wizard sees the current hardware. The new setup is then broadcast to every client.
			m_Parent.Wizard_ReadSensorDetails();
			DoWizard();

			// Updated sensor setup notify clients of new sensor set-up		
			SSServer_SendNewSetup(SSServer.ToClients.All);

			m_Parent.SetToolbarStatusText("");
		}

		private void menuMergeFile_Click(object sender, System.EventArgs e)
		{
			// Merging is offered only for continuous data. Any other mode shows a message and
			// stops before the file dialog opens.
			if (DS.nDataMode != DS.DataModeType.Continuous)
			{
				RTLHelp.RTLMessageBoxShow(MT.LU("MRGFL_S1"));
				return;
			}

			System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();
			string strExtension = MT.LU("MRGFL_S3");
			strExtension = strExtension + "|" + "*.ssl";
			ofd.Filter = strExtension;
			ofd.FilterIndex = 1;
			ofd.Title = MT.LU("MRGFL_S2");
			ofd.AddExtension = true;
			ofd.InitialDirectory = m_Parent.m_strSaveDataLocation;
			ofd.FileName = null;
			if (ofd.ShowDialog() == DialogResult.OK)
			{
				// The chosen file's folder is remembered as the start folder for the next file
				// dialog.
				m_Parent.m_strSaveDataLocation = Path.GetDirectoryName(ofd.FileName);
				MergeSSLFile(ofd.FileName);
			}
		}

		/// <summary>
		/// Builds tab-separated text for the clipboard: a names row led by the first-column title,
		/// a units row whose first cell is empty, then one row per sample. Each data row starts
		/// with the reading number or time, and missing or NaN values become empty cells.
		/// </summary>
		protected void menuCopyTable_Click(object sender, System.EventArgs e)
		{
			// Create tab-delineated string of all info
			string strO = "";

			string strRow = "";
			// Channel names
			strRow = DS.GetCol0Text();
			for (int n = 0; n < DS.NumChannels; n++)
			{
				ChannelInfo ci = (ChannelInfo)(DS.alChannelInfo[n]);
				strRow = strRow + "\t" + ci.strName;
			}
			strO = strO + strRow + "\r\n";

			// Units
			strRow = "";
			for (int n = 0; n < DS.NumChannels; n++)
			{
				ChannelInfo ci = (ChannelInfo)(DS.alChannelInfo[n]);
				strRow = strRow + "\t" + ci.strUnits;
			}
			strO = strO + strRow + "\r\n";

			// Data
			int nMaxSamples = DS.GetMaxChannelSize();
			for (int nSample = 0; nSample < nMaxSamples; nSample++)
			{
				// Reading axis gives 1-based numbers. Continuous mode computes time as index times
				// interval, so sample 3 at 0.5 s is 1.5 s, and other modes use the stored time
				// stamp.
				if (DS.nGraphAxis == DS.GraphAxisType.Reading)
					strRow = (nSample + 1).ToString();
				else if (DS.nDataMode == DS.DataModeType.Continuous)
					strRow = DS.TimeString(new TimeSpan(nSample * DS.tsInterval.Ticks));
				else
					strRow = DS.TimeString(DS.atsTimeStamps[nSample]);

				for (int nChannel = 0; nChannel < DS.NumChannels; nChannel++)
				{
					ChannelInfo ci = (ChannelInfo)(DS.alChannelInfo[nChannel]);
					if (nSample < ci.nDataSize)
					{
						if (float.IsNaN(ci.fData[nSample]))
							strRow += "\t";
						else
							strRow += ("\t" + DS.fToS(ci.fData[nSample], ci.nDps));
					}
					else
						strRow += "\t";
				}
				strO = strO + strRow + "\r\n";
			}

			Clipboard.SetDataObject(strO);
		}
		protected void menuCopyGraph_Click(object sender, System.EventArgs e)
		{
			// Create the new metafile and graphics object.			
			Graphics gTRUE = m_Parent.CreateGraphics();
			IntPtr hRefDC = gTRUE.GetHdc();
			string strTempName = System.IO.Path.GetTempFileName();
			Metafile mf = new Metafile(strTempName, hRefDC);
			
			gTRUE.ReleaseHdc(hRefDC);
			gTRUE.Dispose();
			
			Graphics g = Graphics.FromImage(mf);

			Rectangle r = new Rectangle(0, 0, 800, 600);
			// The graph is drawn into a fixed 800 by 600 rectangle whatever the on-screen size.
			// The bitmap fallback below uses the same size on a white background.
			m_graphical.PrintSubGraphs(g, r);

			g.Dispose();
			
			// copy metafile to the clipboard.
			if (!ClipboardMetafileHelper.PutEnhMetafileOnClipboard(m_Parent.Handle, mf))
			{
				// no metafile here: the same drawing as a bitmap
				Bitmap bmp = new Bitmap(r.Width, r.Height);
				g = Graphics.FromImage(bmp);
				g.Clear(Color.White);
				m_graphical.PrintSubGraphs(g, r);
				g.Dispose();
				Clipboard.SetImage(bmp);
			}
		}

		protected void menuDelete_Click(object sender, System.EventArgs e)
		{
			// Work out max size of data
			if (DS.NumChannels == 0)
			{
				RTLHelp.RTLMessageBoxShow(MT.LU("DELT_S1"));
				return;
			}
			// The old size of each channel is kept in anChannelSizes, because the packing loop
			// must bound each channel by its length before any sample is removed.
			int nMaxSize = 0;
			int[] anChannelSizes = new int[DS.NumChannels];
			for (int nChannel = 0; nChannel < DS.NumChannels; nChannel++)
			{
				ChannelInfo ci = (ChannelInfo)(DS.alChannelInfo[nChannel]);
				anChannelSizes[nChannel] = ci.nDataSize;
				nMaxSize = Math.Max(nMaxSize, ci.nDataSize);
			}
			if (nMaxSize == 0)
			{
				RTLHelp.RTLMessageBoxShow(MT.LU("DELT_S1"));
				return;
			}
			// Check there is a selection
			bool bSelected = false;
			// Only indices below the longest channel are checked, so a selection flag beyond every
			// channel's data does not count as a selection.
			for (int n = 0; n < nMaxSize; n++)
			{
				if (DS.abSelections[n])
					bSelected = true;
			}
			if (!bSelected)
			{
				RTLHelp.RTLMessageBoxShow(MT.LU("DELT_S1"));
				return;
			}			

			if (RTLHelp.RTLMessageBoxShow(MT.LU("DELT_E1B"), MT.LU("DELT_E1H"), MessageBoxButtons.YesNo) != DialogResult.Yes)
				return;

			// OK, do it!
			if (DS.nDataMode == DS.DataModeType.Continuous)
			{
				// Set to NaN from start to finish
				for (int nSample = 0; nSample < nMaxSize; nSample++)
				{
					if (DS.abSelections[nSample])
					{
						for (int nChannel = 0; nChannel < DS.NumChannels; nChannel++)
						{
							if (nSample < anChannelSizes[nChannel])
							{
								ChannelInfo ci = (ChannelInfo)(DS.alChannelInfo[nChannel]);
								ci.fData[nSample] = float.NaN;
							}
						}
					}
				}
				// and force redisplay
				m_dlv.Invalidate(true);
				m_graphical.Invalidate(true);
				return;
			}

			// Data packing for other modes
			// ***** first do the packing of channels *****
			int[] anDestNewSizes = new int[DS.NumChannels];
			for (int n = 0; n < DS.NumChannels; n++)
				anDestNewSizes[n] = 0;
			int nDestSample = 0;
			// Unselected samples are shifted down over the selected ones, along with their time
			// stamps, comments and extra timing rows. If index 1 of a 4-sample channel is
			// selected, samples 0, 2 and 3 move to 0, 1 and 2 and the size becomes 3.
			for (int nSource = 0; nSource < nMaxSize; nSource++)
			{
				if (!DS.abSelections[nSource])
				{
					// copy if this sample is still included
					for (int nChannel = 0; nChannel < DS.NumChannels; nChannel++)
					{
						if (nSource < anChannelSizes[nChannel])
						{
							ChannelInfo ci = (ChannelInfo)(DS.alChannelInfo[nChannel]);
							ci.fData[nDestSample] = ci.fData[nSource];
							anDestNewSizes[nChannel]++;
						}
					}
					DS.atsTimeStamps[nDestSample] = DS.atsTimeStamps[nSource];
					DS.astrComments[nDestSample] = DS.astrComments[nSource];
					if (DS.afTimingFullData != null)
					{
						for (int nExtra = 0; nExtra < DS.afTimingFullData.GetLength(1); nExtra++)
						{
							if (nSource < (DS.afTimingFullData.GetLength(0)))
								DS.afTimingFullData[nDestSample, nExtra] = DS.afTimingFullData[nSource, nExtra];
						}
					}
					nDestSample++;
				}
				// Every selection flag up to the old maximum is cleared, because after packing the
				// flags no longer line up with the samples they marked.
				DS.abSelections[nSource] = false;
			}
			// Set new sizes *after* the packing has been done
			for (int n = 0; n < DS.NumChannels; n++)
			{
				ChannelInfo ci = (ChannelInfo)(DS.alChannelInfo[n]);
				ci.nDataSize = anDestNewSizes[n];
				DS.alChannelInfo[n] = ci;
			}
			// Clear extra comments beyond end of array
			for (int n = DS.GetMaxChannelSize(); n < DS.astrComments.Length; n++)
				DS.astrComments[n] = null;

			// ********** and then redisplay ***********
			m_dlv.Repopulate(false);
			m_graphical.Invalidate(true);
		}

		protected void menuEraseDataSet_Click(object sender, System.EventArgs e)
		{
			// Check there are some sets of data
			if (DS.NumChannels == 0)
			{
				RTLHelp.RTLMessageBoxShow(MT.LU("ERDS_S1"));
				return;
			}

			// Get strings for combo box
			string[] astrChannels = new string[DS.NumChannels];
			for (int n = 0; n < DS.NumChannels; n++)
			{
				ChannelInfo ci = (ChannelInfo)(DS.alChannelInfo[n]);
				astrChannels[n] = ci.strName;
			}

			// Combo box and get user's reply
			DialogEraseSet des = new DialogEraseSet();
			des.SetStrings(astrChannels);
			if (des.ShowDialog() == DialogResult.OK)
			{
				// Check for really sure
				if (RTLHelp.RTLMessageBoxShow(MT.LU("ERDS_E1B"), MT.LU("ERDS_E1H"), MessageBoxButtons.YesNo) != DialogResult.Yes)
					return;

				// Erase specified channel
				DS.alChannelInfo.RemoveAt(des.ChosenSet);

				// Refresh everything
				m_dlv.Repopulate(true);
				// After the removal every view is rebuilt with all remaining channels visible,
				// because the positions of the channels after the erased one have moved down by
				// one.
				m_graphical.Repopulate(true, ViewGraphical.RepopType.Normal);
				m_topDisplay.Repopulate();
				m_graphical.Invalidate(true);
			}
		}
	}
}
