// Stand-in for the measured device on the bench: Modbus ASCII slave (0x03/0x04 read, 0x10 write) whose pressures and pulse counters follow what the SKS6 stand-in applies.
using System;
using System.Collections.Generic;
using System.Text;

namespace Bench
{
    class Device
    {
        // Register map (register k = little-endian word at record byte 2k, high byte sent first).
        const int REG_VERSION = 0, VERSION_REGS = 13;    // 26 bytes
        const int REG_SERVICE = 32, SERVICE_REGS = 6;    // Cmd u16, RTC 6 bytes, FVal f32
        const int REG_TUNES = 64;
        const int REG_KALIBR = 256;                      // 48 bytes
        const int REG_CURRENT = 320, CURRENT_REGS = 38;  // 76 bytes
        const int REG_AUTH = 576, AUTH_REGS = 11;        // 22 bytes
        const int REGS = 1024;

        const int ERR_KALIBR = 0;   // Current.tHRDErr.kalibr_enable_hrderr
        const int ERR_ACCESS = 1;   // Current.tHRDErr.access_enable_hrderr

        readonly Options _o;
        readonly Sks6 _sks6;
        readonly byte[] _mem = new byte[REGS * 2];
        readonly DateTime _started = DateTime.Now;
        uint _errors;
        float _iout;
        DateTime _authTime = DateTime.MinValue;

        public ushort DeviceType { get { return (ushort)(_o.HasFault("type") ? 0x1706 : 0x1705); } }
        public ushort Model { get { return (ushort)((_o.IOut ? 1 : 0) | (_o.Archive ? 2 : 0)); } }

        public Device(Options o, Sks6 sks6)
        {
            _o = o;
            _sks6 = sks6;
            // DeviceVersion @0
            int b = REG_VERSION * 2;
            U16(b + 0, DeviceType);
            U16(b + 2, 0x0100);                 // hardware "АВ 01.00"
            U16(b + 4, o.SwVersion);
            U16(b + 6, 0x5A3C);                 // CRC of the metrological part of the software
            U16(b + 8, 0x1F2E);                 // CRC of the rest
            U16(b + 10, 0x0000);                // CRC tunes
            U16(b + 12, 0x0000);                // CRC kalibr
            U16(b + 14, Model);
            U32(b + 16, o.Serial);
            U16(b + 20, o.Software);
            U16(b + 22, (ushort)(o.HasFault("protect") ? 0 : 1));   // bit0: software protection on
            U16(b + 24, (ushort)(o.IOut ? 2 : 0));                  // IOUTFields
            // Tunes @64: common (net addr, report hour/day, piterflow, baud idx), then DIInput[2]
            b = REG_TUNES * 2;
            U16(b + 0, o.Addr); U16(b + 8, 3);
            for (int i = 0; i < 2; i++) { int d = b + 10 + i * 10; U16(d, 1); U16(d + 2, 0); F32(d + 4, 1f); U16(d + 8, 20); }
            // Kalibr @256: ADC at 4/20 mA per input, currents, output DAC and currents
            float[] k = { 4000f, 4010f, 20000f, 20010f, 4f, 4f, 20f, 20f, 800f, 4000f, 4f, 20f };
            for (int i = 0; i < k.Length; i++) F32(REG_KALIBR * 2 + i * 4, k[i]);
            _errors = (1u << ERR_KALIBR) | (o.Access ? (1u << ERR_ACCESS) : 0);
        }

        void U16(int at, ushort v) { _mem[at] = (byte)v; _mem[at + 1] = (byte)(v >> 8); }
        void U32(int at, uint v) { Array.Copy(BitConverter.GetBytes(v), 0, _mem, at, 4); }
        void F32(int at, float v) { Array.Copy(BitConverter.GetBytes(v), 0, _mem, at, 4); }
        void F64(int at, double v) { Array.Copy(BitConverter.GetBytes(v), 0, _mem, at, 8); }

        /// <summary>Rebuilds the Current record from the calibrator state before it is read.</summary>
        void RefreshCurrent()
        {
            int b = REG_CURRENT * 2;
            DateTime now = DateTime.Now;
            // RTC, 6 bytes (day, month, year, hour, min, sec as in CommonNamespace.Chrono)
            _mem[b + 0] = (byte)now.Day; _mem[b + 1] = (byte)now.Month; _mem[b + 2] = (byte)(now.Year % 100);
            _mem[b + 3] = (byte)now.Hour; _mem[b + 4] = (byte)now.Minute; _mem[b + 5] = (byte)now.Second;
            F32(b + 6, 0f);                             // dischargelin
            F64(b + 10, 0); F64(b + 18, 0);             // vintegralpluslin, vintegralminuslin
            for (int ch = 0; ch < 2; ch++)
                F64(b + 26 + ch * 8, _sks6.Pulses(ch)); // vintegral[ch]: pulses counted on input ch
            for (int ch = 0; ch < 2; ch++)
            {
                float i = _sks6.CurrentmA(ch);          // input ch is wired to calibrator measure ch+1
                float p = (i - 4f) / 16f * 2.5f;
                if (ch == 1 && _o.HasFault("pressure")) p += 0.01f;
                F32(b + 42 + ch * 4, p);
            }
            _mem[b + 50] = 0; _mem[b + 51] = 0;         // dins, dout
            F32(b + 52, _o.IOut ? _iout : 0f);
            U32(b + 56, _errors);
            U32(b + 60, 0);                             // timecorr
            U32(b + 64, (uint)((now - _started).TotalHours)); // narabotka
            U32(b + 68, 0);                             // nopower
            U32(b + 72, 0);                             // pcserial
        }

