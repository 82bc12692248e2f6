using System;

using System.Runtime.InteropServices;

namespace VisionSplash
{
  class Program
  {
    [DllImport("coredll.dll", SetLastError=true)]
    private static extern IntPtr     GetDC                   (IntPtr hWnd);
    [DllImport("coredll.dll", SetLastError=true)]
    private static extern IntPtr     CreateCompatibleDC      (IntPtr hdc);
    [DllImport("coredll.dll", SetLastError=true)]
    private static extern IntPtr     SHLoadDIBitmap          (string strName);
    [DllImport("coredll.dll", SetLastError=true)]
    private static extern IntPtr     CreateCompatibleBitmap  (IntPtr hdc, int nWidth, int nHeight);
    [DllImport("coredll.dll", SetLastError=true)]
    private static extern IntPtr     SelectObject            (IntPtr hdc, IntPtr hgdiobj);
    [DllImport("coredll.dll", SetLastError=true)]
    private static extern bool       BitBlt                  (IntPtr hdcDest, int nXDest, int nYDest, int nWidth, int nHeight, IntPtr hdcSrc, int nXSrc, int nYSrc, uint dwRop);
    [DllImport("coredll.dll", SetLastError=true)]
    private static extern bool       DeleteObject            (IntPtr hgdiobj);
    [DllImport("coredll.dll", SetLastError=true)]
    private static extern int        ReleaseDC               (IntPtr hWnd, IntPtr hDC);
    [DllImport("coredll.dll", SetLastError=true)]
    private static extern int        GetLastError            ();
    [DllImport("coredll.dll", SetLastError=true)]
    private static extern int        GetDeviceCaps           (IntPtr hdc, int nIndex);
    [DllImport("coredll.dll", SetLastError=true)]
    private static extern IntPtr     CreateSolidBrush        (long crColor);
    [DllImport("coredll.dll", SetLastError=true)]
    private static extern IntPtr     CreateRectRgn           (int nLeftRect, int nTopRect, int nRightRect, int nBottomRect);
    [DllImport("coredll.dll", SetLastError=true)]
    private static extern bool       FillRgn                 (IntPtr hdc, IntPtr hrgn, IntPtr hbr);

    
    [DllImport("launchpad.dll")]
    private static extern bool       lpSetLcdBrightnessExtPower(int Running, int Idle);
    [DllImport("launchpad.dll")]
    private static extern bool       lpSetLcdBrightnessBatPower(int Running, int Idle);

    // Wifi Functions

    // CreateFile
    [DllImport("coredll.dll", SetLastError = true)]
    private static extern IntPtr CreateFile(string           filename, 
                                            uint             access, 
                                            uint             sharemode, 
                                            uint             security_attributes, 
                                            uint             creation, 
                                            uint             flags, 
                                            uint             template);

    [DllImport("coredll.dll", SetLastError=true)]
    private static extern bool CloseHandle(IntPtr hFile);
    [DllImport("coredll.dll", SetLastError = true)]
    public static extern unsafe bool WriteFile(IntPtr hFile, byte* lpBuffer, uint nNumberOfBytesToWrite, out uint lpNumberOfBytesWritten, IntPtr lpOverlapped);
    [DllImport("coredll.dll", SetLastError = true)]
    public static extern unsafe bool ReadFile(IntPtr hFile, byte* lpBuffer, uint nNumberOfBytesToRead, out uint lpNumberOfBytesRead, IntPtr lpOverlapped);
    [DllImport("coredll.dll", SetLastError = true)]
    public static extern bool SetCommTimeouts(IntPtr hFile, ref COMMTIMEOUTS lpCommTimeouts);
    [DllImport("coredll.dll", SetLastError = true)]
    public static extern bool GetCommState(IntPtr hFile, ref DCB lpDCB);
    [DllImport("coredll.dll", SetLastError = true)]
    public static extern bool SetCommState(IntPtr hFile, ref DCB lpDCB);
    [DllImport("coredll.dll", SetLastError = true)]
    public static extern bool PurgeComm(IntPtr hFile, uint dwFlags);
    [DllImport("coredll.dll", SetLastError = true)]
    public static extern bool ClearCommError(IntPtr hFile, ref uint lpErrors, ref COMSTAT lpStat);

