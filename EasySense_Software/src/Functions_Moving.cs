/*
 * Two derived functions that estimate rates of change of one source over a window spanning four
 * readings. Time in seconds comes from the reading index in continuous mode or from stored
 * timestamps in timestamp mode; in any other mode they return NaN and keep no history.
 * Function_Acceleration differences the source once, and Function_Acceleration2ndD differences
 * those results a second time. Each keeps a shift register of past readings and times that
 * Initialise clears, so DoPost starts every pass from an empty window. After the pass,
 * DoStopModifications slides the output back so each value sits at the middle of the readings it
 * came from, and marks the unfilled tail as NaN.
 */
using System;
using System.Windows.Forms;
using CalroVan;
using JalreNex;

namespace EasySense_Software
{
    /// <summary>
    /// The result for reading n is parameter 0 times (x[n] - x[n-4]) / (t[n] - t[n-4]). For
    /// example, positions 1.0 and 3.0 four readings apart at 0.1 s intervals, with parameter 1,
    /// give 2.0 / 0.4 = 5.0.
    /// </summary>
    public class Function_Acceleration: FunctionBase
    {
        static string[] m_astrDescription;
        static FunctionBase.FunctionDetails m_fd;
        static Function_Acceleration()
        {
            m_fd = new FunctionBase.FunctionDetails(true, MT.LU("FUNC_MOACL_GROUP"), MT.LU("FUNC_MOACL_TITLE"), true, true, false, null,FuncList.Acceleration);
            m_astrDescription = new string[5];
            m_astrDescription[0] = MT.LU("FUNC_MOACL_DESC1");
            m_astrDescription[1] = MT.LU("FUNC_MOACL_DESC2");
            m_astrDescription[2] = MT.LU("FUNC_MOACL_DESC3");
            m_astrDescription[3] = MT.LU("FUNC_MOACL_DESC4");
            m_astrDescription[4] = MT.LU("FUNC_MOACL_DESC5");
            m_fd.m_astrDescription = m_astrDescription;
        }
        public static FunctionBase.FunctionDetails GetFunctionDetails()
        {
            return m_fd;
        }

        public override string[] GetChannelQuestions()
        {
            return new string[] { MT.LU("FUNC_MOACL_CHAN1") };
        }

        /// <summary>
        /// Name and unit come from fixed MT.LU keys, while range and decimal places are copied from
        /// source 0.
        /// </summary>
        public override void GetNameAndUnitGuess(out string strName,out string strUnit,out float fMin,out float fMax,out int nNdp,out bool bAuto)
        {
            strName = MT.LU("FUNC_MOACL_GNAME");
            strUnit=MT.LU("FUNC_MOACL_GUNIT");
            fMin=m_afMins[0]; fMax=m_afMaxs[0]; nNdp=m_anDps[0]; bAuto=true;            
        }

        /// <summary>
        /// Parameter 0 scales the result and defaults to 1.
        /// </summary>
        public override void GetParameterGuess(out string[] astrParams, out float[] afParams)
	    {
            astrParams = new string[1];
            astrParams[0] = MT.LU("FUNC_MOACL_PARAM1");
            afParams = new float[1];
            afParams[0] = 1;
        }

        /// <summary>
        /// Counts readings seen, stopping at 4; slot M1 holds the previous reading and M4 the
        /// reading four places back.
        /// </summary>
        int m_nHistory;
        double m_fReadingHistoryM1 = 0;
        double m_fTimeHistoryM1 = 0;
        double m_fReadingHistoryM2 = 0;
        double m_fTimeHistoryM2 = 0;
        double m_fReadingHistoryM3 = 0;
        double m_fTimeHistoryM3 = 0;
        double m_fReadingHistoryM4 = 0;
        double m_fTimeHistoryM4 = 0;

