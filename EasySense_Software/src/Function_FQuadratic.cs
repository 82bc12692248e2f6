/*
 * Evaluates a quadratic a·x² + b·x + c on one source channel for each reading, with a, b and c
 * taken from parameters 0, 1 and 2. GetFunctionDetails and GetChannelQuestions describe the
 * function and its single input. GetNameAndUnitGuess and GetParameterGuess supply starting values,
 * and DoCalculation produces each output value.
 */
using System;
using System.Windows.Forms;
using CalroVan;
using JalreNex;

namespace EasySense_Software
{
	public class Function_FQuadratic : FunctionBase
	{
		private static string[] m_astrDescription = new string[5] {
			MT.LU( "FUNC_FQUAD_DESC1" ),
			MT.LU( "FUNC_FQUAD_DESC2" ),
			MT.LU( "FUNC_FQUAD_DESC3" ),
			MT.LU( "FUNC_FQUAD_DESC4" ),
			MT.LU( "FUNC_FQUAD_DESC5" )
		};

		private static FunctionBase.FunctionDetails m_fd = new FunctionBase.FunctionDetails(
			false,
			null,
			MT.LU( "FUNC_FQUAD_TITLE" ),
			true, true, false,
			null,
			FuncList.FQuadratic);

		public static FunctionDetails GetFunctionDetails()
		{
			// The description array is attached on each call before the shared static details are
			// returned, so what callers receive has its descriptions set.
			m_fd.m_astrDescription = m_astrDescription;
			return m_fd;
		}
		public override string[] GetChannelQuestions()
		{
			return new string[1] { MT.LU("FUNC_FQUAD_CHAN1") };
		}

		public override void GetNameAndUnitGuess(out string strName, out string strUnit,
			out float fMin, out float fMax, out int nNdp, out bool bAuto)
		{
			strName = m_astrChannels[0];
			strUnit = m_astrUnits[0];
			fMin = m_afMins[0];
			fMax = m_afMaxs[0];
			nNdp = m_anDps[0];
			// Name, unit, range and m_anDps are all copied from entry 0 of the channel arrays.
			bAuto = true;
		}


		public override void GetParameterGuess(out string[] astrParams, out float[] afParams)
		{
			astrParams = new string[3] { MT.LU( "FUNC_FQUAD_PARAM1" ), MT.LU( "FUNC_FQUAD_PARAM2" ), MT.LU( "FUNC_FQUAD_PARAM3" ) };
			// With all three defaults at 1, the function starts as x² + x + 1.
			afParams = new float[3] { 1, 1, 1 };
		}

		protected override float DoCalculation(
			int nReading, float[] afSourceData,TimeSpan ts)
		{
			float fNewParam = float.NaN;

			const int ChanX = 0;

			// Quadratic is not a timehistory function, so the param ts is not used.
			if( !float.IsNaN( afSourceData[ChanX] ) )
			{
				// Example: parameters 1, 1, 1 and x = 2 give 1·2·2 + 1·2 + 1 = 7. A NaN x skips
				// this and leaves NaN.
				fNewParam =
					  m_afParams[0]
					* afSourceData[ChanX]
					* afSourceData[ChanX]
					+ m_afParams[1] * afSourceData[ChanX]
					+ m_afParams[2];
			}
			return fNewParam;
		}
	}
}
