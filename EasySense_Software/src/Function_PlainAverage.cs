/*
 * Averages one source channel in consecutive, non-overlapping groups of N readings, where N is
 * parameter 0 rounded to the nearest whole number. Only the reading that completes a group gets a
 * value; the rest get NaN. Initialise zeroes the sum and count that DoCalculation carries between
 * calls.
 */
using System;
using System.Windows.Forms;
using System.Drawing.Drawing2D;


using JalreNex;

namespace EasySense_Software
{
	public class Function_PlainAverage : FunctionBase
	{
		#region Data
		private static string[]				m_astrDescription;
		private static FunctionBase.FunctionDetails m_fd;

		private int							m_nSampleNumber;
		private float						m_fTotal;
		#endregion

		static Function_PlainAverage()
		{
			m_fd = new FunctionBase.FunctionDetails(false, null,	MT.LU("FUNC_FPLNAV_TITLE"), true, true, false, null,			FunctionBase.FuncList.PlainAverage);
	
			m_astrDescription = new String[5];
			m_astrDescription[0] = MT.LU("FUNC_FPLNAV_DESC1");
			m_astrDescription[1] = MT.LU("FUNC_FPLNAV_DESC2");
			m_astrDescription[2] = MT.LU("FUNC_FPLNAV_DESC3");
			m_astrDescription[3] = MT.LU("FUNC_FPLNAV_DESC4");
			m_astrDescription[4] = MT.LU("FUNC_FPLNAV_DESC5");
			m_fd.m_astrDescription = m_astrDescription;
		}

		public static FunctionBase.FunctionDetails GetFunctionDetails()
		{
			return m_fd;
		}

		public override string[] GetChannelQuestions()
		{
			return new string[] {MT.LU("FUNC_FPLNAV_CHAN1")};
		}

		public override void GetNameAndUnitGuess(out string strName, out string strUnit, out float fMin, out float fMax, out int nNdp, out bool bAuto)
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
			astrParams = new string[1];
			astrParams[0] = MT.LU("FUNC_FPLNAV_PARAM1");
			afParams = new float[1];
			afParams[0] = 1.0F;
		}

		public override void Initialise()
		{
			base.Initialise();

			m_nSampleNumber = 0;
			m_fTotal = 0.0F;
		}

		protected override float DoCalculation(int nReading, float[] afSourceData, TimeSpan ts)
		{
			float fOut = float.NaN;
			// Rounds by adding 0.5 and then truncating, so a parameter of 4.5 gives 5.
			int nSampleCount = (int)(m_afParams[0] + 0.5F);
			m_fTotal += afSourceData[0];
			m_nSampleNumber++;
			// Example with N = 2: readings 3, 5, 10, 20 give NaN, 4, NaN, 15. After a group
			// completes, the sum and count restart, so a NaN only spoils its own group.
			if (m_nSampleNumber == nSampleCount)
			{
				fOut = m_fTotal / nSampleCount;
				m_fTotal = 0F;
				m_nSampleNumber = 0;
			}
			
			return fOut;
		}

		
	}	
}
