/*
 * Averages three source channels reading by reading, and gives NaN when any of the three is NaN. A
 * static constructor builds one shared FunctionDetails with its five description strings, and
 * GetFunctionDetails hands it out. The instance overrides supply three channel prompts. They take
 * the default name, unit, range and decimal places from entry 0 of the inherited channel arrays
 * and declare no parameters.
 */
using System;
using JalreNex;

namespace EasySense_Software
{
	public class Function_AverageOf3 : FunctionBase 
	{
		static string[] m_astrDescription;
		static FunctionDetails m_fd;

		//---------------------------------------------------------------------------
		static Function_AverageOf3()
		{
			m_fd = new FunctionDetails(true, MT.LU("FUNC_GNAV3_GROUP"), MT.LU("FUNC_GNAV3_TITLE"), true, true, false, null, FuncList.AverageOf3);

			m_astrDescription = new string[5];
			m_astrDescription[0] = MT.LU("FUNC_GNAV3_DESC1");
			m_astrDescription[1] = MT.LU("FUNC_GNAV3_DESC2");
			m_astrDescription[2] = MT.LU("FUNC_GNAV3_DESC3");
			m_astrDescription[3] = MT.LU("FUNC_GNAV3_DESC4");
			m_astrDescription[4] = MT.LU("FUNC_GNAV3_DESC5");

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
			return new string[] {MT.LU("FUNC_GNAV3_CHAN1"),	// Chan1 question
								 MT.LU("FUNC_GNAV3_CHAN2"),	// Chan2 question
								 MT.LU("FUNC_GNAV3_CHAN3")};	// Chan3 question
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
			// Both outputs are null, so this function asks for no constants.
			astrParams = null;
			afParams = null;
		}

		//---------------------------------------------------------------------------
		protected override float DoCalculation(int nReading, float[] afSourceData, TimeSpan ts)
		{
			float fAvg = float.NaN;
			// A single NaN input makes the whole result NaN rather than an average of the other
			// two.
			if(float.IsNaN(afSourceData[0]) || float.IsNaN(afSourceData[1]) || float.IsNaN(afSourceData[2]))
				fAvg = float.NaN;
			else
			{
				// For readings 2, 4 and 9 the sum is 15, and dividing by 3 gives 5.
				fAvg = (afSourceData[0] + afSourceData[1] + afSourceData[2]) / 3f;
			}

			return fAvg;
		}
	} 
}
