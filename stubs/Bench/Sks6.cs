// Stand-in for the SKS6 current/pulse calibrator on the bench: takes 'W' reg val / 'P' v / 'C' v frames (CR LF ended), answers "Ok\r\n", and holds the currents and pulse bursts the device sees.
using System;
using System.Collections.Generic;

namespace Bench
{
    class Sks6 : Program.ILink
    {
        // Same table as the program's Sks6Class._IValues: register value = index.
        public static readonly float[] IValues = { 0.025f, 1f, 2.5f, 4f, 5f, 10f, 15f, 20f };

        readonly Options _o;
        readonly List<byte> _rx = new List<byte>();

        // State (guarded by Program.Sync)
        readonly float[] _meraI = new float[4];        // mA on measures 1..4 (regs 0x60..0x63); 0 until set
        readonly ushort[] _count = new ushort[2];      // pulse count of measure N1/N2 (regs 0x6A/0x6B, 0x6C/0x6D)
        readonly ushort[] _ctrl = new ushort[2];       // control word (period/duration) N1/N2 (regs 0x65/0x66, 0x67/0x68)
        bool _modeN = false;                            // 'P' 1 = pulse channel N, 'P' 0 = frequency channel F
        readonly long[] _done = new long[2];            // pulses of finished bursts
        readonly int[] _burst = new int[2];             // pulses of the running burst
        DateTime _burstStart;
        bool _running;

        public Sks6(Options o) { _o = o; }

        /// <summary>Current (mA) on measure m (0..3) as last written.</summary>
        public float CurrentmA(int m) { lock (Program.Sync) return _meraI[m]; }

        /// <summary>Pulses delivered so far on pulse output ch (0..1).</summary>
        public long Pulses(int ch)
        {
            lock (Program.Sync) return _done[ch] + InBurst(ch);
        }

        long InBurst(int ch)
        {
            if (!_running) return 0;
            if (_o.PulseMs <= 0) return _burst[ch];
            double ms = (DateTime.Now - _burstStart).TotalMilliseconds;
            return Math.Min(_burst[ch], (long)Math.Floor(ms / _o.PulseMs));
        }

        public byte[] Feed(byte[] buf, int n)
        {
            List<byte> answer = new List<byte>();
            for (int i = 0; i < n; i++) _rx.Add(buf[i]);
            // Frames: 'W' reg val CR LF (5 bytes), 'P' v CR LF and 'C' v CR LF (4 bytes).
            // The value byte may itself be 0x0D/0x0A, so the length comes from the first byte.
            while (_rx.Count > 0)
            {
                byte c = _rx[0];
                int len = c == 'W' ? 5 : (c == 'P' || c == 'C') ? 4 : 0;
                if (len == 0)
                {
                    Program.Log(string.Format("sks6: skipping stray byte 0x{0:X2}", c));
                    _rx.RemoveAt(0);
                    continue;
                }
                if (_rx.Count < len) break;
                if (_rx[len - 2] != 0x0D || _rx[len - 1] != 0x0A)
                {
                    Program.Log("sks6: bad frame end, resync: " + Program.Hex(_rx.ToArray(), 0, len));
                    _rx.RemoveAt(0);
                    continue;
                }
                byte[] f = _rx.GetRange(0, len).ToArray();
                _rx.RemoveRange(0, len);
                if (Program.Verbose) Program.Log("sks6 <- " + Program.Hex(f, 0, f.Length));
                string err = Apply(f);
                byte[] r = System.Text.Encoding.ASCII.GetBytes(err == null ? "Ok\r\n" : "Er\r\n");
                if (err != null) Program.Log("sks6: " + err);
                answer.AddRange(r);
            }
            return answer.Count > 0 ? answer.ToArray() : null;
        }

        string Apply(byte[] f)
        {
            lock (Program.Sync)
            {
                switch ((char)f[0])
                {
                    case 'P':
                        _modeN = f[1] != 0;
                        Program.Log("sks6: P " + f[1] + " -> pulse channel " + (_modeN ? "N" : "F"));
                        return null;
                    case 'C':
                        if (f[1] == 1) Start(); else Stop();
                        return null;
                    case 'W':
                        return Write(f[1], f[2]);
                }
            }
            return "unknown frame";
        }

        string Write(byte reg, byte val)
        {
            if (reg >= 0x60 && reg <= 0x63)
            {
                if (val >= IValues.Length) return string.Format("current code {0} out of range", val);
                _meraI[reg - 0x60] = IValues[val];
                Program.Log(string.Format("sks6: W 0x{0:X2} {1} -> I{2} = {3} mA", reg, val, reg - 0x60 + 1, IValues[val]));
                return null;
            }
            if (reg >= 0x65 && reg <= 0x68)
            {
                int m = (reg - 0x65) / 2;
                bool hi = ((reg - 0x65) & 1) != 0;
                _ctrl[m] = hi ? (ushort)((_ctrl[m] & 0x00FF) | (val << 8)) : (ushort)((_ctrl[m] & 0xFF00) | val);
                Program.Log(string.Format("sks6: W 0x{0:X2} {1} -> control word N{2} = 0x{3:X4}", reg, val, m + 1, _ctrl[m]));
                return null;
            }
            if (reg >= 0x6A && reg <= 0x6D)
            {
                int m = (reg - 0x6A) / 2;
                bool hi = ((reg - 0x6A) & 1) != 0;
                _count[m] = hi ? (ushort)((_count[m] & 0x00FF) | (val << 8)) : (ushort)((_count[m] & 0xFF00) | val);
                Program.Log(string.Format("sks6: W 0x{0:X2} {1} -> pulse count N{2} = {3}", reg, val, m + 1, _count[m]));
                return null;
            }
            Program.Log(string.Format("sks6: W 0x{0:X2} {1} (stored, not used by the bench)", reg, val));
            return null;
        }

        void Start()
        {
            FinishBurst();
            if (!_modeN)
            {
                Program.Log("sks6: C 1 while channel F is selected -> no counted pulses");
                return;
            }
            for (int ch = 0; ch < 2; ch++)
                _burst[ch] = _count[ch] + ((ch == 0 && _o.HasFault("pulse")) ? 1 : 0);
            _burstStart = DateTime.Now;
            _running = true;
            Program.Log(string.Format("sks6: C 1 -> pulses start: N1 {0}, N2 {1} (every {2} ms)", _burst[0], _burst[1], _o.PulseMs));
        }

        void Stop()
        {
            FinishBurst();
            Program.Log("sks6: C 0 -> pulses stopped");
        }

        void FinishBurst()
        {
            for (int ch = 0; ch < 2; ch++) _done[ch] += InBurst(ch);
            _running = false;
        }
    }
}
