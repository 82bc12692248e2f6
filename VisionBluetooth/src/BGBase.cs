namespace VisionBluetooth
{
    //Base contains enumerations
    class BGBase
    {
        /// <summary>
        /// Every packet starts with four header bytes: message type, payload length, class ID and
        /// command ID. The payload follows, so a packet is HEADER_SIZE plus the value in its second
        /// byte.
        /// </summary>
        protected const int HEADER_SIZE = 4;
        /// <summary>
        /// A result or error code of zero in a response payload means the command succeeded.
        /// </summary>
        protected const int REPLY_SUCCESS = 0;

        //Direction of the packet converted to a byte which is the first byte of every packet
        public enum MessageType
        {
            /// <summary>
            /// Only these two values are named here. ParseBytesToPacket casts the first received
            /// byte without checking it, so any other value still becomes a MessageType.
            /// </summary>
            CommandResponse = 0x00, //From the device
            Event = 0x80            //From the BG
        }

        //These are the possible classID's which form the third byte of the packet
        public enum ClassID
        {
            System = 0,
            PersistentStore = 1,
            AttributeDatabase = 2,
            Connection = 3,            
            AttributeClient = 4,
            SecurityManager = 5,
            GenericAccessProfile = 6,
            Hardware = 7,
            Testing = 8,
            FirmwareUpgrade = 9
        }
        //The command ID's are the same in both directions and are the 4th byte in the packet
        public enum SystemMessageID
        {
            System_Reset = 0, // Command
            System_Hello = 1, // Command
            System_Address = 2, // Command           
            System_Reg_Write = 3, // Command
            System_Reg_Read = 4, // Command
            System_Get_Counters = 5, // Command
            System_Get_Connections = 6, // Command
            System_Read_Memory = 7, // Command
            System_Get_Info = 8, // Command
            System_Endpoint_Tx = 9, // Command
            System_Whitelist_Append = 10, // Command
            System_Whitelist_Remove = 11, // Command
            System_Whitelist_Clear = 12, // Command
            System_Endpoint_Rx = 13, // Command
            System_Endpoint_Set_Watermarks = 14, // Command
            System_Aes_Setkey = 15, // Command
            System_Aes_Encrypt = 16, // Command
            System_Aes_decrypt = 17 // Command
        }
        public enum PersistentStoreID
        {
            Flash_Ps_Defrag = 0, // Command
            Flash_Ps_Dump = 1, // Command
            Flash_Ps_Erase_All = 2, // Command
            Flash_Ps_Save = 3, // Command
            Flash_Ps_Load = 4, // Command
            Flash_Ps_Erase = 5, // Command
            Flash_Erase_Page = 6, // Command
            Flash_Write_Data = 7, // Command
            Flash_Read_Data = 8 // Command
        }
        public enum AttributeDatabaseID
        {
            Attributes_Write = 0, // Command
            Attributes_Read = 1, // Command
            Attributes_Read_Type = 2, // Command
            Attributes_User_Read_Response = 3, // Command
            Attributes_User_Write_Response = 4, // Command
            Attributes_Send = 5 // Command          
        }
        public enum ConnectionID
        {
            Connection_Disconnect = 0, // Command
            Connection_Get_Rssi = 1, // Command
            Connection_update = 2, // Command
            connection_Version_Update = 3, // Command
            Connection_Channel_Map_Get = 4, // Command
            Connection_Channel_MAp_Set = 5, // Command
            Connection_Features_Get = 6, // Command
            Connection_Get_Status = 7, // Command
            Connection_Raw_Tx = 8 // Command
        }
        public enum AttributeClientID
        {
            Attclient_Find_By_Type_Value = 0, // Command
            Attclient_Read_By_Group_Type = 1, // Command
            Attclient_Read_By_Type = 2, // Command
            Attclient_Find_Information = 3, // Command
            Attclient_Read_By_Handle = 4, // Command
            Attclient_Attribute_Write = 5, // Command
            Attclient_Write_Command = 6, // Command
            Attclient_Indicate_Confirm = 7, // Command
            Attclient_Read_Long = 8, // Command
            Attclient_Prepare_Write = 9, // Command
            Attclient_Execute_Write = 10, // Command
            Attclient_Read_Multiple = 11 // Command
        }
        public enum SecurityManagerID
        {
            Sm_Encrypt_Start = 0, // Command
            Sm_Set_Bondable_Mode = 1, // Command
            Sm_Delete_Bonding = 2, // Command
            Sm_Set_Parameters = 3, // Command
            Sm_Passkey_Entry = 4, // Command
            Sm_Get_Bonds = 5, // Command
            Sm_Set_Oob_Data = 6, // Command
            Sm_Whitelist_Bonds = 7 // Command
        }
        public enum GapID
        {
            Gap_Set_Privacy_Flags = 0, // Command
            Gap_Set_Mode = 1, // Command
            Gap_Discover = 2, // Command
            Gap_Connect_Direct = 3, // Command
            Gap_End_Procedure = 4, // Command
            Gap_Connect_Selective = 5, // Command
            Gap_Set_Filtering = 6, // Command
            Gap_Set_Scan_Parameters = 7, // Command
            Gap_Set_Adv_Parameters = 8, // Command
            Gap_Set_Adv_Data = 9, // Command
            Gap_Set_Directed_Connectable_Mode = 10 // Command
        }
        public enum HardwareID
        {
            Hardware_Io_Port_Config_Irq = 0, // Command         
            Hardware_Set_Soft_Timer = 1, // Command
            Hardware_Adc_Read = 2, // Command
            Hardware_Io_Port_Config_Direction = 3, // Command
            Hardware_Io_Port_Config_Function = 4, // Command
            Hardware_Io_Port_Config_Pull = 5, // Command
            Hardware_Io_Port_Write = 6, // Command
            Hardware_Io_Port_Read = 7, // Command
            Hardware_Spi_Config = 8, // Command
            Hardware_Spi_Transfer = 9, // Command
            Hardware_I2c_Read = 10, // Command
            Hardware_I2c_Write = 11, // Command
            Hardware_Set_Txpower = 12, // Command
            Hardware_Timer_Comparator = 13, // Command
            Hardware_Io_Port_Irq_Enable = 14, // Command
            Hardware_Io_Port_Irq_Direction = 15, // Command
            Hardware_Analog_Comparator_Enable = 16, // Command
            Hardware_Analog_Comparator_Read = 17, // Command
            Hardware_Analog_Comparator_Config_Irq = 18, // Command
            Hardware_Set_Rxgain = 19, // Command
            Hardware_Usb_Enable = 20 // Command    
        }

        /// <summary>
        /// Event IDs are a separate number space from command IDs in the same class. For example,
        /// Value = 0 here and Attributes_Write = 0 above mean different packets.
        /// </summary>
        public enum AttributeDatabaseEvents // Event
        {            
            Value = 0, // Event
            User_Read_Request = 1, // Event
            Status = 2 // Event
        }
        public enum ConnectionEvents
        {
            Status = 0, // Event
            VersionIndication = 1, // Event
            FeatureIndication = 2, // Event
            /// <summary>
            /// The gap at 3 is in the numbering itself. A received ID of 3 in this class has no
            /// name here.
            /// </summary>
            Disconnected = 4 // Event
        }
        public enum AttributeClientEvents
        {
            Indicated = 0,
            Procedure_Completed = 1, // Event
            Group_Found = 2, // Event
            Find_Information_Found = 4, // Event
            Attribute_Value = 5, // Event
            Read_Multiple_Response = 6 // Event
        }
        public enum SystemEvents
        {
            Boot = 0, // Event
            Endpoint_Watermark_Rx = 2, // Event
            Endpoint_Watermark_Tx = 3, // Event
            Script_Error = 4, // Event
            No_License_Key = 5, // Event
            Protocol_Error = 6 // Event
        }
        //------Helper Enumerations
        [System.Flags]
        public enum ConnectionStatusFlags : int
        {
            Connected = 0x01,   //Connection exists    
            Encrypted = 0x02,   //Connection is encrypted
            Completed = 0x04,   //Connection completed
            Parameters_Change = 0x08 // Connection parameters changed 
        }
        public enum GapDiscoverMode
        {
            Non_Discoverable = 0,
            Limited_Discoverable = 1,
            General_Discoverable = 2,
            Broadcast_Discoverable = 3,
            UserData_Discoverable = 4,
            Enhananced_Discoverable = 5
        }
        public enum GapConnectMode
        {
            Non_Connectable = 0,
            Directed_Connectable = 1,
            Undirected_Connectable = 2,
            Scannable_Non_Connectable = 3
        }
        public enum AdvertChannelMask
        {
            /// <summary>
            /// This is a bit mask of the three advertising channels 37, 38 and 39. 7 sets all three
            /// bits, 3 sets only the lower two and 4 sets only the third.
            /// </summary>
            Channels_All = 7,
            Channels_37_And_38 = 3,
            Channels_39 = 4            
        }
    }
}
