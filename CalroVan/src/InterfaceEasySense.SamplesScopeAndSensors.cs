/*
 * Drives an attached data-logging interface over serial handles by sending eight-byte command
 * frames and decoding the fixed-length replies that Serial leaves in the shared m_buf. Each frame
 * holds two command bytes, five parameter bytes and, in byte 7, the byte sum of the first seven.
 * Because m_buf holds both the outgoing command and the incoming reply, each reply must be decoded
 * before the next command is built. Several methods hand over to m_isl when m_nCurrentFastMode is
 * Streaming. ScopeStart records the data-set count that ScopeDeleteExtraDataSets later keeps as
 * its floor. ReadAllChannels fills m_nRawData, which the calibration getters turn into values
 * using the per-channel tables in m_aSensorCalInfo.
 */
using System;
using JalreNex;

namespace CalroVan
{
    public partial class InterfaceEasySense : InterfaceBase
    {
        /// <summary>
        /// Hands out one buffered sample per call and fetches a new block with a 'C','I' request
        /// only when m_nRetrieveData_BufIndex equals nBufSizeTimingCounting. The first call
        /// therefore fetches only if the buffer index starts at that value. m_nRetrieveData_Index
        /// is the overall reading position and sets the range of the next request.
        /// </summary>
        public override bool RetrieveDataSet_GetCountingSample(ref double fTime, ref byte cData)
        {
            if (m_nRetrieveData_BufIndex == nBufSizeTimingCounting)
            {
                int nActualBufSize;
                long uv;
                // Block size is a full block while enough readings remain, otherwise the
                // remainder. Example: 250 readings, block size 100, position 200: 200 + 100 > 250,
                // so the size is 250 % 100 = 50. Blocks always advance by full blocks, so the
                // remainder equals the readings left.
                if (m_nRetrieveData_Index + nBufSizeTimingCounting <= m_nRetrieveDataSetNumReadings)
                    nActualBufSize = nBufSizeTimingCounting;
                else
                    nActualBufSize = (int)(m_nRetrieveDataSetNumReadings % nBufSizeTimingCounting);

                m_buf[0] = Convert.ToByte('C');
                m_buf[1] = Convert.ToByte('I');
                m_buf[2] = (byte)m_nRetrieveSetNumber;
                // First and last reading numbers go as high/low byte pairs, and the last one is
                // inclusive. Example: position 300 with 100 readings sends 1,44 for 300 and 1,143
                // for 399.
                m_buf[3] = (byte)(m_nRetrieveData_Index / 256);
                m_buf[4] = (byte)(m_nRetrieveData_Index % 256);
                m_buf[5] = (byte)((m_nRetrieveData_Index + nActualBufSize - 1) / 256);
                m_buf[6] = (byte)((m_nRetrieveData_Index + nActualBufSize - 1) % 256);
                // The checksum is the sum of bytes 0 to 6. It wraps at 256 because m_buf[7] is a
                // byte.
                m_buf[7] = 0;
                for (int i = 0; i < 7; i++)
                    m_buf[7] += m_buf[i];

                // For a full block of 100 readings the reply is 1 + 500 + 1 = 502 bytes, so m_buf
                // must be at least that large.
                if (!Serial(m_ahSerial[0], m_buf, 8, 1 + nActualBufSize * 5 + 1))	// Send command and expect header + 5 bytes per reading + check sum
                    return false;

                for (int i = 0; i < nActualBufSize; i++)
                {
                    // Each reading occupies five bytes starting at offset 1 + 5i, after the
                    // one-byte header. The first byte is the data byte and the next four are a
                    // big-endian 32-bit count. Example: count bytes 00 00 01 00 give 256, which is
                    // then scaled to time by GetCountingResolution.
                    uv = m_buf[1 + i * 5 + 1] * 0x1000000L
                            + m_buf[1 + i * 5 + 2] * 0x10000L
                            + m_buf[1 + i * 5 + 3] * 0x100L
                            + m_buf[1 + i * 5 + 4];

                    m_fRetrieveData_Buffer[i] = uv * GetCountingResolution();
                    m_cRetrieveData_Buffer[i] = m_buf[1 + i * 5];
                }

                // Later calls are now served from the refilled buffer until it is used up again.
                m_nRetrieveData_BufIndex = 0;
            }

            fTime = m_fRetrieveData_Buffer[m_nRetrieveData_BufIndex];
            cData = m_cRetrieveData_Buffer[m_nRetrieveData_BufIndex];

            // Both positions advance together: the buffer index within the block and the overall
            // index for the next request.
            m_nRetrieveData_BufIndex++;
            m_nRetrieveData_Index++;

            return true;
        }

