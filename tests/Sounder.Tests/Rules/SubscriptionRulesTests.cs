/*
 * Exercises the subscription layer against the simulated sounder. SounderSubscriptionProxy filters
 * pings by frequency, range and window, and its state moves between Active, NonActive and
 * IncompatibleRangeSettings after runs of unusable pings. SubscriptionManager merges the open
 * subscriptions into one frequency and depth range for the unit. SounderServiceUDP raises change
 * events from the unit's setup values. Each test shuts down what it opens in a finally block,
 * because the manager is the shared Instance and a leftover subscription would change what later
 * updates send.
 */
using System.Collections.Generic;
using Torrimex.Navsuite.SharedLocalModules;
using Torrimex.Navsuite.SharedLocalModules.Sounder;
using Torrimex.Navsuite.SounderCommon;
using Torrimex.Navsuite.SounderSubscription;
using Torrimex.Navsuite.SounderSubscriptionUDP;
using Xunit;

namespace Sounder.Tests.Rules
{
    public class SubscriptionProxyRulesTests
    {
        /// <summary>
        /// A unit of its own, so pings sent here reach only the proxies built on it.
        /// </summary>
        private readonly SounderHandler _unit;
        private readonly List<SounderPingEventArgs> _delivered = new List<SounderPingEventArgs>();

        public SubscriptionProxyRulesTests()
        {
            TestEnvironment.Ensure();
            _unit = new SounderHandler();
        }

        /// <summary>A proxy on this test's unit; IDs far above the manager's own keep ShutDown
        /// from removing another subscription.</summary>
        private SounderSubscriptionProxy Proxy(int prID, SounderPingFrequencys prFrequency, int prOffset, int prRange)
        {
            SounderSubscriptionProxy _proxy = new SounderSubscriptionProxy(prID, _unit, SubscriptionManager.Instance);
            _proxy.Frequency = prFrequency;
            _proxy.Offset = prOffset;
            _proxy.Range = prRange;
            // Every proxy asks for 100 samples, and a delivered ping's Samples reports that count.
            _proxy.Samples = 100;
            _proxy.OnPingDataEvent += (s, a) => _delivered.Add(a);
            return _proxy;
        }

        private void Ping(int prCount)
        {
            for (int i = 0; i < prCount; i++)
            {
                _unit.Ping();
            }
        }

        [Fact]
        public void FrequencyFilter_DropsOtherFrequencyPingsAsBad_AutoPassesBothAsMixed()
        {
            _unit.SetFrequency((byte)SounderPingFrequencysUDP.Dual100khz);   // 50 kHz
            _unit.SetDepthRange(false, 2000);
            SounderSubscriptionProxy _200 = Proxy(91001, SounderPingFrequencys._200_Khz, 0, 2000);
            try
            {
                // Thirty pings of the other frequency deliver nothing yet leave the proxy Active;
                // the 31st makes it NonActive.
                Ping(30);
                Assert.Empty(_delivered);
                Assert.Equal(SubscriptionState.Active, _200.CurrentState);
                Ping(1);
                Assert.Equal(SubscriptionState.NonActive, _200.CurrentState);

                _unit.SetFrequency((byte)SounderPingFrequencysUDP.Dual50Khz);   // 200 kHz
                // Once the unit sends the subscribed frequency, the next ping is delivered unmixed
                // and the proxy returns to Active.
                Ping(1);
                Assert.Single(_delivered);
                Assert.False(_delivered[0].IsMixedFrequencyMode);
                Assert.Equal(100, _delivered[0].Samples);
                Assert.Equal(SubscriptionState.Active, _200.CurrentState);
            }
            finally
            {
                // ShutDown in finally keeps a failed assertion from leaving the proxy registered
                // with the shared manager.
                _200.ShutDown();
            }

            _delivered.Clear();
            _unit.SetFrequency((byte)SounderPingFrequencysUDP.Auto);
            SounderSubscriptionProxy _auto = Proxy(91002, SounderPingFrequencys.Auto, 0, 2000);
            try
            {
                // With both sides on Auto, the unit alternates 50 kHz and 200 kHz, and each
                // delivered ping is flagged as mixed.
                Ping(2);
                Assert.Equal(2, _delivered.Count);
                Assert.Equal(SounderPingFrequencys._50_Khz, _delivered[0].Frequency);
                Assert.Equal(SounderPingFrequencys._200_Khz, _delivered[1].Frequency);
                Assert.True(_delivered[0].IsMixedFrequencyMode);
                Assert.True(_delivered[1].IsMixedFrequencyMode);
            }
            finally
            {
                _auto.ShutDown();
            }
        }

