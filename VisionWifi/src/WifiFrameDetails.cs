/*
 * Holds one received data frame with the sender's CID, port and IP address, all set once by the
 * constructor and exposed read-only.
 */
using System;

namespace VisionWifi
{
    public class WifiFrameDetails
    {
        private String _Cid;
        private String _Port;
        private String _IpAddress;
        /// <summary>
        /// The constructor stores the caller's array itself, so later changes to its contents show
        /// through Data.
        /// </summary>
        private Byte[] _Data;

        public WifiFrameDetails(String Cid, String Port, String IpAddress, Byte[] Data)
        {
            _Cid = Cid;
            _Port = Port;
            _IpAddress = IpAddress;
            _Data = Data;
        }

        public String Cid
        {
            get
            {
                return _Cid;
            }
        }

        public String Port
        {
            get
            {
                return _Port;
            }
        }

        public String IpAddress
        {
            get
            {
                return _IpAddress;
            }
        }
        public Byte[] Data
        {
            get
            {
                return _Data;
            }
        }
    }
}
