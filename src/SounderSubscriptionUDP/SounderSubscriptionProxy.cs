/*
 * Serves one subscriber with sounder pings cut and rescaled to its own window. The constructor
 * attaches to the sounder handler's ping and mode events; each ping, while a ping handler is
 * attached, is filtered by frequency and range, then either bottom-lock scaled or cut to the
 * Offset and Range window and resized to Samples bytes in one shared buffer before OnPingDataEvent
 * is raised. Two counters of consecutive failures move CurrentState to IncompatibleRangeSettings
 * or NonActive, while sonar mode events switch it between Active and NonActive. ShutDown or
 * Dispose detaches the events and removes the proxy from the subscription manager.
 */
using System.Net.Sockets;
using System;
using System.IO;
using Torrimex.Navsuite.Applications.Sounder;
using Torrimex.Navsuite.SounderCommon;
using Torrimex.Toolkit.ExceptionManagement;
using Torrimex.Navsuite.Applications.Common;
using Torrimex.Navsuite.SounderSubscription;
using Torrimex.Navsuite.SharedLocalModules.Sounder;
using System.Diagnostics;
using Torrimex.Navsuite.Logging;
using Torrimex.Navsuite.TraceLoggingFilters;

namespace Torrimex.Navsuite.SounderSubscriptionUDP
{
	public class SounderSubscriptionProxy : ISounderPingSubscription, IDisposable
	{
		/// <summary>
		/// An Offset of -1 selects bottom-lock scaling instead of a fixed offset window.
		/// </summary>
		private const int BOTTOM_LOCK_MODE = -1;
		/// <summary>
		/// Consecutive-ping limits: a count above these values changes CurrentState, and each
		/// counter resets whenever a ping passes the matching check.
		/// </summary>
		private const int INVALID_PING_THRESHOLD = 30;
        private const int INVALID_RANGE_THRESHOLD = 25;
		private const int DEFAULT_SAMPLE_SIZE = 1200;

		private int _invalidPingCounter;
        private int _invalidRangeCounter;

		private bool _disposed;
		private bool _isBottomLockMode;
		
		private string _Name = string.Empty;
		private int _ID;
		private int _Offset;
		private int _Range;
		private int _Samples = DEFAULT_SAMPLE_SIZE;
		private Socket _SounderSocket;
		private SounderPingFrequencys _Frequency = SounderPingFrequencys._50_Khz;		
        private SubscriptionState _State = SubscriptionState.NonActive;
		
		/// <summary>
		/// Reallocated whenever Samples is set, so args built before the change keep referring to
		/// the old array.
		/// </summary>
		private byte[] _destinationData;
		
		private PingDataEvent _PingDataDelegate;
	    private SubscriptionStateChangeEvent _SubscriptionStateChangeDelegate;

		private SounderHandler _sounderHandler;
		private SubscriptionManager _subscriptionManager;
		private SounderResizer _sounderResizer;
		private BottomLockScaler _bottomLockScaler;
		
		public static TraceLogFilter _TraceLogFilter = TraceLogFilters.SounderUDPLogger;
		
		public SounderSubscriptionProxy(int prID, SounderHandler prSounderHandler, SubscriptionManager prSubscriptionManager)
		{

			_ID = prID;

			_sounderHandler = prSounderHandler;
			// These handlers stay attached for the life of the proxy until ShutDown removes them.
			_sounderHandler.OnSounderPingEvent += new SounderHandler.SounderPingDelegate(OnSounderPing);
			_sounderHandler.OnSounderModeEventHandler += new SounderHandler.SounderModeDelegate(OnSounderModeChanged);
			_subscriptionManager = prSubscriptionManager;

		    _sounderResizer = new SounderResizer();
		    _bottomLockScaler = new BottomLockScaler();

			_destinationData = new Byte[_Samples];
		}

		public event PingDataEvent OnPingDataEvent
		{
			add{_PingDataDelegate = _PingDataDelegate + value;}
			remove{_PingDataDelegate = _PingDataDelegate - value;}
		}

		private void OnSubscriptionStateChangeEvent(SubscriptionStateChangeEventArgs args)
		{
			if (_SubscriptionStateChangeDelegate != null)
			{
				_SubscriptionStateChangeDelegate(this, args);
			}
		}
		
		//	Implement interface methods and properties
		public string Name
		{
			get{ return _Name;}
			set{ _Name = value;}
		}

		public int ID
		{
			get{ return _ID;}
			set{ _ID = value;}
		}

		public int Offset
		{
			get{ return _Offset;}
			set
			{
				_Offset = value;
				if (_Offset == BOTTOM_LOCK_MODE)
				{
					_isBottomLockMode = true;
				}
				else
				{
					_isBottomLockMode = false;
				}
			}
		}

		public bool IsSubscriptionActive
		{
			// True when at least one ping data handler is attached; state-change handlers alone do
			// not count, and pings are then ignored.
			get{ return (_PingDataDelegate != null);}
		}