        /// <summary>
        /// Clears the window, so the first four readings of a pass give NaN again.
        /// </summary>
        public override void Initialise()
        {
            base.Initialise();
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

        /// <summary>
        /// Time in seconds is worked out here from the data mode and the reading index.
        /// </summary>
        protected override float DoCalculation(int nReading,float[] afSourceData,TimeSpan ts)
        {
            float fValue = Single.NaN;

            if (DS.nDataMode == DS.DataModeType.Continuous || DS.nDataMode== DS.DataModeType.Timestamp)
            {
                double fTime;
                if (DS.nDataMode == DS.DataModeType.Continuous)
                {
                    fTime = DS.tsInterval.TotalSeconds * nReading;
                }
                else
                {
                    fTime = DS.atsTimeStamps[nReading].TotalSeconds;
                }
                
                    
                // Readings 0 to 3 only fill the window and return NaN; from reading 4 on, the
                // oldest slot holds reading n-4.
                if (m_nHistory < 4)
                {
                    m_nHistory++;
                }
                else
                {
                    double fX1 = m_fReadingHistoryM4;
                    double fX2 = afSourceData[0];

                    // A NaN at either end gives NaN; because the window keeps shifting, a NaN
                    // input also spoils the result four readings later.
                    if ((!double.IsNaN(fX1)) && (!double.IsNaN(fX2)))
                    {
                        double fT1 = m_fTimeHistoryM4;
                        double fT2 = fTime;

                        // Equal times give an infinite or NaN result rather than an exception,
                        // since double division does not throw.
                        fValue = (float)((m_afParams[0] * (fX2 - fX1) / (fT2 - fT1)));
                    }
                }

                // The window shifts on every call, including during warm-up and for NaN inputs, so
                // once it is full slot M4 always trails by exactly four readings.
                m_fReadingHistoryM4 = m_fReadingHistoryM3;
                m_fReadingHistoryM3 = m_fReadingHistoryM2;
                m_fReadingHistoryM2 = m_fReadingHistoryM1;
                m_fReadingHistoryM1 = afSourceData[0];

                m_fTimeHistoryM4 = m_fTimeHistoryM3;
                m_fTimeHistoryM3 = m_fTimeHistoryM2;
                m_fTimeHistoryM2 = m_fTimeHistoryM1;
                m_fTimeHistoryM1 = fTime;
            }
            return fValue;            
        }

        /// <summary>
        /// The value at reading n covers readings n-4 to n, so moving every value back by two
        /// centres it on n-2; for example, the first result moves from index 4 to index 2.
        /// </summary>
        public override bool DoStopModifications()
        {
            ChannelInfo clci=(ChannelInfo)DS.alChannelInfo[m_nChannel];
            int nLp;
            int nMax = clci.nDataSize;

            for (nLp = 0; nLp < nMax - 2; nLp++)
            {
                clci.fData[nLp] = clci.fData[nLp + 2];
            }
            // With five or more points, the last two slots have no centred value and are set to
            // NaN.
            if (nMax >= 5)
            {
                clci.fData[nMax-2]=Single.NaN;
                clci.fData[nMax-1]=Single.NaN;
            }

            return true;
        }
    }

    /// <summary>
    /// Differences the source over a four-reading span to get a first-stage rate, then differences
    /// those rates over another four-reading span, scaled by parameter 0.
    /// </summary>
    public class Function_Acceleration2ndD : FunctionBase
    {
        static string[] m_astrDescription;
        static FunctionBase.FunctionDetails m_fd;
        static Function_Acceleration2ndD()
        {
            m_fd = new FunctionBase.FunctionDetails(true, MT.LU("FUNC_MOACL2_GROUP"), MT.LU("FUNC_MOACL2_TITLE"), true, true, false, null, FuncList.Acceleration2ndD);
            m_astrDescription = new string[5];
            m_astrDescription[0] = MT.LU("FUNC_MOACL2_DESC1");
            m_astrDescription[1] = MT.LU("FUNC_MOACL2_DESC2");
            m_astrDescription[2] = MT.LU("FUNC_MOACL2_DESC3");
            m_astrDescription[3] = MT.LU("FUNC_MOACL2_DESC4");
            m_astrDescription[4] = MT.LU("FUNC_MOACL2_DESC5");
            m_fd.m_astrDescription = m_astrDescription;
        }
        public static FunctionBase.FunctionDetails GetFunctionDetails()
        {
            return m_fd;
        }

