/*
 * Holds the model identification, capability tables and low-level serial checks for this logger
 * interface. Every capability and resolution lookup switches on m_nModel, and a few also on
 * m_nFirmwareVersion, so both must hold the connected unit's values before these answers mean
 * anything. GetInternalCapabilities maps a private IntCapabilities key plus the model to an
 * integer flag or code, while GetTimingResolution and GetCountingResolution return per-model scale
 * constants. CheckPicForData reads the pending byte count from the first serial handle, and
 * CheckSACKReturnedAndChecksumOK tests the start of the shared m_buf receive buffer for an
 * acknowledgement.
 */
using System;
using System.Windows.Forms;


using JalreNex;




using CalroVan;



namespace CalroVan
{
    /// <summary>
    /// This is a subclasss of the <seealso cref="InterfaceBase"/> class
    /// <para>This derived class handles the
    /// older EasySense interface style of logger communications
    /// </para>
    /// </summary>

    public partial class InterfaceEasySense: InterfaceBase
    {
        /// <summary>
        /// The model of the logger - actually the value of the handshake bits
        /// </summary>
        public enum Model 
        {
           /// <summary>
           /// The model of the logger - actually the value of the handshake bits
           /// </summary>
           Interface = 1,
   /// <summary>
   /// The model of the logger
   /// </summary>
   RealTime,
   /// <summary>
   /// The model of the logger
   /// </summary>
   Logger,
   /// <summary>
   /// The model of the logger
   /// </summary>
   Advanced,
   /// <summary>
   /// The model of the logger
   /// </summary>
   Fast,
   /// <summary>
   /// The model of the logger
   /// </summary>
   Professional,
   /// <summary>
   /// The model of the logger
   /// </summary>
   Flash,
   /// <summary>
   /// The model of the logger
   /// </summary>
   QAdvanced,
   /// <summary>
   /// The model of the logger
   /// </summary>
   Q3,
   /// <summary>
   /// The model of the logger
   /// </summary>
   Q5,
   /// <summary>
   /// The model of the logger
   /// </summary>
   Link,
   /// <summary>
   /// The model of the logger
   /// </summary>
   QTimer,
   /// <summary>
   /// The model of the logger
   /// </summary>
   Q3p,
   /// <summary>
   /// The model of the logger
   /// </summary>
   Q5p,
            /// <summary>
            /// The model of the logger
            /// </summary>
            E1L = 19,
   /// <summary>
   /// The model of the logger
   /// </summary>
   E3L,
   /// <summary>
   /// The model of the logger
   /// </summary>
   E4L,
   /// <summary>
   /// The model of the logger
   /// </summary>
   VisionCE,
   /// <summary>
   /// The model of the logger
   /// </summary>
   VisionPC,
            /// <summary>
            /// The model of the logger
            /// </summary>
   PrimaryLogger = 25,
            /// <summary>
            /// Loggers that this serial layer never meets (no handshake byte can name them); the
            /// program offers them no remote setup. The Vision viewer is the VisionCE.
            /// </summary>
            DL_Pro_6 = 0x100,
            /// <summary>
            /// DL_Pro_6 and DL_Pro_6_IP (256 and 257) have no case in any switch below.
            /// GetInternalCapabilities therefore gives them 0 for every key except
            /// SerialNumberFormat, where the default gives -1, and both resolution methods return 0
            /// for them.
            /// </summary>
            DL_Pro_6_IP = 0x101,
            /// <summary>
            /// VisionView shares value 22 with VisionCE, so every case on Model.VisionCE also
            /// matches it. A separate case label for VisionView in the same switch would not
            /// compile, because it would be a duplicate.
            /// </summary>
            VisionView = VisionCE
        };


        /// <summary>
        /// Both enums take default numbering from 0: LoggingProducts 0 and DHT338 1, then
        /// GenProtOpen 0, NoTypeCheckOpen 1 and MinimalOpen 2.
        /// </summary>
        private enum OpenChoice { LoggingProducts, DHT338 };
        private enum OpenFinish { GenProtOpen, NoTypeCheckOpen, MinimalOpen };