		public int Range
		{
			get{ return _Range;}
			set{ _Range = value;}
		}

		public int Samples
		{
			get{ return _Samples;}
			set{_Samples = value; _destinationData = new Byte[_Samples];}
		}

		public SounderPingFrequencys Frequency
		{
			get{ return _Frequency;}
			set{ _Frequency = value;}
		}

        public SubscriptionState CurrentState
        {
            get
            {
                return _State;
            }
            set
            {
                // The change event is raised only when the state really differs, so assigning
                // Active on every good ping raises nothing further.
                if(_State != value)
                {
                    _State = value;
                    SubscriptionStateChangeEventArgs lArgs = new SubscriptionStateChangeEventArgs(_State);
                    OnSubscriptionStateChangeEvent(lArgs);

                }
            }
        }

        //subscription state changed event - lets the subscriber know the current subscription state
		public event SubscriptionStateChangeEvent CurrentStateChanged
		{
			add{_SubscriptionStateChangeDelegate = _SubscriptionStateChangeDelegate + value;}
			remove{_SubscriptionStateChangeDelegate = _SubscriptionStateChangeDelegate - value;}
		}

		public Socket SounderSocket
		{
			get{ return _SounderSocket;}
			set{ _SounderSocket = value;}
		}
		
		public void UpdateSubscription()
		{
			_subscriptionManager.UpdateSubscription();
		}

		public void ShutDown()
		{
			// A new delegate instance removes the earlier one because delegates compare equal by
			// target and method.
			_sounderHandler.OnSounderPingEvent -= new SounderHandler.SounderPingDelegate(OnSounderPing);
			_sounderHandler.OnSounderModeEventHandler -= new SounderHandler.SounderModeDelegate(OnSounderModeChanged);
			_subscriptionManager.RemoveSubscription(this);
		}

		public void Dispose()
		{
			// The flag stops a second Dispose from detaching and removing the subscription again.
			if (!_disposed)
			{
				ShutDown();
				_disposed = true;
			}
		}

		public void ProcessRxMessage(MemoryStream message)
		{
			//	This method doesn't process any messages, the sounderhandler does and then
			//	calls this proxies update method.
		}
		
