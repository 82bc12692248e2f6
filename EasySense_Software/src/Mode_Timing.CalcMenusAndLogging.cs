/*
 * Runs the timing mode's hardware session, records each raw edge it reads, and turns completed
 * pulses into channel readings for the list, top display and graph. While running, a 100 ms timer
 * drains every pending edge from the interface and appends its data byte and time to the raw edge
 * arrays before passing it to AddTimingData. AddTimingData feeds the edge to the state machine;
 * when a pulse completes, it stores the result row, remaps and scales it, updates per-channel and
 * per-unit ranges, and refreshes the views. ReinterpretData resets the state machine and replays
 * the stored raw edges through the same path without pushing headers. The show-calculation menu
 * opens a dialog for one selected column and steps it forward one sample at a time.
 */
using System;
using System.Windows.Forms;
using JalreNex;
using CalroVan;

namespace EasySense_Software
{
	public partial class Mode_Timing : Mode_GraphBase
	{
		#region Menu - ShowCalc
		private void menuShowCalc_Click(Object sender, System.EventArgs e)
		{
			// nFirstSelected ends as the last selected index seen; once the count check passes it
			// is the only selected one.
			int nNumSelected = 0;
			int nNumColumns = DS.GetMaxChannelSize();
			int nFirstSelected = 0;

			// No channels means there is no data yet, so a message is shown and no dialog opens.
			if(nNumColumns == 0)
			{
				RTLHelp.RTLMessageBoxShow(MT.LU("SHOWC_S1"));
				return;
			}

			for(int i = 0; i < nNumColumns; i++)
			{
				if(DS.abSelections[i])
				{
					nNumSelected++;
					nFirstSelected = i;
				}
			}

			// Both zero and several selected columns are rejected, because the dialog explains
			// exactly one sample.
			if(nNumSelected != 1)
			{
				RTLHelp.RTLMessageBoxShow(MT.LU("SHOWC_S2"));
				return;
			}

			DialogShowCalc dlgSc = new DialogShowCalc(nFirstSelected, nNumColumns);
			dlgSc.NextPressed += new DialogShowCalc.NextPressedEventHandler(dlg_NextPressed);

			// Order matters: the mode's fixed text goes in first, then the details for the chosen
			// sample, and only then is the underlining worked out, once the dialog holds its full
			// content.
			ShowCalcInitial(dlgSc);
			ShowCalcDetails(dlgSc, nFirstSelected);
			dlgSc.WorkOutUnderLines();
			dlgSc.ShowDialog();
		}

		/// <summary>
		/// e.nP0 carries the sample the dialog moved to. The highlight is moved first, then the
		/// same dialog is refilled for that sample.
		/// </summary>
		private void dlg_NextPressed(object sender, EventArgsGeneralUse e)
		{
			DialogShowCalc dlg = (DialogShowCalc)sender;
			SetNewHighlight(e.nP0);
			ShowCalcDetails(dlg, e.nP0);
		}

		/// <summary>
		/// Writes index nIndex-1, so nIndex must be at least 1; it assumes the previous selection
		/// is the one just before nIndex.
		/// </summary>
		private void SetNewHighlight(int nIndex)
		{
			DS.abSelections[nIndex]   = true;
			DS.abSelections[nIndex-1] = false;

			EventArgsGeneralUse ea = new EventArgsGeneralUse();
			ea.nP0 = nIndex;
			// The sender is null here; the new index travels in ea.nP0.
			UpdateAllSelections(null, ea);
		}

