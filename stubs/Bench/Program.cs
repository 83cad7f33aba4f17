// Stand-in for the bench hardware: starts the measured device (Modbus ASCII on TCP and a serial pty) and the SKS6 calibrator (serial pty), sharing one state.
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Bench
{
    class Options
    {
        public string Tcp = "127.0.0.1:5001";      // "none" turns it off
        public string DevTty = "/tmp/bench_dev";   // other end of /dev/ttyUSB91
        public string Sks6Tty = "/tmp/bench_sks6"; // other end of /dev/ttyUSB90
        public byte Addr = 0xF0;
        public bool IOut = true;                   // Model bit0
        public bool Archive = true;                // Model bit1
        public uint Serial = 123456;
        public ushort SwVersion = 0x0102;          // DeviceVersion +4 ("ПВ")
        public ushort Software = 0x0201;           // DeviceVersion +20 ("ПО", matched against versions.txt)
        public bool Access = true;                 // errors bit access_enable_hrderr
        public double PulseMs = 409.6;             // time between pulses once 'C' 1 starts them
        public string Fault = "";                  // comma list: pulse,pressure,iout,kalibr,protect,type
        public bool Verbose = false;

        public bool HasFault(string f) { return ("," + Fault + ",").Contains("," + f + ","); }
    }

    static class Program
    {
        public static readonly object Sync = new object();
        public static bool Verbose;

        public static void Log(string s)
        {
            lock (Sync) Console.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + s);
        }

        static void Usage()
        {
            Console.WriteLine(@"Bench stand-in: measured device (Modbus ASCII, addr 0xF0) + SKS6 calibrator.
  --tcp HOST:PORT      device on TCP (default 127.0.0.1:5001, 'none' = off)
  --dev-tty PATH       device on a serial pty end (default /tmp/bench_dev, 'none' = off)
  --sks6-tty PATH      SKS6 on a serial pty end (default /tmp/bench_sks6, 'none' = off)
  --addr N             Modbus net address (default 0xF0)
  --iout on|off        current output, Model bit0 (default on)
  --archive on|off     archive, Model bit1 (default on)
  --serial N           serial number (default 123456 -> '12-3456')
  --sw HHLL            software version at +4, hex (default 0102 -> 'ПВ 01.02')
  --software HHLL      internal software at +20, hex (default 0201 -> 'ПО 02.01')
  --no-access          operator access bit off (program then asks to press 'Доступ')
  --pulse-ms MS        pulse spacing after 'C' 1 (default 409.6; 0 = all at once)
  --fault LIST         comma list of faults to show a failing device:
                         pulse    channel 1 counts one pulse too many
                         pressure pressure[1] reads 0.01 too high
                         iout     current output 0.1 mA too high
                         kalibr   command 0x7FFF does not clear the calibration bit
                         protect  software protection bit (ServiceFields bit0) off
                         type     device type 0x1706 instead of 0x1705
  -v                   print every frame");
        }

        static bool OnOff(string v)
        {
            if (v == "on" || v == "1" || v == "true") return true;
            if (v == "off" || v == "0" || v == "false") return false;
            throw new ArgumentException("expected on|off, got " + v);
        }

        static uint Num(string v)
        {
            if (v.StartsWith("0x") || v.StartsWith("0X")) return uint.Parse(v.Substring(2), NumberStyles.HexNumber);
            return uint.Parse(v);
        }

        static int Main(string[] args)
        {
            Options o = new Options();
            try
            {
                for (int i = 0; i < args.Length; i++)
                {
                    string a = args[i];
                    Func<string> next = () => { if (i + 1 >= args.Length) throw new ArgumentException(a + " needs a value"); return args[++i]; };
                    switch (a)
                    {
                        case "--tcp": o.Tcp = next(); break;
                        case "--dev-tty": o.DevTty = next(); break;
                        case "--sks6-tty": o.Sks6Tty = next(); break;
                        case "--addr": o.Addr = (byte)Num(next()); break;
                        case "--iout": o.IOut = OnOff(next()); break;
                        case "--archive": o.Archive = OnOff(next()); break;
                        case "--serial": o.Serial = Num(next()); break;
                        case "--sw": o.SwVersion = ushort.Parse(next(), NumberStyles.HexNumber); break;
                        case "--software": o.Software = ushort.Parse(next(), NumberStyles.HexNumber); break;
                        case "--no-access": o.Access = false; break;
                        case "--pulse-ms": o.PulseMs = double.Parse(next(), CultureInfo.InvariantCulture); break;
                        case "--fault": o.Fault = next(); break;
                        case "-v": o.Verbose = true; break;
                        case "-h": case "--help": Usage(); return 0;
                        default: throw new ArgumentException("unknown option " + a);
                    }
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                Usage();
                return 2;
            }
            Verbose = o.Verbose;

            Sks6 sks6 = new Sks6(o);
            Device dev = new Device(o, sks6);
            Log(string.Format("device: type 0x{0:X4}, serial {1}, ПВ {2:X4}, ПО {3:X4}, Model {4}, access {5}, faults '{6}'",
                dev.DeviceType, o.Serial, o.SwVersion, o.Software, dev.Model, o.Access ? "on" : "off", o.Fault));

            if (o.Tcp != "none") StartThread(() => TcpLoop(o.Tcp, dev));
            if (o.DevTty != "none") StartThread(() => TtyLoop("dev tty", o.DevTty, dev.NewLink("tty")));
            if (o.Sks6Tty != "none") StartThread(() => TtyLoop("sks6 tty", o.Sks6Tty, sks6));
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        static void StartThread(ThreadStart f)
        {
            Thread t = new Thread(f);
            t.IsBackground = true;
            t.Start();
        }

        /// <summary>Anything that takes bytes from a line and may answer.</summary>
        public interface ILink
        {
            /// <summary>Consumes received bytes; returns the bytes to send back (or null).</summary>
            byte[] Feed(byte[] buf, int n);
        }

        static void TcpLoop(string hostport, Device dev)
        {
            int c = hostport.LastIndexOf(':');
            IPAddress ip = IPAddress.Parse(hostport.Substring(0, c));
            int port = int.Parse(hostport.Substring(c + 1));
            TcpListener l = new TcpListener(ip, port);
            l.Start();
            Log("device listening on tcp " + hostport);
            while (true)
            {
                TcpClient cl = l.AcceptTcpClient();
                string who = cl.Client.RemoteEndPoint.ToString();
                Log("tcp client connected " + who);
                StartThread(() =>
                {
                    ILink link = dev.NewLink("tcp");
                    byte[] buf = new byte[1024];
                    try
                    {
                        using (cl)
                        {
                            NetworkStream s = cl.GetStream();
                            int n;
                            while ((n = s.Read(buf, 0, buf.Length)) > 0)
                            {
                                byte[] r = link.Feed(buf, n);
                                if (r != null) s.Write(r, 0, r.Length);
                            }
                        }
                    }
                    catch (Exception e) { Log("tcp " + who + ": " + e.Message); }
                    Log("tcp client closed " + who);
                });
            }
        }

        /// <summary>Keeps the bench end of a socat pty pair open; reopens it if it goes away.</summary>
        static void TtyLoop(string name, string path, ILink link)
        {
            bool told = false;
            byte[] buf = new byte[1024];
            while (true)
            {
                if (!File.Exists(path))
                {
                    if (!told) Log(name + ": waiting for " + path + " (start socat)");
                    told = true;
                    Thread.Sleep(1000);
                    continue;
                }
                try
                {
                    // Baud rate, parity and stop bits are never set on the pty, so bytes pass
                    // whatever line settings the program picks, unlike a real serial line where
                    // both ends must match.
                    using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1))
                    {
                        Log(name + ": opened " + path);
                        told = false;
                        int n;
                        while ((n = fs.Read(buf, 0, buf.Length)) > 0)
                        {
                            byte[] r = link.Feed(buf, n);
                            if (r != null) { fs.Write(r, 0, r.Length); fs.Flush(); }
                        }
                    }
                    Log(name + ": " + path + " closed");
                }
                catch (Exception e)
                {
                    Log(name + ": " + path + ": " + e.Message);
                }
                Thread.Sleep(1000);
            }
        }

        public static string Hex(byte[] b, int off, int n)
        {
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < n; i++) sb.Append(b[off + i].ToString("X2")).Append(i + 1 < n ? " " : "");
            return sb.ToString();
        }
    }
}
