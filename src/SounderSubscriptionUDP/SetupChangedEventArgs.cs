/*
 * Argument types for sounder setup changes. Each wraps a single public field set by its
 * constructor, and the Sounder listener binds its handlers to these types.
 */
namespace Torrimex.Navsuite.SounderSubscriptionUDP
{
    using Torrimex.Navsuite.SounderCommon;
    using Torrimex.Navsuite.EventMediatorInterface;

    /// <summary>
    /// Provides the arguments for the "Noise Filter Changed" event
    /// </summary>
    public class NoiseFilterChangedEventArgs
    {
        public SounderNoiseFilter NoiseFilter;

        public NoiseFilterChangedEventArgs(SounderNoiseFilter prNoiseFilter)
        {
            NoiseFilter = prNoiseFilter;
        }
    }
    /// <summary>
    /// Holds a pulse-power change in the same way as the noise-filter type.
    /// </summary>
    public class PulsePowerChangedEventArgs
    {
        public SounderPulsePower PulsePower;

        public PulsePowerChangedEventArgs(SounderPulsePower prPulsePower)
        {
            PulsePower = prPulsePower;
        }
    }
}