		/// <summary>
		/// Covers the same 18 modes for which ShowCalcForThisMode returns true; any other mode
		/// leaves the dialog unchanged.
		/// </summary>
		private void ShowCalcInitial(DialogShowCalc dlg)
		{
			switch(m_nTimingMode)
			{
				case TMType.Speed_atA_SInt:				ShowCalcInitial_Speed_atA_SInt(dlg);  			break;
				case TMType.Speed_atA_DInt:				ShowCalcInitial_Speed_atA_DInt(dlg); 			break;
				case TMType.Speed_atAorB_SInt:			ShowCalcInitial_Speed_atAorB_SInt(dlg); 		break;
				case TMType.Speed_fromAtoB_Gap:			ShowCalcInitial_Speed_fromAtoB_Gap(dlg); 		break;
				case TMType.Speed_atAthenB_SInt:		ShowCalcInitial_Speed_atAthenB_SInt(dlg); 		break;

				case TMType.Accel_atA_DInt:				ShowCalcInitial_Accel_atA_DInt(dlg); 			break;
				case TMType.Accel_atAorB_DInt:			ShowCalcInitial_Accel_atAorB_DInt(dlg); 		break;
				case TMType.Accel_fromAtoB_SInt:		ShowCalcInitial_Accel_fromAtoB_SInt(dlg);		break;
				case TMType.Accel_atAthenB_DInt:		ShowCalcInitial_Accel_atAthenB_DInt(dlg); 		break;
				case TMType.Accel_atAthenBDif_DInt:	  	ShowCalcInitial_Accel_atAthenBDif_DInt(dlg);   	break;

				case TMType.MKE_atA_SInt:				ShowCalcInitial_MKE_atA_SInt(dlg); 				break;
				case TMType.MKE_atA_DInt:				ShowCalcInitial_MKE_atA_DInt(dlg); 				break;
				case TMType.MKE_atAorB_SInt:			ShowCalcInitial_MKE_atAorB_SInt(dlg); 			break;
				case TMType.MKE_fromAtoB_Gap:			ShowCalcInitial_MKE_fromAtoB_Gap(dlg); 			break;
				case TMType.MKE_atAthenA_SInt:			ShowCalcInitial_MKE_atAthenA_SInt(dlg); 		break;
				case TMType.MKE_atAthenADif_SInt:		ShowCalcInitial_MKE_atAthenADif_SInt(dlg); 		break;
				case TMType.MKE_atAthenB_SInt:			ShowCalcInitial_MKE_atAthenB_SInt(dlg); 		break;
				case TMType.MKE_atAthenBDif_SInt:		ShowCalcInitial_MKE_atAthenBDif_SInt(dlg); 		break;
			}
		}

		/// <summary>
		/// Dispatches on the same 18 modes as ShowCalcInitial, passing the sample index that the
		/// details are built for.
		/// </summary>
		private void ShowCalcDetails(DialogShowCalc dlg, int nIndex)
		{
			switch(m_nTimingMode)
			{
				case TMType.Speed_atA_SInt:				ShowCalcDetails_Speed_atA_SInt(dlg, nIndex); 			break;
				case TMType.Speed_atA_DInt:				ShowCalcDetails_Speed_atA_DInt(dlg, nIndex); 			break;
				case TMType.Speed_atAorB_SInt:			ShowCalcDetails_Speed_atAorB_SInt(dlg, nIndex); 		break;
				case TMType.Speed_fromAtoB_Gap:			ShowCalcDetails_Speed_fromAtoB_Gap(dlg, nIndex); 		break;
				case TMType.Speed_atAthenB_SInt:		ShowCalcDetails_Speed_atAthenB_SInt(dlg, nIndex); 		break;

				case TMType.Accel_atA_DInt:				ShowCalcDetails_Accel_atA_DInt(dlg, nIndex); 			break;
				case TMType.Accel_atAorB_DInt:			ShowCalcDetails_Accel_atAorB_DInt(dlg, nIndex); 		break;
				case TMType.Accel_fromAtoB_SInt:		ShowCalcDetails_Accel_fromAtoB_SInt(dlg, nIndex); 		break;
				case TMType.Accel_atAthenB_DInt:		ShowCalcDetails_Accel_atAthenB_DInt(dlg, nIndex); 		break;
				case TMType.Accel_atAthenBDif_DInt:		ShowCalcDetails_Accel_atAthenBDif_DInt(dlg, nIndex); 	break;

				case TMType.MKE_atA_SInt:				ShowCalcDetails_MKE_atA_SInt(dlg, nIndex); 				break;
				case TMType.MKE_atA_DInt:				ShowCalcDetails_MKE_atA_DInt(dlg, nIndex); 				break;
				case TMType.MKE_atAorB_SInt:			ShowCalcDetails_MKE_atAorB_SInt(dlg, nIndex); 			break;
				case TMType.MKE_fromAtoB_Gap:			ShowCalcDetails_MKE_fromAtoB_Gap(dlg, nIndex); 			break;
				case TMType.MKE_atAthenA_SInt:			ShowCalcDetails_MKE_atAthenA_SInt(dlg, nIndex); 		break;
				case TMType.MKE_atAthenADif_SInt:		ShowCalcDetails_MKE_atAthenADif_SInt(dlg, nIndex); 		break;
				case TMType.MKE_atAthenB_SInt:			ShowCalcDetails_MKE_atAthenB_SInt(dlg, nIndex); 		break;
				case TMType.MKE_atAthenBDif_SInt:		ShowCalcDetails_MKE_atAthenBDif_SInt(dlg, nIndex); 		break;
			}
		}

