using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using EasySense_Software;
using JalreNex;
using TestSupport;
using Xunit;

namespace EasySenseFunctions.Tests
{
    /// <summary>E15 and E17 through the program's own classes: a .sid opened as MainFrame opens
    /// it, a post-logging function as Tools > Add post-logging function adds it, and the text
    /// exports of File > Export as text read back.</summary>
    [Collection("EasySense statics")]      // DS, MT and AppConfig are static: one test at a time
    public class FunctionsExportTests
    {
        const string Sid = "%%identifier,SID\n%%datasize,3,2\n%%fieldname,1,Time\n%%fieldunits,1,Seconds\n%%maxmin,1,2,0\n" +
                           "%%fieldname,2,Temp\n%%fieldunits,2,C\n%%maxmin,2,30,20\n%%starttime,101500\n%%startdate,240115\n" +
                           "0,20.5\n1,21.0\n2,21.5\n";

        static readonly object Lock = new object();     // DS is static: one test at a time

        static MainFrame Frame()
        {
            // the shipped texts, as ID, text pairs
            System.Collections.Generic.List<string> al = new System.Collections.Generic.List<string>();
            foreach (string strLine in File.ReadAllLines(Path.Combine(Run.Folder, "objects", "message.txt")))
            {
                int n = strLine.IndexOf('\t');
                if (n > 0)
                    al.AddRange(new[] { strLine.Substring(0, n), strLine.Substring(n + 1).Trim() });
            }
            MT.InitialiseMessageStringsFromProgram(al.ToArray());
            DS.bShowDecimals = true;
            // only its file methods are used: they work on DS
            return (MainFrame)FormatterServices.GetUninitializedObject(typeof(MainFrame));
        }

        static object Call(MainFrame mf, string strMethod, params object[] ao)
        {
            return typeof(MainFrame).GetMethod(strMethod, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(mf, ao);
        }

        static string Write(string strName, string strText)
        {
            string str = Path.Combine(Run.NewFolder(), strName);
            File.WriteAllText(str, strText);
            return str;
        }

        // as menuPostLoggingFunction_Click: the channel is appended, then DoPost fills it
        static void AddPost(string strType, int[] anSources, float[] afParams, string strName)
        {
            FunctionBase func = new DialogFunctionHandler(FunctionBase.FunctionTime.Post, new string[0], new string[0], new float[0], new float[0], new int[0]).ReturnNewFunction(strType);
            string[] astrN = Array.ConvertAll(anSources, n => DS.GetChannelName(n));
            string[] astrU = Array.ConvertAll(anSources, n => DS.GetChannelUnit(n));
            float[] afMin = Array.ConvertAll(anSources, n => DS.GetChannelMin(n));
            float[] afMax = Array.ConvertAll(anSources, n => DS.GetChannelMax(n));
            int[] anDps = Array.ConvertAll(anSources, n => DS.GetChannelDecimals(n));
            func.SetSelectedChannels(anSources, astrN, astrU, afMin, afMax, anDps);
            func.SetFinalParameters(afParams);
            func.SetFinalDetails(strName, astrU[0], 0f, 100f, 1, true);
            string s1, s2; float f1, f2; int n1;
            func.GetChannelDetails(out s1, out s2, out f1, out f2, out n1);
            func.nDestinationChannel = DS.NumChannels;
            DS.AppendChannel(s1, s2, f1, f2, n1, CalroVan.InterfaceBase.SensorClass.NULL);
            func.DoPost();
        }

        static float[] Data(int nChannel)
        {
            float[] af = new float[DS.GetMaxChannelSize()];
            for (int i = 0; i < af.Length; i++)
                af[i] = DS.GetChannelData(nChannel, i);
            return af;
        }

        // E15: "x const 2" on Temp gives a new channel 41, 42, 43
        [Fact]
        public void PostLoggingFunctionMakesItsChannel()
        {
            lock (Lock)
            {
                MainFrame mf = Frame();
                Assert.True((bool)Call(mf, "ReadSIDFile", Write("t.sid", Sid)));
                AddPost("MultiplyConst", new[] { 0 }, new[] { 2f }, "Temp x2");
                Assert.Equal(2, DS.NumChannels);
                Assert.Equal("Temp x2", DS.GetChannelName(1));
                Assert.Equal(new[] { 41f, 42f, 43f }, Data(1));
            }
        }