    [DllImport("launchpad.dll")]
    public static extern bool visionExtPowerOn();
    [DllImport("launchpad.dll")]
    public static extern bool visionExtPowerOff();

    public struct COMSTAT
    {
        public uint cbInQue;   // The number of bytes of data in the receive queue
        public uint cbOutQue;  // The number of bytes in the transmit queue
        public uint Flags;
        public uint fCtsHold { get; set; }  // Tx waiting for CTS signal
        public uint fDsrHold { get; set; }  // Tx waiting for DSR signal
        public uint fEof { get; set; }
        public uint fOffSent { get; set; }  // Tx waiting for XOFF char was sent
        public uint fRlsHold { get; set; }  // Tx waiting for RLSD signal
        public uint fTxim { get; set; }     // Character waiting for Tx; char queued with TransmitCommChar
        public uint fXoffHold { get; set; } // Tx waiting, XOFF char rec'd
    }

    /// <summary>
    /// Passed by ref to GetCommState and SetCommState, so field order and sizes must match the
    /// native DCB.
    /// </summary>
    public struct DCB {
        public int DCBlength;      // sizeof(DCB)                     
        public uint BaudRate;         // Baudrate at which running       
        public uint Flags;
        /// <summary>
        /// Bit layout follows the native DCB flags word. A setter ORs in the value unmasked, so
        /// pass only 0 or 1, or 0 to 3 for the two-bit fields, or neighbouring bits get set.
        /// </summary>
        public uint fBinary { get { return Flags & 0x00000001u; } set { Flags = (Flags & ~0x00000001u) | value; } }
        public uint fParity { get { return (Flags >> 1) & 0x01u; } set { Flags = (Flags & ~0x00000002u) | (value << 1); } }
        public uint fOutxCtsFlow { get { return (Flags >> 2) & 0x01u; } set { Flags = (Flags & ~0x00000004u) | (value << 2); } }
        public uint fOutxDsrFlow { get { return (Flags >> 3) & 0x01u; } set { Flags = (Flags & ~0x00000008u) | (value << 3); } }
        public uint fDtrControl { get { return (Flags >> 4) & 0x03u; } set { Flags = (Flags & ~0x00000030u) | (value << 4); } }
        public uint fDsrSensitivity { get { return (Flags >> 6) & 0x01u; } set { Flags = (Flags & ~0x00000040u) | (value << 6); } }
        public uint fTXContinueOnXoff { get { return (Flags >> 7) & 0x01u; } set { Flags = (Flags & ~0x00000080u) | (value << 7); } }
        public uint fOutX { get { return (Flags >> 8) & 0x01u; } set { Flags = (Flags & ~0x00000100u) | (value << 8); } }
        public uint fInX { get { return (Flags >> 9) & 0x01u; } set { Flags = (Flags & ~0x00000200u) | (value << 9); } }
        public uint fErrorChar { get { return (Flags >> 10) & 0x01u; } set { Flags = (Flags & ~0x00000400u) | (value << 10); } }
        public uint fNull { get { return (Flags >> 11) & 0x01u; } set { Flags = (Flags & ~0x00000800u) | (value << 11); } }
        public uint fRtsControl { get { return (Flags >> 12) & 0x03u; } set { Flags = (Flags & ~0x00003000u) | (value << 12); } }
        public uint fAbortOnError { get { return (Flags >> 13) & 0x01u; } set { Flags = (Flags & ~0x00002000u) | (value << 13); } }
        public ushort wReserved;     // Not currently used              
        public ushort XonLim;         // Transmit X-ON threshold         
        public ushort XoffLim;        // Transmit X-OFF threshold        
        public byte ByteSize;        // Number of bits/byte, 4-8        
        public byte Parity;          // 0-4=None,Odd,Even,Mark,Space    
        public byte StopBits;        // 0,1,2 = 1, 1.5, 2               
        public sbyte XonChar;         // Tx and Rx X-ON character        
        public sbyte XoffChar;        // Tx and Rx X-OFF character       
        public sbyte ErrorChar;       // Error replacement char          
        public sbyte EofChar;         // End of Input character          
        public sbyte EvtChar;         // Received Event character  
        public ushort wReserved1;		// Fill for now.
    }