		/// <summary>
		/// Any mode not listed keeps the initial false, so only modes named with true enable the
		/// calculation display.
		/// </summary>
		private bool ShowCalcForThisMode()
		{
			bool bShowCalc = false;

			switch(m_nTimingMode)
			{
				case TMType.Time_atA:					bShowCalc = false;			break;
				case TMType.Time_atAorB:				bShowCalc = false;			break;
				case TMType.Time_fromAtoB:				bShowCalc = false;			break;
				case TMType.Time_atAthenB:			 	bShowCalc = false;			break;
				case TMType.Time_edgeAtoA:			 	bShowCalc = false;			break;
				case TMType.Time_edgeAtoAD2:		 	bShowCalc = false;			break;
				case TMType.Distance_atA_Picket:		bShowCalc = false;			break;
				case TMType.Distance_atA_Pulley:		bShowCalc = false;		    break;

				case TMType.Speed_atA_SInt:				bShowCalc = true;			break;
				case TMType.Speed_atA_DInt:				bShowCalc = true;			break;
				case TMType.Speed_atA_Picket:	   		bShowCalc = false;			break;
				case TMType.Speed_atA_Pulley:  		   	bShowCalc = false;			break;
				case TMType.Speed_atAorB_SInt:			bShowCalc = true;			break;
				case TMType.Speed_fromAtoB_Gap:			bShowCalc = true;			break;
				case TMType.Speed_atAthenB_SInt:		bShowCalc = true;			break;

				case TMType.Accel_atA_DInt:				bShowCalc = true;			break;
				case TMType.Accel_atA_Picket:     		bShowCalc = false;			break;
				case TMType.Accel_atA_Pulley:			bShowCalc = false;			break;
				case TMType.Accel_atAorB_DInt:			bShowCalc = true;			break;
				case TMType.Accel_fromAtoB_SInt: 		bShowCalc = true;			break;
				case TMType.Accel_atAthenB_DInt:		bShowCalc = true;			break;
				case TMType.Accel_atAthenBDif_DInt: 	bShowCalc = true;			break;

				case TMType.MKE_atA_SInt:				bShowCalc = true;			break;
				case TMType.MKE_atA_DInt: 				bShowCalc = true;			break;
				case TMType.MKE_atA_Picket: 	   		bShowCalc = false;			break;
				case TMType.MKE_atA_Pulley:  	   		bShowCalc = false;			break;
				case TMType.MKE_atAorB_SInt:			bShowCalc = true;			break;
				case TMType.MKE_fromAtoB_Gap:			bShowCalc = true;			break;
				case TMType.MKE_atAthenA_SInt:	   		bShowCalc = true;			break;
				case TMType.MKE_atAthenADif_SInt: 		bShowCalc = true;			break;
				case TMType.MKE_atAthenB_SInt:			bShowCalc = true;			break;
				case TMType.MKE_atAthenBDif_SInt:		bShowCalc = true;			break;

				case TMType.Raw_atA:					bShowCalc = false;		   	break;
				case TMType.Raw_atAorB:					bShowCalc = false;		   	break;
			}

			return bShowCalc;
		}
		#endregion

