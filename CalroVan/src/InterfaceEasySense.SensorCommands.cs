/*
 * Sends sensor and logger commands to an EasySense interface over its serial handles and turns the
 * replies into strings, numbers and cached calibration tables. Each request built here is eight
 * bytes in the shared m_buf: two command letters, parameter bytes, and a last byte holding the
 * byte-wrapped sum of the first seven. Replies land back in m_buf, so every call must finish
 * reading it before the next request overwrites it. Sensor strings, EEPROM access and single-byte
 * queries go through SensorSendCommandTo then SensorGetAccFrom. Calibration tables read by
 * ReadCalTable are kept in m_alSciwh under random handles for the storage methods.
 */
using JalreNex;
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace CalroVan {
  public partial class InterfaceEasySense: InterfaceBase {
    /// <summary>
    /// Shared by all instances; gives the handles under which calibration tables are stored in
    /// m_alSciwh.
    /// </summary>
    private static readonly Random s_rndHandle = new Random();

    public override bool SensorGetGeneralString(int nSensor, out string strGenStr) {
      EasySenseSensorOverride.ResultType Result;
      // The override lookup comes first; when it translates everything, the device is never
      // queried.
      m_eso.RIOS_GetGeneralString(out strGenStr, out Result);
      if(Result == EasySenseSensorOverride.ResultType.AllTranslated) return true;
      byte[] buf2 = new byte[32];
      strGenStr = "";
      // Two protocols: one bulk 'D','C' request, or one sensor command per character.
      if(GetInternalCapabilities(IntCapabilities.SensorRangeUseNewCommands) != 0) {
        int nSerial = 0;
        // On E1L the sensor number selects the serial handle and the device is always addressed as
        // sensor 0; an index past the handles returns true with an empty string.
        if(m_nModel == Model.E1L) {
          if(nSensor < m_ahSerial.Length) {
            nSerial = nSensor;
            nSensor = 0;
          }
          else return true;
        }
        m_buf[0] = (byte)'D';
        m_buf[1] = (byte)'C';
        m_buf[2] = (byte)nSensor;
        m_buf[3] = 0;
        m_buf[4] = 0;
        m_buf[5] = 0;
        m_buf[6] = 0;
        m_buf[7] = 0;
        // Byte arithmetic wraps, so the checksum is the sum modulo 256; for sensor 1 it is 68+67+1
        // = 136.
        for(int i=0; i<7; i++) m_buf[7] += m_buf[i];
        if(!Serial(m_ahSerial[nSerial], m_buf, 8, 4)) return false;

        // After the call, m_buf[2] holds the reply's total length and m_buf[3] its first
        // character; lengths below 3 are rejected.
        int nResultLength = m_buf[2];
        if(nResultLength < 3) return false;
        if(buf2.Length < nResultLength-3) buf2 = new byte[nResultLength-3];
        if(!Serial(m_ahSerial[nSerial], buf2, 0, nResultLength-3)) return false;
        // Worked case: a length of 10 gives 7 characters, m_buf[3] followed by buf2[0..5]; the
        // last of the 7 bytes read into buf2 is not appended.
        char[] c = new char[Math.Max(32, nResultLength)];
        c[0] = (char)m_buf[3];
        for(int i=1; i<nResultLength-3; i++) c[i]=(char)buf2[i-1];
        strGenStr = new string(c,0,nResultLength-3);
      }
      else {
        // At most 20 characters are fetched, each by sending its index and reading the answer
        // byte; a zero byte ends the string early.
        for(int nChar = 0; nChar < 20; nChar++) {
          if(!SensorSendCommandTo(nSensor, 2, 148, (byte)nChar, 0)) return false;
          byte cAcc;
          if(!SensorGetAccFrom(nSensor, out cAcc)) return false;
          if(cAcc == '\0') break;
          strGenStr += (char)cAcc;
        }
      }

      return true;
    }

    public override bool SensorGetRangeString(int nSensor, int nIndex, out string strRangeStr) {
      EasySenseSensorOverride.ResultType Result;
      // Same flow as SensorGetGeneralString, but the 'D','D' request and the per-character command
      // both also carry the range index.
      m_eso.RIOS_GetRangeString(nIndex, out strRangeStr, out Result);
      if(Result == EasySenseSensorOverride.ResultType.AllTranslated) return true;
      byte[] buf2 = new byte[32];
      strRangeStr = "";
      if(GetInternalCapabilities(IntCapabilities.SensorRangeUseNewCommands) != 0) {
        int nSerial = 0;
        if(m_nModel == Model.E1L) {
          if(nSensor < m_ahSerial.Length) {
            nSerial = nSensor;
            nSensor = 0;
          }
          else return true;
        }
        m_buf[0] = (byte)'D';
        m_buf[1] = (byte)'D';
        m_buf[2] = (byte)nSensor;
        m_buf[3] = (byte)nIndex;
        m_buf[4] = 0;
        m_buf[5] = 0;
        m_buf[6] = 0;
        m_buf[7] = 0;
        for(int i=0; i<7; i++) m_buf[7] += m_buf[i];
        // The first four reply bytes are the header; m_buf[2] is the reply length and m_buf[3] the
        // first character.
        if(!Serial(m_ahSerial[nSerial], m_buf, 8, 4)) return false;

        int nResultLength = m_buf[2];
        if(nResultLength < 3) return false;
        if(buf2.Length < nResultLength-3) buf2 = new byte[nResultLength-3];
        if(!Serial(m_ahSerial[nSerial], buf2, 0, nResultLength-3)) return false;
        // Sized to at least 32 and at least the reply length, so the copy below never runs past
        // the array.
        char[] c = new char[Math.Max(32, nResultLength)];
        c[0] = (char)m_buf[3];
        for(int i=1; i<nResultLength-3; i++) c[i]=(char)buf2[i-1];
        strRangeStr = new string(c,0,nResultLength-3);
      }
      else {
        for(int nChar = 0; nChar < 20; nChar++) {
          // Range index and character index travel as the two parameters; a zero answer byte or 20
          // characters ends the loop.
          if(!SensorSendCommandTo(nSensor, 3, 149, (byte)nIndex, (byte)nChar)) return false;
          byte cAcc;
          if(!SensorGetAccFrom(nSensor, out cAcc)) return false;
          if(cAcc == '\0') break;
          strRangeStr += (char)cAcc;
        }
      }

      return true;
    }

    public override bool SensorGetUserCalibrationType(int nSensor, int nRange, out int nCalbrationType) {
      nCalbrationType = 0;
      // PrimaryLogger is not asked and always reports type 0.
      if(m_nModel == Model.PrimaryLogger) return true;

      if(!SensorSendCommandTo(nSensor, 2, 150, (byte)nRange, 0)) return false;
      byte cAcc;
      if(!SensorGetAccFrom(nSensor, out cAcc)) return false;
      nCalbrationType = cAcc;

      return true;
    }

    public override bool SensorGetFirmwareVersionNumber(int nSensor, out int nVersion) {
      nVersion = 0;
      // The reply is a single byte, read back with SensorGetAccFrom after the command is
      // acknowledged.
      if(!SensorSendCommandTo(nSensor, 1, 134, 0, 0)) return false;
      byte cAcc;
      if(!SensorGetAccFrom(nSensor, out cAcc)) return false;
      nVersion = cAcc;

      return true;
    }

    public override bool ReadLoggerString(out string strModel, out string strFirmware) {
      switch(m_nModel) {
        case Model.Interface: strModel = MT.LU("IES_ITYPE_INTFCE"); break;
        case Model.RealTime: strModel = MT.LU("IES_ITYPE_REALTM"); break;
        case Model.Logger: strModel = MT.LU("IES_ITYPE_LOGGER"); break;
        // Each known model maps to a localised text key; unknown values fall to the default key.
        case Model.Advanced: strModel = MT.LU(""); break;
        case Model.Fast: strModel = MT.LU("IES_ITYPE_FAST"); break;
        case Model.Professional: strModel = MT.LU("IES_ITYPE_PRO"); break;
        case Model.Flash: strModel = MT.LU("IES_ITYPE_FLASH"); break;
        case Model.QAdvanced: strModel = MT.LU("IES_ITYPE_QADV"); break;
        case Model.Q3: strModel = MT.LU("IES_ITYPE_Q3"); break;
        case Model.Q5: strModel = MT.LU("IES_ITYPE_Q5"); break;
        case Model.Link: strModel = MT.LU("IES_ITYPE_LINK"); break;
        case Model.QTimer: strModel = MT.LU("IES_ITYPE_QTIMER"); break;
        case Model.Q3p: strModel = MT.LU("IES_ITYPE_Q3P"); break;
        case Model.Q5p: strModel = MT.LU("IES_ITYPE_Q5P"); break;
        case Model.E1L: strModel = MT.LU("IES_ITYPE_1Link"); break;
        case Model.E3L: strModel = MT.LU("IES_ITYPE_3Link"); break;
        case Model.E4L: strModel = MT.LU("IES_ITYPE_4Link"); break;
        case Model.VisionCE: strModel = MT.LU("IES_ITYPE_VisionCE"); break;
        case Model.VisionPC: strModel = MT.LU("IES_ITYPE_VisionPC"); break;
        case Model.PrimaryLogger: strModel = MT.LU("IES_ITYPE_PRIMARY"); break;
        default: strModel = MT.LU("IES_ITYPE_UNKNOWN"); break;
      }
      // High nibble is the major and low nibble the minor number; a stored version of 0x23 gives
      // "2.3".
      strFirmware = (m_nFirmwareVersion>>4).ToString()+"."+(m_nFirmwareVersion&15).ToString();
      return true;
    }

    public override bool ReadSerialString(out string str) {
      str = "";

      // -1 means the device has no serial number, which is reported as success with an empty
      // string.
      int nMethod = GetInternalCapabilities(IntCapabilities.SerialNumberFormat);
      if(nMethod == -1) {
        return true;
      }
      if(nMethod == 0) {
        //Old protocol 
        m_buf[0] = (byte)'A';
        m_buf[1] = (byte)'L';
        m_buf[2] = 0;
        m_buf[3] = 0;
        m_buf[4] = 0;
        m_buf[5] = 0;
        m_buf[6] = 0;
        m_buf[7] = 0;
        for(int i=0; i<7; i++) m_buf[7] += m_buf[i];
        if(!Serial(m_ahSerial[0], m_buf, 8, 5)) return false;

        // The first four reply bytes form a big-endian number; bytes 0,1,0,2 give 65538.
        str = (m_buf[0]* 0x1000000 + m_buf[1] * 0x10000 + m_buf[2] * 0x100 + m_buf[3]).ToString();
        return true;
      }
      else if(nMethod == 1) { 
        //New protocol
        m_buf[0] = (byte)'A';
        m_buf[1] = (byte)'L';
        m_buf[2] = 1;
        m_buf[3] = 0;
        m_buf[4] = 0;
        m_buf[5] = 0;
        m_buf[6] = 0;
        m_buf[7] = 0;
        for(int i=0; i<7; i++) m_buf[7] += m_buf[i];
        if(!Serial(m_ahSerial[0], m_buf, 8, 4)) return false;

        // An error reply makes the call return false after the extra byte is consumed.
        if(!CheckResponseOKAndTidy()) return false;

        // m_buf[2] counts three header bytes plus the characters; a count of exactly 3 gives an
        // empty string.
        int nLength = m_buf[2]-3;
        if(nLength < 0) return false;
        if(nLength == 0) return true;

        // The first character is saved before the next read reuses m_buf from index 0.
        char c = Convert.ToChar(m_buf[3]);

        if(!Serial(m_ahSerial[0], m_buf, 0, nLength)) {
          return false;
        }
        else {
          StringBuilder sb = new StringBuilder();
          sb.AppendFormat(CultureInfo.InvariantCulture, "{0}", c);

          // nLength bytes were read but only the first nLength-1 are appended, so a length byte of
          // 8 yields m_buf[3] plus four more characters.
          for(int i=0; i<nLength-1; i++) {
            c = Convert.ToChar(m_buf[i]);
            sb.AppendFormat(CultureInfo.InvariantCulture, "{0}", c);
          }
          str = sb.ToString();
          return true;
        }
      }
      else {
        //Impossible
        MessageBox.Show("Program Bug");
        return true;
      }
    }


    /// <summary>
    /// Shared first half of the sensor command pair; the caller then reads the result with
    /// SensorGetAccFrom where one is expected. On E1L, an out-of-range sensor returns true without
    /// sending anything.
    /// </summary>
    private bool SensorSendCommandTo(int nSensor, byte cNumBytes, byte cCommand, byte cParam1, byte cParam2) {
      int nSerial = 0;
      if(m_nModel == Model.E1L) {
        if(nSensor < m_ahSerial.Length) {
          nSerial = nSensor;
          nSensor = 0;
        }
        else return true;
      }
      m_buf[0] = (byte)'S';
      m_buf[1] = (byte)'G';
      m_buf[2] = (byte)nSensor;
      m_buf[3] = cNumBytes;
      m_buf[4] = cCommand;
      m_buf[5] = cParam1;
      m_buf[6] = cParam2;
      m_buf[7] = 0;
      for(int i=0; i<7; i++) m_buf[7] += m_buf[i];
      if(!Serial(m_ahSerial[nSerial], m_buf, 8, 5)) return false;

      // Only an acknowledgement spelling "SACK" in the first four bytes counts as success.
      if((m_buf[0] != 'S') || (m_buf[1] != 'A') || (m_buf[2] != 'C') || (m_buf[3] != 'K')) return false;
      return true;
    }

    /// <summary>
    /// Reads the single result byte of the last sensor command with an 'S','H' request. On an
    /// out-of-range E1L sensor it returns true with 0, which makes the string loops above end with
    /// an empty string.
    /// </summary>
    private bool SensorGetAccFrom(int nSensor, out byte cAcc) {
      cAcc = 0;

      int nSerial = 0;
      if(m_nModel == Model.E1L) {
        if(nSensor < m_ahSerial.Length) {
          nSerial = nSensor;
          nSensor = 0;
        }
        else return true;
      }

      m_buf[0] = (byte)'S';
      m_buf[1] = (byte)'H';
      m_buf[2] = (byte)nSensor;
      m_buf[3] = 0;
      m_buf[4] = 0;
      m_buf[5] = 0;
      m_buf[6] = 0;
      m_buf[7] = 0;
      for(int i=0; i<7; i++) m_buf[7] += m_buf[i];
      if(!Serial(m_ahSerial[nSerial], m_buf, 8, 5)) return false;

      // A valid answer starts with "PT" and carries the value in its third byte.
      if(m_buf[0] != 'P' || m_buf[1] != 'T') return false;
      cAcc = m_buf[2];

      return true;
    }

    public override bool SensorLoadCalTableToStorage(int nChannel, out int nHandle) {
      nHandle = 0;

      //Read whole table, and load into cache
      SensorCalInfo sci = new SensorCalInfo();
      // Set 255 asks for the whole table; on failure no handle is created and nHandle stays 0.
      if(!ReadCalTable(nChannel, 255, ref sci)) return false;

      //Then do our Easy-Sense special bit ...
      SensorCalInfoWithHandle sciwh = new SensorCalInfoWithHandle();
      sciwh.sci = sci;
      // Random.Next never returns a negative value, but handles can repeat; lookups and deletion
      // then act on the first entry with that handle.
      nHandle = s_rndHandle.Next();
      sciwh.nHandle = nHandle;

      m_alSciwh.Add(sciwh);

      return true;
    }

    public override void SensorDeleteCalTableFromStorage(int nHandle) {
      int i=0;
      // Removes only the first match and breaks at once, so the foreach does not step on over the
      // changed list; an unknown handle removes nothing.
      foreach(SensorCalInfoWithHandle Sciwh in m_alSciwh) {
        if(Sciwh.nHandle == nHandle) {
          m_alSciwh.RemoveAt(i);
          break;
        }
        i++;
      }
    }

    public override bool SensorReadRawADC(int nChannel, out int nRawAdc) {
      nRawAdc = 0;
      m_buf[0] = (byte)'A';
      m_buf[1] = (byte)'E';
      m_buf[2] = (byte)nChannel;
      m_buf[3] = 0;
      m_buf[4] = 0;
      m_buf[5] = 0;
      m_buf[6] = 0;
      m_buf[7] = 0;
      for(int i=0; i<7; i++) m_buf[7] += m_buf[i];
      // Always sent on the first serial handle, with no E1L remapping of the channel.
      if(!Serial(m_ahSerial[0], m_buf, 8, 5)) return false;

      // Two reply bytes form a 16-bit value, high byte first; 0x12,0x34 gives 4660.
      nRawAdc = m_buf[2]*256+m_buf[3];

      return true;
    }

    public override bool SensorGetDetailsOfStorage(int nHandle, out string strName, out string strUnits, out float fMin, out float fMax, out int nDps, out SensorClass nSensorClass, out int nSensorID, out bool bIsNoSensor, out int nFirstADC, out int[] anCalPoints) {
      // Defaults are set first so every out value is assigned even when the handle is not found.
      strName = "";
      strUnits = "";
      fMin = 0;
      fMax = 100;
      nDps = 1;
      nSensorClass = SensorClass.SC00_NoSensor;
      nSensorID = 0;
      bIsNoSensor = false;
      nFirstADC = 0;
      anCalPoints = null;

      bool bDone = false;
      SensorCalInfo sci = new SensorCalInfo();
      foreach(SensorCalInfoWithHandle Sciwh in m_alSciwh) {
        if(Sciwh.nHandle == nHandle) {
          bDone = true;
          sci = Sciwh.sci;
          break;
        }
      }
      if(!bDone) return false;

      strName = sci.strName;
      strUnits = sci.strUnits;
      // Ordered with Min and Max so a falling table still gives fMin <= fMax; fFirst 100 and fLast
      // -10 give -10 and 100.
      fMin = Math.Min(sci.fFirst, sci.fLast);
      fMax = Math.Max(sci.fLast, sci.fFirst);
      nDps = sci.nDps;
      nSensorClass = sci.nSensorClass;
      nSensorID = sci.nSensorID;
      bIsNoSensor = sci.bIsNoSensor;
      nFirstADC = sci.nFirstADC;
      // The array itself is handed out, so changes by the caller reach the stored table.
      anCalPoints = sci.nCalData;

      return true;
    }

    public override bool SensorCalibrateAdcAgainstStorage(int nRawAdc, int nHandle, out float fResult) {
      fResult = 0;

      bool bDone = false;
      SensorCalInfo sci = new SensorCalInfo();
      foreach(SensorCalInfoWithHandle Sciwh in m_alSciwh) {
        if(Sciwh.nHandle == nHandle) {
          bDone = true;
          sci = Sciwh.sci;
          break;
        }
      }
      if(!bDone) return false;

      // Conversion uses the cached table only; nothing is sent to the device.
      fResult = Calibrate(nRawAdc, ref sci);

      return true;
    }

    public override bool SensorProgramEEPROM(int nSensor, int nAddress, byte cData) {
      // The address goes out as high then low byte; 0x1234 becomes 0x12 and 0x34, and bits above
      // 16 are dropped.
      if(!SensorSendCommandTo(nSensor, 3, 131, (byte)((nAddress&0xff00)/0x100), (byte)(nAddress&0xff))) return false;
      if(!SensorSendCommandTo(nSensor, 2, 132, cData, 0)) return false;
      // A 5 ms pause follows each byte written, before the next command can be sent.
      Thread.Sleep(5);
      return true;
    }

    public override bool SensorReadEEPROM(int nSensor, int nAddress, out byte cData) {
      cData = 0;
      if(!SensorSendCommandTo(nSensor, 3, 131, (byte)((nAddress&0xff00)/0x100), (byte)(nAddress&0xff))) return false;
      // Same address step as the write, then a read command whose single result byte comes back
      // through SensorGetAccFrom.
      if(!SensorSendCommandTo(nSensor, 1, 133, 0, 0)) return false;
      if(!SensorGetAccFrom(nSensor, out cData)) return false;

      return true;
    }

    public override bool StartRangeOverrideStrings(int nSensorID) {
      // Only forwards to the override lookup; the device is not contacted.
      m_eso.RIOS_StartLookingUpRangeStrings(nSensorID);

      return true;
    }

    public override bool StopRangeOverrideStrings() {
      m_eso.RIOS_StopLookingUpRangeStrings();

      return true;
    }

    public override int GetChannelANo() {
      // The channel numbers come straight from the capability table, whatever value it holds.
      return GetInternalCapabilities(IntCapabilities.DigitalAChannel);
    }

    public override int GetChannelBNo() {
      return GetInternalCapabilities(IntCapabilities.DigitalBChannel);
    }
    /// <summary>
    /// Reads a calibration table from the device into sci and fills in names from the override
    /// lookup. Up to two attempts are made: a failed serial exchange first resyncs the port, and a
    /// bad reply, short length or checksum mismatch just retries. On E1L an out-of-range channel
    /// skips the device and becomes a no-sensor table with one calibration point.
    /// </summary>
    private bool ReadCalTable(int nChannel, int nSet, ref SensorCalInfo sci) {
      bool bCanUseExtended = false;
      if(GetInternalCapabilities(IntCapabilities.SupportsExtendedCalTable) == 1) bCanUseExtended = true;

      // The unmapped channel is kept for the range query at the end, which does its own E1L
      // mapping.
      int originalChannel = nChannel;
      int nSerial = 0;
      bool bReadTable = true;
      if(m_nModel == Model.E1L) {
        if(nChannel < m_ahSerial.Length) {
          nSerial = nChannel;
          nChannel = 0;
        }
        else {
          sci.nSensorID = 0;
          sci.nNumCalPoints = 1;
          sci.nCalData = new int[1];
          bReadTable = false;
        }
      }

      if(bReadTable) {
        //Establish how many data items there are
        byte[] abSize = new byte[4];
        int i;
        bool bParsed = false;
        for(int nAttempt = 0; nAttempt < 2 && !bParsed; nAttempt++) {
          m_buf[0] = (byte)'A';
          m_buf[1] = (byte)'J';
          m_buf[2] = (byte)nSet;
          m_buf[3] = (byte)nChannel;
          if(!bCanUseExtended) {
            m_buf[4] = 0;
          }
          else {
            // Byte 4 asks for the extended table format only when the capability reports exactly
            // 1.
            m_buf[4] = 1;
          }
          m_buf[5] = 0;
          m_buf[6] = 0;
          m_buf[7] = 0;
          for(i=0; i<7; i++) m_buf[7] += m_buf[i];

          if(!Serial(m_ahSerial[nSerial], m_buf, 8, 4)) {
            if(!ReSync()) return false;
            continue;
          }
          if(!CheckResponseOKAndTidy()) continue;
          // The header is saved because the following reads reuse m_buf from index 0.
          for(i=0; i<4; i++) abSize[i] = m_buf[i];
          if(abSize[2] < 3) continue;

          if(m_nModel != Model.PrimaryLogger) {
            // The rest of the table lands at m_buf[0] and is moved up by four behind the restored
            // header; the loop runs downward so no byte is overwritten before it moves.
            if(!Serial(m_ahSerial[nSerial], m_buf, 0, abSize[2]-3)) continue;
            for(i=abSize[2]; i>3; i--) {
              m_buf[i] = m_buf[i-4];
            }
            m_buf[0] = abSize[0];
            m_buf[1] = abSize[1];
            m_buf[2] = abSize[2];
            m_buf[3] = abSize[3];
          }
          else {
            //work out number of packets to receive all data
            int nNumPackets = ((abSize[2]-3)-1)/58+1;  //add 1, as always a CS
            byte[][] bChunk = new byte[nNumPackets][];
            int nDataToGet = abSize[2] - 3;   //do +3 to get total bytes
            bool bChunksOk = true;
            for(int nChunk = 0; nChunk < nNumPackets; nChunk++) {
              bChunk[nChunk] = new byte[64];
              int nSize;
              if(nDataToGet >= 58) {
                nSize = 58;
              }
              else {
                nSize = nDataToGet;
              }
              nDataToGet -= 58;
              if(!Serial(m_ahSerial[nSerial], bChunk[nChunk], 0, nSize)) {
                bChunksOk = false;
                break;
              }
            }
            if(!bChunksOk) continue;

            m_buf[0] = abSize[0];
            m_buf[1] = abSize[1];
            m_buf[2] = abSize[2];
            m_buf[3] = abSize[3];
            //Now stitch back together
            for(int nChunk = 0; nChunk < nNumPackets; nChunk++) {
              int nPos = 4 + nChunk * 58;
              for(i=0; i<58; i++) {
                m_buf[nPos++] = bChunk[nChunk][i];
              }
            }
          }
          // With length L, bytes 0..L-1 are summed and compared with byte L; for L = 10 the
          // checksum is m_buf[10].
          if(!CheckCS(abSize[2])) continue;

          if(m_nModel == Model.Interface) {
            // Interface tables get a zero inserted at index 3 and the length raised by one before
            // parsing; the downward loop keeps bytes from being overwritten.
            for(i=m_buf[2]+1; i>=4; i--) m_buf[i] = m_buf[i-1];
            m_buf[3] = 0;
            m_buf[2]++;
          }

          bParsed = ParseCalTable(m_buf, ref sci, bCanUseExtended);
        }
        if(!bParsed) return false;
      }

      // Sensor ID 0 means no calibration storage, so the channel's own defaults fill the table and
      // the single calibration point is set to full scale, 4095 on Interface and 65535 otherwise.
      // This needs nCalData to hold at least one element.
      if(sci.nSensorID == 0) {
        //'First we deal with the situation where we're not using a calibration storage
        string strName, strUnits;
        float fFirst, fLast;
        int nDps;
        SensorClass nSensorClass;
        GetNoSensorChannelInfo(out strName, out strUnits, out fFirst, out fLast, out nDps, out nSensorClass);
        sci.strName = strName;
        sci.strUnits = strUnits;
        sci.fFirst = fFirst;
        sci.fLast = fLast;
        sci.nDps = nDps;
        sci.nSensorClass = nSensorClass;
        sci.bIsNoSensor = true;
        sci.nFirstADC = 0;
        if(m_nModel == Model.Interface)
          sci.nCalData[0] = 4095;
        else
          sci.nCalData[0] = 65535;
      }
      else sci.bIsNoSensor = false;

      if(m_nModel == Model.Interface) return true; //Interface does not have range

      EasySenseSensorOverride.ResultType Result;
      // Name and units are passed by ref, so a failed lookup leaves the values from the sensor in
      // place.
      m_eso.RIOS_GetCalibrationString(sci.nSensorID, 0, EasySenseSensorOverride.LookupSpecified.JustSensorID, ref sci.strName, ref sci.strUnits, out Result);
      if(InterfaceBase.m_bDebugMode) if(Result == EasySenseSensorOverride.ResultType.NotFound) MessageBox.Show("The sensor was not found in the lookup table. SensorID=" + sci.nSensorID + ". Name (English)=" + sci.strName, "Development Error");

      // The range-specific lookup runs only for whole-table reads (set 255), using the device's
      // current range on the original channel.
      if(Result == EasySenseSensorOverride.ResultType.ReDoWithRange) {
        if(nSet == 255) {
          int nRange;
          if(!SensorGetCurrentRange(originalChannel, out nRange)) return false;
          m_eso.RIOS_GetCalibrationString(sci.nSensorID, nRange, EasySenseSensorOverride.LookupSpecified.SensorIDAndRange, ref sci.strName, ref sci.strUnits, out Result);
          if(InterfaceBase.m_bDebugMode) if(Result == EasySenseSensorOverride.ResultType.NotFound) MessageBox.Show("The sensor was not found in the lookup table. SensorID=" + sci.nSensorID + ". Name (English)=" + sci.strName + ". Range=" + nRange, "Development Error");
        }
      }
      //If both id and range lookups failed, then just keep the name supplied by the sensor.

      return true;
    }

    /// <summary>
    /// Closes the port, resets the device, waits 100 ms and reopens; false only if reopening fails.
    /// </summary>
    private bool ReSync() {
      Close();
      Vision.visionPicReset();
      Thread.Sleep(100);
      //try again
      if(!Open()) return false;
      return true;
    }

    private bool Resync_SerialAdvanced() {
      Win32.DCB dcb = new Win32.DCB();
      dcb.DCBlength = Marshal.SizeOf(typeof (Win32.DCB));

      //Get device into synch - each call has been tested to be neccesary
      Thread.Sleep(20);
      //Clear DTR
      Win32.EscapeCommFunction(m_ahSerial[0], 6);
      // EscapeCommFunction 6 clears DTR and 5 sets it, giving a low-then-high pulse before the
      // baud change.
      Thread.Sleep(20);
      //Set DTR
      Win32.EscapeCommFunction(m_ahSerial[0], 5);

      //NOTE The following follows the example code from Microsoft - thinking is that although 9600 is desired, have to get to an unknown baud rate first to stir up the device
      Win32.GetCommState(m_ahSerial[0], ref dcb);
      dcb.BaudRate = 9600; //Need to set to 38400 (so start at a different rate)
      Win32.SetCommState(m_ahSerial[0], ref dcb);
      //pause
      Thread.Sleep(50);
      Win32.PurgeComm(m_ahSerial[0], 8); //PURGE_RXCLEAR
      Win32.PurgeComm(m_ahSerial[0], 4); //PURGE_TXCLEAR

      //turn off pic kit, and test to see if anyone out there
      m_buf[0] = (byte)'A';
      m_buf[1] = (byte)'A';
      m_buf[2] = 0;
      m_buf[3] = 0;
      m_buf[4] = 0;
      m_buf[5] = 0;
      m_buf[6] = 0;
      // The fixed checksum equals 'A' + 'A' = 65 + 65 = 130, as the sum loop would give.
      m_buf[7] = 130;
      if(!Serial(m_ahSerial[0], m_buf, 8, 5)) return false;
      // A live device answers "SV" with a checksum over bytes 0..3 in byte 4; anything else ends
      // the resync.
      if(m_buf[0] != 'S' || m_buf[1] != 'V' || !CheckCS(4)) return false;

      m_buf[0] = (byte)'A';
      m_buf[1] = (byte)'F';
      m_buf[2] = 2;
      m_buf[3] = 0;
      m_buf[4] = 0;
      m_buf[5] = 0;
      m_buf[6] = 0;
      m_buf[7] = 0;
      for(int i=0; i<7; i++) m_buf[7] += m_buf[i];
      if(!Serial(m_ahSerial[0], m_buf, 8, 5)) return false;

      // The pause lets the device settle before the host side switches to 38400 to match it.
      Thread.Sleep(100);
      //uprate
      Win32.GetCommState(m_ahSerial[0], ref dcb);
      dcb.BaudRate = 38400;
      Win32.SetCommState(m_ahSerial[0], ref dcb);
      //pause
      Win32.PurgeComm(m_ahSerial[0], 8); //PURGE_RXCLEAR

      return true;
    }

    /// <summary>
    /// nPosition is both the count of bytes summed from m_buf[0] and the index of the expected
    /// checksum; CheckCS(4) sums bytes 0..3 and compares with byte 4. The sum and index live in the
    /// fields _CsByte and _CsIndex.
    /// </summary>
    private bool CheckCS(int nPosition) {
      _CsByte = 0;
      for(_CsIndex = 0; _CsIndex < nPosition; _CsIndex++) _CsByte += m_buf[_CsIndex];
      if(_CsByte != m_buf[nPosition]) return false;
      return true;
    }

    /// <summary>
    /// Checks the first four reply bytes against five four-letter error replies beginning with 'S'.
    /// On a match one further byte is read from the first serial handle before returning false; any
    /// other reply returns true.
    /// </summary>
    private bool CheckResponseOKAndTidy() {
      if(m_buf[0] == 'S' && m_buf[1] == 'N' && m_buf[2] == 'A' && m_buf[3] == 'K' ||
        m_buf[0] == 'S' && m_buf[1] == 'C' && m_buf[2] == 'K' && m_buf[3] == 'S' ||
        m_buf[0] == 'S' && m_buf[1] == 'I' && m_buf[2] == 'N' && m_buf[3] == 'V' ||
        m_buf[0] == 'S' && m_buf[1] == 'I' && m_buf[2] == 'N' && m_buf[3] == 'M' ||
        m_buf[0] == 'S' && m_buf[1] == 'D' && m_buf[2] == 'S' && m_buf[3] == 'O') {
        Serial(m_ahSerial[0], m_buf, 0, 1); //tidy up
        return false;
      }
      return true;
    }
  }
}
