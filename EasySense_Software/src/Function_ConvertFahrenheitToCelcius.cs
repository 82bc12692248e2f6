/*
 * Converts each value of a single source channel from Fahrenheit to Celsius. The static
 * constructor builds one shared FunctionDetails with five description strings, and
 * GetFunctionDetails returns it. The overrides give the channel prompt, default display settings
 * and an empty parameter set, and DoCalculation converts one reading per call.
 */
using System;
using System.Windows.Forms;
using JalreNex;
using CalroVan;

namespace EasySense_Software
{
    public class Function_ConvertFahrenheitToCelcius : FunctionBase
    {
        private static string[] m_astrDescription;
        private static FunctionDetails m_fd;

        static Function_ConvertFahrenheitToCelcius()
        {
            // This is created once per type, and every caller of GetFunctionDetails sees this same
            // instance.
            m_fd = new FunctionDetails(
                true,
                MT.LU("FUNC_CONFTOC_GROUP"),
                MT.LU("FUNC_CONFTOC_TITLE"),
                true,
                true,
                false,
                null,
				FuncList.FahrenheitToCelcius);

            m_astrDescription = new string[5];
            m_astrDescription[0] = MT.LU("FUNC_CONFTOC_DESC1");
            m_astrDescription[1] = MT.LU("FUNC_CONFTOC_DESC2");
            m_astrDescription[2] = MT.LU("FUNC_CONFTOC_DESC3");
            m_astrDescription[3] = MT.LU("FUNC_CONFTOC_DESC4");
            m_astrDescription[4] = MT.LU("FUNC_CONFTOC_DESC5");
            // The details object stores the array reference, not a copy.
            m_fd.m_astrDescription = m_astrDescription;
        }
		
		#region Service functions
		public static FunctionDetails GetFunctionDetails()
		{
			return m_fd;
		}

		public override string[] GetChannelQuestions()
		{
			return new string[] { MT.LU("FUNC_CONFTOC_CHAN1") };
		}

		public override void GetNameAndUnitGuess(out string strName, out string strUnit, out float fMin, out float fMax, out int nNdp, out bool bAuto)
		{
			strName = MT.LU("FUNC_CONFTOC_GNAME");
            strUnit = MT.LU("FUNC_CONFTOC_GUNIT");
			// The default axis of 0 to 100 shows one decimal place.
			fMin = 0.0f;
			fMax = 100.0f;
			nNdp = 1;
			bAuto = true;
		}

		public override void GetParameterGuess(out string[] astrParams, out float[] afParams)
		{
			// Both arrays are null because this conversion takes no user parameters.
			astrParams = null;
			afParams = null;
		}
		#endregion

		protected override float DoCalculation(int nReading, float[] afSourceData, TimeSpan ts)
		{
            float fResult = float.NaN;
            // NaN readings are returned unchanged as NaN.
            if (!float.IsNaN(afSourceData[0]))
            {
                // The constant 0.5555555555 approximates 5/9 and is cast to float. For example,
                // 212 gives 180 × 0.5556 ≈ 100.0, and 32 gives 0.
                fResult = (float)(0.5555555555) * (afSourceData[0] - 32.0f);
            }
            return fResult;
		}
	}
}