        // the rules of a few functions: sensor plus sensor, dy/dx, running average, a conversion
        [Fact]
        public void FunctionsComputeTheirRules()
        {
            lock (Lock)
            {
                MainFrame mf = Frame();
                Assert.True((bool)Call(mf, "ReadSIDFile", Write("r.sid", Sid.Replace("%%datasize,3,2", "%%datasize,4,2") + "3,23.5\n")));
                AddPost("SensorPlusSensor", new[] { 0, 0 }, null, "Sum");                  // 1
                AddPost("CelciusToFahrenheit", new[] { 0 }, null, "F");                    // 2
                AddPost("FDyDx", new[] { 0, 1 }, new[] { 1f }, "Gradient");              // 3: dSum/dTemp
                AddPost("RunningAverage", new[] { 0 }, new[] { 2f }, "Average");           // 4
                Assert.Equal(new[] { 41f, 42f, 43f, 47f }, Data(1));
                Assert.Equal(new[] { 68.9f, 69.8f, 70.7f, 74.3f }, Array.ConvertAll(Data(2), f => (float)Math.Round(f, 2)));
                float[] afGrad = Data(3);
                Assert.True(float.IsNaN(afGrad[0]));                                       // no step before the first
                Assert.Equal(new[] { 2f, 2f, 2f }, new[] { afGrad[1], afGrad[2], afGrad[3] });
                float[] afAv = Data(4);
                // each mean of 2 readings, moved back by half the window (centred), none at the end
                Assert.Equal(new[] { 20.75f, 21.25f, 22.5f }, new[] { afAv[0], afAv[1], afAv[2] });
                Assert.True(float.IsNaN(afAv[3]));
            }
        }

        // gaps and short runs: dy/dx over an unchanged x is a gap, the running averages leave a
        // missing reading out of the mean, and a run shorter than half the window has no average
        [Fact]
        public void FunctionsLeaveGapsAndShortRuns()
        {
            lock (Lock)
            {
                MainFrame mf = Frame();
                Assert.True((bool)Call(mf, "ReadSIDFile", Write("g.sid", Sid.Replace("%%datasize,3,2", "%%datasize,4,3")
                    .Replace("%%starttime", "%%fieldname,3,Volts\n%%fieldunits,3,V\n%%maxmin,3,5,0\n%%starttime")
                    .Replace("0,20.5\n1,21.0\n2,21.5\n", "0,20.5,1\n1,,2\n2,21.5,3\n3,21.5,4\n"))));
                AddPost("FDyDx", new[] { 0, 1 }, new[] { 1f }, "Gradient");              // 2: dVolts/dTemp
                AddPost("GnRunningAverage", new[] { 0 }, new[] { 2f }, "Average");         // 3
                Assert.True(float.IsNaN(Data(2)[3]));                                     // Temp 21.5 then 21.5
                Assert.Equal(new[] { 20.5f, 21.5f, 21.5f }, new[] { Data(3)[0], Data(3)[1], Data(3)[2] });

                Assert.True((bool)Call(mf, "ReadSIDFile", Write("s.sid", Sid.Replace("%%datasize,3,2", "%%datasize,1,2")
                    .Replace("1,21.0\n2,21.5\n", ""))));
                AddPost("RunningAverage", new[] { 0 }, new[] { 4f }, "Average");           // 1
                Assert.True(float.IsNaN(Data(1)[0]));
            }
        }

        // E17: Export as text, .SID and .CSV, read back as the same data
        [Fact]
        public void TextExportsReadBack()
        {
            lock (Lock)
            {
                MainFrame mf = Frame();
                Assert.True((bool)Call(mf, "ReadSIDFile", Write("t.sid", Sid)));
                AddPost("MultiplyConst", new[] { 0 }, new[] { 2f }, "Temp x2");
                string strDir = Run.NewFolder();
                string strSid = Path.Combine(strDir, "out.sid"), strCsv = Path.Combine(strDir, "out.csv");
                Call(mf, "ExportSID", strSid);
                Call(mf, "ExportCSV", strCsv);

                string[] astrCsv = File.ReadAllLines(strCsv);
                Assert.Equal(new[] { "Time,Temp,Temp x2,Comment", "s,C,C,", "", "0,20.5,41.0,", "1,21.0,42.0,", "2,21.5,43.0," }, astrCsv);

                Assert.True((bool)Call(mf, "ReadSIDFile", strSid));
                Assert.Equal(2, DS.NumChannels);
                Assert.Equal(new[] { "Temp", "Temp x2" }, new[] { DS.GetChannelName(0), DS.GetChannelName(1) });
                Assert.Equal(new[] { 20.5f, 21f, 21.5f }, Data(0));
                Assert.Equal(new[] { 41f, 42f, 43f }, Data(1));
            }
        }
    }
}
