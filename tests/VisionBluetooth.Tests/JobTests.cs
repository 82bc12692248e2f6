using System;
using System.IO;
using System.Linq;
using System.Text;
using TestSupport;
using Xunit;

namespace VisionBluetooth.Tests
{
    public class JobTests
    {
        static readonly byte[] SACK = { 0x53, 0x41, 0x43, 0x4B, 0x22 };

        static bool Contains(byte[] data, byte[] part)
        {
            for (int i = 0; i + part.Length <= data.Length; i++)
                if (data.Skip(i).Take(part.Length).SequenceEqual(part))
                    return true;
            return false;
        }

        // B1: the module is found, reset, its database erased, named from LoggerNames.txt (kept in the
        // registry) and set advertising the service; the watchdog keeps the device awake.
        [Fact]
        public void B1_StartSetsUpTheModuleAndAdvertises()
        {
            using (Session session = new Session())
            {
                string name = session.Module.Name;
                string[] names = File.ReadAllLines(Path.Combine(Run.Folder, "LoggerNames.txt"));
                Assert.Contains(name.Substring(0, name.LastIndexOf(' ')), names);
                Assert.Equal(new[] { "0/1", "0/0", "5/1", "1/2", "0/0", "7/12", "6/1", "2/0", "6/8", "6/9", "6/9", "6/1" },
                    session.Module.Commands.ToArray());
                Assert.True(Contains(session.Module.AdvertisingData, new byte[] { 84, 122, 114, 84, 1, 114, 45, 145, 42, 78, 187, 206, 146, 89, 33, 102 }));
                Assert.True(Contains(session.Module.ScanResponse, Encoding.ASCII.GetBytes(name)));
                Assert.True(Session.WaitFor(() => File.Exists(session.StubLog) && File.ReadAllText(session.StubLog).Contains("lpSystemActivity"), 10000));
                Assert.True(Session.WaitFor(() => session.Registry.Contains(">" + name + "<"), 5000));
            }
        }

        // B1 without a module: the program asks for it; Retry looks again, Cancel gives up and closes.
        [Fact]
        public void B1_WithoutAModuleAsksForItThenGivesUp()
        {
            using (Stubs.Devices.WifiModule silent = new Stubs.Devices.WifiModule("none"))
            {
                silent.Start(0);
                using (Session session = new Session(silent))
                {
                    Session.XDoTool("key --window " + Session.Window("Bluetooth", 300, 113) + " Return");
                    Assert.True(Session.WaitFor(() => File.ReadAllLines(session.StubLog).Count(l => l == "CreateFile COM6:") == 2, 10000));
                    string dialog = Session.Window("Bluetooth", 300, 113);
                    Assert.False(session.Exited(0));
                    Session.XDoTool("key --window " + dialog + " Escape");
                    Assert.True(session.Exited(10000));
                    Assert.Equal(0, session.Module.Resets);
                }
            }
        }

        // B2: Settings renames the logger: the module gets the new name and advertises it, the registry keeps it.
        [Fact]
        public void B2_SettingsRenamesTheLogger()
        {
            using (Session session = new Session())
            {
                session.Click(178, 249);
                string dialog = Session.Window("Settings", 300, 81);
                Session.XDoTool("key --window " + dialog + " --delay 20 End " + string.Join(" ", Enumerable.Repeat("BackSpace", 30)));
                Session.XDoTool("type --window " + dialog + " --delay 20 \"lab 7\"");     // keys sent to the window carry no shift
                Session.XDoTool("key --window " + dialog + " Return");
                Assert.True(Session.WaitFor(() => session.Module.Name == "lab 7" && session.Module.Advertising, 10000));
                Assert.True(Contains(session.Module.ScanResponse, Encoding.ASCII.GetBytes("lab 7")));
                Assert.True(Session.WaitFor(() => session.Registry.Contains(">lab 7<"), 5000));
            }
        }

        // B3: Exit resets the module and closes the program.
        [Fact]
        public void B3_ExitResetsTheModuleAndCloses()
        {
            using (Session session = new Session())
            {
                int resets = session.Module.Resets;
                session.Click(72, 249);
                Assert.True(session.Exited(10000));
                Assert.Equal(resets + 1, session.Module.Resets);
            }
        }

