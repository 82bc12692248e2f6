/*
 * Builds the table of sampling durations offered for the instrument model held in m_nModel, as an
 * array of BasicRTI entries. Each entry pairs the result of MT.LU on a key with a total duration,
 * a per-sample interval, a sample count and a further small number. A switch on the model
 * allocates the array and writes any model-specific durations under one second. A shared block
 * then appends 33 durations, from one second to 35 days. One cursor runs through both parts, so
 * each case's array size must equal its own entry count plus 33, and the entries come out in
 * ascending order of duration.
 */
using System;
using System.Windows.Forms;

using MT = JalreNex.MT;

namespace CalroVan
{
    /// <summary>
    /// Class to implement the InterfaceBase class API for the EasySense
    /// instrument class.
    /// </summary>
    public partial class InterfaceEasySense : InterfaceBase
    {
        /// <summary>
        /// <para>
        /// Obtain sample rate times.
        /// </para>
        /// <para>
        /// This determines the basic time durations that the logging engine
        /// will support.  The fastest durations are only offered for the
        /// models that support them; all models share the longer durations.
        /// </para>
        /// </summary>
        /// <param name="aRti">Receives the table of supported durations.</param>
        public override void GetAdvancedDurations( out BasicRTI[] aRti )
        {
            // nI is the only write cursor, shared by the per-model block and the common block
            // after the switch. Starting it at zero puts the short durations in the first slots,
            // with the common ones directly after them. After the last assignment it holds the
            // number of entries written, and in every case that equals the length allocated in
            // that case.
            int     nI = 0;

            // Every branch, default included, assigns aRti before the common block indexes into
            // it. That is what makes the out parameter definitely assigned. A model value matched
            // by no case still gets a 33-slot array and the common entries.
            switch( m_nModel )
            {
                // These models get no durations under one second. The switch leaves nI at zero, so
                // the common block fills all 33 slots and the first entry is the one-second
                // duration.
                case Model.Interface:
                case Model.RealTime:
                    {
                        /// 33 entries
                        aRti = new BasicRTI[33];
                    }
                    break;

                // Handled exactly like the previous pair: nothing is written here, and the 33
                // slots are left for the common block.
                case Model.Logger:
                case Model.Professional:
                    {
                        /// 33 entries
                        aRti = new BasicRTI[33];
                    }
                    break;

                // These two models get five short durations: 35, 50, 100, 200 and 500 ms. They
                // fill slots 0 to 4, and the common block then fills slots 5 to 37.
                case Model.Advanced:
                case Model.Fast:
                    {
                        /// 33+5 entries
                        aRti = new BasicRTI[38];

                        // The five-argument TimeSpan constructor takes days, hours, minutes,
                        // seconds and milliseconds, so the first value is 35 ms. The one-argument
                        // constructor takes ticks of 100 ns, so 350 ticks is 35 µs. With a count
                        // of 1000, 35 ms / 1000 = 35 µs. Duration divided by interval equals the
                        // count in every entry of this method, so changing one of the three needs
                        // the others changed to match.
                        aRti[nI++] = new BasicRTI( MT.LU( "IG_DUR_S3" ),
                                                   new TimeSpan( 0, 0, 0, 0,  35 ),
                                                   new TimeSpan( 350 ),
                                                   1000,
                                                   1 );

                        // 50 ms over 1000 samples gives 500 ticks, or 50 µs each. The last
                        // argument here is 1, but the 50 ms entry for the six-entry models below
                        // passes 2. That value differs between models for the same duration, so it
                        // must be kept as it is when an entry is copied from one case to another.
                        aRti[nI++] = new BasicRTI( MT.LU( "IG_DUR_S4" ),
                                                   new TimeSpan( 0, 0, 0, 0,  50 ),
                                                   new TimeSpan( 500 ),
                                                   1000,
                                                   1 );

                        // Here the one-argument TimeSpan of 1000 is 1000 ticks, or 0.1 ms, not one
                        // second: 100 ms / 1000 samples = 100 µs. The last argument rises to 2 for
                        // this model pair.
                        aRti[nI++] = new BasicRTI( MT.LU( "IG_DUR_S5" ),
                                                   new TimeSpan( 0, 0, 0, 0, 100 ),
                                                   new TimeSpan( 1000 ),
                                                   1000,
                                                   2 );

                        // 200 ms / 1000 = 200 µs, written as 2000 ticks. The last argument for
                        // this pair climbs 1, 1, 2, 5, 8 across its five entries.
                        aRti[nI++] = new BasicRTI( MT.LU( "IG_DUR_S6" ),
                                                   new TimeSpan( 0, 0, 0, 0, 200 ),
                                                   new TimeSpan( 2000 ),
                                                   1000,
                                                   5 );

                        // This is the last per-model entry for these models, leaving nI at 5 so
                        // the one-second entry lands in slot 5.
                        aRti[nI++] = new BasicRTI( MT.LU( "IG_DUR_S7" ),
                                                   new TimeSpan( 0, 0, 0, 0, 500 ),
                                                   new TimeSpan( 5000 ),
                                                   1000,
                                                   8 );
                    }
                    break;

                // This model gets six short durations: 20, 25, 50, 100, 200 and 500 ms. The 35 ms
                // key used by the previous pair does not appear, and nI ends this case at 6.
                case Model.QAdvanced:
                    {
                        /// 33+6 entries
                        aRti = new BasicRTI[39];

                        // 20 ms over 1000 samples gives 200 ticks, or 20 µs per sample. This is
                        // the shortest interval anywhere in the table.
                        aRti[nI++] = new BasicRTI( MT.LU( "IG_DUR_S1" ),
                                                   new TimeSpan( 0, 0, 0, 0,  20 ),
                                                   new TimeSpan( 200 ),
                                                   1000,
                                                   1 );

                        // 25 ms / 1000 = 25 µs, written as 250 ticks.
                        aRti[nI++] = new BasicRTI( MT.LU( "IG_DUR_S2" ),
                                                   new TimeSpan( 0, 0, 0, 0,  25 ),
                                                   new TimeSpan( 250 ),
                                                   1000,
                                                   1 );

                        // For this set, the last argument runs 1, 1, 2, 4, 8, 8 across the six
                        // entries. Here it is 2 where the five-entry pair above passes 1 for the
                        // same 50 ms duration.
                        aRti[nI++] = new BasicRTI( MT.LU( "IG_DUR_S4" ),
                                                   new TimeSpan( 0, 0, 0, 0,  50 ),
                                                   new TimeSpan( 500 ),
                                                   1000,
                                                   2 );

                        // 100 ms / 1000 = 100 µs, or 1000 ticks. The last argument is 4 here,
                        // against 2 for the same duration in the five-entry pair.
                        aRti[nI++] = new BasicRTI( MT.LU( "IG_DUR_S5" ),
                                                   new TimeSpan( 0, 0, 0, 0, 100 ),
                                                   new TimeSpan( 1000 ),
                                                   1000,
                                                   4 );

                        aRti[nI++] = new BasicRTI( MT.LU( "IG_DUR_S6" ),
                                                   new TimeSpan( 0, 0, 0, 0, 200 ),
                                                   new TimeSpan( 2000 ),
                                                   1000,
                                                   8 );

                        // The 500 ms entry passes 8 as its last argument in every case that has
                        // it. That is the same value every common entry passes.
                        aRti[nI++] = new BasicRTI( MT.LU( "IG_DUR_S7" ),
                                                   new TimeSpan( 0, 0, 0, 0, 500 ),
                                                   new TimeSpan( 5000 ),
                                                   1000,
                                                   8 );
                    }
                    break;

                // These three models get only the common 33 entries, like the first groups.
                case Model.Flash:
                case Model.Q3:
                case Model.Q5:
                    {
                        /// 33 entries
                        aRti = new BasicRTI[33];
                    }
                    break;

                // This model repeats the six entries of the QAdvanced case with identical
                // arguments. A change to a short duration must be made in every case that lists
                // it, because nothing shares the definitions.
                case Model.Link:
                    {
                        /// 33+6 entries
                        aRti = new BasicRTI[39];

                        aRti[nI++] = new BasicRTI( MT.LU( "IG_DUR_S1" ),
                                                   new TimeSpan( 0, 0, 0, 0,  20 ),
                                                   new TimeSpan( 200 ),
                                                   1000,
                                                   1 );

                        aRti[nI++] = new BasicRTI( MT.LU( "IG_DUR_S2" ),
                                                   new TimeSpan( 0, 0, 0, 0,  25 ),
                                                   new TimeSpan( 250 ),
                                                   1000,
                                                   1 );

                        aRti[nI++] = new BasicRTI( MT.LU( "IG_DUR_S4" ),
                                                   new TimeSpan( 0, 0, 0, 0,  50 ),
                                                   new TimeSpan( 500 ),
                                                   1000,
                                                   2 );

                        aRti[nI++] = new BasicRTI( MT.LU( "IG_DUR_S5" ),
                                                   new TimeSpan( 0, 0, 0, 0, 100 ),
                                                   new TimeSpan( 1000 ),
                                                   1000,
                                                   4 );

                        aRti[nI++] = new BasicRTI( MT.LU( "IG_DUR_S6" ),
                                                   new TimeSpan( 0, 0, 0, 0, 200 ),
                                                   new TimeSpan( 2000 ),
                                                   1000,
                                                   8 );

                        aRti[nI++] = new BasicRTI( MT.LU( "IG_DUR_S7" ),
                                                   new TimeSpan( 0, 0, 0, 0, 500 ),
                                                   new TimeSpan( 5000 ),
                                                   1000,
                                                   8 );
                    }
                    break;

                // Sized for the common entries only, so nothing is written before the shared
                // block.
                case Model.QTimer:
                    {
                        /// 33 entries
                        aRti = new BasicRTI[33];
                    }
                    break;

                // This model gets only the 200 ms and 500 ms entries, both with 8 as the last
                // argument. The array of 35 leaves slots 2 to 34 for the common block.
                case Model.Q3p:
                    {
                        /// 33+2 entries
                        aRti = new BasicRTI[35];

                        aRti[nI++] = new BasicRTI( MT.LU( "IG_DUR_S6" ),
                                                   new TimeSpan( 0, 0, 0, 0, 200 ),
                                                   new TimeSpan( 2000 ),
                                                   1000,
                                                   8 );
                        aRti[nI++] = new BasicRTI( MT.LU( "IG_DUR_S7" ),
                                                   new TimeSpan( 0, 0, 0, 0, 500 ),
                                                   new TimeSpan( 5000 ),
                                                   1000,
                                                   8 );
                    }
                    break;

                // This case is again the same six entries and arguments as the QAdvanced and Link
                // cases.
                case Model.Q5p:
                    {
                        /// 33+6 entries
                        aRti = new BasicRTI[39];

                        aRti[nI++] = new BasicRTI( MT.LU( "IG_DUR_S1" ),
                                                   new TimeSpan( 0, 0, 0, 0,  20 ),
                                                   new TimeSpan( 200 ),
                                                   1000,
                                                   1 );

                        aRti[nI++] = new BasicRTI( MT.LU( "IG_DUR_S2" ),
                                                   new TimeSpan( 0, 0, 0, 0,  25 ),
                                                   new TimeSpan( 250 ),
                                                   1000,
                                                   1 );

                        aRti[nI++] = new BasicRTI( MT.LU( "IG_DUR_S4" ),
                                                   new TimeSpan( 0, 0, 0, 0,  50 ),
                                                   new TimeSpan( 500 ),
                                                   1000,
                                                   2 );

                        aRti[nI++] = new BasicRTI( MT.LU( "IG_DUR_S5" ),
                                                   new TimeSpan( 0, 0, 0, 0, 100 ),
                                                   new TimeSpan( 1000 ),
                                                   1000,
                                                   4 );

                        aRti[nI++] = new BasicRTI( MT.LU( "IG_DUR_S6" ),
                                                   new TimeSpan( 0, 0, 0, 0, 200 ),
                                                   new TimeSpan( 2000 ),
                                                   1000,
                                                   8 );

                        aRti[nI++] = new BasicRTI( MT.LU( "IG_DUR_S7" ),
                                                   new TimeSpan( 0, 0, 0, 0, 500 ),
                                                   new TimeSpan( 5000 ),
                                                   1000,
                                                   8 );
                    }
                    break;

                // Same six durations, intervals and counts as the preceding six-entry cases, but
                // the last arguments run 1, 1, 1, 1, 8, 8. The 50 ms and 100 ms entries pass 1
                // where the other six-entry models pass 2 and 4.
                case Model.E1L:
                    {
                        /// 33+6 entries
                        aRti = new BasicRTI[39];

                        // The last two arguments share a line here. They keep the same order as
                        // elsewhere: count, then the final value.
                        aRti[nI++] = new BasicRTI( MT.LU( "IG_DUR_S1" ),
                                                   new TimeSpan( 0, 0, 0, 0,  20 ),
                                                   new TimeSpan( 200 ),
                                                   1000, 1 );

                        aRti[nI++] = new BasicRTI( MT.LU( "IG_DUR_S2" ),
                                                   new TimeSpan( 0, 0, 0, 0,  25 ),
                                                   new TimeSpan( 250 ),
                                                   1000, 1 );

                        // This is the 50 ms entry whose last argument is 1 rather than 2.
                        aRti[nI++] = new BasicRTI( MT.LU( "IG_DUR_S4" ),
                                                   new TimeSpan( 0, 0, 0, 0,  50 ),
                                                   new TimeSpan( 500 ),
                                                   1000, 1 );

                        // This is the 100 ms entry whose last argument is 1 rather than 4.
                        aRti[nI++] = new BasicRTI( MT.LU( "IG_DUR_S5" ),
                                                   new TimeSpan( 0, 0, 0, 0, 100 ),
                                                   new TimeSpan( 1000 ),
                                                   1000, 1 );

                        aRti[nI++] = new BasicRTI( MT.LU( "IG_DUR_S6" ),
                                                   new TimeSpan( 0, 0, 0, 0, 200 ),
                                                   new TimeSpan( 2000 ),
                                                   1000, 8 );

                        aRti[nI++] = new BasicRTI( MT.LU( "IG_DUR_S7" ),
                                                   new TimeSpan( 0, 0, 0, 0, 500 ),
                                                   new TimeSpan( 5000 ),
                                                   1000, 8 );
                    }
                    break;

                // These three models share one set of six entries, identical in every argument to
                // the QAdvanced case.
                case Model.E3L:
                case Model.E4L:
                case Model.VisionCE:
                    {
                        /// 33+6 entries
                        aRti = new BasicRTI[39];

                        aRti[nI++] = new BasicRTI( MT.LU( "IG_DUR_S1" ),
                                                   new TimeSpan( 0, 0, 0, 0,  20 ),
                                                   new TimeSpan( 200 ),
                                                   1000,
                                                   1 );

                        aRti[nI++] = new BasicRTI( MT.LU( "IG_DUR_S2" ),
                                                   new TimeSpan( 0, 0, 0, 0,  25 ),
                                                   new TimeSpan( 250 ),
                                                   1000,
                                                   1 );

                        aRti[nI++] = new BasicRTI( MT.LU( "IG_DUR_S4" ),
                                                   new TimeSpan( 0, 0, 0, 0,  50 ),
                                                   new TimeSpan( 500 ),
                                                   1000,
                                                   2 );

                        aRti[nI++] = new BasicRTI( MT.LU( "IG_DUR_S5" ),
                                                   new TimeSpan( 0, 0, 0, 0, 100 ),
                                                   new TimeSpan( 1000 ),
                                                   1000,
                                                   4 );

                        aRti[nI++] = new BasicRTI( MT.LU( "IG_DUR_S6" ),
                                                   new TimeSpan( 0, 0, 0, 0, 200 ),
                                                   new TimeSpan( 2000 ),
                                                   1000,
                                                   8 );

                        aRti[nI++] = new BasicRTI( MT.LU( "IG_DUR_S7" ),
                                                   new TimeSpan( 0, 0, 0, 0, 500 ),
                                                   new TimeSpan( 5000 ),
                                                   1000,
                                                   8 );
                    }
                    break;

                // Same two entries as the Q3p case: 200 ms and 500 ms, each with 1000 samples and
                // a last argument of 8.
                case Model.VisionPC:
                    {
                        /// 33+2 entries
                        aRti = new BasicRTI[35];

                        aRti[nI++] = new BasicRTI( MT.LU( "IG_DUR_S6" ), 
                                                   new TimeSpan( 0, 0, 0, 0, 200 ),
                                                   new TimeSpan( 2000 ),
                                                   1000,
                                                   8 );

                        aRti[nI++] = new BasicRTI( MT.LU( "IG_DUR_S7" ), 
                                                   new TimeSpan( 0, 0, 0, 0, 500 ),
                                                   new TimeSpan( 5000 ),
                                                   1000,
                                                   8 );
                    }
                    break;

                // This model gets the common entries only.
                case Model.PrimaryLogger:
                    {
                        /// 33 entries
                        aRti = new BasicRTI[33];
                    }
                    break;

                // Any model value not matched above lands here. It gets the 33 common entries and
                // no durations under one second.
                default:
                    {
                        /// 33 entries
                        aRti = new BasicRTI[33];
                    }
                    break;
            }

            // From here on every model gets the same 33 entries, written from slot nI onward. Each
            // passes 8 as its last argument. One second sampled every 20 ms gives 1000 / 20 = 50
            // samples, the smallest count in the table.
            aRti[nI++] = new BasicRTI( MT.LU( "IG_DUR_S8" ),
                                       new TimeSpan( 0, 0, 0, 1, 0 ),
                                       new TimeSpan( 0, 0, 0, 0, 20 ),
                                       50, 8 );

            // 2 s / 20 ms = 100 samples; the interval stays at 20 ms while the count doubles.
            aRti[nI++] = new BasicRTI( MT.LU( "IG_DUR_S9" ),
                                       new TimeSpan( 0, 0, 0, 2, 0 ),
                                       new TimeSpan( 0, 0, 0, 0, 20 ),
                                       100, 8 );

            // 5 s / 20 ms = 250 samples. This is the last entry at the 20 ms interval.
            aRti[nI++] = new BasicRTI( MT.LU( "IG_DUR_S10" ),
                                       new TimeSpan( 0, 0, 0, 5, 0 ),
                                       new TimeSpan( 0, 0, 0, 0, 20 ),
                                       250, 8 );

            // From 10 s the interval steps up to 50 ms, which drops the count to 10 000 / 50 =
            // 200.
            aRti[nI++] = new BasicRTI( MT.LU( "IG_DUR_S11" ),
                                       new TimeSpan( 0, 0, 0, 10, 0 ),
                                       new TimeSpan( 0, 0, 0, 0, 50 ),
                                       200, 8 );

            aRti[nI++] = new BasicRTI( MT.LU( "IG_DUR_S12" ),
                                       new TimeSpan( 0, 0, 0, 20, 0 ),
                                       new TimeSpan( 0, 0, 0, 0, 50 ),
                                       400, 8 );

            // 30 s / 50 ms = 600. From here through the 20-minute entry, the interval grows in
            // step with the duration, so the count stays at 600.
            aRti[nI++] = new BasicRTI( MT.LU( "IG_DUR_S13" ),
                                       new TimeSpan( 0, 0, 0, 30, 0 ),
                                       new TimeSpan( 0, 0, 0, 0, 50 ),
                                       600, 8 );

            // TimeSpan(0, 0, 1, 0, 0) is one minute, and 60 000 ms / 100 ms = 600 samples.
            aRti[nI++] = new BasicRTI( MT.LU( "IG_DUR_S14" ),
                                       new TimeSpan( 0, 0, 1, 0, 0 ),
                                       new TimeSpan( 0, 0, 0, 0, 100 ),
                                       600, 8 );

            aRti[nI++] = new BasicRTI( MT.LU( "IG_DUR_S15" ),
                                       new TimeSpan( 0, 0, 2, 0, 0 ),
                                       new TimeSpan( 0, 0, 0, 0, 200 ),
                                       600, 8 );

            aRti[nI++] = new BasicRTI( MT.LU( "IG_DUR_S16" ),
                                       new TimeSpan( 0, 0, 5, 0, 0 ),
                                       new TimeSpan( 0, 0, 0, 0, 500 ),
                                       600, 8 );

            // Ten minutes every second gives 600 / 1 = 600 samples.
            aRti[nI++] = new BasicRTI( MT.LU( "IG_DUR_S17" ),
                                       new TimeSpan( 0, 0, 10, 0, 0 ),
                                       new TimeSpan( 0, 0, 0, 1, 0 ),
                                       600, 8 );

            aRti[nI++] = new BasicRTI( MT.LU( "IG_DUR_S18" ),
                                       new TimeSpan( 0, 0, 20, 0, 0 ),
                                       new TimeSpan( 0, 0, 0, 2, 0 ),
                                       600, 8 );

            // The 2 s interval is the same as for 20 minutes, so the count rises to 1800 / 2 =
            // 900.
            aRti[nI++] = new BasicRTI( MT.LU( "IG_DUR_S19" ),
                                       new TimeSpan( 0, 0, 30, 0, 0 ),
                                       new TimeSpan( 0, 0, 0, 2, 0 ),
                                       900, 8 );

            // The hour moves into the second TimeSpan argument: one hour every 5 s gives 3600 / 5
            // = 720.
            aRti[nI++] = new BasicRTI( MT.LU( "IG_DUR_S20" ),
                                       new TimeSpan( 0, 1, 0, 0, 0 ),
                                       new TimeSpan( 0, 0, 0, 5, 0 ),
                                       720, 8 );

            aRti[nI++] = new BasicRTI( MT.LU( "IG_DUR_S21" ),
                                       new TimeSpan( 0, 2, 0, 0, 0 ),
                                       new TimeSpan( 0, 0, 0, 10, 0 ),
                                       720, 8 );

            // 3 hours every 20 s is 10 800 / 20 = 540. The next two entries keep the 20 s
            // interval, so their counts climb to 720 and 900.
            aRti[nI++] = new BasicRTI( MT.LU( "IG_DUR_S22" ),
                                       new TimeSpan( 0, 3, 0, 0, 0 ),
                                       new TimeSpan( 0, 0, 0, 20, 0 ),
                                       540, 8 );

            aRti[nI++] = new BasicRTI( MT.LU( "IG_DUR_S23" ),
                                       new TimeSpan( 0, 4, 0, 0, 0 ),
                                       new TimeSpan( 0, 0, 0, 20, 0 ),
                                       720, 8 );

            aRti[nI++] = new BasicRTI( MT.LU( "IG_DUR_S24" ),
                                       new TimeSpan( 0, 5, 0, 0, 0 ),
                                       new TimeSpan( 0, 0, 0, 20, 0 ),
                                       900, 8 );

            // 6 hours every 30 s is 21 600 / 30 = 720. The 7- and 8-hour entries reuse the 30 s
            // interval for 840 and 960.
            aRti[nI++] = new BasicRTI( MT.LU( "IG_DUR_S25" ),
                                       new TimeSpan( 0, 6, 0, 0, 0 ),
                                       new TimeSpan( 0, 0, 0, 30, 0 ),
                                       720, 8 );

            aRti[nI++] = new BasicRTI( MT.LU( "IG_DUR_S26" ),
                                       new TimeSpan( 0, 7, 0, 0, 0 ),
                                       new TimeSpan( 0, 0, 0, 30, 0 ),
                                       840, 8 );

            aRti[nI++] = new BasicRTI( MT.LU( "IG_DUR_S27" ),
                                       new TimeSpan( 0, 8, 0, 0, 0 ),
                                       new TimeSpan( 0, 0, 0, 30, 0 ),
                                       960, 8 );

            // 12 hours every minute gives 720 samples.
            aRti[nI++] = new BasicRTI( MT.LU( "IG_DUR_S28" ),
                                       new TimeSpan( 0, 12, 0, 0, 0 ),
                                       new TimeSpan( 0, 0, 1, 0, 0 ),
                                       720, 8 );

            // The day count moves into the first TimeSpan argument: one day every 2 minutes is
            // 1440 / 2 = 720.
            aRti[nI++] = new BasicRTI( MT.LU( "IG_DUR_S29" ),
                                       new TimeSpan( 1, 0, 0, 0, 0 ),
                                       new TimeSpan( 0, 0, 2, 0, 0 ),
                                       720, 8 );

            // 2 days every 5 minutes is 2880 / 5 = 576. At the same interval, 3 days gives 864.
            aRti[nI++] = new BasicRTI( MT.LU( "IG_DUR_S30" ),
                                       new TimeSpan( 2, 0, 0, 0, 0 ),
                                       new TimeSpan( 0, 0, 5, 0, 0 ),
                                       576, 8 );

            aRti[nI++] = new BasicRTI( MT.LU( "IG_DUR_S31" ),
                                       new TimeSpan( 3, 0, 0, 0, 0 ),
                                       new TimeSpan( 0, 0, 5, 0, 0 ),
                                       864, 8 );

            // 4 days every 10 minutes is 5760 / 10 = 576. The 5- and 6-day entries reuse this
            // interval for 720 and 864.
            aRti[nI++] = new BasicRTI( MT.LU( "IG_DUR_S32" ),
                                       new TimeSpan( 4, 0, 0, 0, 0 ),
                                       new TimeSpan( 0, 0, 10, 0, 0 ),
                                       576, 8 );

            aRti[nI++] = new BasicRTI( MT.LU( "IG_DUR_S33" ),
                                       new TimeSpan( 5, 0, 0, 0, 0 ),
                                       new TimeSpan( 0, 0, 10, 0, 0 ),
                                       720, 8 );

            aRti[nI++] = new BasicRTI( MT.LU( "IG_DUR_S34" ),
                                       new TimeSpan( 6, 0, 0, 0, 0 ),
                                       new TimeSpan( 0, 0, 10, 0, 0 ),
                                       864, 8 );

            // 7 days every 20 minutes is 10 080 / 20 = 504.
            aRti[nI++] = new BasicRTI( MT.LU( "IG_DUR_S35" ),
                                       new TimeSpan( 7, 0, 0, 0, 0 ),
                                       new TimeSpan( 0, 0, 20, 0, 0 ),
                                       504, 8 );

            aRti[nI++] = new BasicRTI( MT.LU( "IG_DUR_S36" ),
                                       new TimeSpan( 10, 0, 0, 0, 0 ),
                                       new TimeSpan( 0, 0, 20, 0, 0 ),
                                       720, 8 );

            // 14 days every 30 minutes is 20 160 / 30 = 672.
            aRti[nI++] = new BasicRTI( MT.LU( "IG_DUR_S37" ),
                                       new TimeSpan( 14, 0, 0, 0, 0 ),
                                       new TimeSpan( 0, 0, 30, 0, 0 ),
                                       672, 8 );

            // The interval reaches one hour through the second TimeSpan argument: 21 days × 24 =
            // 504 samples.
            aRti[nI++] = new BasicRTI( MT.LU( "IG_DUR_S38" ),
                                       new TimeSpan( 21, 0, 0, 0, 0 ),
                                       new TimeSpan( 0, 1, 0, 0, 0 ),
                                       504, 8 );

            aRti[nI++] = new BasicRTI( MT.LU( "IG_DUR_S39" ),
                                       new TimeSpan( 28, 0, 0, 0, 0 ),
                                       new TimeSpan( 0, 1, 0, 0, 0 ),
                                       672, 8 );

            // 35 days × 24 = 840 samples, the longest duration in the table. After this write nI
            // equals aRti.Length in every case. If a case's size were too small, a write past the
            // end would throw IndexOutOfRangeException. If it were too large, null elements would
            // be left at the tail.
            aRti[nI++] = new BasicRTI( MT.LU( "IG_DUR_S40" ),
                                       new TimeSpan( 35, 0, 0, 0, 0 ),
                                       new TimeSpan( 0, 1, 0, 0, 0 ),
                                       840, 8 );
        }
    }
}
