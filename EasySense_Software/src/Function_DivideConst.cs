/*
 * Divides one source channel by a user-set constant, reading by reading. The static constructor
 * builds the shared FunctionDetails and its descriptions once. The instance side asks one channel
 * question and copies its default name, unit, range and decimal places from entry 0 of the
 * inherited arrays. It offers one parameter, the divisor, which defaults to 1.
 */
using System;
using JalreNex;

namespace EasySense_Software
{
	public class Function_DivideConst : FunctionBase 
	{
		static string[] m_astrDescription;
		static FunctionDetails m_fd;

		//---------------------------------------------------------------------------
		static Function_DivideConst()
		{
			m_fd = new FunctionDetails(true, MT.LU("FUNC_GNDIV_GROUP"), MT.LU("FUNC_GNDIV_TITLE"), true, true, false, null, FuncList.DivideConst);

			m_astrDescription = new string[5];
			m_astrDescription[0] = MT.LU("FUNC_GNDIV_DESC1");
			m_astrDescription[1] = MT.LU("FUNC_GNDIV_DESC2");
			m_astrDescription[2] = MT.LU("FUNC_GNDIV_DESC3");
			m_astrDescription[3] = MT.LU("FUNC_GNDIV_DESC4");
			m_astrDescription[4] = MT.LU("FUNC_GNDIV_DESC5");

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
			return new string[] {MT.LU("FUNC_GNDIV_CHAN1")};	// Chan1 question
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
			astrParams = new string[1];
			astrParams[0] = MT.LU("FUNC_GNDIV_PARAM1");	// Param1 description

			afParams = new float[1];
			// A default of 1 leaves readings unchanged until the user sets a divisor.
			afParams[0] = 1;
		}

		//---------------------------------------------------------------------------
		protected override float DoCalculation(int nReading, float[] afSourceData, TimeSpan ts)
		{
			float fRet;

			// A zero divisor gives NaN for every reading instead of infinity, and a NaN reading
			// also gives NaN.
			if(float.IsNaN(afSourceData[0]) || m_afParams[0] == 0)
				fRet = float.NaN;
			else
			{
				// For a reading of 10 and a divisor of 4 the result is 2.5.
				fRet = afSourceData[0] / m_afParams[0];
			}

			return fRet;
		}


	} 
}
