/*
 * Two simple derived functions: one adds a constant parameter to a single source, and the other
 * averages two sources. Each fills a static FunctionDetails and its description lines once in a
 * static constructor. Each proposes the first source's name, unit, range and decimal places as
 * defaults, and returns NaN whenever any source value it uses is NaN.
 */
using System;
using System.Windows.Forms;
using CalroVan;
using JalreNex;

namespace EasySense_Software
{
    /// <summary>
    /// Offsets one source by parameter 0, whose default is 0; for example, a reading of 20.5 with
    /// parameter 3 gives 23.5.
    /// </summary>
    public class Function_AddConst : FunctionBase
    {
        static string[] m_astrDescription;
        static FunctionBase.FunctionDetails m_fd;
        /// <summary>
        /// Runs once before the class is first used, so every instance shares these strings and the
        /// details record.
        /// </summary>
        static Function_AddConst()
        {
            // The description is passed as null here and filled in after the five lines are built.
            m_fd = new FunctionBase.FunctionDetails(true, MT.LU("FUNC_GNADD_GROUP"), MT.LU("FUNC_GNADD_TITLE"), true, true, false, null,FuncList.AddConst);
            m_astrDescription = new string[5];
            m_astrDescription[0] = MT.LU("FUNC_GNADD_DESC1");
            m_astrDescription[1] = MT.LU("FUNC_GNADD_DESC2");
            m_astrDescription[2] = MT.LU("FUNC_GNADD_DESC3");
            m_astrDescription[3] = MT.LU("FUNC_GNADD_DESC4");
            m_astrDescription[4] = MT.LU("FUNC_GNADD_DESC5");
            m_fd.m_astrDescription = m_astrDescription;
        }
        public static FunctionBase.FunctionDetails GetFunctionDetails()
        {
            return m_fd;
        }

        public override string[] GetChannelQuestions()
        {
            return new string[] { MT.LU("FUNC_GNADD_CHAN1") };
        }

        public override void GetNameAndUnitGuess(out string strName, out string strUnit, out float fMin, out float fMax, out int nNdp, out bool bAuto)
        {
            // Copies the settings of source 0, so SetSelectedChannels must have been called first.
            strName = m_astrChannels[0];
            strUnit = m_astrUnits[0];
            fMin = m_afMins[0]; fMax = m_afMaxs[0]; nNdp = m_anDps[0]; bAuto = true;
        }

        public override void GetParameterGuess(out string[] astrParams, out float[] afParams)
	    {
            astrParams = new string[1];
            astrParams[0] = MT.LU("FUNC_GNADD_PARAM1");
            afParams = new float[1];
            afParams[0] = 0;
        }

        /// <summary>
        /// m_afParams must hold at least one value, as set by SetFinalParameters or SetLoadString.
        /// </summary>
        protected override float DoCalculation(int nReading,float[] afSourceData,TimeSpan ts)
        {
            float fValue = Single.NaN;
            if (!Single.IsNaN(afSourceData[0]))
            {
                fValue = afSourceData[0] + m_afParams[0];
            }
            return fValue;
        }
    }

    /// <summary>
    /// Mean of two sources with no parameters; for example, 4 and 7 give 5.5.
    /// </summary>
    public class Function_AverageOf2 : FunctionBase
    {
        static string[] m_astrDescription;
        static FunctionBase.FunctionDetails m_fd;
        static Function_AverageOf2()
        {
            m_fd = new FunctionBase.FunctionDetails(true, MT.LU("FUNC_GNAV2_GROUP"), MT.LU("FUNC_GNAV2_TITLE"), true, true, false, null,FuncList.AverageOf2);
            m_astrDescription = new string[5];
            m_astrDescription[0] = MT.LU("FUNC_GNAV2_DESC1");
            m_astrDescription[1] = MT.LU("FUNC_GNAV2_DESC2");
            m_astrDescription[2] = MT.LU("FUNC_GNAV2_DESC3");
            m_astrDescription[3] = MT.LU("FUNC_GNAV2_DESC4");
            m_astrDescription[4] = MT.LU("FUNC_GNAV2_DESC5");
            m_fd.m_astrDescription = m_astrDescription;
        }
        public static FunctionBase.FunctionDetails GetFunctionDetails()
        {
            return m_fd;
        }

        public override string[] GetChannelQuestions()
        {
            return new string[] { MT.LU("FUNC_GNAV2_CHAN1"), MT.LU("FUNC_GNAV2_CHAN2")};
        }

        public override void GetNameAndUnitGuess(out string strName, out string strUnit, out float fMin, out float fMax, out int nNdp, out bool bAuto)
        {
            strName = m_astrChannels[0];
            strUnit = m_astrUnits[0];
            fMin = m_afMins[0]; fMax = m_afMaxs[0]; nNdp = m_anDps[0]; bAuto = true;
        }

        /// <summary>
        /// There are no parameters, so m_afParams stays null and GetSaveString writes a count of 0.
        /// </summary>
        public override void GetParameterGuess(out string[] astrParams, out float[] afParams)
        {
            astrParams = null;
            afParams = null;
        }

        protected override float DoCalculation(int nReading, float[] afSourceData,TimeSpan ts)
        {            
            float fValue = Single.NaN;
            // A gap in either source gives a gap in the result.
            if (!Single.IsNaN(afSourceData[0]) && !Single.IsNaN(afSourceData [1]))
            {
                fValue = (afSourceData[0] + afSourceData[1]) / 2;
            }
            return fValue;
        }
    }
}
