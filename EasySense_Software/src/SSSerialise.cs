/*
 * Builds and parses the byte messages exchanged for each program mode. Most Se methods, which fill
 * a new byte array, have a matching De method that reads the same offsets back into values or
 * small holder objects. Every message built here starts with six zero bytes, the total length high
 * byte first at offsets 6 and 7, a 0 or 1 at offset 8 and an SSMessages identifier at offset 9,
 * with the payload from offset 10. The decoders read only from offset 10 onward and never check
 * the identifier. Strings go out as a one-byte character count plus two swapped bytes per
 * character, and floats, doubles and tick counts have their BitConverter bytes reversed. An
 * encoder and its decoder must agree on every offset, so a layout change needs the same change on
 * both sides.
 */
using System;
using System.Text;

namespace EasySense_Software
{
    /// <summary>
    /// Has no static fields; each method works only on the arrays and objects passed to it, so the
    /// methods can be called in any order and from any caller.
    /// </summary>
    static public class SSSerialise
    {
        /// <summary>
        /// Message headers...
        /// </summary>
        public enum SSMessages
        {
            NewMode = 0,
            Level = 1,
            Filename = 2,
            KeepLinkAlive = 3,
            SetBusyState = 4,
            NewGraphSetup = 16,
            NewGraphData = 17,
            GraphStartLogging = 18,
            GraphStopLogging = 19,
            GraphNewSamplePoint = 20,
            GraphEasyLogCompress = 21,
            GraphUpdateHeader = 22,
            GraphSnapshotSample = 23,
            GraphNewDataEnd = 24,
            GraphNewTimestampData = 25,
            GraphSendScopeRollData = 26,
            MeterNewSection = 32,
            MeterCloseSection = 33,
            MeterSendChannelData = 34,
            MetersStartLogging = 35,
            MetersStopLogging = 36,
            MeterChangeSection = 37,
            TimingNewSetup = 48,
            TimingNewData = 49,
            TimingNewDataEnd = 50,
            TimingStartLogging = 51,
            TimingStopLogging = 52,
            TimingSendSample = 53,
            TimingUpdateHeader = 54,
            PictogramSendData = 64,
            PictogramStart = 65,
            PictogramStop = 66,
            PictogramSetDisplay = 67,
            CountingNewData = 80,
            CountingNewDataEnd = 81,
            CountingStartLogging = 82,
            CountingStopLogging = 83,
            CountingSendSample = 84,
            CountingSetDisplay = 85
        }

        /// <summary>
        /// Sent as the single payload byte at offset 10 by SeNewMode. DeNewMode casts that byte
        /// back without checking that it names a member, so a byte outside 0 to 10 yields an
        /// unnamed NewMode value.
        /// </summary>
        public enum NewMode
        {
            Home = 0,
            Workroom = 1,
            Meters = 2,
            Timing = 3,
            Graph_DisplayOnly = 4,
            Graph_EasyLog = 5,
            Graph_Timebase = 6,
            Graph_Snapshot = 7,
            Graph_Scope = 8,
            Pictogram = 9,
            Counting = 10
        }

        /// <summary>
        /// Carried in byte 10 of the GraphStartLogging message and cast back from that byte by
        /// DeGraphStartLogging.
        /// </summary>
        public enum StartLoggingType
        {
            RealTime = 0,
            Remote = 1
        }

        #region Utility Functions
        /// <summary>
        /// Produces a fixed 11-byte message: the 10-byte header followed by the mode as one byte at
        /// offset 10.
        /// </summary>
        static public byte[] SeNewMode(NewMode nNewMode)
        {
            byte[] b = new byte[11];

            b[0] = 0;
            b[1] = 0;
            b[2] = 0;
            b[3] = 0;
            b[4] = 0;
            b[5] = 0;
            // The length is split by dividing and taking the remainder by 256, high byte first;
            // for this 11-byte array that gives 0 and 11.
            b[6] = (byte)(b.Length / 256);
            b[7] = (byte)(b.Length % 256);

            b[8] = 1;
            b[9] = (byte)SSMessages.NewMode;
            b[10] = (byte)nNewMode;

            return b;
        }

        /// <summary>
        /// Leaves nNewMode as Home when the array is shorter than 11 bytes, so a truncated message
        /// reads as the Home mode instead of throwing.
        /// </summary>
        static public void DeNewMode(byte[] abData, out NewMode nNewMode)
        {
            nNewMode = NewMode.Home;

            if (abData.Length < 11)
                return;

            // Byte 10 is the mode byte written by SeNewMode.
            nNewMode = (NewMode)abData[10];
        }

        /// <summary>
        /// Same 11-byte layout as SeNewMode, with the level in byte 10. The cast keeps only the low
        /// 8 bits, so 0 to 255 round-trips and 258 would arrive as 2.
        /// </summary>
        static public byte[] SeLevel(int nLevel)
        {
            byte[] b = new byte[11];

            b[0] = 0;
            b[1] = 0;
            b[2] = 0;
            b[3] = 0;
            b[4] = 0;
            b[5] = 0;
            b[6] = (byte)(b.Length / 256);
            b[7] = (byte)(b.Length % 256);

            b[8] = 1;
            b[9] = (byte)SSMessages.Level;
            b[10] = (byte)nLevel;

            return b;
        }

        /// <summary>
        /// Falls back to level 2 when the message is shorter than 11 bytes; otherwise returns byte
        /// 10, which is always in the range 0 to 255.
        /// </summary>
        static public void DeLevel(byte[] abData, out int nLevel)
        {
            nLevel = 2;

            if (abData.Length < 11)
                return;

            nLevel = (int)abData[10];
        }

        /// <summary>
        /// The message length is 11 plus two bytes per character. For "ab" that is 15 bytes, with
        /// byte 10 = 2 and the characters in bytes 11 to 14. The count byte keeps only the low 8
        /// bits of the length, so the count and the body stay in step for names of up to 255
        /// characters. The string must be non-null, because its Length is read.
        /// </summary>
        static public byte[] SeFileName(string strFileName)
        {
            int nSize = 11 + strFileName.Length * 2;

            byte[] b = new byte[nSize];

            b[0] = 0;
            b[1] = 0;
            b[2] = 0;
            b[3] = 0;
            b[4] = 0;
            b[5] = 0;
            b[6] = (byte)(b.Length / 256);
            b[7] = (byte)(b.Length % 256);

            b[8] = 1;
            b[9] = (byte)SSMessages.Filename;
            b[10] = (byte)strFileName.Length;

            char[] ac = strFileName.ToCharArray();
            // Copies the raw UTF-16 code units into the buffer in machine byte order, starting
            // right after the count byte.
            Buffer.BlockCopy(ac, 0, b, 11, ac.Length * 2);

            // Swaps each byte pair so that, on a little-endian machine, every character goes out
            // high byte first. For example, 'a' (0x0061) is copied as 61 00 and sent as 00 61.
            // DeFileName performs the reverse swap.
            for (int i = 0; i < ac.Length; ++i)
            {
                byte x = b[11 + i * 2];
                b[11 + i * 2] = b[11 + i * 2 + 1];
                b[11 + i * 2 + 1] = x;
            }

            return b;
        }

        /// <summary>
        /// Reads the character count from byte 10 and undoes SeFileName's per-character swap before
        /// rebuilding the string; a count of 0 yields an empty string. There is no length check, so
        /// an array shorter than 11 + 2 × count bytes raises IndexOutOfRangeException from the
        /// array access.
        /// </summary>
        static public void DeFileName(byte[] abData, out string strFileName)
        {
            strFileName = null;

            int nNumChars = (int)abData[10];
            Byte[] ab = new Byte[nNumChars * 2];

            // Puts each received byte pair back into machine order: the first byte of each
            // character on the wire becomes the second byte in memory.
            for (int i = 0; i < nNumChars; ++i)
            {
                ab[i * 2 + 1] = abData[11 + i * 2];
                ab[i * 2] = abData[11 + i * 2 + 1];
            }

            Char[] ac = new Char[nNumChars];
            // BlockCopy reinterprets the reordered bytes as chars, two bytes each, so the reverse
            // swap above must happen first.
            Buffer.BlockCopy(ab, 0, ac, 0, nNumChars * 2);
            strFileName = new String(ac);
        }

        /// <summary>
        /// Throws IndexOutOfRangeException, the same exception a short read would raise, when the
        /// array holds fewer than nRequired bytes. The long parameter lets callers pass sizes built
        /// from 16-bit row and column counts that can exceed the int range.
        /// </summary>
        static private void CheckMessageLength(byte[] abData, long nRequired)
        {
            if (abData.Length < nRequired)
                throw new IndexOutOfRangeException();
        }

        /// <summary>
        /// Header-only message of 10 bytes with no payload. Here the length bytes come from nSize
        /// rather than b.Length; both are 10.
        /// </summary>
        static public byte[] SeKeepLinkAlive()
        {
            int nSize = 10;

            byte[] b = new byte[nSize];

            b[0] = 0;
            b[1] = 0;
            b[2] = 0;
            b[3] = 0;
            b[4] = 0;
            b[5] = 0;
            b[6] = (byte)(nSize / 256);
            b[7] = (byte)(nSize % 256);

            b[8] = 0;
            b[9] = (byte)SSMessages.KeepLinkAlive;

            return b;
        }

        /// <summary>
        /// Read-only holder for the three values carried by the SetBusyState message.
        /// SeSetBusyStateMessage reads its properties, and DeSetBusyStateMessage builds a new
        /// instance from the decoded bytes.
        /// </summary>
        public class BusyState
        {
            public BusyState(bool bStartBusy, string strTitle, string strMessage)
            {
                m_bStartBusy = bStartBusy;
                m_strTitle = strTitle;
                m_strMessage = strMessage;
            }

            public bool StartBusy
            {
                get { return m_bStartBusy; }
            }

            public string Title
            {
                get { return m_strTitle; }
            }

            public string Message
            {
                get { return m_strMessage; }
            }

            private bool m_bStartBusy;
            private string m_strTitle;
            private string m_strMessage;
        }


        /// <summary>
        /// Layout from byte 10: a start flag of 1 or 0, the title count and title characters, then
        /// the message count and message characters. The size is the 10 header bytes, the flag and
        /// two count bytes, plus two bytes per character. For title "Hi" and message "Wait" that is
        /// 13 + 4 + 8 = 25 bytes. Title and Message must be non-null, because their Length is read.
        /// </summary>
        static public byte[] SeSetBusyStateMessage(BusyState bs)
        {
            int nSize = 12 +
                bs.Title.Length * 2 + 1 +
                bs.Message.Length * 2;

            byte[] b = new byte[nSize];

            b[0] = 0;
            b[1] = 0;
            b[2] = 0;
            b[3] = 0;
            b[4] = 0;
            b[5] = 0;
            b[6] = (byte)(b.Length / 256);
            b[7] = (byte)(b.Length % 256);

            b[8] = 1;
            b[9] = (byte)SSMessages.SetBusyState;

            // nPos tracks the next free byte, so each field lands directly after the previous one
            // and the message text follows the last title byte.
            int nPos = 10;

            if (bs.StartBusy)
                b[nPos] = 1;
            else
                b[nPos] = 0;
            ++nPos;

            // The title count goes at byte 11 and the title characters start at byte 12; like all
            // counts here it is one byte.
            b[nPos++] = (byte)bs.Title.Length;

            Char[] ac = bs.Title.ToCharArray();
            Buffer.BlockCopy(ac, 0, b, nPos, ac.Length * 2);

            // The same pair swap as in SeFileName, applied in place to the title's bytes.
            for (int i = 0; i < ac.Length; ++i)
            {
                byte x = b[nPos + i * 2];
                b[nPos + i * 2] = b[nPos + i * 2 + 1];
                b[nPos + i * 2 + 1] = x;
            }

            // Advances past the title so the message count lands immediately after it; with a
            // 2-character title this moves nPos from 12 to 16.
            nPos += ac.Length * 2;

            b[nPos++] = (byte)bs.Message.Length;

            ac = bs.Message.ToCharArray();
            Buffer.BlockCopy(ac, 0, b, nPos, ac.Length * 2);

            // Swaps the message characters in the same way, starting just after the message count
            // byte.
            for (int i = 0; i < ac.Length; ++i)
            {
                byte x = b[nPos + i * 2];
                b[nPos + i * 2] = b[nPos + i * 2 + 1];
                b[nPos + i * 2 + 1] = x;
            }

            nPos += ac.Length * 2;

            return b;
        }

