/*
 * Maps one source channel through A / x^2 + B, with A and B from parameters 0 and 1, both
 * defaulting to 1. The reading is squared by multiplying it by itself in float arithmetic rather
 * than through Math.Pow. Default display settings come from entry 0 of the inherited channel
 * arrays, and the static constructor builds the shared FunctionDetails.
 */
using System;
using JalreNex;

namespace EasySense_Software
{
	public class Function_FInverseSquare : FunctionBase 
	{
		static string[] m_astrDescription;
		static FunctionDetails m_fd;

		//---------------------------------------------------------------------------
		static Function_FInverseSquare()
		{
			m_fd = new FunctionDetails(false, null, MT.LU("FUNC_FINVS_TITLE"), true, true, false, null, FuncList.FInverseSquare);

			m_astrDescription = new string[5];
			m_astrDescription[0] = MT.LU("FUNC_FINVS_DESC1");
			m_astrDescription[1] = MT.LU("FUNC_FINVS_DESC2");
			m_astrDescription[2] = MT.LU("FUNC_FINVS_DESC3");
			m_astrDescription[3] = MT.LU("FUNC_FINVS_DESC4");
			m_astrDescription[4] = MT.LU("FUNC_FINVS_DESC5");

			m_fd.m_astrDescription = m_astrDescription;
		}

		//---------------------------------------------------------------------------
		public static FunctionDetails GetFunctionDetails()
		{
			return m_fd;
		}

		//---------------------------------------------------------------------------
		public override string[] GetChannelQuestions()
		{	
			return new string[] {MT.LU("FUNC_FINVS_CHAN1")};	// Chan1 question
		}

		//---------------------------------------------------------------------------
		public override void GetNameAndUnitGuess(out string strName, out string strUnit, out float fMin, out float fMax, out int nNdp, out bool bAuto)
		{
			strName		= m_astrChannels[0];
			strUnit		= m_astrUnits[0];
			fMin		= m_afMins[0];
			fMax		= m_afMaxs[0];
			nNdp		= m_anDps[0];
			bAuto		= true;
		}

		//---------------------------------------------------------------------------
		public override void GetParameterGuess(out string[] astrParams, out float[] afParams)
		{
			astrParams = new string[2];
			astrParams[0] = MT.LU("FUNC_FINVS_PARAM1");	// Param1 description
			astrParams[1] = MT.LU("FUNC_FINVS_PARAM2");	// param2 description

			afParams = new float[2];
			afParams[0] = 1;
			afParams[1] = 1;
		}

		//---------------------------------------------------------------------------
		protected override float DoCalculation(int nReading, float[] afSourceData, TimeSpan ts)
		{
			float fRet;

			// Only NaN is screened. A zero reading reaches the division, where float arithmetic
			// gives infinity, or NaN when A is 0.
			if(float.IsNaN(afSourceData[0]))
				fRet = float.NaN;
			else
			{
				// Because the reading is squared, a negative reading gives the same result as its
				// positive value. With the defaults, x = 2 gives 1 / 4 + 1 = 1.25.
				fRet = m_afParams[0] / (afSourceData[0] * afSourceData[0]) + m_afParams[1];
			}

			return fRet;
		}


	} 
}
