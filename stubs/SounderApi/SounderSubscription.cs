// Stand-in for the navigation suite's sounder subscription contracts
// (Torrimex.Navsuite.SounderSubscription): the device, the subscription, their events and states.
using System;
using Torrimex.Navsuite.SounderCommon;
using Torrimex.Navsuite.Services;

namespace Torrimex.Navsuite.SounderSubscription
{
    /// <summary>
    /// Subscription states.
    /// </summary>
    public enum SubscriptionState
    {
        NonActive = 0,
        Active = 1,
        IncompatibleRangeSettings = 2
    }

    public delegate void PingDataEvent(object sender, SounderPingEventArgs args);

    public delegate void SubscriptionStateChangeEvent(object sender, SubscriptionStateChangeEventArgs args);

    public class SubscriptionStateChangeEventArgs : EventArgs
    {
        public SubscriptionStateChangeEventArgs(SubscriptionState prState)
        {
            State = prState;
        }

        public SubscriptionState State { get; private set; }
    }

    public class SounderDiscoveredEventArgs : EventArgs
    {
    }

    /// <summary>
    /// One client's request to the sounder: a window (offset, range in centimetres), a sample
    /// count and a frequency, with the pings cut to that window.
    /// </summary>
    public interface ISounderPingSubscription
    {
        int Offset { get; set; }
        int Range { get; set; }
        int Samples { get; set; }
        SounderPingFrequencys Frequency { get; set; }
        SubscriptionState CurrentState { get; set; }
        bool IsSubscriptionActive { get; }

        event PingDataEvent OnPingDataEvent;
        event SubscriptionStateChangeEvent CurrentStateChanged;

        void UpdateSubscription();
        void ShutDown();
    }

    /// <summary>
    /// A sounder that hands out subscriptions and its service.
    /// </summary>
    public interface ISounderDevice
    {
        ISounderPingSubscription CreateSubscription();
        ISounderService SounderDeviceService { get; }

        event EventHandler FatalSocketException;
        event EventHandler ServiceStateChanged;
    }
}
