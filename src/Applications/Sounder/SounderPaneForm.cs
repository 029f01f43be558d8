/*
 * Shows live echo-sounder data for two channels, right and left, each with a scrolling sonar view,
 * an A-scope, a shared range scale and an info bar. Ping events reach SounderPingDataHandler and
 * SounderPingDataHandlerLeft, which pass them through SingletonApplicationContext.Invoke to local
 * handlers. Those handlers lock the pane, optionally combine pings in a PingDataAccumulator, and
 * resample the result to the scope height with SounderResizer. They also store each ping in a
 * HistoryVisible so the back buffer can be rebuilt for a new range, then draw. The right-hand
 * handler also updates the info bar text and raises device-range and auto-range events. A 500 ms
 * thread timer drives the depth-text refresh and the IsPinged keep-alive through flags that both
 * threads share.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using Torrimex.Navsuite.Common;
using Torrimex.Navsuite.Common.Enumerations;
using Torrimex.Navsuite.Applications.Common;
using Torrimex.Navsuite.Common.UI;
using Torrimex.Navsuite.SounderCommon;
using Torrimex.Navsuite.Logging;
using Torrimex.Toolkit.LanguageTranslation;
using Torrimex.Toolkit.ExceptionManagement;
using Torrimex.Navsuite.SharedLocalModules;
using DisplayModeOptions = Torrimex.Navsuite.Applications.Sounder.SounderCommon.DisplayModeOptions;

namespace Torrimex.Navsuite.Applications.Sounder
{
    /// <summary>
    /// Summary description for SounderPanel.
    /// </summary>
    public sealed class SounderPaneForm : PaneBaseControl
    {

        #region Constants

        /// <summary>
        /// Shown when the depth is zero. It is also the default text whenever no depth refresh is
        /// due on this ping.
        /// </summary>
        private const string DEPTH_VALUE_NO_DEPTH   = "---.-";
        /// <summary>
        /// Raw samples per device ping are screen height times this factor; for example, a
        /// 768-pixel screen gives 1536 samples. With overscan on, the range scale value is also
        /// multiplied by it before being compared with the device range.
        /// </summary>
        private const int    DEVICE_RANGE_FACTOR    = 2;

        /// <summary>
        /// Number of 500 ms timer ticks with no ping before IsPinged is cleared: 20 ticks is about
        /// 10 seconds.
        /// </summary>
        private const int KEEP_ALIVE = 20;
        /// <summary>
        /// Countdown used by OnTimerEvent. It is reset to KEEP_ALIVE when a ping has arrived since
        /// the last tick, and again each time it reaches zero.
        /// </summary>
        private int myKeepAlive = KEEP_ALIVE;

        /// <summary>
        /// Switched by BeginProcessing and EndProcessing. It gates only the right-hand scope
        /// drawing; accumulation, history and range events still run while it is false.
        /// </summary>
        private bool myIsRenderingEnabled = true;

        #endregion

        #region Local data

        /// <summary>
        /// Set true by the timer on every tick and cleared by IsDepthReady, so the depth text is
        /// refreshed at most once per tick instead of on every ping.
        /// </summary>
        private bool myDisplayDepthValue;
        /// <summary>
        /// Set by the right-hand ping handler and cleared by the timer thread on its next tick.
        /// </summary>
        private bool myPinged = true;

        /// <summary>
        /// Amplitude values handed to the right-hand scopes; in mixed frequency mode they hold the
        /// larger value of the last ping pair.
        /// </summary>
        private int myAmplitudeMax;
        private int myAmplitudeNoise;
        private int myAmplitudeMaxLeft;
        private int myAmplitudeNoiseLeft;

        /// <summary>
        /// Device range of the previous right-hand ping. It lets a mismatch between scale and
        /// device range raise the device-range event only on the ping where the device range
        /// changes, not on every later ping.
        /// </summary>
        private int myPreviousDeviceRange;

        /// <summary>
        /// Values from the first ping of a mixed frequency pair, held until the second ping of the
        /// pair arrives.
        /// </summary>
        private int myTempAmplitudeMax;
        private int myTempAmplitudeMaxLeft;

        private int myTempAmplitudeNoise;
        private int myTempAmplitudeNoiseLeft;

        /// <summary>
        /// False means the next mixed frequency result is the first of a pair; each result flips
        /// it.
        /// </summary>
        private bool myToggle;
        private bool myToggleLeft;

        /// <summary>
        /// Taken from the primary screen once in the constructor; it is the base for every raw
        /// sample count used here.
        /// </summary>
        private int myScreenHeight;
        private int myScreenWidth;
        /// <summary>
        /// Ping history for each channel, sized from the screen width. RedrawBackBuffer reads it to
        /// repaint the sonar back buffer after the range or offset changes.
        /// </summary>
        private HistoryVisible myHistoryVisible;
        private HistoryVisible myHistoryVisibleLeft;
        /// <summary>
        /// A single resizer is shared by both channels for every resampling call.
        /// </summary>
        private SounderResizer mySounderResizer;

        /// <summary>
        /// Serialises RedrawBackBuffer and the update of its counter.
        /// </summary>
        private object myRedrawBackBufferLock = new object();
        /// <summary>
        /// Incremented once per completed back-buffer redraw.
        /// </summary>
        private int myRedrawBackBufferCount;

        private System.Threading.Timer myTimer;

        /// <summary>
        /// Set by PaneHasResized in modes other than split screen and standard. It only takes
        /// effect on a left redraw request, where it clears the left sonar surfaces instead of
        /// redrawing the history.
        /// </summary>
        private bool _doClearBackBufferLeft;
        /// <summary>
        /// One-shot request, cleared by ScaleAndPreservePing on the next right-hand ping, which
        /// then rebuilds the right sonar back buffer from history.
        /// </summary>
        public bool _doRedrawBackBuffer;
        /// <summary>
        /// One-shot request read by ScaleAndPreservePingLeft on the next left ping.
        /// </summary>
        public bool _doRedrawBackBufferLeft;
        public int _myUserOffset;
        /// <summary>
        /// Accumulators for the two channels. Both are built with scroll speed 0 and the fixed
        /// sample count, and both are re-initialised together by InitPingData.
        /// </summary>
        public PingDataAccumulator _PDARight;
        public PingDataAccumulator _PDALeft;

        #endregion

        #region UI

        private Torrimex.Navsuite.Common.UI.NavsuitePanel pnlSounder;
        public  Torrimex.Navsuite.Common.UI.NavsuitePanel pnlScopes;
        public  Torrimex.Navsuite.Common.UI.NavsuitePanel pnlScopesLeft;
        private Torrimex.Navsuite.Common.UI.NavsuitePanel pnlScopeSonarLeft;
        public BottomScopeSonar usrScopeSonarLeft;
        public System.Windows.Forms.Splitter splScopesLeft;
        public Torrimex.Navsuite.Common.UI.NavsuitePanel pnlScopeALeft;
        public BottomScopeA usrScopeALeft;
        public System.Windows.Forms.Splitter splScopes;
        public Torrimex.Navsuite.Common.UI.NavsuitePanel pnlScopesRight;
        private Torrimex.Navsuite.Common.UI.NavsuitePanel pnlScopeSonar;
        public BottomScopeSonar usrScopeSonar;
        public System.Windows.Forms.Splitter splScopesRight;
        public Torrimex.Navsuite.Common.UI.NavsuitePanel pnlScopeA;
        public BottomScopeA usrScopeA;
        private Torrimex.Navsuite.Common.UI.NavsuitePanel pnlRange;
        public ScaleRange usrRange;
        private Torrimex.Navsuite.Common.UI.NavsuitePanel pnlInfo;
        public Torrimex.Navsuite.Applications.Sounder.usrBarInfo usrBarInfo;

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Supplies display mode, overscan state and unit conversion, and takes key and
        /// vessel-button actions. It must be assigned before any ping, key, resize or boat action
        /// reaches the pane, because those paths dereference it.
        /// </summary>
        internal SounderController _controller;
        private bool              _isAScopeOn = true;
        private bool              _isRangeAuto = true;
        private bool              _isZoomRangeAuto = true;
        private bool              _isZoomOffsetAuto = true;
        private bool              _isPinged = true;
        private int               _range;
        /// <summary>
        /// Screen height times DEVICE_RANGE_FACTOR, fixed at construction. It is the sample count
        /// given to the accumulators and the raw length used to map ranges onto samples in
        /// RedrawBackBuffer.
        /// </summary>
        private int               _samplesPerDevicePing;
        #endregion

        #region Events

        /// <summary>
        /// OnAutoRangeEventHandler and OnDeviceRangeChangedEventHandler are raised only from the
        /// right-hand ping handler, with the ping's own event args.
        /// </summary>
        public event AutoRangeDelegate OnAutoRangeEventHandler;
        public event DeviceRangeChangedDelegate OnDeviceRangeChangedEventHandler;
        public event OffsetChangedDelegate OnOffsetChangedEventHandler;
        /// <summary>
        /// Raised at the end of RefreshTheme with null event args.
        /// </summary>
        public event System.EventHandler ThemeRefreshed;

        /// <summary>
        /// Backing delegates for the custom event accessors below; the private OnAll... methods
        /// forward layout and splitter events through them.
        /// </summary>
        private System.EventHandler _OnResizeEvents;
        private System.EventHandler _OnScrollTrackbarEvents;
        private SplitterDelegate _OnSplitterEvents;

        #endregion

        #region Delegates

        public delegate void AutoRangeDelegate(object sender, SounderPingEventArgs e);
        public delegate void DeviceRangeChangedDelegate(object sender, SounderPingEventArgs e);
        public delegate void OffsetChangedDelegate(object sender, OffsetChangedEventArgs e);
        public delegate void SplitterDelegate(object sender, SplitterEventArgs e);

        /// <summary>
        /// Delegate types used to pass the two ping handlers' arguments through
        /// SingletonApplicationContext.Invoke.
        /// </summary>
        private delegate void SounderPingDataHandlerDelegate(
            object obj,
            SounderPingEventArgs args);
        private delegate void SounderPingDataHandlerLeftDelegate(
            object obj,
            SounderPingEventArgs args);

        #endregion

        #region Constructors

        /// <summary>
        /// Builds the controls, sizes sample buffers and histories from the primary screen, and
        /// starts the timer. A failure is published through ExceptionManager, not rethrown, so a
        /// pane whose setup fails after an early step is still returned.
        /// </summary>
        public SounderPaneForm() 
        {

            InitializeComponent();

            TraceLogFilter.Default.WriteLine(TraceLevel.Verbose, "In create SounderPane");
            try
            {
                Size screenSize = Screen.PrimaryScreen.Bounds.Size;
                myScreenHeight = screenSize.Height;
                myScreenWidth = screenSize.Width;
                // For example, a screen 1080 pixels high gives 2160 samples per device ping.
                _samplesPerDevicePing = myScreenHeight * DEVICE_RANGE_FACTOR;

                // Were using a temp ScrollSpeed till it gets read from the config file.
                // Better would be to initialise the ping data in the initialize but then
                // all is the delegate methods would have to be protected from multi-
                // thread cover.
                int tmpScrollSpeed  = 0;
                myHistoryVisible    = new HistoryVisible(myScreenWidth);
                myHistoryVisibleLeft= new HistoryVisible(myScreenWidth);
                mySounderResizer    = new SounderResizer();
                // The ScrollSpeed setter ignores a value equal to the current speed, and
                // _scrollSpeed also starts at 0. Setting ScrollSpeed to 0 therefore leaves these
                // accumulators as they are.
                _PDARight = new PingDataAccumulator(tmpScrollSpeed, _samplesPerDevicePing);
                _PDALeft = new PingDataAccumulator(tmpScrollSpeed, _samplesPerDevicePing);

                // help topic for this form
                this.SetHelpTopic("252.htm");

                TimerCallback timerDelegate = new TimerCallback(OnTimerEvent);
                TimeSpan timeSpanDue = new TimeSpan(0);
                TimeSpan timeSpanPeriod = new TimeSpan(0,0,0,0,500);
                // The timer starts at once with no initial delay and fires every 500 ms until the
                // pane is disposed. It drives the depth refresh and the ping keep-alive.
                myTimer = new System.Threading.Timer(timerDelegate, null, timeSpanDue, timeSpanPeriod);
            }

            catch (Exception e)
            {
                // The cause is kept as the inner exception of the published one.
                ExceptionManager.Publish(new System.ApplicationException("SounderPanel : Pane constructor", e));
            }
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Forces the instance to dispose of itself without waiting for garbage collection.
        /// </summary>
        /// <param name="disposing">Set to true to indicate that we would like to free the object resources.</param>
        protected override void Dispose( bool disposing )
        {
            // Managed parts are released only on an explicit dispose; the timer is disposed so no
            // further ticks are scheduled.
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
                if (myTimer != null)
                {
                    myTimer.Dispose();
                }
            }
            base.Dispose( disposing );
        }
        #endregion

        #region Initialise

        /// <summary>
        /// Gives all four scopes and the range scale the same palette, and sets the range scale and
        /// the three splitters to the palette's colours.
        /// </summary>
        public void ApplyColorPalette( SounderPalette prColorPalette )
        {
            usrScopeA.SounderPalette                = prColorPalette;
            usrScopeSonar.SounderPalette            = prColorPalette;
            usrScopeALeft.SounderPalette            = prColorPalette;
            usrScopeSonarLeft.SounderPalette        = prColorPalette;

            // Only the two sonar scopes reset their surfaces here; the A-scopes only receive the
            // new palette.
            usrScopeSonar.SetSurfacesToBackgroundColor();
            usrScopeSonarLeft.SetSurfacesToBackgroundColor();

            usrRange.SounderPalette                 = prColorPalette;
            usrRange.BackColor                      = prColorPalette.RangeBackground;
            usrRange.ForeColor                      = prColorPalette.RangeForeground;
            splScopes.BackColor                     = prColorPalette.SplitterScopes;
            splScopesLeft.BackColor                 = prColorPalette.SplitterScopesLeft;
            splScopesRight.BackColor                = prColorPalette.SplitterScopesRight;
        }

        #endregion

        #region Cleanup

        /// <summary>
        /// Cleanup all required resources.
        /// </summary>
        public override void Cleanup()
        {
        }

        #endregion

        #region Event methods

        /// <summary>
        /// Subscribers receive the Layout events of six scope panels, forwarded by
        /// OnAllResizeEvents with the panel as sender.
        /// </summary>
        public event System.EventHandler OnResizeEvent
        {
            add
            {
                _OnResizeEvents += value;
            }

            remove
            {
                _OnResizeEvents -= value;
            }
        }

        /// <summary>
        /// Subscribers are stored in _OnScrollTrackbarEvents.
        /// </summary>
        public event System.EventHandler OnScrollTrackbarEvent
        {
            add
            {
                _OnScrollTrackbarEvents += value;
            }

            remove
            {
                _OnScrollTrackbarEvents -= value;
            }
        }

        /// <summary>
        /// Subscribers receive SplitterMoved from splScopes, splScopesLeft and splScopesRight.
        /// </summary>
        public event SplitterDelegate OnSplitterEvent
        {
            add
            {
                _OnSplitterEvents += value;
            }

            remove
            {
                _OnSplitterEvents -= value;
            }
        }

        /// <summary>
        /// Bound in InitializeComponent to the Layout events of pnlScopes, pnlScopesLeft,
        /// pnlScopeALeft, pnlScopesRight, pnlScopeSonar and pnlScopeA.
        /// </summary>
        private void OnAllResizeEvents(object sender, System.EventArgs e)
        {
            if (_OnResizeEvents != null)
            {
                _OnResizeEvents(sender, e);
            }
        }

        private void OnSplitterEvents(object sender, SplitterEventArgs e)
        {
            if (_OnSplitterEvents != null)
            {
                _OnSplitterEvents(sender, e);
            }
        }

        private void OnOffsetChanged(OffsetChangedEventArgs e)
        {
            if (OnOffsetChangedEventHandler != null)
            {
                OnOffsetChangedEventHandler(this, e);
            }
        }

        /// <summary>
        /// Called once per processed right-hand ping while IsRangeAuto is true and the pane is
        /// visible.
        /// </summary>
        private void OnAutoRangeEvent(SounderPingEventArgs e)
        {
            if (OnAutoRangeEventHandler != null)
            {
                OnAutoRangeEventHandler(this, e);
            }
        }

        /// <summary>
        /// Called when the right-hand ping's range or offset no longer matches the range scale; the
        /// rule is in SounderPingDataHandlerLocal.
        /// </summary>
        private void OnDeviceRangeChangedEvent(SounderPingEventArgs e )
        {
            if (OnDeviceRangeChangedEventHandler != null)
            {
                OnDeviceRangeChangedEventHandler(this, e);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread every 500 ms. If any ping arrived since the last tick,
        /// IsPinged becomes true and the countdown restarts. Otherwise the count drops, and after
        /// 20 silent ticks IsPinged is cleared and the count restarts, so it stays false until the
        /// next ping.
        /// </summary>
        private void OnTimerEvent(Object objState)
        {
            if (myPinged)
            {
                myPinged = false;
                _isPinged = true;
                myKeepAlive = KEEP_ALIVE;
            }
            else
            {
                myKeepAlive--;
                if (myKeepAlive == 0)
                {
                    myKeepAlive = KEEP_ALIVE;
                    _isPinged = false;
                }
            }
            // Set on every tick whether or not a ping came, so the next processed ping refreshes
            // the depth text.
            myDisplayDepthValue = true;
        }

        #endregion

        #region Zoom/Pan Methods

        /// <summary>
        /// The base pane gets the key first; only if it declines does the controller change the
        /// range. True is returned in both cases, so the key is always treated as handled.
        /// </summary>
        public override bool ZoomEvent(Keys keyCode)
        {
            if (!base.ZoomEvent(keyCode))
            {
                _controller.SetRangeFromKeypad(keyCode);
            }
            return true;
        }

        /// <summary>
        /// Same order as ZoomEvent, with arrow keys passed to the controller.
        /// </summary>
        public override bool PanEvent(Keys keyCode)
        {
            if (!base.PanEvent(keyCode))
            {
                _controller.ArrowKeys(keyCode);
            }
            return true;
        }

        #endregion
        
        #region Boat button

        /// <summary>
        /// The base action runs first, then the controller's vessel button handling.
        /// </summary>
        public override void ShowBoat()
        {
            base.ShowBoat ();
            _controller.VesselButton();
        }

        #endregion

        #region Begin / End Processing

        public override void BeginProcessing()
        {
            base.BeginProcessing();
            // Re-enables right-hand scope drawing after EndProcessing.
            myIsRenderingEnabled = true;
        }

        public override void EndProcessing()
        {
            base.EndProcessing ();
            // Stops only the right-hand scope updates; the left handler does not check this flag.
            myIsRenderingEnabled = false;
        }

        #endregion

        #region Properties

        /// <summary>
        /// When false, neither A-scope receives new data, while both sonar scopes keep updating.
        /// </summary>
        public bool IsAScopeOn
        {
            get
            {
                return _isAScopeOn;
            }
            set
            {
                _isAScopeOn = value;
            }
        }

        /// <summary>
        /// Together with Visible, decides whether each processed right-hand ping raises the
        /// auto-range event.
        /// </summary>
        public bool IsRangeAuto
        {
            get
            {
                return _isRangeAuto;
            }
            set
            {
                _isRangeAuto = value;
            }
        }

        public bool IsZoomRangeAuto
        {
            get
            {
                return _isZoomRangeAuto;
            }
            set
            {
                _isZoomRangeAuto = value;
            }
        }

        public bool IsZoomOffsetAuto
        {
            get
            {
                return _isZoomOffsetAuto;
            }
            set
            {
                _isZoomOffsetAuto = value;
            }
        }

        /// <summary>
        /// Written by the timer thread: true if a ping arrived during the last tick, false after 20
        /// ticks in a row without one.
        /// </summary>
        public bool IsPinged
        {
            get
            {
                return _isPinged;
            }
            set
            {
                _isPinged = value;
            }
        }

        public int Range
        {
            set
            {
                _range = value;
            }
            get
            {
                return _range;
            }
        }

        public int SamplesPerDevicePing
        {
            get
            {
                return _samplesPerDevicePing;
            }
        }

        private int  _scrollSpeed;
        /// <summary>
        /// Leaving Pause for any other valid speed re-initialises both accumulators with the fixed
        /// sample count. Setting Pause stores the value, and from then on both ping handlers skip
        /// accumulation and drawing.
        /// </summary>
        public int ScrollSpeed
        {
            set
            {
                // Values outside 0 to Pause, or equal to the current speed, are ignored.
                if (value >= 0
                    && value <= (int)SounderCommon.ScrollSpeedOptions.Pause
                    && _scrollSpeed != value )
                {
                    _scrollSpeed = value;

                    // we should not try and initialise the ping data when we
                    // are paused.
                    if (_scrollSpeed != (int)SounderCommon.ScrollSpeedOptions.Pause)
                    {
                        InitPingData(value, _samplesPerDevicePing);
                    }
                }
            }
            get
            {
                return _scrollSpeed;
            }
        }

        #endregion

        #region SounderPane Methods

        /// <summary>
        /// Lays out the pane. pnlSounder fills it, with the info bar docked at the top, the range
        /// scale docked right, and the scopes filling the rest. Within the scopes, the left group
        /// fills and the right group is docked right, separated by splScopes; each group holds a
        /// sonar view that fills it and an A-scope docked right behind its own splitter.
        /// </summary>
        private void InitializeComponent()
        {
            this.pnlSounder = new Torrimex.Navsuite.Common.UI.NavsuitePanel();
            this.pnlScopes = new Torrimex.Navsuite.Common.UI.NavsuitePanel();
            this.pnlScopesLeft = new Torrimex.Navsuite.Common.UI.NavsuitePanel();
            this.pnlScopeSonarLeft = new Torrimex.Navsuite.Common.UI.NavsuitePanel();
            this.usrScopeSonarLeft = new Torrimex.Navsuite.Applications.Sounder.BottomScopeSonar();
            this.splScopesLeft = new System.Windows.Forms.Splitter();
            this.pnlScopeALeft = new Torrimex.Navsuite.Common.UI.NavsuitePanel();
            this.usrScopeALeft = new Torrimex.Navsuite.Applications.Sounder.BottomScopeA();
            this.splScopes = new System.Windows.Forms.Splitter();
            this.pnlScopesRight = new Torrimex.Navsuite.Common.UI.NavsuitePanel();
            this.pnlScopeSonar = new Torrimex.Navsuite.Common.UI.NavsuitePanel();
            this.usrScopeSonar = new Torrimex.Navsuite.Applications.Sounder.BottomScopeSonar();
            this.splScopesRight = new System.Windows.Forms.Splitter();
            this.pnlScopeA = new Torrimex.Navsuite.Common.UI.NavsuitePanel();
            this.usrScopeA = new Torrimex.Navsuite.Applications.Sounder.BottomScopeA();
            this.pnlRange = new Torrimex.Navsuite.Common.UI.NavsuitePanel();
            this.usrRange = new Torrimex.Navsuite.Applications.Sounder.ScaleRange();
            this.pnlInfo = new Torrimex.Navsuite.Common.UI.NavsuitePanel();
            this.usrBarInfo = new Torrimex.Navsuite.Applications.Sounder.usrBarInfo();
            this.pnlPane.SuspendLayout();
            this.pnlSounder.SuspendLayout();
            this.pnlScopes.SuspendLayout();
            this.pnlScopesLeft.SuspendLayout();
            this.pnlScopeSonarLeft.SuspendLayout();
            this.pnlScopeALeft.SuspendLayout();
            this.pnlScopesRight.SuspendLayout();
            this.pnlScopeSonar.SuspendLayout();
            this.pnlScopeA.SuspendLayout();
            this.pnlRange.SuspendLayout();
            this.pnlInfo.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlPane
            // 
            this.pnlPane.Controls.Add(this.pnlSounder);
            this.pnlPane.Name = "pnlPane";
            this.pnlPane.Size = new System.Drawing.Size(592, 624);
            this.pnlPane.Controls.SetChildIndex(this.pnlSounder, 0);
            this.pnlPane.Controls.SetChildIndex(this.pnlMenus, 0);
            // 
            // pnlMenus
            // 
            this.pnlMenus.Location = new System.Drawing.Point(144, 8);
            this.pnlMenus.Name = "pnlMenus";
            // 
            // pnlSounder
            // 
            this.pnlSounder.Controls.Add(this.pnlScopes);
            this.pnlSounder.Controls.Add(this.pnlRange);
            this.pnlSounder.Controls.Add(this.pnlInfo);
            this.pnlSounder.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlSounder.Location = new System.Drawing.Point(4, 4);
            this.pnlSounder.Name = "pnlSounder";
            this.pnlSounder.Size = new System.Drawing.Size(584, 616);
            this.pnlSounder.TabIndex = 16;
            // 
            // pnlScopes
            // 
            this.pnlScopes.Controls.Add(this.pnlScopesLeft);
            this.pnlScopes.Controls.Add(this.splScopes);
            this.pnlScopes.Controls.Add(this.pnlScopesRight);
            this.pnlScopes.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlScopes.Location = new System.Drawing.Point(0, 24);
            this.pnlScopes.Name = "pnlScopes";
            this.pnlScopes.Size = new System.Drawing.Size(524, 592);
            this.pnlScopes.TabIndex = 21;
            this.pnlScopes.Layout += new System.Windows.Forms.LayoutEventHandler(this.OnAllResizeEvents);
            // 
            // pnlScopesLeft
            // 
            this.pnlScopesLeft.Controls.Add(this.pnlScopeSonarLeft);
            this.pnlScopesLeft.Controls.Add(this.splScopesLeft);
            this.pnlScopesLeft.Controls.Add(this.pnlScopeALeft);
            this.pnlScopesLeft.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlScopesLeft.Location = new System.Drawing.Point(0, 0);
            this.pnlScopesLeft.Name = "pnlScopesLeft";
            this.pnlScopesLeft.Size = new System.Drawing.Size(439, 592);
            this.pnlScopesLeft.TabIndex = 22;
            this.pnlScopesLeft.Layout += new System.Windows.Forms.LayoutEventHandler(this.OnAllResizeEvents);
            // 
            // pnlScopeSonarLeft
            // 
            this.pnlScopeSonarLeft.Controls.Add(this.usrScopeSonarLeft);
            this.pnlScopeSonarLeft.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlScopeSonarLeft.Location = new System.Drawing.Point(0, 0);
            this.pnlScopeSonarLeft.Name = "pnlScopeSonarLeft";
            this.pnlScopeSonarLeft.Size = new System.Drawing.Size(371, 592);
            this.pnlScopeSonarLeft.TabIndex = 2;
            // 
            // usrScopeSonarLeft
            // 
            this.usrScopeSonarLeft.BackColor = System.Drawing.Color.Black;
            this.usrScopeSonarLeft.ColorPalette = "blue";
            this.usrScopeSonarLeft.DepthLineY = 0;
            this.usrScopeSonarLeft.Dock = System.Windows.Forms.DockStyle.Fill;
            this.usrScopeSonarLeft.DoRangeChange = true;
            this.usrScopeSonarLeft.FishFilter = 0;
            this.usrScopeSonarLeft.Gain = 10;
            this.usrScopeSonarLeft.Is8Color = false;
            this.usrScopeSonarLeft.IsColorBarVisible = false;
            this.usrScopeSonarLeft.IsSimulation = false;
            this.usrScopeSonarLeft.IsZoomView = false;
            this.usrScopeSonarLeft.Location = new System.Drawing.Point(0, 0);
            this.usrScopeSonarLeft.Name = "usrScopeSonarLeft";
            this.usrScopeSonarLeft.OffsetZoom = 0;
            this.usrScopeSonarLeft.PaintCount = 2010;
            this.usrScopeSonarLeft.Range = 10000;
            this.usrScopeSonarLeft.RangeChangeRatio = 1;
            this.usrScopeSonarLeft.RangeZoom = 0;
            this.usrScopeSonarLeft.ShowDepthLine = false;
            this.usrScopeSonarLeft.ShowFishIcons = false;
            this.usrScopeSonarLeft.ShowRange = false;
            this.usrScopeSonarLeft.Size = new System.Drawing.Size(371, 592);
            this.usrScopeSonarLeft.TabIndex = 0;
            this.usrScopeSonarLeft.Threshold = 0;
            // 
            // splScopesLeft
            // 
            this.splScopesLeft.BackColor = System.Drawing.Color.Red;
            this.splScopesLeft.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.splScopesLeft.Dock = System.Windows.Forms.DockStyle.Right;
            this.splScopesLeft.Location = new System.Drawing.Point(371, 0);
            this.splScopesLeft.Name = "splScopesLeft";
            this.splScopesLeft.Size = new System.Drawing.Size(4, 592);
            this.splScopesLeft.TabIndex = 1;
            this.splScopesLeft.TabStop = false;
            this.splScopesLeft.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.OnSplitterEvents);
            // 
            // pnlScopeALeft
            // 
            this.pnlScopeALeft.Controls.Add(this.usrScopeALeft);
            this.pnlScopeALeft.Dock = System.Windows.Forms.DockStyle.Right;
            this.pnlScopeALeft.Location = new System.Drawing.Point(375, 0);
            this.pnlScopeALeft.Name = "pnlScopeALeft";
            this.pnlScopeALeft.Size = new System.Drawing.Size(64, 592);
            this.pnlScopeALeft.TabIndex = 0;
            this.pnlScopeALeft.Layout += new System.Windows.Forms.LayoutEventHandler(this.OnAllResizeEvents);
            // 
            // usrScopeALeft
            // 
            this.usrScopeALeft.BackColor = System.Drawing.Color.Black;
            this.usrScopeALeft.ColorPalette = "blue";
            this.usrScopeALeft.DepthLineY = 0;
            this.usrScopeALeft.Dock = System.Windows.Forms.DockStyle.Fill;
            this.usrScopeALeft.DoRangeChange = true;
            this.usrScopeALeft.Gain = 10;
            this.usrScopeALeft.Is8Color = false;
            this.usrScopeALeft.IsAdvancedDisplay = true;
            this.usrScopeALeft.IsSimulation = false;
            this.usrScopeALeft.IsZoomView = false;
            this.usrScopeALeft.Location = new System.Drawing.Point(0, 0);
            this.usrScopeALeft.Name = "usrScopeALeft";
            this.usrScopeALeft.PaintCount = 1351;
            this.usrScopeALeft.Range = 10000;
            this.usrScopeALeft.RangeChangeRatio = 1;
            this.usrScopeALeft.ShowDepthLine = false;
            this.usrScopeALeft.ShowRange = false;
            this.usrScopeALeft.Size = new System.Drawing.Size(64, 592);
            this.usrScopeALeft.TabIndex = 0;
            this.usrScopeALeft.Threshold = 0;
            // 
            // splScopes
            // 
            this.splScopes.BackColor = System.Drawing.Color.Red;
            this.splScopes.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.splScopes.Dock = System.Windows.Forms.DockStyle.Right;
            this.splScopes.Location = new System.Drawing.Point(439, 0);
            this.splScopes.Name = "splScopes";
            this.splScopes.Size = new System.Drawing.Size(5, 592);
            this.splScopes.TabIndex = 21;
            this.splScopes.TabStop = false;
            this.splScopes.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.OnSplitterEvents);
            // 
            // pnlScopesRight
            // 
            this.pnlScopesRight.Controls.Add(this.pnlScopeSonar);
            this.pnlScopesRight.Controls.Add(this.splScopesRight);
            this.pnlScopesRight.Controls.Add(this.pnlScopeA);
            this.pnlScopesRight.Dock = System.Windows.Forms.DockStyle.Right;
            this.pnlScopesRight.Location = new System.Drawing.Point(444, 0);
            this.pnlScopesRight.Name = "pnlScopesRight";
            this.pnlScopesRight.Size = new System.Drawing.Size(80, 592);
            this.pnlScopesRight.TabIndex = 20;
            this.pnlScopesRight.Layout += new System.Windows.Forms.LayoutEventHandler(this.OnAllResizeEvents);
            // 
            // pnlScopeSonar
            // 
            this.pnlScopeSonar.Controls.Add(this.usrScopeSonar);
            this.pnlScopeSonar.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlScopeSonar.Location = new System.Drawing.Point(0, 0);
            this.pnlScopeSonar.Name = "pnlScopeSonar";
            this.pnlScopeSonar.Size = new System.Drawing.Size(44, 592);
            this.pnlScopeSonar.TabIndex = 18;
            this.pnlScopeSonar.Layout += new System.Windows.Forms.LayoutEventHandler(this.OnAllResizeEvents);
            // 
            // usrScopeSonar
            // 
            this.usrScopeSonar.BackColor = System.Drawing.Color.Fuchsia;
            this.usrScopeSonar.ColorPalette = "blue";
            this.usrScopeSonar.DepthLineY = 0;
            this.usrScopeSonar.Dock = System.Windows.Forms.DockStyle.Fill;
            this.usrScopeSonar.DoRangeChange = true;
            this.usrScopeSonar.FishFilter = 0;
            this.usrScopeSonar.Gain = 10;
            this.usrScopeSonar.Is8Color = false;
            this.usrScopeSonar.IsColorBarVisible = false;
            this.usrScopeSonar.IsSimulation = false;
            this.usrScopeSonar.IsZoomView = false;
            this.usrScopeSonar.Location = new System.Drawing.Point(0, 0);
            this.usrScopeSonar.Name = "usrScopeSonar";
            this.usrScopeSonar.OffsetZoom = 0;
            this.usrScopeSonar.PaintCount = 2538;
            this.usrScopeSonar.Range = 10000;
            this.usrScopeSonar.RangeChangeRatio = 1;
            this.usrScopeSonar.RangeZoom = 0;
            this.usrScopeSonar.ShowDepthLine = false;
            this.usrScopeSonar.ShowFishIcons = false;
            this.usrScopeSonar.ShowRange = false;
            this.usrScopeSonar.Size = new System.Drawing.Size(44, 592);
            this.usrScopeSonar.TabIndex = 0;
            this.usrScopeSonar.Threshold = 0;
            // 
            // splScopesRight
            // 
            this.splScopesRight.BackColor = System.Drawing.Color.Red;
            this.splScopesRight.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.splScopesRight.Dock = System.Windows.Forms.DockStyle.Right;
            this.splScopesRight.Location = new System.Drawing.Point(44, 0);
            this.splScopesRight.Name = "splScopesRight";
            this.splScopesRight.Size = new System.Drawing.Size(4, 592);
            this.splScopesRight.TabIndex = 17;
            this.splScopesRight.TabStop = false;
            this.splScopesRight.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.OnSplitterEvents);
            // 
            // pnlScopeA
            // 
            this.pnlScopeA.Controls.Add(this.usrScopeA);
            this.pnlScopeA.Dock = System.Windows.Forms.DockStyle.Right;
            this.pnlScopeA.Location = new System.Drawing.Point(48, 0);
            this.pnlScopeA.Name = "pnlScopeA";
            this.pnlScopeA.Size = new System.Drawing.Size(32, 592);
            this.pnlScopeA.TabIndex = 16;
            this.pnlScopeA.Layout += new System.Windows.Forms.LayoutEventHandler(this.OnAllResizeEvents);
            // 
            // usrScopeA
            // 
            this.usrScopeA.BackColor = System.Drawing.Color.Chartreuse;
            this.usrScopeA.ColorPalette = "blue";
            this.usrScopeA.DepthLineY = 0;
            this.usrScopeA.Dock = System.Windows.Forms.DockStyle.Fill;
            this.usrScopeA.DoRangeChange = true;
            this.usrScopeA.Gain = 17;
            this.usrScopeA.Is8Color = false;
            this.usrScopeA.IsAdvancedDisplay = true;
            this.usrScopeA.IsSimulation = false;
            this.usrScopeA.IsZoomView = false;
            this.usrScopeA.Location = new System.Drawing.Point(0, 0);
            this.usrScopeA.Name = "usrScopeA";
            this.usrScopeA.PaintCount = 2346;
            this.usrScopeA.Range = 10000;
            this.usrScopeA.RangeChangeRatio = 1;
            this.usrScopeA.ShowDepthLine = false;
            this.usrScopeA.ShowRange = false;
            this.usrScopeA.Size = new System.Drawing.Size(32, 592);
            this.usrScopeA.TabIndex = 0;
            this.usrScopeA.Threshold = 0;
            // 
            // pnlRange
            // 
            this.pnlRange.Controls.Add(this.usrRange);
            this.pnlRange.Dock = System.Windows.Forms.DockStyle.Right;
            this.pnlRange.Location = new System.Drawing.Point(524, 24);
            this.pnlRange.Name = "pnlRange";
            this.pnlRange.Size = new System.Drawing.Size(60, 592);
            this.pnlRange.TabIndex = 19;
            // 
            // usrRange
            // 
            this.usrRange.BackColor = System.Drawing.Color.Blue;
            this.usrRange.Dock = System.Windows.Forms.DockStyle.Fill;
            this.usrRange.ForeColor = System.Drawing.Color.White;
            this.usrRange.IsModeExplicit = true;
            this.usrRange.Location = new System.Drawing.Point(0, 0);
            this.usrRange.Name = "usrRange";
            this.usrRange.NumberOfLines = 100;
            this.usrRange.Range = 1000;
            this.usrRange.RangeDivisor = 1;
            this.usrRange.Size = new System.Drawing.Size(60, 592);
            this.usrRange.TabIndex = 0;
            // 
            // pnlInfo
            // 
            this.pnlInfo.Controls.Add(this.usrBarInfo);
            this.pnlInfo.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlInfo.Location = new System.Drawing.Point(0, 0);
            this.pnlInfo.Name = "pnlInfo";
            this.pnlInfo.Size = new System.Drawing.Size(584, 24);
            this.pnlInfo.TabIndex = 1;
            // 
            // usrBarInfo
            // 
            this.usrBarInfo.BackColor = System.Drawing.Color.DodgerBlue;
            this.usrBarInfo.CursorDepth = "---.-";
            this.usrBarInfo.DisplayMode = "---.-";
            this.usrBarInfo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.usrBarInfo.FishAlarm = "";
            this.usrBarInfo.ForeColor = System.Drawing.Color.White;
            this.usrBarInfo.Frequency = "---.-";
            this.usrBarInfo.Location = new System.Drawing.Point(0, 0);
            this.usrBarInfo.Name = "usrBarInfo";
            this.usrBarInfo.Size = new System.Drawing.Size(584, 24);
            this.usrBarInfo.TabIndex = 0;
            this.usrBarInfo.TestString = "";
            this.usrBarInfo.Units = "Meters";
            this.usrBarInfo.UnitsX = 538;
            // 
            // SounderPaneForm
            // 
            this.ClientSize = new System.Drawing.Size(592, 624);
            this.Name = "SounderPaneForm";
            this._HelpProvider.SetShowHelp(this, false);
            this.pnlPane.ResumeLayout(false);
            this.pnlSounder.ResumeLayout(false);
            this.pnlScopes.ResumeLayout(false);
            this.pnlScopesLeft.ResumeLayout(false);
            this.pnlScopeSonarLeft.ResumeLayout(false);
            this.pnlScopeALeft.ResumeLayout(false);
            this.pnlScopesRight.ResumeLayout(false);
            this.pnlScopeSonar.ResumeLayout(false);
            this.pnlScopeA.ResumeLayout(false);
            this.pnlRange.ResumeLayout(false);
            this.pnlInfo.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// For each name, scans only the pane's direct child controls, not nested ones, and sets
        /// Enabled on every control with that name. Names with no match are ignored.
        /// </summary>
        public void ChangeViewControlState(bool Enabled, params string[] ControlNames)
        {
            for (int NameCounter = 0; NameCounter < ControlNames.Length; NameCounter++)
            {
                foreach (System.Windows.Forms.Control ControlWk in Controls)
                    if (ControlWk.Name == ControlNames[NameCounter])
                        ControlWk.Enabled = Enabled;
            }
        }

        protected override void InitialisePaneChild()
        {
            // Tags this pane with the Sounder application type for the base class.
            _ApplicationType = ApplicationType.Sounder;
        }

        /// <summary>
        /// Applies the base theme first, then the status-bar colours and font to the info bar, and
        /// then notifies ThemeRefreshed subscribers.
        /// </summary>
        protected override void RefreshTheme()
        {
            base.RefreshTheme ();
            usrBarInfo.ForeColor = _currentTheme.GetColor("StatusBarForeColor");
            usrBarInfo.BackColor = _currentTheme.GetColor("StatusBarBackColor");
            usrBarInfo.Font = _currentTheme.GetFont("StatusBarFont");
            if (ThemeRefreshed != null)
            {
                ThemeRefreshed(this, null);
            }
        }

		/// <summary>
		/// This method is iniciated after processing the SounderPing messages.
		/// Calls changes in the graphical interface.
		/// </summary>
		public void SounderPingDataHandler(object sender, SounderPingEventArgs args) 
		{
            // Pings that arrive after disposal has begun are dropped. Otherwise the sender and
            // args are passed through SingletonApplicationContext.Invoke to
            // SounderPingDataHandlerLocal.
            if (!(this.Disposing || this.IsDisposed))
            {
                SounderPingDataHandlerDelegate handler = new SounderPingDataHandlerDelegate(SounderPingDataHandlerLocal);
                SingletonApplicationContext.Invoke(handler, true, new object[] { sender, args });
            }
		}
		
		/// <summary>
		/// Right-channel worker. It builds info bar texts, refreshes depth when due, accumulates or
		/// scales the ping, stores it in history, draws both right scopes, and finally compares the
		/// device range and offset with the scale to raise range events. Failures in the bar,
		/// accumulate and render steps are published separately so later steps still run.
		/// </summary>
		private void SounderPingDataHandlerLocal(object sender, SounderPingEventArgs args) 
		{
			// Returns before myPinged is set, so pings received after the controller is disposed
			// no longer keep IsPinged alive.
			if (_controller.Disposed)
				return;

			bool    isDataReady                 = false;
            int     deviceRange,
                    deviceOffset;
            // Set before the pause check, so pings count for the keep-alive even while paused or
            // while the pane has zero height.
            myPinged                            = true;
            string  strDepthValue               = DEPTH_VALUE_NO_DEPTH;
            string  strFrequency                = "";
            string  strDisplayMode              = "";
            // When accumulation is on and the accumulator is not ready yet, this one-byte array
            // and the empty fish list are what reach the scopes.
            byte[]  rData                       = new byte[1];
			ArrayList rScaledArray             = new System.Collections.ArrayList();

            try
            {
                // Both channel handlers lock on the pane, so accumulation, history inserts and
                // back-buffer redraws of the two channels do not interleave.
                lock(this)
                {

				    SounderPingFrequencys frequency = args.Frequency;

                    // At the Pause scroll speed, or in a pane with zero height that has nothing to
                    // draw into, the whole update is skipped.
                    if (_scrollSpeed != (int)SounderCommon.ScrollSpeedOptions.Pause && Height > 0)
                    {

                        // set display mode could be avoided by calling this once 
                        // when we change the mode, but its getting called regularly
                        // which maybe option.
                        if (_controller.DisplayMode == DisplayModeOptions.SplitScreen)
                        {
                            strFrequency = LT.Get("50/200");
                        }
                        else
                        {
                            if (args.IsMixedFrequencyMode)
                            {
                                strFrequency = LT.Get("Mixed");
                            }
                            else
                            {
                                switch (frequency)
                                {
                                    case SounderPingFrequencys.Auto:
                                        strFrequency = LT.Get("Mixed");
                                        break;
                                    case SounderPingFrequencys._200_Khz:
                                        strFrequency = LT.Get("200kHz");
                                        break;
                                    case SounderPingFrequencys._50_Khz:
                                        strFrequency = LT.Get("50kHz");
                                        break;
                                }
                            }
                        }

                        // A display mode with no case leaves the text empty, so the bar keeps its
                        // previous mode label.
                        switch(_controller.DisplayMode)
                        {
                            case DisplayModeOptions.SonarBottom:
                                strDisplayMode = LT.Get("Bottom");
                                break;
                            case DisplayModeOptions.SonarZoom:
                                strDisplayMode = LT.Get("Zoom");
                                break;
                            case DisplayModeOptions.SplitScreen:
                                strDisplayMode = LT.Get("50/200");
                                break;
                            case DisplayModeOptions.Standard:
                                strDisplayMode = LT.Get("Standard");
                                break;
                        }

                        // update the barInfo only if the display mode or frequency change
                        try
                        {
                            // Compares before assigning, so the bar control is only written when
                            // the text changes and never with an empty string.
                            if (usrBarInfo.Frequency != strFrequency && strFrequency != "")
                            {
                                usrBarInfo.Frequency = strFrequency;
                            }

                            if (usrBarInfo.DisplayMode != strDisplayMode && strDisplayMode != "")
                            {
                                usrBarInfo.DisplayMode = strDisplayMode;
                            }
                        }

                        catch ( Exception e )
                        {
                            PublishException(e, "SounderPDH BarInfo update: ");
                        }

                        // IsDepthReady clears the tick flag, so only the first ping after each
                        // timer tick updates both sonar depth labels.
                        if ( IsDepthReady() )
                        {
                            strDepthValue = GetDepthValue(args.Depth);
                            usrScopeSonar.DepthValue = strDepthValue;
                            usrScopeSonarLeft.DepthValue = strDepthValue;
                        }

                        // if accumulate is on process the data
                        if (_scrollSpeed != 0 || args.IsMixedFrequencyMode)                                        
                        {
                            try
                            {
                                if (args.IsMixedFrequencyMode)
                                {
                                    isDataReady = _PDARight.MixedPingData(args.Data, args.FishList);
                                }
                                else
                                {
                                    isDataReady = _PDARight.StandardPingData(args.Data, args.FishList);
                                }
                            }
                            catch ( Exception e )
                            {
                                PublishException(e, "SounderPDH Accumulate: ");
                            }

                            if (isDataReady)
                            {
                                isDataReady = false;
                                // The accumulated fish are handed to the sonar scope in its own
                                // fish type, with depths from the top of the shown window, then
                                // the list is cleared so the next batch starts empty. The scaled
                                // ping is built from the accumulator's combined output, not the
                                // raw ping, once enough pings have been collected.
                                foreach (Torrimex.Navsuite.SounderCommon.Fish sounderFish in _PDARight.FishList)
                                {
                                    BottomScopeSonar.FishSonar fish = new BottomScopeSonar.FishSonar();
                                    fish.Depth = sounderFish.Depth - args.Offset;
                                    fish.Size = sounderFish.Size;
                                    rScaledArray.Add(fish);
                                }
                                _PDARight.FishList.Clear();
                                // The combined data is scaled with the range, depth and offset of
                                // the latest ping in the batch.
                                rData = ScaleAndPreservePing(_PDARight.RenderData, args.Range, args.Depth, args.Offset, this._controller.ModeOverscanOn);

                            }
                        }
                        else
                        {
                            // Direct path: each raw ping is stored in history and resampled to the
                            // scope height.
                            rData = ScaleAndPreservePing(args.Data, args.Range, args.Depth, args.Offset, this._controller.ModeOverscanOn);
                        }

                        // display the data
                        try
                        {
                            // In mixed frequency mode pings alternate, so results are stored on
                            // every other ping. The first ping of a pair is only held in the temp
                            // fields. The second publishes the larger of the two maxima and the
                            // larger of the two noise floors, so the shown values change once per
                            // pair.
                            if (args.IsMixedFrequencyMode)
                            {
                                if (myToggle)
                                {
                                    myToggle = false;
                                    // For example, a pair with maxima 40 then 55 and noise floors
                                    // 12 then 9 publishes 55 and 12.
                                    myAmplitudeMax = args.AmplitudeMax > myTempAmplitudeMax ?
                                        args.AmplitudeMax : myTempAmplitudeMax;
                                    myAmplitudeNoise = args.NoiseFloor > myTempAmplitudeNoise ?
                                        args.NoiseFloor : myTempAmplitudeNoise;
                                }
                                else
                                {
                                    myToggle = true;
                                    myTempAmplitudeMax = args.AmplitudeMax;
                                    myTempAmplitudeNoise = args.NoiseFloor;
                                }
                            }
                            else
                            {
                                myAmplitudeMax = args.AmplitudeMax;
                                myAmplitudeNoise = args.NoiseFloor;
                            }

                            // When drawing is disabled the amplitude values above are still
                            // updated, so they are current once drawing resumes.
                            if (myIsRenderingEnabled)
                            {
                                // Only the sonar view receives the fish list; the A-scope gets the
                                // same scaled data without fish.
                                usrScopeSonar.UpdateScope(
                                    rData,
                                    rScaledArray,
                                    myAmplitudeMax,
                                    myAmplitudeNoise,
                                    (int)args.Frequency,
                                    args.IsMixedFrequencyMode);

                                if (_isAScopeOn)
                                {
                                    usrScopeA.UpdateScope(
                                        rData,
                                        myAmplitudeMax,
                                        myAmplitudeNoise,
                                        (int)args.Frequency,
                                        args.IsMixedFrequencyMode);

                                }
                            }

                        }
                        catch ( Exception e )
                        {
                            PublishException(e, "SounderPDH Render: ");
                        }

                        deviceRange = args.Range;
                        deviceOffset = args.Offset;

                        int rangeToCompare;
                        // For example, a scale range of 50 with overscan on is compared against a
                        // device range of 100.
                        if (_controller.ModeOverscanOn)
                        {
                            rangeToCompare = usrRange.Range * DEVICE_RANGE_FACTOR;
                        }
                        else
                        {
                            rangeToCompare = usrRange.Range;
                        }

                        // Trace: scale 100, previous device range 100, ping range 200 raises the
                        // event; the next ping at 200 finds previous equal to 200 and does not
                        // raise it, unless the scale shift still differs from the ping offset,
                        // which raises it on every ping.
                        if (((rangeToCompare != deviceRange) && (myPreviousDeviceRange != deviceRange)) || 
                            (usrRange.RangeShift != deviceOffset))
                        {
                            OnDeviceRangeChangedEvent(args);
                        }

                        // Stored after the comparison, so the next ping compares against this one.
                        myPreviousDeviceRange = deviceRange;

                        // Raised on every processed ping while auto range is on, not only when
                        // something changes.
                        if ( _isRangeAuto && Visible )
                        {
                            OnAutoRangeEvent(args);
                        }
                    }
				    else if ( Height > 0 && IsDepthReady())
				    {
					    strDepthValue = GetDepthValue(args.Depth);
					    usrScopeSonar.DepthValue = strDepthValue;
					    usrScopeSonar.UpdateScopePaused();
				    }
                }
			}
            catch ( Exception e )
            {
                // Publishes anything the inner catches did not; the lock is released as the lock
                // block exits.
                PublishException(e, "SounderPDH CatchAll: ");
            }
		}

        /// <summary>
        /// Left-channel counterpart of SounderPingDataHandler, with the same disposal check and
        /// marshalling.
        /// </summary>
        public void SounderPingDataHandlerLeft(object sender, SounderPingEventArgs args) 
        {
            if (!(this.Disposing || this.IsDisposed))
            {
                SounderPingDataHandlerLeftDelegate handler = 
                    new SounderPingDataHandlerLeftDelegate(SounderPingDataHandlerLeftLocal);
                SingletonApplicationContext.Invoke(handler, true, new object[] { sender, args });
            }
        }
        /// <summary>
        /// Unlike the right handler, this one always accumulates, even at scroll speed 0. It skips
        /// the controller check, keep-alive, depth text, rendering gate and range events.
        /// </summary>
        private void SounderPingDataHandlerLeftLocal(object sender, SounderPingEventArgs args) 
        {
            bool    isDataReady                 = false;

            // this lock is to protect user interaction while about to accumulate
            lock(this)
            {
                if (_scrollSpeed != (int)SounderCommon.ScrollSpeedOptions.Pause && Height > 0)
                {
                    try
                    {
                        if (args.IsMixedFrequencyMode)
                        {
                            isDataReady = _PDALeft.MixedPingData(args.Data, args.FishList);
                        }
                        else
                        {
                            isDataReady = _PDALeft.StandardPingData(args.Data, args.FishList);
                        }
                    }
                    catch ( Exception e )
                    {
                        PublishException(e, "SounderPDH Accumulate: ");
                    }

                    // display the data
                    try
                    {
                        if (isDataReady)
                        {
                            isDataReady = false;

                            ArrayList updateFishList = new ArrayList();

                            // Fish depths are copied unchanged, without subtracting the ping
                            // offset as the right handler does.
                            for (int i = 0; i < _PDALeft.FishList.Count; i++)
                            {
                                BottomScopeSonar.FishSonar fish = new BottomScopeSonar.FishSonar();
                                Torrimex.Navsuite.SounderCommon.Fish sounderFish = (Torrimex.Navsuite.SounderCommon.Fish)_PDALeft.FishList[i];
                                fish.Depth = sounderFish.Depth;
                                fish.Size = sounderFish.Size;

                                updateFishList.Add(fish);
                            }

                            _PDALeft.FishList.Clear();

                            byte[] rData = ScaleAndPreservePingLeft(_PDALeft.RenderData, 
                                args.Range, args.Depth, args.Offset, this._controller.ModeOverscanOn);

                            // The pair toggle flips only when the accumulator reports a result, so
                            // in mixed mode pairs are counted in accumulator outputs, not in raw
                            // pings.
                            if (args.IsMixedFrequencyMode)
                            {
                                if (myToggleLeft)
                                {
                                    myToggleLeft = false;
                                    myAmplitudeMaxLeft = args.AmplitudeMax > myTempAmplitudeMaxLeft ?
                                        args.AmplitudeMax : myTempAmplitudeMaxLeft;
                                    myAmplitudeNoiseLeft = args.NoiseFloor > myTempAmplitudeNoiseLeft ?
                                        args.NoiseFloor : myTempAmplitudeNoiseLeft;
                                }
                                else
                                {
                                    myToggleLeft = true;
                                    myTempAmplitudeMaxLeft = args.AmplitudeMax;
                                    myTempAmplitudeNoiseLeft = args.NoiseFloor;
                                }
                            }
                            else
                            {
                                myAmplitudeMaxLeft = args.AmplitudeMax;
                                myAmplitudeNoiseLeft = args.NoiseFloor;
                            }

                            usrScopeSonarLeft.UpdateScope(rData,
                                updateFishList,
                                myAmplitudeMaxLeft,
                                myAmplitudeNoiseLeft,
                                (int)args.Frequency,
                                args.IsMixedFrequencyMode);

                            if (_isAScopeOn)
                            {
                                usrScopeALeft.UpdateScope(rData, myAmplitudeMaxLeft, myAmplitudeNoiseLeft,
                                    (int)args.Frequency,
                                    args.IsMixedFrequencyMode);
                            }

                        }
                    }
                    catch (Exception e)
                    {
                        PublishException(e, "SounderPDH Render Left: ");
                    }
                }
            }
        }

        /// <summary>
        /// Used to initialise or reset the ping data accumulator.
        /// </summary>
        /// <param name="prScrollSpeed">determines how many times to accumulate the ping data before reporting</param>
        /// <param name="prHeight">determines how the result ping data should be sampled</param>
        public void InitPingData(int prScrollSpeed, int prHeight)
        {
            // Both channels are reset with the same speed and sample count; ScrollSpeed passes
            // SamplesPerDevicePing as prHeight.
            _PDARight.InitPingData(prScrollSpeed, prHeight);
            _PDALeft.InitPingData(prScrollSpeed, prHeight);
        }

        /// <summary>
        /// In zoom or bottom-lock modes, meaning any mode other than split screen or standard, this
        /// requests a clear of the left back buffer and has the controller reposition the depth
        /// line. In every mode it aligns the units label with the left edge of the range panel.
        /// </summary>
        public override void PaneHasResized()
        {

            if (this._controller.DisplayMode != DisplayModeOptions.SplitScreen
                && this._controller.DisplayMode != DisplayModeOptions.Standard )
            {
                this._doClearBackBufferLeft = true;
                this._controller.SetDepthLineZoomMode();
            }

            if (this.usrBarInfo != null)
            {
                this.usrBarInfo.UnitsX = this.pnlRange.Location.X;
            }

        }

        #region Private methods

        /// <summary>
        /// Stores the raw ping in the right-hand history, serves a pending back-buffer redraw, and
        /// returns the ping resampled to the right sonar's height. The raw array must hold at least
        /// two bytes, because a Position is built from the first two.
        /// </summary>
        private byte[] ScaleAndPreservePing(
            byte[] prRawData,
            int prRange,
            int prDepth,
            int prOffset,
            bool prIsOverscanOn)
        {
            Position myPosition = new Position(prRawData[0], prRawData[1]);

            SounderPing myAPing = new SounderPing(myPosition,
                prDepth, prRange, prOffset, prIsOverscanOn, prRawData);

            // Inserted before any redraw, so a rebuilt back buffer already contains the current
            // ping.
            myHistoryVisible.InsertPing(myAPing);

            if (_doRedrawBackBuffer)
            {
                _doRedrawBackBuffer = false;

                RedrawBackBuffer(myHistoryVisible, this.usrScopeSonar, usrRange.Range, usrRange.RangeShift);
            }


            // Output length follows the sonar scope's current height, so after a resize the next
            // ping is scaled to the new height.
            byte[] rScaledArray = new byte[this.usrScopeSonar.Height];
            int rRawDataHeight;

            // assume we are in standard mode
            rRawDataHeight = myScreenHeight * DEVICE_RANGE_FACTOR; 

            // The raw height follows the controller's current overscan mode, not the
            // prIsOverscanOn argument. For example, a 768-pixel screen gives 1536 raw rows in
            // standard mode and 768 with overscan.
            if (_controller.ModeOverscanOn)
            {
                rRawDataHeight = myScreenHeight; 
            }

            // Resamples raw rows from 0 up to rRawDataHeight into the full output array.
            mySounderResizer.GetRenderData(
                prRawData, rScaledArray, 0, rRawDataHeight);

            return rScaledArray;
        }

        /// <summary>
        /// Applies data scaling/stretching, to compensate for user offset and ranges.
        /// </summary>
        /// <returns></returns>
        private byte[] ScaleAndPreservePingLeft(
            byte[] prRawData,
            int prRange,
            int prDepth,
            int prOffset,
            bool prIsOverscanOn)
        {
            // Chosen below from the display mode, only when a left redraw is requested and no
            // clear is pending.
            int userRange;
            int userOffset;

            Position myPosition = new Position(prRawData[0], prRawData[1]);

            SounderPing myAPing = new SounderPing(myPosition,
                prDepth, prRange, prOffset, prIsOverscanOn, prRawData);

            // Same history step as the right channel, into the left history.
            myHistoryVisibleLeft.InsertPing(myAPing);

            if(this._doRedrawBackBufferLeft)
            {
                _doRedrawBackBufferLeft = false;
                if (_doClearBackBufferLeft)
                {
                    _doClearBackBufferLeft = false;

                    // although on initial startup we get a dwell and should not
                    // get here, if we do, we   can draw to nowhere,
                    //                          or
                    // what we are attempting is fill all pixels with the background
                    // colour, but all we achieve is filling the background surface
                    // with the background colour, this then results in the screen
                    //  being redrawn no, and the copy of background back buffer only
                    // being instructed to draw the next ping which can end up 
                    // cutting off of the screen (as the buffer is 2048-278 ie 1770 pix high)
                    this.usrScopeSonarLeft.SetSurfacesToBackgroundColor();
                }
                else
                {
                    // 'standard mode if two windows are enabled'
                    if (this._controller.DisplayMode == DisplayModeOptions.SplitScreen)
                    {
                        // Split screen uses the left sonar's own range with the scale's shift;
                        // every other mode uses the left sonar's zoom range and zoom offset.
                        userRange = this.usrScopeSonarLeft.Range;
                        userOffset = usrRange.RangeShift;
                    }
                    else  
                    // zoom mode is active
                    {
                        userRange = this.usrScopeSonarLeft.RangeZoom;
                        userOffset = this.usrScopeSonarLeft.OffsetZoom;
                    }

                    RedrawBackBuffer(myHistoryVisibleLeft,
                        this.usrScopeSonarLeft,
                        userRange,
                        userOffset);
                }
            }

            // Half of the raw sample count, for example 1536 / 2 = 768 on a 768-pixel screen.
            // Bottom lock, standard and zoom use it; split screen recomputes its own value below.
            int rRawDataHeight = myScreenHeight * DEVICE_RANGE_FACTOR;
            rRawDataHeight = rRawDataHeight / 2;

            // Sized from the right-hand sonar scope's height, as is RedrawBackBuffer's column
            // buffer.
            byte[] rScaledArray = new byte[this.usrScopeSonar.Height];

            if (this._controller.DisplayMode == DisplayModeOptions.SonarBottom)
            {
                // Bottom mode uses the resizer's bottom-lock variant, which takes the raw height
                // before the output array.
                mySounderResizer.GetRenderDataBottomLock(
                    prRawData, rRawDataHeight, rScaledArray);
            }
            else if (this._controller.DisplayMode == DisplayModeOptions.SplitScreen)
            {
                // Split screen uses the full raw height, chosen from overscan the same way as the
                // right channel.
                rRawDataHeight = (_controller.ModeOverscanOn) 
                    ? myScreenHeight : myScreenHeight * DEVICE_RANGE_FACTOR;

                mySounderResizer.GetRenderData(
                    prRawData, rScaledArray, 0, rRawDataHeight);
            }
            else //Standard or Zoom
            {
                mySounderResizer.GetRenderData(
                    prRawData, rScaledArray, 0, rRawDataHeight);
            }

            return rScaledArray;
        }

        /// <summary>
        /// Used to update the backbuffer to the new range.
        /// </summary>
        private void RedrawBackBuffer(HistoryVisible prHistoryVisible,
                                    BottomScopeSonar prUsrScope,
                                    int prUserRange,                  // viewable
                                    int prUserOffset)                 // viewable
        {
            int rRawDataHeight;
            byte[] lRenderData;

            lock (myRedrawBackBufferLock)
            {
                double pingStart;
                double pingEnd;
                double pingDelta;

                double rScaledStart;
                double rScaledEnd;

                double userDelta;

                // Display height comes from the right-hand sonar even when the left scope is
                // redrawn.
                double rDisplayLength = this.usrScopeSonar.Height;
                lRenderData = new byte[(int) rDisplayLength];

                // Doubles are used so the range ratios below keep their fractions before being
                // cast to sample and pixel indices.
                double historyCount = prHistoryVisible.GetHistoryCount();
                double samplesPerPing = this._samplesPerDevicePing;



                double UserEnd      = prUserRange + prUserOffset;
                double UserStart    = prUserOffset;

                int rScaledWidth;
                rScaledWidth = prUsrScope.Width;
                // Only as many columns as there are stored pings are redrawn; for example, a
                // 400-pixel-wide scope with 250 pings in history redraws 250 columns.
                rScaledWidth = (rScaledWidth > historyCount) ? (int)(historyCount) : rScaledWidth;    
				
                // Used only for the direct path, where the whole ping maps onto the whole display.
                rRawDataHeight = (_controller.ModeOverscanOn) ? myScreenHeight : myScreenHeight * DEVICE_RANGE_FACTOR;			    

                for (int i = 0; i < rScaledWidth; i++)
                {
                    // Column i is filled from history index i, so HistoryVisible's ordering
                    // decides which side of the scope holds the newest ping.
                    SounderPing aPing = prHistoryVisible.FetchPing(i);

                    pingStart = aPing.SPRangeOffset;
                    pingEnd   = pingStart + aPing.SPRange;

                    // A ping recorded with overscan covers twice the user range, so it matches
                    // only when its range equals the doubled value.
                    int lRawDataHeight = (aPing.SPIsOverscanOn) 
                        ? prUserRange * DEVICE_RANGE_FACTOR : prUserRange;

                    // data is cosher contiguous so use it as is.
                    if ( (aPing.SPRange == lRawDataHeight) && 
                         (pingStart == UserStart) )
                    {
                        mySounderResizer.GetRenderData(aPing.SPPingData, lRenderData, 0, rRawDataHeight);
                    }
                    else
                    {
                        // move the points to the visible range
                        if (pingStart < UserStart)
                        {
                            rScaledStart = 0;
                            userDelta = (UserStart - pingStart) / (pingEnd - pingStart) * samplesPerPing;
                        }
                        else
                        {
                            // Worked case, starting inside the window: user window 0 to 100, ping
                            // window 20 to 70, display 600. Here rScaledStart = 20/100 × 600 =
                            // 120; with userDelta 0, rScaledEnd = 1536 and pingDelta = 70/100 ×
                            // 600 − 120 = 300, so all samples land in pixels 120 to 420.
                            rScaledStart = ((pingStart - UserStart) / (UserEnd - UserStart)) * rDisplayLength;
                            userDelta = 0;
                        }

                        // clip both ends
                        if (UserEnd < pingStart)
                        {
                            // The window ends before the ping starts, so there are no raw samples
                            // to take. A zero end makes the loop below skip this column.
                            rScaledEnd = 0;
                        }
                        else if (UserEnd > pingEnd)
                        {
                            rScaledEnd = samplesPerPing - (int) userDelta;
                        }
                        else
                        {
                            rScaledEnd = ((UserEnd - pingStart) / (pingEnd - pingStart)) * samplesPerPing - userDelta;
                        }

                        if (pingEnd < UserStart)
                        {
                            // The ping ends above the window, so it covers no display pixels. A
                            // zero length here also skips this column below.
                            pingDelta = 0;
                        }
                        else if (pingEnd > UserEnd)
                        {
                            pingDelta = rDisplayLength - (int) rScaledStart;
                        }
                        else
                        {
                            pingDelta = ((pingEnd - UserStart) / (UserEnd - UserStart)) * rDisplayLength - rScaledStart;
                            // Caps the span so scaled start plus length never passes the display
                            // bottom.
                            pingDelta = (pingDelta > (rDisplayLength -rScaledStart)) ? (rDisplayLength -rScaledStart) : pingDelta;
                        }

                        // data is fudged above so that contiguous returns true, but it's not, 
                        // if the start and end are not modified (ie 0) then the bitmap will have lots of 
                        // columns of 0 in them this affects auto gain. So if the width height turn out
                        // to be 0 don't modify the rendered image
                        if (rScaledEnd == 0 || pingDelta == 0)
                            continue;
                        // resampled and paginated
                        else
                            mySounderResizer.ScaleData(aPing.SPPingData, lRenderData,
                                (int)userDelta,         // Raw start  - moved to correct range / offset
                                (int)rScaledEnd,        // Raw end
                                (int)rScaledStart,      // Scaled start
                                (int)pingDelta);        // Scaled length
                    }

                    // Writes the column for every ping that is not skipped, including the direct
                    // path.
                    prUsrScope.UpdateBackBuffer(lRenderData, i);
                }

                // Counts completed redraws, both full and partly skipped.
                this.myRedrawBackBufferCount ++;
            }
        }

        /// <summary>
        /// Zero depth is shown as the no-depth dashes. Any other value is converted from
        /// centimetres by the controller and formatted with one decimal in the current culture; a
        /// converted 12.34, for example, becomes 12.3.
        /// </summary>
        private string GetDepthValue(int prDepth)
        {
            double dVal;
            string strVal;
            if (prDepth == 0)
            {
                strVal = DEPTH_VALUE_NO_DEPTH;
            }
            else 
            {
                dVal = _controller.CentimetersToCurrentUnits(prDepth);
                strVal = dVal.ToString("F1");								
            }
            return strVal;
        }

        /// Method returns true once after each timer tick
        private bool IsDepthReady()
        {
            // The flag is written by the timer thread and cleared here on the UI side. The first
            // check after a tick wins, and any later check in the same tick returns false.
            bool rIsDepthReady;
            if (myDisplayDepthValue)
            {
                myDisplayDepthValue = false;
                rIsDepthReady = true;
            }
            else
            {
                rIsDepthReady = false;
            }
            return rIsDepthReady;
        }

        /// <summary>
        /// Lists every thread of the current process with its total processor time in a message
        /// box.
        /// </summary>
        private void btnTest_Click(object sender, System.EventArgs e)
        {
            Process proc = Process.GetCurrentProcess();
            string strTest = "";

            ProcessThreadCollection Threads = proc.Threads;

            foreach (ProcessThread t in Threads)
            {
                strTest += string.Format("Thread ID {0} Total Time Used {1}\n", t.Id, t.TotalProcessorTime.ToString());
            }

            MessageBox.Show(strTest);
        }

        /// <summary>
        /// The published exception carries the prefix followed by the original message only; the
        /// original exception is not attached as its inner exception.
        /// </summary>
        private void PublishException(Exception e, string prMessage)
        {
            Exception pubEx = new Exception(prMessage + e.Message);
            ExceptionManager.Publish( pubEx );
        }

        #endregion

        #region Private methods - Demo/debug

        /// <summary>
        /// Calls to this method are compiled in only when DEBUG is defined; it fixes the screen
        /// size to 800 by 600.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        private void SetScreenDebug()
        {
            myScreenHeight = 600;
            myScreenWidth = 800;
        }
        #endregion

        #region On... methods (trap override base events)

        /// <summary>
        /// Passes the pane's cursor to all four scope controls as their default cursor.
        /// </summary>
        protected override void OnCursorChanged( System.EventArgs e )
        {
            base.OnCursorChanged( e );
            this.usrScopeA.DefaultCursor              =  this.Cursor;
            this.usrScopeSonar.DefaultCursor          =  this.Cursor;
            this.usrScopeALeft.DefaultCursor          =  this.Cursor;
            this.usrScopeSonarLeft.DefaultCursor      =  this.Cursor;
        }

        #endregion

        #region PaneBaseControl Methods

        protected override UIMode PaneMode
        {
            get
            {
                //  We want the menu to be switched to HANDHELD when Sounder is ON.
                return UIMode.Handheld;
            }
        }

        // used in configuring challenger when the sounder application opens
        protected override MenuIndicatorMode UseMenuIndicator()
        {
            return MenuIndicatorMode.Yes_Active;
        }

        #endregion

        #endregion

        #region Local classes

        /// <summary>
        /// Carries the offset to OnOffsetChangedEventHandler subscribers.
        /// </summary>
        public class OffsetChangedEventArgs : System.EventArgs
        {
            public readonly int offset;

            public OffsetChangedEventArgs(int offset)
            {
                this.offset = offset;
            }
        }

        /// <summary>
        /// Carries a vertical pixel position, as read-only data.
        /// </summary>
        public class DepthLineMovedEventArgs : System.EventArgs
        {
            public readonly int locationY;

            public DepthLineMovedEventArgs(int locationY)
            {
                this.locationY = locationY;
            }
        }

        #endregion
    }
}
