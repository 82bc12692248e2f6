// Starts one device stand-in and keeps it running: VisionDevices.exe wifi N|B|none [port],
// VisionDevices.exe bluetooth [port] (a central on standard input, see BluetoothModule.WithConsole).
// It prints the STUB_COMn value that reaches it.
using System;
using System.Threading;

namespace Stubs.Devices
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: VisionDevices.exe wifi N|B|none [port]");
                return 2;
            }
            SerialDevice device;
            int port = 0;
            switch (args[0])
            {
                case "wifi":
                    device = new WifiModule(args.Length > 1 ? args[1] : "N");
                    if (args.Length > 2) port = int.Parse(args[2]);
                    break;
                case "bluetooth":
                    device = new BluetoothModule().WithConsole();
                    if (args.Length > 1) port = int.Parse(args[1]);
                    break;
                case "netlogger":
                    // netlogger <address> [name]: the logger's network discovery and link (NetworkLogger)
                    new NetworkLogger(args.Length > 1 ? args[1] : "127.0.0.3", args.Length > 2 ? args[2] : "Logger").Start();
                    Thread.Sleep(Timeout.Infinite);
                    return 0;
                case "logger":
                    // logger <model> [firmware, hex] [port] [switches]: the data logger (LoggerDevice.Models)
                    device = new LoggerDevice(args.Length > 1 ? args[1] : "Q5p", args.Length > 2 ? Convert.ToByte(args[2], 16) : (byte)0x21);
                    if (args.Length > 3) port = int.Parse(args[3]);
                    if (args.Length > 4 && args[4] == "switches") ((LoggerDevice)device).PlugSwitches();   // counting
                    break;
                default:
                    Console.Error.WriteLine("unknown device " + args[0]);
                    return 2;
            }
            device.Start(port);
            Console.WriteLine(device.Address);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