        [Fact]
        public void RangeTooShort_GivesIncompatibleRangeSettingsAfterMoreThan25Pings()
        {
            _unit.SetFrequency((byte)SounderPingFrequencysUDP.Dual100khz);
            _unit.SetDepthRange(false, 1000);
            // The unit pings to 1000 cm while the proxy wants 2000 cm, so every ping here is
            // unusable.
            SounderSubscriptionProxy _proxy = Proxy(91003, SounderPingFrequencys._50_Khz, 0, 2000);
            try
            {
                // Twenty-five pings keep the proxy Active; the 26th gives
                // IncompatibleRangeSettings, before the 30-ping bad count is reached.
                Ping(25);
                Assert.Equal(SubscriptionState.Active, _proxy.CurrentState);
                Ping(1);
                Assert.Equal(SubscriptionState.IncompatibleRangeSettings, _proxy.CurrentState);

                // The bad-ping count passes 30 too, but does not replace the range state.
                Ping(14);
                Assert.Equal(SubscriptionState.IncompatibleRangeSettings, _proxy.CurrentState);
                Assert.Empty(_delivered);

                _unit.SetDepthRange(false, 2000);
                // Restoring a 2000 cm unit range lets the very next ping through and makes the
                // proxy Active again.
                Ping(1);
                Assert.Single(_delivered);
                Assert.Equal(SubscriptionState.Active, _proxy.CurrentState);
            }
            finally
            {
                _proxy.ShutDown();
            }
        }

        [Fact]
        public void WindowPastTheData_IsABadPing_NonActiveAfterMoreThan30()
        {
            // Offset 500 + range 1000 in a 1000 cm ping ends half a ping past the data.
            _unit.SetFrequency((byte)SounderPingFrequencysUDP.Dual100khz);
            _unit.SetDepthRange(false, 1000);
            // The range alone fits the 1000 cm ping, so this case takes the bad-ping path and not
            // the range state.
            SounderSubscriptionProxy _proxy = Proxy(91004, SounderPingFrequencys._50_Khz, 500, 1000);
            try
            {
                // Thirty pings stay Active and the 31st gives NonActive, with nothing delivered.
                Ping(30);
                Assert.Equal(SubscriptionState.Active, _proxy.CurrentState);
                Ping(1);
                Assert.Equal(SubscriptionState.NonActive, _proxy.CurrentState);
                Assert.Empty(_delivered);
            }
            finally
            {
                _proxy.ShutDown();
            }
        }
    }

    public class SubscriptionManagerRulesTests
    {
        private readonly SubscriptionManager _manager;
        private readonly SounderHandler _unit;

        public SubscriptionManagerRulesTests()
        {
            TestEnvironment.Ensure();
            // Uses the shared manager and the shared unit it drives, so the Frequency and RangeCm
            // read below are what the manager last sent.
            _manager = SubscriptionManager.Instance;
            _unit = SharedModuleManager.SounderHandler;
        }

        private ISounderPingSubscription Create(SounderPingFrequencys prFrequency, int prOffset, int prRange)
        {
            ISounderPingSubscription _subscription = _manager.CreateSubscription();
            _subscription.Frequency = prFrequency;
            _subscription.Offset = prOffset;
            _subscription.Range = prRange;
            return _subscription;
        }

