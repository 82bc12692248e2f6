using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EasySense_Software;
using JalreNex;
using TestSupport;
using Xunit;

namespace EasySenseStart.Tests
{
    /// <summary>E1, E10-E12, E19 and E22 of EasySense (002) through its main window.</summary>
    public class EasySenseStartTests
    {
        static Button HomeButton(MainFrame mf, ViewNoData.ResultType rt)
        {
            return EasySense.Descendants(mf.CentrePanel).OfType<Button>().Single(b => b.Tag is ViewNoData.ResultType && (ViewNoData.ResultType)b.Tag == rt);
        }

        static void Open(MainFrame mf, string strFile)
        {
            Assert.True((bool)EasySense.Call(mf, "GeneralOpen", strFile));
        }

        // E1: the home screen holds a button per mode the level allows; Settings > Level moves on
        // to level 1, where the scope is one of the features switched off in AppConfig.txt;
        // Settings > Toolbar keeps the icon size.
        [Fact]
        public void StartShowsTheHomeScreenAndTheLevelChangesItsButtons()
        {
            MainFrame mf = EasySense.Home();
            Assert.Equal(MT.LU("APP_TITLE"), mf.Text);
            Assert.True(HomeButton(mf, ViewNoData.ResultType.EasyLog).Visible);
            Assert.True(HomeButton(mf, ViewNoData.ResultType.Scope).Visible);
            mf.menuLevel_Click(null, EventArgs.Empty);          // level 3 -> 1
            try
            {
                Assert.Equal("0", AppDataStore.Get("Level"));
                Assert.False(HomeButton(mf, ViewNoData.ResultType.Scope).Visible);
                Assert.True(HomeButton(mf, ViewNoData.ResultType.EasyLog).Visible);
            }
            finally
            {
                mf.menuLevel_Click(null, EventArgs.Empty);
                mf.menuLevel_Click(null, EventArgs.Empty);      // back to 3
            }
            Assert.Equal("2", AppDataStore.Get("Level"));

            // Settings > Toolbar (graph modes): small icons are kept and the strip takes them
            List<string> seen = EasySense.Answer(DialogResult.OK, f => ((DialogToolBar)f).SmallToolbarIcons = true);
            mf.menuToolbarConf_Click(null, EventArgs.Empty);
            Assert.Single(seen);
            Assert.Equal("True", AppDataStore.Get("ToolBarSmallIcons"));
            Assert.Equal(new System.Drawing.Size(16, 16), mf.m_tsbHome.Owner.ImageScalingSize);
            EasySense.Answer(DialogResult.OK, f => ((DialogToolBar)f).SmallToolbarIcons = false);
            mf.menuToolbarConf_Click(null, EventArgs.Empty);

            // Capabilities: once a live mode has identified the logger (a Q5p, which keeps
            // set-ups), the home screen offers Remote.
            EasySense.Answer(DialogResult.Cancel);
            EasySense.Call(mf, "ChangeToEasyLog");
            mf = EasySense.Home();
            Assert.True(HomeButton(mf, ViewNoData.ResultType.Remote).Visible);
        }

        // E10: a .sid file opens as a graph of its channel and points.
        [Fact]
        public void SidFileOpensAsAGraph()
        {
            MainFrame mf = EasySense.Home();
            Open(mf, EasySense.Write("t.sid", EasySense.Sid));
            Assert.Equal(DS.ProgramModeType.Graph_DisplayOnly, DS.nProgMode);
            Assert.Equal(new[] { "Temp C: 20.5 21 21.5" }, EasySense.Channels());
        }

