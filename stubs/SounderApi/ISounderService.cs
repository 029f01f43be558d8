// Stand-in for the navigation suite's sounder service contract (Torrimex.Navsuite.Services): the
// unit's settings that are not per subscription.
using System.Net;
using Torrimex.Navsuite.SounderCommon;

namespace Torrimex.Navsuite.Services
{
    public interface ISounderService
    {
        SounderPingFrequencys Frequency { get; }
        int NumberOfSubscribedClients { get; }
        IPEndPoint ServerLocation { get; }
        SounderPulseLengths PulseLength { get; set; }
        SounderPulsePower PulsePower { get; set; }
        SounderNoiseFilter NoiseFilter { get; set; }
        bool InterferenceFilter { get; set; }
        bool SimulateMode { get; set; }

        event NoiseFilterDelegate NoiseFilterChangedEvent;
        event PulsePowerDelegate PulsePowerChangedEvent;
    }
}