        [Fact]
        public void UpdateSubscription_SendsTheDeepestRangePlusOffsetAndTheMergedFrequency()
        {
            ISounderPingSubscription _a = Create(SounderPingFrequencys._200_Khz, 0, 2000);
            ISounderPingSubscription _b = null;
            try
            {
                _manager.UpdateSubscription();
                // With one subscription, its frequency and range pass to the unit unchanged.
                Assert.Equal(SounderPingFrequencys._200_Khz, _unit.Frequency);
                Assert.Equal(2000, _unit.RangeCm);

                _a.Frequency = SounderPingFrequencys._50_Khz;
                _manager.UpdateSubscription();
                Assert.Equal(SounderPingFrequencys._50_Khz, _unit.Frequency);

                // The shorter range with an offset reaches deeper.
                _b = Create(SounderPingFrequencys._200_Khz, 1500, 1000);
                _manager.UpdateSubscription();
                Assert.Equal(SounderPingFrequencys.Auto, _unit.Frequency);
                // Different frequencies merge to Auto, and the range is the largest Offset +
                // Range: 1500 + 1000 = 2500 beats 0 + 2000.
                Assert.Equal(2500, _unit.RangeCm);

                _a.Frequency = SounderPingFrequencys.Auto;
                _b.Frequency = SounderPingFrequencys._50_Khz;
                _manager.UpdateSubscription();
                // Auto combined with 50 kHz still merges to Auto.
                Assert.Equal(SounderPingFrequencys.Auto, _unit.Frequency);
            }
            finally
            {
                _a.ShutDown();
                if (_b != null)
                {
                    _b.ShutDown();
                }
            }

            _manager.UpdateSubscription();
            // After both shut down, the update sends 50 kHz and range 0; this holds only while no
            // other subscription is open on the shared manager.
            Assert.Equal(SounderPingFrequencys._50_Khz, _unit.Frequency);
            Assert.Equal(0, _unit.RangeCm);
        }
    }

    public class SounderServiceRulesTests
    {
        public SounderServiceRulesTests()
        {
            TestEnvironment.Ensure();
        }

        [Fact]
        public void SetupReport_RaisesAChangeEventOnlyForAValueThatChanged()
        {
            SounderHandler _unit = new SounderHandler();
            // The service is built on a fresh unit and reports that unit's setup changes through
            // its two events.
            SounderServiceUDP _service = new SounderServiceUDP(SubscriptionManager.Instance, _unit);
            List<SounderNoiseFilter> _noise = new List<SounderNoiseFilter>();
            List<SounderPulsePower> _power = new List<SounderPulsePower>();
            _service.NoiseFilterChangedEvent += f => _noise.Add(f);
            _service.PulsePowerChangedEvent += p => _power.Add(p);
            try
            {
                // Bring the service to the unit's values: ChartFilter, Auto.
                _unit.SetNoiseFilter((byte)NoiseFilterEnum.ChartFilter);
                _unit.SetPulsePower((byte)PulsePowerEnum.Auto);
                // Clearing after the setup calls leaves only the events raised from here on.
                _noise.Clear();
                _power.Clear();

                // Sending the unit's current pulse power again raises neither event.
                _unit.SetPulsePower((byte)PulsePowerEnum.Auto);
                Assert.Empty(_noise);
                Assert.Empty(_power);

                _unit.SetNoiseFilter((byte)NoiseFilterEnum.ShoalFilter);
                // A new noise filter raises only the noise event, carrying the new value.
                Assert.Equal(SounderNoiseFilter.ShoalFilter, Assert.Single(_noise));
                Assert.Empty(_power);

                _unit.SetPulsePower((byte)PulsePowerEnum.High);
                Assert.Equal(SounderPulsePower.High, Assert.Single(_power));
                // The noise list still holds just the earlier event, so the power change raised
                // nothing else.
                Assert.Single(_noise);
            }
            finally
            {
                // ShutDown in finally releases the service even when an assertion fails.
                _service.ShutDown();
            }
        }
    }
}
