using System;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using JalreNex;

namespace CalroVan
{
	/// <summary>
	/// The serial exchange, the calibration table reader, the Flash open and the streaming and
	/// sharing members of InterfaceBase.
	/// </summary>
	public partial class InterfaceEasySense : InterfaceBase
	{
		// Streamed real-time readings (RealTimeStreamStart).
		private InterfaceEasySenseHidStream m_rts = null;
		// The connection to a shared logger, given by GiveValidIp.
		private System.Net.Sockets.TcpClient m_tcpLogger = null;

		/// <summary>
		/// Writes nWrite bytes of buf, then reads exactly nRead bytes back into buf from index 0.
		/// nWrite 0 only reads, nRead 0 only writes. Each read waits as long as the port's
		/// timeouts allow (100 ms in all, set by OpenCOM); a read that brings nothing more ends
		/// the wait, and fewer than nRead bytes make the call fail.
		/// </summary>
		internal unsafe bool Serial(IntPtr hSerial, byte[] buf, int nWrite, int nRead)
		{
			uint dwDone;
			if(nWrite > 0)
			{
				fixed(byte* p = &buf[0])
				{
					if(!Win32.WriteFile(hSerial, p, (uint)nWrite, out dwDone, IntPtr.Zero) || dwDone != nWrite)
						return false;
				}
			}
			int nGot = 0;
			while(nGot < nRead)
			{
				fixed(byte* p = &buf[nGot])
				{
					if(!Win32.ReadFile(hSerial, p, (uint)(nRead - nGot), out dwDone, IntPtr.Zero))
						return false;
				}
				if(dwDone == 0)
					return false;
				nGot += (int)dwDone;
			}
			return true;
		}

		/*-------------------------
			Item: ParseCalTable

			Details:
			Reads a sensor calibration table (the reply to AJ, with its length in buf[2] and its
			checksum at buf[buf[2]]) into sci. Multi-byte numbers are big-endian, floats are
			IEEE single precision (as in the timing header). The table starts at buf[3]:

			[3-4]   sensor ID; 0 = no sensor, and then the table may end here. (The Interface
			        model sends a one-byte ID; ReadCalTable inserts the 0 high byte.)
			[5]     sensor class (SensorClass, 0 to 35)
			[6]     decimal places
			[7-10]  value at the first calibration point (fFirst)
			[11-14] value at the last calibration point (fLast)
			[15-16] raw ADC of the first point (nFirstADC)
			[17]    number of calibration points n (at least 2)
			[18..]  n-1 ADC widths of the steps between the points, 2 bytes each
			then    the name (one length byte, then ASCII), the units (the same)
			then, only in the extended table (AJ byte 4 = 1): the sensor type (SensorType),
			        the settle time in ms (2 bytes). The standard table has analogue sensors
			        that need no settle time.

			Returns FALSE when the table is shorter than its fields.
		  -------------------------*/
		private bool ParseCalTable(byte[] buf, ref SensorCalInfo sci, bool bCanUseExtended)
		{
			int nEnd = buf[2];
			int n = 3;
			if(nEnd < n + 2)
				return false;
			sci.nSensorID = buf[n] * 256 + buf[n + 1];
			n += 2;
			if(sci.nSensorID == 0)
			{
				sci.nSensorClass = SensorClass.SC00_NoSensor;
				sci.nNumCalPoints = 2;
				sci.nCalData = new int[1];
				sci.nSensorType = SensorType.None;
				sci.nSettleTime = 0;
				return true;
			}
			if(nEnd < n + 13)
				return false;
			sci.nSensorClass = (SensorClass)buf[n++];
			sci.nDps = buf[n++];
			sci.fFirst = ReadFloat(buf, n);
			sci.fLast = ReadFloat(buf, n + 4);
			n += 8;
			sci.nFirstADC = buf[n] * 256 + buf[n + 1];
			n += 2;
			sci.nNumCalPoints = buf[n++];
			if(sci.nNumCalPoints < 2 || nEnd < n + (sci.nNumCalPoints - 1) * 2)
				return false;
			sci.nCalData = new int[sci.nNumCalPoints - 1];
			for(int i = 0; i < sci.nNumCalPoints - 1; i++, n += 2)
				sci.nCalData[i] = buf[n] * 256 + buf[n + 1];
			if(!ReadCalString(buf, ref n, nEnd, out sci.strName)) return false;
			if(!ReadCalString(buf, ref n, nEnd, out sci.strUnits)) return false;
			sci.nSensorType = SensorType.Analogue;
			sci.nSettleTime = 0;
			if(bCanUseExtended)
			{
				if(nEnd < n + 3)
					return false;
				sci.nSensorType = (SensorType)buf[n];
				sci.nSettleTime = buf[n + 1] * 256 + buf[n + 2];
			}
			return true;
		}

		private static float ReadFloat(byte[] buf, int n)
		{
			byte[] ab = new byte[] { buf[n + 3], buf[n + 2], buf[n + 1], buf[n] };
			return BitConverter.ToSingle(ab, 0);
		}

		private static bool ReadCalString(byte[] buf, ref int n, int nEnd, out string str)
		{
			str = "";
			if(n >= nEnd || n + 1 + buf[n] > nEnd)
				return false;
			str = Encoding.ASCII.GetString(buf, n + 1, buf[n]);
			n += 1 + buf[n];
			return true;
		}

