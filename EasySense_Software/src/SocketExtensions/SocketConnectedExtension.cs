using System.Net.Sockets;
using System.Net;       // For IPEndPoint
using System.Diagnostics;       // For Debug

/*
 * This object is to extend the functionality of the .NET object for TcpClient, Client (type implied).
 */
namespace EasySense_Software.SocketExtensions
{
    /// <summary>
    /// This class will determine whether the socket can be connected to, i.e. the remote end is listening.
    /// 
    /// http://stackoverflow.com/questions/3521471/check-if-socket-is-connected-in-c-sharp
    /// </summary>
    public static class SocketConnectedExtension
    {
        public static bool IsSocketConnected(this Socket TheSocket)
        {
            try 
            {
                 // A readable socket with no bytes waiting means the far end closed the
                 // connection. A socket that throws is treated as disconnected.
                 return !(TheSocket.Poll(1, SelectMode.SelectRead) && TheSocket.Available == 0);
            }
            catch 
            {
                return false;
            }
        }
    }
}