    public struct COMMTIMEOUTS
    {
        public int ReadIntervalTimeout;          // Maximum time between read chars. 
        public int ReadTotalTimeoutMultiplier;   // Multiplier of characters.        
        public int ReadTotalTimeoutConstant;     // Constant in milliseconds.        
        public int WriteTotalTimeoutMultiplier;  // Multiplier of characters.        
        public int WriteTotalTimeoutConstant;    // Constant in milliseconds.        
    }

    public const UInt32 GENERIC_READ                    = 0x80000000;
    public const UInt32 GENERIC_WRITE                   = 0x40000000;
    public const UInt32 ERROR_SUCCESS                   = 0x00000000;
    public const UInt32 OPEN_EXISTING                   = 3;
    public const Int32 INVALID_HANDLE_VALUE             = -1;
    public const UInt32 DTR_CONTROL_DISABLE             = 0x00;
    public const UInt32 RTS_CONTROL_DISABLE             = 0x00;
    public const UInt32 DTR_CONTROL_ENABLE              = 0x01;
    public const UInt32 RTS_CONTROL_ENABLE              = 0x01;
    public const byte NOPARITY                          = 0; // No parity
    public const byte ONESTOPBITS                       = 0; // 1 stop bit
    public const byte TWOSTOPBITS                       = 2; // Two stop bits
    public const UInt32 PURGE_TXCLEAR                   = 0x0004;  // Kill the transmit queue, if there's a Tx.
    public const UInt32 PURGE_RXCLEAR                   = 0x0008;  // Kill the typeahead buffer if there's one.
    public const UInt32 WAIT_OBJECT_0                   = 0x00000000;

    /// <summary>
    /// The full HKEY_LOCAL_MACHINE path is passed to Registry.SetValue, which creates the key if it
    /// is absent.
    /// </summary>
    public const string REGISTRY_LOCATION               = @"HKEY_LOCAL_MACHINE\Software\MIRORIA\Wifi Software\Current Version";
    public const string WIFI_ENABLED                    = "WifiEnabled";


    // AT Command Constants
    private const string CRLF                           = "\r\n"; // Character terminating the expected response
    private const char CR                               = '\r';
    private const char LF                               = '\n';
    private const char TAB                              = '\t';
    private const char COLON                            = ':';
    private const char SPACE                            = ' ';
    private const char COMMA                            = ',';
    private const string OK_RESPONSE                    = "\r\nOK\r\n"; // Expected response for the "AT" command
    private const string ECHO_INPUT_DISABLE             = "ATE0"; // Disable character echo.
    private const string SET_REPONSE_ASCII              = "ATV1"; // Can be set to "ATV1" or "ATV0" however many of the other commands don't expect
                                                                  // a numeric response so setting this to "ATV0" throws everything awry.

    private const string NULL_COMMAND                   = "AT"; // Confirmation command. Must reply "OK". Later in received string and must end CRLF
    

   

    /// <summary>
    /// _Buffer is shared by every serial call and rewritten by each one. Its 64 bytes bound both
    /// commands and replies.
    /// </summary>
    public static IntPtr _SerialHandle                  = IntPtr.Zero;
    public static byte[] _Buffer                        = new byte[64];

    private const int WIFI_NONE                         = 0;
    private const int WIFI_B                            = 1;
    private const int WIFI_N                            = 2;
    /// <summary>
    /// Set only by DetectWifi.
    /// </summary>
    static int _WifiModule                              = WIFI_NONE;

