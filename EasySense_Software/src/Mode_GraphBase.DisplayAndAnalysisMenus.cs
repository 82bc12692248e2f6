/*
 * Handles the graph mode's display and analysis menu commands. All of them read and write the
 * shared data store DS and then refresh the graph (m_graphical), the table (m_dlv), the top
 * readout (m_topDisplay) and the parent's toolbar. Selection commands set DS.abSelections and then
 * apply or pop the selection stack, removing any smoothing first. Each analysis toggle calls
 * ExitCurrentAnalysis before it sets a new DS.nAnalysisMode, then replays the last analysis
 * selection through UpdateAllSelections. Smoothing keeps a raw copy of each channel in fHiddenData
 * and rebuilds the smoothed data from it. Other commands append channels built by pre- or
 * post-logging functions, or add a best fit line.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Timers;
using CalroVan;
using JalreNex;

namespace EasySense_Software
{
	public partial class Mode_GraphBase : ModeBase
	{
		/// <summary>
		/// Asks for a 1-based inclusive start, end and step, then converts them to 0-based indices
		/// into DS.abSelections. Example: start 2, end 8, step 3 with nMax 10 selects indices 1, 4
		/// and 7.
		/// </summary>
		protected void menuSelectionWizard_Click(object sender, System.EventArgs e)
		{

			// With no channels, or with channels that hold no samples, the same message is shown
			// and nothing changes.
			if ( DS.NumChannels == 0 ) {
				RTLHelp.RTLMessageBoxShow ( MT.LU("SELWZ_S1") );
				return;
			}

			// get longest channel size
			int nMax = 0;
			// Channels can differ in length, so the wizard's range covers the longest one.
			for ( int loop = 0; loop < DS.NumChannels; loop ++ )
			{
				ChannelInfo ci = (ChannelInfo)DS.alChannelInfo[loop];
				nMax = Math.Max ( nMax, ci.nDataSize );
			}

			if ( nMax == 0 ) {
				RTLHelp.RTLMessageBoxShow ( MT.LU("SELWZ_S1") );
				return;
			}

			DialogSelection dlg = new DialogSelection();
			dlg.nStart = 1;			// inclusive
			dlg.nEnd = nMax;		// inclusive
			dlg.nInterval = 1;		// 1 = every sample will be selected, 2 = alt samples will be selected
			if ( dlg.ShowDialog() == DialogResult.OK )
			{
				int nStart = -1;
				// Any value outside 1..nMax stays -1, and the check below then rejects it. The
				// step is also capped at nMax.
				if ( dlg.nStart >= 1 && dlg.nStart <= nMax ) {
					nStart = dlg.nStart - 1;
				}
				int nEnd = -1;
				if ( dlg.nEnd >= 1 && dlg.nEnd <= nMax ) {
					nEnd = dlg.nEnd - 1;
				}
				int nInterval = -1;
				if ( dlg.nInterval >= 1 && dlg.nInterval <= nMax ) {
					nInterval = dlg.nInterval;
				}

				// Start equal to end is accepted and selects a single sample; start after end is
				// rejected.
				if ( nStart == -1 || nEnd == -1 || nInterval == -1 || nStart > nEnd ) {
					RTLHelp.RTLMessageBoxShow ( MT.LU("SELWZ_S2") );
					return;
				}

				// All the selections should be clear anyway, but do it as a precaution
				for ( int loop = 0; loop < nMax; loop ++ ) {
					DS.abSelections[loop] = false;
				}

				// do the selections
				for ( int loop = nStart; loop <= nEnd; loop += nInterval ) {
					// The last index set is the largest nStart + k*nInterval that does not pass
					// nEnd.
					DS.abSelections[loop] = true;
				}

				// tell the display that this has happened
				EventArgsGeneralUse args = new EventArgsGeneralUse();
				// Uses a null sender and default arguments, unlike the analysis toggles, which
				// pass this and the last analysis selection.
				UpdateAllSelections ( null, args );

				// need to update display, unless it'll be updated later (deletion)
				if ( !dlg.bUseSelection ) {
					m_graphical.Invalidate(true);
				}

				// deletion option
				if ( dlg.bUseSelection ) {
					// Passes the original sender and event on, and menuUseSelection_Click repeats
					// its own checks, including the smoothing prompt.
					menuUseSelection_Click ( sender, e );
				}

			}

		}


		/// <summary>
		/// Requires at least one selected sample within the longest channel. If any channel is
		/// smoothed, the user must confirm, and every channel's smoothing is removed before
		/// DS.UseSelectionStack makes the selection take effect.
		/// </summary>
		private void menuUseSelection_Click(object sender, System.EventArgs e)
		{

			// are there any selections?
			int nSize = DS.GetMaxChannelSize();
			if ( nSize == 0 ) {
				RTLHelp.RTLMessageBoxShow ( MT.LU("USESL_S1") );
				return;
			}
			// Only the first nSize entries of abSelections are counted.
			int nNumSel = 0;
			for ( int loop = 0; loop < nSize; loop ++ ) {
				if ( DS.abSelections[loop] ) {
					nNumSel ++;
				}
			}
			if ( nNumSel == 0 ) {
				RTLHelp.RTLMessageBoxShow ( MT.LU("USESL_S1") );
				return;
			}

			// is there any smoothing?
			bool bSmoothing = false;
			for ( int loop = 0; loop < DS.NumChannels; loop ++ ) {
				ChannelInfo ci = (ChannelInfo)DS.alChannelInfo[loop];
				if ( ci.nSmooth != 0 ) {
					bSmoothing = true;
				}
			}

			// Only an explicit Yes continues. No and Cancel both return with selections and
			// smoothing unchanged. On Yes, raw data is restored from the backups before the stack
			// operation.
			if ( bSmoothing ) {
				DialogResult dr = RTLHelp.RTLMessageBoxShow ( MT.LU("USESL_E1B"), MT.LU("USESL_E1H"), MessageBoxButtons.YesNoCancel );
				if ( dr != DialogResult.Yes ) {
					return;
				}
				Smooth_RemoveAll();
			}

			// now, make the selection "take"
			DS.UseSelectionStack();

			// toolbar/menu
			m_Parent.SetToolbarAndMenuState();

			// need to invalidate entire display, because it's more of a pan
			ResizeFinishedGraph();
			// Order matters: the layout is resized first, then graph and table are rebuilt, the
			// table's selection is resynchronised and the graph is repainted.
			m_graphical.Repopulate ( false, ViewGraphical.RepopType.Normal );
			m_dlv.Repopulate ( false );
			m_dlv.UpdateSelection();
			m_graphical.Invalidate(true);

		}

		/// <summary>
		/// Mirror of menuUseSelection_Click that pops the selection stack instead of pushing. It
		/// does not check for selections, but still asks before removing smoothing.
		/// </summary>
		private void menuUseSelectionPrevious_Click(object sender, System.EventArgs e)
		{

			// is there any smoothing?
			bool bSmoothing = false;
			for ( int loop = 0; loop < DS.NumChannels; loop ++ ) {
				ChannelInfo ci = (ChannelInfo)DS.alChannelInfo[loop];
				if ( ci.nSmooth != 0 ) {
					bSmoothing = true;
				}
			}

			if ( bSmoothing ) {
				DialogResult dr = RTLHelp.RTLMessageBoxShow ( MT.LU("USEPSL_E1B"), MT.LU("USEPSL_E1H"), MessageBoxButtons.YesNoCancel );
				if ( dr != DialogResult.Yes ) {
					return;
				}
				Smooth_RemoveAll();
			}

			// now, make the selection change (pop from the stack)
			DS.UseSelectionUnstack();

			// toolbar/menu
			m_Parent.SetToolbarAndMenuState();

			// need to invalidate entire display, because it's more of a pan
			ResizeFinishedGraph();
			m_graphical.Repopulate ( false, ViewGraphical.RepopType.Normal );
			m_dlv.Repopulate ( false );
			m_dlv.UpdateSelection();
			m_graphical.Invalidate(true);

		}

		/// <summary>
		/// Only flips the flag and refreshes toolbar and menu state; no repaint is requested here.
		/// </summary>
		private void menuOverlayMode_Click(object sender, System.EventArgs e)
		{
			if ( m_bOverlayMode ) {
				m_bOverlayMode = false;
			} else {
				m_bOverlayMode = true;
			}
			m_Parent.SetToolbarAndMenuState();
		}

		/// <summary>
		/// These handlers, and the two graph events below, all open the same options dialog and
		/// differ only in the page shown first.
		/// </summary>
		protected void menuNumberOfGraphs_Click(object sender, System.EventArgs e)
		{
			DoDisplayOptions ( DialogDisplayOptions.InitialScreen.NumberOfGraphs );
		}

		protected void menuGraphOptions_Click(object sender, System.EventArgs e)
		{
			DoDisplayOptions ( DialogDisplayOptions.InitialScreen.GraphOptions );
		}

		protected void menuXAxisOptions_Click(object sender, System.EventArgs e)
		{
			DoDisplayOptions ( DialogDisplayOptions.InitialScreen.XAxisSettings );
		}

		private void m_graphical_ShowXAxisDialogue(object sender, System.EventArgs e)
		{
			DoDisplayOptions ( DialogDisplayOptions.InitialScreen.XAxisSettings );
		}

		protected void menuChannelOptions_Click(object sender, System.EventArgs e)
		{
			DoDisplayOptions ( DialogDisplayOptions.InitialScreen.ChannelOptions );
		}

		private void m_graphical_ShowSensorAxisLimit(object sender, System.EventArgs e)
		{
			DoDisplayOptions ( DialogDisplayOptions.InitialScreen.ChannelOptions );
		}


		protected void menuGridOptions_Click(object sender, System.EventArgs e)
		{
			DoDisplayOptions ( DialogDisplayOptions.InitialScreen.Grid );
		}


		protected void menuChannelColours_Click(object sender, System.EventArgs e)
		{
			DoDisplayOptions ( DialogDisplayOptions.InitialScreen.DisplayOptions );
		}

		private void DoDisplayOptions ( DialogDisplayOptions.InitialScreen nScreen )
		{

			DialogDisplayOptions dlg = new DialogDisplayOptions ( DialogDisplayOptions.DialogueUse.Graph );

			dlg.NumberOfGraphs = m_graphical.NumGraphs;

			// A line type other than Line or Bar leaves dlg.GraphLine at the dialog's own default.
			switch ( DS.nGraphLine ) {
				case DS.GraphLineType.Line:
					dlg.GraphLine = 0;
					break;
				case DS.GraphLineType.Bar:
					dlg.GraphLine = 1;
					break;
			}

			dlg.GraphLineThickness = DS.nGraphLineThickness;
			dlg.GraphCrossSize = DS.nGraphCrossSize;
			dlg.GraphGrid = DS.nGraphGrid;

			switch ( DS.nGraphAxis ) {
				case DS.GraphAxisType.Time:
					dlg.GraphAxis = 0;
					break;
				case DS.GraphAxisType.Reading:
					dlg.GraphAxis = 1;
					break;
				case DS.GraphAxisType.Sensor:
					dlg.GraphAxis = 2;
					break;
			}

			// Only Discrete data mode sets LimitXToReading; in other modes the dialog's default is
			// kept.
			if ( DS.nDataMode == DS.DataModeType.Discrete ) {
				dlg.LimitXToReading = true;
			}

			string[] strChannelName = new string[DS.NumChannels];
			Color[] clrChannelColour = new Color[DS.NumChannels];
			float[] fMins = new float[DS.NumChannels];
			float[] fMaxs = new float[DS.NumChannels];
			int[] nDpses = new int[DS.NumChannels];
			for ( int loop = 0; loop < DS.NumChannels; loop ++ ) {
				ChannelInfo ci = (ChannelInfo)DS.alChannelInfo[loop];
				// The default name and range go to the dialog, not the overridden ones; overrides
				// travel separately in OverrideData so the dialog holds both.
				strChannelName[loop] = ci.strDefaultName;
				clrChannelColour[loop] = DS.GetChannelColour(loop);
				fMins[loop] = ci.fDefaultMin;
				fMaxs[loop] = ci.fDefaultMax;
				nDpses[loop] = ci.nDps;
			}
			dlg.SetDetails ( strChannelName, clrChannelColour, fMins, fMaxs, nDpses );

			DS.OverrideData[] odData = new DS.OverrideData[DS.NumChannels];
			// DS fills the array, which is sized to one entry per channel.
			DS.Override_GetOverrideArray ( ref odData );
			dlg.OverrideData = odData;

			dlg.ShowDecimals = DS.bShowDecimals;
			dlg.Screen = nScreen;

			if ( dlg.ShowDialog() == DialogResult.OK )
			{
				DoDisplayUpdate ( dlg );
			}

		}

		/// <summary>
		/// Reverses the mapping of DoDisplayOptions. It rebuilds all overrides from the dialog,
		/// recomputes every channel's effective name and range from its defaults, and then
		/// refreshes only the views that each kind of change requires.
		/// </summary>
		private void DoDisplayUpdate ( DialogDisplayOptions dlg )
		{

			m_graphical.NumGraphs = dlg.NumberOfGraphs;

			int nGraphLine = dlg.GraphLine;
			switch ( nGraphLine ) {
				case 0:
					DS.nGraphLine = DS.GraphLineType.Line;
					break;
				case 1:
					DS.nGraphLine = DS.GraphLineType.Bar;
					break;
			}

			DS.nGraphLineThickness = dlg.GraphLineThickness;
			DS.nGraphCrossSize = dlg.GraphCrossSize;
			DS.nGraphGrid = dlg.GraphGrid;

			// The old axis is kept before it is overwritten so that an axis change can be detected
			// further down.
			DS.GraphAxisType nGraphAxis = DS.nGraphAxis;

			switch ( dlg.GraphAxis ) {
				case 0:
					DS.nGraphAxis = DS.GraphAxisType.Time;
					break;
				case 1:
					DS.nGraphAxis = DS.GraphAxisType.Reading;
					break;
				case 2:
					DS.nGraphAxis = DS.GraphAxisType.Sensor;
					break;
			}


			Color[] clrColour;
			dlg.GetDetails ( out clrColour );
			DS.OverrideData[] odData = dlg.OverrideData;

			// Clearing first means an override removed in the dialog disappears. A null name or
			// NaN limit is treated as not overridden, so that item falls back to its default.
			DS.Override_Clear();
			for ( int loop = 0; loop < odData.Length; loop ++ ) {
				if ( odData[loop].strName != null ) {
					DS.Override_SetString ( loop, odData[loop].strName );
				}
				if ( !Single.IsNaN ( odData[loop].fMin ) ) {
					DS.Override_SetMin ( loop, odData[loop].fMin );
				}
				if ( !Single.IsNaN ( odData[loop].fMax ) ) {
					DS.Override_SetMax ( loop, odData[loop].fMax );
				}
			}
			// The colour array from the dialog is indexed for every channel, so it must hold at
			// least NumChannels entries.
			for ( int loop = 0; loop < DS.NumChannels; loop ++ ) {
				DS.SetChannelColour ( loop, clrColour[loop] );
			}

			for ( int loop = 0; loop < DS.NumChannels; loop ++ ) {
				// Each channel's effective name, min and max start from the defaults, then
				// Override_Override applies any override. The ChannelInfo is written back into the
				// list, as every ChannelInfo edit in this file does.
				ChannelInfo ci = (ChannelInfo)DS.alChannelInfo[loop];
				string strName = ci.strDefaultName;
				float fMin = ci.fDefaultMin;
				float fMax = ci.fDefaultMax;
				DS.Override_Override ( loop, ref strName, ref fMin, ref fMax );
				ci.strName = strName;
				ci.fMin = fMin;
				ci.fMax = fMax;
				DS.alChannelInfo[loop] = ci;
			}


			bool bModified = false;

			// bModified decides later whether the table needs a repaint: a change in decimals or a
			// channel change.
			if ( DS.bShowDecimals != dlg.ShowDecimals ) {
				bModified = true;
			}
			DS.bShowDecimals = dlg.ShowDecimals;


			// On an axis change, switching to Sensor enters SVS mode first. Any running analysis
			// is then ended, the time format and table time column are reset, and the graph is
			// rebuilt.
			if ( DS.nGraphAxis != nGraphAxis ) {
				if ( DS.nGraphAxis == DS.GraphAxisType.Sensor ) {
					m_graphical.EnterSVSMode();
				}
				ExitCurrentAnalysis();
				DS.ResetTimeFormat();
				m_dlv.ResetTimeColumnText();
				m_dlv.Invalidate(true);
				m_graphical.Repopulate ( false, ViewGraphical.RepopType.Normal );
			}

			// The graph may be repopulated twice when both the axis and the channels changed.
			if ( dlg.ChannelChanged ) {
				m_dlv.Repopulate ( false );
				bModified = true;

				m_graphical.Repopulate ( false, ViewGraphical.RepopType.Normal );
			}

			// The graph and the top readout are refreshed after every OK, whatever changed.
			m_graphical.Invalidate(true);
			m_topDisplay.Repopulate();


			if ( bModified ) {
				m_dlv.Invalidate(true);
			}

			m_Parent.SetToolbarAndMenuState();

		}

		/// <summary>
		/// Collapses the table to width 0 when it is shown; otherwise it gives the table a third of
		/// the sub-panel. For example, a width of 900 gives 300.
		/// </summary>
		protected void menuShowTableAndGraph_Click(object sender, System.EventArgs e)
		{
			if ( TableShown ) {
				m_splitter.SplitPosition = 0;
			} else {
				m_splitter.SplitPosition = m_panelSub.Width / 3;
			}
		}

		/// <summary>
		/// Same toggle pattern as the other analysis modes. Entering requires data; with none it
		/// returns silently and the toolbar is not refreshed. Selecting the active mode again turns
		/// it off, and with a Sensor axis it also leaves the graph's SVS values display.
		/// </summary>
		protected void menuValues_Click(object sender, System.EventArgs e)
		{
			if ( DS.nAnalysisMode != DS.AnalysisModeType.Values ) {
				if ( DS.GetMaxChannelSize() == 0 ) {
					return;
				}
				ExitCurrentAnalysis();
				DS.nAnalysisMode = DS.AnalysisModeType.Values;
				EventArgsGeneralUse args = new EventArgsGeneralUse();
				args.nP0 = DS.nLastAnalysisSelection;
				UpdateAllSelections ( this, args );
			} else {
				ExitCurrentAnalysis();
				if ( DS.nGraphAxis == DS.GraphAxisType.Sensor ) {
					m_graphical.ExitSVSValues();
				}
			}
			m_Parent.SetToolbarAndMenuState();
		}

		/// <summary>
		/// Shows only the two channels named by nP1 and nP2 in the top readout, with values fP6 and
		/// fP7; every other channel gets NaN so it shows no value.
		/// </summary>
		void Values_SensorVSensorDisplay ( EventArgsGeneralUse e )
		{
			// When both indices name one channel, that channel is reached through the nP1 branch
			// and shows fP6, now equal to fP7.
			if ( e.nP1 == e.nP2 ) {		// force equal for display purposes (eg if user stops on a rogue value)
				e.fP6 = e.fP7;
			}
			for ( int loop = 0; loop < DS.NumChannels; loop ++ ) {
				if ( loop != e.nP1 && loop != e.nP2 ) {
					m_topDisplay.SetData ( loop, Single.NaN );
				} else {
					float fItem;
					if ( loop == e.nP1 ) {
						fItem  = e.fP6;
					} else {
						fItem  = e.fP7;
					}
					m_topDisplay.SetData ( loop, fItem );
				}
			}
		}

		/// <summary>
		/// Same toggle as menuValues_Click, with no extra readout setup and no SVS handling.
		/// </summary>
		private void menuInterval_Click(object sender, System.EventArgs e)
		{
			if ( DS.nAnalysisMode != DS.AnalysisModeType.Interval ) {
				if ( DS.GetMaxChannelSize() == 0 ) {
					return;
				}
				ExitCurrentAnalysis();
				DS.nAnalysisMode = DS.AnalysisModeType.Interval;
				EventArgsGeneralUse args = new EventArgsGeneralUse();
				args.nP0 = DS.nLastAnalysisSelection;
				UpdateAllSelections ( this, args );
			} else {
				ExitCurrentAnalysis();
			}
			m_Parent.SetToolbarAndMenuState();
		}


		/// <summary>
		/// Unlike the other toggles, this exits the current analysis before validating. With no
		/// data, or with several selections, it returns with no analysis active and without
		/// refreshing the toolbar.
		/// </summary>
		private void menuDifference_Click(object sender, System.EventArgs e)
		{
			if ( DS.nAnalysisMode != DS.AnalysisModeType.Difference ) {
				ExitCurrentAnalysis();

				// are they any selections?
				int nSize = DS.GetMaxChannelSize();
				if ( nSize == 0 ) {
					RTLHelp.RTLMessageBoxShow ( MT.LU("DIF_S1") );
					return;
				}
				int nNumSel = 0;
				int nFirst = 0;
				// nFirst ends as the last selected index, which is only used when exactly one is
				// selected.
				for ( int loop = 0; loop < nSize; loop ++ ) {
					if ( DS.abSelections[loop] ) {
						nNumSel ++;
						nFirst = loop;
					}
				}
				// With nothing selected, it waits for the user to pick a point on the graph. The
				// mode is set with index -1, and DifferenceFirstPointSelected completes the
				// set-up.
				if ( nNumSel == 0 ) {
					m_Parent.SetToolbarStatusText ( MT.LU("DIF_S5") );
					m_graphical.PrimeGraphForDifferenceFirstPoint ();
					DS.nDifferenceIndex = -1;
					DS.nAnalysisMode = DS.AnalysisModeType.Difference;
					m_Parent.SetToolbarAndMenuState();
					return;
				}
				if ( nNumSel > 1 ) {
					RTLHelp.RTLMessageBoxShow ( MT.LU("DIF_S3") );
					return;
				}

				DS.nDifferenceIndex = nFirst;
				DS.nAnalysisMode = DS.AnalysisModeType.Difference;

				EventArgsGeneralUse args = new EventArgsGeneralUse();
				args.nP0 = DS.nLastAnalysisSelection;
				UpdateAllSelections ( this, args );

				m_graphical.Invalidate(true);
				m_dlv.Invalidate(true);

			} else {
				// Normal selection mode is restored first, in case the graph was still waiting for
				// a first point.
				m_graphical.NormalSelectionMode();
				ExitCurrentAnalysis();
			}
			m_Parent.SetToolbarAndMenuState();
		}

		/// <summary>
		/// Completes the Difference set-up after the user picks a point on the graph, re-running
		/// the same exactly-one-selection check as menuDifference_Click. It does not refresh the
		/// toolbar itself.
		/// </summary>
		void DifferenceFirstPointSelected()
		{
			m_Parent.SetToolbarStatusText("");
			m_graphical.NormalSelectionMode();

			// are they any selections?
			int nSize = DS.GetMaxChannelSize();
			if ( nSize == 0 ) {
				RTLHelp.RTLMessageBoxShow ( MT.LU("DIF_S1") );
				return;
			}
			int nNumSel = 0;
			int nFirst = 0;
			for ( int loop = 0; loop < nSize; loop ++ ) {
				if ( DS.abSelections[loop] ) {
					nNumSel ++;
					nFirst = loop;
				}
			}
			// Here an empty selection gets its own message, DIF_S2, not the status prompt that
			// menuDifference_Click shows.
			if ( nNumSel == 0 ) {
				RTLHelp.RTLMessageBoxShow ( MT.LU("DIF_S2") );
				return;
			}
			if ( nNumSel > 1 ) {
				RTLHelp.RTLMessageBoxShow ( MT.LU("DIF_S3") );
				return;
			}

			DS.nDifferenceIndex = nFirst;
			DS.nAnalysisMode = DS.AnalysisModeType.Difference;

			EventArgsGeneralUse args = new EventArgsGeneralUse();
			args.nP0 = DS.nLastAnalysisSelection;
			UpdateAllSelections ( this, args );

			m_graphical.Invalidate(true);
			m_dlv.Invalidate(true);
		}

		/// <summary>
		/// Scales the area readout as plus or minus the channel's largest absolute limit times the
		/// whole recording span in seconds. Example: 11 samples at 0.5 s span 5 s, so a channel
		/// ranging -2..10 gets fMag 10 and a scale of -50..+50.
		/// </summary>
		private void menuArea_Click(object sender, System.EventArgs e)
		{
			if ( DS.nAnalysisMode != DS.AnalysisModeType.Area ) {
				if ( DS.GetMaxChannelSize() == 0 ) {
					return;
				}
				ExitCurrentAnalysis();
				DS.nAnalysisMode = DS.AnalysisModeType.Area;
				long nTicks;
				int nMaxSize = DS.GetMaxChannelSize();
				switch ( DS.nDataMode ) {
					case DS.DataModeType.Continuous:
						// In continuous mode the span is (samples - 1) intervals. In discrete mode
						// the last timestamp's ticks are taken directly as the span.
						nTicks = DS.tsInterval.Ticks * (nMaxSize-1);
						break;
					case DS.DataModeType.Discrete:
						nTicks = DS.atsTimeStamps[nMaxSize-1].Ticks;
						break;
					default:
						nTicks = 0;
						break;
				}
				// Ticks are 100 ns units, so dividing by 10,000,000 gives seconds. Any other data
				// mode gives 0 s and a zero-width scale.
				float fSecs = (float)(nTicks / 10000000.0);
				ViewTopDisplay.SectionSetting[] tds = new ViewTopDisplay.SectionSetting[DS.alChannelInfo.Count];
				for ( int loop = 0; loop < DS.NumChannels; loop ++ ) {
					tds[loop].m_strTitle = MT.LU("AREA_S1");
					tds[loop].m_strUnits = String.Format ( "{0}s", DS.GetChannelUnit ( loop ) );
					// Decimals are never fewer than DS.nSecsNdpForArea. Units read as the channel
					// unit followed by "s", for example "Vs".
					tds[loop].m_nNdp = Math.Max ( DS.GetChannelDecimals(loop), DS.nSecsNdpForArea );
					float fMag = Math.Max ( Math.Abs(DS.GetChannelMax(loop)), Math.Abs(DS.GetChannelMin(loop) ) );
					tds[loop].m_fScaleMin = -fMag * fSecs;
					tds[loop].m_fScaleMax = +fMag * fSecs;
				}
				m_topDisplay.SetDetails ( tds );
				EventArgsGeneralUse args = new EventArgsGeneralUse();
				args.nP0 = DS.nLastAnalysisSelection;
				UpdateAllSelections ( this, args );
				m_graphical.Invalidate(true);
			} else {
				ExitCurrentAnalysis();
			}
			m_Parent.SetToolbarAndMenuState();
		}

		/// <summary>
		/// Scales the gradient readout as plus or minus the channel range divided by a short time
		/// span, and picks decimals from the size of that range.
		/// </summary>
		private void menuGradient_Click(object sender, System.EventArgs e)
		{
			if ( DS.nAnalysisMode != DS.AnalysisModeType.Gradient ) {
				if ( DS.GetMaxChannelSize() == 0 ) {
					return;
				}
				ExitCurrentAnalysis();
				DS.nAnalysisMode = DS.AnalysisModeType.Gradient;
				long nTicks;
				switch ( DS.nDataMode ) {
					case DS.DataModeType.Continuous:
						// Continuous mode uses four intervals. Example: a range of 0..20 at 1 s
						// gives 20 / 4 = 5 units per second.
						nTicks = DS.tsInterval.Ticks * 4;
						break;
					case DS.DataModeType.Discrete:
						int nMaxSize = DS.GetMaxChannelSize();
						if ( nMaxSize >= 4 ) {
							// Discrete mode uses the span from the first to the fourth timestamp.
							nTicks = DS.atsTimeStamps[3].Ticks - DS.atsTimeStamps[0].Ticks;
						} else {
							// With fewer than four samples a fixed 4 s is used; 40,000,000 ticks
							// fits in an int.
							nTicks = 4 * 10000000;
						}
						break;
					default:
						nTicks = 0;
						break;
				}
				float fSecs = (float)(nTicks / 10000000.0);
				ViewTopDisplay.SectionSetting[] tds = new ViewTopDisplay.SectionSetting[DS.alChannelInfo.Count];
				for ( int loop = 0; loop < DS.NumChannels; loop ++ ) {
					tds[loop].m_strUnits = String.Format ( "{0}/s", DS.GetChannelUnit ( loop ) );
					float fAmp = Math.Abs(DS.GetChannelMax(loop) - DS.GetChannelMin(loop));
					float fGradient;
					// A span of zero, as in an unknown data mode, or a near-zero span falls back
					// to multiplying the range by 1000.
					if ( fSecs > 0.0000001 ) {
						fGradient = fAmp / fSecs;
					} else {
						fGradient = fAmp * 1000;		// seconds size of a sample assumed to be 1mS
					}
					int nNdp;
					// A zero range would make Log10 return negative infinity, so it is handled
					// before the log.
					if ( fAmp == 0.0 ) {			// it's zero in size (all values the same) - give 4dps (but this is case should never happen)
						nNdp = 4;
					} else {						// give similar answer at all scales
						// The cast truncates toward zero, and the decimals are 4 minus the
						// magnitude, clamped to 0..4. Examples: 20 gives 1 and 3 dp; 0.05 gives
						// -1, then 5, clamped to 4; 50000 gives 4 and 0 dp.
						int nMag = (int)Math.Log10 ( fAmp );
						nNdp = -nMag + 4;
						if ( nNdp > 4 ) {
							nNdp = 4;
						}
						if ( nNdp < 0 ) {
							nNdp = 0;
						}
					}

					tds[loop].m_fScaleMin = -fGradient;
					tds[loop].m_fScaleMax = +fGradient;
					tds[loop].m_nNdp = nNdp;

					tds[loop].m_strTitle = MT.LU("GRAD_S1");

				}
				m_topDisplay.SetDetails ( tds );
				EventArgsGeneralUse args = new EventArgsGeneralUse();
				args.nP0 = DS.nLastAnalysisSelection;
				UpdateAllSelections ( this, args );
			} else {
				ExitCurrentAnalysis();
			}
			m_Parent.SetToolbarAndMenuState();
		}

		/// <summary>
		/// Always clears the mode, the status texts and the readout, so it is harmless to call when
		/// no analysis is running. Redraws happen only when a mode was actually active: the graph
		/// for Area, and the graph and table for Difference.
		/// </summary>
		private void ExitCurrentAnalysis()
		{
			DS.AnalysisModeType nCurrent = DS.nAnalysisMode;
			DS.nAnalysisMode = DS.AnalysisModeType.None;
			m_Parent.SetStatusText("");
			m_Parent.SetToolbarStatusText("");
			m_topDisplay.SetDetails();
			// The selection is replayed with the mode already None, so views drop their analysis
			// display.
			if ( nCurrent != DS.AnalysisModeType.None ) {
				EventArgsGeneralUse args = new EventArgsGeneralUse();
				args.nP0 = DS.nLastAnalysisSelection;
				UpdateAllSelections ( this, args );
				if ( nCurrent == DS.AnalysisModeType.Area ) {
					m_graphical.Invalidate(true);
				}
				if ( nCurrent == DS.AnalysisModeType.Difference ) {
					m_graphical.Invalidate(true);
					m_dlv.Invalidate(true);
				}
			}
		}


		/// <summary>
		/// Offers each channel's current, possibly overridden, name and smoothing level. Changes
		/// are applied live through SmoothChanged while the modal dialog is open, not when it
		/// closes.
		/// </summary>
		private void menuSmoothing_Click(object sender, System.EventArgs e)
		{
			string[] astrNames = new string[DS.NumChannels];
			int[] anSmoothing = new int[DS.NumChannels];
			for ( int loop = 0; loop < DS.NumChannels; loop ++ ) {
				ChannelInfo ci = (ChannelInfo)DS.alChannelInfo[loop];
				astrNames[loop] = ci.strName;
				anSmoothing[loop] = ci.nSmooth;
			}
			DialogSmooth dlg = new DialogSmooth ( astrNames, anSmoothing );
			dlg.SmoothChanged += new DialogSmooth.SmoothChangedEventHandler ( dlg_SmoothChanged );		// work out done as they change
			dlg.ShowDialog();
			return;
		}

		/// <summary>
		/// nP0 carries the channel index and nP1 the new level; both views are repainted after each
		/// change.
		/// </summary>
		void dlg_SmoothChanged ( object sender, EventArgsGeneralUse e )
		{
			int nChan = e.nP0;
			int nNewSmoothing = e.nP1;
			Smooth_Change ( nChan, nNewSmoothing );
			m_graphical.Invalidate(true);
			m_dlv.Invalidate(true);
		}

		/// <summary>
		/// The smoothing level is a count of ApplySmooth passes over the raw data. Every change
		/// restores the raw data and re-applies N passes, so levels never compound: going from 3 to
		/// 1 leaves exactly one pass. Setting the same level returns at once.
		/// </summary>
		private void Smooth_Change ( int nChan, int nNewSmooth )
		{
			ChannelInfo ci = (ChannelInfo)DS.alChannelInfo[nChan];

			// highest level filtering in UI
			if ( nNewSmooth == ci.nSmooth ) {
				return;
			}

			// turning smoothing on?  squirrel away a copy of original data
			if ( ci.nSmooth == 0 ) {
				// The backup is taken only on the move from level 0. Later changes reuse it, so it
				// always holds unsmoothed data.
				ci.fHiddenData = new float[ci.fData.Length];
				for ( int loop = 0; loop < ci.fData.Length; loop ++ ) {
					ci.fHiddenData[loop] = ci.fData[loop];
				}
			}

			// recover backup data
			for ( int loop = 0; loop < ci.fData.Length; loop ++ ) {
				// Restoring runs even right after the backup is taken, when it only copies the
				// same values back.
				ci.fData[loop] = ci.fHiddenData[loop];
			}


			// record new filter
			ci.nSmooth = nNewSmooth;

			// if no filter, delete saved data, else apply number of filters called for
			if ( nNewSmooth == 0 ) {
				// Returning to level 0 drops the backup; the data already holds the restored raw
				// values.
				ci.fHiddenData = null;
			} else {
				for ( int loop = 0; loop < nNewSmooth; loop ++ ) {
					// The whole array is restored, but only the first nDataSize elements are
					// filtered.
					ApplySmooth ( ref ci.fData, ci.nDataSize );
				}
			}

			// write back to ChannelInfo
			DS.alChannelInfo[nChan] = ci;
		}

		/// <summary>
		/// filtering is 5 point unweighted average
		/// </summary>
		/// <param name="fData">the data buffer</param>
		/// <param name="nSize">number of elements to filter</param>
		private void ApplySmooth ( ref float[] fData, int nSize )
		{
			// Splits the buffer into runs of non-NaN values separated by NaN and smooths each run
			// on its own, so values are never averaged across a gap. Example: for
			// [1,2,NaN,4,5,6,7,8,9], the run 0..1 is too short and stays as it is, the NaN is
			// skipped, and indices 3..8 are smoothed.
			int nLoop = 0;
			while ( nLoop < nSize-2 )
			{
				// position to first valid data point
				while ( Single.IsNaN ( fData[nLoop] ) ) {
					nLoop ++;
					// Once fewer than three points remain, scanning stops and that tail is not
					// smoothed.
					if ( nLoop >= nSize-2 ) {
						return;
					}
				}

				// run over any valid sub-array (until invalid)
				int nSub = 0;
				while ( !Single.IsNaN ( fData[nLoop+nSub] ) ) {
					nSub ++;
					// Stops at the end of the buffer so the scan never reads index nSize.
					if ( nLoop+nSub == nSize ) {
						break;
					}
				}

				// do the filtering on this sub array
				ApplySubSmooth ( ref fData, nLoop, nSub );
				// nLoop now points at the NaN that ended the run, or at nSize; the next pass skips
				// past it.
				nLoop += nSub;		// scan on past invalid data point
			}
		}

		/// <summary>
		/// operates on contiguous non-NaN valid data
		/// </summary>
		/// <param name="fData">data buffer</param>
		/// <param name="nFirst">first valid data point to work on</param>
		/// <param name="nSize">how many to work on</param>
		private void ApplySubSmooth ( ref float[] fData, int nFirst, int nSize )
		{
			// Runs of 5 or fewer points are left unchanged. Longer runs keep their first and last
			// points, give the second and second-last points 3-point averages and give each
			// interior point a 5-point moving average.
			if ( nSize <= 5 ) {
				return;
			}

			// fData is overwritten in place, so this circular buffer keeps the original values of
			// the current 5-wide window for subtracting.
			float[] fOrig = new float[5];
			fOrig[0] = fData[nFirst];
			fOrig[1] = fData[nFirst+1];
			fOrig[2] = fData[nFirst+2];
			fOrig[3] = fData[nFirst+3];
			fOrig[4] = fData[nFirst+4];

			// Values added to the sum are always read ahead of the writes, so they are still
			// original. Example: [0,0,0,10,0,0,0] becomes [0,0,2,2,2,0,0].
			float fSum = fData[nFirst] + fData[nFirst+1] + fData[nFirst+2];
			fData[nFirst+1] = fSum / 3;
			fSum += fData[nFirst+3] + fData[nFirst+4];
			fData[nFirst+2] = fSum / 5.0f;

			int nOfs = 0;
			// Each step drops the oldest original value and adds the one two places ahead, then
			// writes the average centred on the current index.
			for ( int loop = 3; loop < nSize-2; loop ++ )
			{
				fSum -= fOrig[nOfs];
				fOrig[nOfs] = fData[nFirst+loop+2];
				fSum += fOrig[nOfs];
				nOfs ++;
				if ( nOfs == 5 ) {
					nOfs = 0;
				}
				fData[nFirst+loop] = fSum / 5.0f;
			}

			// After the loop nOfs points at the oldest stored value. Removing the two oldest
			// leaves the last three originals for the second-last point.
			fSum -= fOrig[nOfs++];
			if ( nOfs == 5 ) {
				nOfs = 0;
			}
			fSum -= fOrig[nOfs++];
			fData[nFirst+nSize-2] = fSum / 3.0f;
		}

		/// <summary>
		/// Channels already at level 0 return early inside Smooth_Change.
		/// </summary>
		private void Smooth_RemoveAll()
		{
			for ( int loop = 0; loop < DS.NumChannels; loop ++ ) {
				Smooth_Change ( loop, 0 );
			}
		}



		/// <summary>
		/// Builds the function dialog from the interface sensors that are selected, not from
		/// existing channels. On OK it records the function and appends an empty channel for it,
		/// with its name, units, range and decimals taken from the function.
		/// </summary>
		private void menuPreLoggingFunction_Click(object sender, System.EventArgs e)
		{
			if ( DS.NumChannels == 0 ) {
				RTLHelp.RTLMessageBoxShow ( MT.LU("PREL_S1") );
				return;
			}

			// get longest channel size
			int nMax = 0;
			for ( int loop = 0; loop < DS.NumChannels; loop ++ )
			{
				ChannelInfo ci = (ChannelInfo)DS.alChannelInfo[loop];
				nMax = Math.Max ( nMax, ci.nDataSize );
			}

			// count up how many selected sensors
			int nNumSensors = 0;
			// Two passes use the same bSelected test, so the arrays sized by the first pass are
			// filled exactly by the second.
			for ( int loop = 0; loop < DS.nNumberInterfaceSensorsPossible; loop ++ ) {
				if ( m_Parent.m_wd[loop].bSelected ) {
					nNumSensors ++;
				}
			}

			// generate the details
			string[] strNames = new string[nNumSensors];
			string[] strUnits = new string[nNumSensors];
			float[] fMins = new float[nNumSensors];
			float[] fMaxs = new float[nNumSensors];
			int[] nDpses = new int[nNumSensors];
			// The counter is reset to serve as the write index.
			nNumSensors = 0;
			for ( int loop = 0; loop < DS.nNumberInterfaceSensorsPossible; loop ++ ) {
				if ( m_Parent.m_wd[loop].bSelected ) {
					strNames[nNumSensors] = m_Parent.m_wd[loop].strName;
					strUnits[nNumSensors] = m_Parent.m_wd[loop].strUnits;
					fMins[nNumSensors] = m_Parent.m_wd[loop].fRangeMin;
					fMaxs[nNumSensors] = m_Parent.m_wd[loop].fRangeMax;
					nDpses[nNumSensors] = m_Parent.m_wd[loop].nDps;
					nNumSensors ++;
				}
			}

			// run the dialogue
			DialogFunctionHandler dlg = new DialogFunctionHandler ( FunctionBase.FunctionTime.Pre, strNames, strUnits, fMins, fMaxs, nDpses );

			if ( dlg.ShowDialog() != DialogResult.OK ) {
				return;
			}

			// get the options
			FunctionBase func = dlg.GetNewFunction();

			// record it so we can redo it at reset
			DS.alPreFunctions.Add ( func );

			// generate a new channel and add it to the ChannelInfo structure
			string strTemp, strTemp2;
			float fTemp2, fTemp3;
			int nTemp;
			func.GetChannelDetails ( out strTemp, out strTemp2, out fTemp2, out fTemp3, out nTemp );
			// The destination is set before the append, so it equals the index the new channel
			// receives.
			func.nDestinationChannel = DS.NumChannels;
			DS.AppendChannel ( strTemp, strTemp2, fTemp2, fTemp3, nTemp, CalroVan.InterfaceBase.SensorClass.NULL );

			// update display
			m_dlv.Repopulate ( false );
			m_graphical.Repopulate ( false, ViewGraphical.RepopType.Normal );
			m_graphical.Invalidate(true);
			m_topDisplay.Repopulate();
		}


		/// <summary>
		/// Builds the dialog from the existing channels' effective names, units, ranges and
		/// decimals. On OK it appends a channel, lets the function fill it and then takes its range
		/// from the function a second time.
		/// </summary>
		private void menuPostLoggingFunction_Click(object sender, System.EventArgs e)
		{
			if ( DS.NumChannels == 0 ) {
				RTLHelp.RTLMessageBoxShow ( MT.LU("POSTL_S1") );
				return;
			}

			ChannelInfo ci;

			// is there any data at all?
			int nMax = DS.GetMaxChannelSize();
			if ( nMax == 0 ) {
				RTLHelp.RTLMessageBoxShow ( MT.LU("POSTL_S1") );
				return;
			}

			// generate the details
			string[] strNames = new string[DS.NumChannels];
			string[] strUnits = new string[DS.NumChannels];
			float[] fMins = new float[DS.NumChannels];
			float[] fMaxs = new float[DS.NumChannels];
			int[] nDpses = new int[DS.NumChannels];
			for ( int loop = 0; loop < DS.NumChannels; loop ++ ) {
				strNames[loop] = DS.GetChannelName ( loop );
				strUnits[loop] = DS.GetChannelUnit ( loop );
				fMins[loop] = DS.GetChannelMin ( loop );
				fMaxs[loop] = DS.GetChannelMax ( loop );
				nDpses[loop] = DS.GetChannelDecimals ( loop );
			}

			// run the dialogue
			DialogFunctionHandler dlg = new DialogFunctionHandler ( FunctionBase.FunctionTime.Post, strNames, strUnits, fMins, fMaxs, nDpses );

			if ( dlg.ShowDialog() != DialogResult.OK ) {
				return;
			}

			// get the options
			FunctionBase func = dlg.GetNewFunction();

			// Both views are repainted after the dialog closes and before the new channel exists.
			m_graphical.Refresh();
			m_dlv.Refresh();

			// generate a new channel and add it to the ChannelInfo structure
			string strTemp, strTemp2;
			float fTemp2, fTemp3;
			int nTemp;
			func.GetChannelDetails ( out strTemp, out strTemp2, out fTemp2, out fTemp3, out nTemp );
			func.nDestinationChannel = DS.NumChannels;
			// Captured before the append, this is the new channel's index.
			int nDest = DS.NumChannels;
			DS.AppendChannel ( strTemp, strTemp2, fTemp2, fTemp3, nTemp, CalroVan.InterfaceBase.SensorClass.NULL );
			func.DoPost();		// creates the data for the appended channel
			// After DoPost, only the min and max from this second call are used; they set both the
			// default and the current range. The name, units and decimals from it are discarded.
			func.GetChannelDetails ( out strTemp, out strTemp2, out fTemp2, out fTemp3, out nTemp );
			ci = (ChannelInfo)DS.alChannelInfo[nDest];
			ci.fDefaultMin = fTemp2;
			ci.fMin = fTemp2;
			ci.fDefaultMax = fTemp3;
			ci.fMax = fTemp3;
			DS.alChannelInfo[nDest] = ci;

			// update display
			m_graphical.Repopulate ( false, ViewGraphical.RepopType.Normal );
			m_graphical.Invalidate(true);
			m_dlv.Repopulate ( false );
			m_topDisplay.Repopulate();

		}

		/// <summary>
		/// Needs at least two readings in the longest channel. With two or more selected readings,
		/// the dialog offers page 3 and defaults to using the selection. Manual mode hands point
		/// picking to the graph; auto mode computes the fit at once and stores it.
		/// </summary>
		private void menuBestFit_Click(object sender, System.EventArgs e)
		{
			DialogBestFit	dlg = new DialogBestFit();
			// Manual is the default before the dialog is shown; the dialog may change it.
			dlg.bManual = true;


			// are there at least 2 readings in total?
			int nNumReadings = DS.GetMaxChannelSize();
			if ( nNumReadings < 2 ) {
				RTLHelp.RTLMessageBoxShow ( MT.LU("BESTF_S1") );
				return;
			}


			// are there at least 2 selected readings?
			int nSelected = 0;
			for ( int loop = 0; loop < nNumReadings; loop ++ ) {
				if ( DS.abSelections[loop] ) {
					nSelected ++;
				}
			}
			if ( nSelected >= 2 ) {
				dlg.bAskPage3 = true;
				dlg.bUseSelection = true;
			} else {
				dlg.bAskPage3 = false;
				dlg.bUseSelection = false;
			}


			string[] astrNames = new string[DS.NumChannels];
			for ( int loop = 0; loop < DS.NumChannels; loop ++ ) {
				astrNames[loop] = DS.GetChannelName(loop);
			}
			dlg.SetAxisSelection ( astrNames );

			dlg.nXAxisChannel = 0;
			dlg.nYAxisChannel = 0;

			// The X axis type starts from the current graph axis, and both channel choices start
			// at channel 0.
			dlg.nXAxisType = DS.nGraphAxis;



			if ( dlg.ShowDialog() != DialogResult.OK ) {
				return;
			}

			// In manual mode nothing is stored here; the graph is primed with the chosen channels
			// and axis type.
			if ( dlg.bManual ) {		// in manual mode, so do
				m_graphical.PrimeForBestFit ( dlg.nYAxisChannel, dlg.nXAxisType, dlg.nXAxisChannel );
				return;
			}

			// we're in auto mode, so do the calc
			BestFitInfo bfi;
			// CalcRR is applied to the computed fit before it is added to DS.alBestFits, and the
			// graph is then repainted.
			DS.CalculateAutoBestFit ( dlg.nYAxisChannel, dlg.nXAxisType, dlg.nXAxisChannel, dlg.bUseSelection, out bfi );
			CalcRR ( ref bfi );

			DS.alBestFits.Add ( bfi );

			// refresh the display
			m_graphical.Invalidate(true);


		}


		/// <summary>
		/// Status prompts for the manual best fit: the first is shown while the first point is
		/// awaited, the second once that point is done.
		/// </summary>
		void ManualBestFitPt1ToDo()
		{
			m_Parent.SetStatusText ( MT.LU("BESTF_S2") );
		}

		void ManualBestFitPt1Done()
		{
			m_Parent.SetStatusText ( MT.LU("BESTF_S3") );
		}




	}
}
