/*
 * Computes ½·m·v² from one source channel for each reading, with m as parameter 0. Its details
 * carry a group title. Its name and unit guess use its own strings, while range and m_anDps still
 * come from entry 0, and DoCalculation computes each value.
 */
using System;
using System.Windows.Forms;
using CalroVan;
using JalreNex;

namespace EasySense_Software
{
	public class Function_KineticEnergy : FunctionBase
	{
		private static string[] m_astrDescription = new string[5] {
			MT.LU( "FUNC_ENKE_DESC1" ),
			MT.LU( "FUNC_ENKE_DESC2" ),
			MT.LU( "FUNC_ENKE_DESC3" ),
			MT.LU( "FUNC_ENKE_DESC4" ),
			MT.LU( "FUNC_ENKE_DESC5" )
		};

		private static FunctionBase.FunctionDetails m_fd = new FunctionBase.FunctionDetails(
			true,
			MT.LU( "FUNC_ENKE_GROUP" ),
			MT.LU( "FUNC_ENKE_TITLE" ),
			true, true, false,
			null,
			FuncList.KineticEnergy);

		public static FunctionDetails GetFunctionDetails()
		{
			m_fd.m_astrDescription = m_astrDescription;
			return m_fd;
		}
		public override string[] GetChannelQuestions()
		{
			return new string[1] { MT.LU( "FUNC_ENKE_CHAN1" ) };
		}

		public override void GetNameAndUnitGuess(out string strName, out string strUnit,
			out float fMin, out float fMax, out int nNdp, out bool bAuto)
		{
			// Name and unit come from this function's own strings, not from the source channel
			// arrays.
			strName = MT.LU( "FUNC_ENKE_GNAME" );
			strUnit = MT.LU( "FUNC_ENKE_GUNIT" );
			fMin = m_afMins[0];
			fMax = m_afMaxs[0];
			nNdp = m_anDps[0];
			bAuto = true;
		}


		public override void GetParameterGuess(out string[] astrParams, out float[] afParams)
		{
			astrParams = new string[1] { MT.LU( "FUNC_ENKE_PARAM1" ) };
			// The default m of 1 makes the first result half the square of the input.
			afParams = new float[1] { 1 };
		}

		protected override float DoCalculation(
			int nReading, float[] afSourceData,TimeSpan ts)
		{
			float fNewParam = float.NaN;

			const int ChanX = 0;

			// Kinetic energy is not a timehistory function, so the param ts is not used.
			if( !float.IsNaN( afSourceData[ChanX] ) )
			{
				// The 0.5f literal keeps the arithmetic in float: m = 1 and v = 4 give 0.5·1·4·4 =
				// 8. A negative v gives the same result as its positive.
				fNewParam = 0.5f * m_afParams[0] * afSourceData[ChanX] * afSourceData[ChanX];
			}
			return fNewParam;
		}
	}
}
