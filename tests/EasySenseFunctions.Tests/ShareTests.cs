using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using EasySense_Software;
using JalreNex;
using TestSupport;
using Xunit;

namespace EasySenseFunctions.Tests
{
    /// <summary>E20 through the program's own classes: the PC advertiser of a shared logger and
    /// the frames SSServer and SSClient exchange.</summary>
    [Collection("EasySense statics")]      // DS, MT and AppConfig are static: one test at a time
    public class ShareTests
    {
        static byte[] Ask(UdpClient udp, string strRequest)
        {
            byte[] ab = Encoding.ASCII.GetBytes(strRequest);
            udp.Send(ab, ab.Length, new IPEndPoint(IPAddress.Loopback, 8888));
            IPEndPoint ipe = new IPEndPoint(IPAddress.Any, 0);
            return udp.Receive(ref ipe);
        }

        // E20: a computer sharing its logger answers "MIRORIA0" with its address and share name
        // and "MIRORIA2" with its TCP port 9000 and mode '0' (another PC, so the asker views)
        [Fact]
        public void SharingComputerAnswersDiscovery()
        {
            // the shipped AppConfig.txt binds 127.0.0.1 (read once a run, perhaps by a MainFrame already)
            if (ApplicationConfigStrings.Get("ShareLocalAddress") == null)
                ApplicationConfigStrings.ReadInValues(Path.Combine(Run.Folder, "objects", "AppConfig.txt"));
            Assert.Equal("127.0.0.1", ApplicationConfigStrings.Get("ShareLocalAddress"));
            SSLocalLoggerRedirect.Start("Lab logger");
            try
            {
                using (UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0.2"), 0)))
                {
                    udp.Client.ReceiveTimeout = 3000;
                    Assert.Equal("DHG1\0" + "0\0" + "127.0.0.1\0Lab logger\0" + (char)32 + (char)16, Encoding.ASCII.GetString(Ask(udp, "MIRORIA0")));
                    Assert.Equal("DHG3\0" + "127.0.0.1\0" + "9000\0" + "0", Encoding.ASCII.GetString(Ask(udp, "MIRORIA2")));
                    // anything else gets no answer
                    byte[] ab = Encoding.ASCII.GetBytes("MIRO");
                    udp.Send(ab, ab.Length, new IPEndPoint(IPAddress.Loopback, 8888));
                    udp.Client.ReceiveTimeout = 600;
                    IPEndPoint ipe = new IPEndPoint(IPAddress.Any, 0);
                    Assert.Throws<SocketException>(() => udp.Receive(ref ipe));
                }
            }
            finally
            {
                SSLocalLoggerRedirect.Stop();
            }
        }

        // frames: 8-byte big-endian length, acknowledgement flag, message code, then the payload;
        // strings are UTF-16 big-endian after a length byte
        [Fact]
        public void FramesCarryTheirMessages()
        {
            byte[] ab = SSSerialise.SeFileName("Tëst.ssl");
            Assert.Equal(11 + 16, ab.Length);
            Assert.Equal(new byte[] { 0, 0, 0, 0, 0, 0, 0, 27, 1, (byte)SSSerialise.SSMessages.Filename, 8 }, Sub(ab, 0, 11));
            Assert.Equal(Encoding.BigEndianUnicode.GetBytes("Tëst.ssl"), Sub(ab, 11, 16));
            string str;
            SSSerialise.DeFileName(ab, out str);
            Assert.Equal("Tëst.ssl", str);

            SSSerialise.NewMode nMode;
            SSSerialise.DeNewMode(SSSerialise.SeNewMode(SSSerialise.NewMode.Pictogram), out nMode);
            Assert.Equal(SSSerialise.NewMode.Pictogram, nMode);
            int nLevel;
            SSSerialise.DeLevel(SSSerialise.SeLevel(2), out nLevel);
            Assert.Equal(2, nLevel);
        }

        static byte[] Sub(byte[] ab, int n, int nLen)
        {
            byte[] abOut = new byte[nLen];
            Array.Copy(ab, n, abOut, 0, nLen);
            return abOut;
        }
    }
}
