/*
 * Tracks up to eight TCP client connections in parallel arrays indexed by slot. Each slot has a
 * fixed port of 8000 plus its index, along with a server CID, client CID, address and mode. A slot
 * is free when both its client CID and address are null: Add fills the first free slot, and Remove
 * or Reset set the slot back to null and NONE. The first client added while no slot is CONTROLLER
 * becomes the controller and later ones become viewers; removing the controller does not promote a
 * viewer. Lookups compare strings by value and return "" or "-1" when nothing matches.
 */
using System;
using System.Collections;

namespace VisionWifi
{
    /// <summary>
    /// This class keeps track of all TCP connections
    /// THIS IS TCP ONLY
    /// </summary>
    public class TcpConnections
    {
        /// <summary>
        /// Sizes every array and bounds every slot loop.
        /// </summary>
        private const Int32 MAX_CONNECTIONS = 8;
        private const Int32 BASE_PORT = 8000;
        private String[] _ClientCid;
        private String[] _ServerCid;
        private String[] _ClientAddress;
        /// <summary>
        /// Set once in the constructor and never cleared, so slot 3 always maps to port 8003.
        /// </summary>
        private Int32[] _Port;
        private Wifi.ClientModeType[] _ClientMode;
        /// <summary>
        /// Count of occupied slots: Add increments it, Remove decrements it, Reset zeroes it.
        /// </summary>
        private Int32 _Connections;

        public TcpConnections()
        {
            _ClientCid = new String[TcpConnections.MAX_CONNECTIONS];
            _ServerCid = new String[TcpConnections.MAX_CONNECTIONS];
            _ClientAddress = new String[TcpConnections.MAX_CONNECTIONS];
            _Port = new Int32[TcpConnections.MAX_CONNECTIONS];
            _ClientMode = new Wifi.ClientModeType[TcpConnections.MAX_CONNECTIONS];
            for (Int32 x = 0; x < TcpConnections.MAX_CONNECTIONS; x++)
            {
                _Port[x] = TcpConnections.BASE_PORT + x;
                _ClientMode[x] = Wifi.ClientModeType.NONE;
            }
            _Connections = 0;

        }

        public Int32 Connections
        {
            get
            {
                return _Connections;
            }
        }
        /// <summary>
        /// Returns the internal array itself, with nulls for free slots, so writing into it changes
        /// this object's state.
        /// </summary>
        public String[] ClientCids
        {
            get
            {
                return _ClientCid;
            }
        }

        /// <summary>
        /// Gives the port of the first free slot, e.g. 8002 when slots 0 and 1 are taken, or -1
        /// when all are full; the slot is not reserved.
        /// </summary>
        public Int32 GetNextFreePort()
        {
            Int32 Index = FindNextIndex();
            if (Index == -1) return -1;
            return _Port[Index];
        }

        public void Add(String ServerCid, String ClientCid, String IpAddress)
        {

            if (_Connections >= TcpConnections.MAX_CONNECTIONS) return;

            // A client whose CID or address matches any slot is rejected silently.
            for (Int32 i = 0; i < TcpConnections.MAX_CONNECTIONS; i++)
            {
                if (_ClientCid[i] == ClientCid || _ClientAddress[i] == IpAddress)
                    return;
            }

            Wifi.ClientModeType ClientMode;
            // Becomes controller only while no slot holds CONTROLLER, so at most one controller is
            // assigned through Add.
            if (FindController() == -1)
                ClientMode = Wifi.ClientModeType.CONTROLLER;
            else
                ClientMode = Wifi.ClientModeType.VIEWER;

            Int32 Index = FindNextIndex();
            if (Index == -1) return;

            this._ServerCid[Index] = ServerCid;
            this._ClientCid[Index] = ClientCid;
            this._ClientAddress[Index] = IpAddress;
            this._ClientMode[Index] = ClientMode;
            _Connections++;
        }

        /// <summary>
        /// Returns the lowest slot whose client CID and address are both null, or -1.
        /// </summary>
        private Int32 FindNextIndex()
        {
            for (int i = 0; i < MAX_CONNECTIONS; i++)
            {
                if (this._ClientCid[i] == null && this._ClientAddress[i] == null)
                    return i;
            }
            return -1;
        }

        public String GetControllerCID()
        {
            // Returns an empty string when no controller is connected.
            Int32 Index = FindController();

            if (Index == -1) return "";
            return this._ClientCid[Index];
        }