		private void OnSounderPing(object obj, SounderPingEventArgs prArgs)
		{
			int lValidDataOffset = 0;
			int lValidDataSize = 0;
			
			string traceString = string.Empty;

			if (IsSubscriptionActive)
			{
				try
				{
					// The outgoing args carry this subscription's offset, range and sample count and
					// the shared destination buffer, which is overwritten by the next ping.
					SounderPingEventArgs lArgs = new SounderPingEventArgs(prArgs.PingID, prArgs.Depth, prArgs.AmplitudeMax, prArgs.NoiseFloor, 
						_Offset, _Range, _Samples, prArgs.Frequency,
						prArgs.IsMixedFrequencyMode, _destinationData, prArgs.FishList);

					// Auto accepts pings of any frequency and marks the outgoing args as mixed;
					// otherwise only the chosen frequency is used.
					if (_Frequency == SounderPingFrequencys.Auto || _Frequency == prArgs.Frequency)
					{
						lArgs.IsMixedFrequencyMode = _Frequency == SounderPingFrequencys.Auto;
						// The sonar range must be at least the subscriber range; the offset is
						// checked later against the data length.
						if (prArgs.Range >= _Range)
						{
							_invalidRangeCounter = 0;
        
                            // Only a range incompatibility is cleared here; any other state waits
                            // for the window to be checked and the data delivered below.
                            if (_State == SubscriptionState.IncompatibleRangeSettings)
                            {
                                // The state is set directly and the event raised here, so the
                                // later assignment of Active for this ping finds no change and
                                // raises nothing.
                                _State = SubscriptionState.Active;
                                SubscriptionStateChangeEventArgs lStateChangeArgs = new SubscriptionStateChangeEventArgs(SubscriptionState.Active);
                                OnSubscriptionStateChangeEvent(lStateChangeArgs);
                            }

							// Bottom lock has no window check here, so the ping counter is reset
							// unconditionally.
							if (_isBottomLockMode)
							{
								//	calculating bottom lock
								_bottomLockScaler.ScaleData(prArgs.Data, _destinationData, prArgs.Range, _Range, prArgs.Depth);
								_invalidPingCounter = 0;
							}
							else
							{
								// calculate vanilla resize
								lValidDataOffset = (int)(_Offset / (double)prArgs.Range * prArgs.Samples);
					            lValidDataSize = (int)((_Offset + _Range) / (double)prArgs.Range * prArgs.Samples - lValidDataOffset);
							
								// With Offset 40 and Range 20 in the same example the window would
								// end at 1440, past 1200 bytes of data, so the ping counts as bad
								// and is not delivered.
								if (lValidDataOffset + lValidDataSize <= prArgs.Data.Length)
								{
									_sounderResizer.ScaleData(prArgs.Data, _destinationData, lValidDataOffset, lValidDataSize, 0, _destinationData.Length);
									_invalidPingCounter = 0;
								}
								else
								{
									++_invalidPingCounter;

									traceString = "Error in SounderSubscriptionProxy:OnSounderPing - \noriginOffset = " + lValidDataOffset + "; originSize = " + lValidDataSize + "; Args.Data.Length = " + prArgs.Data.Length;
									_TraceLogFilter.WriteLine(TraceLevel.Warning, traceString);
								}
							}
						}
						else
						{
							// A range that is too short counts against both counters, so the range
							// branch below takes precedence.
							++_invalidPingCounter; 
							++_invalidRangeCounter;

							traceString = "Error in SounderSubscriptionProxy:OnSounderPing - \nArgs.Range = " + prArgs.Range + "; _Range = " + _Range; 
							_TraceLogFilter.WriteLine(TraceLevel.Info, traceString);
						}

					}
					else
					{
						++_invalidPingCounter;

						traceString = "SounderSubscriptionProxy:OnSounderPing - \n_Frequency = " + _Frequency +
							"; Args.Frequency = " + prArgs.Frequency;
						_TraceLogFilter.WriteLine(TraceLevel.Verbose, traceString);
					}
					
                    // While any range failure is pending the range counter alone decides; after 26
                    // consecutive short ranges the state becomes IncompatibleRangeSettings and the
                    // counter restarts.
                    if (_invalidRangeCounter > 0)
                    {
                        if (_invalidRangeCounter > INVALID_RANGE_THRESHOLD)
                        {
                            _invalidRangeCounter = 0;
                            //ranges are bad, so indicate this in the subscription state
                            traceString = "Error in SounderSubscriptionProxy:OnSounderPing - \nReceived " + INVALID_RANGE_THRESHOLD +
                                          " consecutive pings with bad ranges";
                            _TraceLogFilter.WriteLine(TraceLevel.Warning, traceString);
                            CurrentState = SubscriptionState.IncompatibleRangeSettings;
                        }
                    }
                    else if (_invalidPingCounter > 0)
					{
                        
                        // More than 30 consecutive bad pings make the subscription NonActive,
                        // unless a range incompatibility is already being reported.
                        if ((_State != SubscriptionState.IncompatibleRangeSettings) && (_invalidPingCounter > INVALID_PING_THRESHOLD))
						{
							_invalidPingCounter = 0;
							 
							traceString = "Error in SounderSubscriptionProxy:OnSounderPing - \nReceived " + INVALID_PING_THRESHOLD + " consecutive bad pings"; 
							_TraceLogFilter.WriteLine(TraceLevel.Warning, traceString);
							
                            if (_State != SubscriptionState.NonActive)
                            {
                                CurrentState = SubscriptionState.NonActive;
                            }
						}
                       	
					}
					else
					{
						// Only a ping that passed every check reaches here, because each check
						// resets its own counter and each failure raises one.
						_invalidPingCounter = 0;
                        _invalidRangeCounter = 0;
                        
                        CurrentState = SubscriptionState.Active;
						if (_PingDataDelegate != null)
						{
							_PingDataDelegate(this, lArgs);
						}
					}
				}
				catch(Exception e)
				{
					// Exceptions are published and the ping is dropped without changing either
					// counter.
					ExceptionManager.Publish(e);
				}
			}
		}

		private void OnSounderModeChanged(object sender, SounderMode prArgs)
		{
			// Sonar mode changes set the state directly; on activation the subscription manager is
			// updated before subscribers hear of the change.
			if (prArgs.SonarState == SonarStateEnum.SonarStateActive )
			{
			    if (_State != SubscriptionState.Active)
			    {
			        _State = SubscriptionState.Active;
			        SubscriptionStateChangeEventArgs lStateChangeArgs = new SubscriptionStateChangeEventArgs(SubscriptionState.Active);
			        _subscriptionManager.UpdateSubscription();
			        OnSubscriptionStateChangeEvent(lStateChangeArgs);
					_TraceLogFilter.WriteLine(TraceLevel.Info, "SounderSubscriptionProxy:OnSounderModeChanged\nnew state = " + prArgs.SonarState);
			    }
				
			}
			else
			{
			    // Any other sonar state makes the subscription NonActive.
			    if (_State != SubscriptionState.NonActive)
			    {
			        _State = SubscriptionState.NonActive;
			        SubscriptionStateChangeEventArgs lArgs = new SubscriptionStateChangeEventArgs(SubscriptionState.NonActive);
			        OnSubscriptionStateChangeEvent(lArgs);
					_TraceLogFilter.WriteLine(TraceLevel.Info, "SounderSubscriptionProxy:OnSounderModeChanged\nnew state = " + prArgs.SonarState);
			    }
			}
		}        
	}
}