        /// <summary>
        /// Walks the same sequence as SeSetBusyStateMessage with a running position: the flag at
        /// byte 10, then the title count and characters, then the message count and characters. Any
        /// nonzero flag byte means StartBusy. An array shorter than its counts imply raises
        /// IndexOutOfRangeException.
        /// </summary>
        static public void DeSetBusyStateMessage(byte[] abData, out BusyState bs)
        {
            string strTitle;
            string strMessage;


            int nPos = 10;

            bool bStartBusy = false;
            if (abData[nPos] > 0)
                bStartBusy = true;

            ++nPos;

            // The count at byte 11 gives the title length in characters; the title bytes follow
            // from byte 12.
            int nNumChars = (int)abData[nPos++];
            Byte[] ab = new Byte[nNumChars * 2];

            int i;
            for (i = 0; i < nNumChars; ++i)
            {
                ab[i * 2 + 1] = abData[nPos + i * 2];
                ab[i * 2] = abData[nPos + i * 2 + 1];
            }

            Char[] ac = new Char[nNumChars];
            Buffer.BlockCopy(ab, 0, ac, 0, nNumChars * 2);
            strTitle = new String(ac);
            nPos += nNumChars * 2;

            // The message count sits directly after the last title byte, so its position depends
            // on the title length just read.
            nNumChars = (int)abData[nPos++];
            ab = new Byte[nNumChars * 2];

            for (i = 0; i < nNumChars; ++i)
            {
                ab[i * 2 + 1] = abData[nPos + i * 2];
                ab[i * 2] = abData[nPos + i * 2 + 1];
            }

            ac = new Char[nNumChars];
            Buffer.BlockCopy(ab, 0, ac, 0, nNumChars * 2);
            strMessage = new String(ac);
            nPos += nNumChars * 2;

            bs = new BusyState(bStartBusy, strTitle, strMessage);
        }
        #endregion

        #region Graphs
        /// <summary>
        /// Read-only holder for the sampling settings at the start of a NewGraphSetup message: the
        /// data mode, the sample count and the interval between samples.
        /// </summary>
        public class NewGraphSampleSetup
        {
            public NewGraphSampleSetup(DS.DataModeType nDataMode, int nNumberOfSamples, TimeSpan tsInterval)
            {
                m_nDataMode = nDataMode;
                m_nNumberOfSamples = nNumberOfSamples;
                m_tsInterval = tsInterval;
            }

            public DS.DataModeType DataMode
            {
                get { return m_nDataMode; }
            }

            public int NumSamples
            {
                get { return m_nNumberOfSamples; }
            }

            public TimeSpan Interval
            {
                get { return m_tsInterval; }
            }

            private DS.DataModeType m_nDataMode;
            private int m_nNumberOfSamples;
            private TimeSpan m_tsInterval;
        }

        /// <summary>
        /// Read-only description of one graph channel. SeNewGraphSetup writes one record per
        /// instance, and DeNewGraphSetup rebuilds the records in the same order.
        /// </summary>
        public class NewGraphChannel
        {
            public NewGraphChannel(string strName, string strUnits, 
                float fMin, float fMax, int nDps, CalroVan.InterfaceBase.SensorClass nSensorClass)
            {
                m_strName = strName;
                m_strUnits = strUnits;
                m_fMin = fMin;
                m_fMax = fMax;
                m_nDps = nDps;
                m_nSensorClass = nSensorClass;
            }

            public string Name
            {
                get { return m_strName; }
            }

            public string Units
            {
                get { return m_strUnits; }
            }

            public float Min
            {
                get { return m_fMin; }
            }

            public float Max
            {
                get { return m_fMax; }
            }

            public int Dps
            {
                get { return m_nDps; }
            }

            public CalroVan.InterfaceBase.SensorClass SensorClass
            {
                get { return m_nSensorClass; }
            }

            private string m_strName;
            private string m_strUnits;
            private float m_fMin;
            private float m_fMax;
            private int m_nDps;
            private CalroVan.InterfaceBase.SensorClass m_nSensorClass;
        }

        /// <summary>
        /// Fixed fields: the data mode at byte 10, the sample count in bytes 11 and 12, the
        /// interval's ticks in bytes 13 to 20 and the channel count at byte 21. Channel records
        /// follow from byte 22. The buffer is first sized at 100 bytes per channel. The true length
        /// is then written into bytes 6 and 7, and the array is trimmed to it.
        /// </summary>
        static public byte[] SeNewGraphSetup(NewGraphSampleSetup NGSS, NewGraphChannel[] aChannels)
        {
            byte[] b = new byte[22 + aChannels.Length * 100];

            b[0] = 0;
            b[1] = 0;
            b[2] = 0;
            b[3] = 0;
            b[4] = 0;
            b[5] = 0;

            b[8] = 1;
            b[9] = (byte)SSMessages.NewGraphSetup;

            b[10] = (byte)(NGSS.DataMode);
            // The sample count is split high and low, so 300 samples gives 1 and 44. Counts above
            // 65535 keep only their low 16 bits.
            b[11] = (byte)(NGSS.NumSamples / 256);
            b[12] = (byte)(NGSS.NumSamples % 256);
            // GetBytes returns the 8 tick bytes in machine order. The loop stores ab[0] at byte 20
            // and ab[7] at byte 13, reversing them, and DeNewGraphSetup reads bytes 20 down to 13
            // to undo this.
            byte[] ab = BitConverter.GetBytes(NGSS.Interval.Ticks);
            int i;
            for (i = 0; i < ab.Length; ++i)
                b[20 - i] = ab[i];
            // The channel count is one byte, so up to 255 channels round-trip.
            b[21] = (byte)(aChannels.Length);

            int nPos = 22;

            // Each channel record takes 12 + 2 × (name length + units length) bytes. That covers
            // the name count and characters, the same for the units, Min and Max as reversed
            // 4-byte floats, and the decimal places and sensor class as one byte each. A channel
            // named "Temp" with units "C" takes 22 bytes. The 100 bytes reserved per channel hold
            // a name plus units of up to 44 characters.
            foreach (NewGraphChannel NGC in aChannels)
            {
                b[nPos++] = (byte)NGC.Name.Length;

                Char[] ac = NGC.Name.ToCharArray();
                Buffer.BlockCopy(ac, 0, b, nPos, ac.Length * 2);

                for (i = 0; i < ac.Length; ++i)
                {
                    byte x = b[nPos + i * 2];
                    b[nPos + i * 2 + 0] = b[nPos + i * 2 + 1];
                    b[nPos + i * 2 + 1] = x;
                }

                nPos += ac.Length * 2;

                b[nPos++] = (byte)NGC.Units.Length;

                ac = NGC.Units.ToCharArray();
                Buffer.BlockCopy(ac, 0, b, nPos, ac.Length * 2);

                for (i = 0; i < ac.Length; ++i)
                {
                    byte x = b[nPos + i * 2];
                    b[nPos + i * 2 + 0] = b[nPos + i * 2 + 1];
                    b[nPos + i * 2 + 1] = x;
                }

                nPos += ac.Length * 2;

                // Min goes into the next four bytes with its BitConverter bytes reversed, ab[0]
                // landing at nPos + 3; Max follows in the same way.
                ab = BitConverter.GetBytes(NGC.Min);
                for (i = 0; i < 4; ++i)
                {
                    b[nPos + 3 - i] = ab[i];
                }

                nPos += 4;

                ab = BitConverter.GetBytes(NGC.Max);
                for (i = 0; i < 4; ++i)
                {
                    b[nPos + 3 - i] = ab[i];
                }

                nPos += 4;

                // The decimal places and the sensor class are each cut to a single byte.
                b[nPos++] = (byte)NGC.Dps;
                b[nPos++] = (byte)NGC.SensorClass;
            }

            // The length comes from the final write position, so it counts only the bytes actually
            // filled and not the reserved space.
            b[6] = (byte)(nPos / 256);
            b[7] = (byte)(nPos % 256);

            // Trims the reserved buffer so the array length matches the length stored in bytes 6
            // and 7.
            Array.Resize<byte>(ref b, nPos);

            return b;
        }

        /// <summary>
        /// Rebuilds the setup from the fixed fields at bytes 10 to 21, then walks the channel
        /// records with a running position. The size of each record depends on the name and units
        /// counts it contains. Nothing checks the array length, so a short message raises
        /// IndexOutOfRangeException.
        /// </summary>
        static public void DeNewGraphSetup(byte[] abData, out NewGraphSampleSetup NGSS, out NewGraphChannel[] aChannels)
        {
            Byte[] ab = new byte[8];
            // Reads the tick bytes from 20 down to 13, restoring the machine order that
            // SeNewGraphSetup reversed.
            for (int i = 0; i < 8; ++i)
                ab[i] = abData[20 - i];
            Int64 nBuf = BitConverter.ToInt64(ab, 0);

            // The sample count is rebuilt as high × 256 + low, so bytes 1 and 44 give 300.
            NGSS = new NewGraphSampleSetup((DS.DataModeType)abData[10], abData[11] * 256 + abData[12], new TimeSpan(nBuf));

            // The channel count at byte 21 sizes the array; a count of 0 gives an empty array and
            // skips the loop.
            aChannels = new NewGraphChannel[abData[21]];

            int nPos = 22;
            for (int n = 0; n < aChannels.Length; ++n)
            {
                string strName = null;
                string strUnits = null;

                float fMin = 0.0f;
                float fMax = 0.0f;

                int nNumDp = 0;

                CalroVan.InterfaceBase.SensorClass nSensorClass = 0;

                // The name count and characters come first in each record, read with the same pair
                // swap as DeFileName.
                int nNumChars = (int)abData[nPos++];
                Byte[] ab2 = new Byte[nNumChars * 2];

                int i2;
                for (i2 = 0; i2 < nNumChars; ++i2)
                {
                    ab2[i2 * 2 + 1] = abData[nPos + i2 * 2];
                    ab2[i2 * 2] = abData[nPos + i2 * 2 + 1];
                }

                Char[] ac2 = new Char[nNumChars];
                Buffer.BlockCopy(ab2, 0, ac2, 0, nNumChars * 2);
                strName = new String(ac2);
                nPos += nNumChars * 2;

                // The units count sits directly after the last name byte.
                nNumChars = (int)abData[nPos++];
                ab2 = new Byte[nNumChars * 2];

                for (i2 = 0; i2 < nNumChars; ++i2)
                {
                    ab2[i2 * 2 + 1] = abData[nPos + i2 * 2];
                    ab2[i2 * 2] = abData[nPos + i2 * 2 + 1];
                }

                ac2 = new Char[nNumChars];
                Buffer.BlockCopy(ab2, 0, ac2, 0, nNumChars * 2);
                strUnits = new String(ac2);
                nPos += nNumChars * 2;

                // Each 4-byte float is reassembled in reverse, with abData[nPos + 3] becoming
                // ab3[0] to match the encoder. ab3 is then refilled for Max.
                Byte[] ab3 = new Byte[4];

                for (int i3 = 0; i3 < 4; ++i3)
                {
                    ab3[i3] = abData[nPos + 3 - i3];
                }

                fMin = BitConverter.ToSingle(ab3, 0);
                nPos += 4;

                for (int i3 = 0; i3 < 4; ++i3)
                {
                    ab3[i3] = abData[nPos + 3 - i3];
                }

                fMax = BitConverter.ToSingle(ab3, 0);
                nPos += 4;

                // The decimal places and sensor class are the last two bytes of the record, so
                // nPos ends on the next channel's name count.
                nNumDp = (int)abData[nPos++];
                nSensorClass = (CalroVan.InterfaceBase.SensorClass)(abData[nPos++]);

                aChannels[n] = new NewGraphChannel(strName, strUnits, fMin, fMax, nNumDp, nSensorClass);
            }
        }

        /// <summary>
        /// Block of graph values arranged as rows by columns, together with the index of the first
        /// row in the overall data. The constructor keeps the array it is given, so later changes
        /// by the caller show through Data.
        /// </summary>
        public class NewGraphData
        {
            public NewGraphData(int nStartIndexOfData, float[,] aafData)
            {
                m_nStartIndexOfData = nStartIndexOfData;
                m_aafData = aafData;
            }

            public int StartIndexOfData
            {
                get { return m_nStartIndexOfData; }
            }

            public float[,] Data
            {
                get { return m_aafData; }
            }

            private int m_nStartIndexOfData;
            private float[,] m_aafData;
        }

