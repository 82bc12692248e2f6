// Stand-in for the data logger (the PIC of the handheld, or an EasySense logger) behind the port
// of JalreNex.Vision.ComPort, as CalroVan talks to it: 8-byte command frames `c0 c1 a2..a6 cs`
// (cs = byte sum of 0..6), fixed-length or `b0 b1 LEN payload cs` replies, at 9600 baud until AF
// and 38400 after it (the Interface model stays at 9600). It identifies as the model it is given,
// reads its sensors from a formula over time (a sine per channel), keeps two stored data sets and
// adds one for each logging set-up, streams samples (AW) and light-gate edges (AG). A drop of DTR
// (the host's line pulse on open) or closing the port resets it, as a PIC reset does; the PIC reset of
// launchpad.dll (RESETDEV) stops it too, and it then answers at the link's speed.
// Calibration tables follow the layout of InterfaceEasySense.ParseCalTable (see there).
// The PIC bootloader commands live in LoggerDevice.Bootloader.cs (OnBootloader, below).
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace Stubs.Devices
{
    public partial class LoggerDevice : SerialDevice
    {
        /// <summary>The handshake codes of the models (InterfaceEasySense.Model).</summary>
        public static readonly Dictionary<string, byte> Models = new Dictionary<string, byte>(StringComparer.OrdinalIgnoreCase)
        {
            {"Interface", 1}, {"RealTime", 2}, {"Logger", 3}, {"Advanced", 4}, {"Fast", 5}, {"Professional", 6},
            {"Flash", 7}, {"QAdvanced", 8}, {"Q3", 9}, {"Q5", 10}, {"Link", 11}, {"QTimer", 12}, {"Q3p", 13},
            {"Q5p", 14}, {"E1L", 19}, {"E3L", 20}, {"E4L", 21}, {"VisionCE", 22}, {"VisionPC", 23}, {"PrimaryLogger", 25},
        };

        /// <summary>A sensor: its calibration table and its ranges (0 = not configurable).</summary>
        public class Sensor
        {
            public int Id, SensorClass, Dps, FirstAdc, Type = 1, SettleMs;
            public float First, Last;
            public int[] Steps;
            public string Name, Units;
            public string[] Ranges = new string[0];
            public int Range;
        }

        /// <summary>A stored data set. Its readings come from the formula at its own times.</summary>
        public class DataSet
        {
            public DateTime Start;
            public byte Kind;          // header byte 13: 0x00 continuous, 0x10 snapshot, 0x20 timing, 0x30 counting
            public byte SubType = 1;   // header byte 14
            public int RateCode;       // unit nibble (0 µs, 1 ms, 2 s) and 12-bit count
            public byte Mask;
            public int Count;
            public int PreTrigger;
            public string Description = "";
            public Sensor[] Sensors = new Sensor[8];

            public TimeSpan Interval
            {
                get
                {
                    long n = RateCode & 0x0fff;
                    switch (RateCode >> 12)
                    {
                        case 0: return new TimeSpan(n * 10);
                        case 1: return TimeSpan.FromMilliseconds(n);
                        default: return TimeSpan.FromSeconds(n);
                    }
                }
            }
        }

        public readonly byte Model;
        public readonly byte Firmware;
        public readonly Sensor[] Sensors = new Sensor[8];
        public readonly List<DataSet> Sets = new List<DataSet>();
        /// <summary>The last logging set-up block received after BD (23 bytes).</summary>
        public byte[] LastSetup;
        /// <summary>The program mode last indicated with AT.</summary>
        public int ProgramMode = -1;
        /// <summary>Set by AQ 2: the PIC waits for its bootloader commands.</summary>
        public bool FirmwareUpdateMode;
        /// <summary>The logger's clock, as set by BF and BG.</summary>
        public DateTime Clock { get { return DateTime.Now + m_ClockOffset; } }

        readonly object m_Lock = new object();
        readonly List<byte> m_Pending = new List<byte>();
        readonly DateTime m_T0 = DateTime.Now;
        TimeSpan m_ClockOffset = TimeSpan.Zero;
        uint m_Baud = 9600;
        bool m_AwaitSetup;
        int m_EepromAddress;
        readonly byte[] m_Eeprom = new byte[256];
        byte m_SensorAnswer;
        Timer m_Timer;          // scan end, stream or timing edges
        bool m_Scanning;
        bool m_Timing;
        bool m_Switches;        // push switches on A and B (PlugSwitches)
        int m_Generation;       // bumped by every reset, so a late timer does nothing

        /// <param name="model">a name of <see cref="Models"/></param>
        /// <param name="firmware">hi.lo nibbles, e.g. 0x21 for 2.1</param>
        public LoggerDevice(string model, byte firmware)
        {
            Model = Models[model];
            Firmware = firmware;
            Sensors[0] = new Sensor { Id = 12, SensorClass = 1, Dps = 1, First = -10, Last = 110, FirstAdc = 0, Steps = new[] { 16383, 16383, 16383, 16383 }, Name = "Temperature", Units = "C" };
            Sensors[1] = new Sensor { Id = 35, SensorClass = 2, Dps = 0, First = 0, Last = 1000, FirstAdc = 1000, Steps = new[] { 30000, 34000 }, Name = "Light", Units = "lux" };
            Sensors[2] = new Sensor { Id = 202, SensorClass = 18, Dps = 2, First = -10, Last = 10, FirstAdc = 0, Steps = new[] { 65535 }, Name = "Voltage", Units = "V", SettleMs = 20, Ranges = new[] { "+/-10 V", "+/-1000 mV" } };
            for (int i = 3; i < 8; i++)
                Sensors[i] = new Sensor { Id = 0, Name = "", Units = "" };
            DateTime day = DateTime.Today.AddDays(-1);
            Sets.Add(NewSet(day.AddHours(10), 0x00, 0x07, 0x10C8, 300, "Cooling water"));   // 200 ms, 3 channels
            Sets.Add(NewSet(day.AddHours(14), 0x00, 0x02, 0x2001, 20, "Daylight"));          // 1 s, light only
        }

        DataSet NewSet(DateTime start, byte kind, byte mask, int rateCode, int count, string description)
        {
            DataSet set = new DataSet { Start = start, Kind = kind, Mask = mask, RateCode = rateCode, Count = count, Description = description };
            for (int i = 0; i < 8; i++)
                set.Sensors[i] = Sensors[i];
            return set;
        }

        /// <summary>
        /// The raw reading of a channel at a time: a sine of period 10 s per channel, each a
        /// quarter period on from the one before; channels without a sensor read 0.
        /// </summary>
        public int Raw(int channel, DateTime t)
        {
            if (Sensors[channel].Id == 0)
                return 0;
            double s = (t - DateTime.Today).TotalSeconds;
            int max = Model == 1 ? 4095 : 65535;
            return (int)Math.Round(max / 2.0 + max * 0.4 * Math.Sin(2 * Math.PI * s / 10.0 + channel * Math.PI / 2));
        }

        /// <summary>
        /// Plugs a push switch (sensor 105) into channels 0 and 1, the digital inputs A and B of
        /// the Q models, for counting: the edges then press A twice, then B once, and so on.
        /// </summary>
        public void PlugSwitches()
        {
            for (int i = 0; i < 2; i++)
                Sensors[i] = new Sensor { Id = 105, SensorClass = 1, Dps = 0, First = 0, Last = 1, FirstAdc = 0, Steps = new[] { 65535 }, Name = "Push switch", Units = "" };
            m_Switches = true;
        }

        /// <summary>The data byte of edge k: bit 0 gate (or switch) A, bit 1 B; even edges block.</summary>
        byte EdgeByte(int k)
        {
            if (k % 2 != 0)
                return 0;
            return (byte)(m_Switches && (k / 2) % 3 == 2 ? 2 : 1);
        }

        /// <summary>Seconds per timer tick (InterfaceEasySense.GetTimingResolution).</summary>
        public double TickSeconds
        {
            get
            {
                switch (Model)
                {
                    case 1: return 1.085e-6;
                    case 8: case 12: case 13: case 14: case 19: case 20: case 21: case 22: case 23: return 4.0e-6;
                    case 25: return 16.0e-6 / 3;
                    default: return 8.0e-6;
                }
            }
        }

        /// <summary>
        /// Called with the bytes received and not yet handled, before the logger's own commands.
        /// The bootloader (LoggerDevice.Bootloader.cs) sets consumed to the number of bytes it
        /// has handled; 0 leaves them to the logger.
        /// </summary>
        partial void OnBootloader(List<byte> pending, ref int consumed);

        protected override void OnOpen() { Reset(); }
        protected override void OnClose() { Reset(); }

        protected override void OnEscape(uint function)
        {
            if (function == 6) // CLRDTR: the line pulse that resets the PIC
                Reset();
            if (function == 7) // RESETDEV: the PIC reset of launchpad.dll (visionPicReset); the link keeps its speed
            {
                Reset();
                m_Baud = BaudRate;
            }
        }

        void Reset()
        {
            lock (m_Lock)
            {
                m_Generation++;
                if (m_Timer != null)
                    m_Timer.Dispose();
                m_Timer = null;
                m_Scanning = false;
                m_Timing = false;
                m_Baud = 9600;
                m_AwaitSetup = false;
                m_Pending.Clear();
                FirmwareUpdateMode = false;
            }
        }

        protected override void OnData(byte[] data)
        {
            lock (m_Lock)
            {
                if (BaudRate != m_Baud)
                    return; // heard at another speed: noise
                m_Pending.AddRange(data);
                while (m_Pending.Count > 0)
                {
                    int consumed = 0;
                    OnBootloader(m_Pending, ref consumed);
                    if (consumed > 0)
                    {
                        m_Pending.RemoveRange(0, consumed);
                        continue;
                    }
                    if (m_AwaitSetup)
                    {
                        if (m_Pending.Count < 23)
                            return;
                        byte[] block = Take(23);
                        m_AwaitSetup = false;
                        Setup(block);
                        continue;
                    }
                    if (m_Pending[0] == 0)
                    {
                        m_Pending.RemoveAt(0); // poll
                        continue;
                    }
                    if (m_Pending.Count < 8)
                        return;
                    Command(Take(8));
                }
            }
        }

        byte[] Take(int n)
        {
            byte[] b = m_Pending.GetRange(0, n).ToArray();
            m_Pending.RemoveRange(0, n);
            return b;
        }

        static byte Sum(byte[] b, int n)
        {
            byte cs = 0;
            for (int i = 0; i < n; i++)
                cs += b[i];
            return cs;
        }

        void Reply(params byte[] b)
        {
            b[b.Length - 1] = Sum(b, b.Length - 1);
            Send(b);
        }

        void Sack() { Send(new byte[] { (byte)'S', (byte)'A', (byte)'C', (byte)'K', 0x22 }); }
        void Error(string code) { Send(Encoding.ASCII.GetBytes(code + "\0")); }

        /// <summary>A variable-length reply: b0 b1 LEN payload cs, cs at index LEN.</summary>
        void Variable(char b1, byte[] payload)
        {
            byte[] b = new byte[payload.Length + 4];
            b[0] = (byte)'S';
            b[1] = (byte)b1;
            b[2] = (byte)(payload.Length + 3);
            Array.Copy(payload, 0, b, 3, payload.Length);
            Reply(b);
        }

        static byte Bcd(int x) { return (byte)((x / 10) * 16 + x % 10); }
        static int FromBcd(byte b) { return (b >> 4) * 10 + (b & 15); }

        void Command(byte[] c)
        {
            if (Sum(c, 7) != c[7])
            {
                Error("SCKS");
                return;
            }
            if (m_Timing)
            {
                // Any command ends light-gate timing.
                m_Timing = false;
                m_Timer.Dispose();
                m_Timer = null;
            }
            string cmd = "" + (char)c[0] + (char)c[1];
            switch (cmd)
            {
                case "AA":
                    Reply((byte)'S', (byte)'V', Model, Firmware, 0);
                    return;
                case "AF":
                    Reply((byte)'S', (byte)'F', c[2], 0, 0);
                    m_Baud = 38400;
                    return;
                case "BF":
                case "BG":
                    SetClock(c);
                    Sack();
                    return;
                case "AT":
                    ProgramMode = c[2];
                    Sack();
                    Sack();
                    return;
                case "AS":
                    AllChannels(19, 8);
                    return;
                case "AI":
                    AllChannels(11, 4);
                    return;
                case "AE":
                {
                    int raw = Raw(c[2] & 7, DateTime.Now);
                    Reply((byte)'S', (byte)'E', (byte)(raw >> 8), (byte)raw, 0);
                    return;
                }
                case "AJ":
                    CalTable(c[2], c[3] & 7, c[4] == 1);
                    return;
                case "AL":
                    if (c[2] == 0)
                        Reply(0x00, 0x01, 0xE2, 0x40, 0); // 123456
                    else
                        Variable('L', Encoding.ASCII.GetBytes("SN" + Model.ToString("D2") + "-123456"));
                    return;
                case "DA":
                    Reply((byte)'S', (byte)RangeQuery(Sensors[c[2] & 7], c[3]), 0, 0, 0);
                    return;
                case "DB":
                    SetRange(Sensors[c[2] & 7], c[3]);
                    Sack();
                    return;
                case "DC":
                    Variable('C', Encoding.ASCII.GetBytes(GeneralString(Sensors[c[2] & 7])));
                    return;
                case "DD":
                {
                    Sensor s = Sensors[c[2] & 7];
                    Variable('D', Encoding.ASCII.GetBytes(c[3] < s.Ranges.Length ? s.Ranges[c[3]] : ""));
                    return;
                }
                case "SG":
                    SensorCommand(Sensors[c[2] & 7], c[4], c[5], c[6]);
                    Sack();
                    return;
                case "SH":
                    Send(new byte[] { (byte)'P', (byte)'T', m_SensorAnswer, 0, 0 });
                    return;
                case "BD":
                    Reply((byte)'S', (byte)'W', (byte)'D', (byte)'N', 0);
                    m_AwaitSetup = true;
                    return;
                case "BH":
                    Reply((byte)'S', (byte)'H', (byte)Sets.Count, 0, 0);
                    return;
                case "BA":
                    Header(c[2], c[3]);
                    return;
                case "BJ":
                    if (c[2] < Sets.Count)
                        Sets.RemoveAt(c[2]);
                    Sack();
                    return;
                case "CU":
                case "CV":
                    Snapshot(c);
                    return;
                case "CS":
                case "CI":
                    Stamps(c);
                    return;
                case "AQ":
                    Abort(c[2]);
                    return;
                case "AG":
                    StartTiming();
                    return;
                case "AW":
                    StartStream(c[2], c[3] * 256 + c[4]);
                    return;
            }
            if (c[0] == 'C' && c[1] >= 'A' && c[1] <= 'H')
            {
                Samples(c[1] - 'A', c);
                return;
            }
            Error("SINV");
        }

        void SetClock(byte[] c)
        {
            DateTime now = Clock;
            try
            {
                DateTime t = c[1] == 'F'
                    ? new DateTime(2000 + FromBcd(c[2]), FromBcd(c[3]), FromBcd(c[4]), now.Hour, now.Minute, now.Second)
                    : new DateTime(now.Year, now.Month, now.Day, FromBcd(c[2]), FromBcd(c[3]), FromBcd(c[4]));
                m_ClockOffset = t - DateTime.Now;
            }
            catch (ArgumentOutOfRangeException) { }
        }

        void AllChannels(int length, int channels)
        {
            byte[] b = new byte[length];
            b[0] = (byte)'S';
            b[1] = (byte)'D';
            DateTime now = DateTime.Now;
            for (int i = 0; i < channels; i++)
            {
                int raw = Raw(i, now);
                b[2 + 2 * i] = (byte)(raw >> 8);
                b[3 + 2 * i] = (byte)raw;
            }
            Reply(b);
        }

        /// <summary>The calibration table in the layout of InterfaceEasySense.ParseCalTable.</summary>
        public byte[] CalTableBytes(Sensor s, bool extended)
        {
            List<byte> t = new List<byte>();
            if (Model != 1)
                t.Add((byte)(s.Id >> 8));
            t.Add((byte)s.Id);
            if (s.Id != 0)
            {
                t.Add((byte)s.SensorClass);
                t.Add((byte)s.Dps);
                float first = s.First, last = s.Last;
                if (s.Ranges.Length > 1 && s.Range == 1)
                {
                    first *= 100;
                    last *= 100;
                }
                t.AddRange(Float(first));
                t.AddRange(Float(last));
                t.Add((byte)(s.FirstAdc >> 8));
                t.Add((byte)s.FirstAdc);
                t.Add((byte)(s.Steps.Length + 1));
                foreach (int step in s.Steps)
                {
                    t.Add((byte)(step >> 8));
                    t.Add((byte)step);
                }
                t.Add((byte)s.Name.Length);
                t.AddRange(Encoding.ASCII.GetBytes(s.Name));
                string units = s.Ranges.Length > 1 && s.Range == 1 ? "mV" : s.Units;
                t.Add((byte)units.Length);
                t.AddRange(Encoding.ASCII.GetBytes(units));
                if (extended)
                {
                    t.Add((byte)s.Type);
                    t.Add((byte)(s.SettleMs >> 8));
                    t.Add((byte)s.SettleMs);
                }
            }
            return t.ToArray();
        }

        static byte[] Float(float f)
        {
            byte[] b = BitConverter.GetBytes(f);
            Array.Reverse(b);
            return b;
        }

        void CalTable(int set, int channel, bool extended)
        {
            Sensor s;
            if (set == 0xff)
                s = Sensors[channel];
            else if (set < Sets.Count)
                s = Sets[set].Sensors[channel];
            else
            {
                Error("SDSO");
                return;
            }
            Variable('J', CalTableBytes(s, extended));
        }

        // DA queries: 0 configurable, 1 number of ranges, 2 current range, 3 internal, 4 internal enabled.
        int RangeQuery(Sensor s, int what)
        {
            switch (what)
            {
                case 0: return s.Ranges.Length > 1 ? 1 : 0;
                case 1: return s.Ranges.Length;
                case 2: return s.Range;
                case 3: return 0;
                default: return 1;
            }
        }

        static void SetRange(Sensor s, int range)
        {
            if (range < s.Ranges.Length)
                s.Range = range;
        }

        static string GeneralString(Sensor s)
        {
            return s.Ranges.Length > 1 ? s.Name + " range" : "";
        }

        // The older sensor pass-through (SG, then SH for the answer).
        void SensorCommand(Sensor s, byte command, byte p1, byte p2)
        {
            string text;
            switch (command)
            {
                case 0x90: m_SensorAnswer = (byte)RangeQuery(s, 0); break;
                case 0x91: m_SensorAnswer = (byte)RangeQuery(s, 1); break;
                case 0x92: m_SensorAnswer = (byte)RangeQuery(s, 2); break;
                case 0x93: SetRange(s, p1); break;
                case 148: text = GeneralString(s); m_SensorAnswer = p1 < text.Length ? (byte)text[p1] : (byte)0; break;
                case 149: text = p1 < s.Ranges.Length ? s.Ranges[p1] : ""; m_SensorAnswer = p2 < text.Length ? (byte)text[p2] : (byte)0; break;
                case 150: m_SensorAnswer = 0; break;
                case 134: m_SensorAnswer = 1; break;
                case 131: m_EepromAddress = (p1 * 256 + p2) & 0xff; break;
                case 132: m_Eeprom[m_EepromAddress] = p1; break;
                case 133: m_SensorAnswer = m_Eeprom[m_EepromAddress]; break;
            }
        }

        // The 23-byte block after BD: a logging set-up. A set is recorded with it at once, and a
        // scan (action 3 or 5) reports its end after the samples would have been taken (at most 2 s).
        void Setup(byte[] b)
        {
            if (Sum(b, 22) != b[22])
            {
                Error("SCKS");
                return;
            }
            LastSetup = b;
            DateTime start;
            try { start = new DateTime(2000 + FromBcd(b[0]), FromBcd(b[1]), FromBcd(b[2]), FromBcd(b[3]), FromBcd(b[4]), FromBcd(b[5])); }
            catch (ArgumentOutOfRangeException) { start = Clock; }
            int count = b[20] * 256 + b[21];
            DataSet set = NewSet(start, 0x00, b[19], b[15] * 256 + b[16], count, "");
            int pre = b[12] == 3 ? 25 : b[12] == 5 ? 50 : b[12] == 7 ? 75 : b[12] == 9 ? 100 : 0;
            set.PreTrigger = count * pre / 100;
            Sets.Add(set);
            Sack();
            if (b[9] == 3 || b[9] == 5)
            {
                m_Scanning = true;
                double ms = Math.Min(2000, set.Interval.TotalMilliseconds * count);
                int generation = m_Generation;
                m_Timer = new Timer(delegate
                {
                    lock (m_Lock)
                    {
                        if (generation != m_Generation || !m_Scanning)
                            return;
                        m_Scanning = false;
                        Sack();
                    }
                }, null, (int)ms, Timeout.Infinite);
            }
        }

        void Header(int index, int part)
        {
            if (index >= Sets.Count)
            {
                Error("SDSO");
                return;
            }
            DataSet set = Sets[index];
            if (part == 1)
            {
                if (set.Description.Length == 0)
                    Error("SNAK");
                else
                    Variable('A', Encoding.ASCII.GetBytes(set.Description));
                return;
            }
            if (part == 2)
            {
                // Timing header: mode Time_atA, no parameters.
                byte[] t = new byte[24];
                t[0] = (byte)'S';
                t[2] = 0x10;
                Reply(t);
                return;
            }
            byte[] h = new byte[26];
            h[0] = (byte)'S';
            h[1] = Bcd(set.Start.Year % 100);
            h[2] = Bcd(set.Start.Month);
            h[3] = Bcd(set.Start.Day);
            h[4] = Bcd(set.Start.Hour);
            h[5] = Bcd(set.Start.Minute);
            h[6] = Bcd(set.Start.Second);
            h[11] = (byte)(set.PreTrigger >> 8);
            h[12] = (byte)set.PreTrigger;
            h[13] = set.Kind;
            h[14] = set.SubType;
            h[16] = (byte)(set.RateCode >> 8);
            h[17] = (byte)set.RateCode;
            h[20] = set.Mask;
            h[23] = (byte)(set.Count >> 8);
            h[24] = (byte)set.Count;
            Reply(h);
        }

        // C 'A'+channel set first(2) last(2): the samples of one channel, 'S' + 2 bytes each + cs.
        void Samples(int channel, byte[] c)
        {
            int first = c[3] * 256 + c[4], last = c[5] * 256 + c[6];
            if (c[2] >= Sets.Count || last < first || last >= Sets[c[2]].Count)
            {
                Error("SDSO");
                return;
            }
            DataSet set = Sets[c[2]];
            byte[] b = new byte[2 + 2 * (last - first + 1)];
            b[0] = (byte)'S';
            for (int k = first; k <= last; k++)
            {
                int raw = set.Sensors[channel].Id == 0 ? 0 : Raw(channel, set.Start + new TimeSpan(set.Interval.Ticks * k));
                b[1 + 2 * (k - first)] = (byte)(raw >> 8);
                b[2 + 2 * (k - first)] = (byte)raw;
            }
            Reply(b);
        }

        // CU: the time of a snapshot (one per interval from the start); CV: its comment.
        void Snapshot(byte[] c)
        {
            if (c[2] >= Sets.Count)
            {
                Error("SDSO");
                return;
            }
            DataSet set = Sets[c[2]];
            int index = c[3] * 256 + c[4];
            if (c[1] == 'V')
            {
                Variable('V', Encoding.ASCII.GetBytes("Reading " + (index + 1)));
                return;
            }
            DateTime t = set.Start + new TimeSpan(set.Interval.Ticks * index);
            Reply((byte)'S', Bcd(t.Year % 100), Bcd(t.Month), Bcd(t.Day), Bcd(t.Hour), Bcd(t.Minute), Bcd(t.Second), 0);
        }

        // CS / CI: time stamps of a timing or counting set, one data byte and a 32-bit tick count
        // each: the light gate of EdgeTime.
        void Stamps(byte[] c)
        {
            int first = c[3] * 256 + c[4], last = c[5] * 256 + c[6];
            if (c[2] >= Sets.Count || last < first)
            {
                Error("SDSO");
                return;
            }
            byte[] b = new byte[2 + 5 * (last - first + 1)];
            b[0] = (byte)'S';
            for (int k = first; k <= last; k++)
            {
                uint ticks = (uint)(EdgeTime(k) / TickSeconds);
                int n = 1 + 5 * (k - first);
                b[n] = EdgeByte(k);
                b[n + 1] = (byte)(ticks >> 24);
                b[n + 2] = (byte)(ticks >> 16);
                b[n + 3] = (byte)(ticks >> 8);
                b[n + 4] = (byte)ticks;
            }
            Reply(b);
        }

        /// <summary>
        /// Seconds from the start of timing to edge k at light gate A: a pendulum blocks the gate
        /// every 0.5 s, for longer as it slows (edge 2n blocks, edge 2n+1 unblocks).
        /// </summary>
        public static double EdgeTime(int k)
        {
            int n = k / 2;
            double t = 0.2 + 0.5 * n;
            return k % 2 == 0 ? t : t + 0.04 * (1 + 0.1 * n);
        }

        void Abort(byte what)
        {
            switch (what)
            {
                case 0:
                    if (m_Timer != null)
                        m_Timer.Dispose();
                    m_Timer = null;
                    Sack();
                    if (m_Scanning)
                    {
                        m_Scanning = false;
                        Sack(); // the scan ends
                    }
                    return;
                case 2:
                    FirmwareUpdateMode = true;
                    Sack();
                    return;
                default:
                    Sack();
                    return;
            }
        }

        // AG: light-gate timing. One byte now (SACK on the PrimaryLogger), then 5 bytes per edge:
        // the gate state and the tick count since the start.
        void StartTiming()
        {
            if (Model == 25)
                Sack();
            else
                Send(new byte[] { (byte)'S' });
            int generation = m_Generation;
            DateTime t0 = DateTime.Now;
            int edge = 0;
            m_Timing = true;
            m_Timer = new Timer(delegate
            {
                lock (m_Lock)
                {
                    if (generation != m_Generation || !m_Timing)
                        return;
                    double elapsed = (DateTime.Now - t0).TotalSeconds;
                    while (EdgeTime(edge) <= elapsed)
                    {
                        uint ticks = (uint)(EdgeTime(edge) / TickSeconds);
                        Send(new byte[] { EdgeByte(edge), (byte)(ticks >> 24), (byte)(ticks >> 16), (byte)(ticks >> 8), (byte)ticks });
                        edge++;
                    }
                }
            }, null, 10, 10);
        }

        // AW: stream samples of the channels of the mask at the interval (InterfaceEasySenseHidStream).
        void StartStream(byte mask, int rateCode)
        {
            DataSet timing = new DataSet { RateCode = rateCode };
            int ms = Math.Max(1, (int)timing.Interval.TotalMilliseconds);
            Sack();
            int generation = m_Generation;
            m_Timer = new Timer(delegate
            {
                lock (m_Lock)
                {
                    if (generation != m_Generation || m_Timer == null)
                        return;
                    List<byte> f = new List<byte> { (byte)'D' };
                    DateTime now = DateTime.Now;
                    for (int i = 0; i < 8; i++)
                    {
                        if ((mask & (1 << i)) == 0)
                            continue;
                        int raw = Raw(i, now);
                        f.Add((byte)(raw >> 8));
                        f.Add((byte)raw);
                    }
                    f.Add(0);
                    Reply(f.ToArray());
                }
            }, null, ms, ms);
        }
    }
}
