// Stand-in for the sounder unit: a simulated unit that pings on a timer once it has a range, computing
// each ping from what it was last told (frequency, range, noise filter, pulse power) and from the
// SOUNDER_* settings for the sea (bottom depth, fish, silence), and reports its mode and setup.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Torrimex.Navsuite.Common;
using Torrimex.Navsuite.SounderCommon;

namespace Torrimex.Navsuite.SharedLocalModules.Sounder
{
    /// <summary>The simulated unit. Events come on the timer thread, or the caller's for Ping() and Set...;
    /// a subscriber's exception is logged and swallowed.</summary>
    public class SounderHandler
    {
        public delegate void SounderPingDelegate(object sender, SounderPingEventArgs args);
        public delegate void SounderModeDelegate(object sender, SounderMode args);
        public delegate void SounderSetupDelegate(object sender, SounderSetup args);

        public event SounderPingDelegate OnSounderPingEvent;
        public event SounderModeDelegate OnSounderModeEventHandler;
        public event SounderSetupDelegate OnSounderSetupEventHandler;

        /// <summary>Samples in every ping, spread over 0..range.</summary>
        public const int SAMPLE_COUNT = 1500;

        private readonly object _lock = new object();
        private readonly Random _random = new Random();
        private readonly int _pingIntervalMs;
        private readonly double[][] _fish = new double[4][];   // {depth / bottom, x / depth, size}
        private Timer _timer;
        private bool _pinging;      // the start of pinging has been reported
        private bool _last50;       // Auto: the last ping was 50 kHz
        private int _pingID;
        private SounderPingFrequencys _frequency = SounderPingFrequencys._50_Khz;
        private int _rangeCm;
        private NoiseFilterEnum _noiseFilter;
        private PulsePowerEnum _pulsePower;

        /// <summary>Reads SOUNDER_PING_MS (0: no timer), SOUNDER_NOISE_FILTER, SOUNDER_PULSE_POWER.</summary>
        public SounderHandler()
        {
            _pingIntervalMs = Math.Max(0, ReadInt("SOUNDER_PING_MS", 100));
            _noiseFilter = ReadEnum("SOUNDER_NOISE_FILTER", NoiseFilterEnum.ChartFilter);
            _pulsePower = ReadEnum("SOUNDER_PULSE_POWER", PulsePowerEnum.Auto);
            // Staggered across the beam so the fish do not all pass at once.
            for (int i = 0; i < _fish.Length; i++) _fish[i] = NewFish(-0.5 + (double)i / _fish.Length);
        }

        /// <summary>The frequency last told, decoded: _50_Khz, _200_Khz or Auto.</summary>
        public SounderPingFrequencys Frequency { get { lock (_lock) return _frequency; } }
        /// <summary>The depth range last told, in centimetres.</summary>
        public int RangeCm { get { lock (_lock) return _rangeCm; } }
        /// <summary>The noise filter and pulse power set on the unit.</summary>
        public NoiseFilterEnum NoiseFilter { get { lock (_lock) return _noiseFilter; } }
        public PulsePowerEnum PulsePower { get { lock (_lock) return _pulsePower; } }

        /// <summary>Takes a SounderPingFrequencysUDP code; unknown codes are ignored.</summary>
        public void SetFrequency(byte prFrequency)
        {
            lock (_lock)
            {
                switch ((SounderPingFrequencysUDP)prFrequency)
                {
                    case SounderPingFrequencysUDP.Auto: _frequency = SounderPingFrequencys.Auto; break;
                    case SounderPingFrequencysUDP.Dual100khz: _frequency = SounderPingFrequencys._50_Khz; break;
                    case SounderPingFrequencysUDP.Dual50Khz: _frequency = SounderPingFrequencys._200_Khz; break;
                }
            }
        }

        /// <summary>Sets the range in centimetres; the first range above 0 starts the ping timer.</summary>
        public void SetDepthRange(bool prAutoRange, int prRangeCm)
        {
            lock (_lock)
            {
                _rangeCm = Math.Max(0, prRangeCm);
                if (_rangeCm > 0 && _timer == null && _pingIntervalMs > 0)
                    _timer = new Timer(OnTimer, null, _pingIntervalMs, Timeout.Infinite);
            }
        }