        /// <summary>
        /// In streaming mode there is no stored set to clean up. Otherwise the set named by
        /// m_nRetrieveSetNumber is deleted with 'B','J' only when m_bDeleteAfterDownload is set. A
        /// five-byte reply is required.
        /// </summary>
        public override bool RetrieveDataSet_Close()
        {
            if (m_nCurrentFastMode == FastMode.Streaming)
            {
                return true;
            }

            if (m_bDeleteAfterDownload)
            {
                // delete the data set from memory once it has been saved to permanent data sets

                m_buf[0] = Convert.ToByte('B');
                m_buf[1] = Convert.ToByte('J');
                m_buf[2] = (byte)m_nRetrieveSetNumber;
                m_buf[3] = 0;
                m_buf[4] = 0;
                m_buf[5] = 0;
                m_buf[6] = 0;
                m_buf[7] = 0;
                for (int i = 0; i < 7; i++)
                    m_buf[7] += m_buf[i];

                if (!Serial(m_ahSerial[0], m_buf, 8, 5))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Non-blocking poll. The return value reports only communication success, and the scan
        /// state comes back through bResult. On non-COM ports uCnt stays 0, so the first branch
        /// always reports not finished and the second branch always sends the single zero byte.
        /// </summary>
        public override bool FastAndScopeIsScanFinished(out bool bResult)
        {
            if (m_nCurrentFastMode == FastMode.Streaming)
            {
                return m_isl.FastAndScopeIsScanFinished(out bResult);
            }

            uint u = 0, uCnt = 0;
            Win32.COMSTAT comstat;

            // if the sensor returns an <SACK> after 'C','Q' then the expected behaviour is...
            if (GetInternalCapabilities(IntCapabilities.CanReturnSACKAfterLog) > 0)
            {
                bResult = false;	// 'Cannot determine' 

                // The number of bytes waiting in the driver's receive queue is used as the sign
                // that the five-byte reply has arrived, without reading it.
                if (m_nPortType == InterfaceHandler.PortType.ComPort)
                {
                    comstat = new Win32.COMSTAT();
                    Win32.ClearCommError(m_ahSerial[0], ref u, ref comstat);
                    uCnt = comstat.cbInQue;
                }

                if (uCnt < 5)	// if nothing received yet...
                    return true; //... then all is well - nothing more to do

                bResult = true;	// 'scan has finished' - switch to that status it will remain in that state
                // A zero write length only reads, so the waiting reply is taken out of the queue
                // and later polls start empty.
                if (!Serial(m_ahSerial[0], m_buf, 0, 5))	// retrieve the response
                    return false;

                return true;
            }
            else
            {
                // Without that capability, the arrival of five bytes is taken as completion. Those
                // bytes are discarded instead of read.
                bResult = false;
                if (m_nPortType == InterfaceHandler.PortType.ComPort)
                {
                    comstat = new Win32.COMSTAT();
                    Win32.ClearCommError(m_ahSerial[0], ref u, ref comstat);
                    uCnt = comstat.cbInQue;
                }
                if (uCnt >= 5)	// acknowledge char?
                {
                    if (m_nPortType == InterfaceHandler.PortType.ComPort)
                        Win32.PurgeComm(m_ahSerial[0], 0x0008);	// clears our receive buffer
                    bResult = true;	// 'scan has finished'   -   and let's switch to that status and it will remain in that state
                    return true;
                }

                // Not finished yet: a single zero byte is written and no reply is awaited.
                m_buf[0] = 0;
                if (!Serial(m_ahSerial[0], m_buf, 1, 0)) return false;

                return true;
            }
        }

        /// <summary>
        /// In streaming mode the abort goes to m_isl. Otherwise the method either forces an
        /// acquisition and waits for its reply, or, without the capability, reports success at
        /// once.
        /// </summary>
        public override bool FastAndScopeAbortScan()	// can sometimes force the instrument to take a reading 
        {
            if (m_nCurrentFastMode == FastMode.Streaming)
            {
                m_isl.AbortLogging();
                return true;
            }

            if (GetInternalCapabilities(IntCapabilities.CanReturnSACKAfterLog) > 0) 
            {
                // As as updated instrument to return an <SACK> when a read is finished
                // then this is the better way to get the latest reading

                m_buf[0] = (Convert.ToByte('A'));	// force acquisition
                m_buf[1] = (Convert.ToByte('Q'));
                m_buf[2] = 0;
                m_buf[3] = 0;
                m_buf[4] = 0;
                m_buf[5] = 0;									// those spare characters were defined as 'reserved'' and cleared to 0 intentionally
                m_buf[6] = 0;
                // 0x41 + 0x51 = 0x92, the same byte-sum rule used elsewhere, written as a
                // constant.
                m_buf[7] = 0x92;                                    // Checksum: 'A' + 'Q'

                // A zero read length sends without waiting, because the acknowledgement arrives
                // later and is collected by the polls below.
                if (!Serial(m_ahSerial[0], m_buf, 8, 0))
                    return false;

                System.Threading.Thread.Sleep(50);

                // Up to 12 polls 250 ms apart, after the first 50 ms wait: about 3.05 s in the
                // worst case before the method returns false.
                for (int i = 0; i < 12; i++)
                {
                    bool bResult;
                    if (!FastAndScopeIsScanFinished(out bResult))
                        return false;

                    // The first successful poll has already read out five bytes. After 10 ms a
                    // second poll must see another five bytes waiting, or the method shows a
                    // message and fails.
                    if (bResult)
                    {
                        System.Threading.Thread.Sleep(10);	// 10 ms

                        if (!FastAndScopeIsScanFinished(out bResult))
                            return false;

                        if (!bResult)
                        {
                            JalreNex.RTLHelp.RTLMessageBoxShow("No characters where 5 expected");
                            return false; 
                        }

                        return true;
                    }

                    System.Threading.Thread.Sleep(250);
                }

                return false;
            }
            else
            {
                // with no abort command this can run to completion

                return true;
            }
        }

        /// <summary>
        /// Only used when the stream command is unsupported. 'B','H' asks for the number of stored
        /// data sets, which comes back in reply byte 2. That number becomes the baseline that
        /// ScopeDeleteExtraDataSets keeps.
        /// </summary>
        public bool ScopeStart()
        {
            if (GetInternalCapabilities(IntCapabilities.SupportsStreamCommand) == 0)
            {
                // So we ideally want to be able to know how many data sets there are now   

                m_buf[0] = Convert.ToByte('B');
                m_buf[1] = Convert.ToByte('H');
                m_buf[2] = 0;
                m_buf[3] = 0;
                m_buf[4] = 0;
                m_buf[5] = 0;								// those spare characters were defined as 'reserved'' and cleared to 0 intentionally
                m_buf[6] = 0;
                // 'B' + 'H' = 66 + 72 = 138.
                m_buf[7] = 138;                                   // Checksum

                if (!Serial(m_ahSerial[0], m_buf, 8, 5))
                    return false;

                m_nScopeStartNumDataSets = m_buf[2];
            }

            return true;
        }

        /// <summary>
        /// Only streaming mode has anything to stop. In other modes the call does nothing.
        /// </summary>
        public void ScopeStop()
        {
            if (m_nCurrentFastMode == FastMode.Streaming)
            {
                m_isl.Stop();
            }
        }

        /// <summary>
        /// Bit i of cChansToLog selects channel i for i = 0 to 7. Example: 0x05 reads the tables
        /// for channels 0 and 2. The first failed read stops the loop and returns false, so later
        /// channels are left unread.
        /// </summary>
        public bool ScopeReadCalTables( byte cChansToLog)
        {
            byte cCurMask = 0x01;
            for (int i = 0; i < 8; i++)
            {
                if((cChansToLog & cCurMask) > 0)
                {
                    if (!ReadCalTable(i, 0xff, ref m_aSensorCalInfo[i]))
                        return false;
                }
                cCurMask = (byte)(cCurMask << 1);
            }

            return true;
        }

        /// <summary>
        /// These three methods pass straight to m_isl without checking the current fast mode.
        /// </summary>
        public void ScopeAbortScan()
        {
            m_isl.AbortLogging();
        }

        public void ScopeDoAutoScan()
        {
            m_isl.ForceTrigger();
        }

        public bool TestScopeCommsError()
        {
            return m_isl.TestScopeCommsError();
        }

        /// <summary>
        /// Only a capability value of exactly 1 counts as support. Any other non-zero value returns
        /// false here.
        /// </summary>
        public bool SupportsStreamMode()
        {
            if (GetInternalCapabilities(IntCapabilities.SupportsStreamCommand) == 1)
                return true;
            return false;
        }

        /// <summary>
        /// Deletes every data set created since ScopeStart recorded m_nScopeStartNumDataSets, so
        /// ScopeStart must have run first. When the stream command is supported, nothing is
        /// deleted.
        /// </summary>
        public bool ScopeDeleteExtraDataSets()
        {
            if (GetInternalCapabilities(IntCapabilities.SupportsStreamCommand) == 1)
                return true;

            int i;

            m_buf[0] = Convert.ToByte('B');
            m_buf[1] = Convert.ToByte('H');
            m_buf[2] = 0;
            m_buf[3] = 0;
            m_buf[4] = 0;
            m_buf[5] = 0;
            m_buf[6] = 0;
            m_buf[7] = 138;
            if (!Serial(m_ahSerial[0], m_buf, 8, 5))
            {
                return false;
            }

            // The count is read fresh with the same 'B','H' query ScopeStart uses.
            int nNumDataSetsInLogger = m_buf[2];
            // will return the number of data sets held in the logger
            // these datasets are numbered 0, 1, 2...

            for (i = nNumDataSetsInLogger; i > m_nScopeStartNumDataSets; i--)
            {
                m_buf[0] = Convert.ToByte('B');
                m_buf[1] = Convert.ToByte('J');
                // Sets are deleted newest first, down to the baseline. Example: baseline 3 and 5
                // sets now stored deletes sets 4 and then 3. If the count is at or below the
                // baseline, the loop does not run.
                m_buf[2] = Convert.ToByte(i - 1);
                m_buf[3] = 0;
                m_buf[4] = 0;
                m_buf[5] = 0;
                m_buf[6] = 0;
                m_buf[7] = 0;
                for (int j = 0; j < 7; j++)
                    m_buf[7] += m_buf[j];

                if (!Serial(m_ahSerial[0], m_buf, 8, 5))
                {
                    return false;
                }
            }
            return true;
        }

        // --------------------------------------------------------------------
        //
        // F U N C T I O N S   −   G E N E R I C   D E V I C E   C A L L S 
        //
        // --------------------------------------------------------------------



        public override bool ReadAllChannels()
        {
            // The retry counter starts at zero on each call. _RetryLimit is forced to 2 only for
            // Flash ports and otherwise keeps whatever value it already holds.
            _Retry = 0;

            if (m_nPortType == InterfaceHandler.PortType.Flash)
                _RetryLimit = 2;
            
            // The E1L model has one serial handle per sensor. Each handle gets its own 'A','S'
            // request, and that sensor's raw value comes from bytes 2 and 3 of its reply, with no
            // retries or resync. Channels beyond the number of handles stay 0.
            if (m_nModel == Model.E1L)
            {
                for (int i = 0; i < 8; i++)
                    m_nRawData[i] = 0;

                for (int nSensor = 0; nSensor < m_ahSerial.Length; nSensor++)
                {
                    m_buf[0] = Convert.ToByte('A');
                    m_buf[1] = Convert.ToByte('S');
                    m_buf[2] = 0;
                    m_buf[3] = 0;
                    m_buf[4] = 0;
                    m_buf[5] = 0;
                    m_buf[6] = 0;
                    m_buf[7] = 0;
                    for (int i = 0; i < 7; i++)
                        m_buf[7] += m_buf[i];

                    if (!Serial(m_ahSerial[nSensor], m_buf, 8, 19))
                        return false;

                    m_nRawData[nSensor] = (m_buf[2] * 256) + m_buf[3];
                }

                return true;
            }

            while (true)
            {
                // The limit is checked before each attempt, so a limit of 2 allows exactly two
                // attempts. A failed ReSync ends the method at once.
                if (_Retry >= _RetryLimit)
                    return false;
                _Retry++;

                if (m_nModel == Model.Interface || m_nModel == Model.Flash)
                {
                    m_buf[0] = Convert.ToByte('A');	// force acquisition
                    m_buf[1] = Convert.ToByte('I');
                    m_buf[2] = 0;
                    m_buf[3] = 0;
                    m_buf[4] = 0;
                    m_buf[5] = 0;
                    m_buf[6] = 0;
                    m_buf[7] = 0;
                    for (int i = 0; i < 7; i++)
                        m_buf[7] += m_buf[i];

                    if (!Serial(m_ahSerial[0], m_buf, 8, 11))
                    {
                        // resynchronize and try again...    e.g. error returned, timeout ...	
                        if (!ReSync())
                            return false;

                        continue;
                    }
                    // A reply of the right length that fails CheckCS(10) is retried without a
                    // resync.
                    if ( ! CheckCS( 10 ) )
                    {
                        continue;
                    }

                    // This reply is only 11 bytes, so the tail of m_buf still holds old data.
                    // Clearing bytes 10 to 18 makes channels 4 to 7, decoded from bytes 10 to 17,
                    // come out as 0.
                    for (int i = 10; i < 19; i++)
                        m_buf[i] = (byte)0;

                    break;
                }
                else
                {
                    m_buf[0] = Convert.ToByte('A');
                    m_buf[1] = Convert.ToByte('S');
                    m_buf[2] = 0;
                    m_buf[3] = 0;
                    m_buf[4] = 0;
                    m_buf[5] = 0;
                    m_buf[6] = 0;
                    m_buf[7] = 0;
                    for (_Index = 0; _Index < 7; _Index++)
                        m_buf[7] += m_buf[_Index];

                    // On a send or read failure the method resyncs and loops. On a bad
                    // CheckCS(18), only VisionPC resyncs before the next try, and other models
                    // simply resend.
                    if (!Serial(m_ahSerial[0], m_buf, 8, 19))
                    {
                        // resynchronize and try again...
                        if (!ReSync())
                            return false;
                    }
                    else
                    {
                        if (CheckCS(18))
                            break;

                        if (m_nModel == Model.VisionPC)
                        {
                            if (!ReSync())
                                return false;
                        }
                    }
                }
            }

            // Channel k is the big-endian pair at bytes 2k+2 and 2k+3. Example: bytes 0x01, 0x2C
            // give 300 for that channel.
            for (_Index = 0; _Index < 8; _Index++)
            {
                m_nRawData[_Index] = (m_buf[_Index * 2 + 2] * 256) + m_buf[(_Index * 2) + 2 + 1];
            }

            return true;
        }  // ReadAllChannels

        public override bool GetAnalogueChannelInfo(
                                                int nChannel,
                                                out string strName,
                                                out string strUnits,
                                                out float fMin,
                                                out float fMax,
                                                out int nDps,
                                                out SensorClass nSensorClass,
                                                out int nSensorID,
                                                out bool bIsNoSensor)
        {
            // The table is read again through ReadCalTable on every call. If that fails, the
            // outputs get fixed defaults (range 0 to 100, one decimal place, class SC00_NoSensor)
            // and the method returns false.
            if (!ReadCalTable(nChannel, 0xff, ref m_aSensorCalInfo[nChannel]))
            {
                strName = "";
                strUnits = "";
                fMin = 0.0f;
                fMax = 100.0f;
                nDps = 1;
                nSensorClass = InterfaceBase.SensorClass.SC00_NoSensor;
                nSensorID = 0;
                bIsNoSensor = false;
                return false;
            }

            strName = m_aSensorCalInfo[nChannel].strName;
            strUnits = m_aSensorCalInfo[nChannel].strUnits;
            // fFirst and fLast are ordered so that fMin ≤ fMax even when the table runs downward,
            // such as fFirst 50 and fLast -10.
            fMin = Math.Min(m_aSensorCalInfo[nChannel].fFirst, m_aSensorCalInfo[nChannel].fLast);
            fMax = Math.Max(m_aSensorCalInfo[nChannel].fLast, m_aSensorCalInfo[nChannel].fFirst);
            nDps = m_aSensorCalInfo[nChannel].nDps;
            nSensorClass = m_aSensorCalInfo[nChannel].nSensorClass;
            nSensorID = m_aSensorCalInfo[nChannel].nSensorID;
            bIsNoSensor = m_aSensorCalInfo[nChannel].bIsNoSensor;

            return true;
        }

        public override bool GetAnalogueCalibratedValue(
                                                    int nChannel,
                                                    out float fCalVal)
        {
            // Uses the raw value from the last ReadAllChannels and the table already held for that
            // channel. Neither is refreshed here, so both must have been filled beforehand.
            fCalVal = Calibrate(m_nRawData[nChannel], ref m_aSensorCalInfo[nChannel]);
            return true;
        }

        public override bool GetReverseCalibratedValue(
                                                    int nChannel,
                                                    float fCalVal,
                                                    out int nRawADC)
        {
            // Inverse of the conversion above, using the same stored table.
            nRawADC = ReverseCalibValue(fCalVal, ref m_aSensorCalInfo[nChannel]);
            return true;
        }

        public override int GetSettleTime(int nChannel)
        {
            return m_aSensorCalInfo[nChannel].nSettleTime;
        }

        public override bool SensorRailsOff()
        {
            // Sends 'A','Q' with parameter 4. The checksum is 65 + 81 + 4 = 150. There are at most
            // three attempts, with a resync after each failure. A failed resync, or a fourth
            // attempt, returns false.
            int nMaxTries = 3;
            int nTryNum = 0;
            do
            {
                if (nTryNum++ >= nMaxTries)
                    return false;

                m_buf[0] = Convert.ToByte('A');
                m_buf[1] = Convert.ToByte('Q');
                m_buf[2] = 4;
                m_buf[3] = 0;
                m_buf[4] = 0;
                m_buf[5] = 0;											// those spare characters were defined as 'reserved'' and cleared to 0 intentionally
                m_buf[6] = 0;
                m_buf[7] = 150;                                   // Checksum

                if (Serial(m_ahSerial[0], m_buf, 8, 5))	// Send command and expect 5 chars returned
                {
                    break;
                }

                if (!ReSync())
                    return false;
            } while (true);

            return true;
        }

        public override bool SensorRailsOn()
        {
            // Sends 'A','A' with checksum 65 + 65 = 130. It allows up to ten attempts and pauses
            // 10 ms after each successful resync before trying again.
            int nMaxTries = 10;
            int nTryNum = 0;
            do
            {
                if (nTryNum++ >= nMaxTries)
                    return false;

                m_buf[0] = Convert.ToByte('A');
                m_buf[1] = Convert.ToByte('A');
                m_buf[2] = 0;
                m_buf[3] = 0;
                m_buf[4] = 0;
                m_buf[5] = 0;
                m_buf[6] = 0;
                m_buf[7] = 130;

                if (Serial(m_ahSerial[0], m_buf, 8, 5))	// Send command and expect 5 chars returned
                {
                    break;
                }

                if (!ReSync())
                    return false;
                System.Threading.Thread.Sleep(10);
            } while (true);

            return true;
        }

        /// <summary>
        /// VisionPC sends nothing here and returns true. Other models send 'A','G' with parameters
        /// 2 and 4.
        /// </summary>
        public override bool Timing_Start()
        {
            if (m_nModel != Model.VisionPC)
            {
                int i;
                m_buf[0] = Convert.ToByte('A');		// Start Timing
                m_buf[1] = Convert.ToByte('G');
                m_buf[2] = 2;
                m_buf[3] = 4;
                m_buf[4] = 0;
                m_buf[5] = 0;													// those spare characters were defined as 'reserved'' and cleared to 0 intentionally
                m_buf[6] = 0;
                m_buf[7] = 0;													// comms checksum
                for (i = 0; i < 7; i++)
                    m_buf[7] += m_buf[i];

                // the slow serial com goes straight away, but the SACK is returned only when the logger gets a true edge and stops counting
                if (m_nModel != Model.PrimaryLogger)
                {
                    // Only one byte is awaited now. The later five-byte reply is left queued for
                    // Timing_ReadEdge to collect.
                    if (!Serial(m_ahSerial[0], m_buf, 8, 1))
                        return false;
                }
                else
                {
                    if (!Serial(m_ahSerial[0], m_buf, 8, 5))
                        return false;

                    if (!CheckSACKReturnedAndChecksumOK())
                        return false;
                }
            }

            return true;
        }

        public override bool Timing_Stop()
        {
            Vision.visionPicReset();

            System.Threading.Thread.Sleep(1);

            return true;
        }

        /// <summary>
        /// Non-blocking check for a timing edge. It returns true with bValue false while nothing
        /// has arrived, and false only when reading the waiting reply fails.
        /// </summary>
        unsafe public override bool Timing_ReadEdge(	// returns true when an edge has been found. Unless comms errors
                                                    out bool bValue,
                                                    out byte cData,
                                                    out double fTime)
        {
            // there may be an old ‘SACK’queued from previous command

            uint u = 0, uCnt = 0;
            Win32.COMSTAT comstat;
            if (m_nPortType == InterfaceHandler.PortType.ComPort)
            {
                comstat = new Win32.COMSTAT();
                Win32.ClearCommError(m_ahSerial[0], ref u, ref comstat);
                uCnt = comstat.cbInQue;
            }
            else
            {
                byte[] buf = m_buf;
                int nR;

                fixed (byte* nLoc = &buf[0])
                {
                    // On non-COM ports, DeviceIoControl with code 2 writes into m_buf itself. Any
                    // non-zero first byte is treated as five bytes being available.
                    Win32.DeviceIoControl(m_ahSerial[0],
                                        2,
                                        null,
                                        0,
                                        nLoc,
                                        10,
                                        &nR,
                                        null);
                }
                if (buf[0] > 0) uCnt = 5;
                else uCnt = 0;
            }

            cData = 0;
            fTime = 0.0;

            if (uCnt < 5)
            {
                // no SACK in queue as yet -  The logger storage unit has not stopped counting yet
                bValue = false;
                return true;
            }
            // VisionPC issues no read, so the decode below uses what m_buf already holds. On
            // non-COM ports that is the DeviceIoControl output.
            if (m_nModel != Model.VisionPC)
            {
                if (!Serial(m_ahSerial[0], m_buf, 0, 5))  // retrieve the response
                {
                    // serial in - some kind of com error
                    bValue = false;
                    return false;
                }
            }

            bValue = true;								// edge found

            cData = (byte)(m_buf[0] & 0x0003);			// i.e. also 'remove' the checksum, leave SACKEDGESTATE
            // Bytes 1 to 4 form a big-endian 32-bit tick count. Example: 00 00 10 00 gives 4096,
            // scaled by GetTimingResolution.
            uint uv = ((uint)0x1000000) * m_buf[1]
                            + ((uint)0x10000) * m_buf[2]
                            + ((uint)0x00100) * m_buf[3]
                            + m_buf[4];
            fTime = uv * GetTimingResolution();

            return true;
        }

        /// <summary>
        /// Sends and receives through the first serial handle with caller-chosen lengths, and
        /// leaves the reply in the caller's buffer.
        /// </summary>
        public override bool RAW_Serial(byte[] buf, int nWriteLen, int nReadLen)
        {
            return Serial(m_ahSerial[0], buf, nWriteLen, nReadLen);
        }

        public bool RAW_HowManyCharsInReceiveBuf(out uint nVal)
        {
            // Always queries the count through ClearCommError, whatever m_nPortType is, and always
            // returns true.
            uint u = 0;
            Win32.COMSTAT comstat;
            comstat = new Win32.COMSTAT();
            Win32.ClearCommError(m_ahSerial[0], ref u, ref comstat);
            nVal = comstat.cbInQue;
            return true;
        }

        // -----------------------------------------------------------------------------------
        // VISION
        //
        public string Vision_GetFirmwareString()
        {
            // When bit 7 is set, the text is "Dev" followed by the low seven bits. Otherwise the
            // text is the high nibble, a dot, and the low nibble. Examples: 0x23 gives "2.3", 0x85
            // gives "Dev 5", and 0 gives an empty string.
            if (m_nFirmwareVersion > 0)
            {
                if ((m_nFirmwareVersion & 0x80) > 0)
                    return String.Format("Dev {0}", m_nFirmwareVersion & 0x7f);
                else
                    return String.Format("{0}.{1}", m_nFirmwareVersion >> 4, m_nFirmwareVersion & 0x0f);
            }
            return ("");
        }

        public bool Vision_WritePcbRevToEeprom()
        {
            char ch = '?';
            // Only revisions 'C' and 'D' can be stored, as codes 0 and 1. Any other answer returns
            // false before anything is sent.
            ch = Vision.visionPcbRevision();
            if (ch == '?')
                return false;

            byte b;
            if (ch == 'C') b = 0;
            else if (ch == 'D') b = 1;
            else
                return false;

            m_buf[0] = Convert.ToByte('A');
            m_buf[1] = Convert.ToByte('Q');
            // Sub-command 5 of 'A','Q' carries the revision code in byte 3.
            m_buf[2] = 5;
            m_buf[3] = b;
            m_buf[4] = 0;
            m_buf[5] = 0;								// those spare characters were defined as 'reserved'' and cleared to 0 intentionally
            m_buf[6] = 0;
            m_buf[7] = 0;								// checksum
            for (int i = 0; i < 7; i++)
                m_buf[7] += m_buf[i];

            if (!Serial(m_ahSerial[0], m_buf, 8, 5))
                return false;

            int i1, i2, i3, i4;
            i1 = m_buf[0];				// S     SACK\r  0x53 0x41 0x43 0x4B 0x0D
            i2 = m_buf[1];				// A
            i3 = m_buf[2];				// C
            i4 = m_buf[3];				// K

            if (i1 != 'S' || i2 != 'A' || i3 != 'C' || i4 != 'K')
                return false;

            return true;
        }

        //---------------------------------------------------------------------
        // RAW - not to be used in final interface
        //

        public void RAW_GetFirstADC(int nChannel,     // 0 <= n < 8	
                                    out int nFirst)
        {
            // Returns the cached table value without any communication, so the channel's table
            // must already be loaded.
            nFirst = m_aSensorCalInfo[nChannel].nFirstADC;
        }

        public bool GoIntoFirmwareUpdateMode()
        {
            m_buf[0] = Convert.ToByte('A');
            m_buf[1] = Convert.ToByte('Q');
            // Sub-command 2 of 'A','Q'. Only the reply length is checked, not its content.
            m_buf[2] = 2;
            m_buf[3] = 0;
            m_buf[4] = 0;
            m_buf[5] = 0;
            m_buf[6] = 0;
            m_buf[7] = 0;
            for (int i = 0; i < 7; i++)
                m_buf[7] += m_buf[i];

            if (!Serial(m_ahSerial[0], m_buf, 8, 5))
                return false;	// returns 'SACK' un-checksummed

            return true;
        }

        // -----------------------------------------------------------------------------------------
        // Internal sensors

        const byte RANGE_CMD_HDR = 0x44;

        // -----------------------------------------------------------------------------------------
        // Is Configurable

        public override bool SensorIsConfigurable(
                                        int nSensor,
                                        out bool bConfigurable)
        {
            // Newer devices answer through the range command family: byte 1 is 0x41 for a query,
            // and byte 3 picks what is asked (0 for this one). Older devices go through
            // SensorSendCommandTo with code 0x90.
            bConfigurable = false;

            if (GetInternalCapabilities(IntCapabilities.SensorRangeUseNewCommands) != 0)
            {
                int nIndex = 0;
                // On E1L the sensor number picks the serial handle and the on-wire sensor address
                // becomes 0. Sensors beyond the number of handles are reported as not
                // configurable, without error.
                if (m_nModel == Model.E1L)
                {
                    if (nSensor < m_ahSerial.Length)
                    {
                        nIndex = nSensor;
                        nSensor = 0;
                    }
                    else
                    {
                        bConfigurable = false;
                        return true;
                    }
                }

                m_buf[0] = RANGE_CMD_HDR;
                m_buf[1] = 0x41;
                m_buf[2] = (byte)nSensor;
                m_buf[3] = 0x00;
                m_buf[4] = 0x00;
                m_buf[5] = 0x00;
                m_buf[6] = 0x00;
                m_buf[7] = 0x00;

                for (int i = 0; i < 7; i++)
                    m_buf[7] += m_buf[i];

                if (!Serial(m_ahSerial[nIndex], m_buf, 8, 5))
                    return false;

                // The reply must start with 0x53, or the call fails. Any non-zero byte 1 means
                // true.
                if (m_buf[0] != 0x53)
                    return false;

                if (m_buf[1] == 0x00)
                    bConfigurable = false;
                else
                    bConfigurable = true;
            }
            else
            {
                // On the old path, a failed send means "not configurable" rather than an error, so
                // the method still returns true.
                if (!SensorSendCommandTo(nSensor, 1, 0x90, 0, 0))
                {
                    bConfigurable = false;
                    return true;
                }

                byte u;
                if (!SensorGetAccFrom(nSensor, out u))
                    return false;

                if (u == 0x00)
                    bConfigurable = false;
                else
                    bConfigurable = true;
            }
            return true;
        }

        // -----------------------------------------------------------------------------------------
        // Is Internal

        public override bool SensorIsInternal(
                                        int nSensor,
                                        out bool bInternalSensor)
        {
            bInternalSensor = false;

            // Uses the second capability flag and query selector 3. Without that flag a sensor is
            // always reported as not internal.
            if (GetInternalCapabilities(IntCapabilities.SensorRangeUseNewCommands2) != 0)
            {
                int nIndex = 0;
                if (m_nModel == Model.E1L)
                {
                    if (nSensor < m_ahSerial.Length)
                    {
                        nIndex = nSensor;
                        nSensor = 0;
                    }
                    else
                    {
                        bInternalSensor = false;
                        return true;
                    }
                }

                m_buf[0] = RANGE_CMD_HDR;
                m_buf[1] = 0x41;
                m_buf[2] = (byte)nSensor;
                m_buf[3] = 0x03;
                m_buf[4] = 0x00;
                m_buf[5] = 0x00;
                m_buf[6] = 0x00;
                m_buf[7] = 0x00;

                for (int i = 0; i < 7; i++)
                    m_buf[7] += m_buf[i];

                if (!Serial(m_ahSerial[nIndex], m_buf, 8, 5))
                    return false;

                if (m_buf[0] != 0x53)
                    return false;

                if (m_buf[1] == 0x00)
                    bInternalSensor = false;
                else
                    bInternalSensor = true;
            }
            else
            {
                bInternalSensor = false;
            }

            return true;
        }

        // -----------------------------------------------------------------------------------------
        // Is Internal Enabled

        public override bool SensorIsInternalEnabled(
                                        int nSensor,
                                        out bool bInternalEnabled)
        {
            bInternalEnabled = false;

            // Query selector 4. Unlike the other queries, this answer defaults to true when the
            // capability is missing and for E1L sensors beyond the number of handles.
            if (GetInternalCapabilities(IntCapabilities.SensorRangeUseNewCommands2) != 0)
            {
                int nIndex = 0;
                if (m_nModel == Model.E1L)
                {
                    if (nSensor < m_ahSerial.Length)
                    {
                        nIndex = nSensor;
                        nSensor = 0;
                    }
                    else
                    {
                        bInternalEnabled = true;
                        return true;
                    }
                }

                m_buf[0] = RANGE_CMD_HDR;
                m_buf[1] = 0x41;
                m_buf[2] = (byte)nSensor;
                m_buf[3] = 0x04;
                m_buf[4] = 0x00;
                m_buf[5] = 0x00;
                m_buf[6] = 0x00;
                m_buf[7] = 0x00;

                for (int i = 0; i < 7; i++)
                    m_buf[7] += m_buf[i];

                if (!Serial(m_ahSerial[nIndex], m_buf, 8, 5))
                    return false;

                if (m_buf[0] != 0x53)
                    return false;

                if (m_buf[1] == 0x00)
                    bInternalEnabled = false;
                else
                    bInternalEnabled = true;
            }
            else
            {
                bInternalEnabled = true;
            }

            return true;
        }

        // -----------------------------------------------------------------------------------------
        // Get number of ranges

        public override bool SensorGetNumRanges(
                                        int nSensor,
                                        out int nNumRanges)
        {
            nNumRanges = 0;
            // Query selector 1, with the count in reply byte 1. On the old path, code 0x91 is
            // used, and a failed send returns false.
            if (GetInternalCapabilities(IntCapabilities.SensorRangeUseNewCommands) != 0)
            {
                int nIndex = 0;
                if (m_nModel == Model.E1L)
                {
                    if (nSensor < m_ahSerial.Length)
                    {
                        nIndex = nSensor;
                        nSensor = 0;
                    }
                    else
                    {
                        nNumRanges = 0;
                        return true;
                    }
                }

                m_buf[0] = RANGE_CMD_HDR;
                m_buf[1] = 0x41;
                m_buf[2] = (byte)nSensor;
                m_buf[3] = 0x01;
                m_buf[4] = 0x00;
                m_buf[5] = 0x00;
                m_buf[6] = 0x00;
                m_buf[7] = 0x00;

                for (int i = 0; i < 7; i++)
                    m_buf[7] += m_buf[i];

                if (!Serial(m_ahSerial[nIndex], m_buf, 8, 5))
                    return false;

                if (m_buf[0] != 0x53)
                    return false;

                nNumRanges = m_buf[1];
            }
            else
            {
                if (!SensorSendCommandTo(nSensor, 1, 0x91, 0, 0))
                    return false;

                byte u;
                if (!SensorGetAccFrom(nSensor, out u))
                    return false;

                nNumRanges = u;
            }
            return true;
        }

        // -----------------------------------------------------------------------------------------
        // Get current range

        public override bool SensorGetCurrentRange(
                                        int nSensor,
                                        out int nCurrentRange)
        {
            nCurrentRange = 0;
            // Query selector 2, with the current range in reply byte 1. On the old path, code 0x92
            // is used.
            if (GetInternalCapabilities(IntCapabilities.SensorRangeUseNewCommands) != 0)
            {
                int nIndex = 0;
                if (m_nModel == Model.E1L)
                {
                    if (nSensor < m_ahSerial.Length)
                    {
                        nIndex = nSensor;
                        nSensor = 0;
                    }
                    else
                    {
                        nCurrentRange = 0;
                        return true;
                    }
                }

                m_buf[0] = RANGE_CMD_HDR;
                m_buf[1] = 0x41;
                m_buf[2] = (byte)nSensor;
                m_buf[3] = 0x02;
                m_buf[4] = 0x00;
                m_buf[5] = 0x00;
                m_buf[6] = 0x00;
                m_buf[7] = 0x00;

                for (int i = 0; i < 7; i++)
                    m_buf[7] += m_buf[i];

                if (!Serial(m_ahSerial[nIndex], m_buf, 8, 5))
                    return false;

                if (m_buf[0] != 0x53)
                    return false;

                nCurrentRange = m_buf[1];
            }
            else
            {
                if (!SensorSendCommandTo(nSensor, 1, 0x92, 0, 0))
                    return false;

                byte u;
                if (!SensorGetAccFrom(nSensor, out u))
                    return false;

                nCurrentRange = u;
            }

            return true;
        }

        // -----------------------------------------------------------------------------------------
        // Set current range

        public override bool SensorSetCurrentRange(
                                        int nSensor,
                                        int nNewRange)
        {
            // New path: command byte 0x42 with the range in byte 3. Only the five-byte reply
            // length is required. E1L sensors beyond the number of handles return true without
            // sending. Old path: code 0x93 with the range as its first parameter.
            if (GetInternalCapabilities(IntCapabilities.SensorRangeUseNewCommands) != 0)
            {
                int nIndex = 0;
                if (m_nModel == Model.E1L)
                {
                    if (nSensor < m_ahSerial.Length)
                    {
                        nIndex = nSensor;
                        nSensor = 0;
                    }
                    else
                        return true;
                }

                m_buf[0] = RANGE_CMD_HDR;
                m_buf[1] = 0x42;
                m_buf[2] = (byte)nSensor;
                m_buf[3] = (byte)nNewRange;
                m_buf[4] = 0x00;
                m_buf[5] = 0x00;
                m_buf[6] = 0x00;
                m_buf[7] = 0x00;

                for (int i = 0; i < 7; i++)
                    m_buf[7] += m_buf[i];

                if (!Serial(m_ahSerial[nIndex], m_buf, 8, 5))
                    return false;
            }
            else
            {
                if (!SensorSendCommandTo(nSensor, 2, 0x93, (byte)nNewRange, 0))
                    return false;
            }
            return true;
        }
    }
}
