/*
 * Produces a derived channel equal to a user factor times the change in the source value over four
 * readings, divided by the time between those readings. Instance fields keep a four-deep history
 * of readings and times. Initialise clears this history, and DoCalculation shifts it on every
 * call. Results start only on the fifth call, and only in Continuous or Timestamp data mode. When
 * logging stops, DoStopModifications moves the stored results two places earlier, so that each
 * value sits between the two readings it was computed from.
 */
using System;
using System.Windows.Forms;
using JalreNex;
using CalroVan;
using System.Xml.Serialization;

namespace EasySense_Software
{
    public class Function_LinearAcceleration : FunctionBase
    {
        private static string[] m_astrDescription;
        private static FunctionDetails m_fd;

        /// <summary>
        /// Counts calls up to 4. Until it reaches 4, the oldest slot does not yet hold a real
        /// reading, so the result is NaN.
        /// </summary>
        private int m_nHistory;
        /// <summary>
        /// M1 holds the reading and time from the previous call, and M4 holds those from four calls
        /// back.
        /// </summary>
        private double m_fReadingHistoryM1;
        private double m_fTimeHistoryM1;

        private double m_fReadingHistoryM2;
        private double m_fTimeHistoryM2;

        private double m_fReadingHistoryM3;
        private double m_fTimeHistoryM3;

        private double m_fReadingHistoryM4;
        private double m_fTimeHistoryM4;

        static Function_LinearAcceleration()
        {
            m_fd = new FunctionDetails(
                true,
                MT.LU("FUNC_MOLINACL_GROUP"),
                MT.LU("FUNC_MOLINACL_TITLE"),
                true,
                true,
                false,
                null,
                FuncList.LinearAcceleration);

            m_astrDescription = new string[5];
            m_astrDescription[0] = MT.LU("FUNC_MOLINACL_DESC1");
            m_astrDescription[1] = MT.LU("FUNC_MOLINACL_DESC2");
            m_astrDescription[2] = MT.LU("FUNC_MOLINACL_DESC3");
            m_astrDescription[3] = MT.LU("FUNC_MOLINACL_DESC4");
            m_astrDescription[4] = MT.LU("FUNC_MOLINACL_DESC5");
            m_fd.m_astrDescription = m_astrDescription;
        }
		
		#region Service functions
		public static FunctionDetails GetFunctionDetails()
		{
			return m_fd;
		}

		public override string[] GetChannelQuestions()
		{
			return new string[] { MT.LU("FUNC_MOLINACL_CHAN1") };
		}

		public override void GetNameAndUnitGuess(out string strName, out string strUnit, out float fMin, out float fMax, out int nNdp, out bool bAuto)
		{
			strName = MT.LU("FUNC_MOLINACL_GNAME");
			strUnit = MT.LU("FUNC_MOLINACL_GUNIT");
			// The defaults come from element 0 of the inherited range and decimal-place arrays.
			fMin = m_afMins[0];
			fMax = m_afMaxs[0];
			nNdp = m_anDps[0];
			bAuto = true;
		}

		public override void GetParameterGuess(out string[] astrParams, out float[] afParams)
		{
			astrParams = new string[1];
			astrParams[0] = MT.LU("FUNC_MOLINACL_PARAM1");
			afParams = new float[1];
			// Parameter 0 multiplies every result. The default of 1 leaves the quotient unscaled.
			afParams[0] = 1;
		}
		#endregion

		public override void Initialise()
		{
			base.Initialise();
			// Initialise must run before each new run of readings, so the first four calls are
			// treated as warm-up again.
			m_nHistory = 0;
            m_fReadingHistoryM1 = 0;
            m_fTimeHistoryM1 = 0;

            m_fReadingHistoryM2 = 0;
            m_fTimeHistoryM2 = 0;

            m_fReadingHistoryM3 = 0;
            m_fTimeHistoryM3 = 0;

            m_fReadingHistoryM4 = 0;
            m_fTimeHistoryM4 = 0;
		}

		protected override float DoCalculation(int nReading, float[] afSourceData, TimeSpan ts)
		{
			float fResult = float.NaN;
			// In any other data mode, the result is NaN and the history is not touched.
			if (DS.nDataMode == DS.DataModeType.Continuous || DS.nDataMode == DS.DataModeType.Timestamp)
			{
				double fTimeNow;
				if (DS.nDataMode == DS.DataModeType.Continuous)
				{
					// Calculate Time in seconds from data interval and reading number
					fTimeNow = DS.tsInterval.TotalSeconds * nReading;
				}
				else
				{
					// Convert timestamp to total seconds
					fTimeNow = DS.atsTimeStamps[nReading].TotalSeconds;
				}

				// Trace: the first four calls only fill M1 to M4. On the fifth call, M4 holds the
				// first reading.
				if (m_nHistory < 4)
				{
					m_nHistory++;
				}
				else
				{
					double f0 = m_fReadingHistoryM4;
					double f1 = afSourceData[0];
					// A NaN at either end leaves the result as NaN. The current NaN still enters
					// the history below.
					if ((!double.IsNaN(f0)) & (!double.IsNaN(f1)))
					{
						double fTime0 = m_fTimeHistoryM4;
						double fTime1 = fTimeNow;
						// Example with a 0.1 s interval: the first reading is 1.0 at 0.0 s and the
						// fifth is 1.8 at 0.4 s. With factor 1, this gives (1.8 − 1.0) / 0.4 =
						// 2.0.
						fResult = (float)(m_afParams[0] * (f1 - f0) / (fTime1 - fTime0));
					}
				}

                // The history shifts oldest first, so no slot is overwritten before it is copied.
                // The current reading and time always enter M1.
                m_fReadingHistoryM4 = m_fReadingHistoryM3;
                m_fReadingHistoryM3 = m_fReadingHistoryM2;
                m_fReadingHistoryM2 = m_fReadingHistoryM1;
                m_fReadingHistoryM1 = afSourceData[0];
                m_fTimeHistoryM4 = m_fTimeHistoryM3;
                m_fTimeHistoryM3 = m_fTimeHistoryM2;
                m_fTimeHistoryM2 = m_fTimeHistoryM1;
				m_fTimeHistoryM1 = fTimeNow;
			}

			return fResult;
		}

		public override bool DoStopModifications()
		{
			// Rewrites, in place, the stored output of this function's own channel, found by
			// m_nChannel.
			ChannelInfo ciMe = (ChannelInfo)DS.alChannelInfo[m_nChannel];
			int nSize = ciMe.nDataSize;

			// Afterwards, index i holds the value computed from readings i−2 and i+2. The loop
			// does nothing when there are fewer than three points.
			for (int i = 0; i < nSize - 2 ; i++)
			{
				ciMe.fData[i] = ciMe.fData[i + 2];
			}

			// The two freed slots at the end are set to NaN only when there are five or more
			// points.
			if (nSize >= 5)
			{
				ciMe.fData[nSize - 2] = float.NaN;
				ciMe.fData[nSize - 1] = float.NaN;
			}
            return true;
		}
	}
}
