/*
 * Converts each value of a single source channel from Celsius to Kelvin by adding a fixed offset.
 * The static constructor fills one shared FunctionDetails with its description strings, and
 * GetFunctionDetails returns it. The instance overrides give the channel prompt, a default axis
 * and no parameters, and DoCalculation handles one reading per call.
 */
using System;
using System.Windows.Forms;
using JalreNex;
using CalroVan;

namespace EasySense_Software
{
    public class Function_ConvertCelciusToKelvin : FunctionBase
    {
        private static string[] m_astrDescription;
        private static FunctionDetails m_fd;

        static Function_ConvertCelciusToKelvin()
        {
            // This is created once per type, and every caller of GetFunctionDetails receives this
            // same instance.
            m_fd = new FunctionDetails(
                true,
                MT.LU("FUNC_CONCTOK_GROUP"),
                MT.LU("FUNC_CONCTOK_TITLE"),
                true,
                true,
                false,
                null,
				FuncList.CelciusToKelvin);

            m_astrDescription = new string[5];
            m_astrDescription[0] = MT.LU("FUNC_CONCTOK_DESC1");
            m_astrDescription[1] = MT.LU("FUNC_CONCTOK_DESC2");
            m_astrDescription[2] = MT.LU("FUNC_CONCTOK_DESC3");
            m_astrDescription[3] = MT.LU("FUNC_CONCTOK_DESC4");
            m_astrDescription[4] = MT.LU("FUNC_CONCTOK_DESC5");
            // The details object and the static field share this one array.
            m_fd.m_astrDescription = m_astrDescription;
        }
		
		#region Service functions
		public static FunctionDetails GetFunctionDetails()
		{
			return m_fd;
		}

		public override string[] GetChannelQuestions()
		{
			return new string[] { MT.LU("FUNC_CONCTOK_CHAN1") };
		}

		public override void GetNameAndUnitGuess(out string strName, out string strUnit, out float fMin, out float fMax, out int nNdp, out bool bAuto)
		{
			strName = MT.LU("FUNC_CONCTOK_GNAME");
            strUnit = MT.LU("FUNC_CONCTOK_GUNIT");
			// With the 273.16 offset, the default axis of 270 to 370 covers about −3 °C to 97 °C
			// of the source.
			fMin = 270.0f;
			fMax = 270.0f + 100.0f;
			nNdp = 1;
			bAuto = true;
		}

		public override void GetParameterGuess(out string[] astrParams, out float[] afParams)
		{
			// Both arrays are null because no user parameters apply.
			astrParams = null;
			afParams = null;
		}
		#endregion

		protected override float DoCalculation(int nReading, float[] afSourceData, TimeSpan ts)
		{
            float fResult = float.NaN;
            // A NaN reading passes through as NaN. For example, 25 becomes 25 + 273.16 = 298.16.
            if (!float.IsNaN(afSourceData[0]))
            {
                fResult = afSourceData[0] + 273.16f;
            }
            return fResult;
		}
	}
}
