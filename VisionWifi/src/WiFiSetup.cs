/*
 * Holds a Wi-Fi setup: the network the user picked and its password, a logger name, and the access
 * point address, channel and security index. It also holds the EAP types, certificate paths and
 * user name for networks that use EAP. The constructor gives every field a starting value. Clone
 * produces a copy whose selected network is a separate NetworkDetails object, so edits to the
 * copy's network leave the original alone.
 */
namespace VisionWifi
{
    using System;
    using System.Security.Cryptography;
    using System.Windows.Forms;

    public class WiFiSetup : ICloneable
    {
        #region Fields -------------------------------------------------------------------------------------------

        /// <summary>
        /// Index of the network chosen last; it starts at 0.
        /// </summary>
        private int _LastNetworkIndex;
        /// <summary>
        /// Null until a network is chosen, and Clone checks for that before cloning it.
        /// </summary>
        private NetworkDetails _SelectedNetworkDetails;
        private string _SelectedNetworkPassword;
        private string _LoggerName;

        private string _ApIpAddress;
        private uint _ApChannel;
        private uint _ApSecurityIndex;

        private Constants.EAPInnerType _EapInnerType;
        private Constants.EAPOuterType _EapOuterType;
        private string _CACertPath;
        private string _ClientCertPath;
        private string _ClientKeyPath;
        private string _EapUserName;
        #endregion Fields ----------------------------------------------------------------------------------------

        #region Properties ---------------------------------------------------------------------------------------
        public int LastNetworkIndex
        {
            get
            {
                return _LastNetworkIndex;
            }
            set
            {
                _LastNetworkIndex = value;
            }
        }
        public NetworkDetails SelectedNetworkDetails
        {
            get
            {
                return _SelectedNetworkDetails;
            }
            set
            {
                _SelectedNetworkDetails = value;
            }
        }
        public string SelectedNetworkPassword
        {
            get
            {
                return _SelectedNetworkPassword;
            }
            set
            {
                _SelectedNetworkPassword = value;
            }
        }
        public string LoggerName
        {
            get
            {
                return _LoggerName;
            }
            set
            {
                _LoggerName = value;
            }
        }
        public string ApIpAddress
        {
            get
            {
                return _ApIpAddress;
            }
            set
            {
                _ApIpAddress = value;
            }
        }
        public uint ApChannel
        {
            get
            {
                return _ApChannel;
            }
            set
            {
                _ApChannel = value;
            }
        }
        public uint ApSecurityIndex
        {
            get
            {
                return _ApSecurityIndex;
            }
            set
            {
                _ApSecurityIndex = value;
            }
        }

        public Constants.EAPInnerType EAPInnerType
        {
            get
            {
                return _EapInnerType;
            }
            set
            {
                _EapInnerType = value;
            }
        }

        public Constants.EAPOuterType EAPOuterType
        {
            get
            {
                return _EapOuterType;
            }
            set
            {
                _EapOuterType = value;
            }
        }

        public string CACertPath
        {
            get
            {
                return _CACertPath;
            }
            set
            {
                _CACertPath = value;
            }
        }

        public string ClientCertPath
        {
            get
            {
                return _ClientCertPath;
            }
            set
            {
                _ClientCertPath = value;
            }
        }

        public string ClientKeyPath
        {
            get
            {
                return _ClientKeyPath;
            }
            set
            {
                _ClientKeyPath = value;
            }
        }

        public string EapUserName
        {
            get
            {
                return _EapUserName;
            }
            set
            {
                _EapUserName = value;
            }
        }


        #endregion Properties ------------------------------------------------------------------------------------

        #region Constructors -------------------------------------------------------------------------------------
        public WiFiSetup()
        {
            _LastNetworkIndex = 0;
            _SelectedNetworkDetails = null;
            _SelectedNetworkPassword = "";
            _LoggerName = "VISION";

            // Access point starting values, used until the caller sets its own.
            _ApIpAddress = "192.168.0.1";
            _ApChannel = 1;
            _ApSecurityIndex = 4;

            // Both EAP stages start at NONE and every certificate path starts empty, so no EAP
            // method is set on a new setup.
            _EapInnerType = Constants.EAPInnerType.NONE;
            _EapOuterType = Constants.EAPOuterType.NONE;
            _CACertPath = "";
            _ClientCertPath = "";
            _ClientKeyPath = "";
            _EapUserName = "";
        }
        #endregion Constructors ----------------------------------------------------------------------------------

        #region ICloneable Interface
        public object Clone()
        {
            // MemberwiseClone copies all fields, including the EAP, certificate and security
            // settings, which the lines below do not repeat. Only SelectedNetworkDetails is then
            // replaced by its own Clone, so the two setups do not share one network object. A null
            // selection stays null.
            WiFiSetup NewObj = (WiFiSetup)this.MemberwiseClone();
            NewObj.LastNetworkIndex = LastNetworkIndex;
            NewObj.SelectedNetworkDetails = SelectedNetworkDetails == null ? null : (NetworkDetails)SelectedNetworkDetails.Clone();
            NewObj.SelectedNetworkPassword = SelectedNetworkPassword;
            NewObj.LoggerName = LoggerName;
            NewObj.ApIpAddress = ApIpAddress;
            NewObj.ApChannel = ApChannel;
            return NewObj;
        }
        #endregion
    }
}
