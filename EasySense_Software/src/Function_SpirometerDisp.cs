// Purpose:       Provide class for function Spirometer Displacement

using System;
using System.Windows.Forms;
using JalreNex;

namespace EasySense_Software
{
    /// <summary>
    /// Class for storing details of function SpirometerDisp
    /// </summary>
    public class Function_SpirometerDisp : FunctionBase
    {
        /// <summary>
        /// Shared by every instance; filled once by the static constructor.
        /// </summary>
        private static String[] m_astrDescription;
        private static FunctionDetails m_fd;

        /// <summary>
        /// Running total carried between readings; it is only cleared by Initialise.
        /// </summary>
        private float m_fDisplacement;
        private float m_fTare;
        /// <summary>
        /// When false, the raw flow reading is integrated without subtracting m_fTare.
        /// </summary>
        private bool m_bTareValid;

        /// <summary>
        /// Static constructor to initialise static class members
        /// </summary>
        static Function_SpirometerDisp()
        {
            // Registers the group, title and list identity under which the flow-to-volume function
            // is offered.
            m_fd = new FunctionDetails(
                true,
                MT.LU("FUNC_SSFTV_GROUP"),
                MT.LU("FUNC_SSFTV_TITLE"),
                true,
                true,
                false,
                null,
                FunctionBase.FuncList.Spirometer);

            m_astrDescription = new String[5];
            m_astrDescription[0] = MT.LU("FUNC_SSFTV_DESC1");
            m_astrDescription[1] = MT.LU("FUNC_SSFTV_DESC2");
            m_astrDescription[2] = MT.LU("FUNC_SSFTV_DESC3");
            m_astrDescription[3] = MT.LU("FUNC_SSFTV_DESC4");
            m_astrDescription[4] = MT.LU("FUNC_SSFTV_DESC5");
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
            String[] astr = { MT.LU("FUNC_SSFTV_CHAN1")};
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
            strName = MT.LU("FUNC_SSFTV_GNAME");
            strUnit = MT.LU("FUNC_SSFTV_GUNIT");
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
            astrParams = null;
            afParams = null;
        }

        /// <summary>
        /// Called when initialising calculating function
        /// </summary>
        public override void Initialise()
        {
            base.Initialise();

            m_fDisplacement = 0;
            m_bTareValid = false;
            m_fTare = 0;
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
            float fRes;
            // A NaN reading adds nothing and the previous total is returned again, so the output
            // never becomes NaN.
            if (!float.IsNaN(afSourceData[0]))
            {  
                if(m_bTareValid)
                    fRes = (float)(afSourceData[0] - m_fTare);
                else
                    fRes = (float)(afSourceData[0]);

                // Accumulate displacement
                m_fDisplacement = (float)(m_fDisplacement + fRes * DS.tsInterval.TotalSeconds);
            }
            // Set result to be current displacement
            return m_fDisplacement;
        }

    }
}