        public override string[] GetChannelQuestions()
        {
            return new string[] { MT.LU("FUNC_MOACL2_CHAN1") };
        }

        public override void GetNameAndUnitGuess(out string strName, out string strUnit, out float fMin, out float fMax, out int nNdp, out bool bAuto)
        {
            strName = MT.LU("FUNC_MOACL2_GNAME");
            strUnit = MT.LU("FUNC_MOACL2_GUNIT");
            fMin = m_afMins[0]; fMax = m_afMaxs[0]; nNdp = m_anDps[0]; bAuto = true;
        }

        public override void GetParameterGuess(out string[] astrParams, out float[] afParams)
        {
            astrParams = new string[1];
            astrParams[0] = MT.LU("FUNC_MOACL2_PARAM1");
            afParams = new float[1];
            afParams[0] = 1;
        }

        /// <summary>
        /// Counts up to 4 while the position window fills, then on to 8 while the rate window
        /// fills.
        /// </summary>
        int m_nHistory;
        double m_fReadingHistoryM1 = 0;
        double m_fTimeHistoryM1 = 0;
        double m_fReadingHistoryM2 = 0;
        double m_fTimeHistoryM2 = 0;
        double m_fReadingHistoryM3 = 0;
        double m_fTimeHistoryM3 = 0;
        double m_fReadingHistoryM4 = 0;
        double m_fTimeHistoryM4 = 0;

        /// <summary>
        /// Second window, holding first-stage rates together with the time of the reading at which
        /// each was computed.
        /// </summary>
        double m_fVelocityHistoryM1 = 0;
        double m_fVelTimeHistoryM1 = 0;
        double m_fVelocityHistoryM2 = 0;
        double m_fVelTimeHistoryM2 = 0;
        double m_fVelocityHistoryM3 = 0;
        double m_fVelTimeHistoryM3 = 0;
        double m_fVelocityHistoryM4 = 0;
        double m_fVelTimeHistoryM4 = 0;

