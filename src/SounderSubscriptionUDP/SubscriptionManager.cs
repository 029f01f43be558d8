/*
 * Process-wide singleton that tracks sounder ping subscriptions and folds them into one depth
 * range and one frequency for the unit. The static constructor creates the only instance. Its
 * InitializeThis takes the SounderHandler from SharedModuleManager, builds the SounderServiceUDP
 * around it and republishes that service's change events through EventMediatorFacade.
 * CreateSubscription and RemoveSubscription maintain an id-keyed dictionary. UpdateSubscription
 * scans it under the same lock, takes the deepest range plus offset and a common frequency, and
 * sends both through the handler.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

using Torrimex.Navsuite.SingletonManagement;
using Torrimex.Navsuite.Data.LocalData;
using Torrimex.Navsuite.DataCaching;
using Torrimex.Navsuite.EventMediator;
using Torrimex.Navsuite.Common;
using Torrimex.Navsuite.Services;
using Torrimex.Navsuite.Common.UnitConversion;
using Torrimex.Navsuite.Applications.Sounder;
using Torrimex.Navsuite.SounderCommon;
using Torrimex.Navsuite.SounderSubscription;
using Torrimex.Navsuite.SharedLocalModules;
using Torrimex.Navsuite.SharedLocalModules.Sounder;


namespace Torrimex.Navsuite.SounderSubscriptionUDP
{
    public sealed class SubscriptionManager : ISounderDevice
    {
        /// <summary>
        /// Last id issued; it only grows, so ids of removed subscriptions are not handed out again.
        /// </summary>
        private int _ID = 0;

        /// <summary>
        /// Created in InitializeThis and afterwards accessed under lock(this).
        /// </summary>
        private Dictionary<int, ISounderPingSubscription> _subscriptions;
        private ISounderService _SounderServiceUDP;
        private SounderHandler _sounderHandler;

        private static readonly SubscriptionManager _instance;
        #region FatalSocketException event

        public event EventHandler FatalSocketException;

        private void OnFatalSocketException()
        {
            if (FatalSocketException != null)
            {
                // Raised with SounderDiscoveredEventArgs, as ServiceStateChanged is, so handlers
                // receive that type as their EventArgs.
                FatalSocketException(this, new SounderDiscoveredEventArgs());
            }
        }

        #endregion FatalSocketException event

        #region ServiceStateChanged event
        public event EventHandler ServiceStateChanged;

        private void OnServiceStateChanged()
        {
            if (ServiceStateChanged != null)
            {
                ServiceStateChanged(this, new SounderDiscoveredEventArgs());
            }
        }

        #endregion ServiceStateChanged event

        #region Singleton Type

        /// <summary>
        /// Runs once, before Instance is first read. The registry is marked InProgress before the
        /// private constructor runs and Complete after it returns, so an exception in
        /// InitializeThis leaves the state at InProgress.
        /// </summary>
        static SubscriptionManager()
        {
            SingletonRegistry.SetInstantiationState(MethodBase.GetCurrentMethod().DeclaringType, InstantiationState.InProgress);

            _instance = new SubscriptionManager();

            SingletonRegistry.SetInstantiationState(MethodBase.GetCurrentMethod().DeclaringType, InstantiationState.Complete);
        }
        private SubscriptionManager()
        {
            InitializeThis();
        }

        public static SubscriptionManager Instance
        {
            [DebuggerStepThrough]
            get { return _instance; }
        }

        #endregion

        #region ISounderDevice Members

        /// <summary>
        /// IDs start at 1 and increase. The counter and the dictionary are locked here, as in
        /// UpdateSubscription. Adding a subscription does not send settings to the unit;
        /// UpdateSubscription must be called for that.
        /// </summary>
        public ISounderPingSubscription CreateSubscription()
        {
            // The increment and the Add happen together, so two callers cannot get the same id or
            // add a duplicate key.
            lock (this)
            {
                ISounderPingSubscription _subscription = new SounderSubscriptionProxy(++_ID, _sounderHandler, this);
                _subscriptions.Add(_ID, _subscription);

                return _subscription;
            }
        }

        public void RemoveSubscription(SounderSubscriptionProxy prSubscription)
        {
            lock (this)
            {
                // An id that is not present, such as a subscription already removed, is ignored.
                if (_subscriptions.ContainsKey(prSubscription.ID))
                {
                    _subscriptions.Remove(prSubscription.ID);
                }
            }
		}

        #endregion

        public ISounderService SounderDeviceService
		{
			get { return this._SounderServiceUDP ; }
		}

        /// <summary>
        /// Takes the deepest range and the requested frequencies of all
        /// subscriptions and sends them to the acoustic sensor
        /// </summary>
        public void UpdateSubscription()
        {
			// Whenever a client subscribes this is called

            int _deepestRange = 0, _subscription_ping_range = 0;
            bool _requested200 = false, _requested50 = false, _requestedAuto = false;
            SounderPingFrequencys _freqCommon; // needs to be converted to UDP

            // Determine the deepest range
            lock (this)
            {
                foreach (KeyValuePair<int, ISounderPingSubscription> _entry in this._subscriptions)
                {
                    ISounderPingSubscription _item = _entry.Value;

                    // The depth a subscription needs is its range plus offset. With one at range
                    // 100, offset 20 and another at range 150, offset 0, the values are 120 and
                    // 150, and 150 is sent.
                    _subscription_ping_range = _item.Range + _item.Offset;
                    _deepestRange = (_deepestRange >= _subscription_ping_range
                                        ? _deepestRange
                                        : _subscription_ping_range);

                    // Also determine the requested frequencies
                    if (_item.Frequency == SounderPingFrequencys._50_Khz)
                    {
                        _requested50 = true;
                    }
                    if (_item.Frequency == SounderPingFrequencys._200_Khz)
                    {
                        _requested200 = true;
                    }
                    if (_item.Frequency == SounderPingFrequencys.Auto)
                    {
                        _requestedAuto = true;
                    }
                }
            }

            // Auto wins if any subscription asks for it, and a mix of 50 and 200 kHz also gives
            // Auto. With no subscriptions at all, the else branch picks 50 kHz, while the deepest
            // range stays 0.
            if (_requestedAuto == true)
            {
                _freqCommon = SounderPingFrequencys.Auto;
            }
            else if (_requested50 == true && _requested200 == true)
            {
                _freqCommon = SounderPingFrequencys.Auto;
            }
            else if (_requested50 == true && _requested200 == false)
            {
                _freqCommon = SounderPingFrequencys._50_Khz;
            }
            else if (_requested50 == false && _requested200 == true)
            {
                _freqCommon = SounderPingFrequencys._200_Khz;
            }
            else
            {
                _freqCommon = SounderPingFrequencys._50_Khz;
            }

            // The settings are sent after the lock is released, using the values computed from the
            // dictionary while it was held.
            byte _freq = ConvertFromNavsuiteFrequencyToUDPSounderFrequency(_freqCommon);
           
            _sounderHandler.SetFrequency(_freq);
            _sounderHandler.SetDepthRange(false, _deepestRange);
        }


        /// <summary>
        /// Routines to send the changes to noise filter and pulse power to the 
        /// unit.
        /// </summary>
        /// <param name="prNoiseFilter"></param>
		public void SetNoiseFilter( SounderNoiseFilter prNoiseFilter )
		{
			// The enum is cast to byte, so its numeric value is what the handler receives; the
			// same holds for SetPulsePower.
			this._sounderHandler.SetNoiseFilter( (byte)prNoiseFilter );
		}
        public void SetPulsePower(SounderPulsePower prPulsePower)
        {
            this._sounderHandler.SetPulsePower((byte)prPulsePower);
        }
        /// <summary>
        /// Just need to make sure that the member variables are initialized
        /// and the service is created.
        /// </summary>
        private void InitializeThis()
        {
            _subscriptions = new Dictionary<int, ISounderPingSubscription>();
            _sounderHandler = SharedModuleManager.SounderHandler;
            // The service is given this manager, and its constructor subscribes to the handler, so
            // the handler must be set first.
            _SounderServiceUDP = new SounderServiceUDP(this, _sounderHandler);
            // Setup changes the unit reports are published, so the panes' menus follow them.
            _SounderServiceUDP.NoiseFilterChangedEvent += delegate(SounderNoiseFilter prNoiseFilter) { EventMediatorFacade.Publish(new NoiseFilterChangedEventArgs(prNoiseFilter)); };
            _SounderServiceUDP.PulsePowerChangedEvent += delegate(SounderPulsePower prPulsePower) { EventMediatorFacade.Publish(new PulsePowerChangedEventArgs(prPulsePower)); };
        }

        /// <summary>
        /// Maps the shared frequency enum onto the UDP unit's enum through a switch and returns its
        /// value as a byte. Any value outside the three cases takes the default branch.
        /// </summary>
        private byte ConvertFromNavsuiteFrequencyToUDPSounderFrequency(SounderPingFrequencys prFrequency)
        {
            SounderPingFrequencysUDP _freq;
            switch (prFrequency)
            {
                case SounderPingFrequencys.Auto :
                    _freq = SounderPingFrequencysUDP.Auto;
                    break;
                case SounderPingFrequencys._50_Khz:
                    _freq = SounderPingFrequencysUDP.Dual100khz;
                    break;
                case SounderPingFrequencys._200_Khz:
                    _freq = SounderPingFrequencysUDP.Dual50Khz;
                    break;
                default:
                    _freq = SounderPingFrequencysUDP.Dual50Khz;
                    break;
            }

            return ((byte)_freq);
        }
    }
}
