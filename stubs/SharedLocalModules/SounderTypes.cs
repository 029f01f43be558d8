// Stand-in for the sounder unit's own codes and reports (the networked unit is not here): sonar
// state, setup report, and the unit's frequency codes.
namespace Torrimex.Navsuite.SharedLocalModules.Sounder
{
    /// <summary>Unit frequency codes. Dual100khz is the 50 kHz request, Dual50Khz the 200 kHz one.</summary>
    public enum SounderPingFrequencysUDP : byte { Auto = 0, Dual50Khz = 1, Dual100khz = 2 }

    /// <summary>Sonar states the unit reports.</summary>
    public enum SonarStateEnum { SonarStateInactive = 0, SonarStateActive = 1 }

    /// <summary>Noise filter codes; the values equal SounderNoiseFilter's.</summary>
    public enum NoiseFilterEnum { ChartFilter = 0, PortableEcho = 1, ShoalFilter = 2 }

    /// <summary>Pulse power codes; the values equal SounderPulsePower's.</summary>
    public enum PulsePowerEnum { Low = 0, Med = 1, High = 2, Auto = 3 }

    /// <summary>A mode report: the sonar state.</summary>
    public class SounderMode
    {
        public SounderMode(SonarStateEnum prSonarState) { SonarState = prSonarState; }

        public SonarStateEnum SonarState { get; private set; }
    }

    /// <summary>A setup report: the noise filter and pulse power set on the unit.</summary>
    public class SounderSetup
    {
        public SounderSetup(NoiseFilterEnum prNoiseFilter, PulsePowerEnum prPulsePower)
        {
            NoiseFilter = prNoiseFilter; PulsePower = prPulsePower;
        }

        public NoiseFilterEnum NoiseFilter { get; private set; }
        public PulsePowerEnum PulsePower { get; private set; }
    }
}