		/// <summary>
		/// Opens the Flash port: a device handle, not a UART, so the line is not set up (no speed,
		/// DTR or speed change). The device is identified by AA as on a COM port, and the open
		/// fails with the same messages when it does not answer or names an unknown model.
		/// </summary>
		private bool OpenFlash(bool bShowEnhancedDialogue)
		{
			for(_OpenRetry = 0; ; _OpenRetry++)
			{
				m_ahSerial = new IntPtr [1];
				m_ahSerial[0] = JalreNex.Win32.CreateFile(m_strComPort, (uint)(JalreNex.Win32.GENERIC_READ | JalreNex.Win32.GENERIC_WRITE), 0, 0, JalreNex.Win32.OPEN_EXISTING, 0, 0);
				if(m_ahSerial[0].ToInt32() != -1)
					break;
				Close();
				if(_OpenRetry + 1 >= OPEN_PORT_RETRY_MAX)
				{
					JalreNex.RTLHelp.RTLMessageBoxShow(JalreNex.MT.LU("IES_E8_B"), JalreNex.MT.LU("IES_E8_H"), MessageBoxButtons.OK);
					return false;
				}
				Thread.Sleep(10);
			}
			JalreNex.Win32.COMMTIMEOUTS ct = new JalreNex.Win32.COMMTIMEOUTS();
			ct.ReadTotalTimeoutConstant = 100;
			ct.WriteTotalTimeoutConstant = 100;
			JalreNex.Win32.SetCommTimeouts(m_ahSerial[0], ref ct);

			// A1 - SV.
			m_buf[0] = (byte)('A');
			m_buf[1] = (byte)('A');
			for(int i=2; i<7; i++)
				m_buf[i] = 0;
			m_buf[7] = 0x82;
			if(Serial(m_ahSerial[0], m_buf, 8, 5) == false || m_buf[0] != 'S' || m_buf[1] != 'V')
			{
				JalreNex.RTLHelp.RTLMessageBoxShow(JalreNex.MT.LU("IES_E8_B"), JalreNex.MT.LU("IES_E8_H"), MessageBoxButtons.OK);
				Close();
				return false;
			}
			m_nModel = (InterfaceEasySense.Model)m_buf[2];
			m_nFirmwareVersion = m_buf[3];
			if(Enum.IsDefined(typeof(InterfaceEasySense.Model), m_nModel) == false)
			{
				JalreNex.RTLHelp.RTLMessageBoxShow(JalreNex.MT.LU("IES_E4_B"), JalreNex.MT.LU("IES_E4_H"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
				Close();
				return false;
			}
			return true;
		}

		/// <summary>
		/// The logger on this interface's own port is local until a shared logger on the network
		/// is given (GiveValidIp); this program controls the logger either way.
		/// </summary>
		public override void GetLocalConnectState(out bool bIsLocal, out bool bControlling, out string strPort)
		{
			bIsLocal = (m_tcpLogger == null);
			bControlling = true;
			strPort = m_strComPort;
		}

		public override void GiveValidIp(System.Net.Sockets.TcpClient tcpLogger)
		{
			m_tcpLogger = tcpLogger;
		}

		/// <summary>
		/// A logger on a serial port answers no WiFi discovery, so there is nothing to switch off:
		/// discovery is off for it whichever is asked.
		/// </summary>
		public override bool DisableWiFiDiscovery(bool bDisable)
		{
			return bDisable;
		}

		/// <summary>
		/// Takes the newest sample of the stream as the raw readings of all eight channels.
		/// </summary>
		public override bool HidReadAllChannels(InterfaceEasySenseHidStream hidStream)
		{
			int[] anRaw;
			if(!hidStream.ReadLatest(out anRaw))
				return false;
			for(int i = 0; i < 8; i++)
				m_nRawData[i] = anRaw[i];
			return true;
		}

		public override void RealTimeStreamStart(TimeSpan tsInterval)
		{
			for(int i = 0; i < 8; i++)
				ReadCalTable(i, 0xff, ref m_aSensorCalInfo[i]);
			m_rts = new InterfaceEasySenseHidStream(this);
			m_rts.SetupHidLogStream(tsInterval);
		}

		public override void RealTimeStreamStop()
		{
			if(m_rts != null)
			{
				m_rts.StopStream();
				m_rts.Dispose();
				m_rts = null;
			}
		}

		public override bool RealTimeStreamGetData(ref float[] afValues, ref bool bNewData)
		{
			int[] anRaw;
			bNewData = false;
			if(m_rts == null)
				return false;
			if(!m_rts.ReadNext(out anRaw, out bNewData))
				return false;
			if(bNewData)
			{
				for(int i = 0; i < 8 && i < afValues.Length; i++)
				{
					m_nRawData[i] = anRaw[i];
					afValues[i] = Calibrate(anRaw[i], ref m_aSensorCalInfo[i]);
				}
			}
			return true;
		}

		// The open serial handle, for the stream classes.
		internal IntPtr SerialHandle
		{
			get { return m_ahSerial == null ? IntPtr.Zero : m_ahSerial[0]; }
		}
	}
}
