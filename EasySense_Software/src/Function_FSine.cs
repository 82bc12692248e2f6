/*
 * Produces a·sin(x·b) + c from one source channel for each reading, with a, b and c from
 * parameters 0, 1 and 2. The static details and the channel question describe the function. The
 * guess methods seed the output's name, unit, range and parameters from entry 0 and defaults of 1,
 * and DoCalculation computes each value.
 */
using System;
using System.Windows.Forms;
using CalroVan;
using JalreNex;

namespace EasySense_Software
{
	public class Function_FSine : FunctionBase
	{
		private static string[] m_astrDescription = new string[5] {
			MT.LU( "FUNC_FSIN_DESC1" ),
			MT.LU( "FUNC_FSIN_DESC2" ),
			MT.LU( "FUNC_FSIN_DESC3" ),
			MT.LU( "FUNC_FSIN_DESC4" ),
			MT.LU( "FUNC_FSIN_DESC5" )
		};

		private static FunctionBase.FunctionDetails m_fd = new FunctionBase.FunctionDetails(
			false,
			null,
			MT.LU( "FUNC_FSIN_TITLE" ),
			true, true, false,
			null,
			FuncList.FSine);

		public static FunctionDetails GetFunctionDetails()
		{
			m_fd.m_astrDescription = m_astrDescription;
			return m_fd;
		}
		public override string[] GetChannelQuestions()
		{
			return new string[1] { MT.LU("FUNC_FSIN_CHAN1") };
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
			astrParams = new string[3] { MT.LU( "FUNC_FSIN_PARAM1" ), MT.LU( "FUNC_FSIN_PARAM2" ), MT.LU( "FUNC_FSIN_PARAM3" ) };
			// Defaults of 1 give sin(x) + 1.
			afParams = new float[3] { 1, 1, 1 };
		}

		protected override float DoCalculation(
			int nReading, float[] afSourceData,TimeSpan ts)
		{
			// NaN is kept as the result when the X reading is NaN.
			float fNewParam = float.NaN;

			const int ChanX = 0;

			// Sine is not a timehistory function, so the param ts is not used.
			if( !float.IsNaN( afSourceData[ChanX] ) )
			{
				// Math.Sin works in radians on a double, so x·b is taken as radians and the sum is
				// cast back to float. For example, x = 0 with defaults gives 1·0 + 1 = 1.
				fNewParam = (float)( m_afParams[0]
					* Math.Sin( afSourceData[ChanX] * m_afParams[1] )
					+ m_afParams[2] );
			}
			return fNewParam;
		}
	}
}
