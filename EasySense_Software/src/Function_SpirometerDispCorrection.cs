// Purpose:       Provide class for function SpirometerDispCorrection

using System;
using System.Windows.Forms;
using JalreNex;

namespace EasySense_Software
{
    /// <summary>
    /// Class for storing details of function SpirometerDispCorrection
    /// </summary>
    public class Function_SpirometerDispCorrection : FunctionBase
    {
        /// <summary>
        /// Shared by every instance; filled once by the static constructor.
        /// </summary>
        private static String[] m_astrDescription;
        private static FunctionDetails m_fd;

        /// <summary>
        /// Static constructor to initialise static class members
        /// </summary>
        static Function_SpirometerDispCorrection()
        {
            // Registers the group, title and list identity under which the drift correction
            // function is offered.
            m_fd = new FunctionDetails(
                true,
                MT.LU("FUNC_SSDIS_GROUP"),
                MT.LU("FUNC_SSDIS_TITLE"),
                false,
                true,
                false,
                null,
                FunctionBase.FuncList.SpirometerDispCorrection);

            m_astrDescription = new String[5];
            m_astrDescription[0] = MT.LU("FUNC_SSDIS_DESC1");
            m_astrDescription[1] = MT.LU("FUNC_SSDIS_DESC2");
            m_astrDescription[2] = MT.LU("FUNC_SSDIS_DESC3");
            m_astrDescription[3] = MT.LU("FUNC_SSDIS_DESC4");
            m_astrDescription[4] = MT.LU("FUNC_SSDIS_DESC5");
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
            String[] astr = { MT.LU("FUNC_SSDIS_CHAN1")};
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
            strName = MT.LU("FUNC_SSDIS_GNAME");
            strUnit = m_astrUnits[0];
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
            astrParams = new String[2];
            astrParams[0] = MT.LU("FUNC_SSDIS_PARAM1");
            astrParams[1] = MT.LU("FUNC_SSDIS_PARAM2");

            afParams = new float[2];
            // Defaults of 1.0 are kept when there are fewer than two readings or the fit fails.
            afParams[0] = 1.0f;
            afParams[1] = 1.0f;

            // A line fit needs at least two points.
            if (DS.GetMaxChannelSize() < 2)
                return;

            // Calculate nearly best fit line for source channel - return -gradient and -offset as correction
            BestFitInfo gb;
            if (!DS.CalculateAutoBestFit(
                m_anSourceChannels[0],  // channel to process
                DS.nGraphAxis,          // x axis to use
                0,                      // start at the beginning
                false,                  // least squares fit
                out gb                  // result is here
                ))
                return;                 // Do nothing if compute fails
            // The fitted line is negated so that adding it to the source cancels the drift.
            // Example: gradient 0.2 and offset 1.0 give -0.2 and -1.0, so at x = 10 the correction
            // is -3.0.
            afParams[0] = -(gb.fM);     // Set correct values in correction channel
            afParams[1] = -(gb.fC);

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

            // A NaN source gives NaN.
            if (!float.IsNaN(afSourceData[0]))
            {
                // Time calc depends on graph mode
                if (DS.nGraphAxis == DS.GraphAxisType.Reading)
                {
                    fRes = (float)(m_afParams[0] * nReading + m_afParams[1] + afSourceData[0]);
                }
                else
                {
                    // Time mode - get secs value. m_afParam[0] is in secs
                    long lVal = ts.Ticks;
                    // A TimeSpan tick is 100 ns, so dividing by 10,000,000 gives seconds. Example:
                    // 25,000,000 ticks give 2.5 s.
                    float fSecs = (float)(lVal) / 10000000.0f;
                    fRes = (float)(m_afParams[0] * fSecs + m_afParams[1] + afSourceData[0]);
                }
            }
            return fRes;
        }
    }
}
