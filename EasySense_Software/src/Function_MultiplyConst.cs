/*
 * Scales one source channel by a constant, X·k, for each reading, with k as parameter 0. Its
 * details carry a group title. The guess methods copy name, unit, range and m_anDps from entry 0
 * and set k to 1, and DoCalculation computes each value.
 */
using System;
using System.Windows.Forms;
using CalroVan;
using JalreNex;

namespace EasySense_Software
{
	public class Function_MultiplyConst : FunctionBase
	{
		private static string[] m_astrDescription = new string[5] {
			MT.LU( "FUNC_GNMUL_DESC1" ),
			MT.LU( "FUNC_GNMUL_DESC2" ),
			MT.LU( "FUNC_GNMUL_DESC3" ),
			MT.LU( "FUNC_GNMUL_DESC4" ),
			MT.LU( "FUNC_GNMUL_DESC5" )
		};

		private static FunctionBase.FunctionDetails m_fd = new FunctionBase.FunctionDetails(
			true,
			MT.LU( "FUNC_GNMUL_GROUP" ),
			MT.LU( "FUNC_GNMUL_TITLE" ),
			true, true, false,
			null,
			FuncList.MultiplyConst);

		public static FunctionDetails GetFunctionDetails()
		{
			// The descriptions are attached to the shared static details before they are returned.
			m_fd.m_astrDescription = m_astrDescription;
			return m_fd;
		}
		public override string[] GetChannelQuestions()
		{
			return new string[1] { MT.LU( "FUNC_GNMUL_CHAN1" ) };
		}

		public override void GetNameAndUnitGuess(out string strName, out string strUnit,
			out float fMin, out float fMax, out int nNdp, out bool bAuto)
		{
			strName = m_astrChannels[0];
			strUnit = m_astrUnits[0];
			fMin = m_afMins[0];
			fMax = m_afMaxs[0];
			nNdp = m_anDps[0];
			bAuto = true;
		}

		public override void GetParameterGuess(out string[] astrParams,
			out float[] afParams)
		{
			astrParams = new string[1] { MT.LU( "FUNC_GNMUL_PARAM1" ) };
			// With k = 1, the output starts equal to the input.
			afParams = new float[1] { 1 };
		}

		protected override float DoCalculation(
			int nReading, float[] afSourceData, TimeSpan ts)
		{
			float fNewParam = float.NaN;

			const int ChanX = 0;

			// Multiply by constant is not a timehistory function, so the param ts is not used.
			if (!float.IsNaN(afSourceData[ChanX]))
			{
				// Example: X = 2.5 and k = 4 give 10. A NaN input skips this and returns NaN.
				fNewParam = afSourceData[ChanX] * m_afParams[0];
			}
			return fNewParam;
		}
	}
}