        // B4: a central connects and is served; when it disconnects, or is sent away with AY, the logger
        // advertises again.
        [Fact]
        public void B4_CentralConnectsAndDisconnects()
        {
            using (Session session = new Session())
            {
                Assert.True(session.Module.Connect());
                Assert.False(session.Module.Advertising);
                Assert.Equal(new byte[] { 0x53, 0x52, 0x01, 0x00, 0xA6 }, session.Command(7, "BH"));
                session.Module.Disconnect();
                Assert.True(Session.WaitFor(() => session.Module.Advertising, 10000));
                Assert.True(session.Module.Connect());
                session.Module.SendPacket(8, Session.Payload("AY"));
                Assert.True(Session.WaitFor(() => session.Module.Advertising, 10000));
                Assert.False(session.Module.Connected);
            }
        }

        // B5: the commands a central sends are answered through the logger; AW streams real-time samples
        // until AQ.
        [Fact]
        public void B5_ServesCommandsOverBluetooth()
        {
            string folder = @"/DataFlash/User Files/Data Files";
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, "bluetooth-test.ssl"), Encoding.ASCII.GetBytes("0123456789ABCDEF"));
            string[] files = Directory.GetFiles(folder).Where(f => f.EndsWith(".ssl") || f.EndsWith(".SSL")).OrderBy(f => f, StringComparer.Ordinal).ToArray();
            byte index = (byte)Array.FindIndex(files, f => f.EndsWith("bluetooth-test.ssl"));

