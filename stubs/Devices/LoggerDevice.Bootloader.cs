// Stand-in for the boot code of the handheld's PIC (the logger of LoggerDevice), as the updater
// (VisionUpdate, UpdaterForm.PIC_ThreadProc) programs it: 8-byte frames `L c 0 0 0 0 0 cs`, replies of
// four letters and their byte sum. After a reset the boot code waits for L1; any other command
// first starts the logger's code, which answers L1 with SNAK until AQ 2 asks it into the boot code.
//   L1 enter the bootloader: BACK      LB erase the program: BF      L5 reset the address: BACK
//   LC program follows: BLT            L4 no erase progress: BSTR
//   L6 n, then n bytes (a line of the .qug file and its byte sum): BACK, then BSTR (SCKS if the sum is wrong)
//   L8 program ends: BACK     LA checksum: BV + 32-bit sum of the bytes of all lines, big-endian, cs
//   LE leave the bootloader and run the program: BACK
using System.Collections.Generic;
using System.Text;

namespace Stubs.Devices
{
    public partial class LoggerDevice
    {
        /// <summary>The lines of the program the bootloader has been sent since it last erased.</summary>
        public readonly List<string> ProgramLines = new List<string>();
        /// <summary>The checksum the bootloader reports (LA): the sum of the bytes of all lines.</summary>
        public uint ProgramChecksum;
        /// <summary>Set by LE: the PIC left the bootloader to run the program it was sent.</summary>
        public bool ProgramStarted;

        enum BootState { AfterReset, Logger, Bootloader }

        BootState m_Boot = BootState.AfterReset;
        int m_BootGeneration = -1;
        readonly List<byte> m_BootIn = new List<byte>();
        int m_LineLength;       // bytes of the line announced by L6, 0 when a frame is due

        partial void OnBootloader(List<byte> pending, ref int consumed)
        {
            if (m_BootGeneration != m_Generation)
            {
                // The PIC was reset: its boot code runs and waits for L1.
                m_BootGeneration = m_Generation;
                m_Boot = BootState.AfterReset;
                m_BootIn.Clear();
                m_LineLength = 0;
            }
            if (m_Boot != BootState.Bootloader)
            {
                if (pending.Count < 8)
                    return;
                if (pending[0] != 'L' || pending[1] != '1')
                {
                    if (m_Boot == BootState.AfterReset)
                        m_Boot = BootState.Logger; // another command: the boot code starts the logger
                    return;
                }
                if (m_Boot == BootState.Logger && !FirmwareUpdateMode)
                {
                    consumed = 8;
                    Error("SNAK");
                    return;
                }
                m_Boot = BootState.Bootloader;
            }
            m_BootIn.AddRange(pending);
            consumed = pending.Count;
            while (m_Boot == BootState.Bootloader)
            {
                if (m_LineLength > 0)
                {
                    if (m_BootIn.Count < m_LineLength)
                        return;
                    ProgramLine(TakeBoot(m_LineLength));
                    m_LineLength = 0;
                    continue;
                }
                if (m_BootIn.Count < 8)
                    return;
                BootCommand(TakeBoot(8));
            }
            // Left the bootloader: what follows is for the program.
            pending.InsertRange(consumed, m_BootIn);
            m_BootIn.Clear();
        }

        byte[] TakeBoot(int n)
        {
            byte[] b = m_BootIn.GetRange(0, n).ToArray();
            m_BootIn.RemoveRange(0, n);
            return b;
        }

        void BootReply(string text)
        {
            byte[] b = Encoding.ASCII.GetBytes(text + "\0");
            Reply(b);
        }

        void BootCommand(byte[] c)
        {
            if (Sum(c, 7) != c[7])
            {
                Error("SCKS");
                return;
            }
            if (c[0] != 'L')
            {
                Error("SNAK");
                return;
            }
            switch ((char)c[1])
            {
                case '1':
                    BootReply("BACK");
                    return;
                case 'B':
                    ProgramLines.Clear();
                    ProgramChecksum = 0;
                    ProgramStarted = false;
                    Reply((byte)'B', (byte)'F', 0, 0, 0);
                    return;
                case '5':
                    BootReply("BACK");
                    return;
                case 'C':
                    Reply((byte)'B', (byte)'L', (byte)'T', 0, 0);
                    return;
                case '4':
                    BootReply("BSTR");
                    return;
                case '6':
                    m_LineLength = c[2];
                    BootReply("BACK");
                    return;
                case '8':
                    BootReply("BACK");
                    return;
                case 'A':
                    Reply((byte)'B', (byte)'V', (byte)(ProgramChecksum >> 24), (byte)(ProgramChecksum >> 16),
                        (byte)(ProgramChecksum >> 8), (byte)ProgramChecksum, 0);
                    return;
                case 'E':
                    BootReply("BACK");
                    ProgramStarted = true;
                    FirmwareUpdateMode = false;
                    m_Boot = BootState.Logger;
                    return;
            }
            Error("SINV");
        }

        // A line and its byte sum, as the L6 before it announced.
        void ProgramLine(byte[] b)
        {
            int n = b.Length - 1;
            if (n < 0 || Sum(b, n) != b[n])
            {
                Error("SCKS");
                return;
            }
            for (int i = 0; i < n; i++)
                ProgramChecksum += b[i];
            ProgramLines.Add(Encoding.ASCII.GetString(b, 0, n));
            BootReply("BSTR");
        }
    }
}
