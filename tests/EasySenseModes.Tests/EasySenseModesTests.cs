using System;
using EasySense_Software;
using JalreNex;
using Xunit;
using Menu = EasySense_Software.ModeBase.Menu;

namespace EasySenseModes.Tests
{
    /// <summary>The rules the modes' menus and saved functions rest on, through the program's classes.</summary>
    public class EasySenseModesTests
    {
        // The modes index the menu slots both by Menu and by literal numbers (Mode_GraphBase.ConstructionAndMenus.cs
        // SetMenuGreyStates and GraphMakeMainMenu, Mode_GraphSnapshot.cs, Mode_NoData.cs): each
        // number must be the slot of the item its code means, or the wrong item is greyed,
        // ticked or removed.
        [Fact]
        public void MenuSlotsAreTheNumbersTheModesUse()
        {
            // top menus: File 0, Settings 3 and Help 7 (home screen), 0..5 and 7 (graph modes)
            Assert.Equal(0, (int)Menu.TFile);
            Assert.Equal(3, (int)Menu.TSettings);
            Assert.Equal(7, (int)Menu.THelp);
            Assert.Equal(Menu.TFile, Menu.FileMode);
            // greyed while logging: Home 8 .. Save As 12, Print 14, export to Excel 20 and
            // SID/CSV 21, merge file 23 and merge retrieve 24 (also needs remote logging; both
            // removed by the snapshot mode), interface 25
            Assert.Equal(new[] { 8, 9, 10, 11, 12, 14, 20, 21, 23, 24, 25 },
                new[] { Menu.FHome, Menu.FNew, Menu.FOpen, Menu.FSave, Menu.FSaveAs, Menu.FPrint, Menu.FExportExcel,
                        Menu.FExportSIDCSV, Menu.FMergeFile, Menu.FMergeRetrieve, Menu.FInterface }.Select());
            Assert.Equal(39, (int)Menu.EPreviousSel);       // only with a saved selection to go back to
            Assert.Equal(47, (int)Menu.DShowTable);         // ticked while the table shows
            Assert.Equal(55, (int)Menu.SOverlay);           // ticked in overlay mode
            Assert.Equal(56, (int)Menu.SSensorConfig);
            // analysis items, ticked by DS.nAnalysisMode
            Assert.Equal(new[] { 64, 65, 66, 67, 68, 69 },
                new[] { Menu.AValues, Menu.AInterval, Menu.ADifference, Menu.AArea, Menu.AGradient, Menu.AStatistics }.Select());
            Assert.Equal(new[] { 70, 71, 72, 73 },
                new[] { Menu.TSmoothing, Menu.TAddPreLogFunc, Menu.TAddPostLogFunc, Menu.TBestFit }.Select());
            Assert.Equal(76, (int)Menu.TTestMode);          // ticked in test mode
            // separators and "no parent" have no slot
            Assert.True(Menu.NullItem > Menu.NumberOfSlots && Menu.Separator > Menu.NumberOfSlots);
        }

        // E15/E11: a calculated channel is saved as a PreFunc line (its FuncList name first) and
        // comes back through DialogFunctionHandler's factory as the same function with the same
        // settings; every function type has its class.
        [Fact]
        public void SavedFunctionComesBackAsTheSameFunction()
        {
            MT.InitialiseMessageStringsFromProgram(new string[0]);
            DialogFunctionHandler factory = new DialogFunctionHandler();
            foreach (FunctionBase.FuncList n in Enum.GetValues(typeof(FunctionBase.FuncList)))
            {
                FunctionBase fn = factory.ReturnNewFunction(n.ToString());
                FunctionBase.FunctionDetails fd = (FunctionBase.FunctionDetails)fn.GetType().GetMethod("GetFunctionDetails").Invoke(null, null);
                Assert.Equal(n, fd.m_nFuncType);
            }

            FunctionBase func = factory.ReturnNewFunction("MultiplyConst");
            func.SetSelectedChannels(new[] { 1 }, new[] { "Temp" }, new[] { "C" }, new[] { 0f }, new[] { 50f }, new[] { 1 });
            func.SetFinalParameters(new[] { 2.5f });
            func.SetFinalDetails("Temp x 2.5", "C", 0f, 125f, 2, false);
            func.nDestinationChannel = 3;
            string strSaved;
            func.GetSaveString(out strSaved);

            string[] astrP = strSaved.Split(',');
            Assert.Equal("MultiplyConst", astrP[0]);
            FunctionBase loaded = new DialogFunctionHandler().ReturnNewFunction(astrP[0]);
            loaded.SetLoadString(astrP);
            Assert.IsType(func.GetType(), loaded);
            string strAgain;
            loaded.GetSaveString(out strAgain);
            Assert.Equal(strSaved, strAgain);
        }
    }

    static class MenuExtensions
    {
        public static int[] Select(this Menu[] an)
        {
            return Array.ConvertAll(an, n => (int)n);
        }
    }
}