        static bool Overlaps(int a, int n, int r, int rn) { return a < r + rn && r < a + n; }

        static string Region(int a)
        {
            if (a < REG_SERVICE) return "version";
            if (a < REG_TUNES) return "service cmd";
            if (a < REG_KALIBR) return "tunes";
            if (a < REG_CURRENT) return "kalibr";
            if (a < REG_AUTH && a < REG_CURRENT + CURRENT_REGS) return "current";
            if (a >= REG_AUTH && a < REG_AUTH + AUTH_REGS) return "auth";
            return "reg";
        }

        /// <summary>Handles one Modbus PDU (after the address byte); returns the reply PDU.</summary>
        byte[] Handle(byte fn, byte[] d, string via)
        {
            lock (Program.Sync)
            {
                if (fn == 0x03 || fn == 0x04)
                {
                    if (d.Length != 4) return Ex(fn, 3);
                    int a = (d[0] << 8) | d[1], n = (d[2] << 8) | d[3];
                    if (n == 0) return Ex(fn, 3);
                    // A count above 125 is answered with exception code 0x82 here, whereas the
                    // Modbus specification answers an out-of-range quantity with exception code 3.
                    if (n > 125) return Ex(fn, 0x82);
                    if (a + n > REGS) return Ex(fn, 2);
                    if (Overlaps(a, n, REG_CURRENT, CURRENT_REGS)) RefreshCurrent();
                    byte[] r = new byte[2 + n * 2];
                    r[0] = fn; r[1] = (byte)(n * 2);
                    for (int k = 0; k < n; k++) { r[2 + 2 * k] = _mem[(a + k) * 2 + 1]; r[3 + 2 * k] = _mem[(a + k) * 2]; }
                    string extra = "";
                    if (a == REG_CURRENT && n >= CURRENT_REGS)
                        extra = string.Format(": p = {0:0.#####}, {1:0.#####}; v = {2}, {3}; iout {4} mA; errors 0x{5:X}",
                            BitConverter.ToSingle(_mem, REG_CURRENT * 2 + 42), BitConverter.ToSingle(_mem, REG_CURRENT * 2 + 46),
                            BitConverter.ToDouble(_mem, REG_CURRENT * 2 + 26), BitConverter.ToDouble(_mem, REG_CURRENT * 2 + 34),
                            _o.IOut ? _iout : 0f, _errors);
                    Program.Log(string.Format("dev {0}: read {1} ({2} x{3}){4}", via, a, Region(a), n, extra));
                    return r;
                }
                if (fn == 0x10)
                {
                    if (d.Length < 5) return Ex(fn, 3);
                    int a = (d[0] << 8) | d[1], n = (d[2] << 8) | d[3];
                    if (n == 0 || d[4] != n * 2 || d.Length != 5 + n * 2) return Ex(fn, 3);
                    // A write count above 123 is answered with exception code 0x82 here, whereas
                    // the Modbus specification answers an out-of-range quantity with exception
                    // code 3.
                    if (n > 123) return Ex(fn, 0x82);
                    if (a + n > REGS) return Ex(fn, 2);
                    if (Overlaps(a, n, REG_VERSION, VERSION_REGS) || Overlaps(a, n, REG_CURRENT, CURRENT_REGS))
                    {
                        Program.Log(string.Format("dev {0}: write {1} x{2} refused: read-only", via, a, n));
                        return Ex(fn, 0x80);
                    }
                    bool guarded = Overlaps(a, n, REG_SERVICE, SERVICE_REGS) || Overlaps(a, n, REG_TUNES, REG_KALIBR - REG_TUNES);
                    if (guarded && (DateTime.Now - _authTime).TotalSeconds > 60)
                    {
                        Program.Log(string.Format("dev {0}: write {1} x{2} refused: no authorization written", via, a, n));
                        return Ex(fn, 0x81);
                    }
                    for (int k = 0; k < n; k++) { _mem[(a + k) * 2 + 1] = d[5 + 2 * k]; _mem[(a + k) * 2] = d[6 + 2 * k]; }
                    Program.Log(string.Format("dev {0}: write {1} ({2} x{3})", via, a, Region(a), n));
                    if (Overlaps(a, n, REG_AUTH, AUTH_REGS)) _authTime = DateTime.Now;
                    if (Overlaps(a, n, REG_SERVICE, SERVICE_REGS)) ServiceCommand();
                    return new byte[] { fn, d[0], d[1], d[2], d[3] };
                }
                Program.Log(string.Format("dev {0}: function 0x{1:X2} not supported", via, fn));
                return Ex(fn, 1);
            }
        }

