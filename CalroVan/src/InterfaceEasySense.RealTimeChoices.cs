/*
 * Builds the list of real-time recording choices offered for the connected InterfaceEasySense
 * model. One override picks an array size by m_nModel, and every branch picks 33. It then fills
 * the array with 33 BasicRTI entries in ascending order of total duration. Each entry pairs a
 * label from MT.LU with a duration, a sampling interval, a sample count and a trailing constant of
 * 8.
 */
using System;
using System.Windows.Forms;
using JalreNex;
//
// INTERFACE EASYSENSE (SENSORDETEKTOREN)
//
namespace CalroVan
{
    public partial class InterfaceEasySense : InterfaceBase
    {
        /// <summary>
        /// Callers get the array through the out parameter. All 33 slots are assigned before
        /// return, so no entry is left null.
        /// </summary>
        public override void GetBasicRealTimeChoices(out BasicRTI[] aRti)
        {
            // Each assignment below post-increments nIndex, so entries land in slots 0 to 32 in
            // the order written, and that order is the ascending duration order.
            int nIndex = 0;
            // Every branch, default included, allocates 33 slots, matching the 33 assignments that
            // follow. Adding or removing an entry means changing each of these sizes; otherwise
            // the fills either throw IndexOutOfRangeException or leave trailing null slots.
            switch (m_nModel)
            {
                case InterfaceEasySense.Model.Interface:
                case InterfaceEasySense.Model.RealTime:

                    aRti = new BasicRTI[33];

                    break;
                case InterfaceEasySense.Model.Logger:
                case InterfaceEasySense.Model.Professional:

                    aRti = new BasicRTI[33];

                    break;
                case InterfaceEasySense.Model.Advanced:
                case InterfaceEasySense.Model.Fast:

                    aRti = new BasicRTI[33];

                    break;
                case InterfaceEasySense.Model.QAdvanced:

                    aRti = new BasicRTI[33];

                    break;
                case InterfaceEasySense.Model.Flash:
                case InterfaceEasySense.Model.Q3:
                case InterfaceEasySense.Model.Q5:

                    aRti = new BasicRTI[33];

                    break;
                case InterfaceEasySense.Model.Link:

                    aRti = new BasicRTI[33];

                    break;
                case InterfaceEasySense.Model.QTimer:

                    aRti = new BasicRTI[33];

                    break;
                case InterfaceEasySense.Model.Q3p:
                case InterfaceEasySense.Model.Q5p:
                case InterfaceEasySense.Model.PrimaryLogger:

                    aRti = new BasicRTI[33];

                    break;
                case InterfaceEasySense.Model.E1L:
                case InterfaceEasySense.Model.E3L:
                case InterfaceEasySense.Model.E4L:
                case InterfaceEasySense.Model.VisionCE:
                case InterfaceEasySense.Model.VisionPC:

                    aRti = new BasicRTI[33];

                    break;
                default:

                    // Models not named in any case above still get the same 33 choices.
                    aRti = new BasicRTI[33];

                    break;
            }
            // The third argument equals duration divided by interval: 1 second at 20 ms gives 50
            // samples, and 5 seconds at 20 ms gives 250.
            aRti[nIndex++] = new BasicRTI(MT.LU("IG_DUR_S8"), new TimeSpan(0, 0, 0, 1, 0), new TimeSpan(0, 0, 0, 0, 20), 50, 8);
            aRti[nIndex++] = new BasicRTI(MT.LU("IG_DUR_S9"), new TimeSpan(0, 0, 0, 2, 0), new TimeSpan(0, 0, 0, 0, 20), 100, 8);
            aRti[nIndex++] = new BasicRTI(MT.LU("IG_DUR_S10"), new TimeSpan(0, 0, 0, 5, 0), new TimeSpan(0, 0, 0, 0, 20), 250, 8);
            // The interval steps up to 50 ms here, so 10 s / 50 ms = 200 and 30 s / 50 ms = 600.
            aRti[nIndex++] = new BasicRTI(MT.LU("IG_DUR_S11"), new TimeSpan(0, 0, 0, 10, 0), new TimeSpan(0, 0, 0, 0, 50), 200, 8);
            aRti[nIndex++] = new BasicRTI(MT.LU("IG_DUR_S12"), new TimeSpan(0, 0, 0, 20, 0), new TimeSpan(0, 0, 0, 0, 50), 400, 8);
            aRti[nIndex++] = new BasicRTI(MT.LU("IG_DUR_S13"), new TimeSpan(0, 0, 0, 30, 0), new TimeSpan(0, 0, 0, 0, 50), 600, 8);
            // In the minute range the interval grows with the duration to hold the count at 600,
            // for example 5 min / 500 ms = 600 and 10 min / 1 s = 600.
            aRti[nIndex++] = new BasicRTI(MT.LU("IG_DUR_S14"), new TimeSpan(0, 0, 1, 0, 0), new TimeSpan(0, 0, 0, 0, 100), 600, 8);
            aRti[nIndex++] = new BasicRTI(MT.LU("IG_DUR_S15"), new TimeSpan(0, 0, 2, 0, 0), new TimeSpan(0, 0, 0, 0, 200), 600, 8);
            aRti[nIndex++] = new BasicRTI(MT.LU("IG_DUR_S16"), new TimeSpan(0, 0, 5, 0, 0), new TimeSpan(0, 0, 0, 0, 500), 600, 8);
            aRti[nIndex++] = new BasicRTI(MT.LU("IG_DUR_S17"), new TimeSpan(0, 0, 10, 0, 0), new TimeSpan(0, 0, 0, 1, 0), 600, 8);
            aRti[nIndex++] = new BasicRTI(MT.LU("IG_DUR_S18"), new TimeSpan(0, 0, 20, 0, 0), new TimeSpan(0, 0, 0, 2, 0), 600, 8);
            // 30 minutes reuses the 2 s interval of the 20-minute entry, so the count rises to
            // 900.
            aRti[nIndex++] = new BasicRTI(MT.LU("IG_DUR_S19"), new TimeSpan(0, 0, 30, 0, 0), new TimeSpan(0, 0, 0, 2, 0), 900, 8);
            // Hour-range entries use TimeSpan's hours field: 1 h / 5 s = 720 and 3 h / 20 s = 540.
            aRti[nIndex++] = new BasicRTI(MT.LU("IG_DUR_S20"), new TimeSpan(0, 1, 0, 0, 0), new TimeSpan(0, 0, 0, 5, 0), 720, 8);
            aRti[nIndex++] = new BasicRTI(MT.LU("IG_DUR_S21"), new TimeSpan(0, 2, 0, 0, 0), new TimeSpan(0, 0, 0, 10, 0), 720, 8);
            aRti[nIndex++] = new BasicRTI(MT.LU("IG_DUR_S22"), new TimeSpan(0, 3, 0, 0, 0), new TimeSpan(0, 0, 0, 20, 0), 540, 8);
            aRti[nIndex++] = new BasicRTI(MT.LU("IG_DUR_S23"), new TimeSpan(0, 4, 0, 0, 0), new TimeSpan(0, 0, 0, 20, 0), 720, 8);
            aRti[nIndex++] = new BasicRTI(MT.LU("IG_DUR_S24"), new TimeSpan(0, 5, 0, 0, 0), new TimeSpan(0, 0, 0, 20, 0), 900, 8);
            aRti[nIndex++] = new BasicRTI(MT.LU("IG_DUR_S25"), new TimeSpan(0, 6, 0, 0, 0), new TimeSpan(0, 0, 0, 30, 0), 720, 8);
            // 7 h / 30 s = 840 and 8 h / 30 s = 960, the largest count in the list.
            aRti[nIndex++] = new BasicRTI(MT.LU("IG_DUR_S26"), new TimeSpan(0, 7, 0, 0, 0), new TimeSpan(0, 0, 0, 30, 0), 840, 8);
            aRti[nIndex++] = new BasicRTI(MT.LU("IG_DUR_S27"), new TimeSpan(0, 8, 0, 0, 0), new TimeSpan(0, 0, 0, 30, 0), 960, 8);
            // 12 hours at 1-minute intervals yields 720 samples.
            aRti[nIndex++] = new BasicRTI(MT.LU("IG_DUR_S28"), new TimeSpan(0, 12, 0, 0, 0), new TimeSpan(0, 0, 1, 0, 0), 720, 8);
            // Day-range entries use TimeSpan's days field: 1 day / 2 min = 720 and 2 days / 5 min
            // = 576.
            aRti[nIndex++] = new BasicRTI(MT.LU("IG_DUR_S29"), new TimeSpan(1, 0, 0, 0, 0), new TimeSpan(0, 0, 2, 0, 0), 720, 8);
            aRti[nIndex++] = new BasicRTI(MT.LU("IG_DUR_S30"), new TimeSpan(2, 0, 0, 0, 0), new TimeSpan(0, 0, 5, 0, 0), 576, 8);
            aRti[nIndex++] = new BasicRTI(MT.LU("IG_DUR_S31"), new TimeSpan(3, 0, 0, 0, 0), new TimeSpan(0, 0, 5, 0, 0), 864, 8);
            // 4 days / 10 min = 576, 5 days / 10 min = 720 and 6 days / 10 min = 864.
            aRti[nIndex++] = new BasicRTI(MT.LU("IG_DUR_S32"), new TimeSpan(4, 0, 0, 0, 0), new TimeSpan(0, 0, 10, 0, 0), 576, 8);
            aRti[nIndex++] = new BasicRTI(MT.LU("IG_DUR_S33"), new TimeSpan(5, 0, 0, 0, 0), new TimeSpan(0, 0, 10, 0, 0), 720, 8);
            aRti[nIndex++] = new BasicRTI(MT.LU("IG_DUR_S34"), new TimeSpan(6, 0, 0, 0, 0), new TimeSpan(0, 0, 10, 0, 0), 864, 8);
            // 7 days / 20 min = 504 and 10 days / 20 min = 720.
            aRti[nIndex++] = new BasicRTI(MT.LU("IG_DUR_S35"), new TimeSpan(7, 0, 0, 0, 0), new TimeSpan(0, 0, 20, 0, 0), 504, 8);
            aRti[nIndex++] = new BasicRTI(MT.LU("IG_DUR_S36"), new TimeSpan(10, 0, 0, 0, 0), new TimeSpan(0, 0, 20, 0, 0), 720, 8);
            aRti[nIndex++] = new BasicRTI(MT.LU("IG_DUR_S37"), new TimeSpan(14, 0, 0, 0, 0), new TimeSpan(0, 0, 30, 0, 0), 672, 8);
            // Intervals reach one hour here, so 21 days / 1 h = 504 and 28 days / 1 h = 672.
            aRti[nIndex++] = new BasicRTI(MT.LU("IG_DUR_S38"), new TimeSpan(21, 0, 0, 0, 0), new TimeSpan(0, 1, 0, 0, 0), 504, 8);
            aRti[nIndex++] = new BasicRTI(MT.LU("IG_DUR_S39"), new TimeSpan(28, 0, 0, 0, 0), new TimeSpan(0, 1, 0, 0, 0), 672, 8);
            // The longest choice, 35 days at 1-hour intervals, gives 840 samples and fills the
            // last slot, index 32.
            aRti[nIndex++] = new BasicRTI(MT.LU("IG_DUR_S40"), new TimeSpan(35, 0, 0, 0, 0), new TimeSpan(0, 1, 0, 0, 0), 840, 8);
        }
    }
}