    static void Main(string[] args)
    {
      string bmpfile = "";

      // Get the Wifi Module
      _WifiModule = WIFI_NONE;
      // Detection runs first because its result picks both the splash file and the registry value.
      DetectWifi();
      if ( _WifiModule == WIFI_NONE )
      {    
        bmpfile = @"\DataFlash\Vision\splash.bmp";
        // WifiEnabled is 0 when no module answered and 1 for either module type.
        SetKey(WIFI_ENABLED, 0);
      }
      else if ( _WifiModule == WIFI_B )
      {
        bmpfile = @"\DataFlash\Vision\splashw.bmp";
        SetKey(WIFI_ENABLED, 1);
      }
      else
      {
        bmpfile = @"\DataFlash\Vision\splashwn.bmp";
        SetKey(WIFI_ENABLED, 1);
      }


      // We set the brightness a bit higher then it normally is because it gets dimmed a bit from the wince brightness mgmt thread.
      lpSetLcdBrightnessExtPower(50, 40);
      lpSetLcdBrightnessBatPower(30, 20);

      int iScreenX, iScreenY, iImageX, iImageY, centerScreen, centerScreenY;
      IntPtr hdcDest = GetDC(IntPtr.Zero); // get desktop dc
      if (hdcDest == IntPtr.Zero)
      { //failed
          int eval = GetLastError();
      }

      iScreenX = GetDeviceCaps(hdcDest, 8 /* HORZRES*/); //this works only on WinCe
      iScreenY = GetDeviceCaps(hdcDest, 10 /* VERTRES*/); //this works only on WinCe
      centerScreen = (iScreenX /2);
      centerScreenY = (iScreenY /2);
      // The image is a fixed 480x272, centred. On an 800x480 screen X = 400-240 = 160 and Y =
      // 240-136 = 104. On a 480x272 screen both are 0, and a smaller screen gives negative
      // offsets.
      iImageX = centerScreen - (480 / 2);
      iImageY = centerScreenY - (272 / 2) ;


      // 0xffffff is white as a COLORREF (0x00bbggrr). The whole screen is filled first so the area
      // outside the image is white.
      IntPtr hBrush = CreateSolidBrush(0xffffff);
      IntPtr rgn = CreateRectRgn(0, 0, iScreenX, iScreenY);
      FillRgn(hdcDest, rgn, hBrush);

      IntPtr hImage = SHLoadDIBitmap (bmpfile);
      if (hImage == IntPtr.Zero)
      { //failed
          int eval = GetLastError();
      }

      IntPtr hMemDC = CreateCompatibleDC (IntPtr.Zero);
      if (hMemDC == IntPtr.Zero)
      { //failed
          int eval = GetLastError();
      }
      // The bitmap must be selected into the memory DC before BitBlt can copy from it.
      SelectObject (hMemDC, hImage);

      //fill up
      BitBlt(hdcDest, iImageX, iImageY, 480, 272, hMemDC, 0, 0, 0x00cc0020 /*SRCCOPY*/);


      //free resources
      ReleaseDC(IntPtr.Zero, hdcDest);
      ReleaseDC(IntPtr.Zero, hMemDC);
      DeleteObject(hImage);

    }

    /// <summary>
    /// Power-cycles the module and opens the port. It tries AT at 115200 first, where OK means
    /// WIFI_N, then at 9600, where OK means WIFI_B. On any false return _WifiModule stays
    /// WIFI_NONE.
    /// </summary>
    public static bool DetectWifi()
    {
      // Reset first so every early return reports no module.
      _WifiModule = WIFI_NONE;

      // Tidy up any loose ends
      visionExtPowerOff();
      // The module is switched off and left off briefly so that power-on below starts it from off.
      System.Threading.Thread.Sleep(150);

      // turn uart on to Wifi Module
      visionExtPowerOn();
      // Gives the module time after power-on before the port is opened and commands are sent.
      System.Threading.Thread.Sleep(300);

      // Open port
      if (OpenModulePort() == false)
        return false;
      // The baud rate must be set before SetupModuleResponse, because those commands are sent at
      // this rate.
      SetVisionUart(115200);
      // Echo is turned off before the AT test. With echo on, the reply would begin with the echoed
      // command and would not equal OK_RESPONSE.
      SetupModuleResponse();

      // Send null command and check that the module replies OK.
      if (TestSerialComms() == true)
      {
        _WifiModule = WIFI_N;
      }
      else
      {
        // Retry at 9600 baud
        SetVisionUart(9600);
        // At 9600 a bare CRLF is sent first to get any reply at all. No reply after three tries is
        // taken as no module.
        if (ForceCommsResponse() == false)
          return false;
        SetupModuleResponse();
        if (TestSerialComms() == true)
        {
          _WifiModule = WIFI_B;
        }
        else
        {
          CloseHandle(_SerialHandle);
          visionExtPowerOff();
          return false;
        }       
      }
      CloseHandle(_SerialHandle);
      visionExtPowerOff();
      return true;
    }



