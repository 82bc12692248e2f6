/*
 * Maps one source channel through A*ln(x*B) + C, with A, B and C from parameters 0, 1 and 2, each
 * defaulting to 1. Default display settings come from entry 0 of the inherited channel arrays. The
 * static constructor builds the single FunctionDetails that GetFunctionDetails returns to every
 * caller.
 */
using System;
using JalreNex;

namespace EasySense_Software
{
	public class Function_FLoge: FunctionBase 
	{
		static string[] m_astrDescription;
		static FunctionDetails m_fd;

		//---------------------------------------------------------------------------
		static Function_FLoge()
		{
			m_fd = new FunctionDetails(false, null, MT.LU("FUNC_FLOGE_TITLE"), true, true, false, null, FuncList.FLoge);

			m_astrDescription = new string[5];
			m_astrDescription[0] = MT.LU("FUNC_FLOGE_DESC1");
			m_astrDescription[1] = MT.LU("FUNC_FLOGE_DESC2");
			m_astrDescription[2] = MT.LU("FUNC_FLOGE_DESC3");
			m_astrDescription[3] = MT.LU("FUNC_FLOGE_DESC4");
			m_astrDescription[4] = MT.LU("FUNC_FLOGE_DESC5");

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
			return new string[] {MT.LU("FUNC_FLOGE_CHAN1")};	// Chan1 question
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
			astrParams = new string[3];
			astrParams[0] = MT.LU("FUNC_FLOGE_PARAM1");	// Param1 description
			astrParams[1] = MT.LU("FUNC_FLOGE_PARAM2");	// Param2 description
			astrParams[2] = MT.LU("FUNC_FLOGE_PARAM3");	// Param3 description

			// Defaults of 1 make the result ln(x) + 1.
			afParams = new float[3];
			afParams[0] = 1;
			afParams[1] = 1;
			afParams[2] = 1;

		}

		//---------------------------------------------------------------------------
		protected override float DoCalculation(int nReading, float[] afSourceData, TimeSpan ts)
		{
			float fRet;

			// Only NaN is screened here. Math.Log itself returns negative infinity when x*B is
			// zero and NaN when it is negative.
			if(float.IsNaN(afSourceData[0]))
				fRet = float.NaN;
			else
			{
				// B scales the reading inside the logarithm, which is the same as adding A*ln(B).
				// With the defaults, x = 1 gives 0 + 1 = 1, and x = e gives 2.
				fRet = (float)(m_afParams[0] * Math.Log(afSourceData[0] * m_afParams[1]) + m_afParams[2]);
			}

			return fRet;
		}


	} 
}
