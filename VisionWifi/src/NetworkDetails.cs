/*
 * Holds the settings of one wireless network, filled in one of three ways. These are scan results
 * given as strings, a profile with credentials, certificate names and EAP indices, or just a name,
 * type, encryption and password. Each constructor first sets defaults, including -1 for Channel
 * and RSSI, then copies its arguments, and ParsedOk records whether that copy finished. Clone lets
 * WiFiSetup take its own copy of the selected network.
 */
namespace VisionWifi
{
    using System;
    using System.Security.Cryptography;
    using System.Windows.Forms;

    public class NetworkDetails : ICloneable
    {
        #region Fields -------------------------------------------------------------------------------------------
        private string _BSSID;
        private string _SSID;
        private int _Channel;
        private string _Type;
        private int _RSSI;
        private string _Encryption;
        private string _Username;
        private string _Password;
        private string _CACert;
        private string _ClientCert;
        private string _ClientKey;
        /// <summary>
        /// Raw certificate and key contents. They stay null until set through the properties,
        /// because the constructors never fill them.
        /// </summary>
        private byte[] _CACertBytes;
        private byte[] _ClientCertBytes;
        private byte[] _ClientKeyBytes;
        /// <summary>
        /// Indices of the EAP inner and outer methods. They are 0 unless the profile constructor
        /// sets them.
        /// </summary>
        private int _EAPInnerIndex;
        private int _EAPOuterIndex;
        /// <summary>
        /// False only when a constructor's try block throws. In the scan constructor, that happens
        /// when Channel or RSSI is not a valid integer.
        /// </summary>
        private bool _ParsedOk;
        #endregion Fields ----------------------------------------------------------------------------------------

        #region Properties ---------------------------------------------------------------------------------------
        public string BSSID
        {
            get
            {
                return _BSSID;
            }
            set
            {
                _BSSID = value;
            }
        }
        public string SSID
        {
            get
            {
                return _SSID;
            }
            set
            {
                _SSID = value;
            }
        }
        public int Channel
        {
            get
            {
                return _Channel;
            }
            set
            {
                _Channel = value;
            }
        }
        public string Type
        {
            get
            {
                return _Type;
            }
            set
            {
                _Type = value;
            }
        }
        public int RSSI
        {
            get
            {
                return _RSSI;
            }
            set
            {
                _RSSI = value;
            }
        }
        public string Encryption
        {
            get
            {
                return _Encryption;
            }
            set
            {
                _Encryption = value;
            }
        }
        public string Username
        {
            get
            {
                return _Username;
            }
            set
            {
                _Username = value;
            }
        }
        public string Password
        {
            get
            {
                return _Password;
            }
            set
            {
                _Password = value;
            }
        }
        public string CACert
        {
            get
            {
                return _CACert;
            }
            set
            {
                _CACert = value;
            }
        }

        public string ClientCert
        {
            get
            {
                return _ClientCert;
            }
            set
            {
                _ClientCert = value;
            }
        }

        public string ClientKey
        {
            get
            {
                return _ClientKey;
            }
            set
            {
                _ClientKey = value;
            }
        }

        public byte[] CACertBytes
        {
            get
            {
                return _CACertBytes;
            }
            set
            {
                _CACertBytes = value;
            }
        }

        public byte[] ClientCertBytes
        {
            get
            {
                return _ClientCertBytes;
            }
            set
            {
                _ClientCertBytes = value;
            }
        }

        public byte[] ClientKeyBytes
        {
            get
            {
                return _ClientKeyBytes;
            }
            set
            {
                _ClientKeyBytes = value;
            }
        }

        public int EAPInnerIndex
        {
            get
            {
                return _EAPInnerIndex;
            }
            set
            {
                _EAPInnerIndex = value;
            }
        }

        public int EAPOuterIndex
        {
            get
            {
                return _EAPOuterIndex;
            }
            set
            {
                _EAPOuterIndex = value;
            }
        }

        public bool ParsedOk
        {
            get
            {
                return _ParsedOk;
            }
            set
            {
                _ParsedOk = value;
            }
        }
        #endregion Properties ------------------------------------------------------------------------------------