    /// <summary>
    /// Share mode 0 opens COM5 exclusively, so this fails while another process holds the port.
    /// </summary>
    private static bool OpenModulePort()
    {
      // CreateFile
      _SerialHandle = CreateFile(
        "COM5:", // System.String lpFileName,			// pointer to name of the file
        GENERIC_READ | GENERIC_WRITE, // System.UInt32 dwDesiredAccess,	// access (read-write) mode
        0x00, // System.UInt32 dwShareMode,			// share mode
        0x00, // IntPtr lpSecurityAttributes,	// pointer to security attributes
        OPEN_EXISTING, // System.UInt32 dwCreationDisposition,	// how to create
        0x00, // System.UInt32 dwFlagsAndAttributes,	// file attributes
        0x00);

      if (_SerialHandle == (IntPtr)INVALID_HANDLE_VALUE)
      {
        return false;
      }
      return true;
    }



    private static void SetVisionUart(uint BaudRate)
    {
      // Initialise the COMMTIMEOUTS struct
      COMMTIMEOUTS cts = new COMMTIMEOUTS();
      // Read timeout per call is 20 ms per byte plus 500 ms. For 6 bytes that is 6*20+500 = 620
      // ms, and for a full 64-byte buffer 1780 ms. A 0 interval timeout means the gap between
      // characters is not timed.
      cts.ReadIntervalTimeout = 0;                  // Maximum time between read chars. 
      cts.ReadTotalTimeoutMultiplier = 20;          // Multiplier of characters.        
      cts.ReadTotalTimeoutConstant = 500;           // Constant in milliseconds.        
      // Write timeout per call is 10 ms per byte plus 500 ms. For the 3-byte "AT\r" that is 530
      // ms.
      cts.WriteTotalTimeoutMultiplier = 10;         // Multiplier of characters.        
      cts.WriteTotalTimeoutConstant = 500;          // Constant in milliseconds.        
      SetCommTimeouts(_SerialHandle, ref cts);

      DCB lpDCB = new DCB();
      GetCommState(_SerialHandle, ref lpDCB);       // Calls to SetCommState will set any fields that aren't set (initialised as 0 an unset).

      lpDCB.BaudRate = BaudRate;                 	// Baudrate at which running       
      lpDCB.fBinary = 0x01;                     	// Binary Mode (skip EOF check)    
      lpDCB.fParity = 0x00;                     	// Enable parity checking          
      lpDCB.fOutxCtsFlow = 0x00;               		// CTS handshaking on output       
      lpDCB.fOutxDsrFlow = 0x00;               		// DSR handshaking on output       
      lpDCB.fDtrControl = DTR_CONTROL_ENABLE;		// DTR Flow control                
      lpDCB.fDsrSensitivity = 0x00;            		// DSR Sensitivity                 
      lpDCB.fTXContinueOnXoff = 0x00;         		// Continue TX when Xoff sent      
      lpDCB.fOutX = 0x00;                       	// Enable output X-ON/X-OFF        
      lpDCB.fInX = 0x00;                       		// Enable input X-ON/X-OFF         
      lpDCB.fErrorChar = 0x00;                 		// Enable Err Replacement          
      lpDCB.fNull = 0x00;                      		// Enable Null stripping           
      lpDCB.fRtsControl = RTS_CONTROL_ENABLE;		// Rts Flow control                
      lpDCB.fAbortOnError = 0x00;              		// Abort all reads and writes on Error
      lpDCB.ByteSize = 0x08;                    	// Number of bits/byte, 4-8        
      lpDCB.Parity = NOPARITY;               		// 0-4=None,Odd,Even,Mark,Space    
      lpDCB.StopBits = ONESTOPBITS;          		// 0,1,2 = 1, 1.5, 2               

      SetCommState(_SerialHandle, ref lpDCB);


      // Purging after the baud change drops bytes left over from before the change.
      PurgeComm(_SerialHandle, PURGE_RXCLEAR);  // Kill the typeahead buffer if there's one.
      PurgeComm(_SerialHandle, PURGE_TXCLEAR);  // Kill the transmit queue, if there's a Tx.
    }

