// Stand-in for the navigation suite's shared sounder types (Torrimex.Navsuite.SounderCommon): the ping
// event, the frequency, noise filter, pulse power and pulse length codes, and the fish record. Only
// the members the Sounder pane and its UDP subscription module use are here.
using System;

namespace Torrimex.Navsuite.SounderCommon
{
    /// <summary>
    /// Ping frequencies: 50 kHz, 200 kHz, and both in turn (Auto).
    /// </summary>
    public enum SounderPingFrequencys
    {
        _50_Khz = 0,
        _200_Khz = 1,
        Auto = 2
    }

    /// <summary>
    /// Noise filters; the values are the unit's own codes and the menu's child order.
    /// </summary>
    public enum SounderNoiseFilter
    {
        ChartFilter = 0,
        PortableEcho = 1,
        ShoalFilter = 2
    }

    /// <summary>
    /// Pulse powers; the values are the unit's own codes and the menu's child order.
    /// </summary>
    public enum SounderPulsePower
    {
        Low = 0,
        Med = 1,
        High = 2,
        Auto = 3
    }

    /// <summary>
    /// Pulse lengths the menu offers, in the menu's child order.
    /// </summary>
    public enum SounderPulseLengths
    {
        Auto = 0,
        Short = 1,
        Medium = 2,
        Long = 3
    }

    public delegate void NoiseFilterDelegate(SounderNoiseFilter prNoiseFilter);

    public delegate void PulsePowerDelegate(SounderPulsePower prPulsePower);

    /// <summary>
    /// One target the unit found in the water column: depth in centimetres, size 0 (small) to 2
    /// (large).
    /// </summary>
    public class Fish
    {
        public int Depth { get; set; }
        public int Size { get; set; }
    }

    /// <summary>
    /// One ping: depth, offset and range in centimetres, the samples spread over the range, the
    /// amplitude maximum and noise floor of the samples, and the fish found.
    /// </summary>
    public class SounderPingEventArgs : EventArgs
    {
        public SounderPingEventArgs(int prPingID, int prDepth, int prAmplitudeMax, int prNoiseFloor,
            int prOffset, int prRange, int prSamples, SounderPingFrequencys prFrequency,
            bool prIsMixedFrequencyMode, byte[] prData, Fish[] prFishList)
        {
            PingID = prPingID;
            Depth = prDepth;
            AmplitudeMax = prAmplitudeMax;
            NoiseFloor = prNoiseFloor;
            Offset = prOffset;
            Range = prRange;
            Samples = prSamples;
            Frequency = prFrequency;
            IsMixedFrequencyMode = prIsMixedFrequencyMode;
            Data = prData;
            FishList = prFishList;
        }

        public int PingID { get; private set; }
        public int Depth { get; private set; }
        public int AmplitudeMax { get; private set; }
        public int NoiseFloor { get; private set; }
        public int Offset { get; private set; }
        public int Range { get; private set; }
        public int Samples { get; private set; }
        public SounderPingFrequencys Frequency { get; private set; }
        public bool IsMixedFrequencyMode { get; set; }
        public byte[] Data { get; private set; }
        public Fish[] FishList { get; private set; }
    }
}