        /// <summary>
        /// Profile constructor: takes every credential field as given, so a null argument replaces
        /// the empty default with null. BSSID, Channel and RSSI keep their defaults of empty and
        /// -1.
        /// </summary>
        public NetworkDetails(string SSID, string Type, string Encryption, string Username, string Password, string CACert, string ClientCert, string ClientKey, int EAPInnerIndex, int EAPOuterIndex)
        {
            _BSSID = "";
            _SSID = "";
            _Channel = -1;
            _Type = "";
            _RSSI = -1;
            _Encryption = "";
            _CACert = "";
            _ClientCert = "";
            _ClientKey = "";
            _Username = "";
            _Password = "";
            _CACertBytes = null;
            _ClientCertBytes = null;
            _ClientKeyBytes = null;
            _EAPOuterIndex = 0;
            _EAPInnerIndex = 0;
            try
            {
                _SSID = SSID;
                _Type = Type;
                _Encryption = Encryption;
                _Username = Username;
                _Password = Password;
                _CACert = CACert;
                _ClientCert = ClientCert;
                _ClientKey = ClientKey;
                _EAPOuterIndex = EAPOuterIndex;
                _EAPInnerIndex = EAPInnerIndex;
                _ParsedOk = true;
            }
            catch
            {
                _ParsedOk = false;
            }
        }

        /// <summary>
        /// Scan constructor: Channel and RSSI arrive as text and are parsed. Fields are assigned in
        /// order, so a failure keeps what came before: Channel "6" with RSSI "abc" leaves Channel
        /// 6, Type set, RSSI -1, Encryption empty and ParsedOk false.
        /// </summary>
        public NetworkDetails(string BSSID, string SSID, string Channel, string Type, string RSSI, string Encryption)
        {
            _BSSID = "";
            _SSID = "";
            _Channel = -1;
            _Type = "";
            _RSSI = -1;
            _Encryption = "";
            // Password is the only credential field given a default here. Username, the
            // certificate names and the key stay null, and the EAP indices stay 0.
            _Password = "";
            try
            {
                _BSSID = BSSID;
                _SSID = SSID;
                _Channel = int.Parse(Channel);
                _Type = Type;
                _RSSI = int.Parse(RSSI);
                _Encryption = Encryption;
                _ParsedOk = true;
            }
            catch
            {
                _ParsedOk = false;
            }
        }

        /// <summary>
        /// Sets only the name, type, encryption and password. BSSID is empty, Channel and RSSI are
        /// -1, the other credential and certificate fields stay null, and the EAP indices stay 0.
        /// </summary>
        public NetworkDetails(string SSID, string Type, string Encryption, string Password)
        {
            _BSSID = "";
            _SSID = "";
            _Channel = -1;
            _Type = "";
            _RSSI = -1;
            _Encryption = "";
            _Password = "";
            try
            {
                _SSID = SSID;
                _Type = Type;
                _Encryption = Encryption;
                _Password = Password;
                _ParsedOk = true;
            }
            catch
            {
                _ParsedOk = false;
            }
        }

        #region ICloneable Interface
        /// <summary>
        /// MemberwiseClone already copies every field, so the assignments that follow write the
        /// same values again. Strings are immutable, but the three byte arrays end up shared, so
        /// changing bytes in one object's array also changes them in the other.
        /// </summary>
        public object Clone()
        {
            NetworkDetails NewObj = (NetworkDetails)this.MemberwiseClone();
            NewObj.BSSID = BSSID;
            NewObj.SSID = SSID;
            NewObj.Channel = Channel;
            NewObj.Type = Type;
            NewObj.RSSI = RSSI;
            NewObj.Encryption = Encryption;
            NewObj.Password = Password;
            NewObj.CACert = CACert;
            NewObj.ClientCert = ClientCert;
            NewObj.ClientKey = ClientKey;
            NewObj.CACertBytes = CACertBytes;
            NewObj.ClientCertBytes = ClientCertBytes;
            NewObj.ClientKeyBytes = ClientKeyBytes;
            NewObj.ParsedOk = ParsedOk;
            return NewObj;
        }
        #endregion
    }
}