        public override void Initialise()
        {
            base.Initialise();
            m_nHistory = 0;
            m_fReadingHistoryM1 = 0;
            m_fTimeHistoryM1 = 0;
            m_fReadingHistoryM2 = 0;
            m_fTimeHistoryM2 = 0;
            m_fReadingHistoryM3 = 0;
            m_fTimeHistoryM3 = 0;
            m_fReadingHistoryM4 = 0;
            m_fTimeHistoryM4 = 0;

            m_fVelocityHistoryM1 = 0;
            m_fVelTimeHistoryM1 = 0;
            m_fVelocityHistoryM2 = 0;
            m_fVelTimeHistoryM2 = 0;
            m_fVelocityHistoryM3 = 0;
            m_fVelTimeHistoryM3 = 0;
            m_fVelocityHistoryM4 = 0;
            m_fVelTimeHistoryM4 = 0;
        }

     
        /// <summary>
        /// Time in seconds is worked out here from the data mode and the reading index, as in
        /// Function_Acceleration.
        /// </summary>
        protected override float DoCalculation(int nReading, float[] afSourceData, TimeSpan ts)
        {
            float fValue = Single.NaN;

            double fTime;
            double fVelocity=Double.NaN;
            if (DS.nDataMode == DS.DataModeType.Continuous || DS.nDataMode == DS.DataModeType.Timestamp)
            {

                if (DS.nDataMode == DS.DataModeType.Continuous)
                {
                    fTime = DS.tsInterval.TotalSeconds * nReading;
                }
                else
                {
                    fTime = DS.atsTimeStamps[nReading].TotalSeconds;
                }
                
                // Readings 0 to 3 fill the position window, and the first rate appears at reading
                // 4.
                if (m_nHistory < 4)
                {
                    m_nHistory++;
                }
                else
                {
                    double fX1 = m_fReadingHistoryM4;
                    double fX2 = afSourceData[0];

                    if ((!double.IsNaN(fX1)) && (!double.IsNaN(fX2)))
                    {
                        double fT1 = m_fTimeHistoryM4;
                        double fT2 = fTime;

                         // If either position is NaN, fVelocity stays NaN and NaN is stored as that
                         // reading's velocity.
                         fVelocity = (float)((fX2 - fX1) / (fT2 - fT1));

                         // Readings 4 to 7 only fill the rate window, so the first result comes at
                         // reading 8 as parameter 0 times (v8 - v4) / (t8 - t4). A NaN position
                         // skips this count, so gaps delay the first result even though the rate
                         // window still shifts.
                         if (m_nHistory < 8)
                         {
                             m_nHistory++;
                         }
                         else
                         {
                             double fV1 = m_fVelocityHistoryM4;
                             double fV2 = fVelocity;
                             
                             // A NaN rate at either end gives NaN, and equal times give an
                             // infinite or NaN value rather than an exception.
                             if ((!double.IsNaN(fV1)) && (!double.IsNaN(fV2)))
                             {
                                 double fT3 = m_fVelTimeHistoryM4;
                                 double fT4 = fTime;
                                 fValue = (float)((m_afParams[0] * (fV2 - fV1) / (fT4 - fT3)));
                             }
                         }                        
                    }

                     // From reading 4 on, the rate window shifts on every call, storing NaN rates
                     // too, so slot M4 stays exactly four readings behind.
                     m_fVelocityHistoryM4 = m_fVelocityHistoryM3;
                     m_fVelocityHistoryM3 = m_fVelocityHistoryM2;
                     m_fVelocityHistoryM2 = m_fVelocityHistoryM1;
                     m_fVelocityHistoryM1 = fVelocity;

                     m_fVelTimeHistoryM4 = m_fVelTimeHistoryM3;
                     m_fVelTimeHistoryM3 = m_fVelTimeHistoryM2;
                     m_fVelTimeHistoryM2 = m_fVelTimeHistoryM1;
                     m_fVelTimeHistoryM1 = fTime;

                }

                // The position window shifts on every call in these modes, whether or not a rate
                // was computed.
                m_fReadingHistoryM4 = m_fReadingHistoryM3;
                m_fReadingHistoryM3 = m_fReadingHistoryM2;
                m_fReadingHistoryM2 = m_fReadingHistoryM1;
                m_fReadingHistoryM1 = afSourceData[0];

                m_fTimeHistoryM4 = m_fTimeHistoryM3;
                m_fTimeHistoryM3 = m_fTimeHistoryM2;
                m_fTimeHistoryM2 = m_fTimeHistoryM1;
                m_fTimeHistoryM1 = fTime;
            }
            return fValue;
        }

        /// <summary>
        /// A result at reading n covers readings n-8 to n, so shifting back by four centres it on
        /// n-4; for example, the first result moves from index 8 to index 4.
        /// </summary>
        public override bool DoStopModifications()
        {
            ChannelInfo clci = (ChannelInfo)DS.alChannelInfo[m_nChannel];
            int nLp;
            int nMax = clci.nDataSize;

            for (nLp = 0; nLp < nMax - 4; nLp++)
            {
                clci.fData[nLp] = clci.fData[nLp + 4];
            }
            // With eight or more points, the last four slots have no centred value and are set to
            // NaN.
            if (nMax >= 8)
            {
                clci.fData[nMax - 4] = Single.NaN;
                clci.fData[nMax - 3] = Single.NaN;
                clci.fData[nMax - 2] = Single.NaN;
                clci.fData[nMax - 1] = Single.NaN;
            }

            return true;
        }
    }
}
