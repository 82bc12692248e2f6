/*
 * Builds the graph area's right-click menu and carries out its actions: choosing visible channels,
 * rubber-band zooming with an undo stack, four autoscale modes and drawing freehand prediction
 * lines. Zoom state lives in the m_nZoomX*, m_tsZoomX*, per-channel m_fMin/m_fMax arrays and the
 * m_f*Scale fractions; SaveZoom pushes a ZoomInfo copy of it onto m_stackZoom before a zoom or
 * autoscale, and Zoom Previous or a rejected zoom pops it again. Rubber-band and prediction
 * drawing hold a GDI device context and pen from the starting call (zoom_MouseP1,
 * m_smPredict_Click) until the matching finishing call (zoom_MouseP2, PredictOff), so those calls
 * must come in pairs. Prediction points are stored as scale fractions and repainted by
 * DrawPredictions.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using JalreNex;

namespace EasySense_Software
{
	/// <summary>
	///  This displays data in a subgraph
	/// </summary>
	public partial class ViewSubGraph : System.Windows.Forms.UserControl
	{
		#region Graphical Area Menu

		/// <summary>
		/// Zoom, autoscale and predict items are kept in fields so ShowMenu can enable and check
		/// them each time; the channel and title items stay local because they never change state.
		/// Item texts come from MT.LU lookups.
		/// </summary>
		private void CreateMenu()
		{
			m_menuGraphArea = new ContextMenuStrip();

			ToolStripMenuItem m_smSelectionChannels = new ToolStripMenuItem();
			m_smSelectionChannels.Text = MT.LU("GC_SM_S2");
			m_smSelectionChannels.Click += new EventHandler(m_smSelectChannels_Click);
			m_menuGraphArea.Items.Add(m_smSelectionChannels);

			ToolStripSeparator tss = new ToolStripSeparator();
			m_menuGraphArea.Items.Add(tss);

			m_smZoomWindow = new ToolStripMenuItem();
			m_smZoomWindow.Text = MT.LU("GC_SM_S3");
			m_smZoomWindow.Click += new EventHandler(m_smZoomWindow_Click);
			m_menuGraphArea.Items.Add(m_smZoomWindow);

			m_smZoomPrevious = new ToolStripMenuItem();
			m_smZoomPrevious.Text = MT.LU("GC_SM_S4");
			m_smZoomPrevious.Click += new EventHandler(m_smZoomPrevious_Click);
			m_menuGraphArea.Items.Add(m_smZoomPrevious);
	
			m_smZoomFull = new ToolStripMenuItem();
			m_smZoomFull.Text = MT.LU("GC_SM_S5");
			m_smZoomFull.Click += new EventHandler(m_smZoomFull_Click);
			m_menuGraphArea.Items.Add(m_smZoomFull);

			tss = new ToolStripSeparator();
			m_menuGraphArea.Items.Add(tss);

			m_smAutoScaleMM = new ToolStripMenuItem();
			m_smAutoScaleMM.Text = MT.LU("GC_SM_S6");
			m_smAutoScaleMM.Click += new EventHandler(m_smAutoScaleMM_Click);
			m_menuGraphArea.Items.Add(m_smAutoScaleMM);

			m_smAutoScale0M = new ToolStripMenuItem();
			m_smAutoScale0M.Text = MT.LU("GC_SM_S13");
			m_smAutoScale0M.Click += new EventHandler(m_smAutoScale0M_Click);
			m_menuGraphArea.Items.Add(m_smAutoScale0M);

			m_smAutoScaleCMM = new ToolStripMenuItem();
			m_smAutoScaleCMM.Text = MT.LU("GC_SM_S14");
			m_smAutoScaleCMM.Click += new EventHandler(m_smAutoScaleCMM_Click);
			m_menuGraphArea.Items.Add(m_smAutoScaleCMM);

			m_smAutoScaleC0M = new ToolStripMenuItem();
			m_smAutoScaleC0M.Text = MT.LU("GC_SM_S15");
			m_smAutoScaleC0M.Click += new EventHandler(m_smAutoScaleC0M_Click);
			m_menuGraphArea.Items.Add(m_smAutoScaleC0M);

			tss = new ToolStripSeparator();
			m_menuGraphArea.Items.Add(tss);

			m_smPredict = new ToolStripMenuItem();
			m_smPredict.Text = MT.LU("GC_SM_S7");
			m_smPredict.Click += new EventHandler(m_smPredict_Click);
			m_menuGraphArea.Items.Add(m_smPredict);

			m_smDeletePredict = new ToolStripMenuItem();
			m_smDeletePredict.Text = MT.LU("GC_SM_S8");
			m_smDeletePredict.Click += new EventHandler(m_smDeletePredict_Click);
			m_menuGraphArea.Items.Add(m_smDeletePredict);

			m_smText = new ToolStripMenuItem();
			m_smText.Text = MT.LU("GC_SM_S9");
			m_smText.Click+=new EventHandler(m_smText_Click);
			m_menuGraphArea.Items.Add(m_smText);

			tss = new ToolStripSeparator();
			m_menuGraphArea.Items.Add(tss);

			ToolStripMenuItem m_smEditTitle = new ToolStripMenuItem();
			m_smEditTitle.Text = MT.LU("GC_SM_S12");
			m_smEditTitle.Click += new EventHandler(m_smTitle_Click);
			m_menuGraphArea.Items.Add(m_smEditTitle); 

			// Repaints the control and its child controls once the menu closes, whichever item was
			// chosen.
			m_menuGraphArea.Closed += new ToolStripDropDownClosedEventHandler(m_menuGraphArea_Closed);
		}


		private void m_menuGraphArea_Closed(object sender, ToolStripDropDownClosedEventArgs e)
		{
			Invalidate(true);
		}


		/// <summary>
		/// Item states are recomputed from the current zoom, prediction and autoscale state on
		/// every call, then the menu opens at nX, nY relative to this control.
		/// </summary>
		private void ShowMenu(int nX, int nY)
		{
			//  Zoom
			m_smZoomWindow.Enabled = true;
			m_smZoomPrevious.Enabled = true;
			m_smZoomFull.Enabled = true;
			// Zoom Previous is enabled only when a snapshot exists, so the Pop in its handler is
			// never reached from this menu with an empty stack.
			if (m_stackZoom.Count == 0)
				m_smZoomPrevious.Enabled = false;
			else
				m_smZoomPrevious.Enabled = true;

			//  Predict
			if (DS.bRunning)
				m_smPredict.Enabled = false;
			else
				m_smPredict.Enabled = true;
			// The check mark shows prediction mode is active; clicking the item again ends it,
			// because m_smPredict_Click toggles.
			if (m_nSelectionMode != SelectionModeType.Predict)
				m_smPredict.Checked = false;
			else
				m_smPredict.Checked = true;
			// Delete prediction is offered only when at least one finished prediction is stored.
			if (m_alPredictions.Count == 0)
				m_smDeletePredict.Enabled = false;
			else
				m_smDeletePredict.Enabled = true;

			//  Autoscale
			m_smAutoScaleMM.Checked = false;
			m_smAutoScale0M.Checked = false;
			m_smAutoScaleCMM.Checked = false;
			m_smAutoScaleC0M.Checked = false;
			switch(m_nAutoScaleMode)
			{
				case AutoScaleType.MinMax: m_smAutoScaleMM.Checked = true; break;
				case AutoScaleType.ZeroMax: m_smAutoScale0M.Checked = true; break;
				case AutoScaleType.CurrentMinMax: m_smAutoScaleCMM.Checked = true; break;
				case AutoScaleType.CurrentZeroMax: m_smAutoScaleC0M.Checked = true; break;
					case AutoScaleType.Non: break;
			}

			// While any autoscale mode is active, all three zoom items are disabled; the user
			// leaves autoscale by clicking the checked autoscale item again, which restores full
			// zoom.
			if (m_nAutoScaleMode!=AutoScaleType.Non)
			{
				m_smZoomWindow.Enabled = false;
				m_smZoomPrevious.Enabled = false;
				m_smZoomFull.Enabled = false;
			}

			
			//  Show menu
			m_menuGraphArea.Show(this,new Point(nX,nY));
		}


		private void m_smTitle_Click(object sender, System.EventArgs e)
		{
			ChangeTitle();
		}

		#endregion
		#region Graphical Area Menu Handlers



		/// <summary>
		/// Resets the view to everything: readings 0 to DS.nMaxDisplayReading, time 0 to
		/// DS.tsMaxDisplayTime, scale fractions 0 to 1 and each channel's limits to
		/// DS.GetChannelMin/GetChannelMax. It also sets autoscale to Non, but neither clears
		/// m_stackZoom nor repaints; callers do that.
		/// </summary>
		public void ZoomFull()
		{
			m_nZoomXLeft = 0;
			m_nZoomXRight = DS.nMaxDisplayReading;
			m_tsZoomXLeft = new TimeSpan(0);
			m_tsZoomXRight = DS.tsMaxDisplayTime;
			m_fXMinScale = 0;  m_fXMaxScale = 1;  m_fYMinScale = 0;  m_fYMaxScale = 1;

			int nN = DS.NumChannels;
			m_nAutoScaleMode = AutoScaleType.Non;
			// With no channels the axis ranges and mode are still reset; only the per-channel loop
			// is skipped.
			if (nN == 0)
				return;
			// The per-channel arrays must be sized to the channel count; otherwise a message is
			// shown and channel limits keep their old values.
			if (nN != m_fMinY.Length)
			{
				MessageBox.Show("program bug");  return;
			}

			for (int i = 0; i < nN; ++i)
			{
				m_fMinY[i] = DS.GetChannelMin(i);
				m_fMaxY[i] = DS.GetChannelMax(i);
				// The X limits of each channel are set equal to its Y limits.
				m_fMinX[i] = m_fMinY[i];
				m_fMaxX[i] = m_fMaxY[i];
			}
		}


		/// <summary>
		/// Besides resetting the view, this leaves any zoom or predict mode through the ToSelection
		/// event and discards the undo history, so Zoom Previous is disabled afterwards.
		/// </summary>
		private void m_smZoomFull_Click(object sender, System.EventArgs e)
		{
			m_nSelectionMode = SelectionModeType.Selection;
			GenerateCallBackEvent(ViewGraphical.SomethingHappeningEventType.ToSelection);
			m_stackZoom.Clear();
			ZoomFull();
			Invalidate(true);
		}
		


		/// <summary>
		/// Only saves the current view and enters Zooming mode; the rectangle is drawn and applied
		/// by zoom_MouseP1 through zoom_MouseP2, which pops this snapshot again if the zoom is not
		/// applied.
		/// </summary>
		private void m_smZoomWindow_Click(object sender, System.EventArgs e)
		{
			SaveZoom();
			m_nSelectionMode = SelectionModeType.Zooming;
			GenerateCallBackEvent(ViewGraphical.SomethingHappeningEventType.ToZoom);
		}


		/// <summary>
		/// Copies every array element by element, so later in-place writes to m_fMinY and the other
		/// arrays do not change the saved snapshot. Its size follows m_fMinY.Length.
		/// </summary>
		private void SaveZoom()
		{
			ZoomInfo zi = new ZoomInfo();
			int nN = m_fMinY.Length;
			zi.nZoomXLeft = m_nZoomXLeft;  zi.nZoomXRight = m_nZoomXRight;
			zi.tsZoomXLeft = m_tsZoomXLeft;  zi.tsZoomXRight = m_tsZoomXRight;
			zi.fMinY = new float[nN];  zi.fMaxY = new float[nN];
			zi.fMinX = new float[nN];  zi.fMaxX = new float[nN];

			for (int i = 0; i < nN; ++i)
			{
				zi.fMinY[i] = m_fMinY[i];  zi.fMaxY[i] = m_fMaxY[i];
				zi.fMinX[i] = m_fMinX[i];  zi.fMaxX[i] = m_fMaxX[i];
			}
			zi.fXMinScale = m_fXMinScale;  zi.fXMaxScale = m_fXMaxScale;
			zi.fYMinScale = m_fYMinScale;  zi.fYMaxScale = m_fYMaxScale;

			m_stackZoom.Push(zi);
		}
			


		/// <summary>
		/// Restores the newest snapshot into the existing arrays, looping over the current m_fMinY
		/// length; the snapshot arrays must be at least that long, meaning the channel count must
		/// not have grown since SaveZoom.
		/// </summary>
		private void m_smZoomPrevious_Click(object sender, System.EventArgs e)
		{
			ZoomInfo zi = (ZoomInfo)m_stackZoom.Pop();
			int nN = m_fMinY.Length;
			m_nZoomXLeft = zi.nZoomXLeft;  m_nZoomXRight = zi.nZoomXRight;
			m_tsZoomXLeft = zi.tsZoomXLeft;  m_tsZoomXRight = zi.tsZoomXRight;

			for (int i = 0; i < nN; ++i)
			{
				m_fMinY[i] = zi.fMinY[i];  m_fMaxY[i] = zi.fMaxY[i];
				m_fMinX[i] = zi.fMinX[i];  m_fMaxX[i] = zi.fMaxX[i];
			}
			m_fXMinScale = zi.fXMinScale;  m_fXMaxScale = zi.fXMaxScale;
			m_fYMinScale = zi.fYMinScale;  m_fYMaxScale = zi.fYMaxScale;
			Invalidate(true);
		}


		/// <summary>
		/// Toggles min-max autoscale over all channels. Clicking while MinMax is active turns it
		/// off with a full zoom; if a different autoscale mode is active, the view is first reset
		/// to full and the history cleared, so the new limits start from the full view.
		/// </summary>
		private void m_smAutoScaleMM_Click(object sender, System.EventArgs e)
		{
			bool bFoundValidData = false;
			bool bChannelFound;
			int nN = DS.NumChannels;
			if (nN == 0)
				return;
			if (m_nAutoScaleMode== AutoScaleType.MinMax)
			{
				m_nAutoScaleMode = AutoScaleType.Non;
				ZoomFull();
				m_stackZoom.Clear();
				Invalidate(true);
				return;
			}
			if (m_nAutoScaleMode != AutoScaleType.Non)
			{  
				m_nAutoScaleMode = AutoScaleType.Non;
				ZoomFull();
				m_stackZoom.Clear();
			}  
			float[] afMin = new float[nN];  float[] afMax = new float[nN];

			for (int nCh = 0; nCh < DS.NumChannels; nCh++)
			{
				// Starting from +infinity and -infinity lets the first valid sample set both
				// limits; samples NaN, 3, 7 give 3 and 7, and NaN samples are skipped.
				afMin[nCh] = float.PositiveInfinity;
				afMax[nCh] = float.NegativeInfinity;
				bChannelFound = false;

				ChannelInfo ci = (ChannelInfo)DS.alChannelInfo[nCh];
				for (int i = 0; i < ci.nDataSize; ++i)
				{
					float fVal = ci.fData[i];
					if (!float.IsNaN(fVal))
					{
						afMin[nCh] = Math.Min(afMin[nCh],fVal);
						afMax[nCh] = Math.Max(afMax[nCh],fVal);
						bFoundValidData = true;
						bChannelFound = true;
					}
				}

				// After ApplySensibleMinMax adjusts the pair by reference, a pair that is still
				// equal is widened by 0.1% of the channel's default range on each side, then
				// clamped to ci.fMin and ci.fMax. Example: default range 0 to 100, all samples 5,
				// gives 4.9 to 5.1.
				if (bChannelFound)
				{


					DS.ApplySensibleMinMax(ref afMin[nCh],ref afMax[nCh]);

					if (afMin[nCh] == afMax[nCh])
					{
						float fMargin = 0.001f * (ci.fDefaultMax - ci.fDefaultMin);
						afMin[nCh] -= fMargin;  afMax[nCh] += fMargin;
						if (afMin[nCh] < ci.fMin)
							afMin[nCh] = ci.fMin;
						if (afMax[nCh] > ci.fMax)
							afMax[nCh] = ci.fMax;
					}
				}
				else
				{
					// A channel with no valid samples keeps its current Y limits.
					afMin[nCh] = m_fMinY[nCh];
					afMax[nCh] = m_fMaxY[nCh];
				}
			}

			
			// If no channel had valid data, nothing is applied: no snapshot is pushed and the mode
			// stays Non.
			if (bFoundValidData)
			{
				// The snapshot is taken before the limits are overwritten; if another mode was
				// active, the history was just cleared, so this snapshot holds the full view.
				SaveZoom();
				m_nAutoScaleMode = AutoScaleType.MinMax;
				for (int nCh = 0; nCh < nN; ++nCh)
				{
					m_fMinY[nCh] = afMin[nCh];
					m_fMaxY[nCh] = afMax[nCh];
					m_fMinX[nCh] = afMin[nCh];
					m_fMaxX[nCh] = afMax[nCh];
					
				}
				// Scale fractions go back to 0 to 1 so the whole new range is shown.
				m_fXMinScale = 0;  m_fXMaxScale = 1;  m_fYMinScale = 0;  m_fYMaxScale = 1;
				Invalidate(true);
			}
		}



		/// <summary>
		/// Same as min-max autoscale, except that each channel's minimum starts at 0, so the lower
		/// limit is the smaller of 0 and the lowest sample. Samples 3 to 7 give 0 to 7; samples -2
		/// to 7 give -2 to 7.
		/// </summary>
		private void m_smAutoScale0M_Click(object sender, System.EventArgs e)
		{
			bool bFoundValidData = false;
			bool bChannelFound;
			int nN = DS.NumChannels;
			if (nN == 0)
				return;
			if (m_nAutoScaleMode == AutoScaleType.ZeroMax)
			{
				m_nAutoScaleMode = AutoScaleType.Non;
				ZoomFull();
				m_stackZoom.Clear();
				Invalidate(true);
				return;
			}
			if (m_nAutoScaleMode != AutoScaleType.Non)
			{  
				m_nAutoScaleMode = AutoScaleType.Non;
				ZoomFull();
				m_stackZoom.Clear();
			}  
			float[] afMin = new float[nN];  float[] afMax = new float[nN];

			for (int nCh = 0; nCh < DS.NumChannels; nCh++)
			{
				afMin[nCh] = 0;
				afMax[nCh] = float.NegativeInfinity;
				bChannelFound = false;

				ChannelInfo ci = (ChannelInfo)DS.alChannelInfo[nCh];
				for (int i = 0; i < ci.nDataSize; ++i)
				{
					float fVal = ci.fData[i];
					if (!float.IsNaN(fVal))
					{
						afMin[nCh] = Math.Min(afMin[nCh], fVal);
						afMax[nCh] = Math.Max(afMax[nCh], fVal);
						bFoundValidData = true;
						bChannelFound = true;
					}
				}
				
				if (bChannelFound)
				{
					
					DS.ApplySensibleMinMax(ref afMin[nCh], ref afMax[nCh]);
					if (afMin[nCh] == afMax[nCh])
					{
						float fMargin = 0.001f * (ci.fDefaultMax - ci.fDefaultMin);
						afMin[nCh] -= fMargin;  afMax[nCh] += fMargin;
						if (afMin[nCh] < ci.fMin)
							afMin[nCh] = ci.fMin;
						if (afMax[nCh] > ci.fMax)
							afMax[nCh] = ci.fMax;
					}
				}
				else
				{
					afMin[nCh] = m_fMinY[nCh];
					afMax[nCh] = m_fMaxY[nCh];
				}
			}


			if (bFoundValidData)
			{
				SaveZoom();
				m_nAutoScaleMode = AutoScaleType.ZeroMax;
				for (int nCh = 0; nCh < nN; ++nCh)
				{
					m_fMinY[nCh] = afMin[nCh];
					m_fMaxY[nCh] = afMax[nCh];
					m_fMinX[nCh] = afMin[nCh];
					m_fMaxX[nCh] = afMax[nCh];

				}
				m_fXMinScale = 0; m_fXMaxScale = 1; m_fYMinScale = 0; m_fYMaxScale = 1;
				Invalidate(true);
			}
		}

		
		/// <summary>
		/// Min-max autoscale applied only to m_nCurrentYChannel; every other channel keeps its
		/// limits. The arrays are still sized nN, but only the current channel's index is used.
		/// </summary>
		private void m_smAutoScaleCMM_Click(object sender, System.EventArgs e)
		{
			bool bFoundValidData = false;
			bool bChannelFound;
			int nN = DS.NumChannels;
			if (nN == 0)
				return;
			if (m_nAutoScaleMode == AutoScaleType.CurrentMinMax)
			{
				m_nAutoScaleMode = AutoScaleType.Non;
				ZoomFull();
				m_stackZoom.Clear();
				Invalidate(true);
				return;
			}
			if (m_nAutoScaleMode != AutoScaleType.Non)
			{  
				m_nAutoScaleMode = AutoScaleType.Non;
				ZoomFull();
				m_stackZoom.Clear();
			}


			float[] afMin = new float[nN]; float[] afMax = new float[nN];

			// m_nCurrentYChannel must be a valid index below the channel count. The braced block
			// below only scopes the single-channel computation.
			int nCh = m_nCurrentYChannel;
			{
				afMin[nCh] = float.PositiveInfinity;
				afMax[nCh] = float.NegativeInfinity;
				bChannelFound = false;

				ChannelInfo ci = (ChannelInfo)DS.alChannelInfo[nCh];
				for (int i = 0; i < ci.nDataSize; ++i)
				{
					float fVal = ci.fData[i];
					if (!float.IsNaN(fVal))
					{
						afMin[nCh] = Math.Min(afMin[nCh], fVal);
						afMax[nCh] = Math.Max(afMax[nCh], fVal);
						bFoundValidData = true;
						bChannelFound = true;
					}
				}

				if (bChannelFound)
				{

					DS.ApplySensibleMinMax(ref afMin[nCh], ref afMax[nCh]);
					if (afMin[nCh] == afMax[nCh])
					{
						float fMargin = 0.001f * (ci.fDefaultMax - ci.fDefaultMin);
						afMin[nCh] -= fMargin; afMax[nCh] += fMargin;
						if (afMin[nCh] < ci.fMin)
							afMin[nCh] = ci.fMin;
						if (afMax[nCh] > ci.fMax)
							afMax[nCh] = ci.fMax;
					}
				}
				else
				{
					afMin[nCh] = m_fMinY[nCh];
					afMax[nCh] = m_fMaxY[nCh];
				}
			}

			if (bFoundValidData)
			{
				SaveZoom();
				m_nAutoScaleMode = AutoScaleType.CurrentMinMax;

				int n = m_nCurrentYChannel;

				{
					m_fMinY[n] = afMin[n];
					m_fMaxY[n] = afMax[n];
					m_fMinX[n] = afMin[n];
					m_fMaxX[n] = afMax[n];

				}
				m_fXMinScale = 0; m_fXMaxScale = 1; m_fYMinScale = 0; m_fYMaxScale = 1;
				Invalidate(true);
			}

		}


		/// <summary>
		/// Zero-based autoscale, as in the 0M handler, applied only to m_nCurrentYChannel. Example:
		/// samples 2 to 9 on that channel give limits 0 to 9.
		/// </summary>
		private void m_smAutoScaleC0M_Click(object sender, System.EventArgs e)
		{
			bool bFoundValidData = false;
			bool bChannelFound;
			int nN = DS.NumChannels;
			if (nN == 0)
				return;
			if (m_nAutoScaleMode == AutoScaleType.CurrentZeroMax)
			{
				m_nAutoScaleMode = AutoScaleType.Non;
				ZoomFull();
				m_stackZoom.Clear();
				Invalidate(true);
				return;
			}
			if (m_nAutoScaleMode != AutoScaleType.Non)
			{
				m_nAutoScaleMode = AutoScaleType.Non;
				ZoomFull();
				m_stackZoom.Clear();
			}

			float[] afMin = new float[nN]; float[] afMax = new float[nN];


			int nCh = m_nCurrentYChannel;
			{
				afMin[nCh] = 0;
				afMax[nCh] = float.NegativeInfinity;
				bChannelFound = false;

				ChannelInfo ci = (ChannelInfo)DS.alChannelInfo[nCh];
				for (int i = 0; i < ci.nDataSize; ++i)
				{
					float fVal = ci.fData[i];
					if (!float.IsNaN(fVal))
					{
						afMin[nCh] = Math.Min(afMin[nCh], fVal);
						afMax[nCh] = Math.Max(afMax[nCh], fVal);
						bFoundValidData = true;
						bChannelFound = true;
					}
				}

				if (bChannelFound)
				{

					DS.ApplySensibleMinMax(ref afMin[nCh], ref afMax[nCh]);
					if (afMin[nCh] == afMax[nCh])
					{
						float fMargin = 0.001f * (ci.fDefaultMax - ci.fDefaultMin);
						afMin[nCh] -= fMargin; afMax[nCh] += fMargin;
						if (afMin[nCh] < ci.fMin)
							afMin[nCh] = ci.fMin;
						if (afMax[nCh] > ci.fMax)
							afMax[nCh] = ci.fMax;
					}
				}
				else
				{
					afMin[nCh] = m_fMinY[nCh];
					afMax[nCh] = m_fMaxY[nCh];
				}
			}

			if (bFoundValidData)
			{
				SaveZoom();
				m_nAutoScaleMode = AutoScaleType.CurrentZeroMax;

				int n = m_nCurrentYChannel;

				{
					m_fMinY[n] = afMin[n];
					m_fMaxY[n] = afMax[n];
					m_fMinX[n] = afMin[n];
					m_fMaxX[n] = afMax[n];

				}
				m_fXMinScale = 0; m_fXMaxScale = 1; m_fYMinScale = 0; m_fYMaxScale = 1;
				Invalidate(true);
			}
		}




		#endregion
		#region Y-AXIS SELECTION

		
		/// <summary>
		/// Gathers channel names in channel order and opens a modal dialog over m_abVisible.
		/// Visibility changes come back through ChannelChanged and are applied in
		/// dlg_ChannelChanged.
		/// </summary>
		private void m_smSelectChannels_Click(object sender, System.EventArgs e)
		{
			if (DS.NumChannels == 0)
				return;
			string [] astrChannelNames = new string[DS.NumChannels];
			int i;
			ChannelInfo ci;
			for (i = 0; i < DS.NumChannels; ++i)
			{
				ci = (ChannelInfo)DS.alChannelInfo[i];
				astrChannelNames[i] = ci.strName;
			}
			DialogChannelSelection dlg = new DialogChannelSelection(astrChannelNames,m_abVisible);
			dlg.ChannelChanged+=new DialogChannelSelection.ChannelChangedEventHandler(dlg_ChannelChanged);
			dlg.ShowDialog();
		}

		


		/// <summary>
		/// e.nP0 is the channel index; e.nP1 of 0 hides the channel and any other value shows it. A
		/// hidden channel that was the current Y channel, or the current X channel in Sensor axis
		/// mode, makes the axis cycle away from it. A shown channel becomes the current Y channel,
		/// and in Sensor mode also the current X channel.
		/// </summary>
		private void dlg_ChannelChanged(object sender, EventArgsGeneralUse e)
		{
			if (e.nP1 == 0)
			{
				m_abVisible[e.nP0]=false;
				if (m_nCurrentYChannel == e.nP0)
					CycleYAxis();
				if((DS.nGraphAxis==DS.GraphAxisType.Sensor) && (m_nCurrentXChannel == e.nP0))
					CycleXAxis();
			}
			else
			{
				m_abVisible[e.nP0]=true;
				m_nCurrentYChannel = e.nP0;
				if((DS.nGraphAxis==DS.GraphAxisType.Sensor) )
					m_nCurrentXChannel = e.nP0;
			}
			Invalidate(true);
		}

		#endregion

		#region ZOOM WINDOW


		/// <summary>
		/// Starts the rubber band: captures the mouse, gets a DC for the capturing window and
		/// selects a dashed one-pixel pen with R2_NOTXORPEN, so drawing the same rectangle twice
		/// restores the pixels. The zero-size rectangle drawn here is erased by the first redraw in
		/// zoom_MouseMove.
		/// </summary>
		private void zoom_MouseP1(Point pt)
		{
			m_pointZoom1 = pt;
			Capture = true;
			m_hZoomWnd = Win32.GetCapture();
			m_hZoomPen = Win32.CreatePen(Win32.PenStyle.Dash,1,(Win32.COLORREF)0);
			m_hZoomDC = Win32.GetDC(m_hZoomWnd);
			m_hZoomOldPen = Win32.SelectObject(m_hZoomDC,m_hZoomPen);
			Win32.SetROP2(m_hZoomDC,Win32.ROP.R2_NOTXORPEN);
			m_rectZoom = new Rectangle(m_pointZoom1.X,m_pointZoom1.Y,0,0);
			DrawRectangle(m_hZoomDC,m_rectZoom);
		}


		/// <summary>
		/// Erases the old rectangle by drawing it again, then resizes it from the fixed anchor and
		/// draws the new one. Width and height turn negative when the drag goes left or up.
		/// </summary>
		private void zoom_MouseMove(Point pt)
		{
			DrawRectangle(m_hZoomDC,m_rectZoom);
			m_rectZoom.Width = pt.X-m_rectZoom.X;
			m_rectZoom.Height = pt.Y-m_rectZoom.Y;
			DrawRectangle(m_hZoomDC,m_rectZoom);
		}


		/// <summary>
		/// The final redraw erases the rectangle. SelectObject hands back the zoom pen so it can be
		/// deleted, and the DC is released before the view returns to Selection mode.
		/// </summary>
		private void zoom_MouseP2(Point pt)
		{
			m_pointZoom2 = pt;
			DrawRectangle(m_hZoomDC,m_rectZoom);

			Capture = false;
			Win32.DeleteObject(Win32.SelectObject(m_hZoomDC,m_hZoomOldPen));
			Win32.ReleaseDC(m_hZoomWnd,m_hZoomDC);

			m_nSelectionMode = SelectionModeType.Selection;
			GenerateCallBackEvent(ViewGraphical.SomethingHappeningEventType.ToSelection);

			
			// Both corners are clamped into m_rectGraphArea, so dragging past the plot edge zooms
			// to that edge.
			if (m_pointZoom1.X < m_rectGraphArea.Left) 
				m_pointZoom1.X = m_rectGraphArea.Left;
			if (m_pointZoom1.X > m_rectGraphArea.Right) 
				m_pointZoom1.X = m_rectGraphArea.Right;
			if (m_pointZoom1.Y < m_rectGraphArea.Top) 
				m_pointZoom1.Y = m_rectGraphArea.Top;
			if (m_pointZoom1.Y > m_rectGraphArea.Bottom) 
				m_pointZoom1.Y = m_rectGraphArea.Bottom;

			if (m_pointZoom2.X < m_rectGraphArea.Left) 
				m_pointZoom2.X = m_rectGraphArea.Left;
			if (m_pointZoom2.X > m_rectGraphArea.Right) 
				m_pointZoom2.X = m_rectGraphArea.Right;
			if (m_pointZoom2.Y < m_rectGraphArea.Top) 
				m_pointZoom2.Y = m_rectGraphArea.Top;
			if (m_pointZoom2.Y > m_rectGraphArea.Bottom) 
				m_pointZoom2.Y = m_rectGraphArea.Bottom;

			// A zoom needs a non-zero width and height after clamping; otherwise the snapshot
			// pushed by m_smZoomWindow_Click is popped so the history does not gain an unchanged
			// entry.
			if ((m_pointZoom1.X != m_pointZoom2.X) && (m_pointZoom1.Y != m_pointZoom2.Y))
			{
				int nTemp;
				// Swaps coordinates so point 1 is top-left and point 2 is bottom-right before the
				// axis-specific zoom routines get them.
				if (m_pointZoom1.X > m_pointZoom2.X)
				{
					nTemp = m_pointZoom1.X;
					m_pointZoom1.X = m_pointZoom2.X;
					m_pointZoom2.X = nTemp;
				}
				if (m_pointZoom1.Y > m_pointZoom2.Y)
				{	
					nTemp = m_pointZoom1.Y;
					m_pointZoom1.Y = m_pointZoom2.Y;
					m_pointZoom2.Y = nTemp;
				}

				bool bDone = true;
				// Picks the zoom routine from axis and line type. A false result means no zoom was
				// applied, so the saved snapshot is discarded; an axis type matching no branch
				// leaves bDone true.
				if (DS.nGraphAxis == DS.GraphAxisType.Reading)
				{
					if (DS.nGraphLine == DS.GraphLineType.Line)
						bDone = Reading_ZoomInLine(m_pointZoom1,m_pointZoom2);
					else
						bDone = Reading_ZoomInBar(m_pointZoom1,m_pointZoom2);
				}
				else if (DS.nGraphAxis == DS.GraphAxisType.Time)
					bDone = Time_ZoomInLine(m_pointZoom1,m_pointZoom2);
				else if (DS.nGraphAxis == DS.GraphAxisType.Sensor)
					bDone = Sensor_ZoomInLine(m_pointZoom1,m_pointZoom2);

				if (bDone)
					Invalidate(true);
				else
					m_stackZoom.Pop();
			}
			else
				m_stackZoom.Pop();
		}

		#endregion

		#region PREDICT

		/// <summary>
		/// Toggles prediction mode: a second click calls PredictOff. Otherwise it starts an empty
		/// point list, captures the mouse and keeps a DC holding a solid R2_NOTXORPEN pen 3 pixels
		/// wide, or 6 when LevelOptions.Level is 0, until PredictOff.
		/// </summary>
		private void m_smPredict_Click(object sender, System.EventArgs e)
		{
			if (m_nSelectionMode == SelectionModeType.Predict)
			{
				PredictOff();
				return;
			}

			m_alCurrentPredict = new ArrayList();
			m_nSelectionMode = SelectionModeType.Predict;
			GenerateCallBackEvent(ViewGraphical.SomethingHappeningEventType.ToPredict);
			Capture = true;
			m_hZoomWnd = Win32.GetCapture();

			int nMult;
			if (LevelOptions.Level == 0)
				nMult=2;
			else
				nMult = 1;

			m_hZoomPen = Win32.CreatePen(Win32.PenStyle.Solid,3*nMult,(Win32.COLORREF)0);
			m_hZoomDC = Win32.GetDC(m_hZoomWnd);
			m_hZoomOldPen = Win32.SelectObject(m_hZoomDC,m_hZoomPen);
			Win32.SetROP2(m_hZoomDC,Win32.ROP.R2_NOTXORPEN);
		}
		

		/// <summary>
		/// Clicks outside the graph area are ignored. After the first point, each new point starts
		/// at m_ptEnd, the end of the rubber segment, not at the click, so segments join. Pixels
		/// become scale fractions: with bottom 200, height 200 and Y scale 0 to 1, a point at y 50
		/// gives (200-50)*1/200 = 0.75.
		/// </summary>
		private void predict_MouseDown(MouseEventArgs e)
		{
			if (!m_rectGraphArea.Contains(e.X,e.Y))
				return;
			Point ptDown;
			if (m_alCurrentPredict.Count == 0)
				ptDown = new Point(e.X,e.Y);
			else
				ptDown = m_ptEnd;
			float fY = (m_rectGraphArea.Bottom - ptDown.Y) * (m_fYMaxScale - m_fYMinScale)/
				m_rectGraphArea.Height + m_fYMinScale;
			float fX = (ptDown.X-m_rectGraphArea.Left)*(m_fXMaxScale-m_fXMinScale)/m_rectGraphArea.Width+m_fXMinScale;
			PredictPoint pp = new PredictPoint(fX,fY);
			m_alCurrentPredict.Add(pp);
			m_ptStart = ptDown;
			m_ptEnd = ptDown;
			DrawLine(m_hZoomDC,m_ptStart,m_ptEnd);
		}


		/// <summary>
		/// Redraws the rubber segment from the last point to the cursor; moves outside the graph
		/// area leave it unchanged. Except on the Sensor axis, the end cannot go left of the start,
		/// so the line never runs backwards in X.
		/// </summary>
		private void predict_MouseMove(MouseEventArgs e)
		{
			if (!m_rectGraphArea.Contains(e.X,e.Y))
				return;
			if (m_alCurrentPredict.Count != 0)
			{
				DrawLine(m_hZoomDC,m_ptStart,m_ptEnd);
				m_ptEnd.X = e.X;
				m_ptEnd.Y = e.Y;
				if ((DS.nGraphAxis != DS.GraphAxisType.Sensor) && (m_ptEnd.X < m_ptStart.X))
					m_ptEnd.X = m_ptStart.X;
				DrawLine(m_hZoomDC,m_ptStart,m_ptEnd);
			}
		}
			

		/// <summary>
		/// Stores the current list only if it has points. The trailing rubber segment is only a
		/// preview whose end was never added as a point, so it is erased by drawing it once more
		/// before the pen and DC are released.
		/// </summary>
		private void PredictOff()
		{
			if (m_alCurrentPredict.Count != 0)
				m_alPredictions.Add(m_alCurrentPredict);

			if(m_alCurrentPredict.Count != 0)
				DrawLine(m_hZoomDC,m_ptStart,m_ptEnd);
			Capture = false;
			Win32.DeleteObject(Win32.SelectObject(m_hZoomDC,m_hZoomOldPen));
			Win32.ReleaseDC(m_hZoomWnd,m_hZoomDC);
			m_alCurrentPredict = null;
			m_nSelectionMode = SelectionModeType.Selection;
			GenerateCallBackEvent(ViewGraphical.SomethingHappeningEventType.ToSelection);
		}

			
		/// <summary>
		/// Pen width follows the same 3 or 6 rule as m_smPredict_Click. Stored predictions are
		/// black, except the one at m_nHighlightedPrediction, which is red while m_bInDeletePredict
		/// is set; the prediction in progress is drawn last, in black.
		/// </summary>
		private void DrawPredictions(Graphics g, Rectangle rect)
		{
			int nMult;
			if (LevelOptions.Level == 0)
				nMult=2;
			else
				nMult = 1;

			Pen penL = new Pen(Color.Black,3*nMult);
			Pen penD = new Pen(Color.Red,3*nMult);
			int nI = 0;
			foreach(ArrayList al in m_alPredictions) 
			{
				Pen pen;
				if (m_bInDeletePredict && m_nHighlightedPrediction == nI)
					pen = penD;
				else
					pen = penL;
				DrawIndividualPrediction(g,rect,al,pen);
				++nI;
			}
			if (m_alCurrentPredict == null)
				return;
			DrawIndividualPrediction(g,rect,m_alCurrentPredict,penL);
		}


		/// <summary>
		/// Turns each scale-fraction point back into pixels in rect, the inverse of
		/// predict_MouseDown, and joins consecutive points; a list with one point draws nothing.
		/// With Y scale 0 to 1, bottom 200 and height 200, 0.75 maps to 200 - 150 = 50. Because the
		/// current m_f*Scale values are used, predictions follow later zoom changes.
		/// </summary>
		private void DrawIndividualPrediction(Graphics g, Rectangle rect, ArrayList al, Pen pen)
		{
			int nXO = 0;  int nYO = 0;
			bool bFirst = true;
			int nX = 0;  int nY = 0;
			foreach(PredictPoint pp in al) 
			{
				nY = (int)((pp.fYScale - m_fYMinScale)*rect.Height/(m_fYMinScale - m_fYMaxScale) + rect.Bottom);
				nX = (int)((pp.fXScale-m_fXMinScale)*rect.Width/(m_fXMaxScale-m_fXMinScale)+rect.Left);
				if (!bFirst)
					g.DrawLine(pen,nXO,nYO,nX,nY);
				bFirst = false;
				nXO = nX;  nYO = nY;
			}
		}

		#endregion
	}
}
