/*
 * Subtracts a constant from one source channel and divides by a second constant, (X − p0)/p1, for
 * each reading. The details, channel question and guess methods describe the function and seed the
 * output's name, unit, range and parameters. DoCalculation computes each value, passing NaN
 * through when the X reading is NaN.
 */
using System;
using System.Windows.Forms;
using CalroVan;
using JalreNex;

namespace EasySense_Software
{
	public class Function_FXMinusConst : FunctionBase
	{
		private static string[] m_astrDescription = new string[5] {
			MT.LU( "FUNC_FXSUBC_DESC1" ),
			MT.LU( "FUNC_FXSUBC_DESC2" ),
			MT.LU( "FUNC_FXSUBC_DESC3" ),
			MT.LU( "FUNC_FXSUBC_DESC4" ),
			MT.LU( "FUNC_FXSUBC_DESC5" )
		};

		private static FunctionBase.FunctionDetails m_fd = new FunctionBase.FunctionDetails(
			false,
			null,
			MT.LU( "FUNC_FXSUBC_TITLE" ),
			true, true, false,
			null,
			FuncList.FXMinusConst);

		public static FunctionDetails GetFunctionDetails()
		{
			// The descriptions are attached to the shared static details before they are returned.
			m_fd.m_astrDescription = m_astrDescription;
			return m_fd;
		}
		public override string[] GetChannelQuestions()
		{
			return new string[1] { MT.LU("FUNC_FXSUBC_CHAN1") };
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


		public override void GetParameterGuess(out string[] astrParams, out float[] afParams)
		{
			astrParams = new string[2] { MT.LU( "FUNC_FXSUBC_PARAM1" ), MT.LU( "FUNC_FXSUBC_PARAM2" ) };
			// Both defaults are 1, so the first result is X − 1.
			afParams = new float[2] { 1, 1 };
		}

		protected override float DoCalculation(
			int nReading, float[] afSourceData,TimeSpan ts)
		{
			float fNewParam = float.NaN;

			const int ChanX = 0;

			// X minus Const is not a timehistory function, so the param ts is not used.
			if( !float.IsNaN( afSourceData[ChanX] ) )
			{
				// Subtraction comes before division: X = 5, p0 = 1, p1 = 2 gives (5 − 1)/2 = 2.
				fNewParam = ( afSourceData[ChanX] - m_afParams[0] ) / m_afParams[1];
			}
			return fNewParam;
		}
	}
}