        /// <summary>
        /// Writes the start index, row count and column count as 16-bit values in bytes 10 to 15,
        /// then every value as a reversed 4-byte float. The length is 16 + 4 × rows × columns, so 2
        /// rows of 3 columns give 40 bytes. Bytes 6 and 7 carry the low 16 bits of that length.
        /// </summary>
        static public byte[] SeNewGraphData(NewGraphData NGD)
        {
            int nLen = 16 + 4 * (NGD.Data.GetLength(0) * NGD.Data.GetLength(1));
            byte[] b = new byte[nLen];

            b[0] = 0;
            b[1] = 0;
            b[2] = 0;
            b[3] = 0;
            b[4] = 0;
            b[5] = 0;
            b[6] = (byte)(nLen / 256);
            b[7] = (byte)(nLen % 256);

            b[8] = 1;
            b[9] = (byte)SSMessages.NewGraphData;

            b[10] = (byte)(NGD.StartIndexOfData / 256);
            b[11] = (byte)(NGD.StartIndexOfData % 256);
            b[12] = (byte)(NGD.Data.GetLength(0) / 256);
            b[13] = (byte)(NGD.Data.GetLength(0) % 256);
            b[14] = (byte)(NGD.Data.GetLength(1) / 256);
            b[15] = (byte)(NGD.Data.GetLength(1) % 256);

            int nPos = 16;

            // Row-major order, all columns of row 0 and then row 1, which is the order in which
            // DeNewGraphData fills its array.
            for (int i = 0; i < NGD.Data.GetLength(0); ++i)
                for (int j = 0; j < NGD.Data.GetLength(1); ++j)
                {
                    byte[] ab = BitConverter.GetBytes(NGD.Data[i, j]);
                    for (int k = 0; k < 4; ++k)
                        b[nPos + 3 - k] = ab[k];
                    nPos += 4;
                }

            return b;
        }

        /// <summary>
        /// Reads the three 16-bit fields and checks, in long arithmetic, that the array holds 16 +
        /// 4 × rows × columns bytes before allocating; otherwise it throws
        /// IndexOutOfRangeException. The long sum avoids int overflow for large counts such as
        /// 65535 rows by 65535 columns.
        /// </summary>
        static public void DeNewGraphData(byte[] abData, out NewGraphData NGD)
        {
            int nStartIndex = (int)abData[10] * 256 + (int)abData[11];
            int nNumRows = (int)abData[12] * 256 + (int)abData[13];
            int nNumColumns = (int)abData[14] * 256 + (int)abData[15];

            CheckMessageLength(abData, 16L + 4L * nNumRows * nNumColumns);

            float[,] af = new float[nNumRows, nNumColumns];

            // The holder is created before the loop, but it refers to the same array that the loop
            // fills, so the values are in place when the method returns.
            NGD = new NewGraphData(nStartIndex, af);

            Byte[] ab = new Byte[4];

            int nPos = 16;
            for (int r = 0; r < nNumRows; ++r)
                for (int c = 0; c < nNumColumns; ++c)
                {
                    for (int i = 0; i < 4; ++i)
                    {
                        // Reads the four float bytes back to front, undoing the reversal in
                        // SeNewGraphData.
                        ab[i] = abData[nPos + 3 - i];
                    }

                    af[r, c] = BitConverter.ToSingle(ab, 0);
                    nPos += 4;
                }
        }

        /// <summary>
        /// Graph rows that each carry their own time stamp; TimeData holds one TimeSpan per row of
        /// Data.
        /// </summary>
        public class NewGraphSnapshotData
        {
            public NewGraphSnapshotData(int nStartIndexOfData, TimeSpan[] atsData, float[,] aafData)
            {
                m_nStartIndexOfData = nStartIndexOfData;
                m_atsData = atsData;
                m_aafData = aafData;
            }

            public int StartIndexOfData
            {
                get { return m_nStartIndexOfData; }
            }

            public TimeSpan[] TimeData
            {
                get { return m_atsData; }
            }

            public float[,] Data
            {
                get { return m_aafData; }
            }

            private int m_nStartIndexOfData;
            private TimeSpan[] m_atsData;
            private float[,] m_aafData;
        }

        /// <summary>
        /// Sent under the GraphNewTimestampData identifier. The header fields are the same as in
        /// SeNewGraphData, but each row starts with its time stamp as 8 reversed tick bytes before
        /// the row's floats. The length is therefore 16 + 8 × rows + 4 × rows × columns, so 2 rows
        /// of 3 columns give 56 bytes. TimeData needs at least one entry per row of Data.
        /// </summary>
        static public byte[] SeGraphNewSnapshotData(NewGraphSnapshotData NSD)
        {
            int nLen = 16 + 8 * (NSD.Data.GetLength(0)) + 4 * (NSD.Data.GetLength(0) * NSD.Data.GetLength(1));
            byte[] b = new byte[nLen];

            b[0] = 0;
            b[1] = 0;
            b[2] = 0;
            b[3] = 0;
            b[4] = 0;
            b[5] = 0;
            b[6] = (byte)(nLen / 256);
            b[7] = (byte)(nLen % 256);

            b[8] = 1;
            b[9] = (byte)SSMessages.GraphNewTimestampData;

            b[10] = (byte)(NSD.StartIndexOfData / 256);
            b[11] = (byte)(NSD.StartIndexOfData % 256);
            b[12] = (byte)(NSD.Data.GetLength(0) / 256);
            b[13] = (byte)(NSD.Data.GetLength(0) % 256);
            b[14] = (byte)(NSD.Data.GetLength(1) / 256); // number of columns
            b[15] = (byte)(NSD.Data.GetLength(1) % 256);

            int nPos = 16;

            for (int r = 0; r < NSD.Data.GetLength(0); ++r)
            {
                // The row's tick count is reversed into the 8 bytes ahead of its values, with
                // ab[0] at nPos + 7.
                byte[] ab = BitConverter.GetBytes(NSD.TimeData[r].Ticks);
                for (int i = 0; i < ab.Length; ++i)
                    b[nPos + 7 - i] = ab[i];
                nPos += 8;

                for (int c = 0; c < NSD.Data.GetLength(1); ++c)
                {
                    byte[] ae = BitConverter.GetBytes(NSD.Data[r, c]);
                    for (int i = 0; i < 4; ++i)
                        b[nPos + 3 - i] = ae[i];
                    nPos += 4;
                }
            }

            return b;
        }

        /// <summary>
        /// Checks that the array holds 16 + rows × (8 + 4 × columns) bytes, the same total the
        /// encoder computes; 2 rows of 3 columns require 56 bytes. It then reads each row's 8 tick
        /// bytes in reverse, followed by that row's floats.
        /// </summary>
        static public void DeGraphNewSnapshotData(byte[] abData, out NewGraphSnapshotData NSD)
        {
            int nStartIndex = (int)abData[10] * 256 + (int)abData[11];
            int nNumRows = (int)abData[12] * 256 + (int)abData[13];
            int nNumCols = (int)abData[14] * 256 + (int)abData[15];

            CheckMessageLength(abData, 16L + (long)nNumRows * (8L + 4L * nNumCols));

            float[,] af = new float[nNumRows, nNumCols];
            TimeSpan[] ats = new TimeSpan[nNumRows];

            NSD = new NewGraphSnapshotData(nStartIndex, ats, af);

            Byte[] ab = new Byte[4];

            int nPos = 16;
            for (int r = 0; r < nNumRows; ++r)
            {
                Byte[] ab2 = new Byte[8];
                // Restores the machine order of the tick bytes before BitConverter turns them back
                // into a long for the TimeSpan.
                for (int i = 0; i < 8; ++i)
                    ab2[i] = abData[nPos + 7 - i];
                Int64 nBuf = BitConverter.ToInt64(ab2, 0);

                ats[r] = new TimeSpan(nBuf);
                nPos += 8;

                for (int c = 0; c < nNumCols; ++c)
                {
                    for (int i = 0; i < 4; ++i)
                    {
                        ab[i] = abData[nPos + 3 - i];
                    }

                    af[r, c] = BitConverter.ToSingle(ab, 0);
                    nPos += 4;
                }
            }
        }

        /// <summary>
        /// 11-byte message carrying the StartLoggingType as byte 10.
        /// </summary>
        static public byte[] SeGraphStartLogging(StartLoggingType nStartLoggingType)
        {
            int nLen = 11;
            byte[] b = new byte[nLen];

            b[0] = 0;
            b[1] = 0;
            b[2] = 0;
            b[3] = 0;
            b[4] = 0;
            b[5] = 0;
            b[6] = (byte)(nLen / 256);
            b[7] = (byte)(nLen % 256);

            b[8] = 1;
            b[9] = (byte)SSMessages.GraphStartLogging;

            b[10] = (byte)nStartLoggingType;

            return b;
        }

        static public void DeGraphStartLogging(byte[] abData, out StartLoggingType nStartLoggingType)
        {
            nStartLoggingType = (StartLoggingType)abData[10];
        }

        /// <summary>
        /// Header-only 10-byte message with the GraphStopLogging identifier.
        /// </summary>
        static public byte[] SeGraphStopLogging()
        {
            int nLen = 10;
            byte[] b = new byte[nLen];

            b[0] = 0;
            b[1] = 0;
            b[2] = 0;
            b[3] = 0;
            b[4] = 0;
            b[5] = 0;
            b[6] = (byte)(nLen / 256);
            b[7] = (byte)(nLen % 256);

            b[8] = 1;
            b[9] = (byte)SSMessages.GraphStopLogging;

            return b;
        }

        static public void DeGraphStopLogging(byte[] abData)
        {
        }

        /// <summary>
        /// One set of values for a single sample point, with the point's index and a start position
        /// for new data, both sent as 16-bit values.
        /// </summary>
        public class NewGraphSamplePoint
        {
            public NewGraphSamplePoint(int nSamplePointIndex, int nStartOfNewData, float[] afData)
            {
                m_nSamplePointIndex = nSamplePointIndex;
                m_nStartOfNewData = nStartOfNewData;
                m_afData = afData;
            }

            public int SamplePointIndex
            {
                get { return m_nSamplePointIndex; }
            }

            public int StartOfNewData
            {
                get { return m_nStartOfNewData; }
            }

            public float[] Data
            {
                get { return m_afData; }
            }

            private int m_nSamplePointIndex;
            private int m_nStartOfNewData;
            private float[] m_afData;
        }

        /// <summary>
        /// Bytes 10 and 11 hold the value count, 12 and 13 the sample point index and 14 and 15 the
        /// start of new data. The values follow from byte 16 as reversed floats, so 3 values give
        /// 16 + 12 = 28 bytes.
        /// </summary>
        static public byte[] SeGraphNewSamplePoint(NewGraphSamplePoint NGSP)
        {
            // GetLength(0) on a one-dimensional array equals its Length.
            int nLen = 16 + 4 * (NGSP.Data.GetLength(0));
            byte[] b = new byte[nLen];

            b[0] = 0;
            b[1] = 0;
            b[2] = 0;
            b[3] = 0;
            b[4] = 0;
            b[5] = 0;
            b[6] = (byte)(nLen / 256);
            b[7] = (byte)(nLen % 256);

            b[8] = 0;
            b[9] = (byte)SSMessages.GraphNewSamplePoint;

            b[10] = (byte)(NGSP.Data.GetLength(0) / 256); // number of samples
            b[11] = (byte)(NGSP.Data.GetLength(0) % 256);
            b[12] = (byte)(NGSP.SamplePointIndex / 256);
            b[13] = (byte)(NGSP.SamplePointIndex % 256);
            b[14] = (byte)(NGSP.StartOfNewData / 256);
            b[15] = (byte)(NGSP.StartOfNewData % 256);

            int nPos = 16;

            for (int i = 0; i < NGSP.Data.GetLength(0); ++i)
            {
                byte[] ab = BitConverter.GetBytes(NGSP.Data[i]);
                for (int j = 0; j < 4; ++j)
                    b[nPos + 3 - j] = ab[j];
                nPos += 4;
            }

            return b;
        }

        /// <summary>
        /// Reads the three 16-bit fields at the offsets the encoder used, then that many floats
        /// from byte 16. A count of 0 yields an empty array, and no length check is made.
        /// </summary>
        static public void DeGraphNewSamplePoint(byte[] abData, out NewGraphSamplePoint NGSP)
        {
            int nSamplesInMessage = (int)abData[10] * 256 + (int)abData[11];
            int nSamplePointIndex = (int)abData[12] * 256 + (int)abData[13];
            int nStartOfNewData = (int)abData[14] * 256 + (int)abData[15];

            float[] af = new float[nSamplesInMessage];

            NGSP = new NewGraphSamplePoint(nSamplePointIndex, nStartOfNewData, af);

            Byte[] ab = new Byte[4];

            int nPos = 16;
            for (int c = 0; c < nSamplesInMessage; ++c)
            {
                for (int i = 0; i < 4; ++i)
                {
                    ab[i] = abData[nPos + 3 - i];
                }

                af[c] = BitConverter.ToSingle(ab, 0);
                nPos += 4;
            }
        }

