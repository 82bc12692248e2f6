/*
 * Builds, in code, a fixed-width panel of buttons and drop-down lists for a scope view and turns
 * the user's clicks and selections into events that carry no value. The constructor lays the
 * controls out top to bottom with a running y, some on the panel and the rest inside a trigger
 * group box. Listeners read values back through the enum-typed properties, whose order must match
 * the lists' item order. They push display text and button states in through the Set methods. The
 * shared flag m_bSetting silences events while code, rather than the user, changes a selection.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using JalreNex;

namespace EasySense_Software
{
	/// <summary>
	/// The oscilloscope panel beside the graph: interval (and the duration it gives), trigger mode,
	/// edge, channel and level, and the pre-trigger position. Each control raises its event; the
	/// scope mode reads the new value through the properties.
	/// </summary>
	public class ViewScopeControls : UserControl
	{
		/// <summary>
		/// The members are cast to and from m_cbMode's SelectedIndex, so their order must match the
		/// three items added to that list: Auto is index 0 and SingleShot index 2.
		/// </summary>
		public enum TriggerModeType { Auto, Normal, SingleShot }
		/// <summary>
		/// Index order matches the literal items "0%" to "100%" added to m_cbPreTrigger, so N50PC
		/// is index 2 and shows "50%".
		/// </summary>
		public enum PreTriggerPositionType { N0PC, N25PC, N50PC, N75PC, N100PC }
		public enum TriggerEdgeType { Positive, Negative }

		/// <summary>
		/// The interval and level events carry no value, and a click changes no label here; the
		/// labels change only when the matching Set...String method is called.
		/// </summary>
		public event EventHandler IntervalPlus;
		public event EventHandler IntervalMinus;
		public event EventHandler TriggerLevelPlus;
		public event EventHandler TriggerLevelMinus;
		public event EventHandler TriggerModeChanged;
		public event EventHandler TriggerEdgeChanged;
		public event EventHandler TriggerChannelChanged;
		public event EventHandler PreTriggerChanged;

		private Label m_lblInterval;
		private Label m_lblDuration;
		private Button m_btnIntervalPlus;
		private Button m_btnIntervalMinus;
		private GroupBox m_gbTrigger;
		private ComboBox m_cbMode;
		private ComboBox m_cbEdge;
		private ComboBox m_cbChannel;
		private Label m_lblLevel;
		private Button m_btnLevelPlus;
		private Button m_btnLevelMinus;
		private Label m_lblPreTrigger;
		private ComboBox m_cbPreTrigger;
		// Set while the code changes a control, so only the user's changes raise events.
		private bool m_bSetting;

		public ViewScopeControls()
		{
			Width = 170;
			BackColor = SystemColors.Control;
			// Running top edge for controls placed directly on the panel: the interval label sits
			// at 8, its buttons at 28, the duration label at 60, and the trigger group starts at
			// 80.
			int y = 8;

			// The interval, duration and level strings come from the scope mode with their names.
			m_lblInterval = NewLabel("", ref y);
			m_btnIntervalMinus = NewButton("-", 10, y, new EventHandler(delegate (object s, EventArgs e) { Raise(IntervalMinus); }));
			m_btnIntervalPlus = NewButton("+", 85, y, new EventHandler(delegate (object s, EventArgs e) { Raise(IntervalPlus); }));
			y += 32;
			m_lblDuration = NewLabel("", ref y);

			m_gbTrigger = new GroupBox();
			m_gbTrigger.Text = MT.LU("SCOPEC_S10");
			m_gbTrigger.SetBounds(5, y, 160, 264);
			Controls.Add(m_gbTrigger);

			// Top edge inside the group box: mode list at 38, edge list at 86, channel list at
			// 134, level label at 162, level buttons at 182, and a pre-trigger list that ends at
			// 256, within the group's 264 height.
			int gy = 18;
			m_cbMode = NewCombo(m_gbTrigger, MT.LU("SCOPEC_S11"), ref gy, new string[] { MT.LU("SCOPEC_S12"), MT.LU("SCOPEC_S13"), MT.LU("SCOPEC_S14") });
			m_cbMode.SelectedIndexChanged += new EventHandler(delegate (object s, EventArgs e) { Raise(TriggerModeChanged); });
			m_cbEdge = NewCombo(m_gbTrigger, MT.LU("SCOPEC_S15"), ref gy, new string[] { MT.LU("SCOPEC_S16"), MT.LU("SCOPEC_S17") });
			m_cbEdge.SelectedIndexChanged += new EventHandler(delegate (object s, EventArgs e) { Raise(TriggerEdgeChanged); });
			m_cbChannel = NewCombo(m_gbTrigger, MT.LU("SCOPEC_S18"), ref gy, new string[0]);
			m_cbChannel.SelectedIndexChanged += new EventHandler(delegate (object s, EventArgs e) { Raise(TriggerChannelChanged); });

			m_lblLevel = new Label();
			m_lblLevel.SetBounds(5, gy, 150, 18);
			m_gbTrigger.Controls.Add(m_lblLevel);
			gy += 20;
			m_btnLevelMinus = new Button();
			m_btnLevelMinus.Text = "-";
			m_btnLevelMinus.SetBounds(5, gy, 70, 26);
			m_btnLevelMinus.Click += new EventHandler(delegate (object s, EventArgs e) { Raise(TriggerLevelMinus); });
			m_btnLevelPlus = new Button();
			m_btnLevelPlus.Text = "+";
			m_btnLevelPlus.SetBounds(80, gy, 70, 26);
			m_btnLevelPlus.Click += new EventHandler(delegate (object s, EventArgs e) { Raise(TriggerLevelPlus); });
			m_gbTrigger.Controls.Add(m_btnLevelMinus);
			m_gbTrigger.Controls.Add(m_btnLevelPlus);
			gy += 32;

			m_lblPreTrigger = new Label();
			m_lblPreTrigger.Text = MT.LU("SCOPEC_S20");
			m_lblPreTrigger.SetBounds(5, gy, 150, 18);
			m_gbTrigger.Controls.Add(m_lblPreTrigger);
			gy += 20;
			m_cbPreTrigger = new ComboBox();
			m_cbPreTrigger.DropDownStyle = ComboBoxStyle.DropDownList;
			m_cbPreTrigger.Items.AddRange(new object[] { "0%", "25%", "50%", "75%", "100%" });
			m_cbPreTrigger.SetBounds(5, gy, 150, 22);
			m_cbPreTrigger.SelectedIndexChanged += new EventHandler(delegate (object s, EventArgs e) { Raise(PreTriggerChanged); });
			m_gbTrigger.Controls.Add(m_cbPreTrigger);

			// Defaults are chosen with events silenced, so no listener sees the initial Auto,
			// Positive and 0% as a user's change.
			m_bSetting = true;
			m_cbMode.SelectedIndex = 0;
			m_cbEdge.SelectedIndex = 0;
			m_cbPreTrigger.SelectedIndex = 0;
			m_bSetting = false;

			if (RTLHelp.RTL)
				RightToLeft = RightToLeft.Yes;
		}

		private Label NewLabel(string str, ref int y)
		{
			Label lbl = new Label();
			lbl.Text = str;
			lbl.SetBounds(10, y, 155, 18);
			Controls.Add(lbl);
			y += 20;
			return lbl;
		}

		private Button NewButton(string str, int x, int y, EventHandler eh)
		{
			Button btn = new Button();
			btn.Text = str;
			btn.SetBounds(x, y, 70, 26);
			btn.Click += eh;
			Controls.Add(btn);
			return btn;
		}

		/// <summary>
		/// Adds a label to parent with a list below it and moves y 48 pixels past both;
		/// DropDownList lets only the given items be chosen.
		/// </summary>
		private ComboBox NewCombo(Control parent, string strLabel, ref int y, string[] astrItems)
		{
			Label lbl = new Label();
			lbl.Text = strLabel;
			lbl.SetBounds(5, y, 150, 18);
			parent.Controls.Add(lbl);
			y += 20;
			ComboBox cb = new ComboBox();
			cb.DropDownStyle = ComboBoxStyle.DropDownList;
			cb.Items.AddRange(astrItems);
			cb.SetBounds(5, y, 150, 22);
			parent.Controls.Add(cb);
			y += 28;
			return cb;
		}

		private void Raise(EventHandler eh)
		{
			// Handlers get this panel as sender and no data; nothing is raised while m_bSetting is
			// set or when no one has subscribed.
			if (!m_bSetting && eh != null)
				eh(this, EventArgs.Empty);
		}

		public TriggerModeType TriggerMode
		{
			// With no selection, index -1 becomes 0, so the getter returns Auto rather than an
			// undefined enum value.
			get { return (TriggerModeType)Math.Max(0, m_cbMode.SelectedIndex); }
			// The enum's number is used directly as the list index, and the change raises no
			// TriggerModeChanged.
			set { m_bSetting = true; m_cbMode.SelectedIndex = (int)value; m_bSetting = false; }
		}

		public PreTriggerPositionType PreTriggerPosition
		{
			get { return (PreTriggerPositionType)Math.Max(0, m_cbPreTrigger.SelectedIndex); }
			set { m_bSetting = true; m_cbPreTrigger.SelectedIndex = (int)value; m_bSetting = false; }
		}

		public TriggerEdgeType TriggerEdge
		{
			get { return (TriggerEdgeType)Math.Max(0, m_cbEdge.SelectedIndex); }
			set { m_bSetting = true; m_cbEdge.SelectedIndex = (int)value; m_bSetting = false; }
		}

		public int TriggerChannel
		{
			// Returns 0 both for the first channel and for an empty or unselected list.
			get { return Math.Max(0, m_cbChannel.SelectedIndex); }
			set
			{
				// Setting the channel is a change like the user's: the mode takes the channel's
				// mid-range as the new level.
				if (value >= 0 && value < m_cbChannel.Items.Count)
					m_cbChannel.SelectedIndex = value;
			}
		}

		/// <summary>The channels that can trigger; the first is chosen.</summary>
		public void SetChannelDetails(string[] astrNames)
		{
			m_bSetting = true;
			m_cbChannel.Items.Clear();
			m_cbChannel.Items.AddRange(astrNames);
			m_bSetting = false;
			// Items.Clear leaves no selection; the first channel is selected after the flag is
			// cleared, so TriggerChannelChanged is raised once. An empty array leaves the list
			// empty and raises nothing.
			if (astrNames.Length > 0)
				m_cbChannel.SelectedIndex = 0;
		}

		public void SetIntervalString(string str)
		{
			m_lblInterval.Text = str;
		}

		public void SetDurationString(string str)
		{
			m_lblDuration.Text = str;
		}

		public void SetTriggerLevelString(string str)
		{
			m_lblLevel.Text = str;
		}

		public void SetIntervalButtonState(bool bMore, bool bLess)
		{
			m_btnIntervalPlus.Enabled = bMore;
			m_btnIntervalMinus.Enabled = bLess;
		}

		public void SetPreTriggerAvailability(bool bAvailable)
		{
			m_lblPreTrigger.Visible = bAvailable;
			m_cbPreTrigger.Visible = bAvailable;
		}

		/// <summary>The trigger settings are usable in scan mode (true) and greyed in roll mode, which does not use them.</summary>
		public void GreyTriggerOptions(bool bScan)
		{
			// Disabling the group box disables every control inside it, the level buttons and
			// pre-trigger list included, without changing their values.
			m_gbTrigger.Enabled = bScan;
		}
	}
}