    /// <summary>
    /// Sets up the Wifi responses so we can easily read the response to commands.
    /// </summary>
    private static void SetupModuleResponse()
    {
      string Response = "";

      // Echo Off
      SerialSendReceive(ECHO_INPUT_DISABLE + CR, -1, out Response);
      // The short wait and clear keep this command's own reply out of the next read.
      System.Threading.Thread.Sleep(10);
      ClearWifiUartBuffer();

      // Response Type
      SerialSendReceive(SET_REPONSE_ASCII + CR, -1, out Response);
      System.Threading.Thread.Sleep(10);
      ClearWifiUartBuffer();
    }

    private static bool TestSerialComms()
    {
      ClearWifiUartBuffer();

      string Response = "";
      // The 6 is the length of OK_RESPONSE ("\r\n" + "OK" + "\r\n" = 2+2+2). If the expected reply
      // ever changes, this count must change with it, or the comparison below can never match.
      if (SerialSendReceive(NULL_COMMAND + CR, 6, out Response) == false)
        return false;

      // Exact match only. Any extra or different byte in the 6 read counts as no module.
      if (Response != OK_RESPONSE)
        return false;

      return true;
    }

    /// <summary>
    /// Send CRLF characters so the Wifi module will force a response.
    /// Keep repeating until the module responds or the attempts run out.
    /// </summary>
    private static bool ForceCommsResponse()
    {
      string Response = "";
      // Try to force a response, stop after 3 attempts.
      for (int i=0; i<3; ++i)
      {
        // With a -1 read, an empty Response means no byte arrived in the 20 ms wait. Three tries
        // take at least 60 ms.
        SerialSendReceive(CRLF, -1, out Response);
        if (Response.Length != 0)
          return true;
      }
      return false;
    }


    /// <summary>
    /// Clear the send/receive buffers
    /// </summary>
    private static void ClearWifiUartBuffer()
    {
      if (_SerialHandle != IntPtr.Zero)
      {
        // Clear Internal Buffers - Just to make sure. 
        PurgeComm(_SerialHandle, PURGE_RXCLEAR);  // Kill the typeahead buffer if there's one.
        PurgeComm(_SerialHandle, PURGE_TXCLEAR);  // Kill the transmit queue, if there's a Tx.


        // I've seen a couple of cases where ClearCommError returns no Transient or Tx bytes queued - pity. Something to watch for.
        // Empty reveive buffer
        uint dwErrors = 0;
        uint BytesToSend = 0;
        COMSTAT ComStat = new COMSTAT();
        int iBytesRead;

        // Each pass reads as many bytes as the driver reports. Serial caps this at the buffer
        // size, and a count of 0 makes Serial return at once, which ends the loop.
        do
        {
          ClearCommError(_SerialHandle, ref dwErrors, ref ComStat);
          BytesToSend = ComStat.cbOutQue;
          Serial(
            _SerialHandle,  // System.IntPtr   Handle
            _Buffer,        // System.Byte[]   Buffer
            0,              // System.Int32			WriteLength
            (int)BytesToSend,// System.Int32			ReadLength
            out iBytesRead);// out System.Int32	ReadResult
        } while (BytesToSend > 0);

      }
    }


    /// <summary>
    /// Sends a command to the module and reads its response.
    /// </summary>
    /// <param name="BytesToRecieve">If equal to negative 1 then read until no chars pending</param>
    private static bool SerialSendReceive(string Command, int BytesToRecieve, out string Response)
    {
      // Convert the string to byte array
      Response = "";
      // Each char is cast to a single byte in the shared 64-byte buffer, so a command must be
      // ASCII and at most 64 characters long.
      for (int i = 0; i < Command.Length; i++)
      {
        _Buffer[i] = (byte)Command[i];
      }

      int BytesRead;

      if (Serial(
        _SerialHandle,  // System.IntPtr   Handle
        _Buffer,        // System.Byte[]   Buffer
        Command.Length, // System.Int32			WriteLength
        BytesToRecieve, // System.Int32			ReadLength
        out BytesRead) == false) // out System.Int32	ReadResult
      {
        return false; // Error, unsucessful.
      }
      // Only the BytesRead bytes from the start of the buffer are decoded. Leftover bytes from
      // earlier calls past that point are ignored.
      Response = System.Text.Encoding.UTF8.GetString(_Buffer, 0, BytesRead);

      return true;
    }

