/*
 * Differentiates one source channel with respect to time, scaled by parameter 0. Initialise must
 * run before a series so that the first-reading flag and the stored previous reading and time are
 * reset. DoCalculation then compares each reading with the one before it, so readings must be fed
 * in order. In Continuous mode the time is the interval times the reading index, and in Timestamp
 * mode it is the stored timestamp; in any other mode every result is NaN.
 */
using System;
using JalreNex;

namespace EasySense_Software
{
	public class Function_FDxDt : FunctionBase 
	{
		static string[] m_astrDescription;
		static FunctionDetails m_fd;

		/// <summary>
		/// True until the first reading has been stored, since that reading has no predecessor to
		/// take a difference from.
		/// </summary>
		bool m_bFirstReading;
		/// <summary>
		/// Previous reading and its time, kept as doubles between calls.
		/// </summary>
		double m_fReadingHistory;
		double m_fTimeHistory;

		//---------------------------------------------------------------------------
		static Function_FDxDt()
		{
			m_fd = new FunctionDetails(false, null, MT.LU("FUNC_FDXDT_TITLE"), true, true, false, null, FuncList.FDxDt);

			m_astrDescription = new string[5];
			m_astrDescription[0] = MT.LU("FUNC_FDXDT_DESC1");
			m_astrDescription[1] = MT.LU("FUNC_FDXDT_DESC2");
			m_astrDescription[2] = MT.LU("FUNC_FDXDT_DESC3");
			m_astrDescription[3] = MT.LU("FUNC_FDXDT_DESC4");
			m_astrDescription[4] = MT.LU("FUNC_FDXDT_DESC5");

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
			return new string[] {MT.LU("FUNC_FDXDT_CHAN1")};	// Chan1 question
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
			astrParams[0] = MT.LU("FUNC_FDXDT_PARAM1");	// Param1 description

			afParams = new float[1];
			afParams[0] = 1;
		}

		//---------------------------------------------------------------------------
		public override void Initialise()
		{
			base.Initialise();
			m_bFirstReading = true;
			m_fReadingHistory = 0;
			m_fTimeHistory = 0;
		}

		//---------------------------------------------------------------------------
		protected override float DoCalculation(int nReading, float[] afSourceData, TimeSpan ts)
		{
			float fRet = float.NaN;

			// In other data modes nothing is stored, and the result stays NaN.
			if(DS.nDataMode == DS.DataModeType.Continuous || DS.nDataMode == DS.DataModeType.Timestamp)
			{
				// Get our current time
				double fTime;

				if(DS.nDataMode == DS.DataModeType.Continuous)
					fTime = DS.tsInterval.TotalSeconds * nReading;
				else
					fTime = DS.atsTimeStamps[nReading].TotalSeconds;

				
				// The first reading only seeds the history and returns NaN.
				if(m_bFirstReading)
					m_bFirstReading = false;
				else
				{
					if(float.IsNaN(afSourceData[0]))
						fRet = float.NaN;
					else
					{
						// Example: with an interval of 0.5 s, readings 1 at index 0 and 3 at index
						// 1 give (3 - 1) / (0.5 - 0) = 4, then multiplied by parameter 0.
						fRet = (float)(m_afParams[0] * (afSourceData[0] - m_fReadingHistory) / (fTime - m_fTimeHistory));
					}
				}

				// Stored even when it is NaN, so the reading after a NaN also gives NaN.
				m_fReadingHistory = afSourceData[0];
				m_fTimeHistory = fTime;
			}
			return fRet;
		}


	} 
}
