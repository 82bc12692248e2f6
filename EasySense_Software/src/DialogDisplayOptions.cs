/*
 * Holds the settings as public fields that the caller fills before ShowDialog and reads back after
 * OK, while SetDetails supplies the per-channel names, colours, ranges and decimal places. The
 * constructor builds all six tab pages, but OnLoad adds only the ones for the chosen use, copies
 * the fields into the controls and fills the channel grid and colour list. Grid edits and Reset
 * write straight into OverrideData and rebuild the grid. Colour picks go into a private copy that
 * GetDetails returns. OnClosing copies the other controls back into the fields only when the
 * result is OK.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using JalreNex;

namespace EasySense_Software
{
	/// <summary>
	/// The display options of the graph and meters modes, one tab per subject. The meters only
	/// have channel and display options. On the channel tab a name, minimum or maximum left empty
	/// (or put back with Reset) means the sensor's own, written back as null or NaN in
	/// OverrideData; ChannelChanged tells whether anything there changed.
	/// </summary>
	public class DialogDisplayOptions : MIRORIA_Dialog
	{
		public enum DialogueUse { Graph, Meters }
		public enum InitialScreen { ChannelOptions, DisplayOptions, GraphOptions, Grid, NumberOfGraphs, XAxisSettings }

		/// <summary>
		/// These fields are both input and output. OnLoad clamps them into the controls' ranges
		/// without changing them, and OnClosing writes them back only on OK, so after Cancel they
		/// keep the caller's values, apart from OverrideData and ChannelChanged.
		/// </summary>
		public int NumberOfGraphs;
		public int GraphLine;				// 0 line, 1 bar
		public int GraphLineThickness;
		public int GraphCrossSize;
		public int GraphAxis;				// 0 time, 1 reading, 2 sensor
		public DS.GraphGridType GraphGrid;
		public bool LimitXToReading;
		public bool ShowDecimals;
		public bool ChannelChanged;
		/// <summary>
		/// Indexed like the names given to SetDetails and edited in place while the dialog is open.
		/// It may be shorter than the channel list, in which case the extra rows show the sensor
		/// values and edits to them are not stored.
		/// </summary>
		public DS.OverrideData[] OverrideData;
		public InitialScreen Screen;

		private DialogueUse m_nUse;
		private string[] m_astrNames;
		private Color[] m_aColours;
		private float[] m_afMin;
		private float[] m_afMax;
		private int[] m_anDps;

		private TabControl m_tc;
		private TabPage[] m_atp;
		private NumericUpDown m_nudGraphs;
		private RadioButton m_rbLine, m_rbBar;
		private NumericUpDown m_nudThickness, m_nudCross;
		private RadioButton[] m_arbGrid;
		private RadioButton[] m_arbAxis;
		private DataGridView m_dgvChannels;
		private ListBox m_lbColours;
		private CheckBox m_cbDecimals;

		public DialogDisplayOptions(DialogueUse nUse)
		{
			m_nUse = nUse;
			NumberOfGraphs = 1;
			GraphGrid = DS.GraphGridType.Fine;
			Screen = InitialScreen.ChannelOptions;
			ShowDecimals = true;
			// Until SetDetails is called there are no channels, so the grid and the colour list
			// come out empty.
			m_astrNames = new string[0];

			Text = MT.LU("DLG_DOP_TITLE");
			SetFixedDialogFrame();
			ClientSize = new Size(470, 340);

			m_tc = new TabControl();
			m_tc.SetBounds(5, 5, 460, 295);
			// Indexed by InitialScreen, so Screen maps straight to a page. No page is added to the
			// tab control here; OnLoad adds the subset for m_nUse in its own order.
			m_atp = new TabPage[6];
			m_atp[(int)InitialScreen.ChannelOptions] = new TabPage(MT.LU("DLG_DOP_T4_S1"));
			m_atp[(int)InitialScreen.DisplayOptions] = new TabPage(MT.LU("DLG_DOP_T5_S1"));
			m_atp[(int)InitialScreen.GraphOptions] = new TabPage(MT.LU("DLG_DOP_T2_S1"));
			m_atp[(int)InitialScreen.Grid] = new TabPage(MT.LU("DLG_DOP_T3_S1"));
			m_atp[(int)InitialScreen.NumberOfGraphs] = new TabPage(MT.LU("DLG_DOP_T1_S1"));
			m_atp[(int)InitialScreen.XAxisSettings] = new TabPage(MT.LU("DLG_DOP_T6_S1CE"));

			// number of graphs
			AddLabel(m_atp[(int)InitialScreen.NumberOfGraphs], MT.LU("DLG_DOP_T1_S2"), 15);
			m_nudGraphs = new NumericUpDown();
			m_nudGraphs.Minimum = 1;
			m_nudGraphs.Maximum = 4;
			m_nudGraphs.SetBounds(220, 13, 60, 22);
			m_atp[(int)InitialScreen.NumberOfGraphs].Controls.Add(m_nudGraphs);

			// graph options
			TabPage tp = m_atp[(int)InitialScreen.GraphOptions];
			m_rbLine = AddRadio(tp, MT.LU("DLG_DOP_T2_S2"), 15);
			m_rbBar = AddRadio(tp, MT.LU("DLG_DOP_T2_S3"), 40);
			AddLabel(tp, MT.LU("DLG_DOP_T2_S4"), 80);
			m_nudThickness = new NumericUpDown();
			m_nudThickness.Minimum = 1;
			m_nudThickness.Maximum = 10;
			m_nudThickness.SetBounds(220, 78, 60, 22);
			AddLabel(tp, MT.LU("DLG_DOP_T2_S5"), 110);
			m_nudCross = new NumericUpDown();
			m_nudCross.Minimum = 0;
			m_nudCross.Maximum = 4;				// the marker shapes of ViewSubGraph.DrawCross
			m_nudCross.SetBounds(220, 108, 60, 22);
			tp.Controls.Add(m_nudThickness);
			tp.Controls.Add(m_nudCross);

			// grid, in DS.GraphGridType order
			m_arbGrid = new RadioButton[3];
			// Radio buttons group by container, so these three and the three axis buttons on
			// another page are checked independently.
			for (int i = 0; i < 3; i++)
				m_arbGrid[i] = AddRadio(m_atp[(int)InitialScreen.Grid], MT.LU("DLG_DOP_T3_S" + (i + 2)), 15 + 25 * i);

			// x axis: time, reading, sensor
			m_arbAxis = new RadioButton[3];
			for (int i = 0; i < 3; i++)
				m_arbAxis[i] = AddRadio(m_atp[(int)InitialScreen.XAxisSettings], MT.LU("DLG_DOP_T2_S" + (i + 6)), 15 + 25 * i);

			// channels: name, minimum, maximum, with reset
			tp = m_atp[(int)InitialScreen.ChannelOptions];
			m_dgvChannels = new DataGridView();
			m_dgvChannels.SetBounds(5, 5, 440, 220);
			m_dgvChannels.AllowUserToAddRows = false;
			m_dgvChannels.AllowUserToDeleteRows = false;
			m_dgvChannels.RowHeadersVisible = false;
			m_dgvChannels.Columns.Add("Name", MT.LU("DLG_DOP_T4_S2"));
			m_dgvChannels.Columns.Add("Min", MT.LU("DLG_DOP_T4_S3"));
			m_dgvChannels.Columns.Add("Max", MT.LU("DLG_DOP_T4_S4"));
			m_dgvChannels.Columns[0].Width = 200;
			m_dgvChannels.CellEndEdit += new DataGridViewCellEventHandler(m_dgvChannels_CellEndEdit);
			Button btnReset = new Button();
			btnReset.Text = MT.LU("DLG_DOP_T4_S5");
			btnReset.SetBounds(5, 232, 120, 25);
			btnReset.Click += new EventHandler(btnReset_Click);
			tp.Controls.Add(m_dgvChannels);
			tp.Controls.Add(btnReset);

			// display: colour per channel, decimals
			tp = m_atp[(int)InitialScreen.DisplayOptions];
			m_lbColours = new ListBox();
			m_lbColours.DrawMode = DrawMode.OwnerDrawFixed;
			m_lbColours.SetBounds(5, 5, 300, 190);
			m_lbColours.DrawItem += new DrawItemEventHandler(m_lbColours_DrawItem);
			m_lbColours.DoubleClick += new EventHandler(ChangeColour);
			Button btnColour = new Button();
			btnColour.Text = MT.LU("DLG_DOP_T5_S2");
			btnColour.SetBounds(315, 5, 130, 25);
			btnColour.Click += new EventHandler(ChangeColour);
			m_cbDecimals = new CheckBox();
			m_cbDecimals.Text = MT.LU("DLG_DOP_T5_S3");
			m_cbDecimals.SetBounds(5, 205, 300, 24);
			tp.Controls.AddRange(new Control[] { m_lbColours, btnColour, m_cbDecimals });

			Button btnOK = new Button();
			btnOK.Text = MT.LU("DLG_DOP_S1");
			btnOK.DialogResult = DialogResult.OK;
			btnOK.SetBounds(300, 307, 75, 25);
			Button btnCancel = new Button();
			btnCancel.Text = MT.LU("DLG_DOP_S2");
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.SetBounds(385, 307, 75, 25);

			Controls.AddRange(new Control[] { m_tc, btnOK, btnCancel });
			AcceptButton = btnOK;
			CancelButton = btnCancel;
			if (RTLHelp.RTL)
			{
				RightToLeft = RightToLeft.Yes;
				RightToLeftLayout = true;
			}
		}

		private static void AddLabel(Control parent, string str, int y)
		{
			Label lbl = new Label();
			lbl.Text = str;
			lbl.SetBounds(10, y + 2, 200, 20);
			parent.Controls.Add(lbl);
		}

		private static RadioButton AddRadio(Control parent, string str, int y)
		{
			RadioButton rb = new RadioButton();
			rb.Text = str;
			rb.SetBounds(10, y, 400, 22);
			parent.Controls.Add(rb);
			return rb;
		}

		public void SetDetails(string[] astrNames, Color[] aColours, float[] afMin, float[] afMax, int[] anDps)
		{
			m_astrNames = astrNames;
			// Only the colours are copied, so picks made here change only the copy that GetDetails
			// hands back. The other arrays are kept by reference and are only read.
			m_aColours = (Color[])aColours.Clone();
			m_afMin = afMin;
			m_afMax = afMax;
			m_anDps = anDps;
		}

		public void GetDetails(out Color[] aColours)
		{
			aColours = m_aColours;
		}

		protected override void OnLoad(EventArgs e)
		{
			// The graph use lists all six pages in a fixed order that differs from the
			// InitialScreen order.
			if (m_nUse == DialogueUse.Meters)
			{
				m_tc.TabPages.Add(m_atp[(int)InitialScreen.ChannelOptions]);
				m_tc.TabPages.Add(m_atp[(int)InitialScreen.DisplayOptions]);
			}
			else
			{
				foreach (InitialScreen n in new InitialScreen[] { InitialScreen.NumberOfGraphs, InitialScreen.GraphOptions,
					InitialScreen.XAxisSettings, InitialScreen.Grid, InitialScreen.ChannelOptions, InitialScreen.DisplayOptions })
					m_tc.TabPages.Add(m_atp[(int)n]);
			}
			// A requested screen whose page is not in use is ignored and the first tab stays
			// selected, for example Screen = Grid for the meters.
			if (m_tc.TabPages.Contains(m_atp[(int)Screen]))
				m_tc.SelectedTab = m_atp[(int)Screen];

			// Out-of-range fields are clamped only for display: NumberOfGraphs 0 shows 1, and
			// GraphAxis 5 selects the sensor button. The fields change only when OK writes the
			// controls back.
			m_nudGraphs.Value = Math.Max(1, Math.Min(4, NumberOfGraphs));
			m_rbLine.Checked = GraphLine == 0;
			m_rbBar.Checked = GraphLine == 1;
			m_nudThickness.Value = Math.Max(1, Math.Min(10, GraphLineThickness));
			m_nudCross.Value = Math.Max(0, Math.Min(4, GraphCrossSize));
			m_arbGrid[(int)GraphGrid].Checked = true;
			m_arbAxis[Math.Max(0, Math.Min(2, GraphAxis))].Checked = true;
			// Discrete data has no time axis to show.
			m_arbAxis[0].Enabled = !LimitXToReading;

			// When the caller passes no overrides, an array sized to the channels is created and
			// kept, so it can be read after the dialog closes.
			if (OverrideData == null)
				OverrideData = new DS.OverrideData[m_astrNames.Length];
			FillChannelGrid();
			m_lbColours.Items.Clear();
			for (int i = 0; i < m_astrNames.Length; i++)
				m_lbColours.Items.Add(ShownName(i));
			m_cbDecimals.Checked = ShowDecimals;
			// ChannelChanged starts false on each showing; only the grid edit and Reset handlers
			// set it.
			ChannelChanged = false;
			base.OnLoad(e);
		}

		private string ShownName(int i)
		{
			// OverrideData may be shorter than the channel list, so the index is checked before an
			// override name is used.
			if (i < OverrideData.Length && OverrideData[i].strName != null)
				return OverrideData[i].strName;
			return m_astrNames[i];
		}

		private string FormatValue(int i, float fValue)
		{
			// Falls back to 2 places when no count is known for the channel. For example, 3.14159
			// with 1 place shows as 3.1, using the current culture's decimal separator.
			int nDps = (m_anDps != null && i < m_anDps.Length) ? m_anDps[i] : 2;
			return fValue.ToString("F" + nDps, CultureInfo.CurrentCulture);
		}

		private void FillChannelGrid()
		{
			m_dgvChannels.Rows.Clear();
			for (int i = 0; i < m_astrNames.Length; i++)
			{
				// Shows the override when one is set and the sensor's range otherwise. For
				// example, fMin NaN over a sensor minimum of -10 shows -10.00 with 2 places.
				float fMin = (i < OverrideData.Length && !float.IsNaN(OverrideData[i].fMin)) ? OverrideData[i].fMin : m_afMin[i];
				float fMax = (i < OverrideData.Length && !float.IsNaN(OverrideData[i].fMax)) ? OverrideData[i].fMax : m_afMax[i];
				m_dgvChannels.Rows.Add(ShownName(i), FormatValue(i, fMin), FormatValue(i, fMax));
			}
		}

		private void m_dgvChannels_CellEndEdit(object sender, DataGridViewCellEventArgs e)
		{
			int i = e.RowIndex;
			// Edits on rows past the end of OverrideData are dropped: nothing is stored, and the
			// typed text stays until the grid is next rebuilt.
			if (i < 0 || i >= OverrideData.Length)
				return;
			OverrideData[i].nChannel = i;
			string str = Convert.ToString(m_dgvChannels.Rows[i].Cells[e.ColumnIndex].Value);
			if (e.ColumnIndex == 0)
			{
				// A blank name, or one equal to the sensor's own, is stored as null, and the
				// colour list entry is renamed to match.
				OverrideData[i].strName = (str.Length == 0 || str == m_astrNames[i]) ? null : str;
				m_lbColours.Items[i] = ShownName(i);
			}
			else
			{
				float f;
				float fDefault = e.ColumnIndex == 1 ? m_afMin[i] : m_afMax[i];
				// Blank, unreadable or default-equal text all become NaN, so typing the sensor's
				// own value clears the override. With a sensor maximum of 100, entering 100 stores
				// NaN.
				if (str.Trim().Length == 0 || !float.TryParse(str, NumberStyles.Float, CultureInfo.CurrentCulture, out f))
					f = float.NaN;
				else if (f == fDefault)
					f = float.NaN;
				if (e.ColumnIndex == 1)
					OverrideData[i].fMin = f;
				else
					OverrideData[i].fMax = f;
			}
			ChannelChanged = true;
			// Rebuilding reformats every cell: 2.5 on a 2-place channel reads 2.50, and a cleared
			// cell shows the sensor value again.
			FillChannelGrid();
		}

		private void btnReset_Click(object sender, EventArgs e)
		{
			if (m_dgvChannels.SelectedCells.Count == 0)
			{
				RTLHelp.RTLMessageBoxShow(MT.LU("DLG_DOP_T4_S8"));
				return;
			}
			// Only the row of the first selected cell is reset, whichever column that cell is in.
			int i = m_dgvChannels.SelectedCells[0].RowIndex;
			if (i >= OverrideData.Length)
				return;
			OverrideData[i].strName = null;
			OverrideData[i].fMin = float.NaN;
			OverrideData[i].fMax = float.NaN;
			m_lbColours.Items[i] = ShownName(i);
			ChannelChanged = true;
			FillChannelGrid();
		}

		private void m_lbColours_DrawItem(object sender, DrawItemEventArgs e)
		{
			e.DrawBackground();
			if (e.Index < 0)
				return;
			// Draws a swatch 30 pixels wide, inset by 2, and the name 40 pixels in so it clears
			// the swatch.
			using (Brush br = new SolidBrush(m_aColours[e.Index]))
				e.Graphics.FillRectangle(br, e.Bounds.Left + 2, e.Bounds.Top + 2, 30, e.Bounds.Height - 4);
			e.Graphics.DrawString(m_lbColours.Items[e.Index].ToString(), e.Font, SystemBrushes.ControlText, e.Bounds.Left + 40, e.Bounds.Top);
			e.DrawFocusRectangle();
		}

		/// <summary>
		/// Shared by the button and by a double-click on the list. With no row selected nothing
		/// happens, and cancelling the colour dialog leaves the colour unchanged.
		/// </summary>
		private void ChangeColour(object sender, EventArgs e)
		{
			int i = m_lbColours.SelectedIndex;
			if (i < 0)
				return;
			using (ColorDialog dlg = new ColorDialog())
			{
				dlg.Color = m_aColours[i];
				if (dlg.ShowDialog() == DialogResult.OK)
				{
					m_aColours[i] = dlg.Color;
					m_lbColours.Invalidate();
				}
			}
		}

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			if (DialogResult == DialogResult.OK)
			{
				// Commits a cell still in edit, so its CellEndEdit runs and OverrideData holds the
				// value before the caller reads it.
				m_dgvChannels.EndEdit();
				NumberOfGraphs = (int)m_nudGraphs.Value;
				GraphLine = m_rbBar.Checked ? 1 : 0;
				GraphLineThickness = (int)m_nudThickness.Value;
				GraphCrossSize = (int)m_nudCross.Value;
				// A group with no checked button leaves its field as it was.
				for (int i = 0; i < 3; i++)
				{
					if (m_arbGrid[i].Checked)
						GraphGrid = (DS.GraphGridType)i;
					if (m_arbAxis[i].Checked)
						GraphAxis = i;
				}
				ShowDecimals = m_cbDecimals.Checked;
			}
			base.OnClosing(e);
		}
	}
}