        /// <summary>
        /// 11-byte message with the ratio in byte 10; only values 0 to 255 round-trip through
        /// DeGraphEasyLogCompress.
        /// </summary>
        static public byte[] SeGraphEasyLogCompress(int nRatio)
        {
            int nLen = 11;
            byte[] b = new byte[nLen];

            b[0] = 0;
            b[1] = 0;
            b[2] = 0;
            b[3] = 0;
            b[4] = 0;
            b[5] = 0;
            b[6] = (byte)(nLen / 256);
            b[7] = (byte)(nLen % 256);

            b[8] = 0;
            b[9] = (byte)SSMessages.GraphEasyLogCompress;

            b[10] = (byte)nRatio;

            return b;
        }

        static public void DeGraphEasyLogCompress(byte[] abData, out int nRatio)
        {
            nRatio = (int)abData[10];
        }

        /// <summary>
        /// Sends a count in bytes 10 and 11 and the values as reversed floats from byte 12, so the
        /// length is 12 + 4 × count; 5 values give 32 bytes.
        /// </summary>
        static public byte[] SeGraphUpdateHeader(float[] afData)
        {
            int nLen = 12 + 4 * (afData.Length);
            byte[] b = new byte[nLen];

            b[0] = 0;
            b[1] = 0;
            b[2] = 0;
            b[3] = 0;
            b[4] = 0;
            b[5] = 0;
            b[6] = (byte)(nLen / 256);
            b[7] = (byte)(nLen % 256);

            b[8] = 0;
            b[9] = (byte)SSMessages.GraphUpdateHeader;

            b[10] = (byte)(afData.Length / 256); // number of samples
            b[11] = (byte)(afData.Length % 256);

            int nPos = 0;

            // The loop variable is a double, so each float is widened and then narrowed back,
            // which gives the same float value.
            foreach (double g in afData)
            {
                float f = (float)g;

                byte[] ab = BitConverter.GetBytes(f);
                for (int i = 0; i < 4; ++i)
                {
                    // nPos counts values here, not bytes, so value n fills bytes 12 + 4n to 15 +
                    // 4n.
                    b[12 + nPos * 4 + 3 - i] = ab[i];
                }
                ++nPos;
            }

            return b;
        }

        /// <summary>
        /// Reverses SeGraphUpdateHeader: value c is rebuilt from bytes 12 + 4c to 15 + 4c read back
        /// to front. Nothing checks the array length.
        /// </summary>
        static public void DeGraphUpdateHeader(byte[] abData, out float[] afData)
        {
            int nSamplesInMessage = (int)abData[10] * 256 + (int)abData[11];

            float[] af = new float[nSamplesInMessage];

            afData = af;

            Byte[] ab = new Byte[4];

            for (int c = 0; c < nSamplesInMessage; ++c)
            {
                for (int i = 0; i < 4; ++i)
                {
                    ab[i] = abData[12 + c * 4 + 3 - i];
                }

                af[c] = BitConverter.ToSingle(ab, 0);
            }
        }

        /// <summary>
        /// A single snapshot sample: its index, the start of new data, the time it was taken and
        /// its values.
        /// </summary>
        public class NewGraphSnapshotPoint
        {
            public NewGraphSnapshotPoint(int nSamplePointIndex, int nStartOfNewData, TimeSpan tsTime, float[] afData)
            {
                m_nSamplePointIndex = nSamplePointIndex;
                m_nStartOfNewData = nStartOfNewData;
                m_tsTime = tsTime;
                m_afData = afData;
            }

            public int SamplePointIndex
            {
                get { return m_nSamplePointIndex; }
            }

            public int StartOfNewData
            {
                get { return m_nStartOfNewData; }
            }

            public TimeSpan Time
            {
                get { return m_tsTime; }
            }

            public float[] Data
            {
                get { return m_afData; }
            }

            private int m_nSamplePointIndex;
            private int m_nStartOfNewData;
            private TimeSpan m_tsTime;
            private float[] m_afData;
        }

        /// <summary>
        /// Layout: the index in bytes 10 and 11, the time's ticks reversed into bytes 12 to 19, the
        /// value count in bytes 20 and 21 and the start of new data in bytes 22 and 23. Values
        /// follow from byte 24, so 4 values give 40 bytes.
        /// </summary>
        static public byte[] SeGraphSnapshotSample(NewGraphSnapshotPoint NGSP)
        {
            int nLen = 24 + 4 * (NGSP.Data.Length);
            byte[] b = new byte[nLen];

            b[0] = 0;
            b[1] = 0;
            b[2] = 0;
            b[3] = 0;
            b[4] = 0;
            b[5] = 0;
            b[6] = (byte)(nLen / 256);
            b[7] = (byte)(nLen % 256);

            b[8] = 0;
            b[9] = (byte)SSMessages.GraphSnapshotSample;

            b[10] = (byte)(NGSP.SamplePointIndex / 256);
            b[11] = (byte)(NGSP.SamplePointIndex % 256);

            byte[] ab = BitConverter.GetBytes(NGSP.Time.Ticks);
            // ab[0] goes to byte 19 and ab[7] to byte 12, ending right before the count at byte
            // 20.
            for (int i = 0; i < ab.Length; ++i)
                b[19 - i] = ab[i];

            b[20] = (byte)(NGSP.Data.Length / 256); // number of samples
            b[21] = (byte)(NGSP.Data.Length % 256);
            b[22] = (byte)(NGSP.StartOfNewData / 256);
            b[23] = (byte)(NGSP.StartOfNewData % 256);

            int nPos = 0;

            foreach (float g in NGSP.Data)
            {
                float f = (float)g;

                ab = BitConverter.GetBytes(f);
                for (int i = 0; i < 4; ++i)
                {
                    b[24 + nPos * 4 + 3 - i] = ab[i];
                }
                ++nPos;
            }

            return b;
        }

        /// <summary>
        /// Reads the fields at the same fixed offsets as SeGraphSnapshotSample and creates the
        /// holder only after all values are read.
        /// </summary>
        static public void DeGraphSnapshotSample(byte[] abData, out NewGraphSnapshotPoint NGSP)
        {
            int nSamplePointIndex = (int)abData[10] * 256 + (int)abData[11];

            Byte[] ab2 = new Byte[8];
            // Tick bytes are read from 19 down to 12, back into machine order.
            for (int i = 0; i < 8; ++i)
                ab2[i] = abData[19 - i];
            Int64 nBuf = BitConverter.ToInt64(ab2, 0);
            TimeSpan tsQueryTime = new TimeSpan(nBuf);

            int nSamplesInMessage = (int)abData[20] * 256 + (int)abData[21];
            int nStartOfNewData = (int)abData[22] * 256 + (int)abData[23];

            float[] af = new float[nSamplesInMessage];

            Byte[] ab = new Byte[4];

            for (int c = 0; c < nSamplesInMessage; ++c)
            {
                for (int i = 0; i < 4; ++i)
                {
                    ab[i] = abData[24 + c * 4 + 3 - i];
                }

                af[c] = BitConverter.ToSingle(ab, 0);
            }

            NGSP = new NewGraphSnapshotPoint(nSamplePointIndex, nStartOfNewData, tsQueryTime, af);
        }

        /// <summary>
        /// A scope or roll sample with its index, its values and a ScrollDataFirst flag sent as one
        /// byte.
        /// </summary>
        public class NewGraphScopeRollPoint
        {
            public NewGraphScopeRollPoint(int nSamplePointIndex, float[] afData, bool bScrollDataFirst)
            {
                m_nSamplePointIndex = nSamplePointIndex;
                m_afData = afData;
                m_bScrollDataFirst = bScrollDataFirst;
            }

            public int SamplePointIndex
            {
                get { return m_nSamplePointIndex; }
            }

            public float[] Data
            {
                get { return m_afData; }
            }

            public bool ScrollDataFirst
            {
                get { return m_bScrollDataFirst; }
            }

            private int m_nSamplePointIndex;
            private float[] m_afData;
            private bool m_bScrollDataFirst;
        }

        /// <summary>
        /// The count goes in bytes 10 and 11, the index in 12 and 13 and the flag in 14, with
        /// values as reversed floats from byte 15. The length is 15 + 4 × count, so 2 values give
        /// 23 bytes. The count comes before the index here, the opposite order to
        /// SeGraphSnapshotSample.
        /// </summary>
        static public byte[] SeGraphScopeRollSample(NewGraphScopeRollPoint NGSRP)
        {
            int nLen = 15 + 4 * (NGSRP.Data.Length);
            byte[] b = new byte[nLen];

            b[0] = 0;
            b[1] = 0;
            b[2] = 0;
            b[3] = 0;
            b[4] = 0;
            b[5] = 0;
            b[6] = (byte)(nLen / 256);
            b[7] = (byte)(nLen % 256);

            b[8] = 0;
            b[9] = (byte)SSMessages.GraphSendScopeRollData;

            b[10] = (byte)(NGSRP.Data.Length / 256); // number of samples
            b[11] = (byte)(NGSRP.Data.Length % 256);
            b[12] = (byte)(NGSRP.SamplePointIndex / 256);
            b[13] = (byte)(NGSRP.SamplePointIndex % 256);

            if (NGSRP.ScrollDataFirst)
                b[14] = 1;
            else
                b[14] = 0;

            int nPos = 0;

            foreach (double g in NGSRP.Data)
            {
                float f = (float)g;

                byte[] ab = BitConverter.GetBytes(f);
                for (int i = 0; i < 4; ++i)
                {
                    b[15 + nPos * 4 + 3 - i] = ab[i];
                }
                ++nPos;
            }

            return b;
        }

        /// <summary>
        /// Reads the index from bytes 12 and 13 before the count in bytes 10 and 11; only the
        /// offsets matter, not the order of reading. Any nonzero byte 14 sets ScrollDataFirst.
        /// </summary>
        static public void DeGraphScopeRollSample(byte[] abData, out NewGraphScopeRollPoint NGSRP)
        {
            int nSamplePointIndex = (int)abData[12] * 256 + (int)abData[13];

            int nSamplesInMessage = (int)abData[10] * 256 + (int)abData[11];

            bool bScrollDataFirst = false;
            if (abData[14] != 0)
                bScrollDataFirst = true;


            float[] af = new float[nSamplesInMessage];

            Byte[] ab = new Byte[4];

            for (int c = 0; c < nSamplesInMessage; ++c)
            {
                for (int i = 0; i < 4; ++i)
                {
                    ab[i] = abData[15 + c * 4 + 3 - i];
                }

                af[c] = BitConverter.ToSingle(ab, 0);
            }

            NGSRP = new NewGraphScopeRollPoint(nSamplePointIndex, af, bScrollDataFirst);
        }

        /// <summary>
        /// Header-only 10-byte message with the GraphNewDataEnd identifier.
        /// </summary>
        static public byte[] SeGraphSendDataEnd()
        {
            int nLen = 10;
            byte[] b = new byte[nLen];

            b[0] = 0;
            b[1] = 0;
            b[2] = 0;
            b[3] = 0;
            b[4] = 0;
            b[5] = 0;
            b[6] = (byte)(nLen / 256);
            b[7] = (byte)(nLen % 256);

            b[8] = 1;
            b[9] = (byte)SSMessages.GraphNewDataEnd;

            return b;
        }
        #endregion

        #region Meters
        /// <summary>
        /// 14-byte message holding the section index, the section type, a full-screen flag of 1 or
        /// 0 and the data channel in bytes 10 to 13, each cut to one byte. SeMetersChangeSection
        /// writes the same layout under a different identifier.
        /// </summary>
        static public byte[] SeMetersNewSection(NewMeterSection NMS)
        {
            int nLen = 13 + 1;
            byte[] b = new byte[nLen];

            b[0] = 0;
            b[1] = 0;
            b[2] = 0;
            b[3] = 0;
            b[4] = 0;
            b[5] = 0;
            b[6] = (byte)(nLen / 256);
            b[7] = (byte)(nLen % 256);

            b[8] = 1;
            b[9] = (byte)SSMessages.MeterNewSection;

            b[10] = (byte)(NMS.Index);
            b[11] = (byte)(NMS.Type);
            if (NMS.FullScreen)
                b[12] = 1;
            else
                b[12] = 0;
            b[13] = (byte)(NMS.DataChannel);

            return b;
        }