        /// <summary>
        /// The outcome rests only on the first five bytes of m_buf, and bytes after the fifth are
        /// not examined. The buffer must hold at least five bytes, or the indexing throws
        /// IndexOutOfRangeException.
        /// </summary>
        private bool CheckSACKReturnedAndChecksumOK()
        {
            //first 4 chars must be 'SACK' (Serial ACKnowledge)
            //char 5 must be a chr$(34)
            byte[] buf = m_buf;
            // The && chain stops at the first mismatch. The quote character converts implicitly to
            // its numeric value for the comparison with a byte.
            if (buf[0] == (byte)('S') && buf[1] == (byte)('A') && buf[2] == (byte)('C') && buf[3] == (byte)('K') && (buf[4] == '"'))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Is there more data in the serial buffer to be captured?
        /// </summary>
        public override uint CheckPicForData()
        {
            // ClearCommError writes the port's error flags into nErrors and clears that error
            // state; the flags are discarded here.
            uint nErrors=0;
            // Only the first handle in m_ahSerial is queried.
            IntPtr hSerial = m_ahSerial[0];
            Win32.COMSTAT stat;

            // COMSTAT is zero-initialised before the call, so cbInQue starts at 0.
            stat = new Win32.COMSTAT();
            Win32.ClearCommError(hSerial, ref nErrors, ref stat);

            // A nonzero count means received bytes are waiting; this method only reports the count
            // and does not read or consume them.
            return stat.cbInQue; //the number of unread bytes in the com buffer
        }



        /// <summary>
        /// Which logger device is it? (numeric code)
        /// </summary>
        /// <returns>The numeric <see cref="Model"/> code</returns>
        public override int GetUnitType()
        {
            // Casts the stored model to its enum value. For example, Model.Q3 gives 9 and
            // Model.E1L gives 19.
            return (int)m_nModel;
        }


        /// <summary>
        /// Private keys for GetInternalCapabilities, numbered 0 to 11 by default; each key has its
        /// own outer case there.
        /// </summary>
        private enum IntCapabilities
        {
            SensorRangeUseNewCommands,
            SensorRangeUseNewCommands2,
            CanReturnSACKAfterLog,
            SerialNumberFormat,
            SupportsATCommand,
            AskToModRetrieve,
            DigitalAChannel,
            DigitalBChannel,
            SupportsExtendedHeaderDescription,
            TimingExtendedHeaderAction,
            SupportsStreamCommand,
            SupportsExtendedCalTable
        };

        /// <summary>
        /// Two-level lookup: the outer switch picks the capability and the inner switch picks the
        /// answer for m_nModel. Most keys return 0 or 1 as a flag, but TimingExtendedHeaderAction
        /// returns 0, 1 or 2, SerialNumberFormat returns -1, 0 or 1, and the two digital channel
        /// keys return 0, 1, 4 or 5. A model with no inner case drops out through break to the
        /// final return 0, unless that inner switch has a default.
        /// </summary>
        private int GetInternalCapabilities(IntCapabilities ic)
        {
            switch (ic)
            {
                // Interface through Flash return 0, and QAdvanced and every later listed model
                // return 1, except where firmware decides.
                case IntCapabilities.SensorRangeUseNewCommands:
                    switch (m_nModel)
                    {
                        case Model.Interface:
                            return 0;
                        case Model.RealTime:
                            return 0;
                        case Model.Logger:
                            return 0;
                        case Model.Advanced:
                            return 0;
                        case Model.Fast:
                            return 0;
                        case Model.Professional:
                            return 0;
                        case Model.Flash:
                            return 0;
                        case Model.QAdvanced:
                            // QAdvanced answers 1 with no firmware test, unlike the Q3 and Q5
                            // below.
                            return 1;
                        case Model.Q3:
                            // Example: a Q3 at firmware 18 returns 1 and at 17 returns 0, while a
                            // Link already returns 1 at 17.
                            return (m_nFirmwareVersion >= 18) ? 1 : 0;
                        case Model.Q5:
                            return (m_nFirmwareVersion >= 18) ? 1 : 0;
                        case Model.Link:
                            return (m_nFirmwareVersion >= 17) ? 1 : 0;
                        case Model.QTimer:
                            return 1;
                        case Model.Q3p:
                            return 1;
                        case Model.Q5p:
                            return 1;
                        case Model.E1L:
                            return 1;
                        case Model.E3L:
                            return 1;
                        case Model.E4L:
                            return 1;
                        case Model.VisionCE:
                            return 1;
                        case Model.VisionPC:
                            return 1;
                        case Model.PrimaryLogger:
                            return 1;
                    }
                    // Reached only when m_nModel matches no case above, for example DL_Pro_6; the
                    // method then returns 0.
                    break;
                // Only PrimaryLogger answers 1 for this key; every other listed model answers 0.
                case IntCapabilities.SensorRangeUseNewCommands2:
                    switch (m_nModel)
                    {
                        case Model.Interface:
                            return 0;
                        case Model.RealTime:
                            return 0;
                        case Model.Logger:
                            return 0;
                        case Model.Advanced:
                            return 0;
                        case Model.Fast:
                            return 0;
                        case Model.Professional:
                            return 0;
                        case Model.Flash:
                            return 0;
                        case Model.QAdvanced:
                            return 0;
                        case Model.Q3:
                            return 0;
                        case Model.Q5:
                            return 0;
                        case Model.Link:
                            return 0;
                        case Model.QTimer:
                            return 0;
                        case Model.Q3p:
                            return 0;
                        case Model.Q5p:
                            return 0;
                        case Model.E1L:
                            return 0;
                        case Model.E3L:
                            return 0;
                        case Model.E4L:
                            return 0;
                        case Model.VisionCE:
                            return 0;
                        case Model.VisionPC:
                            return 0;
                        case Model.PrimaryLogger:
                            return 1;
                    }
                    break;
                // Interface through Flash answer 0, and QAdvanced and all later listed models
                // answer 1, with no firmware test.
                case IntCapabilities.CanReturnSACKAfterLog:
                    switch (m_nModel)
                    {
                        case Model.Interface:
                            return 0;
                        case Model.RealTime:
                            return 0;
                        case Model.Logger:
                            return 0;
                        case Model.Advanced:
                            return 0;
                        case Model.Fast:
                            return 0;
                        case Model.Professional:
                            return 0;
                        case Model.Flash:
                            return 0;
                        case Model.QAdvanced:
                            return 1;
                        case Model.Q3:
                            return 1;
                        case Model.Q5:
                            return 1;
                        case Model.Link:
                            return 1;
                        case Model.QTimer:
                            return 1;
                        case Model.Q3p:
                            return 1;
                        case Model.Q5p:
                            return 1;
                        case Model.E1L:
                            return 1;
                        case Model.E3L:
                            return 1;
                        case Model.E4L:
                            return 1;
                        case Model.VisionCE:
                            return 1;
                        case Model.VisionPC:
                            return 1;
                        case Model.PrimaryLogger:
                            return 1;
                    }
                    break;
                // Only QAdvanced, QTimer, Q3p and Q5p answer 1.
                case IntCapabilities.SupportsExtendedHeaderDescription:
                    switch (m_nModel)
                    {
                        case Model.Interface:
                            return 0;
                        case Model.RealTime:
                            return 0;
                        case Model.Logger:
                            return 0;
                        case Model.Advanced:
                            return 0;
                        case Model.Fast:
                            return 0;
                        case Model.Professional:
                            return 0;
                        case Model.Flash:
                            return 0;
                        case Model.QAdvanced:
                            return 1;
                        case Model.Q3:
                            return 0;
                        case Model.Q5:
                            return 0;
                        case Model.Link:
                            return 0;
                        case Model.QTimer:
                            return 1;
                        case Model.Q3p:
                            return 1;
                        case Model.Q5p:
                            return 1;
                        case Model.E1L:
                            return 0;
                        case Model.E3L:
                            return 0;
                        case Model.E4L:
                            return 0;
                        case Model.VisionCE:
                            return 0;
                        case Model.VisionPC:
                            return 0;
                        case Model.PrimaryLogger:
                            return 0;
                    }
                    break;
                // A three-valued code rather than a flag: 2 for QAdvanced, QTimer and
                // PrimaryLogger, 1 for Q3p and Q5p, and 0 for the rest.
                case IntCapabilities.TimingExtendedHeaderAction:
                    switch (m_nModel)
                    {
                        case Model.Interface:
                            return 0;
                        case Model.RealTime:
                            return 0;
                        case Model.Logger:
                            return 0;
                        case Model.Advanced:
                            return 0;
                        case Model.Fast:
                            return 0;
                        case Model.Professional:
                            return 0;
                        case Model.Flash:
                            return 0;
                        case Model.QAdvanced:
                            return 2;
                        case Model.Q3:
                            return 0;
                        case Model.Q5:
                            return 0;
                        case Model.Link:
                            return 0;
                        case Model.QTimer:
                            return 2;
                        case Model.Q3p:
                            return 1;
                        case Model.Q5p:
                            return 1;
                        case Model.E1L:
                            return 0;
                        case Model.E3L:
                            return 0;
                        case Model.E4L:
                            return 0;
                        case Model.VisionCE:
                            return 0;
                        case Model.VisionPC:
                            return 0;
                        case Model.PrimaryLogger:
                            return 2;
                    }
                    break;
                // Interface returns -1. RealTime through Flash, plus Q3, Q5 and Link, return 0.
                // QAdvanced, QTimer, Q3p, Q5p, E1L, E3L, E4L, both Vision models and PrimaryLogger
                // return 1.
                case IntCapabilities.SerialNumberFormat:
                    switch (m_nModel)
                    {
                        case Model.Interface:
                            return -1;
                        case Model.RealTime:
                            return 0;
                        case Model.Logger:
                            return 0;
                        case Model.Advanced:
                            return 0;
                        case Model.Fast:
                            return 0;
                        case Model.Professional:
                            return 0;
                        case Model.Flash:
                            return 0;
                        case Model.QAdvanced:
                            return 1;
                        case Model.Q3:
                            return 0;
                        case Model.Q5:
                            return 0;
                        case Model.Link:
                            return 0;
                        case Model.QTimer:
                            return 1;
                        case Model.Q3p:
                            return 1;
                        case Model.Q5p:
                            return 1;
                        case Model.E1L:
                            return 1;
                        case Model.E3L:
                            return 1;
                        case Model.E4L:
                            return 1;
                        case Model.VisionCE:
                            return 1;
                        case Model.VisionPC:
                            return 1;
                        case Model.PrimaryLogger:
                            return 1;
                        // Unlisted values such as DL_Pro_6 also get -1, so this answer alone
                        // cannot tell them apart from Interface.
                        default:
                            return -1;
                    }
                    break;
                // No cases exist for Interface through Flash, so they reach the default and get 0,
                // the same as the listed models that answer 0. Only QAdvanced, QTimer, Q3p, Q5p
                // and PrimaryLogger answer 1.
                case IntCapabilities.SupportsATCommand:
                    switch (m_nModel)
                    {
                        case Model.QAdvanced:
                            return 1;
                        case Model.Q3:
                            return 0;
                        case Model.Q5:
                            return 0;
                        case Model.Link:
                            return 0;
                        case Model.QTimer:
                            return 1;
                        case Model.Q3p:
                            return 1;
                        case Model.Q5p:
                            return 1;
                        case Model.E1L:
                            return 0;
                        case Model.E3L:
                            return 0;
                        case Model.E4L:
                            return 0;
                        case Model.VisionCE:
                            return 0;
                        case Model.VisionPC:
                            return 0;
                        case Model.PrimaryLogger:
                            return 1;
                        default:
                            return 0;
                    }
                    break;
                // The cases begin at Q3, so QAdvanced and older models take the default 0. Only
                // Q3, Q5, Q3p and Q5p answer 1.
                case IntCapabilities.AskToModRetrieve:
                    switch (m_nModel)
                    {
                        case Model.Q3:
                            return 1;
                        case Model.Q5:
                            return 1;
                        case Model.Link:
                            return 0;
                        case Model.QTimer:
                            return 0;
                        case Model.Q3p:
                            return 1;
                        case Model.Q5p:
                            return 1;
                        case Model.E1L:
                            return 0;
                        case Model.E3L:
                            return 0;
                        case Model.E4L:
                            return 0;
                        case Model.VisionCE:
                            return 0;
                        case Model.VisionPC:
                            return 0;
                        case Model.PrimaryLogger:
                            return 0;
                        default:
                            return 0;
                    }
                    break;
                // Returns a number rather than a flag: 4 for Interface through Professional and
                // for QAdvanced, and 0 for Flash and every later model.
                case IntCapabilities.DigitalAChannel:
                    switch (m_nModel)
                    {
                        case Model.Interface:
                            return 4;
                        case Model.RealTime:
                            return 4;
                        case Model.Logger:
                            return 4;
                        case Model.Advanced:
                            return 4;
                        case Model.Fast:
                            return 4;
                        case Model.Professional:
                            return 4;
                        case Model.Flash:
                            return 0;
                        case Model.QAdvanced:
                            return 4;
                        case Model.Q3:
                            return 0;
                        case Model.Q5:
                            return 0;
                        case Model.Link:
                            return 0;
                        case Model.QTimer:
                            return 0;
                        case Model.Q3p:
                            return 0;
                        case Model.Q5p:
                            return 0;
                        case Model.E1L:
                            return 0;
                        case Model.E3L:
                            return 0;
                        case Model.E4L:
                            return 0;
                        case Model.VisionCE:
                            return 0;
                        case Model.VisionPC:
                            return 0;
                        case Model.PrimaryLogger:
                            return 0;
                        default:
                            return 0;
                    }
                    break;
                // 5 for Interface through Professional and for QAdvanced, and 1 for Flash and all
                // later listed models. Unlisted values get 0, which no listed model returns here.
                case IntCapabilities.DigitalBChannel:
                    switch (m_nModel)
                    {
                        case Model.Interface:
                            return 5;
                        case Model.RealTime:
                            return 5;
                        case Model.Logger:
                            return 5;
                        case Model.Advanced:
                            return 5;
                        case Model.Fast:
                            return 5;
                        case Model.Professional:
                            return 5;
                        case Model.Flash:
                            return 1;
                        case Model.QAdvanced:
                            return 5;
                        case Model.Q3:
                            return 1;
                        case Model.Q5:
                            return 1;
                        case Model.Link:
                            return 1;
                        case Model.QTimer:
                            return 1;
                        case Model.Q3p:
                            return 1;
                        case Model.Q5p:
                            return 1;
                        case Model.E1L:
                            return 1;
                        case Model.E3L:
                            return 1;
                        case Model.E4L:
                            return 1;
                        case Model.VisionCE:
                            return 1;
                        case Model.VisionPC:
                            return 1;
                        case Model.PrimaryLogger:
                            return 1;
                        default:
                            return 0;
                    }
                    break;
                // 1 for E1L, E3L, E4L and both Vision models. Link answers 1 only from firmware
                // 18, so a Link at 17 gets 1 for SensorRangeUseNewCommands but 0 here.
                case IntCapabilities.SupportsStreamCommand:
                    switch (m_nModel)
                    {
                        case Model.Interface:
                            return 0;
                        case Model.RealTime:
                            return 0;
                        case Model.Logger:
                            return 0;
                        case Model.Advanced:
                            return 0;
                        case Model.Fast:
                            return 0;
                        case Model.Professional:
                            return 0;
                        case Model.Flash:
                            return 0;
                        case Model.QAdvanced:
                            return 0;
                        case Model.Q3:
                            return 0;
                        case Model.Q5:
                            return 0;
                        case Model.Link:
                            return (m_nFirmwareVersion >= 18) ? 1 : 0;
                        case Model.QTimer:
                            return 0;
                        case Model.Q3p:
                            return 0;
                        case Model.Q5p:
                            return 0;
                        case Model.E1L:
                            return 1;
                        case Model.E3L:
                            return 1;
                        case Model.E4L:
                            return 1;
                        case Model.VisionCE:
                            return 1;
                        case Model.VisionPC:
                            return 1;
                        case Model.PrimaryLogger:
                            return 0;
                        default:
                            return 0;
                    }
                    break;
                // Only VisionCE (and so VisionView), VisionPC and PrimaryLogger answer 1.
                case IntCapabilities.SupportsExtendedCalTable:
                    switch (m_nModel)
                    {
                        case Model.Interface:
                            return 0;
                        case Model.RealTime:
                            return 0;
                        case Model.Logger:
                            return 0;
                        case Model.Advanced:
                            return 0;
                        case Model.Fast:
                            return 0;
                        case Model.Professional:
                            return 0;
                        case Model.Flash:
                            return 0;
                        case Model.QAdvanced:
                            return 0;
                        case Model.Q3:
                            return 0;
                        case Model.Q5:
                            return 0;
                        case Model.Link:
                            return 0;
                        case Model.QTimer:
                            return 0;
                        case Model.Q3p:
                            return 0;
                        case Model.Q5p:
                            return 0;
                        case Model.E1L:
                            return 0;
                        case Model.E3L:
                            return 0;
                        case Model.E4L:
                            return 0;
                        case Model.VisionCE:
                            return 1;
                        case Model.VisionPC:
                            return 1;
                        case Model.PrimaryLogger:
                            return 1;
                        default:
                            return 0;
                    }
                    break;
            }

            // Reached when an inner switch without a default finds no case. It is also reached
            // when ic holds a value outside 0 to 11, since every named key has an outer case.
            return 0;

        }

        /// <summary>
        /// Per-model constant taken from a switch on m_nModel. It is 8.0e-6 for RealTime through
        /// Flash and for Q3, Q5 and Link, and 4.0e-6 for QAdvanced, QTimer, Q3p, Q5p, E1L, E3L, E4L
        /// and both Vision models. A model with no case, such as DL_Pro_6, gets 0, so multiplying
        /// by the result gives 0 and dividing by it gives infinity or NaN.
        /// </summary>
        private double GetTimingResolution()
        {
            switch (m_nModel)
            {
                case Model.Interface:
                    return 1.085e-6;
                case Model.RealTime:
                    return 8.0e-6;
                case Model.Logger:
                    return 8.0e-6;
                case Model.Advanced:
                    return 8.0e-6;
                case Model.Fast:
                    return 8.0e-6;
                case Model.Professional:
                    return 8.0e-6;
                case Model.Flash:
                    return 8.0e-6;
                case Model.QAdvanced:
                    return 4.0e-6;
                // Example: a count of 1000 scaled by the Q3's 8.0e-6 gives 0.008.
                case Model.Q3:
                    return 8.0e-6;
                case Model.Q5:
                    return 8.0e-6;
                case Model.Link:
                    return 8.0e-6;
                case Model.QTimer:
                    return 4.0e-6;
                case Model.Q3p:
                    return 4.0e-6;
                case Model.Q5p:
                    return 4.0e-6;
                case Model.E1L:
                    return 4.0e-6;
                case Model.E3L:
                    return 4.0e-6;
                case Model.E4L:
                    return 4.0e-6;
                case Model.VisionCE:
                    return 4.0e-6;
                case Model.VisionPC:
                    return 4.0e-6;
                case Model.PrimaryLogger:
                    // Like Interface, PrimaryLogger has a value that no other model shares here.
                    return 5.33333333e-6;
            }
            return 0;
        }
        /// <summary>
        /// Stacked case labels share one return. Every listed model except PrimaryLogger gives 1,
        /// PrimaryLogger gives its own constant, and unlisted values such as DL_Pro_6 or
        /// DL_Pro_6_IP give 0.
        /// </summary>
        private double GetCountingResolution()
        {
            switch (m_nModel)
            {
                case Model.Interface:
                case Model.RealTime:
                case Model.Logger:
                case Model.Advanced:
                case Model.Fast:
                case Model.Professional:
                case Model.Flash:
                case Model.QAdvanced:
                case Model.Q3:
                case Model.Q5:
                case Model.Link:
                case Model.QTimer:
                case Model.Q3p:
                case Model.Q5p:
                case Model.E1L:
                case Model.E3L:
                case Model.E4L:
                case Model.VisionCE:
                case Model.VisionPC:
                    return 1;
                case Model.PrimaryLogger:
                    // This is the only scale other than 1 among the listed models.
                    return 4.2666666666e-5;
            }
            return 0;
        }
        /// <summary>
        /// Default numbering: Standard 0, Streaming 1, undefined 2.
        /// </summary>
        private enum FastMode
        {
            Standard, Streaming, undefined
        };

        /// <summary>
        /// Value type pairing an integer handle with a sensor calibration record; assigning the
        /// struct copies nHandle and the sci field together.
        /// </summary>
        private struct SensorCalInfoWithHandle
        {
            public int nHandle;
            /// <summary>
            /// SensorCalInfo is a nested type of InterfaceBase, reached through the base class
            /// name.
            /// </summary>
            public InterfaceBase.SensorCalInfo sci;
        };
    }


}
