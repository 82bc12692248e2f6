/*
 * Computes k·X/Y from two source channels for each reading, with k as parameter 0.
 * GetChannelQuestions returns one question per input, and DoCalculation reads source indexes 0 and
 * 1. The name, unit and range guess comes from entry 0 of the channel arrays only.
 */
using System;
using System.Windows.Forms;
using CalroVan;
using JalreNex;

namespace EasySense_Software
{
	public class Function_FXDivideY : FunctionBase
	{
		private static string[] m_astrDescription = new string[5] {
			MT.LU( "FUNC_FXDIVY_DESC1" ),
			MT.LU( "FUNC_FXDIVY_DESC2" ),
			MT.LU( "FUNC_FXDIVY_DESC3" ),
			MT.LU( "FUNC_FXDIVY_DESC4" ),
			MT.LU( "FUNC_FXDIVY_DESC5" )
		};

		private static FunctionBase.FunctionDetails m_fd = new FunctionBase.FunctionDetails(
			false,
			null,
			MT.LU( "FUNC_FXDIVY_TITLE" ),
			true, true, false,
			null,
			FuncList.FXDivideY);

		public static FunctionDetails GetFunctionDetails()
		{
			// The descriptions are attached to the shared static details before they are returned.
			m_fd.m_astrDescription = m_astrDescription;
			return m_fd;
		}
		public override string[] GetChannelQuestions()
		{
			// There are two questions, one for each input channel read in DoCalculation.
			return new string[2]
			{
				MT.LU("FUNC_FXDIVY_CHAN1"),
				MT.LU("FUNC_FXDIVY_CHAN2")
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
			astrParams = new string[1] { MT.LU( "FUNC_FXDIVY_PARAM1" ) };
			// The default k of 1 gives plain X/Y.
			afParams = new float[1] { 1 };
		}

		protected override float DoCalculation(
			int nReading, float[] afSourceData,TimeSpan ts)
		{
			float fNewParam = float.NaN;

			const int ChanX = 0,
				ChanY = 1;

			// X Divided by Y is not a timehistory function, so the param ts is not used.
			if( !float.IsNaN( afSourceData[ChanX] )
				&& !float.IsNaN( afSourceData[ChanX] ) )
			{
				// Example: k = 1, X = 6, Y = 3 gives 1·6/3 = 2.
				fNewParam = m_afParams[0] * afSourceData[ChanX] / afSourceData[ChanY];
			}
			return fNewParam;
		}
	}
}
