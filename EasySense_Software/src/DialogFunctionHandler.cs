/*
 * A three-page wizard. Picking a function on page 1 creates a fresh instance of its class at once,
 * page 2 asks which existing channels feed it, and page 3 shows the guesses it makes. Finish
 * writes the edited page 3 values back into the function and closes with OK, and the caller then
 * takes the function from GetNewFunction. Only one page panel is visible at a time, and Next skips
 * the channel page for functions that ask no channel questions. The type map behind
 * ReturnNewFunction is built once by reflection and shared by every instance, including the
 * control-less one made by the parameterless constructor.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;
using JalreNex;

namespace EasySense_Software
{
	/// <summary>
	/// Makes a calculated channel. Page 1 chooses the function (by group, or among the general
	/// formulae, with its description),
	/// page 2 the channels it works on (its channel questions), page 3 its parameters and the
	/// name, units, range and decimal places of the new channel. It is also the factory that
	/// turns the type name saved with a function (FunctionBase.FuncList) back into its class.
	/// </summary>
	public class DialogFunctionHandler : MIRORIA_Dialog
	{
		// FuncList -> the Function_* class, found once from the classes' GetFunctionDetails.
		private static Hashtable m_htFunctionTypes;

		/// <summary>
		/// Pre or post logging; it filters the offered functions and is passed to each function
		/// created.
		/// </summary>
		private FunctionBase.FunctionTime m_nFt;
		private string[] m_astrNames;
		private string[] m_astrUnits;
		private float[] m_afMins;
		private float[] m_afMaxs;
		private int[] m_anDps;
		private ArrayList m_alDetails;		// FunctionDetails offered, in list order
		private FunctionBase m_func;

		/// <summary>
		/// Three panels with the same bounds, one per page; ShowPage makes exactly one of them
		/// visible.
		/// </summary>
		private Panel[] m_apnl;
		private int m_nPage;
		private Button m_btnBack, m_btnNext, m_btnFinish;
		private ComboBox m_cbGroup;
		private ListBox m_lbFunctions;
		private Label m_lblDescription;
		private Label[] m_alblChannel;
		private ComboBox[] m_acbChannel;
		private Label[] m_alblParam;
		private TextBox[] m_atbParam;
		private TextBox m_tbName, m_tbUnits, m_tbMin, m_tbMax;
		private NumericUpDown m_nudDps;
		private CheckBox m_cbAuto;

		private const int MAX_CHANNELS = 3;
		private const int MAX_PARAMS = 3;

		/// <summary>Only the factory (ReturnNewFunction).</summary>
		public DialogFunctionHandler()
		{
			m_nFt = FunctionBase.FunctionTime.Pre;
		}

		public DialogFunctionHandler(FunctionBase.FunctionTime nFt, string[] astrNames, string[] astrUnits, float[] afMins, float[] afMaxs, int[] anDps)
		{
			m_nFt = nFt;
			m_astrNames = astrNames;
			m_astrUnits = astrUnits;
			m_afMins = afMins;
			m_afMaxs = afMaxs;
			m_anDps = anDps;

			Text = MT.LU(nFt == FunctionBase.FunctionTime.Pre ? "DLG_FH_TITLE1" : "DLG_FH_TITLE2");
			SetFixedDialogFrame();
			ClientSize = new Size(460, 330);

			m_apnl = new Panel[3];
			for (int i = 0; i < 3; i++)
			{
				m_apnl[i] = new Panel();
				m_apnl[i].SetBounds(0, 0, 460, 290);
				m_apnl[i].Visible = false;
				Controls.Add(m_apnl[i]);
			}

			// page 1
			AddLabel(m_apnl[0], MT.LU("DLG_FH_G1_S1"), 10, 12, 120);
			m_cbGroup = new ComboBox();
			m_cbGroup.DropDownStyle = ComboBoxStyle.DropDownList;
			m_cbGroup.SetBounds(140, 10, 310, 22);
			// Changing the group refills the function list, which in turn selects and creates the
			// first function of that group.
			m_cbGroup.SelectedIndexChanged += new EventHandler(delegate (object s, EventArgs e) { FillFunctionList(); });
			m_lbFunctions = new ListBox();
			m_lbFunctions.SetBounds(140, 40, 310, 130);
			m_lbFunctions.SelectedIndexChanged += new EventHandler(m_lbFunctions_SelectedIndexChanged);
			AddLabel(m_apnl[0], MT.LU("DLG_FH_G1_S3"), 10, 178, 120);
			m_lblDescription = new Label();
			m_lblDescription.SetBounds(140, 178, 310, 105);
			m_apnl[0].Controls.AddRange(new Control[] { m_cbGroup, m_lbFunctions, m_lblDescription });

			// page 2
			AddLabel(m_apnl[1], MT.LU("DLG_FH_G2_S1"), 10, 10, 440);
			m_alblChannel = new Label[MAX_CHANNELS];
			m_acbChannel = new ComboBox[MAX_CHANNELS];
			for (int i = 0; i < MAX_CHANNELS; i++)
			{
				m_alblChannel[i] = AddLabel(m_apnl[1], "", 10, 47 + 35 * i, 200);
				m_acbChannel[i] = new ComboBox();
				m_acbChannel[i].DropDownStyle = ComboBoxStyle.DropDownList;
				m_acbChannel[i].SetBounds(220, 45 + 35 * i, 230, 22);
				m_acbChannel[i].Items.AddRange(astrNames);
				// Each box starts on its own channel where there are enough channels; with two
				// channels, the three boxes start on channels 0, 1 and 1.
				if (astrNames.Length > 0)
					m_acbChannel[i].SelectedIndex = Math.Min(i, astrNames.Length - 1);
				m_apnl[1].Controls.Add(m_acbChannel[i]);
			}

			// page 3
			m_alblParam = new Label[MAX_PARAMS];
			m_atbParam = new TextBox[MAX_PARAMS];
			for (int i = 0; i < MAX_PARAMS; i++)
			{
				m_alblParam[i] = AddLabel(m_apnl[2], "", 10, 12 + 28 * i, 240);
				m_atbParam[i] = AddText(m_apnl[2], 260, 10 + 28 * i);
			}
			AddLabel(m_apnl[2], MT.LU("DLG_FH_G3_S1"), 10, 102, 240);
			m_tbName = AddText(m_apnl[2], 260, 100);
			AddLabel(m_apnl[2], MT.LU("DLG_FH_G3_S2"), 10, 130, 240);
			m_tbUnits = AddText(m_apnl[2], 260, 128);
			AddLabel(m_apnl[2], MT.LU("DLG_FH_G3_S3"), 10, 158, 240);
			m_tbMin = AddText(m_apnl[2], 260, 156);
			AddLabel(m_apnl[2], MT.LU("DLG_FH_G3_S4"), 10, 186, 240);
			m_tbMax = AddText(m_apnl[2], 260, 184);
			AddLabel(m_apnl[2], MT.LU("DLG_FH_G3_S5"), 10, 214, 240);
			m_nudDps = new NumericUpDown();
			m_nudDps.Minimum = 0;
			m_nudDps.Maximum = 6;
			m_nudDps.SetBounds(260, 212, 60, 22);
			m_cbAuto = new CheckBox();
			m_cbAuto.Text = MT.LU("DLG_FH_G3_S6");
			m_cbAuto.SetBounds(10, 245, 440, 22);
			// An automatic range disables the minimum and maximum boxes, but Finish still parses
			// both.
			m_cbAuto.CheckedChanged += new EventHandler(delegate (object s, EventArgs e) { m_tbMin.Enabled = m_tbMax.Enabled = !m_cbAuto.Checked; });
			m_apnl[2].Controls.AddRange(new Control[] { m_nudDps, m_cbAuto });

			m_btnBack = AddButton(MT.LU("DLG_FH_S1"), 115, new EventHandler(m_btnBack_Click));
			m_btnNext = AddButton(MT.LU("DLG_FH_S2"), 200, new EventHandler(m_btnNext_Click));
			m_btnFinish = AddButton(MT.LU("DLG_FH_S3"), 285, new EventHandler(m_btnFinish_Click));
			Button btnCancel = AddButton(MT.LU("DLG_FH_S4"), 370, null);
			btnCancel.DialogResult = DialogResult.Cancel;
			CancelButton = btnCancel;
			if (RTLHelp.RTL)
				RightToLeft = RightToLeft.Yes;
		}

		#region factory

		private static Hashtable FunctionTypes
		{
			get
			{
				// Built on first use and cached: each non-abstract FunctionBase subclass in the
				// same assembly that has a public static parameterless GetFunctionDetails is keyed
				// by the function type it reports.
				if (m_htFunctionTypes == null)
				{
					Hashtable ht = new Hashtable();
					foreach (Type t in typeof(FunctionBase).Assembly.GetTypes())
					{
						if (!t.IsSubclassOf(typeof(FunctionBase)) || t.IsAbstract)
							continue;
						MethodInfo mi = t.GetMethod("GetFunctionDetails", BindingFlags.Public | BindingFlags.Static, null, Type.EmptyTypes, null);
						if (mi == null)
							continue;
						FunctionBase.FunctionDetails fd = (FunctionBase.FunctionDetails)mi.Invoke(null, null);
						// If two classes report the same type, the one found last is kept.
						ht[fd.m_nFuncType] = t;
					}
					m_htFunctionTypes = ht;
				}
				return m_htFunctionTypes;
			}
		}

		private static FunctionBase.FunctionDetails GetDetails(Type t)
		{
			MethodInfo mi = t.GetMethod("GetFunctionDetails", BindingFlags.Public | BindingFlags.Static, null, Type.EmptyTypes, null);
			return (FunctionBase.FunctionDetails)mi.Invoke(null, null);
		}

		/// <summary>A new function of the type saved as strID (a FunctionBase.FuncList name).</summary>
		public FunctionBase ReturnNewFunction(string strID)
		{
			// Case-insensitive and trimmed. A name outside FuncList makes Enum.Parse throw
			// ArgumentException, and a listed name with no class throws just below.
			FunctionBase.FuncList nType = (FunctionBase.FuncList)Enum.Parse(typeof(FunctionBase.FuncList), strID.Trim(), true);
			Type t = (Type)FunctionTypes[nType];
			if (t == null)
				throw new ArgumentException("Unknown function " + strID);
			FunctionBase fn = (FunctionBase)Activator.CreateInstance(t);
			fn.SetFunctionTime(m_nFt, nType);
			return fn;
		}

		/// <summary>
		/// Null until a function is picked; after OK it is the one that page 3's values were
		/// written into.
		/// </summary>
		public FunctionBase GetNewFunction()
		{
			return m_func;
		}

		#endregion

		#region layout helpers

		private static Label AddLabel(Control parent, string str, int x, int y, int w)
		{
			Label lbl = new Label();
			lbl.Text = str;
			lbl.SetBounds(x, y, w, 20);
			parent.Controls.Add(lbl);
			return lbl;
		}

		private static TextBox AddText(Control parent, int x, int y)
		{
			TextBox tb = new TextBox();
			tb.SetBounds(x, y, 190, 22);
			parent.Controls.Add(tb);
			return tb;
		}

		private Button AddButton(string str, int x, EventHandler eh)
		{
			Button btn = new Button();
			btn.Text = str;
			btn.SetBounds(x, 298, 80, 25);
			if (eh != null)
				btn.Click += eh;
			Controls.Add(btn);
			return btn;
		}

		#endregion

		#region page 1

		protected override void OnLoad(EventArgs e)
		{
			// the functions for this time (pre or post logging); the snapshot-only ones only
			// in snapshot mode
			m_alDetails = new ArrayList();
			ArrayList alGroups = new ArrayList();
			// Enum.GetValues order decides the list order, and groups appear in the order their
			// first function is met.
			foreach (FunctionBase.FuncList n in Enum.GetValues(typeof(FunctionBase.FuncList)))
			{
				Type t = (Type)FunctionTypes[n];
				if (t == null)
					continue;
				FunctionBase.FunctionDetails fd = GetDetails(t);
				bool bTime = m_nFt == FunctionBase.FunctionTime.Pre ? fd.m_bPre : fd.m_bPost;
				if (!bTime || (fd.m_bSnapshotOnly && DS.nProgMode != DS.ProgramModeType.Graph_Snapshot))
					continue;
				m_alDetails.Add(fd);
				if (!alGroups.Contains(GroupName(fd)))
					alGroups.Add(GroupName(fd));
			}
			m_cbGroup.Items.Clear();
			foreach (string str in alGroups)
				m_cbGroup.Items.Add(str);
			if (m_cbGroup.Items.Count > 0)
				m_cbGroup.SelectedIndex = 0;
			ShowPage(0);
			base.OnLoad(e);
		}

		/// <summary>
		/// Parallel to the function list box: item n there is entry n here, so a selected index
		/// leads back to its details.
		/// </summary>
		private ArrayList m_alShown = new ArrayList();

		/// <summary>The preset functions come in their groups; the general formulae have none
		/// and are listed together.</summary>
		private static string GroupName(FunctionBase.FunctionDetails fd)
		{
			if (fd.m_bPresetGroup && fd.m_strGroupName != null)
				return fd.m_strGroupName;
			return MT.LU("DLG_FH_G1_S2");
		}

		private void FillFunctionList()
		{
			m_lbFunctions.Items.Clear();
			m_alShown.Clear();
			string strGroup = (string)m_cbGroup.SelectedItem;
			foreach (FunctionBase.FunctionDetails fd in m_alDetails)
			{
				if (GroupName(fd) != strGroup)
					continue;
				m_alShown.Add(fd);
				m_lbFunctions.Items.Add(fd.m_strName);
			}
			if (m_lbFunctions.Items.Count > 0)
				m_lbFunctions.SelectedIndex = 0;
		}

		private void m_lbFunctions_SelectedIndexChanged(object sender, EventArgs e)
		{
			int n = m_lbFunctions.SelectedIndex;
			if (n < 0)
			{
				m_lblDescription.Text = "";
				return;
			}
			FunctionBase.FunctionDetails fd = (FunctionBase.FunctionDetails)m_alShown[n];
			m_lblDescription.Text = fd.m_astrDescription == null ? "" : string.Join("\n", fd.m_astrDescription);
			// Each selection makes a new instance, so anything set on the previous one is dropped,
			// and page 2 is relabelled for the new function's questions straight away.
			m_func = ReturnNewFunction(fd.m_nFuncType.ToString());
			PreparePage2();
		}

		#endregion

		#region pages 2 and 3

		private int NumQuestions
		{
			get
			{
				// Asked of the function each time; no function, or a null question list, counts as
				// zero.
				string[] astr = m_func == null ? null : m_func.GetChannelQuestions();
				return astr == null ? 0 : astr.Length;
			}
		}

		private void PreparePage2()
		{
			string[] astrQuestions = m_func.GetChannelQuestions();
			for (int i = 0; i < MAX_CHANNELS; i++)
			{
				// Only the first MAX_CHANNELS questions get a row. Unused rows are hidden but keep
				// their selection.
				bool bUsed = astrQuestions != null && i < astrQuestions.Length;
				m_alblChannel[i].Visible = bUsed;
				m_acbChannel[i].Visible = bUsed;
				if (bUsed)
					m_alblChannel[i].Text = astrQuestions[i];
			}
		}

		/// <summary>Hands the chosen channels to the function and fills page 3 from its guesses.</summary>
		private void PreparePage3()
		{
			int nQ = NumQuestions;
			int[] an = new int[nQ];
			string[] astrN = new string[nQ];
			string[] astrU = new string[nQ];
			float[] afMin = new float[nQ];
			float[] afMax = new float[nQ];
			int[] anDps = new int[nQ];
			for (int i = 0; i < nQ; i++)
			{
				// A box with nothing selected counts as channel 0.
				int c = Math.Max(0, m_acbChannel[i].SelectedIndex);
				an[i] = c;
				astrN[i] = m_astrNames[c];
				astrU[i] = m_astrUnits[c];
				afMin[i] = m_afMins[c];
				afMax[i] = m_afMaxs[c];
				anDps[i] = m_anDps[c];
			}
			// The channels are handed over before any guess is asked for. Page 3 is refilled from
			// scratch on every visit, so values typed there earlier are replaced.
			m_func.SetSelectedChannels(an, astrN, astrU, afMin, afMax, anDps);

			string[] astrParams = null;
			float[] afParams = null;
			// A function whose GetParameterGuess is the base one is not asked, which leaves every
			// parameter row hidden.
			if (HasParameters())
				m_func.GetParameterGuess(out astrParams, out afParams);
			for (int i = 0; i < MAX_PARAMS; i++)
			{
				// At most MAX_PARAMS guesses get a row; any beyond that are neither shown nor read
				// back by Finish.
				bool bUsed = astrParams != null && i < astrParams.Length;
				m_alblParam[i].Visible = bUsed;
				m_atbParam[i].Visible = bUsed;
				if (bUsed)
				{
					m_alblParam[i].Text = astrParams[i];
					m_atbParam[i].Text = afParams[i].ToString(CultureInfo.CurrentCulture);
				}
			}

			string strName, strUnit;
			float fMin, fMax;
			int nNdp;
			bool bAuto;
			m_func.GetNameAndUnitGuess(out strName, out strUnit, out fMin, out fMax, out nNdp, out bAuto);
			m_tbName.Text = strName;
			m_tbUnits.Text = strUnit;
			m_tbMin.Text = fMin.ToString(CultureInfo.CurrentCulture);
			m_tbMax.Text = fMax.ToString(CultureInfo.CurrentCulture);
			// Clamped to the box's range of 0 to 6, so a guess of 8 shows 6.
			m_nudDps.Value = Math.Max(0, Math.Min(6, nNdp));
			m_cbAuto.Checked = bAuto;
		}

		/// <summary>Whether the function overrides GetParameterGuess (the base one only complains).</summary>
		private bool HasParameters()
		{
			MethodInfo mi = m_func.GetType().GetMethod("GetParameterGuess");
			// GetMethod finds the most derived public GetParameterGuess, whose declaring type is
			// FunctionBase only when no class below it overrides the method.
			return mi != null && mi.DeclaringType != typeof(FunctionBase);
		}

		#endregion

		#region navigation

		private void ShowPage(int nPage)
		{
			m_nPage = nPage;
			for (int i = 0; i < m_apnl.Length; i++)
				m_apnl[i].Visible = i == nPage;
			m_btnBack.Enabled = nPage > 0;
			m_btnNext.Enabled = nPage < 2;
			m_btnFinish.Enabled = nPage == 2;
			// Enter means Next on the first two pages and Finish on the last.
			AcceptButton = nPage < 2 ? m_btnNext : m_btnFinish;
		}

		private void m_btnBack_Click(object sender, EventArgs e)
		{
			int n = m_nPage - 1;
			// Back from page 3 skips the channel page when the function asks no channel questions,
			// as Next did on the way in.
			if (n == 1 && NumQuestions == 0)
				n = 0;
			if (n >= 0)
				ShowPage(n);
		}

		private void m_btnNext_Click(object sender, EventArgs e)
		{
			if (m_nPage == 0)
			{
				// Nothing happens until a list selection has created a function.
				if (m_func == null)
					return;
				if (NumQuestions == 0)
				{
					PreparePage3();
					ShowPage(2);
				}
				else
					ShowPage(1);
			}
			else if (m_nPage == 1)
			{
				PreparePage3();
				ShowPage(2);
			}
		}

		private static bool ReadFloat(TextBox tb, out float f)
		{
			// Parses in the current culture, as the boxes were filled. On failure the message is
			// shown and the box gets focus so the value can be corrected.
			if (float.TryParse(tb.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out f))
				return true;
			RTLHelp.RTLMessageBoxShow(MT.LU("DLG_FH_G3_S7"));
			tb.Focus();
			return false;
		}

		private void m_btnFinish_Click(object sender, EventArgs e)
		{
			ArrayList alParams = new ArrayList();
			for (int i = 0; i < MAX_PARAMS; i++)
			{
				// Visible boxes are read in order, so the parameters keep the order of the
				// guesses. The first unreadable one stops Finish and leaves the dialog open.
				if (!m_atbParam[i].Visible)
					continue;
				float f;
				if (!ReadFloat(m_atbParam[i], out f))
					return;
				alParams.Add(f);
			}
			float fMin, fMax;
			if (!ReadFloat(m_tbMin, out fMin) || !ReadFloat(m_tbMax, out fMax))
				return;

			// A function with no parameters gets null rather than an empty array.
			m_func.SetFinalParameters(alParams.Count == 0 ? null : (float[])alParams.ToArray(typeof(float)));
			m_func.SetFinalDetails(m_tbName.Text, m_tbUnits.Text, fMin, fMax, (int)m_nudDps.Value, m_cbAuto.Checked);
			// Setting the result closes the modal dialog; nothing from page 3 is written into the
			// function before this point.
			DialogResult = DialogResult.OK;
		}

		#endregion
	}
}
