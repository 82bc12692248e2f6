/*
 * Squares each reading of one source channel and multiplies it by parameter 0; nothing is kept
 * between readings.
 */
using System;
using System.Windows.Forms;
using System.Drawing.Drawing2D;


using JalreNex;

namespace EasySense_Software
{
	public class Function_XSquared : FunctionBase
	{
		
		
		
#region Data
		private static string[]				m_astrDescription;
		private static FunctionBase.FunctionDetails m_fd;
#endregion

		static Function_XSquared()
		{
			m_fd = new FunctionBase.FunctionDetails(false, null,	MT.LU("FUNC_FXSQUARED_TITLE"), true, true, false, null, FunctionBase.FuncList.XSquared);
	
			m_astrDescription = new String[5];
			m_astrDescription[0] = MT.LU("FUNC_FXSQUARED_DESC1");
			m_astrDescription[1] = MT.LU("FUNC_FXSQUARED_DESC2");
			m_astrDescription[2] = MT.LU("FUNC_FXSQUARED_DESC3");
			m_astrDescription[3] = MT.LU("FUNC_FXSQUARED_DESC4");
			m_astrDescription[4] = MT.LU("FUNC_FXSQUARED_DESC5");
			m_fd.m_astrDescription = m_astrDescription;
		}

		public static FunctionBase.FunctionDetails GetFunctionDetails()
		{
			return m_fd;
		}

		public override string[] GetChannelQuestions()
		{
			return new string[] {MT.LU("FUNC_FXSQUARED_CHAN1")};
		}

		public override void GetNameAndUnitGuess(out string strName, out string strUnit, out float fMin, out float fMax, out int nNdp, out bool bAuto)
		{
			// The guessed name and unit come from fixed text, with a fixed range of 0 to 100 and
			// one decimal place, rather than from the source channel.
			strName = MT.LU("FUNC_FXSQUARED_GNAME");
			strUnit = MT.LU("FUNC_FXSQUARED_GUNIT");
			fMin = 0;
			fMax = 100;
			nNdp = 1;
			bAuto = true;
		}

		public override void GetParameterGuess(out string[] astrParams, out float[] afParams)
		{
			astrParams = new string[1];
			astrParams[0] = MT.LU("FUNC_FXSQUARED_PARAM1");
			afParams = new float[1];
			afParams[0] = 1.0F;
		}

		protected override float DoCalculation(int nReading, float[] afSourceData, TimeSpan ts)
		{
			float fOut = float.NaN;
			// A NaN reading gives NaN. Example: parameter 2 and reading 3 give 2 × 3 × 3 = 18; a
			// negative reading squares to a positive result, so −3 also gives 18.
			if (!float.IsNaN(afSourceData[0]))
				fOut = (float)(m_afParams[0] * afSourceData[0] * afSourceData[0]);

			return fOut;
		}

	}	
}
