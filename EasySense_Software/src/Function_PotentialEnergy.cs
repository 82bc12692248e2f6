/*
 * Computes m·g·h from one source channel for each reading, with m and g from parameters 0 and 1.
 * Its details carry a group title. Its name and unit guess use its own strings, while range and
 * m_anDps come from entry 0, and DoCalculation computes each value.
 */
using System;
using System.Windows.Forms;
using CalroVan;
using JalreNex;

namespace EasySense_Software
{
	public class Function_PotentialEnergy : FunctionBase
	{
		private static string[] m_astrDescription = new string[5] {
			MT.LU( "FUNC_ENPOT_DESC1" ),
			MT.LU( "FUNC_ENPOT_DESC2" ),
			MT.LU( "FUNC_ENPOT_DESC3" ),
			MT.LU( "FUNC_ENPOT_DESC4" ),
			MT.LU( "FUNC_ENPOT_DESC5" )
		};

		private static FunctionBase.FunctionDetails m_fd = new FunctionBase.FunctionDetails(
			true,
			MT.LU( "FUNC_ENPOT_GROUP" ),
			MT.LU( "FUNC_ENPOT_TITLE" ),
			true, true, false,
			null,
			FuncList.PotentialEnergy);

		public static FunctionDetails GetFunctionDetails()
		{
			m_fd.m_astrDescription = m_astrDescription;
			return m_fd;
		}
		public override string[] GetChannelQuestions()
		{
			return new string[1] { MT.LU( "FUNC_ENPOT_CHAN1" ) };
		}

		public override void GetNameAndUnitGuess(out string strName, out string strUnit,
			out float fMin, out float fMax, out int nNdp, out bool bAuto)
		{
			// Name and unit come from this function's own strings rather than from the channel
			// arrays.
			strName = MT.LU( "FUNC_ENPOT_GNAME" );
			strUnit = MT.LU( "FUNC_ENPOT_GUNIT" );
			fMin = m_afMins[0];
			fMax = m_afMaxs[0];
			nNdp = m_anDps[0];
			bAuto = true;
		}


		public override void GetParameterGuess(out string[] astrParams, out float[] afParams)
		{
			astrParams = new string[2] { MT.LU( "FUNC_ENPOT_PARAM1" ), MT.LU( "FUNC_ENPOT_PARAM2" ) };
			// The second default, 9.81, serves as g in the M·g·H product.
			afParams = new float[2] { 1, 9.81f };
		}

		protected override float DoCalculation(
			int nReading, float[] afSourceData,TimeSpan ts)
		{
			float fNewParam = float.NaN;

			const int ChanX = 0;

			// PE = M*g*H is not a timehistory function, so the param ts is not used.
			if( !float.IsNaN( afSourceData[ChanX] ) )
			{
				// Example: defaults 1 and 9.81 with h = 2 give 1·9.81·2 = 19.62.
				fNewParam = m_afParams[0] * m_afParams[1] * afSourceData[ChanX];
			}
			return fNewParam;
		}
	}
}