		#region Menu - ShowColumns and ShowDataAs menu items
		private void menuShowColumns_Click(Object sender, System.EventArgs e)
		{
			ReinterpretData(DialogTimingWizard.TimingWizardType.LastPage);
		}

		private void menuShowDataAs_Click(Object sender, System.EventArgs e)
		{
			ReinterpretData(DialogTimingWizard.TimingWizardType.Reinterpret);
		}

		/// <summary>
		/// Gives up when the wizard returns anything other than OK. Otherwise it rebuilds the
		/// columns from the wizard's choices and refreshes every view before replaying the recorded
		/// edges.
		/// </summary>
		private void ReinterpretData(DialogTimingWizard.TimingWizardType nTwMode)
		{
			if(PresentWizard(nTwMode) != DialogResult.OK)
			{
				return;
			}

			SetupColumnsWithExistingChoices();
			m_dlv.Repopulate(true);

			m_topDisplay.Repopulate();
			m_graphical.Repopulate(true, ViewGraphical.RepopType.Normal);
			
			m_Parent.CentrePanelInvalidate(true);
			// The state machine must start empty before the replay, or the old pulses would mix
			// with the new interpretation.
			ResetStateSystem();

			// Replay all information gathered so far - don't use GUI.
			for(int i = 0; i < m_nNumRawEdges; i++)
			{
				byte cData; 
				double fTime;
				cData = m_acRawEdgeData[i];
				fTime = m_afRawEdgeTimes[i];

				// Passing false keeps the top display and header untouched for each replayed
				// sample. The replay stops early when AddTimingData reports that the sample store
				// is full.
				if(!AddTimingData(cData, fTime, false))
				{
					break;
				}
			}

			// After the replay, the whole rebuilt state goes to every client at once rather than
			// sample by sample.
			SSServer_SendCurrentState(SSServer.ToClients.All);
		}
		#endregion 

		#region Timing process - Start()
		/// <summary>
		/// The loop repeats only when the Dummy special case is found and the user picks OK; the
		/// interface is closed before that prompt and reopened at the top of the loop. Every other
		/// failure closes the interface and returns.
		/// </summary>
		protected override void Start()
		{
			DS.nAnalysisMode = DS.AnalysisModeType.None;

			DialogResult rc;

			do
			{
				if(!m_Parent.m_if.Open())
				{
					RTLHelp.RTLMessageBoxShow(MT.LU("TGSTART_S1"));
					return;
				}

				if(m_Parent.m_if.GetSpecialCaseTest(InterfaceBase.SpecialCaseTests.Dummy) != 0)
				{
					m_Parent.m_if.Close();
					rc = RTLHelp.RTLMessageBoxShow(MT.LU("TGSTART_E1B"), MT.LU("TGSTART_E1H"), MessageBoxButtons.OKCancel, MessageBoxIcon.Error);
				}
				else 
				{
					if(!m_Parent.m_if.IndicateProgramMode(InterfaceBase.ProgramMode.Timing))
					{
						RTLHelp.RTLMessageBoxShow(MT.LU("TGSTART_S1"));
						m_Parent.m_if.Close();
						return;
					}

					if(!m_Parent.m_if.Timing_Start())
					{
						RTLHelp.RTLMessageBoxShow(MT.LU("TGSTART_S1"));
						m_Parent.m_if.Close();
						return;
					}

					DS.bRunning = true;
					m_Parent.SetToolbarAndMenuState();

					// The start time is set only for a fresh recording, so resuming keeps the
					// first start. Dividing by 10,000,000 (ticks per second) and multiplying back
					// drops the fraction of a second.
					if(m_nNumRawEdges == 0)
					{
						DS.dtStartTime = new System.DateTime(DateTime.Now.Ticks/10000000*10000000); 
					}
					m_Parent.SetDocumentTitleToTime();

					// The state machine is reset on every start, but the raw edge arrays and
					// counters are kept.
					ResetStateSystem();

					SSTimingModeStartLogging();

					// Programming is complete - we have started the timing system
					m_timer = new Timer();
					// Polls every 100 ms; each tick drains every edge waiting at that moment.
					m_timer.Tick += new EventHandler(TimerEventProcessor);
					m_timer.Interval = 100;
					m_timer.Enabled = true;	

					// The first poll runs straight away instead of waiting for the first tick.
					TimerEventProcessor(null,null);

					KeepAwake.Start();
					return;
				}
			} 
			while (rc == DialogResult.OK);
		}
		#endregion
		#region Timing process - Stop()

