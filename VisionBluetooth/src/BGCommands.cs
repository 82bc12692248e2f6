namespace VisionBluetooth
{
    //How to send commands to the BG Script
    class BGCommands:BGBase
    {
        /// <summary>
        /// This is shared by every command method and must be set through BTPort before any of them
        /// is called. Otherwise each command throws when it dereferences a null port.
        /// </summary>
        private static BlueToothPort _BtPort;
        public static BlueToothPort BTPort
        {
            set
            {
                _BtPort = value;
            }
        }
        public enum AdvertDataType
        {
            Advertisement = 0x00,      //General Advertisement
            ScanResponse = 0x01        //Response to transmit only after receiving scan request
        }
        /// <summary>
        /// On success, Value holds the attribute bytes after a six-byte response prefix. Value is
        /// null whenever the method returns false.
        /// </summary>
        public static bool AttributeDatabase_Read(ushort Handle, ushort Offset, out byte[] Value)
        {
            BGPacket GetPacket;
            Value=null;
            byte[] Packet = new byte[]{
                0x00,                   //Command (TYPE_COMMAND = 0x00, TECH_WIFI = 0x08)
                0x04,                   //Length = 4 Bytes
                0x02,                   //Class (SYSTEM = 0x00, PERSISTENT_STORE = 0x01, ATTRIBUTE_DATABASE = 0x02, CONNECTION = 0x03)
                0x01,                   //ID (ATTRIBUTE_WRITE = 0x00, ATTRIBUTE_READ = 0x01)
                (byte)(Handle % 256),
                (byte)(Handle / 256),
                (byte)(Offset%256),
                (byte)(Offset/256),

            };
            if (!_BtPort.SendAndReceive(Packet, out GetPacket))
                return false;
            // Bytes 4 and 5 of the response are treated as a two-byte error code, and any nonzero
            // value fails the read.
            if (GetPacket.ThePayload[4] != 0 || GetPacket.ThePayload[5] != 0)
                return false;
            int StartByte = 6; //2 bytes handle + 2 bytes offset + 2 bytes errorcode
            // The payload must be at least six bytes long. A shorter payload gives a negative
            // array size, and a payload of exactly six gives an empty Value.
            Value = new byte[GetPacket.ThePayload.Length - StartByte];
            System.Array.Copy(GetPacket.ThePayload, StartByte, Value, 0, Value.Length);
            return true;
        }
        /// <summary>
        /// The offset and the value length are sent as single bytes. Offsets above 255 are
        /// truncated, and the length byte in the header wraps once Value is longer than 251 bytes.
        /// </summary>
        public static bool AttributeDatabase_Write(ushort Handle, ushort Offset, byte[] Value)
        {
            BGPacket GetPacket;
            byte[] Packet = new byte[8 + Value.Length];
            Packet[0] = 0x00;                   //Command (TYPE_COMMAND = 0x00, TECH_WIFI = 0x08)
            Packet[1] = (byte)(0x04 + Value.Length);   //Length = 4 Bytes + Length of the Value             
            Packet[2] = 0x02;                   //Class (SYSTEM = 0x00, PERSISTENT_STORE = 0x01, ATTRIBUTE_DATABASE = 0x02, CONNECTION = 0x03)
            Packet[3] = 0x00;                   //ID (SYSTEM_RESET = 0x00, FLASH_PS_DEFRAG = 0x00, ATTRIBUTE_WRITE = 0x00, CONNECTION_DISCONNECT = 0x00)
            Packet[4] = (byte)(Handle % 256);   //Least significant byte
            Packet[5] = (byte)(Handle / 256);   //Most significant byte
            Packet[6] = (byte)Offset;
            Packet[7] = (byte)Value.Length;
            System.Array.Copy(Value, 0, Packet, 8, Value.Length);

            if (!_BtPort.SendAndReceive(Packet, out GetPacket))
                return false;
            // This write checks the first two response bytes as its result code, while the read
            // above checks bytes 4 and 5.
            if (GetPacket.ThePayload[0] != 0 || GetPacket.ThePayload[1] != 0)
                return false;
            return true;
        }
        /// <summary>
        /// This is sent through NotifyValue and not SendAndReceive, so no response payload is
        /// checked here.
        /// </summary>
        public static bool AttributeDatabase_Send(ushort Handle, byte[] Value)
        {
            byte[] Packet = new byte[8 + Value.Length];
            Packet[0] = 0x00;                   //Command (TYPE_COMMAND = 0x00, TECH_WIFI = 0x08)
            Packet[1] = (byte)(0x04 + Value.Length);   //Length = 4 Bytes + Length of the Value             
            Packet[2] = 0x02;                   //Class (SYSTEM = 0x00, PERSISTENT_STORE = 0x01, ATTRIBUTE_DATABASE = 0x02, CONNECTION = 0x03)
            Packet[3] = 0x05;                   //ID (ATTRIBUTE_WRITE = 0x00, ATTRIBUTE_SEND = 0x05)
            // Byte 4 is fixed at 0xff and is placed ahead of the handle in the payload.
            Packet[4] = 0xff;
            Packet[5] = (byte)(Handle % 256);   //Least significant byte
            Packet[6] = (byte)(Handle / 256);   //Most significant byte
            Packet[7] = (byte)Value.Length;
            System.Array.Copy(Value, 0, Packet, 8, Value.Length);

            if (!_BtPort.NotifyValue(Packet))
                return false;
            return true;
        }
        public static bool DisconnectCentral()
        {
            BGPacket GetPacket;
            byte[] Packet = new byte[]{
                0x00,                   //Command (TYPE_COMMAND = 0x00, TECH_WIFI = 0x08)
                0x01,                   //Length = 1 Byte             
                0x03,                   //Class (SYSTEM = 0x00, PERSISTENT_STORE = 0x01, ATTRIBUTE_DATABASE = 0x02, CONNECTION = 0x03)
                0x00,                   //ID (SYSTEM_RESET = 0x00, FLASH_PS_DEFRAG = 0x00, ATTRIBUTE_WRITE = 0x00, CONNECTION_DISCONNECT = 0x00)
                0x00,                   //Connection handle
            };
            // The handle is taken from the port's current central connection when the command is
            // sent. The 0x00 in the initializer is only a placeholder.
            Packet[4] = (byte)_BtPort.CentralHandle;
            if (!_BtPort.SendAndReceive(Packet, out GetPacket))
                return false;
            // The response starts with the connection handle, so the two-byte result code is
            // checked at bytes 1 and 2.
            if (GetPacket.ThePayload[1] != 0 || GetPacket.ThePayload[2] != 0)
                return false;
            return true;
        }
        /// <summary>
        /// All four 16-bit values are written low byte first. For example, an IntervalMin of 400
        /// (0x0190) goes out as 0x90 then 0x01.
        /// </summary>
        public static bool Connection_UpdateParamters(byte Handle, ushort IntervalMin, ushort IntervalMax, ushort Latency, ushort Timeout)
        {
            BGPacket GetPacket;
            byte[] Packet = new byte[]{
                0x00,                       //Command (TYPE_COMMAND = 0x00, TECH_WIFI = 0x08)
                0x09,                       //Length
                0x03,                       //Class (SYSTEM = 0x00, PERSISTENT_STORE = 0x01, ATTRIBUTE_DATABASE = 0x02, CONNECTION = 0x03)
                0x02,                       //ID (CONNECTION_DISCONNECT = 0x00, CONNECTION_UPDATE = 0x02)
                Handle,                     //Connection handle
                (byte)(IntervalMin%256),    //Least significant byte
                (byte)(IntervalMin/256),    //Most significant byte      
                (byte)(IntervalMax%256),    //Least significant byte
                (byte)(IntervalMax/256),    //Most significant byte   
                (byte)(Latency%256),        //Least significant byte
                (byte)(Latency/256),        //Most significant byte  
                (byte)(Timeout%256),        //Least significant byte
                (byte)(Timeout/256),        //Most significant byte 
            };
            if (!_BtPort.SendAndReceive(Packet, out GetPacket))
                return false;
            if (GetPacket.ThePayload[1] != 0 || GetPacket.ThePayload[2] != 0)//Return Result / Error code
                return false;
            return true;
        }
        public static bool Gap_SetAdvertiseData(AdvertDataType Type, byte[] Payload)
        {
            BGPacket GetPacket;
            // The payload length byte wraps once Payload is longer than 254 bytes, since the
            // header length counts the one-byte type plus Payload.
            byte[] Packet = new byte[5 + Payload.Length];
            Packet[0] = 0x00;                       //Command (TYPE_COMMAND = 0x00, TECH_WIFI = 0x08)
            Packet[1] = (byte)(0x01 + Payload.Length);//Length
            Packet[2] = 0x06;                       //Class (SYSTEM = 0x00, PERSISTENT_STORE = 0x01, GAP = 0x06, CONNECTION = 0x03)
            Packet[3] = 0x09;                       //ID (SYSTEM_RESET = 0x00, FLASH_PS_DEFRAG = 0x00, GAP_SET_ADVERTISING_DATA = 0x09)
            Packet[4] = (byte)Type;                 //Datatype                  
            // Unlike AttributeDatabase_Write, no separate length byte is placed before the data
            // here.
            System.Array.Copy(Payload, 0, Packet, 5, Payload.Length);

            if (!_BtPort.SendAndReceive(Packet, out GetPacket))
                return false;
            if (GetPacket.ThePayload[0] != 0 || GetPacket.ThePayload[1] != 0)//Return Result / Error code
                return false;
            return true;
        }
        public static bool Gap_SetAdvertiseParameters(ushort MinIntervalTime, ushort MaxIntervalTime, AdvertChannelMask Channels)
        {
            BGPacket GetPacket;
            byte[] Packet = new byte[]{
                0x00,                       //Command (TYPE_COMMAND = 0x00, TECH_WIFI = 0x08)
                0x05,                       //Length
                0x06,                       //Class (SYSTEM = 0x00, PERSISTENT_STORE = 0x01, GAP = 0x06, CONNECTION = 0x03)
                0x08,                       //ID (SYSTEM_RESET = 0x00, FLASH_PS_DEFRAG = 0x00, GAP_SET_ADVERTISING_PARAMETER = 0x08)
                (byte)(MinIntervalTime%256),//Least significant byte
                (byte)(MinIntervalTime/256),//Most significant byte      
                (byte)(MaxIntervalTime%256),//Least significant byte
                (byte)(MaxIntervalTime/256),//Most significant byte 
                (byte)Channels,             //Advertisting channels
            };
            if (!_BtPort.SendAndReceive(Packet, out GetPacket))
                return false;
            if (GetPacket.ThePayload[0] != 0 || GetPacket.ThePayload[1] != 0)//Return Result / Error code
                return false;
            return true;
        }
   
        //Set the mode the FM01 is in
        public static bool Gap_SetMode(GapDiscoverMode DiscoverMode, GapConnectMode ConnectMode)
        {
            BGPacket GetPacket;
            byte[] Packet = new byte[]{
                0x00,                                   //Command (TYPE_COMMAND = 0x00, TECH_WIFI = 0x08)
                0x02,                                   //Length = 2 Bytes
                0x06,                                   //Class (SYSTEM = 0x00, PERSISTENT_STORE = 0x01, GAP = 0x06, CONNECTION = 0x03)
                0x01,                                   //ID (GAP_SET_PRIVACY_FLAGS = 0x00, GAP_SET_MODE = 0x01)
                (byte)DiscoverMode,                     //Discovery Mode (0-5)
                (byte)ConnectMode,                      //Connection Mode (0-3)
            };
            if (!_BtPort.SendAndReceive(Packet, out GetPacket))
                return false;
            if (GetPacket.ThePayload[0] != 0 || GetPacket.ThePayload[1] != 0)//Return Result / Error code
                return false;
            return true;
        }
        public static bool Gap_SetScanParameters(ushort ScanInterval, ushort ScanWindow, bool ScanActive)
        {
            BGPacket GetPacket;
            //Set Scanning Parameters
            byte[] Packet = new byte[]{
                0x00,                       //Command (TYPE_COMMAND = 0x00, TECH_WIFI = 0x08)
                0x05,                       //Length
                0x06,                       //Class (SYSTEM = 0x00, PERSISTENT_STORE = 0x01, GAP = 0x06, CONNECTION = 0x03)
                0x07,                       //ID (SYSTEM_RESET = 0x00, FLASH_PS_DEFRAG = 0x00, GAP_SET_SCAN_PARAMETER = 0x07)
                (byte)(ScanInterval%256),   //Least significant byte
                (byte)(ScanInterval/256),   //Most significant byte      
                (byte)(ScanWindow%256),     //Least significant byte
                (byte)(ScanWindow/256),     //Most significant byte     
                0,                          //0=Passive, 1=Active
            };
            if (ScanActive)
                Packet[8] = 1;
            if (!_BtPort.SendAndReceive(Packet, out GetPacket))
                return false;
            // Only byte 1 of the response is checked here, not bytes 0 and 1 as in the other GAP
            // commands.
            if (GetPacket.ThePayload[1] != 0)//Return Result / Error code
                return false;
            return true;
        }
        public static bool Gap_StartScanning(GapDiscoverMode Mode)
        {
            BGPacket GetPacket;
            //Start Scanning
            byte[] Packet = new byte[]{
                0x00,                       //Command (TYPE_COMMAND = 0x00, TECH_WIFI = 0x08)
                0x01,                       //Length
                0x06,                       //Class (SYSTEM = 0x00, PERSISTENT_STORE = 0x01, GAP = 0x06, CONNECTION = 0x03)
                0x02,                       //ID (SYSTEM_RESET = 0x00, FLASH_PS_DEFRAG = 0x00, GAP_DISCOVER = 0x02)
                (byte)Mode,                 //Discover mode
            };
            if (!_BtPort.SendAndReceive(Packet, out GetPacket))
                return false;
            if (GetPacket.ThePayload[1] != 0)//Return Result / Error code
                return false;
            return true;
        }
        public static bool Gap_StopScanning()
        {
            BGPacket GetPacket;
            //Stop Scanning
            byte[] Packet = new byte[]{
                0x00,                       //Command (TYPE_COMMAND = 0x00, TECH_WIFI = 0x08)
                0x00,                       //Length
                0x06,                       //Class (SYSTEM = 0x00, PERSISTENT_STORE = 0x01, GAP = 0x06, CONNECTION = 0x03)
                0x04,                       //ID (SYSTEM_RESET = 0x00, FLASH_PS_DEFRAG = 0x00, GAP_END_PROCEDURE = 0x04)
            };
            if (!_BtPort.SendAndReceive(Packet, out GetPacket))
                return false;
            if (GetPacket.ThePayload[1] != 0)//Return Result / Error code
                return false;
            return true;
        }
        //Set the TX power of the BGModule
        public static bool Hardware_SetTxPower(int Power)
        {
            // Power is cast to a byte, so only its low eight bits are sent. The response is not
            // checked; any reply counts as success.
            BGPacket GetPacket;
            byte[] Packet = new byte[]{
                0x00,                       //Command (TYPE_COMMAND = 0x00, TECH_WIFI = 0x08)
                0x01,                       //Length
                0x07,                       //Class (SYSTEM = 0x00, PERSISTENT_STORE = 0x01, GAP = 0x06, CONNECTION = 0x03, HARDWARE = 0x07)
                0x0C,                       //ID (SYSTEM_RESET = 0x00, FLASH_PS_DEFRAG = 0x00, GAP_DISCOVER = 0x04, SET_TXPOWER = 0x0C)
                (byte)Power,                //Power params
            };
            if (!_BtPort.SendAndReceive(Packet, out GetPacket))
                return false;
            return true;
        }
        public static bool Persistent_EraseAll()
        {
            BGPacket GetPacket;
            //Erase the PS_DATA table
            byte[] Packet = new byte[]{
                0x00,                       //Command (TYPE_COMMAND = 0x00, TECH_WIFI = 0x08)
                0x00,                       //Length
                0x01,                       //Class (SYSTEM = 0x00, FLASH_PS = 0x01, GAP = 0x06, CONNECTION = 0x03, HARDWARE = 0x07)
                0x02,                       //ID (FLASH_PS_DEFRAG = 0x00, FLASH_PS_DUMP = 0x01, FLASH_PS_ERASE_ALL = 0x02)
            };
            if (!_BtPort.SendAndReceive(Packet, out GetPacket))
                return false;
            // Success is judged by whether the reply echoes the class and ID. No result code is
            // read.
            if (GetPacket.TheClassID != ClassID.PersistentStore || GetPacket.TheCommandID != (int)PersistentStoreID.Flash_Ps_Erase_All)
                return false;
            return true;
        }
        public static bool Security_SetBondable(bool Allowed)
        {
            BGPacket GetPacket;
            byte[] Packet = new byte[]{
                0x00,                       //Command (TYPE_COMMAND = 0x00, TECH_WIFI = 0x08)
                0x01,                       //Length = 1
                0x05,                       //Class (SYSTEM = 0x00, FLASH_PS = 0x01, SECURITY_MANAGER = 0x05, GAP = 0x06, CONNECTION = 0x03, HARDWARE = 0x07)
                0x01,                       //ID (SM_ENCRYPT_START = 0x00, SM_SET_BONDABLE_MODE = 0x01)
                0x00,                       //Bondable
            };
            if (Allowed)
                Packet[4] = 0x01; //Bonds allowed
            else
                Packet[4] = 0x00; //Bonds not allowed

            // Any reply counts as success, and no result code is checked.
            if (!_BtPort.SendAndReceive(Packet, out GetPacket))
                return false;
            return true;
        }
        /// <summary>
        /// The address reply is received but not returned or stored here, so the caller only learns
        /// whether a reply arrived.
        /// </summary>
        public static bool System_AddressGet()
        {
            BGPacket GetPacket;
            //Ask the address of the BGModule
            byte[] Packet = new byte[]{
                0x00,                       //Command (TYPE_COMMAND = 0x00, TECH_WIFI = 0x08)
                0x00,                       //Length
                0x00,                       //Class (SYSTEM = 0x00, PERSISTENT_STORE = 0x01, GAP = 0x06, CONNECTION = 0x03)
                0x02,                       //ID (SYSTEM_RESET = 0x00, FLASH_PS_DEFRAG = 0x00, GAP_DISCOVER = 0x02, SYSTEM_ADDRESS_GET = 0x02)
            };
            if (!_BtPort.SendAndReceive(Packet, out GetPacket))
                return false;
            return true;
        }
        //Try and connect to the module
        public static bool System_Hello()
        {
            BGPacket GetPacket;
            byte[] Packet = new byte[]{
                0x00,                   //Command (TYPE_COMMAND = 0x00, TECH_WIFI = 0x08)
                0x00,                   //Length = 0 Bytes
                0x00,                   //Class (SYSTEM = 0x00, PERSISTENT_STORE = 0x01, GAP = 0x06, CONNECTION = 0x03)
                0x01,                   //ID (SYSTEM_RESET = 0x00, SYSTEM_HELLO = 0x01)
            };
            if (!_BtPort.SendAndReceive(Packet, out GetPacket))
                return false;
            // Only the class and ID of the reply are checked, so any packet from the System class
            // with ID 1 passes.
            if ((int)GetPacket.TheClassID!=0 || GetPacket.TheCommandID!=1)
                return false;
            return true;
        }
        //Reset the BGModule
        public static bool System_Reset()
        {         
            //Reset
            byte[] Packet = new byte[]{
                0x00,                   //Command (TYPE_COMMAND = 0x00, TECH_WIFI = 0x08)
                0x01,                   //Length = 1 Byte
                0x00,                   //Class (SYSTEM = 0x00, PERSISTENT_STORE = 0x01, ATTRIBUTE_DATABASE = 0x02, CONNECTION = 0x03)
                0x00,                   //ID (SYSTEM_RESET = 0x00, FLASH_PS_DEFRAG = 0x00, ATTRIBUTE_WRITE = 0x00, CONNECTION_DISCONNECT = 0x00)
                0x00,                   //Message type (data or event)   
            };
            //No answer because of reset
            if (!_BtPort.SendOnly(Packet))
                return false;
            return true;
        }
    }
}
