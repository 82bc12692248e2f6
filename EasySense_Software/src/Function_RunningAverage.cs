/*
 * Smooths one source channel with a moving average over a window of N readings, where N is
 * parameter 0 cut to a whole number (3.7 gives 3). The window array exists only after Initialise,
 * which therefore has to run before DoCalculation. Once recording ends, DoStopModifications moves
 * the output back by half a window.
 */
using System;
using System.Windows.Forms;
using System.Drawing.Drawing2D;


using JalreNex;

namespace EasySense_Software
{
	public class Function_RunningAverage : FunctionBase
	{
		#region Data
		private static string[]				m_astrDescription;
		private static FunctionBase.FunctionDetails m_fd;

		private int							m_nHistory;
		private float[]						m_afReadings;
		#endregion

		static Function_RunningAverage()
		{
			m_fd = new FunctionBase.FunctionDetails(false, null,	MT.LU("FUNC_FRUNAV_TITLE"),	true, true, false, null,					FunctionBase.FuncList.RunningAverage);
	
			m_astrDescription = new String[5];
			m_astrDescription[0] = MT.LU("FUNC_FRUNAV_DESC1");
			m_astrDescription[1] = MT.LU("FUNC_FRUNAV_DESC2");
			m_astrDescription[2] = MT.LU("FUNC_FRUNAV_DESC3");
			m_astrDescription[3] = MT.LU("FUNC_FRUNAV_DESC4");
			m_astrDescription[4] = MT.LU("FUNC_FRUNAV_DESC5");
			m_fd.m_astrDescription = m_astrDescription;
		}

		public static FunctionBase.FunctionDetails GetFunctionDetails()
		{
			return m_fd;
		}

		public override string[] GetChannelQuestions()
		{
			return new string[] {MT.LU("FUNC_FRUNAV_CHAN1")};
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
			astrParams[0] = MT.LU("FUNC_FRUNAV_PARAM1");
			afParams = new float[1];
			afParams[0] = 1.0F;
		}

		public override void Initialise()
		{
			base.Initialise();

			m_nHistory = 0;
			m_afReadings = new float[(int)m_afParams[0]];
		}

		protected override float DoCalculation(int nReading, float[] afSourceData, TimeSpan ts)
		{
			float fOut = float.NaN;
			
			int nLen = m_afReadings.Length;
			// Drops the oldest reading by moving every entry one slot left, so the newest always
			// sits at the end.
			for (int i=0 ; i<nLen-1 ; i++)
			{
				m_afReadings[i] = m_afReadings[i+1];
			}
			m_afReadings[nLen-1] = afSourceData[0];

			// The result is NaN until N readings have arrived, which keeps the zero-filled start
			// of the array out of every average.
			if (m_nHistory < (nLen-1))
			{
				m_nHistory++;
			}
			else
			{
				fOut = 0;
				int nCount = 0;
				// Only non-NaN entries are summed and counted. Example with N = 2: readings 5, 7,
				// 9 give NaN, 6, 8.
				for (int i=0 ; i<nLen ; i++)
				{
					if (!float.IsNaN(m_afReadings[i]))
					{
						fOut += m_afReadings[i];
						nCount++;
					}
				}
				fOut /= nCount;
			}
			
			return fOut;
		}

		public override bool DoStopModifications()
		{
			ChannelInfo ci = (ChannelInfo)DS.alChannelInfo[m_nChannel];
			int nDataSize = ci.nDataSize;
			// Halving uses integer division, so N = 4 and N = 5 both shift by 2: the value at i +
			// 2 moves to i, and the last 2 slots become NaN.
			int nHalfSize = m_afReadings.Length / 2;
			for (int i=0 ; i<nDataSize-nHalfSize ; i++)
			{
				ci.fData[i] = ci.fData[i+nHalfSize];
			}

			for (int i=Math.Max(0, nDataSize-nHalfSize) ; i<nDataSize ; i++)
			{
				ci.fData[i] = float.NaN;
			}
			
			return true;
		}
	}	
}