		/// <summary>
		/// The timer is disabled first so no poll runs against an interface that is being stopped.
		/// The interface is then stopped, set to pause and closed, in that order.
		/// </summary>
		protected override void Stop()
		{
			KeepAwake.Stop();
			if(m_timer != null)
			{
				m_timer.Enabled = false;
			}
			m_timer = null;
			DS.bRunning = false;
			m_Parent.SetToolbarAndMenuState();

			m_Parent.m_if.Timing_Stop();
			m_Parent.m_if.IndicateProgramMode(InterfaceBase.ProgramMode.Pause);
			m_Parent.m_if.Close();

			for(int i = 0; i < DS.NumChannels; i++)
			{
				// NaN clears each top display reading once timing is no longer live.
				m_topDisplay.SetData(i, float.NaN);
			}

			// Flag on logging system that timing system has stopped
			SSTimingModeStopLogging();
		}
		#endregion

		#region Timing process - TimerEventProcess()
		// Event processor for every time slice

		public void TimerEventProcessor(Object myObject, EventArgs e) 
		{
			// Reads edges until none remain. The loop also ends on a read failure, a full edge
			// store, or AddTimingData returning false, and each of these calls Stop.
			while(true)
			{
				bool bIsData = false;
				double fTime = 0;
				byte cData = 0;

				// Read the next square wave edge
				if(!m_Parent.m_if.Timing_ReadEdge(out bIsData, out cData, out fTime))
				{
					// A read failure stops the session before the message box shows, so no more
					// ticks poll while it is open.
					Stop();
					RTLHelp.RTLMessageBoxShow(MT.LU("LOGGING_S1"));
					return;
				}

				if(!bIsData)
				{
					// Nothing more to read - so install timer and RETURN
					return;
				}

				DS.bDirty = true;

				// Guards the array writes below; a full store stops timing without recording the
				// edge.
				if(m_nNumRawEdges >= m_nMaxEdges)
				{
					Stop();
					RTLHelp.RTLMessageBoxShow("The data storage is full.");
					return;
				}

				// The raw edge is kept before processing, so ReinterpretData can later replay it
				// under other settings.
				m_acRawEdgeData[m_nNumRawEdges]  = cData;
				m_afRawEdgeTimes[m_nNumRawEdges] = fTime;
				m_nNumRawEdges++;

				// Send the edge that we have just collected to the server for remote display
				SSTimingSendNewSamplePoint();

				if(DS.bShowStatistics)
				{
					CalcStatistics();
					m_graphical.Invalidate(true);
				}

				// When this edge has just filled the store, Stop runs and the method returns
				// without passing this edge to AddTimingData.
				if(m_nNumRawEdges == m_nMaxEdges)
				{
					// Note - this is done first as user might press cancel
					Stop();
					RTLHelp.RTLMessageBoxShow("The data storage is full.");
					return;
				}

				if(!AddTimingData(cData, fTime, true))
				{
					Stop();
					return;
				}

				// Sleeps briefly between edges, giving other threads time while a backlog is
				// drained.
				System.Threading.Thread.Sleep(1);
			}
		}
		#endregion
		#region Main processor - AddTimingData() - used by TimerEventProcessor() and ReinterpretData()

