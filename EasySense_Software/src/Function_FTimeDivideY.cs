/*
 * Divides elapsed time by a single source channel and applies a scale and an offset, giving param0
 * × t / y + param1. Time comes from the shared data settings in DS and the reading index, so
 * nothing is kept between calls.
 */
using System;
using System.Windows.Forms;
using System.Drawing.Drawing2D;


using JalreNex;

namespace EasySense_Software
{
	public class Function_FTimeDivideY : FunctionBase
	{
		#region Data
		private static string[]				m_astrDescription;
		private static FunctionBase.FunctionDetails m_fd;
		#endregion

		static Function_FTimeDivideY()
		{
			m_fd = new FunctionBase.FunctionDetails(false, null,	MT.LU("FUNC_FTIMEDIVX_TITLE"), true, true, false, null,			FunctionBase.FuncList.FTimeDivideY);
	
			m_astrDescription = new String[5];
			m_astrDescription[0] = MT.LU("FUNC_FTIMEDIVX_DESC1");
			m_astrDescription[1] = MT.LU("FUNC_FTIMEDIVX_DESC2");
			m_astrDescription[2] = MT.LU("FUNC_FTIMEDIVX_DESC3");
			m_astrDescription[3] = MT.LU("FUNC_FTIMEDIVX_DESC4");
			m_astrDescription[4] = MT.LU("FUNC_FTIMEDIVX_DESC5");
			m_fd.m_astrDescription = m_astrDescription;
		}

		public static FunctionBase.FunctionDetails GetFunctionDetails()
		{
			return m_fd;
		}

		public override string[] GetChannelQuestions()
		{
			return new string[] {MT.LU("FUNC_FTIMEDIVX_CHAN1")};
		}

		public override void GetNameAndUnitGuess(out string strName, out string strUnit, out float fMin, out float fMax, out int nNdp, out bool bAuto)
		{
			strName = MT.LU("FUNC_FTIMEDIVX_GNAME");
			strUnit = MT.LU("FUNC_FTIMEDIVX_GUNIT");
			fMin = m_afMins[0];
			fMax = m_afMaxs[0];
			nNdp = m_anDps[0];
			bAuto = true;
		}

		public override void GetParameterGuess(out string[] astrParams, out float[] afParams)
		{
			astrParams = new string[2];
			astrParams[0] = MT.LU("FUNC_FTIMEDIVX_PARAM1");
			astrParams[1] = MT.LU("FUNC_FTIMEDIVX_PARAM2");
			afParams = new float[2];
			afParams[0] = 1.0F;
			afParams[1] = 1.0F;
		}

		protected override float DoCalculation(int nReading, float[] afSourceData, TimeSpan ts)
		{
			double fT;
			float fOut = float.NaN;
			
			// Only the continuous and timestamp data modes supply a time; any other mode gives
			// NaN.
			if (DS.nDataMode == DS.DataModeType.Continuous || DS.nDataMode == DS.DataModeType.Timestamp)
			{
				if (DS.nDataMode == DS.DataModeType.Continuous)
				{
					// Continuous mode spaces readings evenly: a 0.5 s interval at reading 4 gives
					// t = 2 s.
					fT = DS.tsInterval.TotalSeconds * nReading;
				}
				else
				{
					// Timestamp mode reads the stored time for this reading, so nReading must be a
					// valid index into DS.atsTimeStamps.
					fT = DS.atsTimeStamps[nReading].TotalSeconds;
				}

				// Example: t = 2 and y = 4, with both parameters 1, give 1 × 2 / 4 + 1 = 1.5.
				if (!float.IsNaN(afSourceData[0]))
					fOut = (float)(m_afParams[0] * fT / afSourceData[0] +  (double)m_afParams[1]);
			}
	
			return fOut;
		}
	}	
}