        /// <summary>
        /// Reads the four one-byte fields; any nonzero byte 12 means full screen.
        /// </summary>
        static public void DeMetersNewSection(byte[] abData, out NewMeterSection NMS)
        {
            int nSectionIndex = (int)abData[10];
            int nSectionType = (int)abData[11];

            bool bFullScreen = false;
            if (abData[12] != 0)
                bFullScreen = true;

            int nChannel = (int)abData[13];

            NMS = new NewMeterSection(nSectionIndex, nSectionType, bFullScreen, nChannel);
        }

        /// <summary>
        /// 11-byte message carrying only the section index in byte 10.
        /// </summary>
        static public byte[] SeMetersCloseSection(int nSectionIndex)
        {
            int nLen = 11;
            byte[] b = new byte[nLen];

            b[0] = 0;
            b[1] = 0;
            b[2] = 0;
            b[3] = 0;
            b[4] = 0;
            b[5] = 0;
            b[6] = (byte)(nLen / 256);
            b[7] = (byte)(nLen % 256);

            b[8] = 1;
            b[9] = (byte)SSMessages.MeterCloseSection;

            b[10] = (byte)(nSectionIndex);

            return b;
        }

        static public void DeMetersCloseSection(byte[] abData, out int nSectionIndex)
        {
            nSectionIndex = (int)abData[10];
        }

        /// <summary>
        /// Read-only section description used by both the NewSection and the ChangeSection
        /// messages.
        /// </summary>
        public class NewMeterSection
        {
            public NewMeterSection(int nSectionIndex, int nSectionType, bool bFullScreen, int nDataChannel)
            {
                m_nSectionIndex = nSectionIndex;
                m_nSectionType = nSectionType;
                m_bFullScreen = bFullScreen;
                m_nDataChannel = nDataChannel;
            }

            public int Index
            {
                get { return m_nSectionIndex; }
            }

            public int Type
            {
                get { return m_nSectionType; }
            }

            public bool FullScreen
            {
                get { return m_bFullScreen; }
            }

            public int DataChannel
            {
                get { return m_nDataChannel; }
            }

            private int m_nSectionIndex;
            private int m_nSectionType;
            private bool m_bFullScreen;
            private int m_nDataChannel;
        }

        /// <summary>
        /// Read-only snapshot of one meter channel: its labels, display settings, the current
        /// reading, its range, its data minimum and maximum, and whether no sensor is present.
        /// </summary>
        public class MeterChannelData
        {
            public MeterChannelData(string strName, string strUnits,
                int nDps, CalroVan.InterfaceBase.SensorClass nSensorClass,
                float fData, float fRangeMin, float fRangeMax, float fDataMin, float fDataMax,
                bool bIsNoSensor)
            {
                m_strName = strName;
                m_strUnits = strUnits;
                m_nDps = nDps;
                m_nSensorClass = nSensorClass;
                m_fData = fData;
                m_fRangeMin = fRangeMin;
                m_fRangeMax = fRangeMax;
                m_fDataMin = fDataMin;
                m_fDataMax = fDataMax;
                m_bIsNoSensor = bIsNoSensor;
            }

            public string Name
            {
                get { return m_strName; }
            }

            public string Units
            {
                get { return m_strUnits; }
            }

            public int Dps
            {
                get { return m_nDps; }
            }

            public CalroVan.InterfaceBase.SensorClass SensorClass
            {
                get { return m_nSensorClass; }
            }

            public float Data
            {
                get { return m_fData; }
            }

            public float RangeMin
            {
                get { return m_fRangeMin; }
            }

            public float RangeMax
            {
                get { return m_fRangeMax; }
            }

            public float DataMin
            {
                get { return m_fDataMin; }
            }

            public float DataMax
            {
                get { return m_fDataMax; }
            }

            public bool IsNoSensor
            {
                get { return m_bIsNoSensor; }
            }

            private string m_strName;
            private string m_strUnits;
            private int m_nDps;
            private CalroVan.InterfaceBase.SensorClass m_nSensorClass;
            private float m_fData;
            private float m_fRangeMin;
            private float m_fRangeMax;
            private float m_fDataMin;
            private float m_fDataMax;
            private bool m_bIsNoSensor;
        }

        /// <summary>
        /// Count at byte 10, then one record per channel from byte 11. Like SeNewGraphSetup, it
        /// reserves 100 bytes per channel, writes the true length from the final position into
        /// bytes 6 and 7 and trims the array. The channel count is one byte, so up to 255 channels
        /// round-trip.
        /// </summary>
        static public byte[] SeMetersChannelData(MeterChannelData[] aChannels)
        {
            byte[] b = new byte[11 + aChannels.Length * 100];

            b[0] = 0;
            b[1] = 0;
            b[2] = 0;
            b[3] = 0;
            b[4] = 0;
            b[5] = 0;

            b[8] = 0;
            b[9] = (byte)SSMessages.MeterSendChannelData;

            b[10] = (byte)(aChannels.Length);

            int nPos = 11;

            // Each record holds the name and units (a count byte plus two bytes per character
            // each) and then the decimal places and sensor class as one byte each. Next come five
            // reversed 4-byte floats in the order Data, RangeMin, RangeMax, DataMin, DataMax, and
            // finally the no-sensor flag. That is 25 + 2 × (name length + units length) bytes, so
            // name "pH" with empty units takes 29 bytes. A record fits its 100 reserved bytes
            // while name plus units stay at or below 37 characters.
            foreach (MeterChannelData MCD in aChannels)
            {
                b[nPos++] = (byte)MCD.Name.Length;

                Char[] ac = MCD.Name.ToCharArray();
                Buffer.BlockCopy(ac, 0, b, nPos, ac.Length * 2);

                for (int i = 0; i < ac.Length; ++i)
                {
                    byte x = b[nPos + i * 2];
                    b[nPos + i * 2 + 0] = b[nPos + i * 2 + 1];
                    b[nPos + i * 2 + 1] = x;
                }

                nPos += ac.Length * 2;

                b[nPos++] = (byte)MCD.Units.Length;

                ac = MCD.Units.ToCharArray();
                Buffer.BlockCopy(ac, 0, b, nPos, ac.Length * 2);

                for (int i = 0; i < ac.Length; ++i)
                {
                    byte x = b[nPos + i * 2];
                    b[nPos + i * 2 + 0] = b[nPos + i * 2 + 1];
                    b[nPos + i * 2 + 1] = x;
                }

                nPos += ac.Length * 2;

                b[nPos++] = (byte)MCD.Dps;
                b[nPos++] = (byte)MCD.SensorClass;

                Byte[] ab = BitConverter.GetBytes(MCD.Data);
                for (int j = 0; j < 4; ++j)
                    b[nPos + 3 - j] = (byte)ab[j];
                nPos += 4;

                ab = BitConverter.GetBytes(MCD.RangeMin);
                for (int j = 0; j < 4; ++j)
                    b[nPos + 3 - j] = (byte)ab[j];
                nPos += 4;

                ab = BitConverter.GetBytes(MCD.RangeMax);
                for (int j = 0; j < 4; ++j)
                    b[nPos + 3 - j] = (byte)ab[j];
                nPos += 4;

                ab = BitConverter.GetBytes(MCD.DataMin);
                for (int j = 0; j < 4; ++j)
                    b[nPos + 3 - j] = (byte)ab[j];
                nPos += 4;

                ab = BitConverter.GetBytes(MCD.DataMax);
                for (int j = 0; j < 4; ++j)
                    b[nPos + 3 - j] = (byte)ab[j];
                nPos += 4;

                if (MCD.IsNoSensor)
                    b[nPos++] = 1;
                else
                    b[nPos++] = 0;
            }

            // The length comes from the final position, so the reserved but unfilled space is not
            // counted.
            b[6] = (byte)(nPos / 256);
            b[7] = (byte)(nPos % 256);

            Array.Resize<byte>(ref b, nPos);

            return b;
        }

        /// <summary>
        /// Walks the records written by SeMetersChannelData in the same field order. The channel
        /// count at byte 10 sizes the result, and 0 gives an empty array. Nothing checks the array
        /// length against the counts.
        /// </summary>
        static public void DeMetersChannelData(byte[] abData, out MeterChannelData[] aChannels)
        {
            aChannels = new MeterChannelData[abData[10]];

            int nPos = 11;
            for (int n = 0; n < aChannels.Length; ++n)
            {
                string strName = null;
                string strUnits = null;
                int nDps = 0;
                CalroVan.InterfaceBase.SensorClass nSensorClass = 0;
                float fData = 0.0f;
                float fRangeMin = 0.0f;
                float fRangeMax = 0.0f;
                float fDataMin = 0.0f;
                float fDataMax = 0.0f;
                bool bIsNoSensor = true;


                int nNumChars = (int)abData[nPos++];
                Byte[] ab = new Byte[nNumChars * 2];

                int i;
                for (i = 0; i < nNumChars; ++i)
                {
                    ab[i * 2 + 1] = abData[nPos + i * 2];
                    ab[i * 2] = abData[nPos + i * 2 + 1];
                }

                Char[] ac = new Char[nNumChars];
                Buffer.BlockCopy(ab, 0, ac, 0, nNumChars * 2);
                strName = new String(ac);
                nPos += nNumChars * 2;

                nNumChars = (int)abData[nPos++];
                ab = new Byte[nNumChars * 2];

                for (i = 0; i < nNumChars; ++i)
                {
                    ab[i * 2 + 1] = abData[nPos + i * 2];
                    ab[i * 2] = abData[nPos + i * 2 + 1];
                }

                ac = new Char[nNumChars];
                Buffer.BlockCopy(ab, 0, ac, 0, nNumChars * 2);
                strUnits = new String(ac);
                nPos += nNumChars * 2;

                nDps = (int)abData[nPos++];
                nSensorClass = (CalroVan.InterfaceBase.SensorClass)abData[nPos++];

                // Each of the five floats is rebuilt from its four bytes read back to front,
                // reversing the encoder's byte order.
                Byte[] ab2 = new Byte[4];

                for (int j = 0; j < 4; ++j)
                {
                    ab2[j] = abData[nPos + 3 - j];
                }

                fData = BitConverter.ToSingle(ab2, 0);
                nPos += 4;


                ab2 = new Byte[4];

                for (int j = 0; j < 4; ++j)
                {
                    ab2[j] = abData[nPos + 3 - j];
                }

                fRangeMin = BitConverter.ToSingle(ab2, 0);
                nPos += 4;

                for (int j = 0; j < 4; ++j)
                {
                    ab2[j] = abData[nPos + 3 - j];
                }

                fRangeMax = BitConverter.ToSingle(ab2, 0);
                nPos += 4;

                ab2 = new Byte[4];

                for (int j = 0; j < 4; ++j)
                {
                    ab2[j] = abData[nPos + 3 - j];
                }

                fDataMin = BitConverter.ToSingle(ab2, 0);
                nPos += 4;

                for (int j = 0; j < 4; ++j)
                {
                    ab2[j] = abData[nPos + 3 - j];
                }

                fDataMax = BitConverter.ToSingle(ab2, 0);
                nPos += 4;

                // Any nonzero flag byte means no sensor; this is the last byte of the record.
                if (abData[nPos++] == 0)
                    bIsNoSensor = false;
                else
                    bIsNoSensor = true;

                aChannels[n] = new MeterChannelData(
                    strName,
                    strUnits,
                    nDps,
                    nSensorClass,
                    fData,
                    fRangeMin,
                    fRangeMax,
                    fDataMin,
                    fDataMax,
                    bIsNoSensor);
            }
        }

        /// <summary>
        /// Header-only 10-byte message with the MetersStartLogging identifier.
        /// </summary>
        static public byte[] SeMetersStartLogging()
        {
            int nLen = 10;
            byte[] b = new byte[nLen];

            b[0] = 0;
            b[1] = 0;
            b[2] = 0;
            b[3] = 0;
            b[4] = 0;
            b[5] = 0;
            b[6] = (byte)(nLen / 256);
            b[7] = (byte)(nLen % 256);

            b[8] = 1;
            b[9] = (byte)SSMessages.MetersStartLogging;

            return b;
        }

