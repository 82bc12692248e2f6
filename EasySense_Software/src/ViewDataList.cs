/*
 * Shows sampled channel data as an owner-drawn table: a time or reading-number column, one column
 * per channel and a comments column. Repopulate builds the columns and adds one empty row per
 * sample, and the draw overrides fetch each cell's value from DS by row index. Selection is kept
 * in DS.abSelections in both directions: row selection changes write into it, and UpdateSelection
 * and the row background read from it. A mouse press held for 100 ms turns into a drag that
 * selects a contiguous range. A double-click on a data cell opens a hidden text box that writes
 * the typed value into the channel data and then raises NeedARedraw. Channel columns are hidden by
 * setting their width to zero, either from the context-menu dialog or from loaded settings, and
 * Repopulate must have built m_abVisible before drawing, saving or PostOpen can use it.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Collections;
using System.Globalization;
using JalreNex;

namespace EasySense_Software
{
    public class ViewDataList : ListView
    {
        /// <summary>
        /// Raised after clicks, navigation keys and drag changes; nP0 carries the index of the
        /// focused row.
        /// </summary>
        public delegate void SelectionHasChangedEventHandler(object sender, EventArgsGeneralUse e);
        public event SelectionHasChangedEventHandler SelectionHasChanged;

        /// <summary>
        /// Raised once when an in-place cell edit ends, so listeners can redraw from the edited
        /// data.
        /// </summary>
        public delegate void NeedARedrawEventHandler(object sender, EventArgs e);
        public event NeedARedrawEventHandler NeedARedraw;

        /// <summary>
        /// One flag per channel, where false means the channel's column has width zero; it is
        /// rebuilt by Repopulate and is read when drawing and saving.
        /// </summary>
        bool[] m_abVisible;
        /// <summary>
        /// Visibility flags read by SetLoadString, held until PostOpen copies them into
        /// m_abVisible.
        /// </summary>
        bool[] m_abLoadVisible;

        /// <summary>
        /// Shared width of every visible channel column, used again when a hidden channel is shown.
        /// </summary>
        int m_nColumnWidth;

        public ViewDataList()
            : base()
        {
            this.SuspendLayout();

            // The right-click menu has a single item, which opens the channel visibility dialog.
            m_menuContext = new ContextMenuStrip();

            ToolStripMenuItem exitItem = new ToolStripMenuItem();
            exitItem.Text = MT.LU("TAB_SM_S1");
            exitItem.Click += new EventHandler(m_smSelectChannels_Click);
            m_menuContext.Items.Add(exitItem);   

            // The edit box is a hidden child of the list, placed over a cell only during a
            // double-click edit.
            m_tbEdit = new TextBox();
            m_tbEdit.Visible = false;
            m_tbEdit.Parent = this;
            m_tbEdit.KeyPress += new KeyPressEventHandler(m_tbEdit_KeyPress);
            m_tbEdit.LostFocus += new EventHandler(m_tbEdit_LostFocus);


            if (RTLHelp.RTL)
                this.RightToLeftLayout = true;

            //Setup listview
            this.View = View.Details;
            this.FullRowSelect = true;
            this.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            this.MultiSelect = true;
            this.GridLines = true;

            // With OwnerDraw set, all header and cell content comes from the OnDraw overrides
            // below, which is why rows can be added as empty ListViewItems.
            this.OwnerDraw = true;

            this.DoubleBuffered = true;

            this.ResumeLayout();
        }

        /// <summary>
        /// Rebuilds columns, widths and rows from the current channel set; when
        /// bClearChannelSelection is false, the existing visibility flags are kept for channels
        /// that still exist.
        /// </summary>
        public void Repopulate(bool bClearChannelSelection)
        {
            this.BeginUpdate();

            // Clear removes both columns and items, so the full header set is added again below
            // with zero widths, and the real widths are assigned once they have been measured.
            this.Clear();
            //Add the columns
            Columns.Add(DS.GetCol0Text(), 0, HorizontalAlignment.Center);
            for (int i = 0; i < DS.NumChannels; i++)
            {
                string str = string.Format("{0} ({1})", DS.GetChannelName(i), DS.GetChannelUnit(i));
                RTLHelp.CheckStringForBrackets(ref str);

                Columns.Add(str, 0, HorizontalAlignment.Center);
            }
            Columns.Add(MT.LU("MISC_S1"), 0, HorizontalAlignment.Left);





            // Calculate column sizes
            int nIndexWidth = 0;
            m_nColumnWidth = 0;
            int nCommentWidth = 0;
            // All data columns share one measured width, so a narrow channel gets the same width
            // as the widest one.
            GetColumnWidths(this.Font, this.Font, out nIndexWidth, out m_nColumnWidth, out nCommentWidth);
            
            //Set column width
            Columns[0].Width = nIndexWidth;

            if (bClearChannelSelection)
            {  //All visible
                m_abVisible = new bool[DS.NumChannels];
                for (int i = 0; i < m_abVisible.Length; i++)
                    m_abVisible[i] = true;
            }
            else
            {// Copy over old values
                // Example: old flags [true,false,true] and five channels now give
                // [true,false,true,true,true]; with no old array, or an empty one, nLastIndex
                // stays -1 and every channel starts visible.
                bool[] abOld = m_abVisible;
                m_abVisible = new bool[DS.NumChannels];
                int nLastIndex = -1;
                if (abOld == null)
                    nLastIndex = -1;
                else
                {
                    int nMin = Math.Min(abOld.Length, m_abVisible.Length);
                    for (int i = 0; i < nMin; i++)
                    {
                        m_abVisible[i] = abOld[i];
                        nLastIndex = i;
                    }
                }

                for (int i = nLastIndex + 1; i < m_abVisible.Length; i++)
                    m_abVisible[i] = true;
            }

            // Column i+1 belongs to channel i because column 0 is the time or index column.
            for (int i = 0; i < DS.NumChannels; i++)
            {
                if (m_abVisible[i])
                    Columns[i + 1].Width = m_nColumnWidth;
                else
                    Columns[i + 1].Width = 0;
            }

            Columns[Columns.Count - 1].Width = nCommentWidth;


            // Rows carry no text, only their count matters: one row for each index up to the
            // longest channel, and OnDrawSubItem supplies the content.
            for (int i = 0; i < DS.GetMaxChannelSize(); i++)
            {
                Items.Add(new ListViewItem());
            }

            this.EndUpdate();
        }

        /// <summary>
        /// Re-measures only the first column after its header text changes; unlike MinMaxChanged,
        /// this can also shrink it.
        /// </summary>
        public void ResetTimeColumnText()
        {
            Columns[0].Text = DS.GetCol0Text();
            int nTemp0, nTemp1, nTemp2;
            GetColumnWidths(this.Font, this.Font, out nTemp0, out nTemp1, out nTemp2);
            Columns[0].Width = nTemp0;
        }

        /// <summary>
        /// Widens the index and comment columns only if the new measurement is larger, and sets
        /// each visible data column to the newly measured width; hidden columns keep width zero.
        /// </summary>
        public void MinMaxChanged()
        {
            Font fontHeader = this.Font;
            Font fontText = this.Font;

            int nIndexWidth = 0;
            int nColumnWidth = 0;
            int nCommentWidth = 0;
            GetColumnWidths(fontText, fontHeader, out nIndexWidth, out nColumnWidth, out nCommentWidth); // Ensure data columns are wide enough

            //Set column width
            if (nIndexWidth > Columns[0].Width)
                Columns[0].Width = nIndexWidth; // Time column   

            if (nColumnWidth > m_nColumnWidth)
                m_nColumnWidth = nColumnWidth;

            // Only the channel columns are covered, from 1 to Count-2, and a zero width is treated
            // as hidden.
            for (int i = 1; i < Columns.Count - 1; i++)
            {
                if (Columns[i].Width != 0)
                    Columns[i].Width = nColumnWidth;
            }

            if (nCommentWidth > Columns[Columns.Count - 1].Width)
                Columns[Columns.Count - 1].Width = nCommentWidth; //Comments do not "accumulate"

            this.Invalidate();
        }

        //Calculate sizes?
        /////////////////////////////////////////////////////////
        private void GetColumnWidths(Font fontHeader, Font fontText, out int nIndexWidth, out int nColumnWidth, out int nCommentWidth)
        ////////////////////////////////////////////////////////
        {
            nIndexWidth = 0;
            nColumnWidth = 0;
            nCommentWidth = 0;

            Graphics g = this.CreateGraphics();

            // Index one is the width of the header text or the bigest number it can be, 
            // whichever is bigger, Do this this way so that on change they don't get
            // fidgity as they update
            nIndexWidth = (int)(g.MeasureString(Columns[0].Text + "XX", fontHeader).Width);
            string strText = "";
            // In reading mode the sample is the row number "1"; otherwise it is the formatted zero
            // time span.
            if (DS.nGraphAxis == DS.GraphAxisType.Reading)
                strText = "1";
            else
                strText = DS.TimeString(new System.TimeSpan(0));
            int nNewWidth = (int)(g.MeasureString((strText) + "XX", fontText).Width);
            nIndexWidth = Math.Max(nIndexWidth, nNewWidth);

            
            string strSpace = "X";
            // For each channel the width is the largest of the header and the formatted min and
            // max values with an X on each side, kept as a running maximum across all channels.
            for (int i = 0; i < DS.NumChannels; i++)
            {
                //Push out by measuring the header
                nColumnWidth = Math.Max(nColumnWidth, (int)(g.MeasureString(Columns[i + 1].Text + strSpace, fontHeader).Width));

                // And make sure that the min and max values will fit as strings
                strText = DS.fToS(DS.GetChannelMin(i), DS.GetChannelDecimals(i));
                string strSpaced = string.Format("X{0}X", strText);
                nColumnWidth = Math.Max(nColumnWidth, (int)(g.MeasureString(strSpaced, fontText).Width));

                strText = DS.fToS(DS.GetChannelMax(i), DS.GetChannelDecimals(i));
                strSpaced = string.Format("X{0}X", strText);
                nColumnWidth = Math.Max(nColumnWidth, (int)(g.MeasureString(strSpaced, fontText).Width));
            }

            // I am just going to make the comment one that size for the minute
            nCommentWidth = (int)(g.MeasureString("This is the size of a resonable comment.", fontText).Width);

            g.Dispose();
        }

        ////////////////////////////////////////////////////////////////////////
        public void AddNewPoint()  //For theM & S mode ONLY
        /////////////////////////////////////////////////////////////////////////
        {
            ChannelInfo ci;
            int nSaveForLater = 0;
            for (int i = 0; i < DS.NumChannels; i++)
            {
                ci = ((ChannelInfo)DS.alChannelInfo[i]);
                if (ci.bUpdating)
                {
                    nSaveForLater = i;
                    break;
                }
            }

            ci = ((ChannelInfo)DS.alChannelInfo[nSaveForLater]);
            int nIndex = ci.nDataSize - 1;

            // Example: with nDataSize 10 and 9 rows, nIndex 9 is appended as a new row; with 10
            // rows, row 9 is already there and just gets focus. The scroll itself is done later by
            // AddNewPoint_EnsureVisible.
            if (nIndex >= Items.Count)
            {
                ListViewItem lvi = new ListViewItem();
                this.Items.Add(lvi);
                m_nItemEnsureVisible = Items.Count - 1;
            }
            else
            {
                this.Items[nIndex].Focused = true;
                m_nItemEnsureVisible = nIndex;
            }
        }

        //////////////////////////////////
        public void AddNewPoint_EnsureVisible()  // Workaround
        //////////////////////////////////
        {
            // Mono gives a collapsed list (no client width) no scroll range, and scrolling it then throws.
            if (ClientSize.Width > 0) this.EnsureVisible(m_nItemEnsureVisible);
        }

        //////////////////////////////////
        public void ClearDataButKeepHeaders()  // For rotating
        //////////////////////////////////
        {
            // Only rows are removed; columns, widths and visibility flags stay as they are.
            Items.Clear();
        }

        //////////////////////////////////
        public void EnsureVisibleOrUnselect(int nPos)   // For load & scan
        //////////////////////////////////
        {
            if (nPos >= 0)
            {
                if (ClientSize.Width > 0) this.EnsureVisible(nPos);   // see AddNewPoint_EnsureVisible
            }
            else
                UpdateSelection();
        }

        //////////////////////////////////
        public void UpdateSelection()
        //////////////////////////////////
        {
            ListView.ListViewItemCollection lvc = Items;

            BeginUpdate();
            foreach (ListViewItem lvi in lvc)
            {
                int nIndex = lvi.Index;
                lvi.Selected = DS.abSelections[nIndex];
            }
            EndUpdate();
        }

        ////////////////////////////////
        protected override void OnItemSelectionChanged(ListViewItemSelectionChangedEventArgs e)
        ///////////////////////////////
        {
            // Every selection change, whether from the mouse, the keyboard, a drag or
            // UpdateSelection, is written to DS.abSelections, which DrawItemBackground uses to
            // choose the highlight.
            DS.abSelections[e.ItemIndex] = e.IsSelected;

            base.OnItemSelectionChanged(e);
        }

        //For events
        /////////////////////////////////////
        private void GenerateSelectionEvent()
        ////////////////////////////////////
        {
            // If currently scanning, especially for the scope, dont want to have to re-calc all the graphs 
            if (DS.nProgMode == DS.ProgramModeType.Graph_Scope && DS.bRunning == true)
                return;

            EventArgsGeneralUse eg = new EventArgsGeneralUse();
            eg.nP0 = Items.IndexOf(this.FocusedItem);
            if (SelectionHasChanged != null)
                SelectionHasChanged(this, eg);
        }

        ////////////////////////////////
        protected override void OnKeyUp(KeyEventArgs e)
        ///////////////////////////////
        {
            // Only navigation keys raise the event, and only on key release, after the focused row
            // has moved.
            switch (e.KeyCode)
            {
                case Keys.Down:
                case Keys.Up:
                case Keys.Prior: //Page Up
                case Keys.Next:  //Page down
                case Keys.Home:
                case Keys.End:
                    {
                        GenerateSelectionEvent();
                        break;
                    }
            }
            base.OnKeyUp(e);
        }


        /// <summary>
        /// Anchor row for drag selection: the row under the cursor when the left button went down.
        /// </summary>
        private int m_nPreviousSelection;
        private bool m_bInDrag = false;
        private Timer m_timerDrag = null;
        /// <summary>
        /// The row last handled by DragMove; -1 makes the first move after the timer always apply.
        /// </summary>
        private int m_nDragCurrentIndex;
        /// <summary>
        /// Row index saved by AddNewPoint for AddNewPoint_EnsureVisible.
        /// </summary>
        private int m_nItemEnsureVisible;
        ////////////////////////////////
        protected override void OnMouseDown(MouseEventArgs e)
        ///////////////////////////////
        {
            // The press position is kept so that OnDoubleClick can tell which column was hit.
            m_ptDCLocation = new Point(e.X, e.Y);

            m_bWantEvent = false;
            if (e.Button == MouseButtons.Left)
            {
                m_bWantEvent = true;
                if (DS.nProgMode == DS.ProgramModeType.Graph_Scope && DS.bRunning == true)
                {
                    // Do not allow drag select for the scope
                }
                else
                {
                    int nCurrentIndex = -1;
                    ListViewItem lvi = this.GetItemAt(e.X, e.Y);
                    if (lvi != null)
                        nCurrentIndex = lvi.Index;

                    // A fresh 100 ms timer is started for each press on a row; if the button comes
                    // up first, Drag_Off stops it and the press stays an ordinary click.
                    if (nCurrentIndex != -1)
                    {
                        m_nPreviousSelection = nCurrentIndex;
                        m_bInDrag = false;
                        m_timerDrag = new Timer();
                        m_timerDrag.Tick += new EventHandler(m_timerDrag_Tick);
                        m_timerDrag.Interval = 100;
                        m_timerDrag.Enabled = true;
                    }
                }
            }

            // The context menu is shown at the cursor on any right-button press, whatever the row.
            if (e.Button == MouseButtons.Right)
            {
                m_menuContext.Show(this, new Point(e.X, e.Y));
            }


            base.OnMouseDown(e);
        }

        ////////////////////////
        protected override void OnClick(EventArgs e)
        //////////////////////////
        {
            // A click raises the selection event directly and does not call the base OnClick.
            GenerateSelectionEvent();
        }

        ////////////////////////////////////
        void m_timerDrag_Tick(object sender, EventArgs e)
        ///////////////////////////////////
        {
            m_bInDrag = true;
            m_timerDrag.Enabled = false;
            m_timerDrag = null;
            m_nDragCurrentIndex = -1;
            m_bWantEvent = false;
        }

        /////////////////////////////////
        protected override void OnMouseMove(MouseEventArgs e)
        ////////////////////////////////
        {
            if (m_bInDrag == true)
                DragMove(new Point(e.X, e.Y));

            base.OnMouseMove(e);
        }

        ////////////////////////////////
        protected override void OnMouseUp(MouseEventArgs e)
        ///////////////////////////////
        {
            // A button release always ends drag mode and cancels a pending timer, and the base
            // OnMouseUp is not called.
            Drag_Off();
        }

        ///////////////////////
        private void DragMove(Point pt)
        //////////////////////
        {
            ListViewItem lvi = GetItemAt(pt.X, pt.Y);

            if (lvi == null)
                return;

            int nIndex = lvi.Index;

            if (nIndex == m_nDragCurrentIndex)  // To stop flicker, speed
                return;

            m_nDragCurrentIndex = nIndex;

            if (nIndex == -1)
            {
                return;
            }

            // Example: anchor 7 and pointer row 3 select rows 3 to 7 whether the drag goes up or
            // down.
            int nMin = Math.Min(nIndex, m_nPreviousSelection);
            int nMax = Math.Max(nIndex, m_nPreviousSelection);

            ListView.ListViewItemCollection lvc = Items;
            foreach (ListViewItem item in lvc)
            {
                int nIndexInner = item.Index;

                if (nIndexInner >= nMin && nIndexInner <= nMax)
                    item.Selected = true;
                else
                    item.Selected = false;
            }
            GenerateSelectionEvent();
        }

        /////////////////////
        private void Drag_Off()
        /////////////////////
        {
            m_bInDrag = false;
            if (m_timerDrag != null)
            {
                m_timerDrag.Enabled = false;
                m_timerDrag = null;
            }
        }

        private ContextMenuStrip m_menuContext;

        /// <summary>
        /// Opens a modal dialog with the channel names and the live m_abVisible array; changes
        /// arrive one at a time through ChannelChanged.
        /// </summary>
        private void m_smSelectChannels_Click(object sender, EventArgs e)
        {
            if (DS.NumChannels == 0)
                return;

            string[] astr = new string[DS.NumChannels];
            for (int i = 0; i < DS.NumChannels; i++)
            {
                ChannelInfo ci = ((ChannelInfo)DS.alChannelInfo[i]);
                astr[i] = ci.strName;
            }
            DialogChannelSelection dlg = new DialogChannelSelection(astr, m_abVisible);
            dlg.ChannelChanged += new DialogChannelSelection.ChannelChangedEventHandler(dlg_ChannelChanged);
            dlg.ShowDialog();
        }

        /// <summary>
        /// nP0 is the channel index; an nP1 of 0 hides it by zeroing its column width, and any
        /// other value restores the shared m_nColumnWidth.
        /// </summary>
        private void dlg_ChannelChanged(object sender, EventArgsGeneralUse e)
        {
            if (e.nP1 == 0)
            {
                Columns[e.nP0 + 1].Width = 0;
                m_abVisible[e.nP0] = false;
            }
            else
            {
                Columns[e.nP0 + 1].Width = m_nColumnWidth;
                m_abVisible[e.nP0] = true;
                this.Invalidate(true);
            }
        }

        /// <summary>
        /// Pointer position from the last mouse press, used for the column hit test on
        /// double-click.
        /// </summary>
        private Point m_ptDCLocation;
        private TextBox m_tbEdit;
        /// <summary>
        /// Column and row of the cell being edited, read by EnterAction when the edit commits.
        /// </summary>
        private int m_nSaveCol;
        private int m_nSaveIndex;

        private bool m_bWantEvent;

        /// <summary>
        /// Set once the current edit has been committed or abandoned, so a later LostFocus or Enter
        /// writes nothing again.
        /// </summary>
        private bool m_bDataReturned;

        /// <summary>
        /// Reset when an edit opens and set after NeedARedraw has fired, so the event goes out once
        /// per edit.
        /// </summary>
        private bool m_bGraphRedrawn;

        /// <summary>
        /// Opens the in-place editor over the clicked cell of the first selected row, but only for
        /// channel columns, never for the time column or the comments column.
        /// </summary>
        protected override void OnDoubleClick(EventArgs e)
        {

            m_bDoubleClickHandled = false;

            // Find out where the user clicked
            ListView.SelectedListViewItemCollection lvic = this.SelectedItems;
            int nSelectedCount = lvic.Count;
            if (nSelectedCount == 0)
                return; //Nothing to do

            int nIndex = lvic[0].Index;

            ListViewItem item = Items[nIndex];

            int nBX, nWidth;
            int nPixelCount = 0;

            Rectangle r = item.Bounds;
            nBX = r.X;
            nWidth = 0;
            int nColNumber = 0;
            bool bFound = false;
            // Walks the columns adding up widths from the row's left edge; a zero-width hidden
            // column has an empty range and can't be hit. Example: widths 60, 80, 0, 80 and a
            // click at X=150 give column 3.
            for (int i = 0; i < Columns.Count; i++)
            {
                nWidth = Columns[i].Width;
                if (m_ptDCLocation.X >= nBX && m_ptDCLocation.X < nBX + nWidth)
                {
                    bFound = true;
                    nColNumber = i;
                    break;
                }
                nBX += nWidth;
            }

            if (bFound == true && nColNumber != 0 && nColNumber != DS.NumChannels + 1)
            {
                m_bDoubleClickHandled = true;
                m_bGraphRedrawn = false;
                m_tbEdit.Visible = true;
                m_tbEdit.Left = this.Left + nBX;
                m_tbEdit.Width = nWidth;
                // The box is 10% taller than the row and moved up by half the extra height; a 20
                // px row gives a 22 px box placed 1 px higher.
                m_tbEdit.Height = (int)(item.Bounds.Height * 1.1);
                m_tbEdit.Top = this.Top + item.Bounds.Y;
                m_tbEdit.Top = m_tbEdit.Top - (m_tbEdit.Height - item.Bounds.Height) / 2;

                // The editor starts with the stored value formatted with the channel's decimals,
                // with the caret after it.
                string str = DS.fToS(DS.GetChannelData(nColNumber - 1, nIndex), DS.GetChannelDecimals(nColNumber - 1));
                m_tbEdit.Text = str;
                m_tbEdit.SelectionStart = str.Length;
                m_bDataReturned = false;
                m_tbEdit.Focus();

                m_nSaveCol = nColNumber;
                m_nSaveIndex = nIndex;
            }

            base.OnDoubleClick(e);
        }

        ////////////////////////////////////////
        void m_tbEdit_LostFocus(object sender, EventArgs e)
        ////////////////////////////////////////
        {
            EnterAction();
            m_bDataReturned = true;
            TextBoxEndOfUse();
        }

        //////////////////////////////////////////////////
        void m_tbEdit_KeyPress(object sender, KeyPressEventArgs e)
        /////////////////////////////////////////////////
        {
            // Only Enter (13) and Escape (27) end the edit; Escape skips EnterAction, so the typed
            // text is discarded.
            if (e.KeyChar != 13 && e.KeyChar != 27)
                return;

            if (e.KeyChar != 27)
                EnterAction();

            m_bDataReturned = true;
            TextBoxEndOfUse();
            e.Handled = true;
        }

        ////////////////////////////////////
        private void EnterAction()
        //////////////////////////////
        {
            if (m_bDataReturned == true)
                return;

            float fData;
            if (m_tbEdit.Text == "")
                fData = float.NaN;
            else
            {
                try
                {
                    fData = float.Parse(m_tbEdit.Text);
                }
                catch
                {
                    // On a parse failure the stored value is left unchanged, but the caller still
                    // marks the edit as finished and closes the box.
                    return;
                }
            }

            ChannelInfo ci = (((ChannelInfo)DS.alChannelInfo[m_nSaveCol - 1]));
            // The value is written straight into the channel's fData array at the saved row;
            // m_nSaveCol is shifted by one because column 0 is not a channel.
            ci.fData[m_nSaveIndex] = fData;
            
            m_bDataReturned = true;
        }

        ///////////////////////////////
        private void TextBoxEndOfUse()
        //////////////////////////////
        {
            m_tbEdit.Text = "";
            m_tbEdit.Visible = false;

            if (m_bGraphRedrawn == false)
            {
                EventArgs e = new EventArgs();
                if (NeedARedraw != null)
                    NeedARedraw(this, e);
                m_bGraphRedrawn = true;
            }
        }

        /////////////////////////////////////////
        protected override void OnDrawColumnHeader(DrawListViewColumnHeaderEventArgs e)
        /////////////////////////////////////////
        {
            e.DrawBackground();

            Font font = e.Font;
            
            // The header text is drawn by DrawHeaderText in the channel's colour; the base call
            // comes after.
            DrawHeaderText(e.Graphics, e.Header.Text , e.Bounds, font, e.Header.Index, e.Header.TextAlign);
            base.OnDrawColumnHeader(e);
        }

        //////////////////////////////////////
        protected override void OnDrawItem(DrawListViewItemEventArgs e)
        /////////////////////////////////////
        {
            // The background is painted per row here, and the text of all columns is drawn in
            // OnDrawSubItem.
            DrawItemBackground(e.Graphics, e.ItemIndex, e.Bounds);
            base.OnDrawItem(e);
        }

        /////////////////////////////////////////
        protected override void OnDrawSubItem(DrawListViewSubItemEventArgs e)
        /////////////////////////////////////////
        {
            // DrawItemText draws the whole row each time it is called, working out each column's
            // position itself from the column widths.
            DrawItemText(e.Graphics, e.ItemIndex, e.Bounds);

            base.OnDrawSubItem(e);
        }

        /// <summary>
        /// Text colour chosen by DrawItemBackground for the current row and used by DrawItemText
        /// after it.
        /// </summary>
        private Color m_colText;

        ///////////////////////////////////////////////////////
        private void DrawHeaderText(Graphics g, string str, Rectangle rectBounds, Font font, int nIndex, HorizontalAlignment ha)
        //////////////////////////////////////////////////////
        {
            TextFormatFlags tff = TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter;

            if (RTLHelp.RTL)
                tff |= TextFormatFlags.RightToLeft;

            Color col;

            // Left alignment adds no flag because the default TextFormatFlags are left-aligned.
            switch (ha)
            {
                case HorizontalAlignment.Center: tff |= TextFormatFlags.HorizontalCenter; break;
                case HorizontalAlignment.Right: tff |= TextFormatFlags.Right; break;
            }

            // Headers 1 to NumChannels take their channel's colour; the index and comment headers
            // are black.
            if ((nIndex >= 1) && (nIndex <= DS.NumChannels))
            {///It is a channel
                col = DS.GetChannelColour(nIndex - 1);
            }
            else
                col = Color.Black;

            TextRenderer.DrawText(g, str, font, rectBounds, col, tff);
           
        }

        //////////////////////////////////////////////////////////////////
        private void DrawItemBackground(Graphics g, int nItemIndex, Rectangle rectInitialBounds)
        /////////////////////////////////////////////////////////////////
        {
            Brush back;
            // The difference reference row is drawn white on black and takes priority over
            // selection; other rows use the system highlight or window colours based on
            // DS.abSelections.
            if (DS.nAnalysisMode == DS.AnalysisModeType.Difference && nItemIndex == DS.nDifferenceIndex)
            {
                back = Brushes.Black;
                m_colText = Color.White;
            }
            else if (DS.abSelections[nItemIndex]) 
            {
                back = SystemBrushes.Highlight;
                m_colText = SystemColors.HighlightText;
            }
            else
            {
                back = SystemBrushes.Window;
                m_colText = SystemColors.WindowText;
            }

            Rectangle rect;
            if (RTLHelp.RTL == false)
                rect = rectInitialBounds;
            else
                rect = new Rectangle(Width - rectInitialBounds.Width, rectInitialBounds.Y, rectInitialBounds.Width, rectInitialBounds.Height);
            
            g.FillRectangle(back, rect);
        }

        ///////////////////////////////////////////////////////////
        private void DrawItemText(Graphics g, int nItemIndex, Rectangle rectInitialBounds)
        ///////////////////////////////////////////////////////////
        {
            string str;
            int nColumn = 0;
            Rectangle rect = rectInitialBounds;
            int nBX = rect.X;
            TextFormatFlags tff = TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter;
            if (RTLHelp.RTL)
                tff |= TextFormatFlags.RightToLeft;
            // Each cell's text is inset by about one space width on both sides; a 3.4 px space
            // gives (int)3.9+1 = 4, so the text area is 8 px narrower.
            int nSubW = (int)(g.MeasureString(" ", Font).Width + 0.5f) + 1;// Sub for "spaces" for the single line alignments

            // Reading mode numbers rows from 1; continuous mode computes the time as row index
            // times the interval; otherwise the row's stored timestamp is used.
            if (DS.nGraphAxis == DS.GraphAxisType.Reading)
                str = (nItemIndex + 1).ToString();
            else
            {
                if (DS.nDataMode == DS.DataModeType.Continuous)
                    str = DS.TimeString(new TimeSpan(nItemIndex * DS.tsInterval.Ticks));
                else
                    str = DS.TimeString(DS.atsTimeStamps[nItemIndex]);
            }

            rect.X = nBX;
            rect.Width = Columns[nColumn++].Width;
            nBX += rect.Width;
            Rectangle r = rect;
            r.Inflate(-nSubW, 0);
            TextRenderer.DrawText(g, str, Font, r, m_colText, tff);
            

            // For the data numbers
            for (int i = 0; i < DS.NumChannels; i++)
            {
                // A hidden channel only advances the column counter; its width is zero, so nBX
                // stays where it is.
                if (m_abVisible[i] == false)
                    nColumn++;
                else
                {
                    // Retrive current selection data
                    float fData;
                    // Channels shorter than the row count give NaN, and therefore a blank cell,
                    // for rows past their data.
                    if (nItemIndex < ((ChannelInfo)DS.alChannelInfo[i]).nDataSize)
                        fData = DS.GetChannelData(i, nItemIndex);
                    else
                        fData = float.NaN;

                    if (!float.IsNaN(fData))
                        str = DS.fToS(fData, DS.GetChannelDecimals(i));
                    else
                        str = "";

                    rect.X = nBX;
                    rect.Width = Columns[nColumn++].Width;
                    nBX += rect.Width;
                    r = rect;
                    r.Inflate(-nSubW, 0);

                    // Numbers are right-aligned within the inset area; the time and comment text
                    // use the default left alignment.
                    TextRenderer.DrawText(g, str, Font, r, m_colText, tff | TextFormatFlags.Right);
                }
            }

            rect.X = nBX;
            rect.Width = Columns[nColumn++].Width;
            nBX += rect.Width;
            // The last column shows the comment stored at this row index.
            str = DS.astrComments[nItemIndex];
            r = rect;
            r.Inflate(-nSubW, 0);
            TextRenderer.DrawText(g, str, Font, r, m_colText, tff);
          
        }

        ///////////////////////////////////////////////////////////////////////////
        public void GetSaveStringArray(out string[] astr)
        ///////////////////////////////////////////////////////////////////////////
        {
            ArrayList alstr = new ArrayList();
            StringBuilder sb = new StringBuilder();
            sb.Length = 0;
            sb.AppendFormat(CultureInfo.InvariantCulture, "TableParam=Visibility,{0}", m_abVisible.Length);
            for (int i = 0; i < m_abVisible.Length; i++)
            {
                if (m_abVisible[i] == true)
                    sb.Append(",1");
                else
                    sb.Append(",0");
            }
            alstr.Add(sb.ToString());

            astr = (string[])alstr.ToArray(typeof(string));
        }
        ////////////////////////////////////////////////////////////////////////////
        public void SetLoadString(string[] strP)
        ////////////////////////////////////////////////////////////////////////////
        {
            // Expects the same layout that GetSaveStringArray writes after its "TableParam="
            // prefix, matched without regard to case; any other parameter name is ignored.
            // Example: "Visibility","3","1","0","1" gives [true,false,true].
            if (string.Compare(strP[0], "Visibility", true) == 0)
            {
                int nNumberTrue = int.Parse(strP[1], CultureInfo.InvariantCulture);
                m_abLoadVisible = new bool[nNumberTrue];
                for (int i = 0; i < nNumberTrue; i++)
                {
                    int n = int.Parse(strP[2 + i], CultureInfo.InvariantCulture);
                    // Any value above zero counts as visible; zero and negative values count as
                    // hidden.
                    if (n > 0)
                        m_abLoadVisible[i] = true;
                    else
                        m_abLoadVisible[i] = false;
                }
            }
        }
        ///////////////////////////////////////////////////////////////////////
        public void PostOpen()
        //////////////////////////////////////////////////////////////////////
        {
            if (m_abVisible != null && m_abLoadVisible != null)
            {
                int nMin = Math.Min(m_abVisible.Length, m_abLoadVisible.Length);
                for (int i = 0; i < nMin; i++)
                    m_abVisible[i] = m_abLoadVisible[i];

                for (int i = 0; i < m_abVisible.Length; i++)
                {
                    if (m_abVisible[i] == false)
                        Columns[i + 1].Width = 0;
                }
            }
        }

        /// <summary>
        /// Set to true only when a double-click opened the cell editor, and false otherwise.
        /// </summary>
        public bool m_bDoubleClickHandled;
    }
}