        // E10: the old formats open in their modes: a graph setup (.ssg, line 2: timebase, 0.1 s
        // for 1001 samples), meters (.ssi) and timing (.sst).
        [Fact]
        public void OldFormatsOpenInTheirModes()
        {
            MainFrame mf = EasySense.Home();
            Open(mf, EasySense.Write("old.ssg", "EasySense graph", "TTAAxxDAAAABU"));
            Assert.Equal(DS.ProgramModeType.Graph_Timebase, DS.nProgMode);
            Assert.Equal(TimeSpan.FromSeconds(0.1), DS.tsInterval);
            Assert.Equal(1000, DS.nMaxDisplayReading);

            EasySense.Home();
            Open(mf, EasySense.Write("old.ssi", "Decimals=1", "ShowMinMax=1", "Pos0Section=Dial"));
            Assert.Equal(DS.ProgramModeType.Meters, DS.nProgMode);
            Assert.True(DS.bShowDecimals);

            EasySense.Home();
            Open(mf, EasySense.Write("old.sst", "Wizard_Measure=V_atA", "Wizard_Vel_CardLength=0.25"));
            Assert.Equal(DS.ProgramModeType.Timing, DS.nProgMode);
        }

        // E11, E19: the opened data with a note saves as .ssl and opens again with the same
        // channel, values and note; a setup (.sss) keeps the header and no readings.
        [Fact]
        public void SavedDataAndNoteOpenAgain()
        {
            MainFrame mf = EasySense.Home();
            Open(mf, EasySense.Write("t.sid", EasySense.Sid));
            List<string> seen = EasySense.Answer(DialogResult.OK, f => ((DialogComment)f).Comment = "Heated from 20 C\r\nby hand, see C:\\new");
            mf.menuComment_Click(null, EventArgs.Empty);
            Assert.Equal(new[] { "DialogComment:" + MT.LU("NOTES_S1") }, seen);

            string strSsl = Path.Combine(Run.NewFolder(), "t.ssl");
            DS.bDirty = true;
            Mode_GraphBase graph = (Mode_GraphBase)EasySense.Mode(mf);
            seen = EasySense.Answer(DialogResult.OK, f => EasySense.ChooseFile(f, strSsl));
            graph.menuLocalSaveAs_Click(null, EventArgs.Empty);   // File > Save As of the graph
            Assert.Equal(new[] { "DialogForm:" + MT.LU("SAVE_S1") }, seen);
            Assert.False(DS.bDirty);
            Assert.Equal("t.ssl - " + MT.LU("APP_TITLE"), mf.Text);
            // File > Save setup: include the data? No; its title; its file
            string strSss = Path.Combine(Path.GetDirectoryName(strSsl), "t.sss");
            seen = EasySense.Answer(DialogResult.No, f => EasySense.Answer(DialogResult.OK, g =>
            {
                ((DialogEditString)g).strText = "Heating";
                EasySense.Answer(DialogResult.OK, h => EasySense.ChooseFile(h, strSss));
            }));
            graph.menuLocalWRSave_Click(null, EventArgs.Empty);
            Assert.Equal(new[] { "MessageBoxForm:" + MT.LU("SAVEWR_E1H") }, seen);

            EasySense.Home();
            Open(mf, strSsl);
            Assert.Equal(DS.ProgramModeType.Graph_DisplayOnly, DS.nProgMode);
            Assert.Equal(new[] { "Temp C: 20.5 21 21.5" }, EasySense.Channels());
            Assert.Equal("Heated from 20 C\r\nby hand, see C:\\new\r\n", DS.strComment);
            Assert.Equal("t.ssl - " + MT.LU("APP_TITLE"), mf.Text);

            string[] astrSetup = File.ReadAllLines(strSss);
            Assert.Equal(new[] { "Heating", "[Common]", "SetupFile=1", "ProgMode=Graph_DisplayOnly" }, astrSetup.Take(4));
            Assert.DoesNotContain(astrSetup, s => s.StartsWith("AD="));
        }

