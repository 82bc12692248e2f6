/*
 * Splits a received byte stream into BLE command and event packets, and turns a packet back into
 * bytes. Each packet is a four-byte header (message type, payload length, class ID, command ID)
 * followed by that many payload bytes. SplitBytesIntoPackets carries an incomplete tail from one
 * call to the next through its LeftOver reference. For that to work, the caller must pass the same
 * variable on every read so that a packet split across two reads is rebuilt. EncodePacketIntoBytes
 * writes the same header layout that ParseBytesToPacket reads.
 */
using System;

namespace VisionBluetooth
{ 
    class BGPacket : BGBase
    {
        MessageType _MessageType;
        ClassID     _ClassID;
        int         _CommandID;
        byte[]      _Payload;
        //Properties
        public MessageType TheMessageType
        {
            get { return _MessageType; }
        }
        public ClassID TheClassID
        {
            get { return _ClassID; }
        }
        public int TheCommandID
        {
            get { return _CommandID; }
        }
        public byte[] ThePayload
        {
            get { return _Payload; }        
        }
        
        //Constructors
        public BGPacket(MessageType MessageType, ClassID ClassID, int CommandID, byte[] Payload)
        {
            _MessageType=MessageType;
            _ClassID=ClassID;
            _CommandID=CommandID;
            _Payload = Payload;            
        }
        /// <summary>
        /// Returns every complete packet found in LeftOver plus RawBytes, in arrival order, and an
        /// empty array if none is complete. On return, LeftOver holds the unparsed tail, or null
        /// when every byte was used.
        /// </summary>
        public static BGPacket[] SplitBytesIntoPackets(byte[] RawBytes, ref byte[] LeftOver)
        {
            BGPacket[] Packets = new BGPacket[0];
            BGPacket NewPacket;

            int CurrentByte = 0;
            int PayLoadSize=0;            

            //Left overs from last transmission
            if (LeftOver != null)
            {
                // The old leftover bytes go in front of the new ones, so a header or payload cut
                // off at the end of the last read continues from this read.
                byte[] TempBytes = (byte[])RawBytes.Clone();
                RawBytes = new byte[LeftOver.Length + RawBytes.Length];
               
                Array.Copy(LeftOver, 0, RawBytes, 0, LeftOver.Length);
                Array.Copy(TempBytes, 0, RawBytes, LeftOver.Length, TempBytes.Length);

                LeftOver = null;
            }
            while (CurrentByte < RawBytes.Length) //Split the packets(-position at 0)
            {
                bool EnoughBytes = false;

                // Example: for 00 02 03 00 AA BB 80 05, the first header declares 2 payload bytes
                // and 4+2 ≤ 8, so one packet is parsed. At byte 6, 6+4 > 8, so 80 05 becomes the
                // leftover.
                if (CurrentByte + HEADER_SIZE <= RawBytes.Length) //Enough bytes avaible to read header?
                {                    
                    PayLoadSize = (int)RawBytes[CurrentByte + 1]; //Second byte,  bytelength of payload

                    if (CurrentByte + HEADER_SIZE + PayLoadSize <= RawBytes.Length) //Enough bytes available to read complete packet?
                    {
                        NewPacket = ParseBytesToPacket(RawBytes, CurrentByte);

                        ResizePacketArray(ref Packets, Packets.Length + 1);
                        Packets[Packets.Length - 1] = NewPacket;

                        CurrentByte =CurrentByte+ HEADER_SIZE + PayLoadSize;
                        EnoughBytes = true;
                    }
                }
                // Setting CurrentByte to the end of the buffer ends the loop, so at most one tail
                // is kept.
                if (EnoughBytes == false) //If not enough bytes avaiable to put a comple packet together, then its a leftover
                {
                    LeftOver = new byte[RawBytes.Length - CurrentByte];
                    Array.Copy(RawBytes, CurrentByte, LeftOver, 0, RawBytes.Length - CurrentByte);
                    CurrentByte += LeftOver.Length;
                }
            }
            return Packets;
        }
        private static BGPacket ParseBytesToPacket(byte[] RawBytes, int StartByte)
        {
            // The casts to the enums do not check their range, so an unknown type or class byte
            // still produces a packet with that raw value.
            MessageType ThisType = (MessageType)RawBytes[StartByte];
            int Length = RawBytes[StartByte + 1];
            ClassID ThisClassID = (ClassID)RawBytes[StartByte + 2];
            int CommandID = RawBytes[StartByte + 3];

            byte[] Payload = new byte[Length];
            Array.Copy(RawBytes, StartByte + HEADER_SIZE, Payload, 0, Length);

            BGPacket Packet = new BGPacket(ThisType,ThisClassID,CommandID, Payload);
            return Packet;
        }

        //Encode the packet into a set of bytes which can be send to the FM01
        public static byte[] EncodePacketIntoBytes(BGPacket ThisPacket)
        {
            // The length byte is taken from the payload size, so it always matches the number of
            // bytes copied after the header.
            byte[] RawBytes = new byte[HEADER_SIZE + ThisPacket.ThePayload.Length];

            RawBytes[0] = (byte)ThisPacket.TheMessageType;
            RawBytes[1] = (byte)ThisPacket._Payload.Length;
            RawBytes[2] = (byte)ThisPacket.TheClassID;
            RawBytes[3] = (byte)ThisPacket.TheCommandID;
            Array.Copy(ThisPacket._Payload, 0, RawBytes, HEADER_SIZE, ThisPacket._Payload.Length);
            
            return RawBytes;
        }
        /// <summary>
        /// Copies the existing packets into a new array of newSize and returns it through the ref
        /// parameter. The caller then fills the extra slot.
        /// </summary>
        private static void ResizePacketArray(ref BGPacket[] TheArray, int newSize)
        {
            // https://stackoverflow.com/questions/8913756/how-to-dynamically-expand-the-array-size
            Array newArray = Array.CreateInstance(TheArray.GetType().GetElementType(), newSize);
            int elementsToCopy = Math.Min(TheArray.Length, newSize);
            if (elementsToCopy > 0)
            {
                // copy all the elements (or all that will fit)
                Array.Copy(TheArray, newArray, elementsToCopy);
            }
            TheArray = (BGPacket[])newArray;
            // NOTE: The old/original array is trash, but the CLR will clean it up for us
        }

    }       
}
