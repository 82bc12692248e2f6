/*
 * Computes k·X·Y from two source channels for each reading, with k as parameter 0. Its details
 * carry a group title. Its name and unit guess use its own strings, with range from entry 0 but
 * nNdp fixed at 3, and DoCalculation computes each value.
 */
using System;
using System.Windows.Forms;
using CalroVan;
using JalreNex;

namespace EasySense_Software
{
	public class Function_Power : FunctionBase
	{
		private static string[] m_astrDescription = new string[5] {
			MT.LU( "FUNC_ELPWR_DESC1" ),
			MT.LU( "FUNC_ELPWR_DESC2" ),
			MT.LU( "FUNC_ELPWR_DESC3" ),
			MT.LU( "FUNC_ELPWR_DESC4" ),
			MT.LU( "FUNC_ELPWR_DESC5" )
		};

		private static FunctionBase.FunctionDetails m_fd = new FunctionBase.FunctionDetails(
			true,
			MT.LU( "FUNC_ELPWR_GROUP" ),
			MT.LU( "FUNC_ELPWR_TITLE" ),
			true, true, false,
			null,
			FuncList.Power);

		public static FunctionDetails GetFunctionDetails()
		{
			// The descriptions are attached to the shared static details before they are returned.
			m_fd.m_astrDescription = m_astrDescription;
			return m_fd;
		}
		public override string[] GetChannelQuestions()
		{
			return new string[2]
			{
				MT.LU("FUNC_ELPWR_CHAN1"),
				MT.LU("FUNC_ELPWR_CHAN2")
			};
		}

		public override void GetNameAndUnitGuess(out string strName, out string strUnit,
			out float fMin, out float fMax, out int nNdp, out bool bAuto)
		{
			strName = MT.LU( "FUNC_ELPWR_GNAME" );
			strUnit = MT.LU( "FUNC_ELPWR_GUNIT" );
			fMin = m_afMins[0];
			fMax = m_afMaxs[0];
			// nNdp is fixed at 3 here rather than copied from m_anDps[0], as the range values are.
			nNdp = 3;
			bAuto = true;
		}


		public override void GetParameterGuess(out string[] astrParams, out float[] afParams)
		{
			astrParams = new string[1] { MT.LU( "FUNC_ELPWR_PARAM1" ) };
			afParams = new float[1] { 1 };
		}

		protected override float DoCalculation(
			int nReading, float[] afSourceData,TimeSpan ts)
		{
			float fNewParam = float.NaN;

			const int ChanX = 0,
					  ChanY = 1;

			// Power is not a timehistory function, so the param ts is not used.
			if( !float.IsNaN( afSourceData[ChanX] )
				&& !float.IsNaN( afSourceData[ChanY] ) )
			{
				// Both channels must be non-NaN: X = 2, Y = 3 and k = 1 give 6.
				fNewParam = m_afParams[0] * afSourceData[ChanX] * afSourceData[ChanY];
			}
			return fNewParam;
		}
	}
}
