/*
 * Holds the sounder service state for a unit driven through SounderHandler and
 * SubscriptionManager, and keeps it in step in both directions. Setting PulsePower or NoiseFilter
 * stores the value and forwards it to the subscription manager, which sends it to the unit as a
 * byte. In the other direction, the constructor subscribes OnSounderSetupChanged to the handler's
 * setup event. That method maps the reported enums to the service's own and raises
 * NoiseFilterChangedEvent or PulsePowerChangedEvent only when a value differs from the stored one.
 * ShutDown, also reached through Dispose, detaches that subscription. Frequency,
 * NumberOfSubscribedClients and ServerLocation have getters only and are not assigned in this
 * class.
 */
using System;
using System.Runtime;
using System.Net;
using Torrimex.Navsuite.Common.UnitConversion;
using Torrimex.Navsuite.Services;
using Torrimex.Navsuite.SharedLocalModules.Sounder;
using Torrimex.Navsuite.SounderCommon;


namespace Torrimex.Navsuite.SounderSubscriptionUDP
{
    public class SounderServiceUDP : ISounderService, IDisposable
    {
        private bool _disposed;

        private SubscriptionManager _subscriptionManager;
        private SounderHandler _sounderHandler;

        private SounderPingFrequencys _frequency = SounderPingFrequencys._50_Khz;
        private int _numberOfSubscribedClients;
        private IPEndPoint _serverLocation;

        private SounderPulseLengths _sounderPulseLengths;
        private SounderPulsePower _sounderPulsePower;
        private SounderNoiseFilter _noiseFilter;
        private bool _interferenceFilter;

        private bool _simulateMode;

        #region Constructor
        public SounderServiceUDP(SubscriptionManager prSubscriptionManager, SounderHandler prSounderHandler)
        {
            _subscriptionManager = prSubscriptionManager;
            _sounderHandler = prSounderHandler;
            // The handler keeps a reference to this object until ShutDown removes the
            // subscription.
            this._sounderHandler.OnSounderSetupEventHandler += new SounderHandler.SounderSetupDelegate(this.OnSounderSetupChanged);
        }
        
        #endregion


        #region ISounderService Members 

        public SounderPingFrequencys Frequency
        {
            get { return this._frequency; }
        }

        public int NumberOfSubscribedClients
        {
            get { return this._numberOfSubscribedClients; }
        }
        public IPEndPoint ServerLocation
        {
            get { return this._serverLocation; }
        }

        public SounderPulseLengths PulseLength
        {
            get { return this._sounderPulseLengths; }
            // Stored only: unlike PulsePower and NoiseFilter, a new pulse length is not sent to
            // the subscription manager.
            set { this._sounderPulseLengths = value; }
        }

        public SounderPulsePower PulsePower
        {
            get { return this._sounderPulsePower; }
            set 
            {
                this._sounderPulsePower = value;
                // The field is set before the call, so the getter already returns the new value
                // while it is being sent to the unit.
                this._subscriptionManager.SetPulsePower(this._sounderPulsePower);
            }
        }

        public SounderNoiseFilter NoiseFilter
        {
            get { return this._noiseFilter; }
            set 
            { 
                this._noiseFilter = value;
                this._subscriptionManager.SetNoiseFilter(this._noiseFilter);
            }
        }

        public bool InterferenceFilter
        {
            get { return this._interferenceFilter; }
            // Stored only; nothing in this class sends it to the unit.
            set { this._interferenceFilter = value; }
        } 

        public bool SimulateMode
        {
            get { return this._simulateMode; }
            set { this._simulateMode = value; }
        }

        #endregion

        #region IDiposable Members

        public void Dispose()
        {
            if (!this._disposed)
			{
				this.ShutDown();
			}
        }

        #endregion
        /// <summary>
        /// This for the dismantling of resources
        /// </summary>
        public void ShutDown()
        {
            // A fresh delegate over the same target and method compares equal to the one added in
            // the constructor, so this removes that subscription.
            this._sounderHandler.OnSounderSetupEventHandler -= new SounderHandler.SounderSetupDelegate(this.OnSounderSetupChanged);

        }
        #region Noise filter event

        public event NoiseFilterDelegate NoiseFilterChangedEvent;

        /// <summary>
        /// Listeners run synchronously on the thread that raised the handler's setup event.
        /// </summary>
        private void OnNoiseFilterChanged(SounderNoiseFilter args)
        {
            if (this.NoiseFilterChangedEvent != null)
            {
                this.NoiseFilterChangedEvent(args);
            }
        }

        #endregion Noise filter event

        #region Pulse power event

        public event PulsePowerDelegate PulsePowerChangedEvent;

        private void OnPulsePowerChanged(SounderPulsePower args)
        {
            if (this.PulsePowerChangedEvent != null)
            {
                this.PulsePowerChangedEvent(args);
            }
        }

        #endregion Pulse power event

        #region Setup Mode

        private void OnSounderSetupChanged(object sender, SounderSetup prArgs)
        {
            SounderNoiseFilter _newNoiseFilter;
            // Noise filter values other than the three listed fall back to ChartFilter.
            switch (prArgs.NoiseFilter)
            { 
                case NoiseFilterEnum.ChartFilter:
                    _newNoiseFilter = SounderNoiseFilter.ChartFilter;
                    break;
                case NoiseFilterEnum.PortableEcho:
                    _newNoiseFilter = SounderNoiseFilter.PortableEcho;
                    break;
                case NoiseFilterEnum.ShoalFilter:
                    _newNoiseFilter = SounderNoiseFilter.ShoalFilter;
                    break;
                default:
                    _newNoiseFilter = SounderNoiseFilter.ChartFilter;
                    break;
        	}

            // Only a real change is stored and announced. The field is set directly rather than
            // through the NoiseFilter setter, so a value the unit reported is not sent back to it.
            if (this._noiseFilter != _newNoiseFilter)
            {
                this._noiseFilter = _newNoiseFilter;
                this.OnNoiseFilterChanged(_newNoiseFilter);
            }

            SounderPulsePower _newPulsePower;
            switch (prArgs.PulsePower)
            {
                case PulsePowerEnum.Low:
                    _newPulsePower = SounderPulsePower.Low;
                    break;
                case PulsePowerEnum.Med:
                    _newPulsePower = SounderPulsePower.Med;
                    break;
                case PulsePowerEnum.High:
                    _newPulsePower = SounderPulsePower.High;
                    break;
                case PulsePowerEnum.Auto:
                    _newPulsePower = SounderPulsePower.Auto;
                    break;
                default:
                    // Unlisted pulse power values fall back to Auto.
                    _newPulsePower = SounderPulsePower.Auto;
                    break;
            }

            // As above, only a change is stored and announced, and SetPulsePower is not called, so
            // the report is not echoed to the unit.
            if (this._sounderPulsePower != _newPulsePower)
            {
                this._sounderPulsePower = _newPulsePower;
                this.OnPulsePowerChanged(_newPulsePower);
            }
        }

        #endregion Setup Mode
    }
}
