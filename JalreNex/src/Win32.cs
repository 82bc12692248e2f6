/*
 * Declares P/Invoke signatures, constants and native structs for coredll.dll, grouped into serial
 * port, GDI drawing, performance counter and printing calls, plus one managed helper that saves a
 * screen area as a bitmap. The structs mirror native layouts field by field, so their field order
 * and types must not change. Handles returned here belong to the caller, who frees them with the
 * matching CloseHandle, ReleaseDC, DeleteObject or DeleteDC. Calls marked SetLastError let the
 * caller read the cause of a failure through Marshal.GetLastWin32Error.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace JalreNex
{
    /// <summary>
    /// The Windows CE system calls (coredll.dll) used by the logger layer (serial port), the graph
    /// views (GDI drawing), the performance counters and the CE printing.
    /// </summary>
    public static class Win32
    {
        #region Serial
        /// <summary>
        /// Access flags are ORed for a port opened both ways: 0x80000000 | 0x40000000 gives
        /// 0xC0000000.
        /// </summary>
        public const uint GENERIC_READ = 0x80000000;
        public const uint GENERIC_WRITE = 0x40000000;
        /// <summary>
        /// Creation disposition for CreateFile; a serial port is a device that already exists, so
        /// it is opened rather than created.
        /// </summary>
        public const uint OPEN_EXISTING = 3;
        /// <summary>
        /// These values go into the two-bit DCB fields fDtrControl and fRtsControl, not into Flags
        /// directly.
        /// </summary>
        public const uint DTR_CONTROL_ENABLE = 0x00000001;
        public const uint RTS_CONTROL_ENABLE = 0x00000001;
        /// <summary>
        /// Value for DCB.StopBits, where 0 means one stop bit and 2 means two.
        /// </summary>
        public const byte TWOSTOPBITS = 2;
        /// <summary>
        /// PurgeComm flags can be combined: 0x0004 | 0x0008 discards both the transmit and receive
        /// queues.
        /// </summary>
        public const uint PURGE_TXCLEAR = 0x0004;
        public const uint PURGE_RXCLEAR = 0x0008;
        /// <summary>
        /// EscapeCommFunction codes: 5 sets DTR, 6 clears it.
        /// </summary>
        public const uint SETDTR = 5;
        public const uint CLRDTR = 6;

        /// <summary>
        /// On failure CreateFile returns INVALID_HANDLE_VALUE (-1 as IntPtr), not zero;
        /// security_attributes and template take 0 for none.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true)]
        public static extern IntPtr CreateFile(string filename, uint access, uint sharemode, uint security_attributes,
            uint creation, uint flags, uint template);

        [DllImport("coredll.dll", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr hObject);

        [DllImport("coredll.dll", SetLastError = true)]
        public static extern bool SetCommTimeouts(IntPtr hFile, ref COMMTIMEOUTS lpCommTimeouts);

        [DllImport("coredll.dll", SetLastError = true)]
        public static extern bool GetCommState(IntPtr hFile, ref DCB lpDCB);

        [DllImport("coredll.dll", SetLastError = true)]
        public static extern bool SetCommState(IntPtr hFile, ref DCB lpDCB);

        [DllImport("coredll.dll", SetLastError = true)]
        public static extern bool PurgeComm(IntPtr hFile, uint dwFlags);

        /// <summary>
        /// Clears the port's error state and fills lpErrors and COMSTAT; cbInQue then tells how
        /// many bytes ReadFile can take without waiting.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true)]
        public static extern bool ClearCommError(IntPtr hFile, ref uint lpErrors, ref COMSTAT lpStat);

        [DllImport("coredll.dll", SetLastError = true)]
        public static extern bool EscapeCommFunction(IntPtr hFile, uint dwFunc);

        /// <summary>
        /// The buffers must stay pinned (for example inside fixed) for the whole call.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true)]
        public static extern unsafe bool DeviceIoControl(IntPtr hDevice, uint dwIoControlCode, byte* lpInBuffer,
            int nInBufferSize, byte* lpOutBuffer, int nOutBufferSize, int* lpBytesReturned, void* lpOverlapped);

        /// <summary>
        /// The buffer must stay pinned during the call; lpOverlapped is IntPtr.Zero for blocking
        /// I/O, and the count written can be less than asked.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true)]
        public static extern unsafe bool WriteFile(IntPtr hFile, byte* lpBuffer, uint nNumberOfBytesToWrite,
            out uint lpNumberOfBytesWritten, IntPtr lpOverlapped);

        /// <summary>
        /// ReadFile returns true with fewer bytes, even zero, when the COMMTIMEOUTS limits expire,
        /// so the read count must be checked.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true)]
        public static extern unsafe bool ReadFile(IntPtr hFile, byte* lpBuffer, uint nNumberOfBytesToRead,
            out uint lpNumberOfBytesRead, IntPtr lpOverlapped);

        /// <summary>
        /// Passed by ref with no layout attribute, so it relies on the default sequential layout;
        /// Win32 expects DCBlength to hold the struct's size.
        /// </summary>
        public struct DCB
        {
            public int DCBlength;
            public uint BaudRate;
            /// <summary>
            /// Packs the native bit fields; each property below reads or writes its bits at a fixed
            /// shift.
            /// </summary>
            public uint Flags;
            public ushort wReserved;
            public ushort XonLim;
            public ushort XoffLim;
            public byte ByteSize;
            public byte Parity;
            public byte StopBits;
            public sbyte XonChar;
            public sbyte XoffChar;
            public sbyte ErrorChar;
            public sbyte EofChar;
            public sbyte EvtChar;
            public ushort wReserved1;

            public uint fBinary
            {
                get { return (Flags & 0x01); }
                // Clears the field's bits, then ORs in value; value is not masked, so it must fit
                // the field's width or it overwrites the bits above.
                set { Flags = Flags & ~((uint)0x01) | value; }
            }

            public uint fParity
            {
                get { return (Flags >> 1) & 0x01; }
                set { Flags = Flags & ~((uint)0x01 << 1) | value << 1; }
            }

            public uint fOutxCtsFlow
            {
                get { return (Flags >> 2) & 0x01; }
                set { Flags = Flags & ~((uint)0x01 << 2) | value << 2; }
            }

            public uint fOutxDsrFlow
            {
                get { return (Flags >> 3) & 0x01; }
                set { Flags = Flags & ~((uint)0x01 << 3) | value << 3; }
            }

            public uint fDtrControl
            {
                get { return (Flags >> 4) & 0x03; }
                // Two-bit field at bits 4 and 5: setting DTR_CONTROL_ENABLE (1) on Flags 0x0001
                // clears 0x0030 and ORs 0x0010, giving 0x0011.
                set { Flags = Flags & ~((uint)0x03 << 4) | value << 4; }
            }

            public uint fDsrSensitivity
            {
                get { return (Flags >> 6) & 0x01; }
                set { Flags = Flags & ~((uint)0x01 << 6) | value << 6; }
            }

            public uint fTXContinueOnXoff
            {
                get { return (Flags >> 7) & 0x01; }
                set { Flags = Flags & ~((uint)0x01 << 7) | value << 7; }
            }

            public uint fOutX
            {
                get { return (Flags >> 8) & 0x01; }
                set { Flags = Flags & ~((uint)0x01 << 8) | value << 8; }
            }

            public uint fInX
            {
                get { return (Flags >> 9) & 0x01; }
                set { Flags = Flags & ~((uint)0x01 << 9) | value << 9; }
            }

            public uint fErrorChar
            {
                get { return (Flags >> 10) & 0x01; }
                set { Flags = Flags & ~((uint)0x01 << 10) | value << 10; }
            }

            public uint fNull
            {
                get { return (Flags >> 11) & 0x01; }
                set { Flags = Flags & ~((uint)0x01 << 11) | value << 11; }
            }

            public uint fRtsControl
            {
                get { return (Flags >> 12) & 0x03; }
                // Two-bit field at bits 12 and 13: setting RTS_CONTROL_ENABLE turns 0x0011 into
                // 0x1011.
                set { Flags = Flags & ~((uint)0x03 << 12) | value << 12; }
            }

            public uint fAbortOnError
            {
                get { return (Flags >> 14) & 0x01; }
                set { Flags = Flags & ~((uint)0x01 << 14) | value << 14; }
            }
        }

        /// <summary>
        /// The native layout: the status bits first, then the bytes waiting in each queue.
        /// </summary>
        public struct COMSTAT
        {
            public uint Flags;
            public uint cbInQue;
            public uint cbOutQue;
        }

        /// <summary>
        /// Times are in milliseconds. A read's total limit is multiplier × bytes + constant, so a
        /// multiplier of 10 and a constant of 100 give 300 ms for a 20-byte read. Zero in both
        /// total fields means no total limit.
        /// </summary>
        public struct COMMTIMEOUTS
        {
            /// <summary>
            /// Largest gap allowed between two received bytes; 0 means the gap is not timed.
            /// </summary>
            public uint ReadIntervalTimeout;
            public uint ReadTotalTimeoutMultiplier;
            public uint ReadTotalTimeoutConstant;
            public uint WriteTotalTimeoutMultiplier;
            public uint WriteTotalTimeoutConstant;
        }
        #endregion

        #region GDI
        /// <summary>
        /// Both spellings stand for the same pen styles.
        /// </summary>
        public enum PenStyle
        {
            PS_SOLID = 0,
            Solid = 0,
            PS_DASH = 1,
            Dash = 1
        }

        /// <summary>
        /// Both spellings stand for the same mix modes.
        /// </summary>
        public enum ROP
        {
            /// <summary>
            /// Drawing the same line twice with XOR restores the pixels underneath, so a line can
            /// be erased without redrawing what was under it.
            /// </summary>
            R2_XORPEN = 7,
            XOR = 7,
            R2_NOTXORPEN = 10
        }

        public enum SW
        {
            /// <summary>
            /// ShowWindowAsync takes an int, so these values are cast before the call.
            /// </summary>
            RESTORE = 9,
            SHOWMINIMIZED = 2
        }

        /// <summary>
        /// A colour as 0x00BBGGRR.
        /// </summary>
        public struct COLORREF
        {
            public uint Value;

            /// <summary>
            /// The int's bits are reused unchanged, so (COLORREF)0x0000FF is red; a Color's ToArgb
            /// is AARRGGBB and needs red and blue swapped first.
            /// </summary>
            public static explicit operator COLORREF(int n)
            {
                COLORREF c;
                c.Value = (uint)n;
                return c;
            }
        }

        public struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        public const int COLOR_HIGHLIGHT = 13;

        /// <summary>
        /// Each DC from GetDC must be returned with ReleaseDC on the same window.
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("coredll.dll")]
        public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        [DllImport("coredll.dll")]
        public static extern IntPtr GetCapture();

        /// <summary>
        /// Returns the object previously selected, which is selected back before the new object is
        /// deleted with DeleteObject.
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj);

        [DllImport("coredll.dll")]
        public static extern bool DeleteObject(IntPtr hgdiobj);

        [DllImport("coredll.dll")]
        public static extern IntPtr CreatePen(PenStyle fnPenStyle, int nWidth, int crColor);

        /// <summary>
        /// Calls the same native function as the int overload; the one-field struct marshals as the
        /// same 32-bit colour.
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern IntPtr CreatePen(PenStyle fnPenStyle, int nWidth, COLORREF crColor);

        [DllImport("coredll.dll")]
        public static extern IntPtr CreateSolidBrush(int crColor);

        [DllImport("coredll.dll")]
        public static extern IntPtr CreateRectRgn(int nLeftRect, int nTopRect, int nRightRect, int nBottomRect);

        /// <summary>
        /// The region is copied into the DC, so the caller still deletes its own region;
        /// IntPtr.Zero removes clipping.
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern int SelectClipRgn(IntPtr hdc, IntPtr hrgn);

        [DllImport("coredll.dll")]
        public static extern int SetROP2(IntPtr hdc, ROP fnDrawMode);

        [DllImport("coredll.dll")]
        public static extern bool Polyline(IntPtr hdc, Point[] lppt, int cPoints);

        [DllImport("coredll.dll")]
        public static extern bool PatBlt(IntPtr hdc, int nXLeft, int nYLeft, int nWidth, int nHeight, uint dwRop);

        [DllImport("coredll.dll")]
        public static extern bool BitBlt(IntPtr hdcDest, int nXDest, int nYDest, int nWidth, int nHeight,
            IntPtr hdcSrc, int nXSrc, int nYSrc, uint dwRop);

        /// <summary>
        /// Returns a 0x00BBGGRR value, for example for COLOR_HIGHLIGHT.
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern int GetSysColor(int nIndex);

        [DllImport("coredll.dll")]
        public static extern bool DrawEdge(IntPtr hdc, ref RECT qrc, uint edge, uint grfFlags);

        /// <summary>
        /// Fills lpRect in screen coordinates, the form SaveGraphArea takes.
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern bool GetWindowRect(IntPtr hWnd, ref RECT lpRect);

        [DllImport("coredll.dll")]
        public static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);
        #endregion

        #region Performance counter
        /// <summary>
        /// Elapsed seconds are the counter difference divided by the frequency: a difference of
        /// 250000 at a frequency of 1000000 is 0.25 s.
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern bool QueryPerformanceCounter(out ulong lpPerformanceCount);

        [DllImport("coredll.dll")]
        public static extern bool QueryPerformanceFrequency(out ulong lpFrequency);
        #endregion

        #region Printing
        /// <summary>
        /// The two names are inline buffers of 32 UTF-16 characters each; dmSize holds the struct
        /// size and dmFields marks which fields are set.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DEVMODE
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmDeviceName;
            public short dmSpecVersion;
            public short dmDriverVersion;
            public short dmSize;
            public short dmDriverExtra;
            public int dmFields;
            public short dmOrientation;
            public short dmPaperSize;
            public short dmPaperLength;
            public short dmPaperWidth;
            public short dmScale;
            public short dmCopies;
            public short dmDefaultSource;
            public short dmPrintQuality;
            public short dmColor;
            public short dmDuplex;
            public short dmYResolution;
            public short dmTTOption;
            public short dmCollate;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmFormName;
            public short dmLogPixels;
            public int dmBitsPerPel;
            public int dmPelsWidth;
            public int dmPelsHeight;
            public int dmDisplayFlags;
            public int dmDisplayFrequency;
        }

        /// <summary>
        /// cbSize must hold the struct's size; the strings marshal as UTF-16 pointers.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DOCINFO
        {
            public int cbSize;
            public string lpszDocName;
            public string lpszOutput;
            public string lpszDatatype;
            public int fwType;
        }

        [DllImport("coredll.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr CreateDC(string lpszDriver, string lpszDevice, string lpszOutput, ref DEVMODE lpInitData);

        [DllImport("coredll.dll")]
        public static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

        /// <summary>
        /// A print job runs CreateDC, StartDoc, StartPage and EndPage for each page, EndDoc, and
        /// finally DeleteDC; StartDoc returns a value above zero on success.
        /// </summary>
        [DllImport("coredll.dll", CharSet = CharSet.Unicode)]
        public static extern int StartDoc(IntPtr hdc, ref DOCINFO lpdi);

        [DllImport("coredll.dll")]
        public static extern int StartPage(IntPtr hdc);

        [DllImport("coredll.dll")]
        public static extern int EndPage(IntPtr hdc);

        [DllImport("coredll.dll")]
        public static extern int EndDoc(IntPtr hdc);

        [DllImport("coredll.dll")]
        public static extern bool DeleteDC(IntPtr hdc);
        #endregion

        /// <summary>
        /// Saves the part of the screen given in screen coordinates as a bitmap file.
        /// </summary>
        public static void SaveGraphArea(string strFileName, Rectangle rectScreen)
        {
            // A width or height of zero makes the Bitmap constructor throw.
            using (Bitmap bmp = new Bitmap(rectScreen.Width, rectScreen.Height))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    // Copies from the screen at the rectangle's top-left to the bitmap's origin.
                    g.CopyFromScreen(rectScreen.Location, Point.Empty, rectScreen.Size);
                }
                // Always written in BMP format, whatever the file name's extension.
                bmp.Save(strFileName, ImageFormat.Bmp);
            }
        }
    }
}