        /// <summary>
        /// Returns "" when no controller is connected.
        /// </summary>
        public String GetControllerIp()
        {
            Int32 Index = FindController();

            if (Index == -1) return "";
            return this._ClientAddress[Index];

        }

        /// <summary>
        /// Returns the client CIDs of occupied non-controller slots in slot order, or an empty
        /// array.
        /// </summary>
        public String[] GetViewerCIDS()
        {

            Int32 Index = FindController();

            // MAX_CONNECTIONS matches no slot, so with no controller no slot is skipped.
            if (Index == -1) Index = MAX_CONNECTIONS;

            ArrayList AL = new ArrayList();

            for (int i = 0; i < MAX_CONNECTIONS; i++)
            {
                if (i == Index) continue;
                if (this._ClientCid[i] != null)
                {
                    AL.Add(this._ClientCid[i]);
                }
            }

            // Passing the element type makes ToArray build a String[], which the cast needs.
            return (String[])AL.ToArray(typeof(string));
        }

        /// <summary>
        /// True when any slot holds the CONTROLLER mode.
        /// </summary>
        public Boolean ServerHasController
        {
            get
            {
                if (FindController() == -1) return false;

                return true;

            }
        }
        /// <summary>
        /// Returns the Index of the Controller connection or -1 if not existing
        /// </summary>
        /// <returns></returns>
        private Int32 FindController()
        {
            for (Int32 i = 0; i < MAX_CONNECTIONS; i++)
            {
                if (_ClientMode[i] == Wifi.ClientModeType.CONTROLLER)
                    return i;
            }
            return -1;
        }


        /// <summary>
        /// A CID match is tried across all slots before an address match, and only the first
        /// matching slot is cleared; nothing happens when the count is already zero.
        /// </summary>
        public void Remove(String CidOrIpAddress)
        {
            if (_Connections <= 0) return;

            for (Int32 i = 0; i < MAX_CONNECTIONS; i++)
            {
                if (_ClientCid[i] == CidOrIpAddress)
                {
                    this._ServerCid[i] = null;
                    this._ClientCid[i] = null;
                    this._ClientAddress[i] = null;
                    this._ClientMode[i] = Wifi.ClientModeType.NONE;
                    _Connections--;
                    return;
                }
            }

            for (Int32 i = 0; i < MAX_CONNECTIONS; i++)
            {
                if (_ClientAddress[i] == CidOrIpAddress)
                {
                    this._ServerCid[i] = null;
                    this._ClientCid[i] = null;
                    this._ClientAddress[i] = null;
                    this._ClientMode[i] = Wifi.ClientModeType.NONE;
                    _Connections--;
                    return;
                }
            }

        }

        /// <summary>
        /// Returns "" when no slot has this CID.
        /// </summary>
        public String GetClientIpFromCid(String Cid)
        {
            for (Int32 i = 0; i < MAX_CONNECTIONS; i++)
            {
                if (_ClientCid[i] == Cid)
                    return _ClientAddress[i];
            }
            return "";
        }
        /// <summary>
        /// Returns "" when no slot has this address.
        /// </summary>
        public String GetClientCidFromIp(String IpAddress)
        {
            for (Int32 i = 0; i < MAX_CONNECTIONS; i++)
            {
                if (_ClientAddress[i] == IpAddress)
                    return _ClientCid[i];
            }
            return "";
        }
        /// <summary>
        /// Returns "-1" when no slot has this CID, unlike the "" used by the other lookups.
        /// </summary>
        public String GetServerCidForClientCid(String ClientCid)
        {
            String Cid = "-1";

            for (Int32 i = 0; i < MAX_CONNECTIONS; i++)
            {
                if (_ClientCid[i] == ClientCid)
                {
                    Cid = _ServerCid[i];
                    return Cid;
                }
            }

            return Cid;
        }
        /// <summary>
        /// Empties every slot and zeroes the count; ports stay as assigned.
        /// </summary>
        public void Reset()
        {
            for (Int32 i = 0; i < MAX_CONNECTIONS; i++)
            {
                this._ServerCid[i] = null;
                this._ClientCid[i] = null;
                this._ClientAddress[i] = null;
                this._ClientMode[i] = Wifi.ClientModeType.NONE;
            }
            _Connections = 0;
        }

        /// <summary>
        /// Matches on address only, not on CID.
        /// </summary>
        public Boolean DoesClientExist(String IpAddress)
        {
            for (Int32 i = 0; i < MAX_CONNECTIONS; i++)
            {
                if (_ClientAddress[i] == IpAddress)
                    return true;
            }
            return false;
        }

    }
}