        /// <summary>Takes a NoiseFilterEnum code and reports the setup; unknown codes are ignored.</summary>
        public void SetNoiseFilter(byte prNoiseFilter)
        {
            if (!Enum.IsDefined(typeof(NoiseFilterEnum), (int)prNoiseFilter)) return;
            lock (_lock) _noiseFilter = (NoiseFilterEnum)prNoiseFilter;
            ReportSetup();
        }

        /// <summary>Takes a PulsePowerEnum code and reports the setup; unknown codes are ignored.</summary>
        public void SetPulsePower(byte prPulsePower)
        {
            if (!Enum.IsDefined(typeof(PulsePowerEnum), (int)prPulsePower)) return;
            lock (_lock) _pulsePower = (PulsePowerEnum)prPulsePower;
            ReportSetup();
        }

        /// <summary>Emits one ping now (the timer calls this too); nothing without a range or while silent.
        /// The first ping after either reports the mode and setup first; the first call after pinging
        /// stops reports the inactive mode once.</summary>
        public void Ping()
        {
            bool _was, _now;
            lock (_lock)
            {
                _was = _pinging;
                _now = _pinging = _rangeCm > 0 && !ReadFlag("SOUNDER_SILENT", false);
            }
            // Subscribers may call back into the Set methods here, so no lock is held.
            if (_was != _now)
                Raise(OnSounderModeEventHandler, new SounderMode(_now ? SonarStateEnum.SonarStateActive : SonarStateEnum.SonarStateInactive));
            if (!_now) return;
            if (!_was) ReportSetup();
            SounderPingEventArgs _ping;
            lock (_lock) _ping = _rangeCm > 0 ? BuildPing() : null;
            if (_ping != null) Raise(OnSounderPingEvent, _ping);
        }

        private void OnTimer(object prState)
        {
            try { Ping(); }
            catch (Exception e) { Trace.WriteLine("Simulated sounder: ping failed: " + e); }
            // One-shot timer, re-armed after each ping so ticks never overlap.
            lock (_lock) _timer.Change(_pingIntervalMs, Timeout.Infinite);
        }

        /// <summary>Computes one ping (under the lock): noise, fish echoes, bottom echo and tail.</summary>
        private SounderPingEventArgs BuildPing()
        {
            // Auto: 50 kHz when the last Auto ping was 200 kHz, and the other way round.
            SounderPingFrequencys _freq = _frequency != SounderPingFrequencys.Auto ? _frequency
                : (_last50 = !_last50) ? SounderPingFrequencys._50_Khz : SounderPingFrequencys._200_Khz;
            bool _is50 = _freq == SounderPingFrequencys._50_Khz;
            int _bottomCm = Math.Max(1, Math.Min(10000000, ReadInt("SOUNDER_BOTTOM_CM", 1200)));
            double _cmPerSample = (double)_rangeCm / SAMPLE_COUNT;
            double _power = _pulsePower == PulsePowerEnum.Low ? 0.55 : _pulsePower == PulsePowerEnum.Med ? 0.75
                : _pulsePower == PulsePowerEnum.High ? 1.0 : 0.9;
            int _noise = (_is50 ? 6 : 0) + (_noiseFilter == NoiseFilterEnum.ShoalFilter ? 6
                : _noiseFilter == NoiseFilterEnum.PortableEcho ? 14 : 10);
            byte[] _data = new byte[SAMPLE_COUNT];
            for (int i = 0; i < SAMPLE_COUNT; i++) _data[i] = (byte)(_noise + _random.Next(_noise));

            // Fish drift slowly in depth (20-70% of the bottom) and pass across the beam; their slant
            // ranges (at most 78%) form arches.
            List<Fish> _fishList = new List<Fish>();
            double _beam = _is50 ? 0.5 : 0.3;   // tangent of the half beam angle
            bool _fishOn = ReadFlag("SOUNDER_FISH", true);
            for (int f = 0; f < _fish.Length; f++)
            {
                double[] _one = _fish[f];
                _one[0] = Math.Max(0.2, Math.Min(0.7, _one[0] + (_random.NextDouble() - 0.5) * 0.004));
                _one[1] += 0.0125;
                if (_one[1] > 0.5) _fish[f] = _one = NewFish(-0.5);
                if (!_fishOn || Math.Abs(_one[1]) > _beam) continue;
                int _depth = (int)(_bottomCm * _one[0] * Math.Sqrt(1 + _one[1] * _one[1]));
                if (_depth >= _rangeCm) continue;
                int _size = (int)_one[2];
                double _edge = _one[1] / _beam;
                Paint(_data, _depth / _cmPerSample, Math.Max(1, (10 + 5 * _size) / _cmPerSample),
                    (90 + 50 * _size) * _power * (1 - 0.5 * _edge * _edge), 0);
                _fishList.Add(new Fish { Depth = _depth, Size = _size });
            }

            // Bottom: a strong echo near 255 scaled by power (wider at 50 kHz), then a fading tail.
            double _bottomSample = _bottomCm / _cmPerSample;
            double _tailSamples = (_is50 ? 250 : 150) / _cmPerSample;
            Paint(_data, _bottomSample, Math.Max(2, (_is50 ? 30 : 15) / _cmPerSample), 255 * _power, 8);
            for (int i = (int)Math.Ceiling(_bottomSample); i < SAMPLE_COUNT; i++)
                _data[i] = (byte)Math.Max(_data[i], 153 * _power * Math.Exp((_bottomSample - i) / _tailSamples));

            // AmplitudeMax is the largest sample, NoiseFloor the lower quartile.
            byte[] _sorted = (byte[])_data.Clone();
            Array.Sort(_sorted);
            return new SounderPingEventArgs(++_pingID, _bottomCm <= _rangeCm ? _bottomCm : 0,
                _sorted[SAMPLE_COUNT - 1], _sorted[SAMPLE_COUNT / 4], 0, _rangeCm, SAMPLE_COUNT, _freq, false,
                _data, _fishList.ToArray());
        }