        void ServiceCommand()
        {
            ushort cmd = BitConverter.ToUInt16(_mem, REG_SERVICE * 2);
            float fval = BitConverter.ToSingle(_mem, REG_SERVICE * 2 + 8);
            if (cmd == 0x7FFF)
            {
                if (!_o.HasFault("kalibr")) _errors &= ~(1u << ERR_KALIBR);
                Program.Log("dev: command 0x7FFF (disable calibration) -> errors 0x" + _errors.ToString("X"));
                return;
            }
            // The current output follows the flow value of the command: 0..100 -> 4..20 mA.
            float q = Math.Max(0f, Math.Min(100f, fval));
            _iout = 4f + 16f * q / 100f + (_o.HasFault("iout") ? 0.1f : 0f);
            Program.Log(string.Format("dev: command {0} (0x{0:X4}), FVal {1}", cmd, fval) + (_o.IOut
                ? string.Format(" -> current output {0:0.###} mA = {1:0.####} V across 95 Ohm", _iout, _iout * 95f / 1000f) : ""));
        }

        static byte[] Ex(byte fn, byte code) { return new byte[] { (byte)(fn | 0x80), code }; }

        /// <summary>A Modbus ASCII line (TCP connection or serial port) into this device.</summary>
        public Program.ILink NewLink(string via) { return new AsciiLink(this, via); }

        class AsciiLink : Program.ILink
        {
            readonly Device _dev;
            readonly string _via;
            readonly List<byte> _line = new List<byte>();
            bool _inFrame;

            public AsciiLink(Device dev, string via) { _dev = dev; _via = via; }

            public byte[] Feed(byte[] buf, int n)
            {
                List<byte> outp = new List<byte>();
                for (int i = 0; i < n; i++)
                {
                    byte c = buf[i];
                    if (c == ':') { _inFrame = true; _line.Clear(); continue; }
                    if (!_inFrame) continue;
                    if (c == '\n' && _line.Count > 0 && _line[_line.Count - 1] == '\r')
                    {
                        _inFrame = false;
                        _line.RemoveAt(_line.Count - 1);
                        byte[] r = Frame(Encoding.ASCII.GetString(_line.ToArray()));
                        if (r != null) outp.AddRange(r);
                        continue;
                    }
                    _line.Add(c);
                    if (_line.Count > 600) { _inFrame = false; _line.Clear(); }
                }
                return outp.Count > 0 ? outp.ToArray() : null;
            }

            byte[] Frame(string hex)
            {
                if (Program.Verbose) Program.Log("dev " + _via + " <- :" + hex);
                if (hex.Length < 6 || hex.Length % 2 != 0) { Program.Log("dev " + _via + ": malformed frame :" + hex); return null; }
                byte[] b = new byte[hex.Length / 2];
                try { for (int i = 0; i < b.Length; i++) b[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16); }
                catch (FormatException) { Program.Log("dev " + _via + ": bad hex :" + hex); return null; }
                byte sum = 0;
                foreach (byte x in b) sum += x;
                if (sum != 0) { Program.Log("dev " + _via + ": bad LRC :" + hex); return null; }
                // A frame to address 0 is dropped here like any other foreign address, whereas
                // under Modbus address 0 is a broadcast that slaves carry out without replying.
                if (b[0] != _dev._o.Addr) { Program.Log(string.Format("dev {0}: frame for address 0x{1:X2} ignored", _via, b[0])); return null; }
                byte[] data = new byte[b.Length - 3];
                Array.Copy(b, 2, data, 0, data.Length);
                byte[] pdu = _dev.Handle(b[1], data, _via);
                // Reply: ':' + hex(addr, pdu, LRC) + CR LF
                byte lrc = _dev._o.Addr;
                foreach (byte x in pdu) lrc += x;
                lrc = (byte)(-lrc);
                StringBuilder sb = new StringBuilder(":");
                sb.Append(_dev._o.Addr.ToString("X2"));
                foreach (byte x in pdu) sb.Append(x.ToString("X2"));
                sb.Append(lrc.ToString("X2")).Append("\r\n");
                if (Program.Verbose) Program.Log("dev " + _via + " -> " + sb.ToString().TrimEnd());
                return Encoding.ASCII.GetBytes(sb.ToString());
            }
        }
    }
}