        /// <summary>
        /// Header-only 10-byte message with the MetersStopLogging identifier.
        /// </summary>
        static public byte[] SeMetersStopLogging()
        {
            int nLen = 10;
            byte[] b = new byte[nLen];

            b[0] = 0;
            b[1] = 0;
            b[2] = 0;
            b[3] = 0;
            b[4] = 0;
            b[5] = 0;
            b[6] = (byte)(nLen / 256);
            b[7] = (byte)(nLen % 256);

            b[8] = 1;
            b[9] = (byte)SSMessages.MetersStopLogging;

            return b;
        }

        /// <summary>
        /// Same 14-byte layout as SeMetersNewSection under the MeterChangeSection identifier, so
        /// DeMetersChangeSection and DeMetersNewSection read identical offsets.
        /// </summary>
        static public byte[] SeMetersChangeSection(NewMeterSection NMS)
        {
            int nLen = 13 + 1;
            byte[] b = new byte[nLen];

            b[0] = 0;
            b[1] = 0;
            b[2] = 0;
            b[3] = 0;
            b[4] = 0;
            b[5] = 0;
            b[6] = (byte)(nLen / 256);
            b[7] = (byte)(nLen % 256);

            b[8] = 1;
            b[9] = (byte)SSMessages.MeterChangeSection;

            b[10] = (byte)(NMS.Index);
            b[11] = (byte)(NMS.Type);
            if (NMS.FullScreen)
                b[12] = 1;
            else
                b[12] = 0;
            b[13] = (byte)(NMS.DataChannel);

            return b;
        }

        static public void DeMetersChangeSection(byte[] abData, out NewMeterSection NMS)
        {
            int nSectionIndex = (int)abData[10];
            int nSectionType = (int)abData[11];

            bool bFullScreen = false;
            if (abData[12] != 0)
                bFullScreen = true;

            int nChannel = (int)abData[13];

            NMS = new NewMeterSection(nSectionIndex, nSectionType, bFullScreen, nChannel);
        }
        #endregion
        #region Timing
        /// <summary>
        /// Fixed 62-byte message with the timing mode at byte 10. From byte 11 come six reversed
        /// floats (SIC length, segment length, distance A to B, mass A, mass B and picket pitch),
        /// then the picket increment as 16 bits. After it come the pulley diameter as a float, the
        /// spokes and pulley increment as 16 bits each, then a choice count byte and 16 choice
        /// bytes. The 35 covers bytes 11 to 45 and the 16 covers the choice slots at bytes 46 to
        /// 61.
        /// </summary>
        static public byte[] SeTimingNewSetup(Mode_Timing.TMType nTimingMode, float fSICLength, float fSegLength, float fDistanceAtoB,
            float fMassA, float fMassB, float fPicketPitch, int nPicketIncrement, float fPullyDiameter,
            int nPullyNumSpokes, int nPullyIncrement, bool[] abControllerChannelChoices)
        {
            int nAUX_Choices_Length = 16;

            int nLen = 11 + 35 + 16;
            byte[] b = new byte[nLen];

            b[0] = 0;
            b[1] = 0;
            b[2] = 0;
            b[3] = 0;
            b[4] = 0;
            b[5] = 0;
            b[6] = (byte)(nLen / 256);
            b[7] = (byte)(nLen % 256);

            b[8] = 0;
            b[9] = (byte)SSMessages.TimingNewSetup;

            b[10] = (byte)(nTimingMode);

            int nPos = 11;
            byte[] ab = BitConverter.GetBytes(fSICLength);
            for (int i = 0; i < 4; ++i)
            {
                b[nPos + 3 - i] = ab[i];
            }

            nPos += 4;

            ab = BitConverter.GetBytes(fSegLength);
            for (int i = 0; i < 4; ++i)
            {
                b[nPos + 3 - i] = ab[i];
            }

            nPos += 4;

            ab = BitConverter.GetBytes(fDistanceAtoB);
            for (int i = 0; i < 4; ++i)
            {
                b[nPos + 3 - i] = ab[i];
            }

            nPos += 4;

            ab = BitConverter.GetBytes(fMassA);
            for (int i = 0; i < 4; ++i)
            {
                b[nPos + 3 - i] = ab[i];
            }

            nPos += 4;

            ab = BitConverter.GetBytes(fMassB);
            for (int i = 0; i < 4; ++i)
            {
                b[nPos + 3 - i] = ab[i];
            }

            nPos += 4;

            ab = BitConverter.GetBytes(fPicketPitch);
            for (int i = 0; i < 4; ++i)
            {
                b[nPos + 3 - i] = ab[i];
            }

            nPos += 4;

            // A 16-bit value, high byte first; a picket increment of 258 is sent as 1 and 2.
            b[nPos + 0] = (byte)(nPicketIncrement / 256);
            b[nPos + 1] = (byte)(nPicketIncrement % 256);

            nPos += 2;

            ab = BitConverter.GetBytes(fPullyDiameter);
            for (int i = 0; i < 4; ++i)
            {
                b[nPos + 3 - i] = ab[i];
            }

            nPos += 4;

            b[nPos + 0] = (byte)(nPullyNumSpokes / 256);
            b[nPos + 1] = (byte)(nPullyNumSpokes % 256);

            nPos += 2;

            b[nPos + 0] = (byte)(nPullyIncrement / 256);
            b[nPos + 1] = (byte)(nPullyIncrement % 256);

            nPos += 2;

            // The count byte holds the caller's array length at byte 45, while all 16 slots below
            // are written regardless.
            b[nPos++] = (byte)(abControllerChannelChoices.Length);

            // Each of the 16 slots becomes 1 for a true choice and 0 for a false one or for a slot
            // past the end of the array. Choices past index 15 are not written.
            for (int i = 0; i < nAUX_Choices_Length; ++i)
            {
                b[nPos + i] = 0;

                if (i < abControllerChannelChoices.Length)
                    if (abControllerChannelChoices[i])
                        b[nPos + i] = 1;
            }

            nPos += 16;

            return b;
        }

        /// <summary>
        /// Reads the fields at the offsets SeTimingNewSetup writes, rebuilding each float back to
        /// front through one shared four-byte buffer. The choice count at byte 45 sizes the
        /// returned array, and each entry is true when its slot byte from 46 onward is nonzero.
        /// </summary>
        static public void DeTimingNewSetup(byte[] abData, out Mode_Timing.TMType nTimingMode, out float fSICLength, out float fSegLength, out float fDistanceAtoB,
            out float fMassA, out float fMassB, out float fPicketPitch, out int nPicketIncrement, out float fPullyDiameter,
            out int nPullyNumSpokes, out int nPullyIncrement, out bool[] abControllerChannelChoices)
        {
            nTimingMode = (Mode_Timing.TMType)(abData[10]);

            int nPos = 11;

            Byte[] ab = new Byte[4];
            for (int i = 0; i < 4; ++i)
            {
                ab[i] = abData[nPos + 3 - i];
            }

            fSICLength = BitConverter.ToSingle(ab, 0);
            nPos += 4;

            for (int i = 0; i < 4; ++i)
            {
                ab[i] = abData[nPos + 3 - i];
            }

            fSegLength = BitConverter.ToSingle(ab, 0);
            nPos += 4;

            for (int i = 0; i < 4; ++i)
            {
                ab[i] = abData[nPos + 3 - i];
            }

            fDistanceAtoB = BitConverter.ToSingle(ab, 0);
            nPos += 4;

            for (int i = 0; i < 4; ++i)
            {
                ab[i] = abData[nPos + 3 - i];
            }

            fMassA = BitConverter.ToSingle(ab, 0);
            nPos += 4;

            for (int i = 0; i < 4; ++i)
            {
                ab[i] = abData[nPos + 3 - i];
            }

            fMassB = BitConverter.ToSingle(ab, 0);
            nPos += 4;

            for (int i = 0; i < 4; ++i)
            {
                ab[i] = abData[nPos + 3 - i];
            }

            fPicketPitch = BitConverter.ToSingle(ab, 0);
            nPos += 4;

            // 16-bit values are rebuilt as high × 256 + low, so bytes 1 and 2 give 258.
            nPicketIncrement = (int)(abData[nPos + 0] * 256 + abData[nPos + 1]);
            nPos += 2;

            for (int i = 0; i < 4; ++i)
            {
                ab[i] = abData[nPos + 3 - i];
            }

            fPullyDiameter = BitConverter.ToSingle(ab, 0);
            nPos += 4;

            nPullyNumSpokes = (int)(abData[nPos + 0] * 256 + abData[nPos + 1]);
            nPos += 2;

            nPullyIncrement = (int)(abData[nPos + 0] * 256 + abData[nPos + 1]);
            nPos += 2;

            abControllerChannelChoices = new bool[abData[nPos]];
            nPos++;

            for (int i = 0; i < abControllerChannelChoices.Length; ++i)
            {
                abControllerChannelChoices[i] = false;
                if (abData[nPos + i] > 0)
                    abControllerChannelChoices[i] = true;
            }

            nPos += 16;
        }

        /// <summary>
        /// Block of timing edges, one edge byte and one double time per entry, with the index of
        /// the first entry in the overall data.
        /// </summary>
        public class NewTimingData
        {
            public NewTimingData(int nStartIndexOfData, byte[] acEdgeData, double[] afEdgeTimes)
            {
                m_nStartIndexOfData = nStartIndexOfData;
                m_acEdgeData = acEdgeData;
                m_afEdgeTimes = afEdgeTimes;
            }

            public int StartIndexOfData
            {
                get { return m_nStartIndexOfData; }
            }

            public byte[] EdgeData
            {
                get { return m_acEdgeData; }
            }

            public double[] EdgeTimes
            {
                get { return m_afEdgeTimes; }
            }

            private int m_nStartIndexOfData;
            private byte[] m_acEdgeData;
            private double[] m_afEdgeTimes;
        }

        /// <summary>
        /// The start index and entry count are 16-bit values in bytes 10 to 13. Each entry then
        /// takes one edge byte and the time as 8 reversed bytes, so the length is 14 + 9 × entries;
        /// 3 entries give 41 bytes. EdgeTimes needs at least as many entries as EdgeData.
        /// </summary>
        static public byte[] SeTimingNewData(NewTimingData NTD)
        {
            int nLen = 14 + NTD.EdgeData.GetLength(0) * 9;
            byte[] b = new byte[nLen];

            b[0] = 0;
            b[1] = 0;
            b[2] = 0;
            b[3] = 0;
            b[4] = 0;
            b[5] = 0;
            b[6] = (byte)(nLen / 256);
            b[7] = (byte)(nLen % 256);

            b[8] = 1;
            b[9] = (byte)SSMessages.TimingNewData;

            b[10] = (byte)(NTD.StartIndexOfData / 256);
            b[11] = (byte)(NTD.StartIndexOfData % 256);
            b[12] = (byte)(NTD.EdgeData.GetLength(0) / 256);
            b[13] = (byte)(NTD.EdgeData.GetLength(0) % 256);

            int nPos = 14;

            for (int i = 0; i < NTD.EdgeData.GetLength(0); ++i)
            {
                b[nPos++] = (byte)NTD.EdgeData[i];

                byte[] ab = BitConverter.GetBytes(NTD.EdgeTimes[i]);
                for (int j = 0; j < 8; ++j)
                    b[nPos + 7 - j] = ab[j];
                nPos += 8;
            }

            return b;
        }

        /// <summary>
        /// Reads the entry count from bytes 12 and 13, then 9 bytes per entry from byte 14,
        /// rebuilding each double back to front. No length check is made.
        /// </summary>
        static public void DeTimingNewData(byte[] abData, out NewTimingData NTD)
        {
            int nStartIndex = (int)abData[10] * 256 + (int)abData[11];
            int nNumRows = (int)abData[12] * 256 + (int)abData[13];

            byte[] acEdgeData = new byte[nNumRows];
            double[] afEdgeTimes = new double[nNumRows];

            NTD = new NewTimingData(nStartIndex, acEdgeData, afEdgeTimes);

            Byte[] ab = new Byte[8];

            int nPos = 14;
            for (int r = 0; r < nNumRows; ++r)
            {
                acEdgeData[r] = abData[nPos++];

                for (int i = 0; i < 8; ++i)
                {
                    ab[i] = abData[nPos + 7 - i];
                }

                afEdgeTimes[r] = BitConverter.ToDouble(ab, 0);
                nPos += 8;
            }
        }

