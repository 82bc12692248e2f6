// Purpose:       Provide class for function TitDxPH

using System;
using System.Windows.Forms;
using JalreNex;

namespace EasySense_Software
{
    /// <summary>
    /// Class for storing details of function TitDxPH
    /// </summary>
    public class Function_TitDxPH : FunctionBase
    {
        /// <summary>
        /// Shared by every instance; filled once by the static constructor.
        /// </summary>
        private static String[] m_astrDescription;
        private static FunctionDetails m_fd;
        /// <summary>
        /// True until the first reading of a run has been seen; there is no previous point to take
        /// a difference from before then.
        /// </summary>
        private bool m_bFirstReading;
        /// <summary>
        /// Previous source reading and its time, used as the left end of the difference.
        /// </summary>
        private double m_fReadingHistory;
        private double m_fTimeHistory;

        /// <summary>
        /// Static constructor to initialise static class members
        /// </summary>
        static Function_TitDxPH()
        {
            // Registers the group, title and list identity under which the pH rate function is
            // offered.
            m_fd = new FunctionDetails(
                true,
                MT.LU("FUNC_TDXPH_GROUP"),
                MT.LU("FUNC_TDXPH_TITLE"),
                true,
                true,
                false,
                null,
                FunctionBase.FuncList.TitDxPH);

            m_astrDescription = new String[5];
            m_astrDescription[0] = MT.LU("FUNC_TDXPH_DESC1");
            m_astrDescription[1] = MT.LU("FUNC_TDXPH_DESC2");
            m_astrDescription[2] = MT.LU("FUNC_TDXPH_DESC3");
            m_astrDescription[3] = MT.LU("FUNC_TDXPH_DESC4");
            m_astrDescription[4] = MT.LU("FUNC_TDXPH_DESC5");
            m_fd.m_astrDescription = m_astrDescription;
        }

        /// <summary>
        /// Return the function details
        /// </summary>
        /// <returns>The function details</returns>
        static public FunctionDetails GetFunctionDetails()
        {
            return m_fd;
        }

        /// <summary>
        /// Get an array of strings (questions) that will prompt the user to enter the channels to use as sources for this function.
        /// </summary>
        /// <returns>Array of source channel questions</returns>
        public override String[] GetChannelQuestions()
        {
            String[] astr = { MT.LU("FUNC_TDXPH_CHAN1") };
            return astr;
        }

        /// <summary>
        /// Get a guess for the default name, units, minimum value, maximum value, number of decimal places and whether to let ES continue to guess when the user is ready specify the resulting channel.
        /// </summary>
        /// <param name="strName">Suggested name of the resulting channel</param>
        /// <param name="strUnit">Suggested units of the resulting channel</param>
        /// <param name="fMin">Suggested minimum bar graph value of the resulting channel</param>
        /// <param name="fMax">Suggested maximum bar graph value of the resulting channel</param>
        /// <param name="nNdp">Suggested number of decimal places of the resulting channel</param>
        /// <param name="bAuto">True if ES is to continue guessing these values when the user changes the source channel</param>
        public override void GetNameAndUnitGuess(out String strName, out String strUnit, out float fMin, out float fMax, out int nNdp, out bool bAuto)
        {
            strName = MT.LU("FUNC_TDXPH_GNAME");
            strUnit = MT.LU("FUNC_TDXPH_GUNIT");
            fMin = m_afMins[0];
            fMax = m_afMaxs[0];
            nNdp = m_anDps[0];
            bAuto = true;
        }

        /// <summary>
        /// Get a guess for the parameters for the calculation.
        /// </summary>
        /// <param name="astrParams">Array of parameter names</param>
        /// <param name="afParams">Array of parameter values</param>
        public override void GetParameterGuess(out String[] astrParams, out float[] afParams)
        {
            astrParams = new String[1];
            astrParams[0] = MT.LU("FUNC_TDXPH_PARAM1");

            afParams = new float[1];
            afParams[0] = 1.0f;
        }

        /// <summary>
        /// Called to initialise the calculateion for start of graph
        /// </summary>
        public override void Initialise()
        {
            base.Initialise();

            m_bFirstReading = true;
            m_fReadingHistory = 0;
            m_fTimeHistory = 0;
       }

        /// <summary>
        /// Perform the calculation on a reading
        /// </summary>
        /// <param name="nReading">Index of the reading to process</param>
        /// <param name="afSourceData">Array containing the reading for each of the source channels</param>
        /// <param name="ts">The timestamp for this reading</param>
        /// <returns></returns>
        protected override float DoCalculation(int nReading, float[] afSourceData, TimeSpan ts)
        {
            float fRes = (float)(float.NaN);
            
            // In any other data mode no time is known, so the result stays NaN and the history is
            // not updated.
            if (DS.nDataMode == DS.DataModeType.Continuous || DS.nDataMode == DS.DataModeType.Timestamp)
            {
                double fTime;

                // get current time value
                if (DS.nDataMode == DS.DataModeType.Continuous)
                {
                    // Continuous mode derives time from the index × fixed interval: with a 0.5 s
                    // interval, reading 6 is at 3.0 s.
                    fTime = DS.tsInterval.TotalSeconds * nReading;
                }
                else
                {
                    // Time mode
                    fTime = DS.atsTimeStamps[nReading].TotalSeconds;
                }

                // Test for first reading - alwats return Nan for first channel value
                if (m_bFirstReading)
                {
                    // The first reading only seeds the history and returns NaN.
                    m_bFirstReading = false;
                }
                else
                {
                    // A NaN reading gives NaN here, but it is still stored as history, so the next
                    // result is NaN as well.
                    if (!float.IsNaN(afSourceData[0]))
                    {
                        // Calculated in double and then cast; equal times give infinity, or NaN if
                        // the pH is also unchanged.
                        fRes = (float)(m_afParams[0] * (afSourceData[0] - m_fReadingHistory) / (fTime - m_fTimeHistory));
                    }
                }

                // Record current data for next calculation
                m_fReadingHistory = afSourceData[0];
                // The history is updated after the result is calculated, so each reading is
                // compared with the one before it.
                m_fTimeHistory = fTime;
            }
            return fRes;
        }
    }
}