		/// <summary>
		/// Bit 0 of cData marks an edge on A and bit 1 an edge on B. For example, 3 means both. The
		/// method returns false only when the sample count reaches m_nMaxSize.
		/// </summary>
		private bool AddTimingData(byte cData, double fTime, bool bUpdateHeaders)
		{
			bool bEdgeOnA;
			bool bEdgeOnB;

			if((cData & 0x01) > 0)
				bEdgeOnA = true;
			else
				bEdgeOnA = false;
			
			if((cData & 0x02) > 0)
				bEdgeOnB = true;
			else
				bEdgeOnB = false;

			// Feed Edge information into statemachine, look for pulses on A and B
			bool bNewPulse = AddStateInfo(bEdgeOnA, bEdgeOnB, fTime);

			// An edge that does not complete a pulse stores nothing and does not advance
			// m_nNumSamplesTaken.
			if(!bNewPulse)
			{
				// Ignore this interrupt, it is just a level change
				return true;
			}

			//	Timing system section

			bool bViewTransition = false;

			// Populate array of size SM
			if(DS.nDataMode == DS.DataModeType.Timestamp)
			{
				DS.atsTimeStamps[m_nNumSamplesTaken] = m_tsSMData;
			}
			// The full result row is saved before channel mapping and scaling, so afTimingFullData
			// holds the unmapped values in their base units.
			for(int i = 0; i < DS.afTimingFullData.GetLength(1); i++)
			{
				DS.afTimingFullData[m_nNumSamplesTaken,i] = m_afSMData[i];
			}

			// Apply channel mapping
			for(int i = 0; i < m_afSMData.Length; i++)
			{
				// The copy is needed because the mapping writes m_afSMData in place. Without it, a
				// map such as {1,0} would read an already overwritten slot and give both entries
				// slot 1's value.
				m_afSMDataCopy[i] = m_afSMData[i];
			}
			for(int i = 0; i < m_anChannelMap.Length; i++)
			{
				m_afSMData[i] = m_afSMDataCopy[m_anChannelMap[i]];
			}

			// Apply scale factors to data
			for(int i = 0; i < m_anUnitList.Length; i++)
			{
				// Each channel is multiplied by the factor for its unit at the currently chosen
				// index in DS; discrete channels are left as they are.
				switch(m_anUnitList[i])
				{
					case UnitType.Discrete:
						break;
					case UnitType.Distance:
						m_afSMData[i] *= DS.fDistanceConv[(int)DS.nDistanceIndex];
						break;
					case UnitType.Time:
						m_afSMData[i] *= DS.fTimeConv[(int)DS.nTimeIndex];
						break;
					case UnitType.Speed:
						m_afSMData[i] *= DS.fVelocityConv[(int)DS.nVelocityIndex];
						break;
					case UnitType.Acceleration:
						m_afSMData[i] *= DS.fAccelerationConv[(int)DS.nAccelerationIndex];
						break;
					case UnitType.Momentum:
						m_afSMData[i] *= DS.fMomentumConv[(int)DS.nMomentumIndex];
						break;
					case UnitType.KineticEnergy:
						m_afSMData[i] *= DS.fKEConv[(int)DS.nKEIndex];
						break;
				}
			}

			// Calc minmax for each unit type
			float[] afMinForType = new float[7];
			// There is one slot per unit type, indexed by (int)UnitType. Starting at 0 means each
			// type's range always includes zero.
			float[] afMaxForType = new float[7];
			for(int i = 0; i < afMinForType.Length; i++)
			{
				afMinForType[i] = afMaxForType[i] = 0;
			}

			for(int i = 0; i < DS.NumChannels; i++)
			{
				ChannelInfo ci;
				ci = (ChannelInfo)DS.alChannelInfo[i];

				// The value is stored even when it is NaN, so every channel grows by one sample;
				// NaN is only skipped in the range checks.
				ci.fData[ci.nDataSize] = m_afSMData[i];

				if(!float.IsNaN(m_afSMData[i]))
				{
					float fMin = Math.Min(ci.fDefaultMin, m_afSMData[i]);
					float fMax = Math.Max(ci.fDefaultMax, m_afSMData[i]);

					// Update per-channel min/max results
					if(fMin != ci.fDefaultMin || fMax != ci.fDefaultMax)
					{
						ci.fDefaultMin = fMin;
						ci.fMin        = fMin;
						ci.fDefaultMax = fMax;
						ci.fMax        = fMax;

						bViewTransition = true;
					}

					// Update per-type results - done regardless of real or engineering units
					int nT = (int)m_anUnitList[i];
					// Each type's range becomes the union of the ranges of every channel sharing
					// that unit.
					afMinForType[nT] = Math.Min(afMinForType[nT], fMin);
					afMaxForType[nT] = Math.Max(afMaxForType[nT], fMax);
				}

				ci.nDataSize++;
				DS.alChannelInfo[i] = (object)ci;
			}

			// Ensure minmax doesn't impede accuracy of unit conversion
			for(int i = 0; i < afMinForType.Length; i++)
			{
				DS.ApplySensibleMinMax(ref afMinForType[i], ref afMaxForType[i]);
			}

			// Update each channel with its per-type values
			for(int i = 0; i < DS.NumChannels; i++)
			{
				// This second pass replaces each channel's range with its unit type's range, so
				// channels sharing a unit share a scale. Any change flags a rescale.
				ChannelInfo ci;
				ci = (ChannelInfo)DS.alChannelInfo[i];
				int nT = (int)m_anUnitList[i];
				if(afMinForType[nT] != ci.fDefaultMin || afMaxForType[nT] != ci.fDefaultMax)
				{
					ci.fDefaultMin = afMinForType[nT];
					ci.fMin        = afMinForType[nT];
					ci.fDefaultMax = afMaxForType[nT];
					ci.fMax        = afMaxForType[nT];

					bViewTransition = true;
				}
				DS.alChannelInfo[i] = (object)ci;
			}

			// The top display and the list are rescaled only when some channel's range changed.
			if(bViewTransition)
			{
				ViewTopDisplay.SectionSetting[] newsettings;
				newsettings = new ViewTopDisplay.SectionSetting[DS.alChannelInfo.Count];
				for(int i = 0; i < DS.alChannelInfo.Count; i++)
				{
					ChannelInfo ci;
					ci = (ChannelInfo)DS.alChannelInfo[i];
					newsettings[i].m_fScaleMin = ci.fMin;
					newsettings[i].m_fScaleMax = ci.fMax;
				}
				m_topDisplay.SetScaleMinMax(newsettings);

				// Also calibrate the parameters dialog
				m_dlv.MinMaxChanged();
			}

			m_dlv.AddNewPoint();

			// Ensure visible 
			m_dlv.AddNewPoint_EnsureVisible();
			
			bool bViewChangedTime = false;
			bool bViewChangedReading = false;
			// Ensure maxdisplayreadings is respected
			if(m_nNumSamplesTaken > DS.nMaxDisplayReading)
			{
				// Use 10% steps rounded up to nearest 10; use -1 because count is zero-based - i.e. 55 samples is max index 54
				DS.nMaxDisplayReading = (((int)((m_nNumSamplesTaken + 10)/10+0.5)))*10 - 1;
				DS.ResetTimeFormat();
				bViewChangedReading = true;
			}

			// Ensure maxdisplaytime is respected
			if(DS.atsTimeStamps[m_nNumSamplesTaken].Ticks > DS.tsMaxDisplayTime.Ticks)
			{
				// For times of 10 seconds or more, round in steps of 10 seconds
				// For times between 1 second and 10 seconds, round in steps of 1 second
				// For times less than 1 second, round in steps of 0.1 of a second
				int nNewTime;
				// For example, 0.35 s: 350 ms + 100 = 450, /100 = 4, giving 400 ms.
				if(DS.atsTimeStamps[m_nNumSamplesTaken].TotalSeconds < 1)
				{
					nNewTime = ((int)((DS.atsTimeStamps[m_nNumSamplesTaken].Ticks/TimeSpan.TicksPerMillisecond+100)/100));
					nNewTime *= 100;
				}
				else if(DS.atsTimeStamps[m_nNumSamplesTaken].TotalSeconds < 10)
				{
					// For example, 2.4 s: whole seconds = 2, +1 = 3, giving 3000 ms.
					nNewTime = ((int)((DS.atsTimeStamps[m_nNumSamplesTaken].Ticks/(TimeSpan.TicksPerMillisecond*1000)+1)/1));
					nNewTime *= 1000;
				}
				else
				{
					// For example, 23 s: (23+10)/10 = 3, giving 30000 ms.
					nNewTime = ((int)((DS.atsTimeStamps[m_nNumSamplesTaken].Ticks/(TimeSpan.TicksPerMillisecond*1000)+10)/10));
					nNewTime *= 10000;
				}

				// nNewTime is in milliseconds, which is why it goes in the last constructor
				// argument.
				DS.tsMaxDisplayTime = new TimeSpan(0,0,0,0,nNewTime);
				DS.ResetTimeFormat();
				bViewChangedTime = true;
			}

			// Sort out graph
			if(bViewChangedReading && DS.nGraphAxis == DS.GraphAxisType.Reading)
			{
				// The graph is fully repopulated only when the limit for its current axis grew or
				// a scale changed; otherwise the point is added incrementally.
				m_graphical.Repopulate(false, ViewGraphical.RepopType.Normal);
				m_graphical.Invalidate(true);
			} 
			else if(bViewChangedTime && DS.nGraphAxis == DS.GraphAxisType.Time)
			{
				m_graphical.Repopulate(false, ViewGraphical.RepopType.Normal);
				m_graphical.Invalidate(true);
			} 
			else if(bViewTransition)
			{
				m_graphical.Repopulate(false, ViewGraphical.RepopType.Normal);
				m_graphical.Invalidate(true);
			} 
			else
			{
				m_graphical.AddNewPoint();
			}

			// Only live acquisition pushes values to the top display and header; a replay skips
			// this.
			if(bUpdateHeaders)
			{
				float[] afEngineerAndRealUnits = new float[DS.NumChannels];
				for(int i = 0; i < DS.NumChannels; i++)
				{
					ChannelInfo ci;
					ci = (ChannelInfo)DS.alChannelInfo[i];
					// Reads the stored, mapped and scaled value for this sample, the same one the
					// list and graph received.
					m_topDisplay.SetData(i, ci.fData[m_nNumSamplesTaken]);

					afEngineerAndRealUnits[i] = ci.fData[m_nNumSamplesTaken];
				}

				SSTimingUpdateHeader(afEngineerAndRealUnits);
			}

			// The counter advances only after every view has used the current index. Reaching
			// m_nMaxSize returns false, so the caller stops.
			++m_nNumSamplesTaken;
			if(m_nNumSamplesTaken == m_nMaxSize)
			{
				return false;
			}

			// Forces an immediate repaint, so the axis labels reflect the enlarged reading range.
			if(bViewChangedReading)
			{
				// Need this to update labels
				m_graphical.Update();
			}
			return true;
		}
		#endregion
	} 
}
