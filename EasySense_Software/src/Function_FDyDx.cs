/*
 * Computes a scaled gradient between consecutive readings of two source channels, X in slot 0 and
 * Y in slot 1. Initialise clears the stored previous point. DoCalculation divides the change in Y
 * by the change in X since that point, then stores the current point, so results depend on calls
 * arriving in reading order.
 */
using System;
using System.Windows.Forms;
using System.Drawing.Drawing2D;


using JalreNex;

namespace EasySense_Software
{
	public class Function_FDyDx : FunctionBase
	{
		#region Data
		private static string[]				m_astrDescription;
		private static FunctionBase.FunctionDetails m_fd;

		/// <summary>
		/// Set by Initialise so that the first reading, which has no predecessor, yields NaN.
		/// </summary>
		private bool						m_bFirstReading;
		private double						m_fYHistory;
		private double						m_fXHistory;		// Use doubles here to avoid rounding erros on files from imports, i.e. matching values of timestamps.
		#endregion

		static Function_FDyDx()
		{
			m_fd = new FunctionBase.FunctionDetails(false, null,	MT.LU("FUNC_FDYDX_TITLE"),	true, true, false, null,			FunctionBase.FuncList.FDyDx);
	
			m_astrDescription = new String[5];
			m_astrDescription[0] = MT.LU("FUNC_FDYDX_DESC1");
			m_astrDescription[1] = MT.LU("FUNC_FDYDX_DESC2");
			m_astrDescription[2] = MT.LU("FUNC_FDYDX_DESC3");
			m_astrDescription[3] = MT.LU("FUNC_FDYDX_DESC4");
			m_astrDescription[4] = MT.LU("FUNC_FDYDX_DESC5");
			m_fd.m_astrDescription = m_astrDescription;
		}

		public static FunctionBase.FunctionDetails GetFunctionDetails()
		{
			return m_fd;
		}

		public override string[] GetChannelQuestions()
		{
			return new string[] {MT.LU("FUNC_FDYDX_CHAN1"), MT.LU("FUNC_FDYDX_CHAN2")};
		}

		public override void GetNameAndUnitGuess(out string strName, out string strUnit, out float fMin, out float fMax, out int nNdp, out bool bAuto)
		{
			// Takes the output's name, unit, range and decimal places from channel 1, the Y
			// channel.
			strName = m_astrChannels[1];
			strUnit = m_astrUnits[1];
			fMin = m_afMins[1];
			fMax = m_afMaxs[1];
			nNdp = m_anDps[1];
			bAuto = true;
		}

		public override void GetParameterGuess(out string[] astrParams, out float[] afParams)
		{
			astrParams = new string[1];
			astrParams[0] = MT.LU("FUNC_FDYDX_PARAM1");
			afParams = new float[1];
			afParams[0] = 1.0F;
		}
		
		public override void Initialise()
		{
			base.Initialise();

			m_bFirstReading = true;
			m_fYHistory = 0;
			m_fXHistory = 0;
		}

		protected override float DoCalculation(int nReading, float[] afSourceData, TimeSpan ts)
		{
			float fOut = float.NaN;

			if (m_bFirstReading == true)
			{
				m_bFirstReading = false;
			}
			else
			{
				// The result stays NaN if either point is NaN, or if X is unchanged, which would
				// divide by zero. Example: previous (2, 10), current (4, 16) and parameter 1 give
				// 6 / 2 = 3.
				if (!float.IsNaN(afSourceData[0]) && !float.IsNaN(afSourceData[1]) && !double.IsNaN(m_fYHistory) && !double.IsNaN(m_fXHistory) && afSourceData[0] != m_fXHistory)
				{
					fOut = (float)((double)m_afParams[0] * (afSourceData[1] - m_fYHistory) / (afSourceData[0] - m_fXHistory));	
				}
			}

			// Stored even when NaN, so a NaN reading also makes the following result NaN.
			m_fYHistory = afSourceData[1];
			m_fXHistory = afSourceData[0];
			
			return fOut;
		}

	}	
}
