/*
 * Runs a TCP server on port 9000 that pushes byte notifications to connected clients and drops
 * clients that fail to take or answer them. A background thread started by Start polls the
 * listener. It wraps each accepted client in a ServerConnections record, queues it under a lock in
 * a pending list, and asks the parent form through BeginInvoke to handle new clients. The caller
 * then moves pending clients into the active list with FlagNewClientsStart, can address only those
 * clients with NotifyNewClients, and clears their new flag with FlagNewClientsFinished.
 * NotifyClients addresses every active client, and only the pending list is guarded by the lock.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace EasySense_Software
{
	public static class SSServer
	{
		#region Private Fields

        /// <summary>
        /// Created once in the static constructor and reused; each Start and Stop of the server
        /// starts and stops it on the listening thread.
        /// </summary>
        private static TcpListener m_tcpListener;
        /// <summary>
        /// Polling thread that runs ListenForClients; Stop joins it before it closes any
        /// connection.
        /// </summary>
        private static Thread m_threadListen;
        /// <summary>
        /// Set by Stop to end the polling loop, which checks it about every 500 ms, so Stop can
        /// wait roughly that long in Join.
        /// </summary>
        private static bool m_bQuitListener;

        /// <summary>
        /// Active clients addressed by the notify methods; this list is not guarded by the lock.
        /// </summary>
        private static List<ServerConnections> m_listServerConnections;
        /// <summary>
        /// Clients accepted by the listening thread and not yet moved to the active list; this list
        /// is shared between threads.
        /// </summary>
        private static List<ServerConnections> m_listNewServerConnections;
        /// <summary>
        /// Guards m_listNewServerConnections between the listening thread and FlagNewClientsStart.
        /// </summary>
        private static readonly object m_lockNewServerConnections;

        /// <summary>
        /// True from Start until Stop finishes; a Stop while it is false returns at once.
        /// </summary>
        private static bool m_bServerStarted;

        /// <summary>
        /// Form that receives the new-client callback; it must be set with SetParent before any
        /// client connects, because the listening thread dereferences it.
        /// </summary>
        private static MainFrame m_Parent;

        /// <summary>
        /// Per-client record holding the socket, its stream and the flags for the notification
        /// round in progress. m_bSent and m_bReceived are reset at the start of each round and
        /// decide which clients are removed at its end.
        /// </summary>
        internal class ServerConnections
        {
            public TcpClient m_tcpClient;
            public NetworkStream m_nws;
            public IAsyncResult m_iar;
            public bool m_bSent;
            public bool m_bReceived;
            public bool m_bNewConnection;

            public TimeSpan m_tsSW_RoutineStart;
            public TimeSpan m_tsSW_SendStart;
            public TimeSpan m_tsSW_SendStop;
            public TimeSpan m_tsSW_ReceiveStart;
            public TimeSpan m_tsSW_ReceiveStop;
            public TimeSpan m_tsSW_RoutineEnd;

            public ServerConnections()
            {
                m_tcpClient = null;
                m_nws = null;
                m_bSent = false;
                m_bReceived = false;
                // Every record starts flagged new, so NotifyNewClients reaches it until
                // FlagNewClientsFinished runs.
                m_bNewConnection = true;
            }
        }


		#endregion

        #region Constructor
        /// <summary>
        /// initialise class
        /// </summary>
        static SSServer()
        {
            // Listens on every local IPv4 interface at port 9000; the socket is not bound until
            // ListenForClients calls Start.
            m_tcpListener = new TcpListener(IPAddress.Any, 9000);
            m_listServerConnections = new List<ServerConnections>();
            m_listNewServerConnections = new List<ServerConnections>();
            m_lockNewServerConnections = new object();
            m_bServerStarted = false;
        }
        #endregion


        #region Public Methods
        public static void SetParent(MainFrame parent)
        {
            m_Parent = parent;
        }

        /// <summary>
        /// Starts only the polling thread; the listener itself is started on that thread.
        /// </summary>
        public static void Start()
        {
            m_bQuitListener = false;
            
            m_threadListen = new Thread(new ThreadStart(ListenForClients));
            m_threadListen.Start();

            m_bServerStarted = true;            
        }

        public static void Stop()
        {
            if (!m_bServerStarted)
            {
                return;
            }

            // The flag is set before Join so the loop exits at its next check; Join then returns
            // only after the listener has stopped, before any client is closed.
            m_bQuitListener = true;
            m_threadListen.Join();

            // Both active and still-pending clients have their stream and then their socket
            // closed, and both lists are emptied, so a later Start begins with no clients.
            foreach (ServerConnections scon in m_listServerConnections)
            {
                scon.m_nws.Close();
                scon.m_tcpClient.Close();
            }
            m_listServerConnections.Clear();

            foreach (ServerConnections scon in m_listNewServerConnections)
            {
                scon.m_nws.Close();
                scon.m_tcpClient.Close();
            }
            m_listNewServerConnections.Clear();

            m_bServerStarted = false;
        }

        public static bool ServerStarted
        {
            get
            {
                return m_bServerStarted;
            }
        }

        #endregion


        #region Private Methods
        /// <summary>
        /// Calls AcceptTcpClient only while Pending reports a waiting connection, so the loop never
        /// blocks and can see m_bQuitListener. Each pass accepts every waiting client, notifies the
        /// parent once for the whole batch and then sleeps 500 ms.
        /// </summary>
        private static void ListenForClients()
        {
            m_tcpListener.Start();

            bool bClientsAdded;
            TcpClient newClient;
            ServerConnections sc;

            while (!m_bQuitListener)
            {
                bClientsAdded = false;
                while (m_tcpListener.Pending())
                {
                    newClient = m_tcpListener.AcceptTcpClient();

                    sc = new ServerConnections();
                    sc.m_tcpClient = newClient;
                    sc.m_nws = newClient.GetStream();

                    // The lock is held only for the Add, so FlagNewClientsStart sees each record
                    // either fully added or not at all.
                    lock (m_lockNewServerConnections)
                    {
                        m_listNewServerConnections.Add(sc);
                    }

                    bClientsAdded = true;
                }

                if (bClientsAdded)
                {
                    // BeginInvoke posts the delegate to the form's thread without waiting, so the
                    // listening loop does not block on the UI; one call covers every client
                    // accepted in this pass.
                    m_Parent.BeginInvoke((System.Delegate)m_Parent.m_DoSSServer_NewClient);
                }
                
                Thread.Sleep(500);
            }

            // The listener is stopped here after the loop ends, so Stop's Join returns only once
            // no more connections are accepted.
            m_tcpListener.Stop();
        }

        public enum ToClients
        {
            All,
            New
        }

        /// <summary>
        /// Writes the notification to every connected active client and, when byte 8 is non-zero,
        /// waits for a 4-byte reply from each client it reached. A client whose write failed, or
        /// that gave no reply when one was expected, is closed and removed. The array must hold at
        /// least nine bytes, and the method returns at once when there are no active clients.
        /// </summary>
        public static void NotifyClients(byte[] abNotification)
        {
            if (m_listServerConnections.Count == 0)
            {
                return;
            }

            // Replies are read into this buffer only to consume them; the code records that a
            // reply arrived and does not use its content.
            byte[] b4 = new byte[4];

            // should expect a response if its read command
            bool bExpectResponse = false;
            if (abNotification[8] != 0)
            {
                bExpectResponse = true;
            }
            
            // Flags are reset on all clients first, so a send or reply from an earlier round
            // cannot count in this one.
            foreach (ServerConnections scon in m_listServerConnections)
            {
                scon.m_bSent = false;
                scon.m_bReceived = false;
            }            

            int nNumClients = 0;
            // Disconnected clients and clients whose write throws IOException keep m_bSent false
            // and are removed below.
            foreach (ServerConnections scon in m_listServerConnections)
            {
                if (scon.m_tcpClient.Connected)
                {
                    try
                    {
                        scon.m_nws.Write(abNotification, 0, abNotification.Length);
                        scon.m_bSent = true;
                        nNumClients++;
                    }
                    catch (System.IO.IOException)
                    {
                    }
                }
            }

            if (nNumClients != 0 && bExpectResponse)
            {
                // receive one by one
                int nNumClientsResponded = 0;

                int nStep = 0;

                // nStep counts only the passes in which no client replied, and each such pass
                // sleeps 10 ms. After 300 silent passes, about 3 seconds, the loop ends even if
                // some clients never answered. Passes in which a client replied neither sleep nor
                // count.
                while (nStep < 300 && nNumClientsResponded < nNumClients)
                {
                    bool bNoneReplied = true;
                    foreach (ServerConnections scon in m_listServerConnections)
                    {
                        if (scon.m_bSent && !scon.m_bReceived)
                        {
                            // Reading only once 4 bytes are available keeps Read from blocking on
                            // a client that has not replied yet.
                            if (scon.m_tcpClient.Available >= 4)
                            {
                                if (scon.m_tcpClient.Connected)
                                {
                                    try
                                    {
                                        scon.m_nws.Read(b4, 0, 4);
                                        scon.m_bReceived = true;

                                        nNumClientsResponded++;
                                        bNoneReplied = false;
                                    }
                                    catch (System.IO.IOException)
                                    {
                                    }                                
                                }
                            }
                        }
                    }

                    if (bNoneReplied)
                    {
                        nStep ++;

                        Thread.Sleep(10);
                    }

                }
            }
                

            // remove those clients that didnt reply
            List<ServerConnections> lstRemove = new List<ServerConnections>();

            // When a reply is expected a client must have answered to stay; otherwise a successful
            // write is enough. For example, if client A replies to a read command, B stays silent
            // and C is disconnected, then B and C are removed.
            foreach (ServerConnections scon in m_listServerConnections)
            {
                if (bExpectResponse)
                {
                    if (!scon.m_bReceived)
                    {
                        lstRemove.Add(scon);
                    }
                }
                else
                {
                    if (!scon.m_bSent)
                    {
                        lstRemove.Add(scon);
                    }
                }
            }
            // Removal goes through a separate list because removing from m_listServerConnections
            // inside its own foreach would throw.
            foreach (ServerConnections scon in lstRemove)
            {
                scon.m_nws.Close();
                scon.m_tcpClient.Close();

                m_listServerConnections.Remove(scon);
            }                

        }


        /// <summary>
        /// Follows the same send, wait and remove steps as NotifyClients, limited to active clients
        /// still flagged new, and byte 8 must again exist. It has no early return, but with no new
        /// clients nothing is sent and nothing is removed.
        /// </summary>
        public static void NotifyNewClients(byte[] abNotification)
        {
            byte[] b4 = new byte[4];

            // should expect a response if its read command
            bool bExpectResponse = false;
            if (abNotification[8] != 0)
            {
                bExpectResponse = true;
            }
            
            // Resets flags only on new clients: only they are sent this notification.
            foreach (ServerConnections scon in m_listServerConnections)
            {
                if (scon.m_bNewConnection)
                {
                    scon.m_bSent = false;
                    scon.m_bReceived = false;
                }
            }            

            int nNumClients = 0;
            foreach (ServerConnections scon in m_listServerConnections)
            {
                if (scon.m_bNewConnection)
                {
                    if (scon.m_tcpClient.Connected)
                    {
                        try
                        {
                            scon.m_nws.Write(abNotification, 0, abNotification.Length);
                            scon.m_bSent = true;
                            nNumClients++;
                        }
                        catch (System.IO.IOException)
                        {
                        }
                    }
                }
            }

            if (nNumClients != 0 && bExpectResponse)
            {
                // receive one by one
                int nNumClientsResponded = 0;

                int nStep = 0;

                // Same wait as in NotifyClients: at most 300 passes without a reply, each followed
                // by a 10 ms sleep.
                while (nStep < 300 && nNumClientsResponded < nNumClients)
                {
                    bool bNoneReplied = true;
                    foreach (ServerConnections scon in m_listServerConnections)
                    {
                        if (scon.m_bNewConnection)
                        {
                            if (scon.m_bSent && !scon.m_bReceived)
                            {
                                if (scon.m_tcpClient.Available >= 4)
                                {
                                    if (scon.m_tcpClient.Connected)
                                    {
                                        try
                                        {
                                            scon.m_nws.Read(b4, 0, 4);
                                            scon.m_bReceived = true;

                                            nNumClientsResponded++;
                                            bNoneReplied = false;
                                        }
                                        catch (System.IO.IOException)
                                        {
                                        }                                    
                                    }
                                }
                            }
                        }
                    }

                    if (bNoneReplied)
                    {
                        nStep ++;

                        Thread.Sleep(10);
                    }

                }
            }
                

            // remove those clients that didnt reply
            List<ServerConnections> lstRemove = new List<ServerConnections>();

            // Only the new clients were sent this notification: established ones keep the flags of
            // the last notify to all (unanswered when that asked for no answer) and are not judged here.
            foreach (ServerConnections scon in m_listServerConnections)
            {
                if (!scon.m_bNewConnection)
                    continue;
                if (bExpectResponse)
                {
                    if (!scon.m_bReceived)
                    {
                        lstRemove.Add(scon);
                    }
                }
                else
                {
                    if (!scon.m_bSent)
                    {
                        lstRemove.Add(scon);
                    }
                }
            }
            foreach (ServerConnections scon in lstRemove)
            {
                scon.m_nws.Close();
                scon.m_tcpClient.Close();

                m_listServerConnections.Remove(scon);
            }                

        }

        /// <summary>
        /// Moves every pending client into the active list under the lock; clients accepted after
        /// the lock is taken wait for the next call. Their m_bNewConnection is still true, and
        /// NotifyNewClients selects on that flag.
        /// </summary>
        public static void FlagNewClientsStart()
        {
            lock (m_lockNewServerConnections)
            {
                foreach (ServerConnections scon in m_listNewServerConnections)
                {
                    m_listServerConnections.Add(scon);
                }

                m_listNewServerConnections.Clear();
            }
        }


        /// <summary>
        /// Clears the new flag on every active client, so NotifyNewClients skips them until more
        /// clients come in through FlagNewClientsStart.
        /// </summary>
        public static void FlagNewClientsFinished()
        {
            foreach(ServerConnections scon in m_listServerConnections)
            {
                scon.m_bNewConnection = false;
            }
        }


		#endregion
	}
}
