using System;
using System.Text;

namespace VisionWifi
{
    /// <summary>
    /// Formats a packet for transmission across the network
    /// and can desipher and create a packet for recieving over multiple pieces
    /// uses 8 bytes of value to determine how big of a packet is
    /// </summary>
    static class MiroriaPacket
    {
        /// <summary>
        /// Frame layout is an 8-byte length followed by the payload; for 5 bytes the result is 13
        /// bytes. BitConverter uses the platform byte order, normally little-endian.
        /// </summary>
        public static Byte[] FormatForTransfer(Byte[] ToSend)
        {
            UInt64 Size = (UInt64)ToSend.Length;
            Byte[] TxData = new Byte[Size + 8];

            Byte[] HeaderSize = BitConverter.GetBytes(Size);
            Array.Copy(HeaderSize, 0, TxData, 0, HeaderSize.Length);

            Array.Copy(ToSend, 0, TxData, HeaderSize.Length, ToSend.Length);
            return TxData;
        }

        /// <summary>
        /// Each character is cast to one byte, so characters above 255 lose their high bits; the
        /// header counts characters.
        /// </summary>
        public static Byte[] FormatForTransfer(String ToSend)
        {
            UInt64 Size = Convert.ToUInt64(ToSend.Length);
            Byte[] TxData = new Byte[Size + 8];

            Byte[] HeaderSize = BitConverter.GetBytes(Size);

            Array.Copy(HeaderSize, 0, TxData, 0, HeaderSize.Length);

            for (Int32 x = 0; x < ToSend.Length; x++)
                TxData[HeaderSize.Length + x] = (Byte)ToSend[x];

            return TxData;
        }

        /// <summary>
        /// Output is never longer than the input, so a buffer of input length is enough before
        /// trimming.
        /// </summary>
        public static Byte[] RemoveEscapeChars(Byte[] ToFormat)
        {
            Byte[] StringWithOutEscapes = new Byte[ToFormat.Length];

            Int32 Index = 0;
            for (int i = 0; i < ToFormat.Length; )
            {
                Byte b = ToFormat[i];
                // A trailing ESC with no following byte is kept as data.
                if (b == 0x1B && i + 1 < ToFormat.Length)
                {
                    Byte temp = ToFormat[i + 1];
                    if (temp == 'O') // ESC O
                        i += 2;
                    else if (temp == 'S')
                        i += 3;
                    else if (temp == 'E')
                        i += 2;
                    else if (temp == 'Z')
                        i += 7;
                    else if (temp == 'F')
                        i += 2;
                    else if (temp == 'C')
                        i += 2;
                    else if (temp == 'y')
                        i += 2;
                    else
                        StringWithOutEscapes[Index++] = ToFormat[i++];
                }
                else
                    StringWithOutEscapes[Index++] = ToFormat[i++];
            }
            Byte[] NewString = new Byte[Index];

            Array.Copy(StringWithOutEscapes, NewString, Index);
            return NewString;

        }
        /// <summary>
        /// Returns every complete frame; a trailing incomplete frame is copied into LeftOver, which
        /// is left unchanged otherwise.
        /// </summary>
        public static System.Collections.ArrayList FormatRecieved(Byte[] RxDataRaw, ref Byte[] LeftOver)
        {
            System.Collections.ArrayList AL = new System.Collections.ArrayList();
            Int32 Location = 0;
            Int32 ValueStart = 0;
            Int32 ValueEnd = 0;
            Int32 Length = 0;
            UInt64 Size = 0;
            Byte[] RxData;
            try
            {
                //Remove "Vt100 style" Escape Characters
                RxData = RemoveEscapeChars(RxDataRaw);

                // Nine bytes is the minimum for a header plus at least one payload byte; fewer are
                // kept for the caller to put before the next bytes received.
                if (RxData.Length < 9)
                {
                    LeftOver = RxData;
                    return AL;
                }
                Location = 0;
                while (Location < RxData.Length)
                {
                    ValueStart = Location; ;
                    ValueEnd = ValueStart + 8;
                    if ((ValueStart + 8) > RxData.Length)
                    {
                        LeftOver = new Byte[RxData.Length - ValueStart];
                        Array.Copy(RxData, ValueStart, LeftOver, 0, LeftOver.Length);
                        return AL;
                    }

                    Byte[] Size_Byte = new Byte[8];
                    Array.Copy(RxData, ValueStart, Size_Byte, 0, 8);
                    Size = BitConverter.ToUInt64(Size_Byte, 0);

                    //this is a large value and would indicate an error, not 100 percent sure if a packet
                    //errors happen.
                    if (Size > 1400)
                    {
                        //oversized packets must be dorped.
                        return AL;
                    }

                    // Frame extends past the received data, so the remainder, from its header on,
                    // is kept for the caller to put before the next bytes received.
                    if ((UInt32)(Location + 8 + (Int64)Size) > RxData.Length)
                    {
                        Size = (UInt64)(RxData.Length - ValueStart);
                        LeftOver = new Byte[Size];
                        Array.Copy(RxData, ValueStart, LeftOver, 0, (Int32)Size);
                        return AL;
                    }

                    Byte[] Value = new Byte[Size];

                    Array.Copy(RxData, ValueEnd, Value, 0, (Int32)Size);
                    AL.Add(Value);


                    Location = Location + 8 + Value.Length;
                }

                return AL;
            }
            catch
            {
                return AL;
            }
        }
        private struct Range
        {
            private UInt64 _Location;
            private UInt64 _Length;

            public UInt64 Location
            {
                get
                {
                    return _Location;
                }
            }
            public UInt64 Length
            {
                get
                {
                    return _Length;
                }

            }
            public Range(UInt64 Location, UInt64 Length)
            {
                _Location = Location;
                _Length = Length;
            }
        }
    }
}