        /// <summary>
        /// Header-only 10-byte message with the TimingNewDataEnd identifier.
        /// </summary>
        static public byte[] SeTimingSendDataEnd()
        {
            int nLen = 10;
            byte[] b = new byte[nLen];

            b[0] = 0;
            b[1] = 0;
            b[2] = 0;
            b[3] = 0;
            b[4] = 0;
            b[5] = 0;
            b[6] = (byte)(nLen / 256);
            b[7] = (byte)(nLen % 256);

            b[8] = 1;
            b[9] = (byte)SSMessages.TimingNewDataEnd;

            return b;
        }

        /// <summary>
        /// Header-only 10-byte messages with the TimingStartLogging identifier here and
        /// TimingStopLogging below.
        /// </summary>
        static public byte[] SeTimingStartLogging()
        {
            int nLen = 10;
            byte[] b = new byte[nLen];

            b[0] = 0;
            b[1] = 0;
            b[2] = 0;
            b[3] = 0;
            b[4] = 0;
            b[5] = 0;
            b[6] = (byte)(nLen / 256);
            b[7] = (byte)(nLen % 256);

            b[8] = 1;
            b[9] = (byte)SSMessages.TimingStartLogging;

            return b;
        }

        static public byte[] SeTimingStopLogging()
        {
            int nLen = 10;
            byte[] b = new byte[nLen];

            b[0] = 0;
            b[1] = 0;
            b[2] = 0;
            b[3] = 0;
            b[4] = 0;
            b[5] = 0;
            b[6] = (byte)(nLen / 256);
            b[7] = (byte)(nLen % 256);

            b[8] = 1;
            b[9] = (byte)SSMessages.TimingStopLogging;

            return b;
        }

        /// <summary>
        /// One timing edge: its edge byte and its time.
        /// </summary>
        public class TimingNewSample
        {
            public TimingNewSample(byte cEdgeData, double fEdgeTime)
            {
                m_cEdgeData = cEdgeData;
                m_fEdgeTime = fEdgeTime;
            }

            public byte EdgeData
            {
                get { return m_cEdgeData; }
            }

            public double EdgeTime
            {
                get { return m_fEdgeTime; }
            }

            private byte m_cEdgeData;
            private double m_fEdgeTime;
        }

        /// <summary>
        /// Fixed 19-byte message: the edge byte at offset 10 and the time's 8 bytes reversed into
        /// offsets 11 to 18.
        /// </summary>
        static public byte[] SeTimingSendSample(TimingNewSample TNS)
        {
            int nLen = 19;
            byte[] b = new byte[nLen];

            b[0] = 0;
            b[1] = 0;
            b[2] = 0;
            b[3] = 0;
            b[4] = 0;
            b[5] = 0;
            b[6] = (byte)(nLen / 256);
            b[7] = (byte)(nLen % 256);

            b[8] = 0;
            b[9] = (byte)SSMessages.TimingSendSample;

            int nPos = 10;

            b[nPos++] = (byte)TNS.EdgeData;

            byte[] ab = BitConverter.GetBytes(TNS.EdgeTime);
            for (int j = 0; j < 8; ++j)
                b[nPos + 7 - j] = ab[j];
            nPos += 8;

            return b;
        }

        /// <summary>
        /// Reads the edge byte at offset 10 and the double from offsets 18 down to 11, mirroring
        /// SeTimingSendSample.
        /// </summary>
        static public void DeTimingSendSample(byte[] abData, out TimingNewSample TNS)
        {
            byte cEdge;
            double fEdgeTime;

            Byte[] ab = new Byte[8];

            int nPos = 10;
            cEdge = abData[nPos++];

            for (int i = 0; i < 8; ++i)
            {
                ab[i] = abData[nPos + 7 - i];
            }

            fEdgeTime = BitConverter.ToDouble(ab, 0);
            nPos += 8;

            TNS = new TimingNewSample(cEdge, fEdgeTime);
        }

        /// <summary>
        /// Same layout as SeGraphUpdateHeader under the TimingUpdateHeader identifier: a count in
        /// bytes 10 and 11 and reversed floats from byte 12, with the same widen-and-narrow loop.
        /// </summary>
        static public byte[] SeTimingUpdateHeader(float[] afData)
        {
            int nLen = 12 + 4 * (afData.Length);
            byte[] b = new byte[nLen];

            b[0] = 0;
            b[1] = 0;
            b[2] = 0;
            b[3] = 0;
            b[4] = 0;
            b[5] = 0;
            b[6] = (byte)(nLen / 256);
            b[7] = (byte)(nLen % 256);

            b[8] = 0;
            b[9] = (byte)SSMessages.TimingUpdateHeader;

            b[10] = (byte)(afData.Length / 256); // number of samples
            b[11] = (byte)(afData.Length % 256);

            int nPos = 0;

            foreach (double g in afData)
            {
                float f = (float)g;

                byte[] ab = BitConverter.GetBytes(f);
                for (int i = 0; i < 4; ++i)
                {
                    b[12 + nPos * 4 + 3 - i] = ab[i];
                }
                ++nPos;
            }

            return b;
        }

        /// <summary>
        /// Mirror of DeGraphUpdateHeader: value c is read back to front from bytes 12 + 4c to 15 +
        /// 4c.
        /// </summary>
        static public void DeTimingUpdateHeader(byte[] abData, out float[] afData)
        {
            int nSamplesInMessage = (int)abData[10] * 256 + (int)abData[11];

            float[] af = new float[nSamplesInMessage];

            afData = af;

            Byte[] ab = new Byte[4];

            for (int c = 0; c < nSamplesInMessage; ++c)
            {
                for (int i = 0; i < 4; ++i)
                {
                    ab[i] = abData[12 + c * 4 + 3 - i];
                }

                af[c] = BitConverter.ToSingle(ab, 0);
            }
        }
        #endregion

        #region Pictograms
        /// <summary>
        /// Same fields as MeterChannelData, held in a separate type for the pictogram messages.
        /// </summary>
        public class PictogramChannelData
        {
            public PictogramChannelData(string strName, string strUnits,
                int nDps, CalroVan.InterfaceBase.SensorClass nSensorClass,
                float fData, float fRangeMin, float fRangeMax, float fDataMin, float fDataMax,
                bool bIsNoSensor)
            {
                m_strName = strName;
                m_strUnits = strUnits;
                m_nDps = nDps;
                m_nSensorClass = nSensorClass;
                m_fData = fData;
                m_fRangeMin = fRangeMin;
                m_fRangeMax = fRangeMax;
                m_fDataMin = fDataMin;
                m_fDataMax = fDataMax;
                m_bIsNoSensor = bIsNoSensor;
            }

            public string Name
            {
                get { return m_strName; }
            }

            public string Units
            {
                get { return m_strUnits; }
            }

            public int Dps
            {
                get { return m_nDps; }
            }

            public CalroVan.InterfaceBase.SensorClass SensorClass
            {
                get { return m_nSensorClass; }
            }

            public float Data
            {
                get { return m_fData; }
            }

            public float RangeMin
            {
                get { return m_fRangeMin; }
            }

            public float RangeMax
            {
                get { return m_fRangeMax; }
            }

            public float DataMin
            {
                get { return m_fDataMin; }
            }

            public float DataMax
            {
                get { return m_fDataMax; }
            }

            public bool IsNoSensor
            {
                get { return m_bIsNoSensor; }
            }

            private string m_strName;
            private string m_strUnits;
            private int m_nDps;
            private CalroVan.InterfaceBase.SensorClass m_nSensorClass;
            private float m_fData;
            private float m_fRangeMin;
            private float m_fRangeMax;
            private float m_fDataMin;
            private float m_fDataMax;
            private bool m_bIsNoSensor;
        }

        /// <summary>
        /// Record layout identical to SeMetersChannelData, sent under the PictogramSendData
        /// identifier. It uses the same 100-byte reservation per channel and the same trim to the
        /// final length, so the 37-character limit on name plus units applies here too.
        /// </summary>
        static public byte[] SePictogramChannelData(PictogramChannelData[] aChannels)
        {
            byte[] b = new byte[11 + aChannels.Length * 100];

            b[0] = 0;
            b[1] = 0;
            b[2] = 0;
            b[3] = 0;
            b[4] = 0;
            b[5] = 0;

            b[8] = 0;
            b[9] = (byte)SSMessages.PictogramSendData;

            b[10] = (byte)(aChannels.Length);

            int nPos = 11;

            foreach (PictogramChannelData PCD in aChannels)
            {
                b[nPos++] = (byte)PCD.Name.Length;

                Char[] ac = PCD.Name.ToCharArray();
                Buffer.BlockCopy(ac, 0, b, nPos, ac.Length * 2);

                for (int i = 0; i < ac.Length; ++i)
                {
                    byte x = b[nPos + i * 2];
                    b[nPos + i * 2 + 0] = b[nPos + i * 2 + 1];
                    b[nPos + i * 2 + 1] = x;
                }

                nPos += ac.Length * 2;

                b[nPos++] = (byte)PCD.Units.Length;

                ac = PCD.Units.ToCharArray();
                Buffer.BlockCopy(ac, 0, b, nPos, ac.Length * 2);

                for (int i = 0; i < ac.Length; ++i)
                {
                    byte x = b[nPos + i * 2];
                    b[nPos + i * 2 + 0] = b[nPos + i * 2 + 1];
                    b[nPos + i * 2 + 1] = x;
                }

                nPos += ac.Length * 2;

                b[nPos++] = (byte)PCD.Dps;
                b[nPos++] = (byte)PCD.SensorClass;

                Byte[] ab = BitConverter.GetBytes(PCD.Data);
                for (int j = 0; j < 4; ++j)
                    b[nPos + 3 - j] = (byte)ab[j];
                nPos += 4;

                ab = BitConverter.GetBytes(PCD.RangeMin);
                for (int j = 0; j < 4; ++j)
                    b[nPos + 3 - j] = (byte)ab[j];
                nPos += 4;

                ab = BitConverter.GetBytes(PCD.RangeMax);
                for (int j = 0; j < 4; ++j)
                    b[nPos + 3 - j] = (byte)ab[j];
                nPos += 4;

                ab = BitConverter.GetBytes(PCD.DataMin);
                for (int j = 0; j < 4; ++j)
                    b[nPos + 3 - j] = (byte)ab[j];
                nPos += 4;

                ab = BitConverter.GetBytes(PCD.DataMax);
                for (int j = 0; j < 4; ++j)
                    b[nPos + 3 - j] = (byte)ab[j];
                nPos += 4;

                if (PCD.IsNoSensor)
                    b[nPos++] = 1;
                else
                    b[nPos++] = 0;
            }

            b[6] = (byte)(nPos / 256);
            b[7] = (byte)(nPos % 256);

            Array.Resize<byte>(ref b, nPos);

            return b;
        }

        /// <summary>
        /// Mirror of DeMetersChannelData for the pictogram records. It reads the same field order
        /// from byte 11 and treats any nonzero last byte as no sensor.
        /// </summary>
        static public void DePictogramChannelData(byte[] abData, out PictogramChannelData[] aChannels)
        {
            aChannels = new PictogramChannelData[abData[10]];

            int nPos = 11;
            for (int n = 0; n < aChannels.Length; ++n)
            {
                string strName = null;
                string strUnits = null;
                int nDps = 0;
                CalroVan.InterfaceBase.SensorClass nSensorClass = 0;
                float fData = 0.0f;
                float fRangeMin = 0.0f;
                float fRangeMax = 0.0f;
                float fDataMin = 0.0f;
                float fDataMax = 0.0f;
                bool bIsNoSensor = true;


                int nNumChars = (int)abData[nPos++];
                Byte[] ab = new Byte[nNumChars * 2];

                int i;
                for (i = 0; i < nNumChars; ++i)
                {
                    ab[i * 2 + 1] = abData[nPos + i * 2];
                    ab[i * 2] = abData[nPos + i * 2 + 1];
                }

                Char[] ac = new Char[nNumChars];
                Buffer.BlockCopy(ab, 0, ac, 0, nNumChars * 2);
                strName = new String(ac);
                nPos += nNumChars * 2;

                nNumChars = (int)abData[nPos++];
                ab = new Byte[nNumChars * 2];

                for (i = 0; i < nNumChars; ++i)
                {
                    ab[i * 2 + 1] = abData[nPos + i * 2];
                    ab[i * 2] = abData[nPos + i * 2 + 1];
                }

                ac = new Char[nNumChars];
                Buffer.BlockCopy(ab, 0, ac, 0, nNumChars * 2);
                strUnits = new String(ac);
                nPos += nNumChars * 2;

                nDps = (int)abData[nPos++];
                nSensorClass = (CalroVan.InterfaceBase.SensorClass)abData[nPos++];

                Byte[] ab2 = new Byte[4];

                for (int j = 0; j < 4; ++j)
                {
                    ab2[j] = abData[nPos + 3 - j];
                }

                fData = BitConverter.ToSingle(ab2, 0);
                nPos += 4;


                ab2 = new Byte[4];

                for (int j = 0; j < 4; ++j)
                {
                    ab2[j] = abData[nPos + 3 - j];
                }

                fRangeMin = BitConverter.ToSingle(ab2, 0);
                nPos += 4;

                for (int j = 0; j < 4; ++j)
                {
                    ab2[j] = abData[nPos + 3 - j];
                }

                fRangeMax = BitConverter.ToSingle(ab2, 0);
                nPos += 4;

                ab2 = new Byte[4];

                for (int j = 0; j < 4; ++j)
                {
                    ab2[j] = abData[nPos + 3 - j];
                }

                fDataMin = BitConverter.ToSingle(ab2, 0);
                nPos += 4;

                for (int j = 0; j < 4; ++j)
                {
                    ab2[j] = abData[nPos + 3 - j];
                }

                fDataMax = BitConverter.ToSingle(ab2, 0);
                nPos += 4;

                if (abData[nPos++] == 0)
                    bIsNoSensor = false;
                else
                    bIsNoSensor = true;

                aChannels[n] = new PictogramChannelData(
                    strName,
                    strUnits,
                    nDps,
                    nSensorClass,
                    fData,
                    fRangeMin,
                    fRangeMax,
                    fDataMin,
                    fDataMax,
                    bIsNoSensor);
            }
        }

