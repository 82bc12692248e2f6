/*
 * Read-only data for one TCP connection event: a local port number and host address, plus the
 * client's address, CID and port. Values are set once by the constructor; the client port is kept
 * as a string while the local port is an Int32.
 */
using System;

namespace VisionWifi
{
    public class TcpEventArgs : EventArgs
    {
        private Int32 _PortNumber;
        private String _HostAddress;
        private String _ClientCid;
        private String _ClientPort;
        private String _ClientAddress;

        public Int32 PortNumber
        {
            get
            {
                return _PortNumber;
            }
        }
        public String HostAddress
        {
            get
            {
                return _HostAddress;
            }
        }
        public String ClientCid
        {
            get
            {
                return _ClientCid;
            }
        }

        public String ClientPort
        {
            get
            {
                return _ClientPort;
            }
        }

        public String ClientAddress
        {
            get
            {
                return _ClientAddress;
            }
        }



        /// <summary>
        /// The client address comes before the CID in this parameter list, so positional arguments
        /// must follow this order rather than the property order.
        /// </summary>
        public TcpEventArgs(Int32 Port, String HostAddress, String ClientAddress, String ClientCid, String ClientPort)
        {
            _PortNumber = Port;
            _HostAddress = HostAddress;
            _ClientAddress = ClientAddress;
            _ClientCid = ClientCid;
            _ClientPort = ClientPort;
        }
    }
}
