/*
 * Manages the annotations a subgraph keeps on top of its data: prediction curves, text callouts
 * joined by a leader line to a label point, and the title, plus their save/load lines and the
 * scope trigger markers. Placing a callout takes two clicks: m_smText_Click stores a pending m_tp,
 * SetTextPoint fixes the label point and starts an XOR rubber band on a captured GDI DC,
 * text_MouseMove moves the box outline, and SetTextBox commits it. Moving a box follows the same
 * pattern through MousedownTestForTextBox, TextBoxMove_MouseDown and TextMoveMouseUp, sharing
 * m_tp, m_ptStart, m_ptEnd, m_ptClickOffset and the m_hZoom handles. Positions are stored in axis
 * scale units and turned back into pixels with the current min/max on every draw.
 * GetSaveStringArray writes "GraphParam=" lines, SetLoadString reads them one at a time, and
 * PostOpen then applies the loaded channel and visibility values.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Text;
using System.Globalization;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Drawing.Imaging;
using CalroVan;

using JalreNex;

namespace EasySense_Software
{
	public	partial class ViewSubGraph : UserControl
	{
		/// <summary>
		/// Divides the X scale of every point in every prediction curve by two. Each point is
		/// written back into its list after the change, so the update is kept even if PredictPoint
		/// is a value type.
		/// </summary>
		public	void HalfPredictions()
		{
			foreach(ArrayList al in m_alPredictions)
			{
				for(int i=0;i<al.Count;i++)
				{
					PredictPoint pp=(PredictPoint)(al[i]);
					pp.fXScale=pp.fXScale/2.0F;
					al[i]=pp;
				}
			}
		}
		
		/// <summary>
		/// Highlights prediction 0 and draws it before the modal dialog opens. While the dialog is
		/// open, its Cycle and Delete events change the highlight or the list. After it closes, the
		/// flag is cleared and the whole control is repainted.
		/// </summary>
		private	void	m_smDeletePredict_Click(object sender, EventArgs e)
		{
			m_bInDeletePredict=true;
			m_nHighlightedPrediction=0;
			DialogDeletePrediction dlg=new DialogDeletePrediction(m_alPredictions.Count);
			dlg.Cycle+=new DialogDeletePrediction.CycleEventHandler(dlg_Cycle);
			dlg.Delete+=new DialogDeletePrediction.DeleteEventHandler(dlg_Delete);
			DrawPredictionsInDelete();
			dlg.ShowDialog();
			m_bInDeletePredict=false;
			Invalidate(true);
		}

		private void dlg_Cycle(object sender, EventArgsGeneralUse e)
		{
			// The dialog supplies the index to highlight in nP0. The predictions are redrawn
			// straight onto the screen without a full invalidate.
			m_nHighlightedPrediction=e.nP0;
			DrawPredictionsInDelete();
		}
		private void dlg_Delete(object sender, EventArgsGeneralUse e)
		{
			// nP0 is the prediction to remove, and nP1 is the highlight index the dialog picks
			// after the removal.
			m_alPredictions.RemoveAt(e.nP0);
			m_nHighlightedPrediction=e.nP1;
			Invalidate(true);
		}
		private void DrawPredictionsInDelete()
		{
			Rectangle loc_rect=m_rectGraphArea;
			// Uses a temporary Graphics clipped to the graph area widened by one pixel, so the
			// right and bottom border pixels are included. The old clip is put back before the
			// Graphics is disposed.
			Graphics g=CreateGraphics();
			Region oldRegion=g.Clip;
			Rectangle clipRect=new Rectangle(m_rectGraphArea.X,m_rectGraphArea.Y,m_rectGraphArea.Width+1,m_rectGraphArea.Height+1);
			Region newRegion=new Region(clipRect);
			g.Clip=newRegion;

			DrawPredictions(g,loc_rect);

			g.Clip=oldRegion;
			g.Dispose();
		}

		private	void	m_smText_Click(object sender, EventArgs e)
		{
			DialogComment dlg=new DialogComment(MT.LU("TEXT_S4"));
			dlg.Comment="";
			// If the dialog is cancelled, nothing changes and the control stays in its current
			// mode.
			if(dlg.ShowDialog()!=DialogResult.OK)return;

			// Both positions are zero for now. SetTextPoint fills in the label point on the next
			// click, and SetTextBox fills in the box point.
			m_tp=new TextPoint(0,0,0,0,dlg.Comment,new Size(0,0));

			
			m_nSelectionMode=SelectionModeType.TextPoint;
			GenerateCallBackEvent(ViewGraphical.SomethingHappeningEventType.ToTextPoint);
			m_ptClickOffset=new Point(0,0);
		}
		private void	SetTextPoint(Point pt)
		{
			// Clicks outside the graph area are ignored, so the control stays in TextPoint mode
			// until a click lands inside.
			if(!m_rectGraphArea.Contains(pt))return;
			m_ptStart=pt;
			m_ptEnd=pt;
			// calculate the scale
			float fYLabelScale=(((float)m_rectGraphArea.Bottom-(float)pt.Y)*(m_fYMaxScale-m_fYMinScale))/((float)m_rectGraphArea.Height)
				+m_fYMinScale;
			// Converts pixels to scale units, with Y inverted. Example: Bottom=200, Height=200, Y
			// range 0..10 and pt.Y=150 give (200-150)*10/200+0 = 2.5. Left=50, Width=400, X range
			// 0..100 and pt.X=250 give 200*100/400 = 50.
			float fXLabelScale=(((float)pt.X-(float)m_rectGraphArea.Left)*(m_fXMaxScale-m_fXMinScale))/((float)m_rectGraphArea.Width)
				+m_fXMinScale;
			m_tp.fXLabelScale=fXLabelScale;
			m_tp.fYLabelScale=fYLabelScale;

			Graphics g=CreateGraphics();
			SizeF sizeText;
			sizeText=MeasureTextStringWithMinimum(g,m_tp.str);
			g.Dispose();
			// Rounds the measured size and adds one pixel. This stored size sets the rubber-band
			// outline and later the hit-test box.
			m_tp.sizeText.Width=(int)(sizeText.Width+0.5f)+1;
			m_tp.sizeText.Height=(int)(sizeText.Height+0.5f)+1;
			

			// Captures the mouse so moves keep arriving, and opens a DC with a 1-pixel black pen
			// in NOTXOR mode, so drawing the same lines twice erases them. These handles stay open
			// until SetTextBox releases them.
			Capture=true;
			m_hZoomWnd=Win32.GetCapture();
			m_hZoomPen=Win32.CreatePen(Win32.PenStyle.PS_SOLID,1,0);
			m_hZoomDC=Win32.GetDC(m_hZoomWnd);
			m_hZoomOldPen=Win32.SelectObject(m_hZoomDC,m_hZoomPen);
			Win32.SetROP2(m_hZoomDC,Win32.ROP.R2_NOTXORPEN);
			
			DrawTextLines();
			m_nSelectionMode=SelectionModeType.TextBox;
			GenerateCallBackEvent(ViewGraphical.SomethingHappeningEventType.ToTextBox);
		}
		private void	text_MouseMove(MouseEventArgs e)
		{
			// Moves outside the graph area are ignored, and the outline stays where it was.
			if(!m_rectGraphArea.Contains(e.X,e.Y))return;
			// The first call erases the previous outline, because it is XOR drawing. The second
			// call draws the outline at the new position.
			DrawTextLines();
			Point pt=new Point(e.X+m_ptClickOffset.X,e.Y+m_ptClickOffset.Y);
			m_ptEnd.X=pt.X;
			m_ptEnd.Y=pt.Y;
			// m_ptEnd is the bottom centre of the box, so X is clamped by half the box width and
			// the top by the full height. Example: Left=50 and width 80 mean X cannot go below 90.
			if(pt.X<=m_rectGraphArea.Left+m_tp.sizeText.Width/2)m_ptEnd.X=(m_rectGraphArea.Left+m_tp.sizeText.Width/2);
			if(pt.X>=m_rectGraphArea.Right-m_tp.sizeText.Width/2)m_ptEnd.X=(m_rectGraphArea.Right-m_tp.sizeText.Width/2);
			if(pt.Y<=m_rectGraphArea.Top+m_tp.sizeText.Height)m_ptEnd.Y=(m_rectGraphArea.Top+m_tp.sizeText.Height);
			if(pt.Y>=m_rectGraphArea.Bottom)m_ptEnd.Y=(m_rectGraphArea.Bottom);
			DrawTextLines();
		}
		/// <summary>
		/// Draws the leader line from the label point to m_ptEnd, then the four sides of a box
		/// whose bottom centre is m_ptEnd. Calling it again with the same points erases everything
		/// it drew.
		/// </summary>
		private void	DrawTextLines()
		{
			DrawLine(m_hZoomDC,m_ptStart,m_ptEnd);
			Point pt1=new Point(m_ptEnd.X-m_tp.sizeText.Width/2,m_ptEnd.Y);
			Point pt2=new Point(m_ptEnd.X+m_tp.sizeText.Width/2,m_ptEnd.Y);
			DrawLine(m_hZoomDC,pt1,pt2);
			pt1=pt2;
			pt2=new Point(m_ptEnd.X+m_tp.sizeText.Width/2,m_ptEnd.Y-m_tp.sizeText.Height);
			DrawLine(m_hZoomDC,pt1,pt2);
			pt1=pt2;
			pt2=new Point(m_ptEnd.X-m_tp.sizeText.Width/2,m_ptEnd.Y-m_tp.sizeText.Height);
			DrawLine(m_hZoomDC,pt1,pt2);
			pt1=pt2;
			pt2=new Point(m_ptEnd.X-m_tp.sizeText.Width/2,m_ptEnd.Y);
			DrawLine(m_hZoomDC,pt1,pt2);
		}
		private void	SetTextBox()
		{
			// Erases the last rubber-band outline before the box position is converted to scale
			// units.
			DrawTextLines();
			Point pt=m_ptEnd;
			// calculate the scale
			float fYBoxScale=(((float)m_rectGraphArea.Bottom-(float)pt.Y)*(m_fYMaxScale-m_fYMinScale))/((float)m_rectGraphArea.Height)
				+m_fYMinScale;
			float fXBoxScale=(((float)pt.X-(float)m_rectGraphArea.Left)*(m_fXMaxScale-m_fXMinScale))/((float)m_rectGraphArea.Width)
				+m_fXMinScale;
			m_tp.fXBoxScale=fXBoxScale;
			m_tp.fYBoxScale=fYBoxScale;

			m_alText.Add(m_tp);

			Capture=false;
			// Puts the original pen back, deletes the created pen and releases the DC, matching
			// the setup done in SetTextPoint.
			Win32.DeleteObject(Win32.SelectObject(m_hZoomDC,m_hZoomOldPen));
			Win32.ReleaseDC(m_hZoomWnd,m_hZoomDC);
			
			m_nSelectionMode=SelectionModeType.Selection;
			GenerateCallBackEvent(ViewGraphical.SomethingHappeningEventType.ToSelection);
			Graphics g=CreateGraphics();
			// Draws only the new callout instead of repainting the whole control.
			DrawIndividualText(g,m_rectGraphArea,m_tp);
			g.Dispose();
		}
		private void	DrawText(Graphics g, Rectangle rect)
		{
			foreach(TextPoint tp in m_alText)
			{
				DrawIndividualText(g,rect,tp);
			}
		}
		
		private void	DrawIndividualText(Graphics g, Rectangle rect, TextPoint tp)
		{
			// the label point
			int y;
			int x;
			// Converts scale units back to pixels, the inverse of SetTextPoint. Dividing by
			// (min-max) inverts Y, so with the same example 2.5 gives 2.5*200/(0-10)+200 = 150.
			y=(int)((tp.fYLabelScale-m_fYMinScale)*rect.Height/(m_fYMinScale-m_fYMaxScale)+rect.Bottom);
			x=(int)((tp.fXLabelScale-m_fXMinScale)*rect.Width/(m_fXMaxScale-m_fXMinScale)+rect.Left);
			Point pt1=new Point(x,y);


			// the box point
			y=(int)((tp.fYBoxScale-m_fYMinScale)*rect.Height/(m_fYMinScale-m_fYMaxScale)+rect.Bottom);
			x=(int)((tp.fXBoxScale-m_fXMinScale)*rect.Width/(m_fXMaxScale-m_fXMinScale)+rect.Left);
			Point pt2=new Point(x,y);

			g.DrawLine(Pens.Black,(int)(pt1.X),(int)(pt1.Y),(int)(pt2.X),(int)(pt2.Y));

			SizeF	sizeText;
			// The box size is measured again from m_Font each time it is drawn, while hit-testing
			// uses the stored sizeText.
			sizeText=MeasureTextStringWithMinimum(g,tp.str);
			Size	size=new Size(((int)(sizeText.Width+0.5))+1,((int)(sizeText.Height+0.5))+1);

			
			// The box point is the bottom centre of the box, which matches the rubber-band
			// outline.
			Point ptBoxTopLeft=new Point(pt2.X-size.Width/2,pt2.Y-size.Height);
			Rectangle rectBox=new Rectangle(ptBoxTopLeft.X,ptBoxTopLeft.Y,size.Width,size.Height);
			g.FillRectangle(Brushes.Yellow,rectBox);
			g.DrawRectangle(Pens.Black,rectBox);
			

			g.DrawString(tp.str,m_Font,Brushes.Black,rectBox);
		}
		private SizeF	MeasureTextStringWithMinimum(Graphics g,string str)
		{
			SizeF	sizeText;
			// Empty text is measured as three lines of eight X characters, so an empty callout
			// still gets a box that can be seen and clicked.
			if(str==null||str=="")	sizeText=g.MeasureString("XXXXXXXX\nXXXXXXXX\nXXXXXXXX",m_Font);
			else					sizeText=g.MeasureString(str,m_Font);
			return sizeText;
		}
		/// <summary>
		/// Returns the index of the first stored box that contains pt and records it in
		/// m_nTextMoveIndex for the move, edit and delete handlers. It returns -1 when no box
		/// contains pt, and m_nTextMoveIndex is then left unchanged.
		/// </summary>
		private	int		MousedownTestForTextBox(Point pt)			// logical coord
		{
			int nIndex=0;
			foreach(TextPoint tp in m_alText)
			{
				int y;
				int x;

				y=(int)((tp.fYBoxScale-m_fYMinScale)*m_rectGraphArea.Height/(m_fYMinScale-m_fYMaxScale)+m_rectGraphArea.Bottom);
				x=(int)((tp.fXBoxScale-m_fXMinScale)*m_rectGraphArea.Width/(m_fXMaxScale-m_fXMinScale)+m_rectGraphArea.Left);
				Point pt1=new Point(x,y);

				Point ptBoxTopLeft=new Point(pt1.X-tp.sizeText.Width/2,pt1.Y-tp.sizeText.Height);
				Rectangle rectBox=new Rectangle(ptBoxTopLeft.X,ptBoxTopLeft.Y,tp.sizeText.Width,tp.sizeText.Height);
				if(rectBox.Contains(pt))
				{
					m_nTextMoveIndex=nIndex;
					return nIndex;
				}
				nIndex++;
			}
			return -1;
		}
		private void	TextBoxMove_MouseDown(Point pt)
		{
			// Needs m_nTextMoveIndex to be set by MousedownTestForTextBox first. The DC is set up
			// as in SetTextPoint and also clipped to the graph area. The region can be deleted
			// right away because SelectClipRgn keeps its own copy.
			Capture=true;
			m_hZoomWnd=Win32.GetCapture();
			m_hZoomPen=Win32.CreatePen(Win32.PenStyle.PS_SOLID,1,0);
			m_hZoomDC=Win32.GetDC(m_hZoomWnd);
			m_hZoomOldPen=Win32.SelectObject(m_hZoomDC,m_hZoomPen);
			Win32.SetROP2(m_hZoomDC,Win32.ROP.R2_NOTXORPEN);
			
			IntPtr hPenClipRgn=Win32.CreateRectRgn(m_rectGraphArea.X,m_rectGraphArea.Y,m_rectGraphArea.Right+1,m_rectGraphArea.Bottom+1);
			Win32.SelectClipRgn(m_hZoomDC,hPenClipRgn);
			Win32.DeleteObject(hPenClipRgn);

			TextPoint tp=(TextPoint)m_alText[m_nTextMoveIndex];
			int y;
			int x;
			y=(int)((tp.fYLabelScale-m_fYMinScale)*m_rectGraphArea.Height/(m_fYMinScale-m_fYMaxScale)+m_rectGraphArea.Bottom);
			x=(int)((tp.fXLabelScale-m_fXMinScale)*m_rectGraphArea.Width/(m_fXMaxScale-m_fXMinScale)+m_rectGraphArea.Left);
			// The label point stays fixed while the box moves, so it is taken from the stored
			// callout.
			m_ptStart=new Point(x,y);
			y=(int)((tp.fYBoxScale-m_fYMinScale)*m_rectGraphArea.Height/(m_fYMinScale-m_fYMaxScale)+m_rectGraphArea.Bottom);
			x=(int)((tp.fXBoxScale-m_fXMinScale)*m_rectGraphArea.Width/(m_fXMaxScale-m_fXMinScale)+m_rectGraphArea.Left);
			// Keeps the offset between the cursor and the box point so the box does not jump.
			// Example: box point (300,120) and click (310,100) give an offset of (-10,20), and
			// moving the mouse to (330,100) puts the box point at (320,120).
			m_ptClickOffset=new Point(x-pt.X,y-pt.Y);
			
			m_ptEnd.X=pt.X+m_ptClickOffset.X;
			m_ptEnd.Y=pt.Y+m_ptClickOffset.Y;
			m_tp=tp;
			DrawTextLines();
			m_nSelectionMode=SelectionModeType.TextMove;
			GenerateCallBackEvent(ViewGraphical.SomethingHappeningEventType.ToTextMove);
		}
		private void	TextMoveMouseUp()
		{
			// Erases the outline, then stores the new box position in scale units. The label point
			// is left unchanged, and the whole control is repainted so the box is no longer drawn
			// at its old place.
			DrawTextLines();
			Point pt=m_ptEnd;
			float fYBoxScale=(((float)m_rectGraphArea.Bottom-(float)pt.Y)*(m_fYMaxScale-m_fYMinScale))/((float)m_rectGraphArea.Height)
				+m_fYMinScale;
			float fXBoxScale=(((float)pt.X-(float)m_rectGraphArea.Left)*(m_fXMaxScale-m_fXMinScale))/((float)m_rectGraphArea.Width)
				+m_fXMinScale;
			TextPoint tp=(TextPoint)m_alText[m_nTextMoveIndex];
			tp.fXBoxScale=fXBoxScale;
			tp.fYBoxScale=fYBoxScale;
			m_alText[m_nTextMoveIndex]=tp;

			Capture=false;
			Win32.DeleteObject(Win32.SelectObject(m_hZoomDC,m_hZoomOldPen));
			Win32.ReleaseDC(m_hZoomWnd,m_hZoomDC);
			m_nSelectionMode=SelectionModeType.Selection;
			GenerateCallBackEvent(ViewGraphical.SomethingHappeningEventType.ToSelection);
			Invalidate(true);
		}
		private void	CreateTextMenu()
		{
			// Both menu items act on the callout at m_nTextMoveIndex. Closing the menu repaints
			// the control.
			m_menuText=new ContextMenuStrip();
			m_smTextEdit=new ToolStripMenuItem();
			m_smTextEdit.Text=MT.LU("GC_SM_S10");
			m_smTextEdit.Click+=new System.EventHandler(m_smTextEdit_Click);
			m_menuText.Items.Add(m_smTextEdit);
			m_smTextDelete=new ToolStripMenuItem();
			m_smTextDelete.Text=MT.LU("GC_SM_S11");
			m_smTextDelete.Click+=new System.EventHandler(m_smTextDelete_Click);
			m_menuText.Items.Add(m_smTextDelete);
			
			m_menuText.Closed += new ToolStripDropDownClosedEventHandler(m_menuText_Closed);

		}

		private void m_menuText_Closed(object sender, ToolStripDropDownClosedEventArgs e)
		{
			Invalidate(true);
		}
		private	void	ShowTextMenu(Point pt)
		{
			m_menuText.Show(this,pt);
		}
		private	void	m_smTextEdit_Click(object sender, EventArgs e)
		{
			TextPoint tp=(TextPoint)m_alText[m_nTextMoveIndex];
			DialogComment dlg=new DialogComment(MT.LU("TEXT_S4"));
			dlg.Comment=tp.str;
			// If the dialog is cancelled, the text stays as it was. After an edit, the size is
			// measured again so hit-testing matches the new text.
			if(dlg.ShowDialog()!=DialogResult.OK)return;
			
			tp.str=dlg.Comment;
			Graphics g=CreateGraphics();
			SizeF sizeText;
			sizeText=MeasureTextStringWithMinimum(g,tp.str);
			g.Dispose();
			tp.sizeText.Width=(int)(sizeText.Width+0.5f)+1;
			tp.sizeText.Height=(int)(sizeText.Height+0.5f)+1;
			m_alText[m_nTextMoveIndex]=tp;
			Invalidate(true);
		}
		private	void	m_smTextDelete_Click(object sender, EventArgs e)
		{
			m_alText.RemoveAt(m_nTextMoveIndex);
			Invalidate(true);
		}
		public	void	ClearAllDataAfterNew()
		{
			// Clears all annotations and the title without repainting.
			m_alText.Clear();
			m_alPredictions.Clear();
			m_strTitle="";
		}
		public	string	strTitle
		{
			get{return m_strTitle;}
			set
			{
				m_strTitle=value;
				// Setting the title repaints the control.
				Invalidate(true);
			}
		}
		/// <summary>
		/// Appends lines in this order: Title, one Prediction line per curve, one TextPoint line
		/// per callout, CurrentYX, then Visibility. Numbers use the invariant culture, and text
		/// goes through StringConvertToEscape, which SetLoadString reverses.
		/// </summary>
		public	void GetSaveStringArray(int nGraphNum,ref ArrayList alStr)
		{
			StringBuilder sb=new StringBuilder();
			sb.AppendFormat(CultureInfo.InvariantCulture,"GraphParam={0},Title,{1}",nGraphNum,CommaFileReader.StringConvertToEscape(m_strTitle));
			alStr.Add(sb.ToString());
			
			foreach(ArrayList al in m_alPredictions)
			{
				// Setting Length to 0 empties the reused builder before each line.
				sb.Length=0;
				sb.AppendFormat(CultureInfo.InvariantCulture,"GraphParam={0},Prediction,{1}",nGraphNum,al.Count);
				foreach(PredictPoint pp in al)
				{
					sb.AppendFormat(CultureInfo.InvariantCulture,",{0},{1}",pp.fXScale,pp.fYScale);
				}
				alStr.Add(sb.ToString());
			}
			foreach(TextPoint tp in m_alText)
			{
				sb.Length=0;
				sb.AppendFormat(CultureInfo.InvariantCulture,"GraphParam={0},TextPoint,{1},{2},{3},{4},",nGraphNum,
					tp.fXLabelScale,tp.fYLabelScale,tp.fXBoxScale,tp.fYBoxScale);
				sb.AppendFormat(CultureInfo.InvariantCulture,"{0},{1},",tp.sizeText.Width,tp.sizeText.Height);
				sb.Append(CommaFileReader.StringConvertToEscape(tp.str));
				alStr.Add(sb.ToString());
			}
			sb.Length=0;
			sb.AppendFormat(CultureInfo.InvariantCulture,"GraphParam={0},CurrentYX,{1},{2}",nGraphNum,m_nCurrentYChannel,m_nCurrentXChannel);
			alStr.Add(sb.ToString());
			sb.Length=0;
			// Writes the channel count followed by 1 or 0 for each channel. Example:
			// [true,false,true] gives "GraphParam=0,Visibility,3,1,0,1".
			sb.AppendFormat(CultureInfo.InvariantCulture,"GraphParam={0},Visibility,{1}",nGraphNum,m_abVisible.Length);
			for(int i=0;i<m_abVisible.Length;i++)
			{
				if(m_abVisible[i])sb.Append(",1");else sb.Append(",0");
			}
			alStr.Add(sb.ToString());
		}

		
		public	void	SetLoadString(string[] strP)
		{
			// strP holds one split line, with the keyword in strP[1] compared without regard to
			// case. Unknown keywords are ignored, and badly formed numbers throw from Parse.
			if(String.Compare(strP[1],"Title",true)==0)
			{
				m_strTitle=CommaFileReader.StringConvertFromEscape(strP[2]);
				return;
			}
			
			
			if(String.Compare(strP[1],"Prediction",true)==0)
			{
				int nNum=int.Parse(strP[2],CultureInfo.InvariantCulture);
				ArrayList	alPP=new ArrayList();
				for(int j=0;j<nNum;j++)
				{
					PredictPoint pp;
					pp=new PredictPoint();
					// Point j is read from fields 3+2j and 4+2j. For example, j=1 reads fields 5
					// and 6.
					pp.fXScale=float.Parse(strP[3+j*2],CultureInfo.InvariantCulture);
					pp.fYScale=float.Parse(strP[4+j*2],CultureInfo.InvariantCulture);
					alPP.Add(pp);
				}
				m_alPredictions.Add(alPP);
				return;
			}
			if(String.Compare(strP[1],"TextPoint",true)==0)
			{
				TextPoint tp;

				tp=new TextPoint();
				tp.fXLabelScale=float.Parse(strP[2],CultureInfo.InvariantCulture);
				tp.fYLabelScale=float.Parse(strP[3],CultureInfo.InvariantCulture);
				tp.fXBoxScale=float.Parse(strP[4],CultureInfo.InvariantCulture);
				tp.fYBoxScale=float.Parse(strP[5],CultureInfo.InvariantCulture);
				
				// The box size is taken from the file rather than measured again.
				int	nWidth=int.Parse(strP[6],CultureInfo.InvariantCulture);
				int nHeight=int.Parse(strP[7],CultureInfo.InvariantCulture);
				tp.sizeText=new Size(nWidth,nHeight);
				tp.str=(CommaFileReader.StringConvertFromEscape(strP[8]));
				m_alText.Add(tp);
				return;
			}
			if(String.Compare(strP[1],"CurrentYX",true)==0)
			{
				// These values are only staged here. PostOpen checks them against the channel
				// count before applying them.
				m_nLoadCurrentYChannel=int.Parse(strP[2],CultureInfo.InvariantCulture);
				m_nLoadCurrentXChannel=int.Parse(strP[3],CultureInfo.InvariantCulture);
				return;
			}
			if(String.Compare(strP[1],"Visibility",true)==0)
			{
				int nCount=int.Parse(strP[2],CultureInfo.InvariantCulture);
				m_abLoadVisible=new bool[nCount];
				for(int i=0;i<nCount;i++)
				{
					int n=int.Parse(strP[3+i],CultureInfo.InvariantCulture);
					// Any positive value counts as visible.
					if(n>0)m_abLoadVisible[i]=true;else m_abLoadVisible[i]=false;
				}
			}
		}

		public	void	PostOpen()
		{			
			// current Y channel
			int nChannel;
			// With no visibility array the channel count is 0, so both loaded channel indices fall
			// back to 0.
			if(m_abVisible==null)nChannel=0;else nChannel=m_abVisible.Length;
			if(m_nLoadCurrentYChannel>=nChannel)
				m_nCurrentYChannel=0;
			else
				m_nCurrentYChannel=m_nLoadCurrentYChannel;
			if(m_nLoadCurrentXChannel>=nChannel)
				m_nCurrentXChannel=0;
			else
				m_nCurrentXChannel=m_nLoadCurrentXChannel;

			
			//  visibility
			if(m_abVisible!=null&&m_abLoadVisible!=null)
			{
				// Copies only the channels both arrays share. Extra loaded entries are ignored,
				// and extra current channels keep their value.
				int nNum=Math.Min(m_abVisible.Length,m_abLoadVisible.Length);
				for(int i=0;i<nNum;i++)
				{
					m_abVisible[i]=m_abLoadVisible[i];
				}
				if(m_abVisible.Length>0)
				{
					// A hidden current Y channel is moved on with CycleYAxis. The X channel is
					// checked only when the graph axis type is Sensor.
					if(m_abVisible[m_nCurrentYChannel]==false)CycleYAxis();
					if(DS.nGraphAxis==DS.GraphAxisType.Sensor)
					{
						if(m_abVisible[m_nCurrentXChannel]==false)CycleXAxis();
					}
				}
			}
		}
		private	void DrawScopeTrigger(Graphics g, Rectangle rect)
		{
			// Nothing is drawn in roll mode or when there are no channels. The trigger level is
			// mapped with the trigger channel's own min/max, and Y is inverted as elsewhere.
			if(DS.bScopeInRollMode)return;
			if(DS.NumChannels==0)return;
			// calculate the trigger level coord
			int y=(int)((DS.fScopeTriggerLevel-m_fMinY[DS.nScopeTriggerChannel])*rect.Height/(m_fMinY[DS.nScopeTriggerChannel]-m_fMaxY[DS.nScopeTriggerChannel])+rect.Bottom);
			
			Pen orangePenDashed=new Pen(Color.Orange);
			orangePenDashed.DashStyle=System.Drawing.Drawing2D.DashStyle.Dash;
			g.DrawLine(orangePenDashed,rect.Left,y,rect.Right,y);

		}
		public	void DrawScopePreTrigger(Graphics g, Rectangle rect)
		{
			if(DS.bScopeInRollMode)return;
			if(DS.bPreTriggerExists)
			{
				// A zoom range of zero width returns early, which keeps GetPreTriggerX from
				// dividing by zero.
				if(m_tsZoomXRight.Ticks==m_tsZoomXLeft.Ticks)return;
				int x=GetPreTriggerX(rect);
				Pen orangePenDashed=new Pen(Color.Orange);
				orangePenDashed.DashStyle=System.Drawing.Drawing2D.DashStyle.Dash;
				Point[] pts=new Point[2];
				pts[0]=new Point(x,rect.Y);
				pts[1]=new Point(x,rect.Bottom);
				g.DrawLines(orangePenDashed,pts);
			}
		}
		private	int	GetPreTriggerX(Rectangle rect)
		{
			// calculate the pre-trigger coord
			int nPreTriggerSample=DS.nPreTriggerSample;
			long nTicks;
			// In continuous mode the time is the interval multiplied by the sample index.
			// Otherwise it is that sample's time stamp. Example: a 10 ms interval and sample 50
			// give 500 ms, and a 0..1000 ms zoom on width 400 with Left=20 gives x=220.
			if(DS.nDataMode==DS.DataModeType.Continuous)
				nTicks=DS.tsInterval.Ticks*nPreTriggerSample;
			else		
				nTicks=DS.atsTimeStamps[nPreTriggerSample].Ticks;
			// The math is done in long ticks and only the final pixel value is cast to int.
			int x=(int)((nTicks-m_tsZoomXLeft.Ticks)*rect.Width/(m_tsZoomXRight.Ticks-m_tsZoomXLeft.Ticks)+rect.Left);
			return x;
		}
		public	void ScopeUnDrawAndDrawXOR()
		{
			// Supplies a temporary Graphics to ScopeUnDrawAndDrawXOR_Int and disposes it
			// afterwards.
			Graphics g=CreateGraphics();
			ScopeUnDrawAndDrawXOR_Int(g);
			g.Dispose();
		}
	}
}
