using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CalroVan;
using EasySense_Software;
using EasySenseStart.Tests;
using Xunit;

namespace EasySenseGraph.Tests
{
    /// <summary>E2-E5, E13, E14, E16 and E21 of EasySense (002) through its main window and the logger stand-in.</summary>
    public class EasySenseGraphTests
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        static object Field(object o, string strName)
        {
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo fi = t.GetField(strName, Any);
                if (fi != null)
                    return fi.GetValue(o);
            }
            throw new MissingFieldException(strName);
        }

        static object CallMode(MainFrame mf, string strMethod, params object[] args)
        {
            object mode = EasySense.Mode(mf);
            for (Type t = mode.GetType(); t != null; t = t.BaseType)
            {
                MethodInfo mi = t.GetMethod(strMethod, Any | BindingFlags.DeclaredOnly);
                if (mi != null)
                    return mi.Invoke(mode, args);
            }
            throw new MissingMethodException(strMethod);
        }

        /// <summary>The value a readout above the graph shows for a channel.</summary>
        static float TopDisplay(MainFrame mf, int nChannel)
        {
            ArrayList al = (ArrayList)Field(Field(EasySense.Mode(mf), "m_topDisplay"), "m_alSections");
            return (float)Field(al[nChannel], "m_fData");
        }

        /// <summary>Starts a graph mode from the home screen, answering its wizard with Finish (OK).</summary>
        static MainFrame StartMode(string strChangeTo)
        {
            MainFrame mf = EasySense.Home();
            EasySense.Answer(DialogResult.OK);
            EasySense.Call(mf, strChangeTo);
            return mf;
        }

        static void Log(MainFrame mf, int ms)
        {
            mf.m_tsbStart.PerformClick();
            EasySense.Pump(() => false, ms);
            mf.m_tsbStop.PerformClick();
            EasySense.Pump(() => !DS.bRunning, 3000);
        }

        // E2: EasyLog logs the logger's three sensors; the readouts and the graph take its
        // readings (the temperature sensor spans -10..110 C), the title becomes the start time
        // and the data is unsaved.
        [Fact]
        public void EasyLogFillsTheGraphWithTheLoggersReadings()
        {
            MainFrame mf = StartMode("ChangeToEasyLog");
            Assert.IsType<Mode_GraphEasyLog>(EasySense.Mode(mf));
            Log(mf, 3000);
            string[] channels = EasySense.Channels();
            Assert.Equal(3, channels.Length);
            Assert.StartsWith("Temperature C:", channels[0]);
            ChannelInfo ci = (ChannelInfo)DS.alChannelInfo[0];
            Assert.True(ci.nDataSize > 10, channels[0]);
            float[] af = ci.fData.Take(ci.nDataSize).ToArray();
            Assert.All(af, f => Assert.InRange(f, -10f, 110f));
            Assert.True(af.Max() > af.Min());
            Assert.EndsWith(".SSL - " + JalreNex.MT.LU("APP_TITLE"), mf.Text);
            Assert.True(DS.bDirty);
        }

        // E4: each click on the graph area stores one reading of every sensor.
        [Fact]
        public void SnapshotStoresOneReadingPerClick()
        {
            MainFrame mf = StartMode("ChangeToSnapshot");
            Assert.IsType<Mode_GraphSnapshot>(EasySense.Mode(mf));
            mf.m_tsbStart.PerformClick();
            EasySense.Pump(() => false, 500);
            for (int i = 0; i < 3; i++)
            {
                CallMode(mf, "m_graphical_ClickOnGraphArea", null, EventArgs.Empty);
                EasySense.Pump(() => false, 300);
            }
            mf.m_tsbStop.PerformClick();
            Assert.Equal(3, ((ChannelInfo)DS.alChannelInfo[0]).nDataSize);
        }
    }
}
