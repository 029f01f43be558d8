/*
 * Relays four sounder setting changes from the event mediator to in-process subscribers: system
 * language, depth units, noise filter and pulse power. Creating the listener registers it with
 * EventMediatorFacade. Each private method tagged with the mediator's EventHandler attribute
 * receives one change and raises the matching public event through its protected On... method. Any
 * exception from those subscribers is wrapped in an ApplicationException and published through
 * ExceptionManager. The _Subscribed flag makes subscribing and unsubscribing idempotent, and
 * Dispose unsubscribes before base disposal.
 */
namespace Torrimex.Navsuite.Applications.Sounder
{
    using System;
    using System.Runtime.CompilerServices;
    using Torrimex.Toolkit.DisposableBase;
    using Torrimex.Navsuite.EventMediatorInterface;
    using Torrimex.Navsuite.EventMediator;
    using Torrimex.Toolkit.ExceptionManagement;
    using EventMediatorPublishableEvents = Torrimex.Navsuite.EventMediatorPublishableEvents;
    using UnitConversion = Torrimex.Navsuite.Common.UnitConversion;
    using SounderShared = Torrimex.Navsuite.SounderCommon;

    /// <summary>
    /// Derives from DisposableBase, so cleanup runs through the Dispose(bool) override at the end
    /// of the class.
    /// </summary>
    internal class EventMediatorListener : DisposableBase
    {
        /// <summary>
        /// Set only between a successful Subscribe and the next UnSubscribe, so neither call can
        /// register or remove the listener twice.
        /// </summary>
        protected bool _Subscribed = false;

        /// <summary>
        /// Subscribes before any caller can attach a handler. A change that arrives that early
        /// finds a null delegate in On... and is dropped.
        /// </summary>
        public EventMediatorListener()
        {
            Subscribe();
        }

        #region ...  Events Hooks  ...
        public delegate void SystemLanguageChangedDelegate(string newLanguage);
        /// <summary>
        /// Private backing delegate. It is changed only inside the Synchronized accessors below, so
        /// concurrent add and remove on one instance are serialized.
        /// </summary>
        private SystemLanguageChangedDelegate OnSystemLanguageChanged_event;
        public event SystemLanguageChangedDelegate OnSystemLanguageChangedEventHandler
        {
            // Synchronized locks the instance for the accessor. Without it, two simultaneous += or
            // -= calls could interleave their read-modify-write and lose a handler.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                OnSystemLanguageChanged_event += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                OnSystemLanguageChanged_event -= value;
            }
        }

        /// <summary>
        /// Protected virtual so a subclass can intercept or extend raising the event. The
        /// mediator-facing listener method calls it for every language change.
        /// </summary>
        protected virtual void OnSystemLanguageChanged(string newLanguage)
        {
            // The field is read once, so a handler removed on another thread cannot leave it null
            // at the call.
            SystemLanguageChangedDelegate handler = OnSystemLanguageChanged_event;
            if (handler != null)
            {
                handler(newLanguage);
            }
        }


