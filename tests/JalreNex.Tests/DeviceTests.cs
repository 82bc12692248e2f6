/*
 * Drives the logger layer's device code against stubs: a serial exchange through the Win32 port
 * calls with an in-process device that sends frames back reversed, the performance timer, the
 * keep-awake call and the screen-area bitmap export. The serial and keep-awake tests check their
 * results on the stub side, through the device's recorded settings and the stub log.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Stubs.Devices;
using TestSupport;
using Xunit;

namespace JalreNex.Tests
{
    /// <summary>
    /// Tests in the JalreNex collection run one after another, since they share environment
    /// variables and the stub log.
    /// </summary>
    [Collection("JalreNex")]
    public class DeviceTests
    {
        // Answers each frame with its bytes in reverse order.
        class ReversingDevice : SerialDevice
        {
            /// <summary>
            /// Escape function codes as they arrive; the serial test expects exactly one.
            /// </summary>
            public readonly List<uint> Escapes = new List<uint>();
            protected override void OnData(byte[] data)
            {
                // Reverses the received buffer in place and sends that same array back, so an
                // 8-byte frame returns as 8 bytes in opposite order.
                Array.Reverse(data);
                Send(data);
            }
            protected override void OnEscape(uint function) { Escapes.Add(function); }
        }

        // The logger layer's way to the PIC: open Vision.ComPort, set it up, write a frame and read
        // the answer through Win32.
        [Fact]
        public unsafe void WriteAndReadThroughTheComPort()
        {
            using (ReversingDevice device = new ReversingDevice())
            {
                device.Start(0);
                // Set before CreateFile so that the port stub can find the device.
                Environment.SetEnvironmentVariable("STUB_COM4", device.Address);
                IntPtr h = Win32.CreateFile(Vision.ComPort, Win32.GENERIC_READ | Win32.GENERIC_WRITE, 0, 0, Win32.OPEN_EXISTING, 0, 0);
                Assert.NotEqual(-1, h.ToInt32());

                Win32.COMMTIMEOUTS ct = new Win32.COMMTIMEOUTS();
                ct.ReadTotalTimeoutConstant = 500;
                Assert.True(Win32.SetCommTimeouts(h, ref ct));
                Win32.DCB dcb = new Win32.DCB();
                // The structure's length is filled in before GetCommState reads into it, as the
                // Win32 call expects.
                dcb.DCBlength = System.Runtime.InteropServices.Marshal.SizeOf(typeof(Win32.DCB));
                Win32.GetCommState(h, ref dcb);
                dcb.BaudRate = 38400;
                dcb.fDtrControl = Win32.DTR_CONTROL_ENABLE;
                dcb.StopBits = Win32.TWOSTOPBITS;
                Assert.True(Win32.SetCommState(h, ref dcb));
                Assert.True(Win32.EscapeCommFunction(h, Win32.SETDTR));

                byte[] frame = { (byte)'A', (byte)'A', 0, 0, 0, 0, 0, 0x82 };
                uint n;
                fixed (byte* p = frame)
                    Assert.True(Win32.WriteFile(h, p, 8, out n, IntPtr.Zero));
                Assert.Equal(8u, n);
                // Gives the device time to answer before the queue is checked; otherwise cbInQue
                // could still be below 8.
                Thread.Sleep(200);

                uint errors = 0;
                Win32.COMSTAT stat = new Win32.COMSTAT();
                Assert.True(Win32.ClearCommError(h, ref errors, ref stat));
                Assert.Equal(8u, stat.cbInQue);
                // Asks for 10 bytes while only 8 are waiting; the 500 ms total read timeout set
                // above lets the read end with the 8.
                byte[] answer = new byte[10];
                fixed (byte* p = answer)
                    Assert.True(Win32.ReadFile(h, p, 10, out n, IntPtr.Zero));
                Assert.Equal(8u, n);
                Assert.Equal(frame.Reverse(), answer.Take(8));
                Assert.True(Win32.CloseHandle(h));

                // The device saw the baud rate from SetCommState and the single DTR escape.
                Assert.Equal(38400u, device.BaudRate);
                Assert.Equal(new[] { Win32.SETDTR }, device.Escapes);
            }
        }

        // Timings are whole milliseconds of the performance counter.
        [Fact]
        public void PerformanceStatsTimeInMilliseconds()
        {
            PerformanceStats.Clear();
            int ch = (int)PerformanceStats.cnst.Draw;
            PerformanceStats.Start(ch);
            Thread.Sleep(60);
            PerformanceStats.Stop(ch);
            // A 60 ms sleep must read as at least 55 ms; the wide upper limit allows for a slow
            // run.
            Assert.InRange(PerformanceStats.GetValue(ch), 55f, 400f);
        }

        // While logging the device is kept awake through the launch library.
        [Fact]
        public void KeepAwakeReportsActivity()
        {
            // Counts earlier activity lines so that lines already in the shared log are not taken
            // as this test's.
            int before = Setup.LogLines().Count(l => l == "lpSystemActivity");
            KeepAwake.Start();
            // Polls every 50 ms, for about 3 s at most, until a new activity line appears.
            for (int waited = 0; waited < 3000 && Setup.LogLines().Count(l => l == "lpSystemActivity") == before; waited += 50)
                Thread.Sleep(50);
            KeepAwake.Stop();
            Assert.Equal(before + 1, Setup.LogLines().Count(l => l == "lpSystemActivity"));
        }

        // The graph export saves the given screen area as a bitmap.
        [Fact]
        public void SaveGraphAreaWritesTheScreenArea()
        {
            using (Form form = new Form())
            {
                form.StartPosition = FormStartPosition.Manual;
                form.Location = new Point(40, 40);
                form.ClientSize = new Size(200, 150);
                Panel graph = new Panel();
                graph.SetBounds(20, 30, 120, 80);
                graph.BackColor = Color.Red;
                form.Controls.Add(graph);
                form.Show();
                // Lets the form lay out and paint for about half a second before the screen is
                // captured.
                for (int i = 0; i < 10; i++)
                {
                    Application.DoEvents();
                    Thread.Sleep(50);
                }

                // The export takes screen coordinates, so the panel's client area is converted
                // first.
                Rectangle area = graph.RectangleToScreen(graph.ClientRectangle);
                string file = Path.Combine(Run.NewFolder(), "graph.bmp");
                Win32.SaveGraphArea(file, area);

                Assert.Equal("BM", new string(File.ReadAllBytes(file).Take(2).Select(b => (char)b).ToArray()));
                using (Bitmap bmp = new Bitmap(file))
                {
                    Assert.Equal(area.Size, bmp.Size);
                    // (60, 40) is the centre of the 120 by 80 panel.
                    Color c = bmp.GetPixel(60, 40);
                    Assert.Equal(Color.Red.ToArgb(), c.ToArgb());
                }
            }
        }
    }
}