        /// <summary>
        /// Header-only 10-byte message with the PictogramStart identifier.
        /// </summary>
        static public byte[] SePictogramStart()
        {
            int nLen = 10;
            byte[] b = new byte[nLen];

            b[0] = 0;
            b[1] = 0;
            b[2] = 0;
            b[3] = 0;
            b[4] = 0;
            b[5] = 0;
            b[6] = (byte)(nLen / 256);
            b[7] = (byte)(nLen % 256);

            b[8] = 1;
            b[9] = (byte)SSMessages.PictogramStart;

            return b;
        }

        /// <summary>
        /// Header-only 10-byte message with the PictogramStop identifier.
        /// </summary>
        static public byte[] SePictogramStop()
        {
            int nLen = 10;
            byte[] b = new byte[nLen];

            b[0] = 0;
            b[1] = 0;
            b[2] = 0;
            b[3] = 0;
            b[4] = 0;
            b[5] = 0;
            b[6] = (byte)(nLen / 256);
            b[7] = (byte)(nLen % 256);

            b[8] = 1;
            b[9] = (byte)SSMessages.PictogramStop;

            return b;
        }

        /// <summary>
        /// 12-byte message with the display mode in byte 10 and the orientation in byte 11, each
        /// cast to one byte. SeCountingDisplayMode uses the same layout under its own identifier.
        /// </summary>
        static public byte[] SePictogramDisplayMode(ViewPictogram.DisplayMode nDisplay, ViewPictogram.Orientation nOrientation)
        {
            int nLen = 12;
            byte[] b = new byte[nLen];

            b[0] = 0;
            b[1] = 0;
            b[2] = 0;
            b[3] = 0;
            b[4] = 0;
            b[5] = 0;
            b[6] = (byte)(nLen / 256);
            b[7] = (byte)(nLen % 256);

            b[8] = 0;
            b[9] = (byte)SSMessages.PictogramSetDisplay;

            b[10] = (byte)(nDisplay);
            b[11] = (byte)(nOrientation);

            return b;
        }

        /// <summary>
        /// Casts bytes 10 and 11 back to the two enums without checking that they name defined
        /// members.
        /// </summary>
        static public void DePictogramDisplayMode(byte[] abData, out ViewPictogram.DisplayMode nDisplay, out ViewPictogram.Orientation nOrientation)
        {
            nDisplay = (ViewPictogram.DisplayMode)(abData[10]);
            nOrientation = (ViewPictogram.Orientation)(abData[11]);
        }
        #endregion

        #region Counting
        /// <summary>
        /// Same shape as NewTimingData: edge bytes with matching double times and a start index.
        /// </summary>
        public class NewCountingData
        {
            public NewCountingData(int nStartIndexOfData, byte[] acEdgeData, double[] afEdgeTimes)
            {
                m_nStartIndexOfData = nStartIndexOfData;
                m_acEdgeData = acEdgeData;
                m_afEdgeTimes = afEdgeTimes;
            }

            public int StartIndexOfData
            {
                get { return m_nStartIndexOfData; }
            }

            public byte[] EdgeData
            {
                get { return m_acEdgeData; }
            }

            public double[] EdgeTimes
            {
                get { return m_afEdgeTimes; }
            }

            private int m_nStartIndexOfData;
            private byte[] m_acEdgeData;
            private double[] m_afEdgeTimes;
        }

        /// <summary>
        /// Same 14 + 9 × entries layout as SeTimingNewData under the CountingNewData identifier; 1
        /// entry gives 23 bytes. EdgeTimes needs at least as many entries as EdgeData.
        /// </summary>
        static public byte[] SeCountingNewData(NewCountingData NCD)
        {
            int nLen = 14 + NCD.EdgeData.GetLength(0) * 9;
            byte[] b = new byte[nLen];

            b[0] = 0;
            b[1] = 0;
            b[2] = 0;
            b[3] = 0;
            b[4] = 0;
            b[5] = 0;
            b[6] = (byte)(nLen / 256);
            b[7] = (byte)(nLen % 256);

            b[8] = 1;
            b[9] = (byte)SSMessages.CountingNewData;

            b[10] = (byte)(NCD.StartIndexOfData / 256);
            b[11] = (byte)(NCD.StartIndexOfData % 256);
            b[12] = (byte)(NCD.EdgeData.GetLength(0) / 256);
            b[13] = (byte)(NCD.EdgeData.GetLength(0) % 256);

            int nPos = 14;

            for (int i = 0; i < NCD.EdgeData.GetLength(0); ++i)
            {
                b[nPos++] = (byte)NCD.EdgeData[i];

                byte[] ab = BitConverter.GetBytes(NCD.EdgeTimes[i]);
                for (int j = 0; j < 8; ++j)
                    b[nPos + 7 - j] = ab[j];
                nPos += 8;
            }

            return b;
        }

        /// <summary>
        /// Mirror of DeTimingNewData: it reads the count from bytes 12 and 13 and then 9 bytes per
        /// entry from byte 14, with no length check.
        /// </summary>
        static public void DeCountingNewData(byte[] abData, out NewCountingData NCD)
        {
            int nStartIndex = (int)abData[10] * 256 + (int)abData[11];
            int nNumRows = (int)abData[12] * 256 + (int)abData[13];

            byte[] acEdgeData = new byte[nNumRows];
            double[] afEdgeTimes = new double[nNumRows];

            NCD = new NewCountingData(nStartIndex, acEdgeData, afEdgeTimes);

            Byte[] ab = new Byte[8];

            int nPos = 14;
            for (int r = 0; r < nNumRows; ++r)
            {
                acEdgeData[r] = abData[nPos++];

                for (int i = 0; i < 8; ++i)
                {
                    ab[i] = abData[nPos + 7 - i];
                }

                afEdgeTimes[r] = BitConverter.ToDouble(ab, 0);
                nPos += 8;
            }
        }

        /// <summary>
        /// Header-only 10-byte message with the CountingNewDataEnd identifier.
        /// </summary>
        static public byte[] SeCountingSendDataEnd()
        {
            int nLen = 10;
            byte[] b = new byte[nLen];

            b[0] = 0;
            b[1] = 0;
            b[2] = 0;
            b[3] = 0;
            b[4] = 0;
            b[5] = 0;
            b[6] = (byte)(nLen / 256);
            b[7] = (byte)(nLen % 256);

            b[8] = 1;
            b[9] = (byte)SSMessages.CountingNewDataEnd;

            return b;
        }

        /// <summary>
        /// Header-only 10-byte messages with the CountingStartLogging identifier here and
        /// CountingStopLogging below.
        /// </summary>
        static public byte[] SeCountingStartLogging()
        {
            int nLen = 10;
            byte[] b = new byte[nLen];

            b[0] = 0;
            b[1] = 0;
            b[2] = 0;
            b[3] = 0;
            b[4] = 0;
            b[5] = 0;
            b[6] = (byte)(nLen / 256);
            b[7] = (byte)(nLen % 256);

            b[8] = 1;
            b[9] = (byte)SSMessages.CountingStartLogging;

            return b;
        }

        static public byte[] SeCountingStopLogging()
        {
            int nLen = 10;
            byte[] b = new byte[nLen];

            b[0] = 0;
            b[1] = 0;
            b[2] = 0;
            b[3] = 0;
            b[4] = 0;
            b[5] = 0;
            b[6] = (byte)(nLen / 256);
            b[7] = (byte)(nLen % 256);

            b[8] = 1;
            b[9] = (byte)SSMessages.CountingStopLogging;

            return b;
        }

        /// <summary>
        /// One counting edge: its edge byte and its time.
        /// </summary>
        public class CountingNewSample
        {
            public CountingNewSample(byte cEdgeData, double fEdgeTime)
            {
                m_cEdgeData = cEdgeData;
                m_fEdgeTime = fEdgeTime;
            }

            public byte EdgeData
            {
                get { return m_cEdgeData; }
            }

            public double EdgeTime
            {
                get { return m_fEdgeTime; }
            }

            private byte m_cEdgeData;
            private double m_fEdgeTime;
        }

        /// <summary>
        /// Same 19-byte layout as SeTimingSendSample, with the edge byte at offset 10 and the
        /// reversed time at offsets 11 to 18; byte 8 is 1 here, where the timing version writes 0.
        /// </summary>
        static public byte[] SeCountingSendSample(CountingNewSample CNS)
        {
            int nLen = 19;
            byte[] b = new byte[nLen];

            b[0] = 0;
            b[1] = 0;
            b[2] = 0;
            b[3] = 0;
            b[4] = 0;
            b[5] = 0;
            b[6] = (byte)(nLen / 256);
            b[7] = (byte)(nLen % 256);

            b[8] = 1;
            b[9] = (byte)SSMessages.CountingSendSample;

            int nPos = 10;

            b[nPos++] = (byte)CNS.EdgeData;

            byte[] ab = BitConverter.GetBytes(CNS.EdgeTime);
            for (int j = 0; j < 8; ++j)
                b[nPos + 7 - j] = ab[j];
            nPos += 8;

            return b;
        }

        /// <summary>
        /// Reads the edge byte at offset 10 and the double from offsets 18 down to 11, mirroring
        /// SeCountingSendSample.
        /// </summary>
        static public void DeCountingSendSample(byte[] abData, out CountingNewSample CNS)
        {
            byte cEdge;
            double fEdgeTime;

            Byte[] ab = new Byte[8];

            int nPos = 10;
            cEdge = abData[nPos++];

            for (int i = 0; i < 8; ++i)
            {
                ab[i] = abData[nPos + 7 - i];
            }

            fEdgeTime = BitConverter.ToDouble(ab, 0);
            nPos += 8;

            CNS = new CountingNewSample(cEdge, fEdgeTime);
        }

        /// <summary>
        /// Same 12-byte layout as SePictogramDisplayMode, with display mode and orientation in
        /// bytes 10 and 11, under the CountingSetDisplay identifier.
        /// </summary>
        static public byte[] SeCountingDisplayMode(ViewPictogram.DisplayMode nDisplay, ViewPictogram.Orientation nOrientation)
        {
            int nLen = 12;
            byte[] b = new byte[nLen];

            b[0] = 0;
            b[1] = 0;
            b[2] = 0;
            b[3] = 0;
            b[4] = 0;
            b[5] = 0;
            b[6] = (byte)(nLen / 256);
            b[7] = (byte)(nLen % 256);

            b[8] = 0;
            b[9] = (byte)SSMessages.CountingSetDisplay;

            b[10] = (byte)(nDisplay);
            b[11] = (byte)(nOrientation);

            return b;
        }

        /// <summary>
        /// Casts bytes 10 and 11 back to the pictogram display enums, matching
        /// SeCountingDisplayMode.
        /// </summary>
        static public void DeCountingDisplayMode(byte[] abData, out ViewPictogram.DisplayMode nDisplay, out ViewPictogram.Orientation nOrientation)
        {
            nDisplay = (ViewPictogram.DisplayMode)(abData[10]);
            nOrientation = (ViewPictogram.Orientation)(abData[11]);
        }
        #endregion
    }
}