        /// <summary>Raises samples near prCenter to a strength less a jitter, half at the edges.</summary>
        private void Paint(byte[] prData, double prCenter, double prHalfWidth, double prStrength, int prJitter)
        {
            int _last = Math.Min(prData.Length - 1, (int)Math.Ceiling(prCenter + prHalfWidth));
            for (int i = Math.Max(0, (int)Math.Floor(prCenter - prHalfWidth)); i <= _last; i++)
            {
                double _value = prStrength * (1 - 0.5 * Math.Min(1, Math.Abs(i - prCenter) / prHalfWidth));
                prData[i] = (byte)Math.Max(prData[i], Math.Min(255, _value - _random.Next(prJitter + 1)));
            }
        }

        private double[] NewFish(double prX)
        {
            return new double[] { 0.2 + 0.5 * _random.NextDouble(), prX, _random.Next(3) };
        }

        private void ReportSetup()
        {
            SounderSetup _setup;
            lock (_lock) _setup = ReadFlag("SOUNDER_SILENT", false) ? null : new SounderSetup(_noiseFilter, _pulsePower);
            if (_setup != null) Raise(OnSounderSetupEventHandler, _setup);
        }

        /// <summary>Calls each subscriber; one's exception stops neither the others nor the timer.</summary>
        private void Raise(Delegate prHandlers, object prArgs)
        {
            if (prHandlers == null) return;
            foreach (Delegate _handler in prHandlers.GetInvocationList())
            {
                try { _handler.DynamicInvoke(this, prArgs); }
                catch (Exception e) { Trace.WriteLine("Simulated sounder: " + (e.InnerException ?? e)); }
            }
        }

        private static int ReadInt(string prName, int prDefault)
        {
            return int.TryParse(AppSettingsHelper.GetSetting(prName, ""), out int _value) ? _value : prDefault;
        }

        /// <summary>An on/off setting: on, true, yes or 1 is on; anything else set is off.</summary>
        private static bool ReadFlag(string prName, bool prDefault)
        {
            string _value = AppSettingsHelper.GetSetting(prName, "").Trim().ToLowerInvariant();
            if (_value.Length == 0) return prDefault;
            return _value == "on" || _value == "true" || _value == "yes" || _value == "1";
        }

        private static T ReadEnum<T>(string prName, T prDefault) where T : struct
        {
            return Enum.TryParse(AppSettingsHelper.GetSetting(prName, ""), true, out T _value)
                && Enum.IsDefined(typeof(T), _value) ? _value : prDefault;
        }
    }
}