    /// <summary>
    /// Writes WriteLength bytes from the start of Buffer, then reads into the same buffer from its
    /// start, so the command bytes are overwritten. ReadLength 0 means write only. -1 means read
    /// whatever the driver reports until it reports nothing. A positive value means read exactly
    /// that many, at most Buffer.Length.
    /// </summary>
    unsafe private static bool Serial(IntPtr Handle, byte[] Buffer, int WriteLength, int ReadLength, out int ReadResult)
    {
     ReadResult = 0;
      uint sbyteswritten = 0;
      uint rbyteswritten = 0;
      uint ReadRequested = (uint)ReadLength;

      uint PointerInc = 0;
      int ZeroReadCount = 0;

      if (WriteLength > 0)
      {
        fixed (byte* psbuff = Buffer)
        {
	        WriteFile(Handle, psbuff, (uint)WriteLength, out sbyteswritten, IntPtr.Zero);
          // NOTE, Legacy CE 2.0 uarts, eg Vision LED Clock & CDR read filters use CE wait object system calls to do serial io. This can result
          // in a context switching system lock whereby all threads are blocked onwaiting for a 10ms timeslice for the wifi module, causing very
          // poor performance of the enriched GUI process. The only solution is to not do serial IO! All serial io should be moved to drivers on
          // processor 3 and the GUI manager on processor 2 or 4.
        }
      }

      if (ReadLength == 0)
      {
        return true;
      }

      else if (ReadLength == -1)  // Read until no chars left
      {
        COMSTAT comstat = new COMSTAT();
        uint RxWaiting = 0;

        while (true)
        {
          System.Threading.Thread.Sleep(20); // It takes 15ms @9600 to support less then 1 ReadFile call (15ms) later on
          ClearCommError(_SerialHandle, ref RxWaiting, ref comstat);

          uint RxSize = comstat.cbOutQue;
          // The read is capped at the space left in the buffer. Once all 64 bytes are filled,
          // RxSize becomes 0 and the loop returns true, so any further bytes stay queued in the
          // driver.
          uint RxSpace = (uint)Buffer.Length - PointerInc;
          if (RxSize > RxSpace)
          {
            RxSize = RxSpace;
          }
          if (RxSize == 0)
          {
            return true;
          }


          fixed (byte* prbuff = Buffer)
          {
            ReadFile(Handle, prbuff + PointerInc, RxSize, out rbyteswritten, IntPtr.Zero);
          }

          PointerInc += rbyteswritten;
          ReadResult += (int)rbyteswritten;
        }
      }

      // Casting to uint means any negative length other than -1 becomes huge and is cut to the
      // buffer size. For example, -2 becomes 4294967294, which is capped to 64.
      if ((uint)ReadLength > (uint)Buffer.Length)
      {
        ReadLength = Buffer.Length;
        ReadRequested = (uint)ReadLength;
      }

      rbyteswritten = 0;
      while (true)
      {
        fixed (byte* prbuff = Buffer)
        {
          ReadFile(Handle, prbuff + PointerInc, ReadRequested, out rbyteswritten, IntPtr.Zero);
        }

        if (rbyteswritten == ReadRequested)
          break; // All read successfully

        ///////////////////////////////////////////
        if (ZeroReadCount >= 2)
        {
          return false;
        }
        if (rbyteswritten == 0)
        {
          ZeroReadCount++;
        }
        ///////////////////////////////////////////

        PointerInc += rbyteswritten; // Point to next location for next read
        // Only the remainder is asked for, at the next offset. For example, a request for 6 that
        // returns 4 moves the offset to 4 and asks for 2.
        ReadRequested -= rbyteswritten; // decrement total bytes remaining to read
      }

      // This is reached only when one ReadFile returned exactly the remaining count, so the full
      // requested length is reported.
      ReadResult = ReadLength; // If success ReadLength == Read Requested!
      return true;
    }


    // Writes a DWORD value under the registry location
    static private void SetKey(string Key, UInt32 Value)
    {
      // A failed write is ignored, so startup continues and the caller cannot tell whether the
      // value was stored.
      try
      {
        // Updated so that registry location is specific rather than letting dotnet calculate registry location.
        Microsoft.Win32.Registry.SetValue(REGISTRY_LOCATION,
                                          Key,
                                          Value,
                                          Microsoft.Win32.RegistryValueKind.DWord);
      }
      catch
      {   // Do nothing and gracefully let the caller handle the response.

      }
    }
  }
}