            using (Session session = new Session())
            {
                Assert.True(session.Module.Connect());

                byte[] aa = session.Command(200, "AA");
                Assert.Equal(new byte[] { 0x53, 0x56, 0x20, 0x0A, 0xD3 }, aa);

                byte[] asReply = session.Command(201, "AS");
                Assert.Equal(19, asReply.Length);
                Assert.Equal((byte)asReply.Take(18).Sum(b => b), asReply[18]);

                byte[] bc = session.Command(202, "BC");
                Assert.Equal(3, bc.Length);
                Assert.Equal((byte)'S', bc[0]);
                Assert.Equal(0x80, bc[1] & 0x80);       // on DC power (STUB_AC_LINE default)

                Assert.Equal(new byte[] { 0x53, 0x56, (byte)files.Length, 0x00, (byte)(0xA9 + files.Length) }, session.Command(203, "VH"));
                Assert.Equal("bluetooth-test.ssl", Encoding.UTF8.GetString(session.Command(204, "VA", index)));
                Assert.Equal(new byte[] { 0x53, 0x56, 0, 16, 0xB9 }, session.Command(205, "VL", index));
                Assert.Equal("456789", Encoding.ASCII.GetString(session.Command(206, "VT", index, 0, 4, 0, 9)));

                // Real-time logging at 250 ms (0x10FA) on channel A: samples with ids 0, 1, 2 ...
                session.Module.SendPacket(210, Session.Payload("AW", 0x01, 0x10, 0xFA));
                for (byte id = 0; id < 3; id++)
                    Assert.Equal(16, session.Reply(id).Length);
                Assert.Equal(SACK, session.Command(211, "AQ"));
                Assert.Contains("timeKillEvent", File.ReadAllText(session.StubLog));

                Assert.Equal(SACK, session.Command(212, "BF", 0x26, 0x12, 0x24));
                Assert.Contains("SetSystemTime 2026-12-24", File.ReadAllLines(session.StubLog).Last(l => l.StartsWith("SetSystemTime")));
                Assert.Equal(new byte[] { 0x53, 0x4E, 0x41, 0x4B, 0x2D }, session.Command(213, "ZZ"));
            }
        }

        // B5 pass-through to the logger: calibration table (AJ), ranges (DA, DC, DD), light-gate timing
        // (AG streams the edges until AQ; the logger then answers in step), clock (BG), and the commands
        // answered with SACK (BJ, EA).
        [Fact]
        public void B5_PassesLoggerCommandsThroughAndTimes()
        {
            using (Session session = new Session())
            {
                Assert.True(session.Module.Connect());

                byte[] aj = session.Command(200, "AJ", 0, 0);
                Assert.Equal(aj[2] + 1, aj.Length);
                Assert.Equal((byte)aj.Take(aj.Length - 1).Sum(b => b), aj[aj.Length - 1]);
                Assert.Equal(5, session.Command(201, "DA", 2, 1).Length);

                // The first edges may come before the SACK.
                session.Module.SendPacket(204, Session.Payload("AG"));
                var packets = new System.Collections.Generic.Dictionary<byte, byte[]>();
                while (!(packets.ContainsKey(204) && packets.ContainsKey(0) && packets.ContainsKey(1)))
                {
                    byte id;
                    byte[] packet = session.Module.ReceivePacket(10000, out id);
                    Assert.NotNull(packet);
                    packets[id] = packet;
                }
                Assert.Equal(SACK, packets[204]);
                byte[] first = packets[0], second = packets[1];
                Assert.Equal(5, first.Length);
                Assert.True((second[1] << 24 | second[2] << 16 | second[3] << 8 | second[4]) > (first[1] << 24 | first[2] << 16 | first[3] << 8 | first[4]));
                Assert.Equal(SACK, session.Command(205, "AQ"));
                System.Threading.Thread.Sleep(1000);     // edges would have come by now, had the PIC reset not stopped the timing
                foreach (byte[] reply in new[] { session.Command(202, "DC", 2), session.Command(203, "DD", 2, 0) })
                {
                    Assert.Equal(reply[2] + 1, reply.Length);
                    Assert.Equal((byte)reply.Take(reply.Length - 1).Sum(b => b), reply[reply.Length - 1]);
                }

                Assert.Equal(SACK, session.Command(206, "BG", 0x13, 0x45, 0x30));
                Assert.EndsWith("13:45:30", File.ReadAllLines(session.StubLog).Last(l => l.StartsWith("SetSystemTime")));
                Assert.Equal(SACK, session.Command(207, "BJ"));
                Assert.Equal(SACK, session.Command(208, "EA"));
            }
        }

        // A setup block with a wrong checksum is refused.
        [Fact]
        public void FastLogRefusesABadSetupBlock()
        {
            using (Session session = new Session())
            {
                Assert.True(session.Module.Connect());
                session.Command(100, "BD");
                byte[] setup = new byte[23];
                setup[15] = 0x10; setup[16] = 0x01; setup[19] = 0x01; setup[21] = 10;
                setup[22] = 0x21;
                session.Module.SendPacket(101, setup);
                Assert.Equal(new byte[] { 0x53, 0x4E, 0x41, 0x4B, 0x2D }, session.Reply(101));
            }
        }

        // B5 fast logging: BD asks for the setup block (SWDN), takes it (SACK), logs through the PIC
        // stream and says SACK when done; BA gives the header and CA the samples of channel A.
        [Fact]
        public void B5_FastLogThenReadTheSamples()
        {
            using (Session session = new Session())
            {
                Assert.True(session.Module.Connect());
                Assert.Equal(new byte[] { 0x53, 0x57, 0x44, 0x4E, 0x3C }, session.Command(100, "BD"));

                byte[] setup = new byte[23];
                setup[15] = 0x10; setup[16] = 0x01;     // every 1 ms
                setup[19] = 0x03;                       // channels A and B
                setup[21] = 100;                        // 100 samples each
                for (int i = 0; i < 22; i++)
                    setup[22] += setup[i];
                session.Module.SendPacket(101, setup);
                Assert.Equal(SACK, session.Reply(101));
                Assert.Equal(SACK, session.Reply(0));

                byte[] header = session.Command(102, "BA");
                Assert.Equal(26, header.Length);
                Assert.Equal(0x03, header[20]);
                Assert.Equal(100, header[23] * 256 + header[24]);

                byte[] samples = session.Command(103, "CA", 0, 0, 0, 0, 9);
                Assert.Equal(22, samples.Length);
                Assert.Equal((byte)'S', samples[0]);
                Assert.Equal(new byte[] { 0, 0 }, samples.Skip(1).Take(2).ToArray());   // the stream's first reading
                Assert.Equal((byte)samples.Take(21).Sum(b => b), samples[21]);
            }
        }
    }
}