        // E11: Home with unsaved data asks to save first; Cancel stays with the data.
        [Fact]
        public void UnsavedDataIsAskedForBeforeGoingHome()
        {
            MainFrame mf = EasySense.Home();
            Open(mf, EasySense.Write("t.sid", EasySense.Sid));
            DS.bDirty = true;
            List<string> seen = EasySense.Answer(DialogResult.Cancel);
            mf.menuHome_Click(null, EventArgs.Empty);
            Assert.Single(seen);
            Assert.EndsWith(MT.LU("DIRTY_E1H"), seen[0]);
            Assert.Equal(DS.ProgramModeType.Graph_DisplayOnly, DS.nProgMode);
            Assert.True(DS.bDirty);
        }

        // E12: the workroom lists the setups of the setup folders; one with a worksheet
        // (index.html in the folder named after it) shows the worksheet first, Launch opens it.
        // The workroom's Open setup picks it in the folder the program saves to, with its worksheet.
        [Fact]
        public void WorkroomLaunchesASetupWithItsWorksheet()
        {
            string strDir = Path.Combine(Run.Folder, "Setups", "EasySense Setups", "Heat");   // MIRORIASetupDirectory
            Directory.CreateDirectory(Path.Combine(strDir, "Cooling"));
            File.WriteAllLines(Path.Combine(strDir, "Cooling.sss"), new[] { "Cooling", "[Common]", "SetupFile=1", "ProgMode=Meters" });
            File.WriteAllText(Path.Combine(strDir, "Cooling", "index.html"), "<html><body><h1>Cooling</h1><p>Watch the meter.</p></body></html>");

            MainFrame mf = EasySense.Home();
            EasySense.Call(mf, "WorkroomOpen", true);
            Assert.Equal(DS.ProgramModeType.Workroom, DS.nProgMode);
            TreeView tree = EasySense.Descendants(mf.CentrePanel).OfType<TreeView>().Single();
            TreeNode node = Flatten(tree.Nodes).Single(n => n.Text == "Heat");
            tree.SelectedNode = node;
            ListView list = EasySense.Descendants(mf.CentrePanel).OfType<ListView>().Single();
            ListViewItem item = list.Items.Cast<ListViewItem>().Single();
            Assert.Equal("Cooling", item.Text);
            item.Selected = true;
            typeof(Mode_Workroom).GetMethod("m_vsl_DoubleClick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(EasySense.Mode(mf), new object[] { list, EventArgs.Empty });

            Assert.Contains(EasySense.Descendants(mf.CentrePanel), c => c.Text.Contains("Watch the meter."));
            Assert.Equal(ToolStripItemPlacement.Main, mf.m_tsbLaunch.Placement);   // on the toolbar, not in its overflow
            mf.m_tsbLaunch.PerformClick();
            Assert.Equal(DS.ProgramModeType.Meters, DS.nProgMode);
            Assert.Single(mf.Controls.OfType<MenuStrip>());           // the meters' menu only

            EasySense.Call(mf, "WorkroomOpen", true);
            mf.m_strSaveDataLocation = strDir;
            EasySense.Answer(DialogResult.OK, f => EasySense.ChooseFile(f, "Cooling.sss"));
            mf.m_tsbOpenSetup.PerformClick();
            Assert.Contains(EasySense.Descendants(mf.CentrePanel), c => c.Text.Contains("Watch the meter."));

            // A local setup folder set as a plain path, shorter than "[MyDocuments]", is read as it is.
            string strLocal = mf.m_strLocalSetupDirectory;
            mf.m_strLocalSetupDirectory = "Lab";
            EasySense.Call(mf, "WorkroomOpen", true);
            mf.m_strLocalSetupDirectory = strLocal;
            Assert.Equal(DS.ProgramModeType.Workroom, DS.nProgMode);
        }

        static IEnumerable<TreeNode> Flatten(TreeNodeCollection nodes)
        {
            foreach (TreeNode n in nodes)
            {
                yield return n;
                foreach (TreeNode c in Flatten(n.Nodes))
                    yield return c;
            }
        }

        // E22: Help hands the help page named in AppConfig.txt to the help viewer (the viewer
        // stand-in notes it); About shows DialogAbout; Exit while logging runs asks first, and No
        // keeps the program open.
        [Fact]
        public void HelpAboutAndExit()
        {
            MainFrame mf = EasySense.Home();
            string strLog = Path.Combine(Run.NewFolder(), "help.log");
            Environment.SetEnvironmentVariable("MONO_HELP_VIEWER", Path.Combine(Run.Folder, "help-viewer"));
            Environment.SetEnvironmentVariable("HELP_VIEWER_LOG", strLog);
            mf.menuShowHelp_Click(null, EventArgs.Empty);
            EasySense.Pump(() => File.Exists(strLog), 5000);
            Assert.Equal(Path.Combine(Run.Folder, "EasySenseHelp.html"), File.ReadAllText(strLog).Trim());

            List<string> seen = EasySense.Answer(DialogResult.OK);
            mf.menuAbout_Click(null, EventArgs.Empty);
            Assert.Equal(new[] { "DialogAbout:" + MT.LU("DLG_ABT_TITLE") }, seen);

            DS.bRunning = true;
            seen = EasySense.Answer(DialogResult.No);
            mf.menuExit_Click(null, EventArgs.Empty);
            DS.bRunning = false;
            Assert.Single(seen);
            Assert.EndsWith(MT.LU("APP_E2H"), seen[0]);
            Assert.False(mf.IsDisposed);
        }

        // E1, E10: the start command (Mono under the program's name, as Windows names its process)
        // with a .sid file shows it as a graph (its channel's readout window); a second start
        // finds the first by that name, asks the system to bring its window forward and ends.
        [Fact]
        public void SecondStartBringsTheFirstForward()
        {
            string strDir = Run.NewFolder();
            // the registry of the run (Mono's files) with the level already chosen
            string strKey = Path.Combine(strDir, "registry", "LocalMachine", "software", "miroria", "easysense software", "current version");
            Directory.CreateDirectory(strKey);
            File.WriteAllText(Path.Combine(strKey, "values.xml"), "<values><value name=\"Level\" type=\"string\">2</value></values>");
            string strMono = Path.Combine(strDir, "EasySense");
            Process.Start("sh", "-c \"ln /usr/bin/mono-sgen '" + strMono + "' || cp /usr/bin/mono-sgen '" + strMono + "'\"").WaitForExit();
            string strLog = Path.Combine(strDir, "stub.log");
            Func<string, Process> start = strArgs =>
            {
                ProcessStartInfo info = new ProcessStartInfo(strMono, "\"" + Path.Combine(Run.Folder, "EasySense.exe") + "\" " + strArgs);
                info.UseShellExecute = false;
                info.EnvironmentVariables["MONO_IOMAP"] = "all";
                info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(strDir, "registry");
                info.EnvironmentVariables["STUB_LOG"] = strLog;
                return Process.Start(info);
            };
            using (Process first = start("\"" + EasySense.Write("t.sid", EasySense.Sid) + "\""))
            {
                try
                {
                    Func<string, bool> shown = strName =>
                    {
                        Process p = Process.Start(new ProcessStartInfo("xdotool", "search --name \"" + strName + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
                        string strOut = p.StandardOutput.ReadToEnd();
                        p.WaitForExit();
                        return strOut.Trim() != "";
                    };
                    DateTime end = DateTime.Now.AddSeconds(40);
                    while (!shown("Temp \\(C\\)") && DateTime.Now < end)
                        System.Threading.Thread.Sleep(500);
                    Assert.True(shown("Temp \\(C\\)"));

                    using (Process second = start(""))
                    {
                        Assert.True(second.WaitForExit(30000));
                        Assert.Equal(0, second.ExitCode);
                    }
                    Assert.False(first.HasExited);
                    Assert.Contains(File.ReadAllLines(strLog), l => l.StartsWith("ShowWindowAsync") && l.EndsWith(" 9"));
                }
                finally
                {
                    if (!first.HasExited)
                        first.Kill();
                }
            }
        }
    }
}
