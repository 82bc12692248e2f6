/*
 * Forms a weighted sum a·X + b·Y of two source channels for each reading, with a and b from
 * parameters 0 and 1. GetChannelQuestions supplies one question per input. The guess methods seed
 * the output's name, unit and range from entry 0 and both weights as 1, and DoCalculation computes
 * each value.
 */
using System;
using System.Windows.Forms;
using CalroVan;
using JalreNex;

namespace EasySense_Software
{
	public class Function_FXPlusY : FunctionBase
	{
		private static string[] m_astrDescription = new string[5] {
			MT.LU( "FUNC_FXADDY_DESC1" ),
			MT.LU( "FUNC_FXADDY_DESC2" ),
			MT.LU( "FUNC_FXADDY_DESC3" ),
			MT.LU( "FUNC_FXADDY_DESC4" ),
			MT.LU( "FUNC_FXADDY_DESC5" )
		};

		private static FunctionBase.FunctionDetails m_fd = new FunctionBase.FunctionDetails(
			false,
			null,
			MT.LU( "FUNC_FXADDY_TITLE" ),
			true, true, false,
			null,
			FuncList.FXPlusY);

		public static FunctionDetails GetFunctionDetails()
		{
			m_fd.m_astrDescription = m_astrDescription;
			return m_fd;
		}
		public override string[] GetChannelQuestions()
		{
			return new string[2]
			{
				MT.LU("FUNC_FXADDY_CHAN1"),
				MT.LU("FUNC_FXADDY_CHAN2")
			};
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
			astrParams = new string[2] { MT.LU( "FUNC_FXADDY_PARAM1" ), MT.LU( "FUNC_FXADDY_PARAM2" ) };
			// Weights of 1 give plain X + Y.
			afParams = new float[2] { 1, 1 };
		}

		protected override float DoCalculation(
			int nReading, float[] afSourceData,TimeSpan ts)
		{
			// NaN is what the method returns when the condition below is not met.
			float fNewParam = float.NaN;

			const int ChanX = 0,
				ChanY = 1;

			// X plusY is not a timehistory function, so the param ts is not used.
			if( !float.IsNaN( afSourceData[ChanX] )
				&& !float.IsNaN( afSourceData[ChanX] ) )
			{
				// Example: a = 2, b = 1, X = 5, Y = 3 gives 10 + 3 = 13.
				fNewParam = m_afParams[0] * afSourceData[ChanX] + m_afParams[1] * afSourceData[ChanY];
			}
			return fNewParam;
		}
	}
}