        /// <summary>
        /// The depth-units, noise-filter and pulse-power events repeat the language event's
        /// pattern: a private delegate, synchronized add and remove, and a protected virtual raiser
        /// that checks for null.
        /// </summary>
        public delegate void DepthUnitsChangedDelegate(Torrimex.Navsuite.Common.DepthUnits depthUnits);
        private DepthUnitsChangedDelegate OnDepthUnitsChanged_event;
        public event DepthUnitsChangedDelegate OnDepthUnitsChangedEventHandler
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                OnDepthUnitsChanged_event += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                OnDepthUnitsChanged_event -= value;
            }
        }

        protected virtual void OnDepthUnitsChanged(Torrimex.Navsuite.Common.DepthUnits depthUnits)
        {
            DepthUnitsChangedDelegate handler = OnDepthUnitsChanged_event;
            if (handler != null)
            {
                handler(depthUnits);
            }
        }


        public delegate void NoiseFilterChangedDelegate(SounderShared.SounderNoiseFilter noiseFilter);
        private NoiseFilterChangedDelegate OnNoiseFilterChanged_event;
        public event NoiseFilterChangedDelegate OnNoiseFilterChangedEventHandler
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                OnNoiseFilterChanged_event += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                OnNoiseFilterChanged_event -= value;
            }
        }

        protected virtual void OnNoiseFilterChanged(SounderShared.SounderNoiseFilter noiseFilter)
        {
            NoiseFilterChangedDelegate handler = OnNoiseFilterChanged_event;
            if (handler != null)
            {
                handler(noiseFilter);
            }
        }


        public delegate void PulsePowerChangedDelegate(SounderShared.SounderPulsePower pulsePower);
        private PulsePowerChangedDelegate OnPulsePowerChanged_event;
        public event PulsePowerChangedDelegate OnPulsePowerChangedEventHandler
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                OnPulsePowerChanged_event += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                OnPulsePowerChanged_event -= value;
            }
        }

        protected virtual void OnPulsePowerChanged(SounderShared.SounderPulsePower pulsePower)
        {
            PulsePowerChangedDelegate handler = OnPulsePowerChanged_event;
            if (handler != null)
            {
                handler(pulsePower);
            }
        }
        #endregion

        #region ...  Event Handlers  ...

        /// <summary>
        /// The attribute names the event-argument type this method is bound to. The parameter is
        /// the bare string, not that argument type.
        /// </summary>
        [Torrimex.Navsuite.EventMediatorInterface.EventHandler(typeof(Torrimex.Navsuite.EventMediatorPublishableEvents.SystemLanguageChangedEventArgs))]
        private void OnSystemLanguageChangedListener(string newLanguage)
        {
            // Catching here stops a failing subscriber from throwing back into whoever invoked the
            // listener. The fault is reported through ExceptionManager instead.
            try
            {
                OnSystemLanguageChanged(newLanguage);
            }
            catch (System.Exception ex)
            {
                // The published exception carries the listener's name before the original message.
                ExceptionManager.Publish(new ApplicationException(ex.Message.Insert(0, "Sounder: OnSystemLanguageChangedListener\n\n"), ex));
            }
        }

        /// <summary>
        /// Bound to the unit-conversion depth-units change type rather than to a sounder-specific
        /// type.
        /// </summary>
        [Torrimex.Navsuite.EventMediatorInterface.EventHandler(typeof(UnitConversion.UnitsDepthChangedEventArgs))]
        private void OnDepthUnitsChangedListener(Torrimex.Navsuite.Common.DepthUnits newUnits)
        {
            try
            {
                OnDepthUnitsChanged(newUnits);
            }
            catch (System.Exception ex)
            {
                ExceptionManager.Publish(new ApplicationException(ex.Message.Insert(0, "Sounder: OnDepthUnitsChangedListener\n\n"), ex));
            }
        }

        /// <summary>
        /// Bound to NoiseFilterChangedEventArgs, whose single field carries the same
        /// SounderNoiseFilter type that this method receives.
        /// </summary>
        [Torrimex.Navsuite.EventMediatorInterface.EventHandler(typeof(Torrimex.Navsuite.SounderSubscriptionUDP.NoiseFilterChangedEventArgs))]
        private void OnNoiseFilterChangedListener(SounderShared.SounderNoiseFilter noiseFilter)
        {
            try
            {
                OnNoiseFilterChanged(noiseFilter);
            }
            catch (System.Exception ex)
            {
                ExceptionManager.Publish(new ApplicationException(ex.Message.Insert(0, "Sounder: OnNoiseFilterChangedListener\n\n"), ex));
            }
        }

        [Torrimex.Navsuite.EventMediatorInterface.EventHandler(typeof(Torrimex.Navsuite.SounderSubscriptionUDP.PulsePowerChangedEventArgs))]
        private void OnPulsePowerChangedListener(SounderShared.SounderPulsePower pulsePower)
        {
            try
            {
                OnPulsePowerChanged(pulsePower);
            }
            catch (System.Exception ex)
            {
                ExceptionManager.Publish(new ApplicationException(ex.Message.Insert(0, "Sounder: OnPulsePowerChangedListener\n\n"), ex));
            }
        }

        #endregion Event Handlers


        #region IDisposable Members

        /// <summary>
        /// The flag check makes the constructor's call and any later call register only once. The
        /// second argument to EventMediatorFacade.Subscribe is passed as true.
        /// </summary>
        protected void Subscribe()
        {
            if (!_Subscribed)
            {
                EventMediatorFacade.Subscribe(this, true);
                _Subscribed = true;
            }
        }

        /// <summary>
        /// Unregisters only while subscribed, so calling it again, or disposing more than once,
        /// does nothing further.
        /// </summary>
        protected void UnSubscribe()
        {
            if (_Subscribed)
            {
                EventMediatorFacade.Unsubscribe(this);
                _Subscribed = false;
            }
        }

        /// <summary>
        /// Unsubscribes whatever the value of disposing, and does so before the base class
        /// disposes, so the mediator drops this object first.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            UnSubscribe();

            base.Dispose(disposing);
        }
        #endregion
    }
}
