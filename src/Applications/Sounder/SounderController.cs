using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using Torrimex.Navsuite.Applications.Common;
using Torrimex.Toolkit.ExceptionManagement;
using Torrimex.Toolkit.LanguageTranslation;
using Torrimex.Navsuite.Common;
using Torrimex.Navsuite.Logging;
using Torrimex.Navsuite.SounderCommon;
using Torrimex.Navsuite.SounderSubscription;
using Torrimex.Navsuite.TraceLoggingFilters;
using Torrimex.Navsuite.UI;
using Torrimex.Navsuite.SounderSubscriptionUDP;
using Torrimex.Navsuite.Common.UI;
using ButtonState = Torrimex.Navsuite.Common.UI.ButtonState;
using DisplayModeOptions = Torrimex.Navsuite.Applications.Sounder.SounderCommon.DisplayModeOptions;
using ModeOptions = Torrimex.Navsuite.Applications.Sounder.SounderCommon.ModeOptions;
using FrequencyOptions = Torrimex.Navsuite.Applications.Sounder.SounderCommon.FrequencyOptions;
using AScopeOptions = Torrimex.Navsuite.Applications.Sounder.SounderCommon.AScopeOptions;
using DepthDisplayOptions = Torrimex.Navsuite.Applications.Sounder.SounderCommon.DepthDisplayOptions;
using FishFilterOptions = Torrimex.Navsuite.Applications.Sounder.SounderCommon.FishFilterOptions;
using ScrollSpeedOptions = Torrimex.Navsuite.Applications.Sounder.SounderCommon.ScrollSpeedOptions;
using ColorPaletteOptions = Torrimex.Navsuite.Applications.Sounder.SounderCommon.ColorPaletteOptions;
using OnOffOptions = Torrimex.Navsuite.Applications.Sounder.SounderCommon.OnOffOptions;

namespace Torrimex.Navsuite.Applications.Sounder
{
  /// <summary>
  /// Bound one-to-one to a SounderPaneForm: the constructor stores itself in the pane's _controller
  /// field, and every handler below reaches the scopes, panels and menu through that pane.
  /// </summary>
  public sealed class SounderController : ControllerBase
  {
    #region Static methods.
    /// <summary>
    /// Public static, so every controller instance writes state-change and scope trace messages
    /// through the same filter object.
    /// </summary>
    public static TraceLogFilter TraceLogFilter = TraceLogFilters.SounderController;
    #endregion

    #region  constants

    /// <summary>
    /// Fixed text given to both A-scopes as their DepthValue by SetInitialValues; nothing in this
    /// class replaces it later.
    /// </summary>
    private const string A_SCOPE_DUMMY_DEPTH = "7";
    /// <summary>
    /// Used when no AScopeWidth value is stored. The ratio is the share of the parent panel left to
    /// the sonar, so 70 leaves 30 percent for the A-scope, which is also the figure
    /// GetAScopeWidthString shows.
    /// </summary>
    private const int ASCOPE_RATIO_DEFAULT = 70;
    private const int BACK_BUFFER_FACTOR = 2;
    /// <summary>
    /// Sent to the left subscription as its Offset in place of a centimetre offset whenever the
    /// display mode is SonarBottom (see DoSounderSubscribeLeft, UpdateDisplayModeView and
    /// UpdateZoomRangeview).
    /// </summary>
    private const int BOTTOM_LOCK_MODE = -1;
    /// <summary>
    /// Fraction of the scope height at which the left depth line is drawn in bottom-lock mode.
    /// UpdateZoomScale also uses it to label 75 percent of the zoom range above the bottom and the
    /// remaining 25 percent below it.
    /// </summary>
    private const double BOTTOM_LOCK_RENDER_OFFSET = 0.75;
    /// <summary>
    /// Ranges, shifts and depths are held in centimetres; they are divided by this before AutoRange
    /// converts metres into the current display units.
    /// </summary>
    private const float CENT_PER_METER = 100.0f;
    /// <summary>
    /// Splitter position, in percent, used when no splScopesRight or splScopesLeft value is stored.
    /// CalculateScopeWidth turns 75 into an A-scope 25 percent as wide as its parent.
    /// </summary>
    private const int DEFAULT_LEFT_PERCENTAGE = 75;
    /// <summary>
    /// Pixel thickness of the depth line. OnDepthLineMoved subtracts it from mouse positions, and
    /// MoveDepthLine and its preserve value add it back so the line ends up where it started.
    /// </summary>
    private const int DEPTH_LINE_WIDTH = 3;
    /// <summary>
    /// Default depth line position as a percentage of scope height; it is also the fallback when
    /// the stored ratio is negative.
    /// </summary>
    private const int DEPTH_LINE_Y_INITIAL = 50;
    /// <summary>
    /// Shown as the sonar depth value while the subscription is not Active and the scroll speed
    /// button is on Pause.
    /// </summary>
    private const string DEPTH_VALUE_NO_DEPTH = "---.-";
    /// <summary>
    /// The device is asked for this multiple of the user range (overscan), and device ranges are
    /// divided by it on the way back while overscan is on.
    /// </summary>
    private const int DEVICE_RANGE_FACTOR = 2;
    private const string FISH_ALARM_MESSAGE = "FISH ALARM";
    /// <summary>
    /// Default 50 kHz gain when sldGain50 is not stored.
    /// </summary>
    private const int GAIN_DEFAULT_50 = 13;
    /// <summary>
    /// Default 200 kHz gain; SetInitialValues also uses it as the default for the mixed-frequency
    /// gain.
    /// </summary>
    private const int GAIN_DEFAULT_200 = 14;
    /// <summary>
    /// Sentinel held by the *Preserve fields while no up/down edit is in progress. The first change
    /// of an edit stores the old value, Cancel restores it only when it is not this sentinel, and
    /// OK or Cancel resets the field to it.
    /// </summary>
    private const int GUI_CONTROL_NULL = -1;
    /// <summary>
    /// Child index of the Off entry on the on/off menu buttons (auto range, depth line).
    /// </summary>
    private const int ON_OFF_BUTTON_OFF = 1;
    /// <summary>
    /// Child index of the On entry; SetRangeShiftCancelClick compares the preserved auto range
    /// index against it.
    /// </summary>
    private const int ON_OFF_BUTTON_ON = 0;
    /// <summary>
    /// Auto range factor while overscan is on, passed to CheckAutoRange because the device then
    /// pings twice the user range.
    /// </summary>
    private const double OVERSCAN_ON_FACTOR = 0.5;
    private const double OVERSCAN_OFF_FACTOR = 1.0;
    /// <summary>
    /// User ranges above this value (in centimetres) are sent to the device unchanged and switch
    /// overscan off; 60000 itself still doubles to 120000, while 60001 stays 60001.
    /// </summary>
    private const int OVERSCAN_THRESHOLD = 60000;
    /// <summary>
    /// Lowest split or A-scope ratio; the same value serves as the step of 10 in GetNewSplitRatio
    /// and RoundToDecade and as the divisor for zoom shift steps.
    /// </summary>
    private const int SPLIT_RATIO_LOWER_LIMIT = 10;
    /// <summary>
    /// Highest split or A-scope ratio; GetNewSplitRatio and RoundToDecade clamp to it.
    /// </summary>
    private const int SPLIT_RATIO_UPPER_LIMIT = 90;
    /// <summary>
    /// Threshold written to all three threshold fields when the mode becomes AutoUnderway.
    /// </summary>
    private const int THRESHOLD_AUTO_CRUISING = 0;
    /// <summary>
    /// Threshold written to all three threshold fields when the mode becomes AutoFishing.
    /// </summary>
    private const int THRESHOLD_AUTO_FISHING = 0;

    /// <summary>
    /// Split ratio used by every display mode without its own stored ratio, and returned by
    /// GetCurrentSplitRatio in Standard mode.
    /// </summary>
    private const int SPLIT_RATIO_DEFAULT = 50;

    #endregion constants

    #region  fields

    /// <summary>
    /// Serialises writes to the application's string properties inside BagIt.
    /// </summary>
    private object myBagLock = new object();
    /// <summary>
    /// Cleared by RefreshViewState while it replays saved state onto the view, so those updates do
    /// not write the same values straight back.
    /// </summary>
    private bool myBagEnabled = true;
    /// <summary>
    /// Percentage of the right and left scope panels left to the sonar; the A-scope gets the rest.
    /// The initial 20 is replaced by SetInitialValues.
    /// </summary>
    private int myAScopeRatio = 20;    
    /// <summary>
    /// Lets SetDepthLineVisibility place the line at mid-height the first time it is switched on.
    /// </summary>
    private bool myDepthLineHasNeverBeenDisplayed = true;
    /// <summary>
    /// Set only by GetDeviceRangeFromUserRange; GetUserRangeFromDeviceRange relies on it, so a
    /// device range is converted back with whatever overscan choice the last forward conversion
    /// made.
    /// </summary>
    private bool myModeOverscanOn = true;
    /// <summary>
    /// True until the first CreateSubscriptions finishes; RecycleSubscriptions and the left split
    /// resize do nothing while it is set.
    /// </summary>
    private bool myStartUp = true;
    /// <summary>
    /// Depth in centimetres at which the zoom window starts.
    /// </summary>
    private int myZoomShift = 1500;
    /// <summary>
    /// Height of the zoom window in centimetres; the left subscription is asked for twice this
    /// value in zoom and bottom modes.
    /// </summary>
    private int myZoomRange = 1000;
    /// <summary>
    /// Current user range in centimetres; zoom shift steps, cursor depth and the zoom indication
    /// are all scaled by it.
    /// </summary>
    private int myRange = 3200;
    /// <summary>
    /// Splitter width remembered when the A-scope is turned off and put back when it is turned on
    /// again.
    /// </summary>
    private int myWidthAScopeSplitter = 4;
    /// <summary>
    /// Split ratios are kept separately for zoom, bottom and 50/200 modes and each is saved under
    /// its own key by SetCurrentSplitRatio.
    /// </summary>
    private int mySplitRatioZoom = SPLIT_RATIO_DEFAULT;
    private int mySplitRatioBottom = SPLIT_RATIO_DEFAULT;
    private int mySplitRatio50200 = SPLIT_RATIO_DEFAULT;
    /// <summary>
    /// Main range state: Range in centimetres, RangeCurrentUnits as shown, and RangeUnitsDisplay as
    /// the unit label.
    /// </summary>
    private RangeSounder myRangeSounder = new RangeSounder();
    /// <summary>
    /// Range shift state; its Range is the shallowest depth shown, in centimetres, and is added to
    /// every depth computed from a screen position.
    /// </summary>
    private RangeSounder myRangeSounderShift = new RangeSounder();
    /// <summary>
    /// Last subscribe error text. GetSubscriptionState returns it once while no main subscription
    /// exists and then clears it.
    /// </summary>
    private string mySubscriptionStatus = "Initial";
    private SounderCommon.FishFilterOptions myFishFilter = SounderCommon.FishFilterOptions.Medium;
    /// <summary>
    /// Current gain mode; UpdateModeView turns it into auto gain, auto range and threshold settings
    /// on the scopes.
    /// </summary>
    private SounderCommon.ModeOptions myMode = SounderCommon.ModeOptions.AutoUnderway;
    /// <summary>
    /// Mode in force when a manual slider edit began, restored by RestoreMode when that edit is
    /// cancelled.
    /// </summary>
    private SounderCommon.ModeOptions myModePreserve = SounderCommon.ModeOptions.AutoUnderway;
    private SounderCommon.AScopeOptions myAScopeMode = SounderCommon.AScopeOptions.Advanced;
    private SounderCommon.DepthDisplayOptions myDepthDisplayMode = SounderCommon.DepthDisplayOptions.Large;

    private SounderCommon.DisplayModeOptions myDisplayMode = SounderCommon.DisplayModeOptions.Standard;
    private bool myFishIconsOn = false;
    /// <summary>
    /// Main subscription feeding the right-hand scopes through _pane.SounderPingDataHandler.
    /// </summary>
    private ISounderPingSubscription mySubscription;
    /// <summary>
    /// Left subscription feeding the left-hand scopes through _pane.SounderPingDataHandlerLeft; its
    /// range and offset depend on the display mode.
    /// </summary>
    private ISounderPingSubscription mySubscriptionLeft;
    private SounderCommon.FrequencyOptions myFrequency = SounderCommon.FrequencyOptions.KHz200;
    private bool myDepthLineVisible = false;
    private bool myFishAlarmOn;
    private int myColorPalette;
    /// <summary>
    /// Created by HookUpEvents and disposed by Stop; while it exists it calls OnTimerEvent every
    /// two seconds.
    /// </summary>
    private System.Windows.Forms.Timer myTimer;
    /// <summary>
    /// Last mouse Y given to GetCursorDepth, so a range change can recompute the cursor depth
    /// without a new mouse event.
    /// </summary>
    private int myCursorY;
    /// <summary>
    /// Depth under the depth line, in centimetres, including the range shift; SetDepthLine uses it
    /// to place the line after a range change.
    /// </summary>
    private int myDepth;

    private int myGain200;
    private int myGain50;
    private int myGainMixed;
    /// <summary>
    /// Y position of the depth line in pixels, used by UpdateZoomRangeview to recompute the zoom
    /// offset.
    /// </summary>
    private int myLocationY;
    /// <summary>
    /// Auto range button index captured when a range shift edit starts, so cancelling can put auto
    /// range back the way it was.
    /// </summary>
    private int myAutoRangeStatePreserve;
    /// <summary>
    /// Slider value captured by ManualSettingButtonClick and restored by the gain and threshold
    /// Cancel handlers; it starts at -1 and keeps its last value if the button text does not parse
    /// as a number.
    /// </summary>
    private int mySliderPreserve = -1;
    /// <summary>
    /// Each of these *Preserve fields holds the value from before an up/down edit, or
    /// GUI_CONTROL_NULL while no edit is open.
    /// </summary>
    private int myAScopeRatioPreserve = -1;
    private int myRangePreserve = -1;
    private int mySplitRatioPreserve = -1;
    /// <summary>
    /// Displayed range value captured together with myRangePreserve, so a cancelled manual range
    /// edit restores both the centimetre range and the shown number.
    /// </summary>
    private int myRangeDisplayPreserve = -1;
    private int myRangeShiftPreserve = -1;
    private int myThreshold200;
    private int myThreshold50;
    private int myThresholdMixed;
    private int myZoomRangePreserve = -1;
    private int myZoomShiftPreserve = -1;
    /// <summary>
    /// Stores the depth line Y plus DEPTH_LINE_WIDTH, because the cancel path runs the value
    /// through OnDepthLineMoved, which subtracts that width again.
    /// </summary>
    private int myMoveDepthLinePreserve = -1;

    /// <summary>
    /// Set as the constructor's last step; SetModeState ignores mode changes until then.
    /// </summary>
    private bool myConstructionComplete = false;

    /// <summary>
    /// Auto range state mirrored into _pane.IsRangeAuto and the auto range button by
    /// AutoRangeEnable and AutoRangeDisable.
    /// </summary>
    private bool myIsAutoRange;

    private AutoRange myAutoRange;

    private EventMediatorListener myEventMediatorListener;
    
    /// <summary>
    /// Maps "Colour|Brightness" keys to palette numbers 1 to 12; filled by InitialisePaletteColors
    /// before any palette lookup.
    /// </summary>
    private SortedList _paletteColors;
    private ISounderDevice _SounderDevice;
    private SounderPaneForm _pane;
    private SounderApplication _app;
    /// <summary>
    /// Makes Dispose run its body only once.
    /// </summary>
    private bool _Disposed;
    
    /// <summary>
    /// Guard that makes OnTimerEvent return at once if a tick arrives while an earlier one is still
    /// running.
    /// </summary>
    private bool myTimerBusy = false;
    #endregion fields

    #region  constructor
    /// <summary>
    /// The order of the steps matters. AutoRange must exist before SetInitialValues, which converts
    /// centimetres through it. The mediator listener must exist before HookUpSounderEvents
    /// subscribes to it, and HandleUnitsChange must run before CreateSubscriptions.
    /// </summary>
    public SounderController(SounderPaneForm View, SounderApplication Model)
    {
      _pane = View;
      _pane._controller = this;
      _app = Model;

      // The device is the shared SubscriptionManager instance; its two events both tear down the
      // subscriptions through ClearSubscriptions.
      _SounderDevice = SounderSubscriptionUDP.SubscriptionManager.Instance;
      _SounderDevice.FatalSocketException += new EventHandler(_SounderDevice_FatalSocketException);
      _SounderDevice.ServiceStateChanged += new EventHandler(_SounderDevice_ServiceStateChanged);

      myAutoRange = new AutoRange();
      myEventMediatorListener = new EventMediatorListener();

      // Reads stored values into fields and pane controls; the pane's controls must already exist.
      SetInitialValues();
      HookUpSounderEvents();
      // If the application has no device yet this only assigns the shared instance; otherwise it
      // creates the subscriptions, and the CreateSubscriptions call that follows then finds them
      // present and Active and adds nothing.
      DoFindSounder();
      // The units are settled first, so the subscriptions ask the unit for the range the ruler shows.
      HandleUnitsChange();
      CreateSubscriptions();

      // From here on SetModeState accepts mode changes.
      myConstructionComplete = true;

    }
    #endregion

    #region device connection handlers

    /// <summary>
    /// Drops both subscriptions after a fatal socket error; in this class they are recreated only
    /// by CreateSubscriptions, which is called from the constructor and DoFindSounder.
    /// </summary>
    void _SounderDevice_FatalSocketException(object sender, EventArgs e)
    {
      ClearSubscriptions();
    }

    /// <summary>
    /// Any change in the service state drops both subscriptions in the same way as a socket
    /// failure.
    /// </summary>
    void _SounderDevice_ServiceStateChanged(object sender, EventArgs e)
    {
        ClearSubscriptions();
    }

    #endregion

    #region  properties

    /// <summary>
    /// True once Dispose(bool) has run.
    /// </summary>
    public bool Disposed
    {
      get { return _Disposed; }
    }

    /// <summary>
    /// Reflects the last GetDeviceRangeFromUserRange call: true when the device range was doubled,
    /// false above OVERSCAN_THRESHOLD.
    /// </summary>
    public bool ModeOverscanOn
    {
      get { return myModeOverscanOn; }
    }
    #endregion properties

    /// <summary>
    /// Runs once only. The timer is stopped first so no tick polls a subscription being torn down.
    /// Pane and mediator events are unhooked before the listener is disposed, because
    /// UnhookSounderEvents uses that listener. The subscriptions are cleared last.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (_Disposed)
            return;     

        _Disposed = true;

        Stop();

        // Removing a newly created delegate works because delegates for the same method and target
        // compare equal.
        _SounderDevice.FatalSocketException -= new EventHandler(_SounderDevice_FatalSocketException);
        _SounderDevice.ServiceStateChanged -= new EventHandler(_SounderDevice_ServiceStateChanged);

        UnhookSounderEvents();

        myEventMediatorListener.Dispose();
        myEventMediatorListener = null;

        ClearSubscriptions();

        myAutoRange = null;
    }

    #region ( sub handlers.)
    /// <summary>
    /// Operations that need to be performed when the units changes.
    /// </summary>
    void HandleUnitsChange()
    {
      // Runs only when the stored unit label differs from AutoRange's current one. The range is
      // then stepped in the new units and copied into the main range state, the range ruler, the
      // info bar and the sonar's depth units.
      if (myRangeSounder.RangeUnitsDisplay != myAutoRange.GetUnitDisplayString())
      {
        // Stepping up with both flags true yields a range that is valid in the new units; all
        // three RangeSounder fields come from this one result.
        RangeSounder lrRangeSounder = myAutoRange.GetRangeSteppedNormal(myRangeSounder.Range, true, true);

        // set the value on the main range array
        myRangeSounder.Range = lrRangeSounder.Range;
        myRangeSounder.RangeCurrentUnits = lrRangeSounder.RangeCurrentUnits;
        myRangeSounder.RangeUnitsDisplay = lrRangeSounder.RangeUnitsDisplay;
        myRange = lrRangeSounder.Range;

        // save the range in BAG for next time
        BagIt("rangeUnitsDisplay", lrRangeSounder.RangeUnitsDisplay);

        // set the value on the range control
        _pane.usrRange.Range = lrRangeSounder.Range;
        _pane.usrRange.RangeCurrentUnits = lrRangeSounder.RangeCurrentUnits;
        _pane.usrBarInfo.Units = lrRangeSounder.RangeUnitsDisplay;

        // update the depth units on the controls that digsplay depths
        _pane.usrScopeSonar.DepthUnits = lrRangeSounder.RangeUnitsDisplay;
      }
    }

    /// <summary>
    /// The pane, the four scopes and the mediator listener all report to this controller. Both
    /// right and left scopes share the depth handlers, while mouse moves and gain changes have
    /// separate left-hand handlers.
    /// </summary>
    private void HookUpSounderEvents()
    {
      // pane events
      _pane.OnResizeEvent += OnResizeEventHandler;
      _pane.OnSplitterEvent += OnSplitterEventHandler;
      _pane.OnOffsetChangedEventHandler += this.OnOffsetChanged;
      _pane.OnAutoRangeEventHandler += this.OnAutoRange;
      _pane.OnDeviceRangeChangedEventHandler += this.OnDeviceRangeChanged;
      // usrScopeSonar events
      _pane.usrScopeSonar.OnGainChangedEventHandler += this.OnAutoGain;
      _pane.usrScopeSonarLeft.OnGainChangedEventHandler += this.OnAutoGainLeft;
      _pane.usrScopeSonar.OnThresholdChangedEventHandler += this.OnAutoThreshold;
      _pane.usrScopeSonarLeft.OnThresholdChangedEventHandler += this.OnAutoThresholdLeft;
      // drag events
      _pane.usrScopeA.OnDepthNewEventHandler += this.OnDepthNew;
      _pane.usrScopeALeft.OnDepthNewEventHandler += this.OnDepthNew;
      _pane.usrScopeSonar.OnDepthNewEventHandler += this.OnDepthNew;
      _pane.usrScopeSonarLeft.OnDepthNewEventHandler += this.OnDepthNew;
      _pane.usrScopeA.OnDepthLineMovedEventHandler += this.OnDepthLineMoved;
      _pane.usrScopeALeft.OnDepthLineMovedEventHandler += this.OnDepthLineMoved;
      _pane.usrScopeSonar.OnDepthLineMovedEventHandler += this.OnDepthLineMoved;
      _pane.usrScopeSonarLeft.OnDepthLineMovedEventHandler += this.OnDepthLineMoved;
      // mouse events
      _pane.usrScopeA.OnMouseMovedEventHandler += this.OnMouseMoved;
      _pane.usrScopeALeft.OnMouseMovedEventHandler += this.OnMouseMovedLeft;
      _pane.usrScopeSonar.OnMouseMovedEventHandler += this.OnMouseMoved;
      _pane.usrScopeSonarLeft.OnMouseMovedEventHandler += this.OnMouseMovedLeft;
      _pane.usrScopeSonar.OnSonarResizedEventHandler += this.OnSonarResized;
      _pane.usrScopeSonarLeft.OnSonarResizedEventHandler += this.OnSonarResized;
      // trace/eception events.
      _pane.usrScopeA.OnExceptionMessageEventHandler += new BottomScope.ExceptionMessageDelegate(usrScopeA_OnExceptionMessageEventHandler);
      _pane.usrScopeALeft.OnExceptionMessageEventHandler += new BottomScope.ExceptionMessageDelegate(usrScopeALeft_OnExceptionMessageEventHandler);
      _pane.usrScopeSonar.OnExceptionMessageEventHandler += new BottomScope.ExceptionMessageDelegate(usrScopeSonar_OnExceptionMessageEventHandler);
      _pane.usrScopeSonarLeft.OnExceptionMessageEventHandler += new BottomScope.ExceptionMessageDelegate(usrScopeSonarLeft_OnExceptionMessageEventHandler);
      _pane.usrScopeA.OnTraceMessageEventHandler += new BottomScope.TraceMessageDelegate(usrScopeA_OnTraceMessageEventHandler);
      _pane.usrScopeALeft.OnTraceMessageEventHandler += new BottomScope.TraceMessageDelegate(usrScopeALeft_OnTraceMessageEventHandler);
      _pane.usrScopeSonar.OnTraceMessageEventHandler += new BottomScope.TraceMessageDelegate(usrScopeSonar_OnTraceMessageEventHandler);
      _pane.usrScopeSonarLeft.OnTraceMessageEventHandler += new BottomScope.TraceMessageDelegate(usrScopeSonarLeft_OnTraceMessageEventHandler);
      // global event.
      myEventMediatorListener.OnSystemLanguageChangedEventHandler += OnSystemLanguageChanged;
      myEventMediatorListener.OnDepthUnitsChangedEventHandler += OnDepthUnitsChanged;
      myEventMediatorListener.OnNoiseFilterChangedEventHandler += OnNoiseFilterChanged;
      myEventMediatorListener.OnPulsePowerChangedEventHandler += OnPulsePowerChanged;

    }

    /// <summary>
    /// Counterpart of HookUpSounderEvents, called from Dispose; it removes the same pane and scope
    /// handlers and the listener's units, noise filter and pulse power handlers.
    /// </summary>
    private void UnhookSounderEvents()
    {
      // pane events
      _pane.OnResizeEvent -= OnResizeEventHandler;
      _pane.OnSplitterEvent -= OnSplitterEventHandler;
      _pane.OnOffsetChangedEventHandler -= this.OnOffsetChanged;
      _pane.OnAutoRangeEventHandler -= this.OnAutoRange;
      _pane.OnDeviceRangeChangedEventHandler -= this.OnDeviceRangeChanged;

      // usrScopeSonar events
      _pane.usrScopeSonar.OnGainChangedEventHandler -= this.OnAutoGain;
      _pane.usrScopeSonarLeft.OnGainChangedEventHandler -= this.OnAutoGainLeft;
      _pane.usrScopeSonar.OnThresholdChangedEventHandler -= this.OnAutoThreshold;
      _pane.usrScopeSonarLeft.OnThresholdChangedEventHandler -= this.OnAutoThresholdLeft;
      // drag events
      _pane.usrScopeA.OnDepthNewEventHandler -= this.OnDepthNew;
      _pane.usrScopeALeft.OnDepthNewEventHandler -= this.OnDepthNew;
      _pane.usrScopeSonar.OnDepthNewEventHandler -= this.OnDepthNew;
      _pane.usrScopeSonarLeft.OnDepthNewEventHandler -= this.OnDepthNew;
      _pane.usrScopeA.OnDepthLineMovedEventHandler -= this.OnDepthLineMoved;
      _pane.usrScopeALeft.OnDepthLineMovedEventHandler -= this.OnDepthLineMoved;
      _pane.usrScopeSonar.OnDepthLineMovedEventHandler -= this.OnDepthLineMoved;
      _pane.usrScopeSonarLeft.OnDepthLineMovedEventHandler -= this.OnDepthLineMoved;
      // mouse events
      _pane.usrScopeA.OnMouseMovedEventHandler -= this.OnMouseMoved;
      _pane.usrScopeALeft.OnMouseMovedEventHandler -= this.OnMouseMovedLeft;
      _pane.usrScopeSonar.OnMouseMovedEventHandler -= this.OnMouseMoved;
      _pane.usrScopeSonarLeft.OnMouseMovedEventHandler -= this.OnMouseMovedLeft;
      _pane.usrScopeSonar.OnSonarResizedEventHandler -= this.OnSonarResized;
      _pane.usrScopeSonarLeft.OnSonarResizedEventHandler -= this.OnSonarResized;
      // trace/eception events.
      _pane.usrScopeA.OnExceptionMessageEventHandler -= new BottomScope.ExceptionMessageDelegate(usrScopeA_OnExceptionMessageEventHandler);
      _pane.usrScopeALeft.OnExceptionMessageEventHandler -= new BottomScope.ExceptionMessageDelegate(usrScopeALeft_OnExceptionMessageEventHandler);
      _pane.usrScopeSonar.OnExceptionMessageEventHandler -= new BottomScope.ExceptionMessageDelegate(usrScopeSonar_OnExceptionMessageEventHandler);
      _pane.usrScopeSonarLeft.OnExceptionMessageEventHandler -= new BottomScope.ExceptionMessageDelegate(usrScopeSonarLeft_OnExceptionMessageEventHandler);
      _pane.usrScopeA.OnTraceMessageEventHandler -= new BottomScope.TraceMessageDelegate(usrScopeA_OnTraceMessageEventHandler);
      _pane.usrScopeALeft.OnTraceMessageEventHandler -= new BottomScope.TraceMessageDelegate(usrScopeALeft_OnTraceMessageEventHandler);
      _pane.usrScopeSonar.OnTraceMessageEventHandler -= new BottomScope.TraceMessageDelegate(usrScopeSonar_OnTraceMessageEventHandler);
      _pane.usrScopeSonarLeft.OnTraceMessageEventHandler -= new BottomScope.TraceMessageDelegate(usrScopeSonarLeft_OnTraceMessageEventHandler);
      // global event.
      myEventMediatorListener.OnDepthUnitsChangedEventHandler -= OnDepthUnitsChanged;
      myEventMediatorListener.OnNoiseFilterChangedEventHandler -= OnNoiseFilterChanged;
      myEventMediatorListener.OnPulsePowerChangedEventHandler -= OnPulsePowerChanged;
    }

    private void SetInitialValues()
    {
      // depth line Y
      string lrDepthLineY = _app.GetStringProperty("DepthLineY");
      // With no saved position the depth line starts halfway down the scope panel, for example 150
      // for a 300-pixel panel.
      int liDepthLineY = lrDepthLineY == "" ? _pane.pnlScopes.Height/2 : Convert.ToInt32(lrDepthLineY);
      myLocationY = liDepthLineY;

      // range
      string lrRange = _app.GetStringProperty("range");
      // The default range is 2000 centimetres; the value goes to the pane, the range ruler and the
      // main RangeSounder so all three agree.
      myRange = lrRange == "" ? 2000 : Convert.ToInt32(lrRange);
      _pane.Range = myRange;
      _pane.usrRange.Range = myRange;
      myRangeSounder.Range = myRange;

      // range shift
      string lrShift = _app.GetStringProperty("rangeShift");
      // The shift is kept both in centimetres and in display units; the conversion needs
      // myAutoRange, which is why the constructor creates it first.
      int liRangeShift = lrShift == string.Empty ? 0 : Convert.ToInt32(lrShift);
      _pane.usrRange.RangeShift = liRangeShift;
      myRangeSounderShift.Range = liRangeShift;
      myRangeSounderShift.RangeCurrentUnits = CentimetersToCurrentUnitsInt(liRangeShift);

      string lrRangeDisplay = _app.GetStringProperty("rangeDisplay");
      // With no stored displayed range the ruler shows 20 units.
      myRangeSounder.RangeCurrentUnits = lrRangeDisplay == "" ? 20 : Convert.ToInt32(lrRangeDisplay);
      _pane.usrRange.RangeCurrentUnits = myRangeSounder.RangeCurrentUnits;

      string lrRangeUnitsDisplay = _app.GetStringProperty("rangeUnitsDisplay");
      myRangeSounder.RangeUnitsDisplay = lrRangeUnitsDisplay;
      _pane.usrBarInfo.Units = myRangeSounder.RangeUnitsDisplay;

      // update the depth units on the controls that digsplay depths
      _pane.usrScopeSonar.DepthUnits = myRangeSounder.RangeUnitsDisplay;

      // selRangeAuto
      _pane.IsRangeAuto = _app.GetStringProperty("selRangeAuto") == OnOffOptions.On.ToString();

      // The field follows the pane's flag, which comes from the saved selRangeAuto text matching
      // On.
      myIsAutoRange = _pane.IsRangeAuto;
      
      // depthline Y
      _pane.usrScopeA.DepthLineY = liDepthLineY;
      _pane.usrScopeSonar.DepthLineY = liDepthLineY;
      _pane.usrScopeSonar.Range = _pane.usrRange.Range;

      // color palette
      string lrColorPalette = _app.GetStringProperty("ColorPalette");
      // Palette 7 is the default; InitialisePaletteColors maps it to "White|Bright".
      int liColorPalette = lrColorPalette == "" ? 7 : Convert.ToInt32(lrColorPalette);
      _pane.ApplyColorPalette(_app.FetchColorPalette(liColorPalette));

      // Gain200
      string lrBAGGain200 = _app.GetStringProperty("sldGain200");
      // Gains and thresholds are kept per frequency: 200 kHz, 50 kHz and mixed, each with its own
      // stored key.
      myGain200 = lrBAGGain200 == "" ? GAIN_DEFAULT_200 : Convert.ToInt32(lrBAGGain200);

      // Gain50
      string lrBAGGain50 = _app.GetStringProperty("sldGain50");
      myGain50 = lrBAGGain50 == "" ? GAIN_DEFAULT_50 : Convert.ToInt32(lrBAGGain50);

      // GainMixed
      string lrBAGGainMixed = _app.GetStringProperty("sldGainMixed");
      myGainMixed = lrBAGGainMixed == "" ? GAIN_DEFAULT_200 : Convert.ToInt32(lrBAGGainMixed);

      // Threshold200
      string lrBAGThreshold200 = _app.GetStringProperty("sldThreshold200");
      myThreshold200 = lrBAGThreshold200 == "" ? 0 : Convert.ToInt32(lrBAGThreshold200);

      // Threshold50
      string lrBAGThreshold50 = _app.GetStringProperty("sldThreshold50");
      myThreshold50 = lrBAGThreshold50 == "" ? 0 : Convert.ToInt32(lrBAGThreshold50);

      // ThresholdMixed
      string lrBAGThresholdMixed = _app.GetStringProperty("sldThresholdMixed");
      myThresholdMixed = lrBAGThresholdMixed == "" ? 0 : Convert.ToInt32(lrBAGThresholdMixed);

      // depth line visible
      string lrDepthLine = _app.GetStringProperty("selDepthLine") == "" ? "Off" : _app.GetStringProperty("selDepthLine");
      // Only the exact text On shows the line; an empty or any other stored value leaves it
      // hidden.
      bool depthLineVisible = lrDepthLine == "On";

      _pane.usrScopeA.ShowDepthLine = depthLineVisible;
      _pane.usrScopeALeft.ShowDepthLine = depthLineVisible;
      _pane.usrScopeSonar.ShowDepthLine = depthLineVisible;
      _pane.usrScopeSonarLeft.ShowDepthLine = depthLineVisible;

      // ZoomRange
      string lrZoomRange = _app.GetStringProperty("rangeZoom");
      myZoomRange = lrZoomRange == "" ? 1000 : Convert.ToInt32(lrZoomRange);

      // OffsetZoom
      string lrOffsetZoom = _app.GetStringProperty("offsetZoom");
      myZoomShift = lrOffsetZoom == "" ? 1500 : Convert.ToInt32(lrOffsetZoom);

      // Depth line location
      double ldDepthLineYRatio;

      string lrDepthLineYRatio = _app.GetStringProperty("DepthLineYRatio");
      // The stored ratio is a percentage of scope height, and a negative stored value falls back
      // to the 50 percent default.
      ldDepthLineYRatio = lrDepthLineYRatio == "" ? DEPTH_LINE_Y_INITIAL : Convert.ToDouble(lrDepthLineYRatio);
      if (ldDepthLineYRatio < 0)
      {
        ldDepthLineYRatio = DEPTH_LINE_Y_INITIAL;
      }
      // Depth under the line in centimetres: with a range of 2000 and ratio 50, myDepth becomes
      // 1000. The range shift is not added here, whereas OnDepthNew adds it.
      myDepth = (int)(_pane.usrRange.Range * (ldDepthLineYRatio / 100.0));

      // split Ratio Zoom
      string lrsplitRatioZoom = _app.GetStringProperty("splitRatioZoom");
      mySplitRatioZoom = lrsplitRatioZoom == "" ? SPLIT_RATIO_DEFAULT : Convert.ToInt32(lrsplitRatioZoom);

      // split Ratio Bottom
      string lrsplitRatioBottom = _app.GetStringProperty("splitRatioBottom");
      mySplitRatioBottom = lrsplitRatioBottom == "" ? SPLIT_RATIO_DEFAULT : Convert.ToInt32(lrsplitRatioBottom);

      // split Ratio 50/200
      string lrsplitRatio50200 = _app.GetStringProperty("splitRatio50200");
      mySplitRatio50200 = lrsplitRatio50200 == "" ? SPLIT_RATIO_DEFAULT : Convert.ToInt32(lrsplitRatio50200);

      // ascope Width
      string lrAScopeRatio = _app.GetStringProperty("AScopeWidth");
      // Stored AScopeWidth is the sonar's share, in percent, of the scope panels.
      myAScopeRatio = lrAScopeRatio == "" ? ASCOPE_RATIO_DEFAULT : Convert.ToInt32(lrAScopeRatio);

      // set up the A Scope default values.

      // no data
      string lrNoData  = LT.Get("No Sounder Data");
      _pane.usrScopeA.MessageNoData = lrNoData;
      _pane.usrScopeALeft.MessageNoData = lrNoData;
      _pane.usrScopeSonar.MessageNoData = lrNoData;
      _pane.usrScopeSonarLeft.MessageNoData = lrNoData;

      // send the paused text to usrScopeSonar for drawing.
      string messagePaused = LT.Get("Paused");
      _pane.usrScopeSonar.MessagePaused = messagePaused;
      _pane.usrScopeSonarLeft.MessagePaused = messagePaused;

      _pane.usrScopeA.DepthValue = A_SCOPE_DUMMY_DEPTH;
      _pane.usrScopeALeft.DepthValue = A_SCOPE_DUMMY_DEPTH;
    }

    /// <summary>
    /// Creates the polling timer only once; a second call while it exists does nothing, and Stop
    /// must dispose it before Start can create a new one.
    /// </summary>
    public override void HookUpEvents()
    {
      if (myTimer == null)
      {
        myTimer = new System.Windows.Forms.Timer();
        myTimer.Tick += OnTimerEvent;
        // Two-second interval between subscription state checks.
        myTimer.Interval = 2000;
        myTimer.Start();
      }
    }

    /// <summary>
    /// Start and Stop pair with Dispose, which calls Stop before anything else.
    /// </summary>
    public void Start()
    {
      HookUpEvents();
    }

    public void Stop()
    {
      if (myTimer != null)
      {
        myTimer.Dispose();
        myTimer = null;
      }
    }
    #endregion ( sub handlers.)

    #region ( user control event handlers.)
    /// <summary>
    /// The scope's mixed flag takes priority over the frequency. Otherwise a 200 kHz report updates
    /// the 200 kHz gain and a 50 kHz report the 50 kHz gain, and any other frequency value is
    /// ignored.
    /// </summary>
    void OnAutoGain(object sender, BottomScope.GainChangedEventArgs args)
    {
      SounderPingFrequencys liSounderPingFrequency = (SounderPingFrequencys)args.frequency;
      if (args.isMixedFrequency)
      {
        AutoChangeGainMixed(args.gain);
      }
      else
      {
        if (liSounderPingFrequency == SounderPingFrequencys._200_Khz)
        {
          AutoChangeGain200(args.gain);
        }
        else if (liSounderPingFrequency == SounderPingFrequencys._50_Khz)
        {
          AutoChangeGain50(args.gain);
        }
      }
    }

    /// <summary>
    /// Left-hand gain changes go through the same handler, so they update the same per-frequency
    /// gain fields as the right-hand scopes.
    /// </summary>
    void OnAutoGainLeft(object sender, BottomScope.GainChangedEventArgs args)
    {
      OnAutoGain(sender, args);
    }

    /// <summary>
    /// Any non-mixed frequency other than 200 kHz is treated as 50 kHz here, unlike OnAutoGain.
    /// </summary>
    void OnAutoThreshold(object sender, BottomScope.ThresholdChangedEventArgs args)
    {
      SounderPingFrequencys liSounderPingFrequency = (SounderPingFrequencys)args.frequency;
      if (args.isMixedFrequency)
      {
        AutoChangeThresholdMixed(args.threshold);
      }
      else
      {
        if (liSounderPingFrequency == SounderPingFrequencys._200_Khz)
        {
          AutoChangeThreshold200(args.threshold);
        }
        else
        {
          AutoChangeThreshold50(args.threshold);
        }
      }
    }

    void OnAutoThresholdLeft(object sender, BottomScope.ThresholdChangedEventArgs args)
    {
    }

    /// <summary>
    /// Runs on pane auto range events. The factor matches the device range to the user range: 0.5
    /// while overscan doubles the device range, 1.0 otherwise.
    /// </summary>
    void OnAutoRange(object sender, SounderPingEventArgs args)
    {
      // Read from ModeOverscanOn, so it reflects the last range sent to the device.
      double ldFactor = ModeOverscanOn ? OVERSCAN_ON_FACTOR : OVERSCAN_OFF_FACTOR;

      // this function may or may not change the global Range currently
      if (myAutoRange.CheckAutoRange(args, myRangeSounder, ldFactor))
      {
        // now suspend the summation when we hit zero.
        _pane._PDARight.SuspendAccumulator();

        // Runs only when CheckAutoRange reports a change; UpdateRange then sends it to the device,
        // and OnDeviceRangeChanged later resumes the accumulator suspended just above.
        UpdateRange(myRangeSounder);
      }
    }

    /// <summary>
    /// Sends the main range to the device and updates the cursor depth, unit labels and zoom window
    /// to match. It stops early when there is no main subscription, so nothing is saved then.
    /// </summary>
    private void UpdateRange(RangeSounder prRangeSounder)
    {
      // Computed before the null check, so even without a subscription this call still updates
      // myModeOverscanOn.
      int liRange = GetDeviceRangeFromUserRange(prRangeSounder.Range);

      // do not proceed if no subscription exists
      if (mySubscription == null)
      { 
        return;
      }

      mySubscription.Range = liRange;
      mySubscription.UpdateSubscription();

      // The left subscription follows the main range only in Standard and SplitScreen modes; in
      // zoom and bottom modes it keeps its own zoom range.
      if (myDisplayMode == DisplayModeOptions.Standard ||
          myDisplayMode == DisplayModeOptions.SplitScreen)
      {
          if (mySubscriptionLeft != null)
          {
              mySubscriptionLeft.Range = liRange;
              mySubscriptionLeft.UpdateSubscription();
          }
      }

      // myRange changes only after the subscriptions were updated, and the cursor depth and zoom
      // synchronisation below use the new value.
      myRange = prRangeSounder.Range;

      // save it to BAG.
      BagIt("rangeDisplay", prRangeSounder.RangeCurrentUnits.ToString());
      // The range is saved with the invariant culture, so SetInitialValues can read it back with
      // Convert.ToInt32.
      BagIt("range", prRangeSounder.Range.ToString(CultureInfo.InvariantCulture));

      // calcualte the depth ratio
      _pane.usrBarInfo.CursorDepth = GetCursorDepth(myCursorY);

      if (_pane.usrBarInfo.Units != prRangeSounder.RangeUnitsDisplay)
      {
        // change the units display on the range bar.
        _pane.usrBarInfo.Units = prRangeSounder.RangeUnitsDisplay;
        // NULL figure will be drawn when depth = 0
        _pane.usrScopeSonar.DepthUnits = myRangeSounder.RangeUnitsDisplay;
      }

      // are we syncronizing the range zoom?
      SyncZoomRangeWithMainRange();
    }

    /// <summary>
    /// Handles the device's confirmation of a new range: resumes the accumulator, converts the
    /// device range back, and redraws the range ruler, sonar back buffers, depth line and zoom
    /// indication.
    /// </summary>
    private void OnDeviceRangeChanged(object sender, SounderPingEventArgs args)
    {
      _pane._PDARight.ResumeAccumulator();

      // With overscan on, a device range of 4000 becomes a user range of 2000; with overscan off
      // it is used as it stands.
      int liNewRange = GetUserRangeFromDeviceRange(args.Range);
      _pane.usrRange.Range = liNewRange;
      if(_pane.usrRange.RangeCurrentUnits != myRangeSounder.RangeCurrentUnits)
      {
        _pane.usrRange.RangeCurrentUnits = myRangeSounder.RangeCurrentUnits;
      }

      // update the sonar and back buffer scopes with the new settings
      _pane.usrScopeSonar.Range = liNewRange;
      // A flag for the pane to rebuild the back buffer with the new range; the left buffer is
      // rebuilt only in SplitScreen, where the left sonar shows the full range too.
      _pane._doRedrawBackBuffer = true;

      if (myDisplayMode == DisplayModeOptions.SplitScreen)
      {
        _pane.usrScopeSonarLeft.Range = liNewRange;
        _pane._doRedrawBackBufferLeft = true;
      }

      // Repositions the line so it stays on the same depth, or on the zoom centre in zoom mode.
      SetDepthLine(liNewRange);

      UpdateZoomIndication(myZoomRange, myZoomShift);
    }

    /// <summary>
    /// Operations that need synchronizing the zoom indication with the range 
    /// indication(updown etc)
    /// </summary>
    private void SyncZoomRangeWithMainRange()
    {
      // the sync zoom function
      int liZoomShift = 0;
      int liNewRange = 0;
      // The zoom window is pulled back inside the main range. With range 2000, zoom 1000 and shift
      // 1500 the window would end at 2500, so the shift becomes 1000. With range 800 the zoom
      // cannot fit, so the shift becomes 0 and the zoom range shrinks to 800.
      if ((myZoomShift + myZoomRange) > myRange)
      {
        if ((myRange - myZoomRange) > 0)
        {
          liZoomShift = myRange - myZoomRange;
        }
        else
        {
          // The zoom range is shortened to the whole main range when the main range is not larger
          // than the zoom range.
          liZoomShift = 0;
          liNewRange = myRange;
          myZoomRange = liNewRange;
        }
        SetZoomShift(liZoomShift);
        
        UpdateZoomShiftView();
        UpdateZoomRangeview(false);        
      }

      // Both zoom buttons and the saved values are refreshed even when nothing was clipped, so
      // they always show the current centimetre values in display units.
      MultiButton mynbtnZoomRangeShift = _pane.ApplicationMenu.GetButton("RangeZoomSplitPanel", "btnZoomRangeShift");
      mynbtnZoomRangeShift.AdditionalButtonText = CentimetersToCurrentUnitsString(myZoomShift);
      mynbtnZoomRangeShift.UpDownValue = mynbtnZoomRangeShift.AdditionalButtonText;

      BagIt("offsetZoom", myZoomShift.ToString(CultureInfo.InvariantCulture));

      MultiButton mynbtnZoomRange = _pane.ApplicationMenu.GetButton("RangeZoomSplitPanel", "btnZoomRange");
      mynbtnZoomRange.AdditionalButtonText = CentimetersToCurrentUnitsString(myZoomRange);
      mynbtnZoomRange.UpDownValue = mynbtnZoomRange.AdditionalButtonText;

      BagIt("rangeZoom", myZoomRange.ToString(CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Handles a depth line dropped at a new Y. It saves the position both in pixels and as a
    /// percentage of the A-scope height, recomputes myDepth, and in zoom mode moves the zoom window
    /// so it is centred on the line.
    /// </summary>
    private void OnDepthNew(Object Sender, BottomScope.DepthLineMovedEventArgs e)
    {
      int liZoomShift = 0;

      // save e.locationY in bag
      string keyDepthLineY = "DepthLineY";
      BagIt(keyDepthLineY, e.locationY.ToString(CultureInfo.InvariantCulture));

      // save the ratio to BAG
      double ratio = (e.locationY / (double)_pane.usrScopeA.Height) * 100.0;
      BagIt("DepthLineYRatio", ratio.ToString("F6"));

      // set the depth line Y gui location
      myLocationY = e.locationY;

      // calculate the new depth and display it
      double ldValue = myRangeSounder.Range * (ratio / 100.0) + myRangeSounderShift.Range;
      // Example: range 2000, line at 150 of 300 pixels and shift 500 give 2000 × 0.5 + 500 = 1500
      // centimetres.
      myDepth = (int)Math.Round(ldValue, 0);

      if (myDisplayMode == DisplayModeOptions.SonarZoom)
      {
        // The left subscription is updated only when its offset actually changes, which saves a
        // device update per drag event.
        liZoomShift = CalculateZoomOffset(e.locationY);

        if (mySubscriptionLeft != null)
        {
            if (mySubscriptionLeft.Offset != liZoomShift)
            {
                mySubscriptionLeft.Offset = liZoomShift;
                mySubscriptionLeft.UpdateSubscription();
            }
        }

        SetZoomShift(liZoomShift);

        SyncZoomRangeWithMainRange();

        UpdateZoomScale(myZoomRange, myZoomShift);

        // The left sonar's own zoom offset is set and its surfaces cleared, so old pings drawn for
        // the previous window are not mixed with the new one.
        _pane.usrScopeSonarLeft.OffsetZoom = liZoomShift;
        _pane.usrScopeSonarLeft.SetSurfacesToBackgroundColor();        
      }
    }

    private void OnDepthLineMoved(Object Sender, BottomScope.DepthLineMovedEventArgs e)
    {
      // Note: the depth line that is mouse controled with be displayed upwards of 3 pixels above the positoin where the user trys to move it
      //       this is due to the fact that the actual thickness of the control is 3 pixels.
      //       there for all depth lines are compensating for this by subtracting 3 pixels from the new postion, this postion is the location of the _bottom_ of the line.

    // compensate for the depth line thickness.
      int liLocationY = e.locationY;
      // Positions of 0 to 2 pixels are left as they are, so the line never gets a negative Y.
      // Example: 100 becomes 97.
      if (liLocationY >= DEPTH_LINE_WIDTH)
          liLocationY -= DEPTH_LINE_WIDTH;      

      // for standard, work out the depth line for both scopes.
      _pane.usrScopeA.DepthLineY = liLocationY;
      _pane.usrScopeSonar.DepthLineY = liLocationY;
      _pane.usrScopeA.DrawDepthLineMouse(liLocationY);
      _pane.usrScopeSonar.DrawDepthLineMouse(liLocationY);
     
      int liLeftDepthLineY;
      // for split screen, the right hand scopes get the Y offsets as normal, the left hand scopes get the Y offset for the bottom depth.
      if (myDisplayMode == DisplayModeOptions.SplitScreen)
      {
        _pane.usrScopeALeft.DepthLineY = liLocationY;
        _pane.usrScopeSonarLeft.DepthLineY = liLocationY;
        _pane.usrScopeALeft.DrawDepthLineMouse(liLocationY);
        _pane.usrScopeSonarLeft.DrawDepthLineMouse(liLocationY);
      }
      else
      {
        // Outside SplitScreen the left scopes show a different depth window, so their line is
        // fixed: at mid-height in zoom mode and at 75 percent height in bottom mode, whatever the
        // mouse did.
        if (myDisplayMode == DisplayModeOptions.SonarZoom)
        {
          liLeftDepthLineY = (int)Math.Round(_pane.usrScopeA.Height / 2.0);
        }
        else
        {
          liLeftDepthLineY = (int)Math.Round(_pane.usrScopeA.Height * BOTTOM_LOCK_RENDER_OFFSET);
        }

        _pane.usrScopeALeft.DepthLineY = liLeftDepthLineY;
        _pane.usrScopeSonarLeft.DepthLineY = liLeftDepthLineY;
      }
    }


    private void OnMouseMoved(object sender, MouseEventArgs e)
    {
      // calcualte the depth ratio
      _pane.usrBarInfo.CursorDepth = GetCursorDepth(e.Y);
    }

    private void OnMouseMovedLeft(object sender, MouseEventArgs e)
    {
      // calcualte the depth ratio
      if (myDisplayMode == DisplayModeOptions.SplitScreen)
      {
        _pane.usrBarInfo.CursorDepth = GetCursorDepth(e.Y);
      }
      else//this else statement only makes use of the mouse over when in zoom or bottom mode.
      {
        // In zoom and bottom modes the left cursor depth is measured in the zoom window. Y 150 of
        // 300 with zoom 1000 and shift 1500 gives 500 + 1500 = 2000 centimetres, or 20 metres
        // before unit conversion.
        double cursorRatio = e.Y / (double)_pane.pnlScopes.Height;
        double depth = cursorRatio * myZoomRange;
        depth += myZoomShift;
        depth /= CENT_PER_METER;
        depth = myAutoRange.ConvertToCurrentUnits(depth);
        string retval = depth.ToString("F1");
        _pane.usrBarInfo.CursorDepth = retval;
      }
    }

    /// <summary>
    /// Turns a pixel Y into a depth string in current units with one decimal. Y 150 of 300 with
    /// range 2000 and no shift gives 1000 centimetres, which is 10 metres before conversion. The
    /// pixel Y is stored too, so range changes can refresh the readout.
    /// </summary>
    private string GetCursorDepth(int prY)
    {
      // remember the data transport
      myCursorY = prY;

      double cursorRatio = prY / (double)_pane.pnlScopes.Height;
      double depth = cursorRatio * myRange;
      depth += myRangeSounderShift.Range;
      depth /= CENT_PER_METER;
      depth = myAutoRange.ConvertToCurrentUnits(depth);

      string retval = depth.ToString("F1");
      return retval;
    }

    /// <summary>
    /// Attached to the sonar's fish alarm event only while the alarm setting is On (see
    /// UpdateFishAlarmView); it writes a fixed message to the info bar.
    /// </summary>
    private void OnFishAlarm(object sender, BottomScopeSonar.FishAlarmEventArgs e)
    {
        _pane.usrBarInfo.FishAlarm = FISH_ALARM_MESSAGE;
    }

    private void OnOffsetChanged(Object Sender, SounderPaneForm.OffsetChangedEventArgs args)
    {
      // Centres the left window on the reported offset: offset 1200 with zoom 1000 gives 700, and
      // any result below zero is clamped to 0.
      int liNewOffset = args.offset - myZoomRange / 2;
      liNewOffset = liNewOffset < 0 ? 0 : liNewOffset;
      if (mySubscriptionLeft != null)
      {
        mySubscriptionLeft.Offset = liNewOffset;
        mySubscriptionLeft.UpdateSubscription();
      }
    }

    /// <summary>
    /// Saves the splitter position as a whole percentage of the parent's width under the splitter's
    /// Name. For example, X 600 in an 800-pixel parent saves 75. Dragging the right splitter also
    /// mirrors the width onto the left A-scope.
    /// </summary>
    public void OnSplitterEventHandler(object sender, SplitterEventArgs e)
    {
      if (!(sender is Control))
      {
        throw new ApplicationException("In SounderController, OnSplitterEventHandler. ");
      }

      Control lcon = (Control)sender;

      // save the control state.
      int liPercent = 0;
      // The cast truncates, so 74.9 percent is saved as 74.
      liPercent = (int)((e.X / (double)lcon.Parent.Width) * 100);
      BagIt(lcon.Name, liPercent.ToString());
      _pane.PaneHasResized();

      // Only the right splitter is mirrored; a left splitter move just saves its value and lets
      // the pane resize.
      if (lcon.Name == "splScopesRight")
      {
        // special case where we need to syncronize the widths of the A-Scopes.
        // we want a reflected splitter effect.
        SynchronizeAScopes();
      }
    }

    private void OnSonarResized()
    {
      _pane._doRedrawBackBuffer = true;
    }

    /// <summary>
    /// Dispatches by control Name; an unknown name is ignored, but a sender that is not a Control
    /// throws.
    /// </summary>
    public void OnResizeEventHandler(object sender, EventArgs e)
    {
      if (sender is Control)
      {
        Control ocon = (Control)sender;
        switch (ocon.Name)
        {
          case "pnlScopeA":
          case "pnlScopeALeft":
            OnResizePanelScopeA(ocon);
            break;
          case "pnlScopes":
            OnResizePanelScopes(ocon);
            break;
          case "pnlScopesRight":
            OnResizePanelScopesRight(ocon);
            break;
          case "pnlScopesLeft":
            OnResizePanelScopesLeft(ocon);
            break;
          case "usrScopeA":
            break;
          case "pnlScopeSonar":
            OnResizePanelSonar(ocon);
            break;
          default:
            break;
        }
      }
      else
      {
        throw new ApplicationException("In SounderController, OnResizeEventHandler. ");
      }
    }
    #endregion ( user control event handlers.)

    #region ( subscription management. )

    /// <summary>
    /// Called from the constructor: on first use it only gives the application the shared device
    /// instance, and when a device already exists it creates the subscriptions.
    /// </summary>
    void DoFindSounder()
    {
        if (_app.SounderDevice == null)
        {
            _app.SounderDevice = SounderSubscriptionUDP.SubscriptionManager.Instance;
        }
        else
        {
            CreateSubscriptions();
        }
    }

    /// <summary>
    /// Caches the device's service on the application once; the pulse, noise filter and menu
    /// handlers read settings through _app.SounderService.
    /// </summary>
    void GetSounderService()
    {
        if (_app.SounderService == null)
        {
            _app.SounderService = _SounderDevice.SounderDeviceService;
        }
    }

    /// <summary>
    /// Creates or refreshes both subscriptions with the device range of the ruler's current range,
    /// then ends the start-up phase so later resizes and display mode changes may recycle
    /// subscriptions.
    /// </summary>
    void CreateSubscriptions()
    {
        GetSounderService();

        // A subscription is created again only when it is missing or not in the Active state,
        // so calling this repeatedly does not create duplicates.
        if (mySubscription == null || mySubscription.CurrentState != SubscriptionState.Active)
        {
            DoSounderSubscribe(GetDeviceRangeFromUserRange(_pane.usrRange.Range));
        }

        if (mySubscriptionLeft == null || mySubscriptionLeft.CurrentState != SubscriptionState.Active)
        {
            DoSounderSubscribeLeft(GetDeviceRangeFromUserRange(_pane.usrRange.Range));
        }
        
        myStartUp = false;
    }
    
    /// <summary>
    /// Detaches the handlers, shuts both subscriptions down and drops the references.
    /// CreateSubscriptions then makes new ones, because it treats null as missing.
    /// </summary>
    public void ClearSubscriptions()
    {
        DoSounderUnsubscribe();

        DoSounderUnsubscribeLeft();

        if (mySubscription != null)
        {
            mySubscription.ShutDown();
        }
        if (mySubscriptionLeft != null)
        {
            mySubscriptionLeft.ShutDown();
        }
        mySubscription = null;
        mySubscriptionLeft = null;
    }

    /// <summary>
    /// Creates the main subscription when missing and gives it the device range and the pane's
    /// sample count per ping, then reapplies frequency, gains and range shift. Any exception is
    /// kept as text for the status display instead of propagating.
    /// </summary>
    private void DoSounderSubscribe(int range)
    {
      try
      {
        // Locks on the controller instance, the same lock the other subscribe and unsubscribe
        // methods take.
        lock (this)
        {
            // A newly created subscription gets both handlers here; the ping handler makes it
            // active, so the block below, which attaches them again after an unsubscribe, skips it.
            if (_app.SounderDevice != null && mySubscription == null)
            {
                mySubscription = _app.SounderDevice.CreateSubscription();
                mySubscription.OnPingDataEvent += _pane.SounderPingDataHandler;
                mySubscription.CurrentStateChanged += new SubscriptionStateChangeEvent(mySubscription_CurrentStateChanged);
            }

          if (mySubscription != null)
          {
            // Range is a device range, already doubled when overscan is on; Samples tracks the
            // pane's current sample count.
            mySubscription.Range = range;
            mySubscription.Samples = _pane.SamplesPerDevicePing;
            
            if (!mySubscription.IsSubscriptionActive)
            {
              mySubscription.OnPingDataEvent += _pane.SounderPingDataHandler;
              mySubscription.CurrentStateChanged += new SubscriptionStateChangeEvent(mySubscription_CurrentStateChanged);
            }

            // Sends the selected frequency to both subscriptions and refreshes the gains and
            // thresholds to match.
            UpdateFrequencyView();

            if (myRangeSounderShift != null)
            {
                // Passing 0 as the current shift makes UpdateRangeShiftView push the saved shift
                // to the device, unless the saved shift is itself 0.
                UpdateRangeShiftView(0, myRangeSounderShift.Range);
            }
          }
        }
      }
      catch (Exception exc)
      {
          // Shown once by the timer through GetSubscriptionState while mySubscription is still
          // null.
          mySubscriptionStatus = "Exception: " + exc.Message;
      }
    }

    /// <summary>
    /// Same pattern as DoSounderSubscribe for the left subscription, but its range and offset
    /// depend on the display mode.
    /// </summary>
    private void DoSounderSubscribeLeft(int prRange)
    {
      try
      {
        lock (this)
        {
            if (_app.SounderDevice != null && mySubscriptionLeft == null)
            {
                mySubscriptionLeft = _app.SounderDevice.CreateSubscription();
                mySubscriptionLeft.OnPingDataEvent += _pane.SounderPingDataHandlerLeft;
                mySubscriptionLeft.CurrentStateChanged += new SubscriptionStateChangeEvent(mySubscription_CurrentStateChanged);
            }
          
          int range;
          int offset;
          // Zoom mode asks for twice the zoom range starting at the zoom shift; bottom mode asks
          // for twice the zoom range with the bottom-lock offset; other modes use the full device
          // range passed in, from depth 0.
          if (myDisplayMode == DisplayModeOptions.SonarZoom)
          {
              range = GetDeviceRangeFromUserRangeZoom(myZoomRange);
              offset = myZoomShift;
          }
          else if (myDisplayMode == DisplayModeOptions.SonarBottom)
          {
              range = GetDeviceRangeFromUserRangeZoom(myZoomRange);
              offset = BOTTOM_LOCK_MODE;
          }
          else
          {
              range = prRange;
              offset = 0;
          }

          if (mySubscriptionLeft != null)
          {
            mySubscriptionLeft.Offset = offset;
            mySubscriptionLeft.Range = range;
            mySubscriptionLeft.Samples = _pane.SamplesPerDevicePing;

            if (!mySubscriptionLeft.IsSubscriptionActive)
            {
              mySubscriptionLeft.OnPingDataEvent += _pane.SounderPingDataHandlerLeft;
              mySubscriptionLeft.CurrentStateChanged += new SubscriptionStateChangeEvent(mySubscription_CurrentStateChanged);
            }

            UpdateFrequencyViewLeft();
          }
        }
      }
      catch (Exception e)
      {
          // Unlike the main subscription's error, this text has no "Exception: " prefix.
          mySubscriptionStatus = e.Message;
      }
    }

    /// <summary>
    /// Detaches the controller's handlers without shutting the subscription down, so a later
    /// DoSounderSubscribe can reattach to the same object.
    /// </summary>
    private void DoSounderUnsubscribe()
    {
      lock (this)
      {
        if (mySubscription != null)
        {
          mySubscription.OnPingDataEvent -= _pane.SounderPingDataHandler;
          mySubscription.CurrentStateChanged -= new SubscriptionStateChangeEvent(mySubscription_CurrentStateChanged);
        }
      }
    }

    /// <summary>
    /// Besides detaching, this resets the left subscription to offset 0 and a range of 100 and
    /// sends that to the device, so a Standard display no longer gets zoom or 50 kHz pings on the
    /// left.
    /// </summary>
    private void DoSounderUnsubscribeLeft()
    {
      lock (this)
      {
        if (mySubscriptionLeft != null)
        {
          mySubscriptionLeft.Offset = 0;
          mySubscriptionLeft.Range = 100;
          mySubscriptionLeft.OnPingDataEvent -= _pane.SounderPingDataHandlerLeft;
          mySubscriptionLeft.CurrentStateChanged -= new SubscriptionStateChangeEvent(mySubscription_CurrentStateChanged);
          mySubscriptionLeft.UpdateSubscription();
        }
      }
    }
    #endregion ( subscription management. )

    #region ( soft key handlers. )

    #region ( range buttons )

    /// <summary>
    /// Clears auto range in the field, the pane and the RangeZoomSplitPanel button, and shows the
    /// Off child's text on the button.
    /// </summary>
    private void AutoRangeDisable()
    {
      myIsAutoRange = false;
      _pane.IsRangeAuto = myIsAutoRange;
      MultiButton mynbtnAutoRange = _pane.ApplicationMenu.GetButton("RangeZoomSplitPanel", "btnAutoRange");
      mynbtnAutoRange.CurrentSelectedChildIndex = ON_OFF_BUTTON_OFF;
      mynbtnAutoRange.AdditionalButtonText = mynbtnAutoRange.GetChildAtIndex(mynbtnAutoRange.CurrentSelectedChildIndex).Text;
    }

    /// <summary>
    /// Counterpart of AutoRangeDisable; it selects the On child at index 0.
    /// </summary>
    private void AutoRangeEnable()
    {
      myIsAutoRange = true;
      _pane.IsRangeAuto = myIsAutoRange;
      MultiButton mynbtnAutoRange = _pane.ApplicationMenu.GetButton("RangeZoomSplitPanel", "btnAutoRange");
      mynbtnAutoRange.CurrentSelectedChildIndex = ON_OFF_BUTTON_ON;
      mynbtnAutoRange.AdditionalButtonText = mynbtnAutoRange.GetChildAtIndex(mynbtnAutoRange.CurrentSelectedChildIndex).Text;
    }
    #endregion ( range buttons )

    #region ( split handlers )
    /// <summary>
    /// After the sonar panel resizes, the zoom markers are recomputed in the new pixel height, and
    /// in zoom mode the depth line is moved back to the zoom centre.
    /// </summary>
    private void OnResizePanelSonar(Control control)
    {
      // synchronize the zoom offset.
      UpdateZoomIndication(myZoomRange, myZoomShift);

      if (myDisplayMode == DisplayModeOptions.SonarZoom)
      {
          SetDepthLineZoomMode();
      }
    }

    /// <summary>
    /// A-scope panel resizes only tell the pane to lay itself out again.
    /// </summary>
    private void OnResizePanelScopeA(Control control)
    {
      _pane.PaneHasResized();
    }

    /// <summary>
    /// Applies one ratio to both the right and left A-scopes so their widths match.
    /// </summary>
    private void SynchronizeAScopes()
    {    
      // special case where we need to syncronize the widths of the A-Scopes.
      // we want a reflected splitter effect.
      UpdateAScopeWidth(_pane.pnlScopesRight, _pane.pnlScopeA, myAScopeRatio);
      UpdateAScopeWidth(_pane.pnlScopesLeft, _pane.pnlScopeALeft, myAScopeRatio);
    }

    private void OnResizePanelScopesRight(Control control)
    {
    }

    /// <summary>
    /// Outside Standard mode, and only after start-up, the left panel's resize reapplies the stored
    /// split ratio. The A-scopes are then synchronised and the split ratio button is refreshed if
    /// the menu exists.
    /// </summary>
    private void OnResizePanelScopesLeft(Control control)
    {
      int liSplitRatio = GetCurrentSplitRatio();

      if (myDisplayMode != DisplayModeOptions.Standard && myStartUp == false)
      {
        lock (_pane)
        {
          UpdateSplitRatio(_pane.pnlScopes, _pane.pnlScopesRight, liSplitRatio);
        }
      }

      SynchronizeAScopes();

      // special case where we need to syncronize the widths of the A-Scopes.
      // we want a reflected splitter effect.
      if (_pane.ApplicationMenu != null)
      {
        MultiButton mynbtnSplitRatio = _pane.ApplicationMenu.GetButton("RangeZoomSplitPanel", "btnSplitRatio");
        mynbtnSplitRatio.AdditionalButtonText = GetSplitRatioString(liSplitRatio);
      }
    }

    /// <summary>
    /// Rounds to the nearest multiple of 10 and clamps to 10 to 90. A remainder of 5 rounds down:
    /// 47 gives 50, 45 gives 40, 3 gives 0 and then 10, and 96 gives 100 and then 90.
    /// </summary>
    private int RoundToDecade(int prValue)
    {
        int liRemain;
        int liRetVal = prValue;

        // drop the remainder.
        liRemain = liRetVal % SPLIT_RATIO_LOWER_LIMIT;
        if (liRemain > 5)
        {
            liRetVal = (liRetVal - liRemain) + SPLIT_RATIO_LOWER_LIMIT;
        }
        else
        {
            liRetVal = liRetVal - liRemain;
        }

        // check limits
        liRetVal = (liRetVal < SPLIT_RATIO_LOWER_LIMIT) ? SPLIT_RATIO_LOWER_LIMIT : liRetVal;
        liRetVal = (liRetVal > SPLIT_RATIO_UPPER_LIMIT) ? SPLIT_RATIO_UPPER_LIMIT : liRetVal;

        return liRetVal;
    }

    /// <summary>
    /// Runs when the whole scope area resizes, under the pane lock. It rebuilds depth lines from
    /// the saved ratio, relays out the panels for the display mode, reinitialises ping data, and
    /// tells the device about any change in samples per ping.
    /// </summary>
    private void OnResizePanelScopes(Control control)
    {
      lock (_pane)
      {
        // update the DeptLineY
        int liLeftPosition = 0;
        int liSamples = 0;
        double ldDepthLineYRatio = 0.0;
        string lrValue = string.Empty;
        int liDepthLineY = 0;

        lrValue = _app.GetStringProperty("DepthLineYRatio");
        ldDepthLineYRatio = lrValue == "" ? DEPTH_LINE_Y_INITIAL : Convert.ToDouble(lrValue);
        // Example: saved ratio 50 and a 300-pixel control give a depth line at 150.
        liDepthLineY = (int)(ldDepthLineYRatio / 100.0 * control.Height);
        _pane.usrScopeA.DepthLineY = liDepthLineY;
        _pane.usrScopeSonar.DepthLineY = liDepthLineY;

        if (myDisplayMode == DisplayModeOptions.Standard)
        {
          // In Standard mode the right panel takes the full width and only the A-scope width is
          // recomputed from the saved splitter percentage.
          _pane.pnlScopesRight.Width = _pane.pnlScopesRight.Parent.Width;
          if (_app.GetStringProperty("splScopesRight") == "")
          {
            liLeftPosition = DEFAULT_LEFT_PERCENTAGE;
          }
          else
          {
            liLeftPosition = Convert.ToInt32(_app.GetStringProperty("splScopesRight"));
          }
          _pane.pnlScopeA.Width = CalculateAScopeWidth(_pane.pnlScopesRight.Width, liLeftPosition);
        }
        else
        {
          // false means the panel layout is redone without unsubscribing and resubscribing.
          SetSplitScreen(false);
          if (myDisplayMode == DisplayModeOptions.SplitScreen)
          {
            _pane.usrScopeALeft.DepthLineY = liDepthLineY;
            _pane.usrScopeSonarLeft.DepthLineY = liDepthLineY;
          }
          else if (myDisplayMode == DisplayModeOptions.SonarZoom)
          {
            liDepthLineY = (int)(control.Height / 2.0);
            _pane.usrScopeALeft.DepthLineY = liDepthLineY;
            _pane.usrScopeSonarLeft.DepthLineY = liDepthLineY;
          }
          else
          {
            // Bottom-lock mode puts the left line at 75 percent height, for example 225 of 300.
            liDepthLineY = (int)(control.Height * BOTTOM_LOCK_RENDER_OFFSET);
            _pane.usrScopeALeft.DepthLineY = liDepthLineY;
            _pane.usrScopeSonarLeft.DepthLineY = liDepthLineY;
          }
        }

        liSamples = _pane.SamplesPerDevicePing;

        // Ping buffers are rebuilt for the new size before the subscriptions are told about the
        // sample count.
        _pane.InitPingData(_pane.ScrollSpeed, liSamples);

        // if the subscription is active and the number of samples change, the sounder need
        // to be told.

        if (mySubscription == null)
        {
          return;
        }

        // The device is updated only when the sample count changed. A missing main subscription
        // returns before the left one is checked.
        if (mySubscription.Samples != liSamples)
        {
          mySubscription.Samples = liSamples;
          mySubscription.UpdateSubscription();
        }

        if (mySubscriptionLeft == null)
        {
          return;
        }
        if (mySubscriptionLeft.Samples != liSamples)
        {
          mySubscriptionLeft.Samples = liSamples;
          mySubscriptionLeft.UpdateSubscription();
        }
      }
    }

    /// <summary>
    /// Applies one fish filter value to both sonar scopes as its integer code; the menu handler of
    /// the same name takes the menu event instead.
    /// </summary>
    private void SetFishFilter(SounderCommon.FishFilterOptions fishFilter)
    {
      _pane.usrScopeSonar.FishFilter = (int)fishFilter;
      _pane.usrScopeSonarLeft.FishFilter = (int)fishFilter;
    }

    /// <summary>
    /// Turns the A-scopes back on. Splitters are enabled, each A-scope width comes from its saved
    /// splitter percentage or the 75 percent default, both are then synchronised to myAScopeRatio,
    /// and the width button is enabled.
    /// </summary>
    private void SetAScopeOn()
    {
      _pane.splScopesRight.Enabled = true;
      _pane.splScopesLeft.Enabled = true;

      int liLeftPosition;
      if (_app.GetStringProperty("splScopesRight") == "")
      {
        liLeftPosition = DEFAULT_LEFT_PERCENTAGE;
      }
      else
      {
        liLeftPosition = Convert.ToInt32(_app.GetStringProperty("splScopesRight"));
      }
      int liScopeWidth = CalculateAScopeWidth(_pane.pnlScopesRight.Width, liLeftPosition);
      _pane.pnlScopeA.Width = liScopeWidth;

      if (_app.GetStringProperty("splScopesLeft") == "")
      {
        liLeftPosition = DEFAULT_LEFT_PERCENTAGE;
      }
      else
      {
        liLeftPosition = Convert.ToInt32(_app.GetStringProperty("splScopesLeft"));
      }

      liScopeWidth = CalculateAScopeWidth(_pane.pnlScopesLeft.Width, liLeftPosition);
      _pane.pnlScopeALeft.Width = liScopeWidth;

      SynchronizeAScopes();

      _pane.ApplicationMenu.GetButton("DisplayPanel", "btnAScopeWidth").State = ButtonState.Enabled;
      _pane.IsAScopeOn = true;
    }

    /// <summary>
    /// Lays out the left and right panels for a split display from the current mode's ratio and
    /// sizes both A-scopes. The subscriptions are recycled only when asked, which does nothing
    /// during start-up.
    /// </summary>
    private void SetSplitScreen(bool prDoRecycleSubs)
    {
      int liLeftPosition;

      int liLeftSplitRatio = GetCurrentSplitRatio();

      UpdateSplitRatio(_pane.pnlScopes, _pane.pnlScopesRight, liLeftSplitRatio);

      if (_app.GetStringProperty("splScopesRight") == "")
      {
        liLeftPosition = DEFAULT_LEFT_PERCENTAGE;
      }
      else
      {
        liLeftPosition = Convert.ToInt32(_app.GetStringProperty("splScopesRight"));
      }

      int liScopeWidth = CalculateAScopeWidth(_pane.pnlScopesRight.Width, liLeftPosition);
      _pane.pnlScopeA.Width = liScopeWidth;

      if (_app.GetStringProperty("splScopesLeft") == "")
      {
        liLeftPosition = DEFAULT_LEFT_PERCENTAGE;
      }
      else
      {
        liLeftPosition = Convert.ToInt32(_app.GetStringProperty("splScopesLeft"));
      }

      liScopeWidth = CalculateAScopeWidth(_pane.pnlScopesLeft.Width, liLeftPosition);
      _pane.pnlScopeALeft.Width = liScopeWidth;    

      SynchronizeAScopes();

      // force a recyle of the subscriptions.
      if (prDoRecycleSubs)
      {
        RecycleSubscriptions();
      }

    }

    /// <summary>
    /// Returns 0 when the A-scope mode is Off, so the panel collapses; otherwise the width comes
    /// from the splitter percentage.
    /// </summary>
    private int CalculateAScopeWidth(int prParentWidth, int prLeftPercentage)
    {
      int retVal;

      if (myAScopeMode == AScopeOptions.Off)      
      {
        retVal = 0;
      }
      else
      {
        retVal = CalculateScopeWidth(prParentWidth, prLeftPercentage);
      }
      return retVal;
    }

    /// <summary>
    /// The width left of the splitter position: parent 800 at 75 percent gives 800 − 600 = 200.
    /// </summary>
    private int CalculateScopeWidth(int prParentWidth, int prLeftPercentage)
    {
      return (int)(prParentWidth - (prParentWidth * (prLeftPercentage / 100.0d)));
    }

    /// <summary>
    /// Unsubscribes and resubscribes both subscriptions so range, offset, frequency and samples are
    /// resent, then reinitialises ping data. It does nothing until start-up has finished.
    /// </summary>
    private void RecycleSubscriptions()
    {
      if (myStartUp == false)
      {
        DoSounderUnsubscribe();
        DoSounderUnsubscribeLeft();

        DoSounderSubscribe(GetDeviceRangeFromUserRange(_pane.usrRange.Range));
        DoSounderSubscribeLeft(GetDeviceRangeFromUserRange(_pane.usrRange.Range));

        _pane.InitPingData(_pane.ScrollSpeed, _pane.SamplesPerDevicePing);
      }
    }

    private int CalculateZoomOffset(int prDepthLineY)
    {
      // calc the ratio
      double ratio = prDepthLineY/(double)_pane.usrScopeA.Height;
      int range = _pane.usrRange.Range;
      int liZoomOffset = (int) (ratio * range);
      liZoomOffset = liZoomOffset - (int)(myZoomRange/2.0);
      liZoomOffset = liZoomOffset < 0 ? 0 : liZoomOffset;

      // store the offset in gui and backround
      BagIt("offsetZoom", liZoomOffset.ToString());

      _pane.ApplicationMenu.GetButton("RangeZoomSplitPanel", "btnZoomRangeShift").AdditionalButtonText = CentimetersToCurrentUnitsString(myZoomShift);
      return liZoomOffset;
    }

    #endregion ( split handlers )

    #endregion ( soft key handlers. )

    #region ( gui helpers )
    /// <summary>
    /// Returns "Null" when there is no main subscription and no stored error. A stored error is
    /// returned once and then cleared. With a subscription it returns the state's enum name.
    /// </summary>
    private string GetSubscriptionState()
    {
        string retVal = "Null";

      // if there is no subscription yet, the status may hold an error message; if so, use it.
      if (mySubscription == null)
      {
        if (mySubscriptionStatus != "")
        {                 
          retVal = mySubscriptionStatus;     
          mySubscriptionStatus = "";
        }
      }
      else
      {
        retVal = mySubscription.CurrentState.ToString();
      }
      return retVal;
    }

    /// <summary>
    /// Every saved setting goes through here, so turning myBagEnabled off suppresses all saving at
    /// once.
    /// </summary>
    private void BagIt(string prName, string prValue)
    {
      if (myBagEnabled == true)
      {
        lock (myBagLock)
        {           
          _app.SetStringProperty(prName, prValue);
        }    
      }
    }
    #endregion ( gui helpers )

    #region ( gui control handlers )
    /// <summary>
    /// Zoom ranges are always doubled, whatever the overscan state, and this does not change
    /// myModeOverscanOn: a zoom of 1000 becomes 2000.
    /// </summary>
    private static int GetDeviceRangeFromUserRangeZoom(int prUserRange)
    {
        int retVal = prUserRange * DEVICE_RANGE_FACTOR;
        return retVal;
    }

    /// <summary>
    /// Doubles ranges up to OVERSCAN_THRESHOLD and records that overscan is on; larger ranges go
    /// out unchanged with overscan off. For example, 2000 becomes 4000 and 70000 stays 70000.
    /// </summary>
    private int GetDeviceRangeFromUserRange(int prUserRange)
    {
      int retVal = 0;

      if (prUserRange > OVERSCAN_THRESHOLD)
      {
        retVal = prUserRange;
        myModeOverscanOn = false;
      }
      else
      {
        retVal = prUserRange * DEVICE_RANGE_FACTOR;
        myModeOverscanOn = true;
      }
      return retVal;
    }

    /// <summary>
    /// Inverse of GetDeviceRangeFromUserRange, using the overscan state from the last forward call:
    /// 4000 becomes 2000 with overscan on.
    /// </summary>
    private int GetUserRangeFromDeviceRange(int prDeviceRange)
    {
      int retVal;

      if (myModeOverscanOn == true)
      {     
        retVal = prDeviceRange / DEVICE_RANGE_FACTOR;
      }
      else
      {
        retVal = prDeviceRange;
      }
      return retVal;
    }

    /// <summary>
    /// Centimetres to whole metres: 1549 gives 15.49, which rounds to 15.
    /// </summary>
    private float GetDepthGUIValue(int prDepth)
    {
      double ldValue = prDepth / 100.0;//CentCmToMeter
      double ldRoundedValue = Math.Round(ldValue, 0);

      return (float)ldRoundedValue;
    }

    #endregion ( gui control handlers )    

    #region ( global event handlers.)
    /// <summary>
    /// Reruns SetInitialValues, which rereads stored values and retranslates the no-data and paused
    /// messages.
    /// </summary>
    private void OnSystemLanguageChanged(string newLanguage)
    {
      SetInitialValues();
    }

    /// <summary>
    /// Method to respond to the change in Depth Units event from the Mediator 
    /// Listener.
    /// This handler allows us to maintain the range settings accross shutdown/restarts.
    /// This event is also used to change the Depth UnitOfMeasureUnits on the display ruler.
    /// </summary>
    /// <param name="depthUnits">[IN] The new depth units.</param>
    private void OnDepthUnitsChanged(DepthUnits depthUnits)
    {
      // Called before stepping, so the range is stepped in the newly selected units.
      myAutoRange.InitializeNFP();

      // step the range.
      // always step up to garentee that when we step down we get a change.
      RangeSounder lrRangeSounder = myAutoRange.GetRangeSteppedNormal(myRangeSounder.Range, true, true);

      // Nothing is updated when stepping leaves the unit label unchanged.
      if (myRangeSounder.RangeUnitsDisplay != lrRangeSounder.RangeUnitsDisplay)
      {
        // set the value on the main range array
        myRangeSounder.Range = lrRangeSounder.Range;
        myRangeSounder.RangeCurrentUnits = lrRangeSounder.RangeCurrentUnits;
        myRangeSounder.RangeUnitsDisplay = lrRangeSounder.RangeUnitsDisplay;

        // save the range in BAG for next time
        BagIt("rangeUnitsDisplay", lrRangeSounder.RangeUnitsDisplay);

        // re-calculate the upper and lower boundries for the zoom area
        UpdateZoomScale(myZoomRange, myZoomShift);

        // now suspend the summation when we hit zero.
        _pane._PDARight.SuspendAccumulator();

        // propergate the e new range through the application.
        UpdateRange(myRangeSounder);
      }
    }

    /// <summary>
    /// Passes the new setting through SingletonApplicationContext.Invoke to
    /// OnNoiseFilterChanged_OnGUI, which does the menu button update.
    /// </summary>
    private void OnNoiseFilterChanged(SounderNoiseFilter prNoiseFilterSetting)
    {
      NoiseFilterDelegate del = new NoiseFilterDelegate(OnNoiseFilterChanged_OnGUI);
      SingletonApplicationContext.Invoke(del, true, prNoiseFilterSetting);
    }

    /// <summary>
    /// The button may not exist yet, so the null check skips the update. The enum value is used
    /// directly as the child index.
    /// </summary>
    private void OnNoiseFilterChanged_OnGUI(SounderNoiseFilter prNoiseFilterSetting)
    {
      MultiButton mynbtnNoiseFilter = _pane.ApplicationMenu.GetButton("GainAndFiltersPanel", "btnNoiseFilter");

      if (mynbtnNoiseFilter != null)
      {
        mynbtnNoiseFilter.CurrentSelectedChildIndex = (int)prNoiseFilterSetting;
        mynbtnNoiseFilter.AdditionalButtonText = mynbtnNoiseFilter.GetChildAtIndex(mynbtnNoiseFilter.CurrentSelectedChildIndex).Text;
      }
    }

    /// <summary>
    /// Same routing as OnNoiseFilterChanged, for the pulse power button on the settings panel.
    /// </summary>
    private void OnPulsePowerChanged(SounderPulsePower prPulsePowerSetting)
    {
      PulsePowerDelegate del = new PulsePowerDelegate(OnPulsePowerChanged_OnGUI);
      SingletonApplicationContext.Invoke(del, true, prPulsePowerSetting);
    }
   
    private void OnPulsePowerChanged_OnGUI(SounderPulsePower prPulsePowerSetting)
    {
      MultiButton mynbtnPulsePower = _pane.ApplicationMenu.GetButton("SettingsPanel", "btnPulsePower");

      if (mynbtnPulsePower != null)
      {
        mynbtnPulsePower.CurrentSelectedChildIndex = (int)prPulsePowerSetting;
        mynbtnPulsePower.AdditionalButtonText = mynbtnPulsePower.GetChildAtIndex(mynbtnPulsePower.CurrentSelectedChildIndex).Text;
      }
    }

    #endregion ( global event handlers.)

    #region ( event handlers. )
    /// <summary>
    /// Each tick refreshes the live or no-data state. Any exception is caught and its message
    /// discarded, and finally always clears the busy flag so the next tick can run.
    /// </summary>
    private void OnTimerEvent(Object objState, EventArgs args)
    {
      try
      {
        if (myTimerBusy)
        {
          return;
        }

        myTimerBusy = true;

        // update the subscription state
        UpdateSubscriptionStatuIndication();
      }
      catch (Exception e)
      {
        string text = e.Message;
      }
      finally
      {
        myTimerBusy = false;
      }
    }

    /// <summary>
    /// Subscription state events are passed through SingletonApplicationContext.Invoke to the
    /// _OnGui handler before any scope is touched.
    /// </summary>
    void mySubscription_CurrentStateChanged(object sender, SubscriptionStateChangeEventArgs args)
    {
      SubscriptionStateChangeEvent del = new SubscriptionStateChangeEvent(mySubscription_CurrentStateChanged_OnGui);
      SingletonApplicationContext.Invoke(del, true, sender, args);
    }

    /// <summary>
    /// Refreshes the live or no-data display and traces the new state.
    /// </summary>
    void mySubscription_CurrentStateChanged_OnGui(object sender, SubscriptionStateChangeEventArgs args)
    {
      UpdateSubscriptionStatuIndication();
      TraceLogFilter.WriteLine(TraceLevel.Info, "SounderController:mySubscription_CurrentStateChanged_OnGui - New State = " + args.State.ToString());
    }

    /// <summary>
    /// Any state other than Active, including "Null" and stored error text, puts all four scopes
    /// into no-data mode. What is drawn depends on whether the scroll speed button is on Pause.
    /// Only Active clears the no-data mode.
    /// </summary>
    private void UpdateSubscriptionStatuIndication()
    {
      string lsState = GetSubscriptionState();
      // only show data or no data

      if (lsState == "Null" || lsState != SubscriptionState.Active.ToString())
      {   
        // Before SetUpApplicationMenu has run there is no menu, and the method returns without
        // changing the scopes.
        SoftKeyMenu mysoftKeyMenu = _pane.ApplicationMenu;

        if (mysoftKeyMenu == null)
        {
            return;
        }

        // depth displays
        _pane.usrScopeA.IsModeNoData = true;
        _pane.usrScopeALeft.IsModeNoData = true;
        _pane.usrScopeSonar.IsModeNoData = true;
        _pane.usrScopeSonarLeft.IsModeNoData = true;

        // Is this a pause message ?
        MultiButton mybtnScrollSpeed = mysoftKeyMenu.GetButton("SettingsPanel", "btnScrollSpeed");
        // The Pause child of the scroll speed button is treated as paused, and only the sonar
        // scope shows the paused state; other speeds draw the no-data message on all four scopes.
        if (mybtnScrollSpeed.CurrentSelectedChildIndex != (int)ScrollSpeedOptions.Pause)
        {
            // display continuous NoDataMessage
            _pane.usrScopeA.DrawNoDataIndication();
            _pane.usrScopeALeft.DrawNoDataIndication();
            _pane.usrScopeSonar.DrawNoDataIndication();
            _pane.usrScopeSonarLeft.DrawNoDataIndication();
        }
        else
        {
            _pane.usrScopeSonar.DepthValue = DEPTH_VALUE_NO_DEPTH;
            _pane.usrScopeSonar.UpdateScopePaused();
        }

        // range recovery if an invalid range triggers the no data state.
        if (Torrimex.Navsuite.Common.AppSettingsHelper.AutomaticallyAttemptRecoveryFromNoSounderData && (lsState == SubscriptionState.IncompatibleRangeSettings.ToString()))
        {
            // Recovery steps down from the ruler's range and pushes the result through
            // UpdateRange, which sends it to both subscriptions where applicable.
            int liCurrentRange = _pane.usrRange.Range;

            RangeSounder lrRangeSounder = myAutoRange.GetRangeSteppedNormal(liCurrentRange, true, false);

            // set the value on the main range array
            myRangeSounder.RangeCurrentUnits = lrRangeSounder.RangeCurrentUnits;
            myRangeSounder.Range = lrRangeSounder.Range;

            UpdateRange(lrRangeSounder);
            TraceLogFilter.WriteLine(TraceLevel.Warning, "Sounder range changed to auto recover from invalid ping range");
        }
      }
      else
      {
        // sets the A-scope view.
        _pane.usrScopeA.IsModeNoData = false;
        _pane.usrScopeALeft.IsModeNoData = false;
        _pane.usrScopeSonar.IsModeNoData = false;
        _pane.usrScopeSonarLeft.IsModeNoData = false;
      }
    }

    /// <summary>
    /// Each scope's exception handler republishes the message with the scope's name appended, so
    /// the published exception shows which scope raised it.
    /// </summary>
    void usrScopeA_OnExceptionMessageEventHandler(Object obj, Exception e)
    {
      string values = e.Message;
      values += "\nusrScopeA\n";
      Exception exception = new Exception(values);
      ExceptionManager.Publish(exception);
    }

    void usrScopeALeft_OnExceptionMessageEventHandler(Object obj, Exception e)
    {
      string values = e.Message;
      values += "\nusrScopeALeft\n";
      Exception exception = new Exception(values);
      ExceptionManager.Publish(exception);
    }

    void usrScopeSonar_OnExceptionMessageEventHandler(Object obj, Exception e)
    {
      string values = e.Message;
      values += "\nusrScopeSonar\n";
      Exception exception = new Exception(values);
      ExceptionManager.Publish(exception);
    }

    void usrScopeSonarLeft_OnExceptionMessageEventHandler(Object obj, Exception e)
    {
      string values = e.Message;
      values += "\nusrScopeSonarLeft\n";
      Exception exception = new Exception(values);
      ExceptionManager.Publish(exception);
    }

    /// <summary>
    /// Appends the scope's name to the message on the shared event args and writes it at Verbose
    /// level.
    /// </summary>
    void usrScopeA_OnTraceMessageEventHandler(Object obj, BottomScope.TraceMessageEventArgs args)
    {
      args.message += "\nusrScopeA\n";
			TraceLogFilter.WriteLine(TraceLevel.Verbose, args.message);
    }

    void usrScopeALeft_OnTraceMessageEventHandler(Object obj, BottomScope.TraceMessageEventArgs args)
    {
      args.message += "\nusrScopeALeft\n";
			TraceLogFilter.WriteLine(TraceLevel.Verbose, args.message);
    }

    void usrScopeSonar_OnTraceMessageEventHandler(Object obj, BottomScope.TraceMessageEventArgs args)
    {
      args.message += "\nusrScopeSonar\n";
			TraceLogFilter.WriteLine(TraceLevel.Verbose, args.message);
    }

    void usrScopeSonarLeft_OnTraceMessageEventHandler(Object obj, BottomScope.TraceMessageEventArgs args)
    {
      args.message += "\nusrScopeSonarLeft\n";
			TraceLogFilter.WriteLine(TraceLevel.Verbose, args.message);
    }


    #endregion ( event handlers. )

    #region ( menu functions.)

    #region public properties and methods
    /// <summary>
    /// The current display mode: Standard, SonarZoom, SonarBottom or SplitScreen.
    /// </summary>
    public SounderCommon.DisplayModeOptions DisplayMode
    {
      get { return myDisplayMode; }
    }

    /// <summary>
    /// Builds the sounder menu and brings it in line with the saved state. Palette keys must exist
    /// before RefreshViewState and the theme handler look them up. State variables are read before
    /// the view is refreshed, and the main panel buttons are set last.
    /// </summary>
    public override void SetUpApplicationMenu(UI.MenuController menuController)
    {
      InitialisePaletteColors();

      _pane.ApplicationMenu =
        menuController.GetMenu(UI.ApplicationMenu.Sounder, GetApplicationMenuDelegates());

      // Restores modes, frequency, fish and palette settings from stored properties; these are not
      // read in SetInitialValues.
      InitialiseStateVariables();

      RefreshViewState();
      
      SetMainPanelState();

      // Later theme changes reload that theme's saved palette through SynchroniseColorPalette.
      _pane.ThemeRefreshed += this.SynchroniseColorPalette;

      // synch availability after the controls are all set up
      _pane.ApplicationMenu.Available = _pane.Available;
    }
    #endregion public properties and methods

    #region private methods and properties
    /// <summary>
    /// Initialise the values of the state variables that hold the non bag state
    /// values
    /// </summary>
    private void InitialiseStateVariables()
    {
      // Each stored enum name is parsed back with Enum.Parse; an empty string keeps the field's
      // initializer, and a name that is not in the enum throws.
      string lsFrequency = _app.GetStringProperty("selFrequency");
      if(lsFrequency != "")
        myFrequency = (SounderCommon.FrequencyOptions)Enum.Parse(typeof(SounderCommon.FrequencyOptions), lsFrequency);
      string lsDisplayMode = _app.GetStringProperty("selDisplayMode");
      if(lsDisplayMode != "")
        myDisplayMode = (SounderCommon.DisplayModeOptions)Enum.Parse(typeof(DisplayModeOptions), lsDisplayMode);
      string lsMode = _app.GetStringProperty("selMode");
      if(lsMode != "")
        myMode = (SounderCommon.ModeOptions)Enum.Parse(typeof(ModeOptions), lsMode);
      string lsAScope = _app.GetStringProperty("selAScope");
      if(lsAScope != "")
        myAScopeMode = (SounderCommon.AScopeOptions)Enum.Parse(typeof(AScopeOptions), lsAScope);
      string lsDepthDisplay = _app.GetStringProperty("selDepthDisplay");
      if(lsDepthDisplay != "")
        myDepthDisplayMode = (SounderCommon.DepthDisplayOptions)Enum.Parse(typeof(DepthDisplayOptions), lsDepthDisplay);
      
      string lsDepthLine = _app.GetStringProperty("selDepthLine");
      if (lsDepthLine == "On")
          myDepthLineVisible = true;
      else
          myDepthLineVisible = false;

      string lsFishAlarm = _app.GetStringProperty("selFishAlarm");
        if (lsFishAlarm == "On")
            myFishAlarmOn = true;
        else
            myFishAlarmOn = false;
        
      string lsFishFilter = _app.GetStringProperty("selFishFilter");
      if(lsFishFilter != "")
        myFishFilter = (SounderCommon.FishFilterOptions)Enum.Parse(typeof(FishFilterOptions), lsFishFilter);
      string lsFishIcons = _app.GetStringProperty("selFishIcons");
      if (lsFishIcons == "On")
          myFishIconsOn = true;
      else
          myFishIconsOn = false;

      // Int32.Parse is used here, so a non-numeric stored palette throws; an empty one gives
      // palette 7.
      string lsColorPalette = _app.GetStringProperty("ColorPalette");
      if (lsColorPalette == "")
          myColorPalette = 7;
      else
          myColorPalette = Int32.Parse(lsColorPalette);

      // An empty stored scroll speed selects Fast; otherwise the stored name is parsed and its
      // integer value given to the pane.
      string lsScrollSpeed = _app.GetStringProperty("cmbScrollSpeed");
      if(lsScrollSpeed == "")
        _pane.ScrollSpeed = (int)ScrollSpeedOptions.Fast;
      else
      _pane.ScrollSpeed = (int)(ScrollSpeedOptions)Enum.Parse(typeof(ScrollSpeedOptions), lsScrollSpeed);
    }

    /// <summary>
    /// Replays every stored setting onto the scopes and menu with saving switched off.
    /// UpdateDisplayModeView runs last because it relayouts panels and subscriptions from the
    /// values the earlier calls set.
    /// </summary>
    private void RefreshViewState()
    {
      // switch off writing to BAG while the view is refreshed
      myBagEnabled = false;

      UpdateFishAlarmView();
      UpdateFishIconsView();
      UpdateFishFilterView();
      UpdateModeView();
      UpdateAScopeModeView();
      UpdateDepthDisplayModeView();
      UpdateFrequencyView();
      UpdateGain50View();
      UpdateGain200View();
      UpdateGainMixedView();
      UpdateAScopeWidthView();
      UpdateAutoRangeView();
      // Current and new shift are passed equal, so the ruler is updated but the device is not
      // told.
      UpdateRangeShiftView(myRangeSounderShift.Range, myRangeSounderShift.Range);

      UpdateDisplayModeView();

      // finally - switch writing to BAG back on
      myBagEnabled = true;
    }

    /// <summary>
    /// Builds the menu callbacks as one ArrayList in the order listed; GetMenu receives them in
    /// exactly this order, so reordering changes the list it is given.
    /// </summary>
    private ArrayList GetApplicationMenuDelegates()
    {
      Delegate[] delegates = new Delegate[] {
       
        new MultiChangedEventHandler
                (this.DummyDelegate0),
        new MultiChangedEventHandler
                (this.SetMode),
        new MultiChangedEventHandler
                (this.SetFrequency),

        new MultiChangedEventHandler
                (this.SetGain200Save),
        new MultiChangedEventHandler
                (this.SetThreshold200Save),
        new MultiChangedEventHandler
                (this.SetGain50Save),
        new MultiChangedEventHandler
                (this.SetThreshold50Save),

        new MultiChangedEventHandler
                (this.GoToGainAndFiltersMenu),
        new ValueChangedEventHandler
                (this.SetGain200Temporary),
        new ValueChangedEventHandler
                (this.SetThreshold200Temporary),
        new ValueChangedEventHandler
                (this.SetGain50Temporary),
        new ValueChangedEventHandler
                (this.SetThreshold50Temporary),
        new MultiChangedEventHandler
                (this.SetInterferenceFilter),
        new MultiChangedEventHandler
                (this.SetNoiseFilter),
        new MultiChangedEventHandler
                (this.SetRangeShift),
        new MultiChangedEventHandler
                (this.SetSplitRatio),
        new MultiChangedEventHandler
                (this.SetDisplayMode),
        new MultiChangedEventHandler
                (this.SetZoomRange),
        new MultiChangedEventHandler
                (this.GoToRangeZoomSplitMenu),
        new MultiChangedEventHandler
                (this.SetZoomShift),
        new MultiChangedEventHandler
                (this.GoToMainMenu),

        new MultiChangedEventHandler
                (this.SetAScopeMode),
        new MultiClickedEventHandler
                (this.ManualSettingButtonClick),
        new MultiChangedEventHandler
                (this.SetDepthLineVisibility),
        new MultiChangedEventHandler
                (this.GoToDisplayMenu),
        new MultiChangedEventHandler
                (this.MoveDepthLine),
        new MultiChangedEventHandler
                (this.SetFishAlarm),
        new MultiChangedEventHandler
                (this.SetFishFilter),
        new MultiChangedEventHandler
                (this.SetFishIcons),
        new MultiChangedEventHandler
                (this.SetScrollspeed),
        new MultiChangedEventHandler
                (this.SetColorPalette),
        new MultiChangedEventHandler
                (this.GoToSettingsMenu),
        new MultiChangedEventHandler
                (this.GoToAdvancedMenu),
        new MultiChangedEventHandler
                (this.SetFishSensitivity),
        new MultiChangedEventHandler
                (this.SetPulseLength),
        new MultiChangedEventHandler
                (this.SetPulsePower),
        new MultiClickedEventHandler
                (this.SetSplitRatioButtonClick),
        new EventHandler
                (this.SetSplitRatioCancelClick),
        new EventHandler
                (this.SetSplitRatioOKClick),

        new MultiChangedEventHandler
                (this.SetAutoRange),

        new EventHandler
                (this.SetGain200Cancel),
        new EventHandler
                (this.SetGain200SaveAutoPopupClose),
        new EventHandler
                (this.SetGain50Cancel),
        new EventHandler
                (this.SetGain50SaveAutoPopupClose),
        new EventHandler
                (this.SetThreshold200Cancel),
        new EventHandler
                (this.SetThreshold200SaveAutoPopupClose),
        new EventHandler
                (this.SetThreshold50Cancel),
        new EventHandler
                (this.SetThreshold50SaveAutoPopupClose),
        new EventHandler
                (this.SetZoomRangeCancelClick),
        new EventHandler
                (this.SetZoomRangeOKClick),
        new EventHandler
                (this.SetZoomShiftCancelClick),
        new EventHandler
                (this.SetZoomShiftOKClick),
        new MultiClickedEventHandler
                (this.SetZoomRangeButtonClick),
        new MultiClickedEventHandler
                (this.SetZoomShiftButtonClick),
        new EventHandler
                (this.MoveDepthLineCancelClick),
        new EventHandler
                (this.MoveDepthLineOKClick),
        new MultiClickedEventHandler
                (this.SetRangeShiftButtonClick),
        new EventHandler
                (this.SetRangeShiftCancelClick),
        new EventHandler
                (this.SetRangeShiftOKClick),

        new MultiChangedEventHandler
                (this.SetDepthDisplayMode),
        new MultiChangedEventHandler
                (this.SetAScopeWidth),
        new MultiClickedEventHandler
                (this.SetAScopeWidthButtonClick),
        new EventHandler
                (this.SetAScopeWidthCancelClick),
        new EventHandler
                (this.SetAScopeWidthOKClick),

        // gain mixed
        new MultiChangedEventHandler
                (this.SetGainMixedSave),
        new ValueChangedEventHandler
                (this.SetGainMixedTemporary),
        new EventHandler
                (this.SetGainMixedCancel),
        new EventHandler
                (this.SetGainMixedSaveAutoPopupClose),
        // threshold mixed
        new MultiChangedEventHandler
                (this.SetThresholdMixedSave),
        new ValueChangedEventHandler
                (this.SetThresholdMixedTemporary),
        new EventHandler
                (this.SetThresholdMixedCancel),
        new EventHandler
                (this.SetThresholdMixedSaveAutoPopupClose),


      };

      // The typed array is copied into an ArrayList because GetMenu takes one.
      ArrayList retVal = new ArrayList();
      retVal.AddRange(delegates);

      return retVal;
    }

    /// <summary>
    /// For adjustable or enumerated buttons the chosen DomainData is shown as button text before
    /// the Not Implemented message box appears.
    /// </summary>
    private void DummyDelegate0(object sender, MultiChangedEventArgs e)
    {
      MultiButton mybtnSender = (MultiButton)sender;

      if (mybtnSender.Type == ButtonType.AdjustableWithUpDown ||
          mybtnSender.Type == ButtonType.EnumeratedWithUpDown ||
          mybtnSender.Type == ButtonType.AdjustableWithSlider
          )
      {
          mybtnSender.AdditionalButtonText = e.EventTemplate.DomainData;
      }
      MessageBox.Show("Not Implemented Yet");
    }

    /// <summary>
    /// DomainData must be a ModeOptions name; the button then shows the template's Text.
    /// </summary>
    private void SetMode(object sender, MultiChangedEventArgs e)
    {
      SounderCommon.ModeOptions lomoValue = (SounderCommon.ModeOptions)Enum.Parse(typeof(SounderCommon.ModeOptions), e.EventTemplate.DomainData);
      SetModeState(lomoValue);
      ((MultiButton)sender).AdditionalButtonText = e.EventTemplate.Text;
    }

    /// <summary>
    /// Ignored until construction completes; otherwise it applies the mode through UpdateModeView.
    /// </summary>
    private void SetModeState(SounderCommon.ModeOptions newmode) 
    {
      if (!this.myConstructionComplete)
      {
        return;
      }
      myMode = newmode;
      UpdateModeView();
    }

    /// <summary>
    /// Sets the chosen frequency on both subscriptions and sends it. It then loads that frequency's
    /// gain and threshold into all four scopes and marks the left scopes as mixed only for Mixed.
    /// The selection is saved as the DomainData text.
    /// </summary>
    private void SetFrequency(object sender, MultiChangedEventArgs e)
    {
      string value = e.EventTemplate.DomainData;
      myFrequency = (SounderCommon.FrequencyOptions)Enum.Parse(typeof(SounderCommon.FrequencyOptions), value);
      ((MultiButton)sender).AdditionalButtonText = e.EventTemplate.Text;

      if (mySubscription != null)
      {
        switch (myFrequency)
        {
            case FrequencyOptions.KHz200:
                mySubscription.Frequency = SounderPingFrequencys._200_Khz;
                break;

            case FrequencyOptions.KHz50:
                mySubscription.Frequency = SounderPingFrequencys._50_Khz;
                break;

            case FrequencyOptions.Mixed:
                mySubscription.Frequency = SounderPingFrequencys.Auto;
                break;
        }

        mySubscription.UpdateSubscription();
      }

      if (mySubscriptionLeft != null)
      {
        switch (myFrequency)
        {
            case FrequencyOptions.KHz200:
                mySubscriptionLeft.Frequency = SounderPingFrequencys._200_Khz;
                break;

            case FrequencyOptions.KHz50:
                mySubscriptionLeft.Frequency = SounderPingFrequencys._50_Khz;
                break;

            case FrequencyOptions.Mixed:
                mySubscriptionLeft.Frequency = SounderPingFrequencys.Auto;
                break;
        }

        mySubscriptionLeft.UpdateSubscription();
      }
      // Gains are set through GainNoChangeEvent, not Gain.
      switch (myFrequency)
      {
        case FrequencyOptions.KHz200:
          _pane.usrScopeA.GainNoChangeEvent = myGain200;
          _pane.usrScopeA.Threshold = myThreshold200;

          _pane.usrScopeSonar.GainNoChangeEvent = myGain200;
          _pane.usrScopeSonar.Threshold = myThreshold200;

          _pane.usrScopeALeft.GainNoChangeEvent = myGain200;
          _pane.usrScopeALeft.Threshold = myThreshold200;

          _pane.usrScopeSonarLeft.GainNoChangeEvent = myGain200;
          _pane.usrScopeSonarLeft.Threshold = myThreshold200;
          _pane.usrScopeALeft.IsMixedFrequency = false;
          _pane.usrScopeSonarLeft.IsMixedFrequency = false;
          break;

        case FrequencyOptions.KHz50:
          _pane.usrScopeA.GainNoChangeEvent = myGain50;
          _pane.usrScopeA.Threshold = myThreshold50;

          _pane.usrScopeSonar.GainNoChangeEvent = myGain50;
          _pane.usrScopeSonar.Threshold = myThreshold50;

          _pane.usrScopeALeft.GainNoChangeEvent = myGain50;
          _pane.usrScopeALeft.Threshold = myThreshold50;

          _pane.usrScopeSonarLeft.GainNoChangeEvent = myGain50;
          _pane.usrScopeSonarLeft.Threshold = myThreshold50;
          _pane.usrScopeALeft.IsMixedFrequency = false;
          _pane.usrScopeSonarLeft.IsMixedFrequency = false;
          break;

        case FrequencyOptions.Mixed:
          _pane.usrScopeA.GainNoChangeEvent = myGainMixed;
          _pane.usrScopeA.Threshold = myThresholdMixed;

          _pane.usrScopeSonar.GainNoChangeEvent = myGainMixed;
          _pane.usrScopeSonar.Threshold = myThresholdMixed;

          _pane.usrScopeALeft.GainNoChangeEvent = myGainMixed;
          _pane.usrScopeALeft.Threshold = myThresholdMixed;

          _pane.usrScopeSonarLeft.GainNoChangeEvent = myGainMixed;
          _pane.usrScopeSonarLeft.Threshold = myThresholdMixed;
          _pane.usrScopeALeft.IsMixedFrequency = true;
          _pane.usrScopeSonarLeft.IsMixedFrequency = true;
          break;
      }
      // The raw DomainData text is saved, and InitialiseStateVariables parses it back with
      // Enum.Parse.
      BagIt("selFrequency", value);
    }

    /// <summary>
    /// Slider values are applied and saved as they move (the Temporary handlers), so nothing is
    /// left to do on save.
    /// </summary>
    private void SetGain50Save(object sender, MultiChangedEventArgs e)
    {
      // don't do anything, we already have been changed interactively.
    }

    private void SetGain50SaveAutoPopupClose(object sender, EventArgs e)
    {
      // don't do anything, we already have been changed interactively.
    }
    
    /// <summary>
    /// Cancel pattern shared by all gain and threshold sliders: stop the slider, put back the value
    /// captured in ManualSettingButtonClick, refresh the scopes, save it, and restore the pre-edit
    /// mode.
    /// </summary>
    private void SetGain50Cancel(object sender, EventArgs e)
    {
      base.CancelSlider();

      MultiButton mybtnSender = (MultiButton)sender;
      mybtnSender.AdditionalButtonText = mySliderPreserve.ToString(CultureInfo.InvariantCulture);
      myGain50 = mySliderPreserve;
      UpdateGain50View();

      BagIt("sldGain50", mySliderPreserve.ToString(CultureInfo.InvariantCulture));

      RestoreMode();
    }

    /// <summary>
    /// Applied only while the base class reports the slider still active and only when the value
    /// really changed; each change is shown on the button, applied to the scopes and saved at once.
    /// </summary>
    private void SetGain50Temporary(object sender, ValueChangedEventArgs e)
    {
      if (base.SliderStillActive(e))
      {
        int newval = Convert.ToInt32(e.NewValue);
        if (myGain50 != newval)
        {
          myGain50 = newval;
          MultiButton mybtnSender = (MultiButton)sender;
          mybtnSender.AdditionalButtonText = newval.ToString(CultureInfo.InvariantCulture);
          UpdateGain50View();
          BagIt("sldGain50", newval.ToString(CultureInfo.InvariantCulture));
        }
      }
    }

    private void SetGain200Save(object sender, MultiChangedEventArgs e)
    {
      // don't do anything, we already have been changed interactively.
    }

    private void SetGain200SaveAutoPopupClose(object sender, EventArgs e)
    {
      // don't do anything, we already have been changed interactively.
    }
    
    private void SetGain200Cancel(object sender, EventArgs e)
    {
      base.CancelSlider();

      MultiButton mybtnSender = (MultiButton)sender;
      mybtnSender.AdditionalButtonText = mySliderPreserve.ToString(CultureInfo.InvariantCulture);
      myGain200 = mySliderPreserve;
      UpdateGain200View();

      BagIt("sldGain200", mySliderPreserve.ToString(CultureInfo.InvariantCulture));

      RestoreMode();
    }

    /// <summary>
    /// Same live-update pattern as SetGain50Temporary, for the 200 kHz gain.
    /// </summary>
    private void SetGain200Temporary(object sender, ValueChangedEventArgs e)
    {
      if (base.SliderStillActive(e))
      {
        int newval = Convert.ToInt32(e.NewValue);
        if (myGain200 != newval)
        {
          myGain200 = newval;
            MultiButton mybtnSender = (MultiButton)sender;
          mybtnSender.AdditionalButtonText = newval.ToString(CultureInfo.InvariantCulture);

          // update the gains in the GUI.
          UpdateGain200View();

          BagIt("sldGain200", newval.ToString(CultureInfo.InvariantCulture));
        }
      }
    }

    private void SetGainMixedSave(object sender, MultiChangedEventArgs e)
    {
      // don't do anything, we already have been changed interactively.
    }

    private void SetGainMixedSaveAutoPopupClose(object sender, EventArgs e)
    {
      // don't do anything, we already have been changed interactively.
    }
    
    private void SetGainMixedCancel(object sender, EventArgs e)
    {
      base.CancelSlider();

      MultiButton mybtnSender = (MultiButton)sender;
      mybtnSender.AdditionalButtonText = mySliderPreserve.ToString(CultureInfo.InvariantCulture);
      myGainMixed = mySliderPreserve;
      UpdateGainMixedView();

      BagIt("sldGainMixed", mySliderPreserve.ToString(CultureInfo.InvariantCulture));

      RestoreMode();
    }

    /// <summary>
    /// Same live-update pattern for the mixed-frequency gain; it reaches the scopes only while the
    /// frequency is Mixed.
    /// </summary>
    private void SetGainMixedTemporary(object sender, ValueChangedEventArgs e)
    {
      if (base.SliderStillActive(e))
      {
        int newval = Convert.ToInt32(e.NewValue);
        if (myGainMixed != newval)
        {
          myGainMixed = newval;
            MultiButton mybtnSender = (MultiButton)sender;
          mybtnSender.AdditionalButtonText = newval.ToString(CultureInfo.InvariantCulture);

          // update the gains in the GUI.
          UpdateGainMixedView();

          BagIt("sldGainMixed", newval.ToString(CultureInfo.InvariantCulture));
        }
      }
    }

    private void SetThresholdMixedSave(object sender, MultiChangedEventArgs e)
    {
      // don't do anything, we already have been changed interactively.
    }

    private void SetThresholdMixedSaveAutoPopupClose(object sender, EventArgs e)
    {
      // don't do anything, we already have been changed interactively.
    }
    
    private void SetThresholdMixedCancel(object sender, EventArgs e)
    {
      base.CancelSlider();

      MultiButton mybtnSender = (MultiButton)sender;
      mybtnSender.AdditionalButtonText = mySliderPreserve.ToString(CultureInfo.InvariantCulture);
      myThresholdMixed = mySliderPreserve;
      UpdateThresholdMixedView();

      BagIt("sldThresholdMixed", mySliderPreserve.ToString(CultureInfo.InvariantCulture));

      RestoreMode();
    }

    /// <summary>
    /// Live update for the mixed threshold; UpdateThresholdMixedView applies it only while the
    /// frequency is Mixed.
    /// </summary>
    private void SetThresholdMixedTemporary(object sender, ValueChangedEventArgs e)
    {
      if (base.SliderStillActive(e))
      {
        int newval = Convert.ToInt32(e.NewValue);
        if (myThresholdMixed != newval)
        {
          myThresholdMixed = newval;
            MultiButton mybtnSender = (MultiButton)sender;
          mybtnSender.AdditionalButtonText = newval.ToString(CultureInfo.InvariantCulture);

          // update the gains in the GUI.
          UpdateThresholdMixedView();

          BagIt("sldThresholdMixed", newval.ToString(CultureInfo.InvariantCulture));
        }
      }
    }

    private void SetThreshold50Save(object sender, MultiChangedEventArgs e)
    {
      // don't do anything, we already have been changed interactively.
    }

    private void SetThreshold50SaveAutoPopupClose(object sender, EventArgs e)
    {
      // don't do anything, we already have been changed interactively.
    }
    
    private void SetThreshold50Cancel(object sender, EventArgs e)
    {
      base.CancelSlider();

      MultiButton mybtnSender = (MultiButton)sender;
      mybtnSender.AdditionalButtonText = mySliderPreserve.ToString(CultureInfo.InvariantCulture);
      myThreshold50 = mySliderPreserve;
      UpdateThreshold50View();

      BagIt("sldThreshold50", mySliderPreserve.ToString(CultureInfo.InvariantCulture));

      RestoreMode();
    }

    /// <summary>
    /// Live update for the 50 kHz threshold; in SplitScreen it goes to the left scopes, otherwise
    /// to all scopes only at 50 kHz.
    /// </summary>
    private void SetThreshold50Temporary(object sender, ValueChangedEventArgs e)
    {
      if (base.SliderStillActive(e))
      {
        int newval = Convert.ToInt32(e.NewValue);
        if (myThreshold50 != newval)
        {
          myThreshold50 = newval;
            MultiButton mybtnSender = (MultiButton)sender;
          mybtnSender.AdditionalButtonText = newval.ToString(CultureInfo.InvariantCulture);

          // update the gains in the GUI.
          UpdateThreshold50View();

          BagIt("sldThreshold50", newval.ToString(CultureInfo.InvariantCulture));
        }
      }
    }

    private void SetThreshold200Save(object sender, MultiChangedEventArgs e)
    {
      // don't do anything, we already have been changed interactively.
    }

    private void SetThreshold200SaveAutoPopupClose(object sender, EventArgs e)
    {
      // don't do anything, we already have been changed interactively.
    }
    
    private void SetThreshold200Cancel(object sender, EventArgs e)
    {
      base.CancelSlider();

      MultiButton mybtnSender = (MultiButton)sender;
      mybtnSender.AdditionalButtonText = mySliderPreserve.ToString(CultureInfo.InvariantCulture);
      myThreshold200 = mySliderPreserve;
      UpdateThreshold200View();

      BagIt("sldThreshold200", mySliderPreserve.ToString(CultureInfo.InvariantCulture));

      RestoreMode();
    }

    /// <summary>
    /// Live update for the 200 kHz threshold; it reaches the scopes whenever the frequency is not
    /// 50 kHz.
    /// </summary>
    private void SetThreshold200Temporary(object sender, ValueChangedEventArgs e)
    {
      if (base.SliderStillActive(e))
      {
        int newval = Convert.ToInt32(e.NewValue);
        if (myThreshold200 != newval)
        {
          myThreshold200 = newval;
            MultiButton mybtnSender = (MultiButton)sender;
          mybtnSender.AdditionalButtonText = newval.ToString(CultureInfo.InvariantCulture);

          // update the gains in the GUI.
          UpdateThreshold200View();

          BagIt("sldThreshold200", newval.ToString(CultureInfo.InvariantCulture));
        }
      }
    }

    /// <summary>
    /// Puts back the mode captured when the slider edit began, both in the controller and on the
    /// main panel's Auto button, using the mode value as the child index.
    /// </summary>
    private void RestoreMode()
    {
        SetModeState(myModePreserve);

      MultiButton mybtnAuto = _pane.ApplicationMenu.GetButton("MainPanel", "btnAuto");
      mybtnAuto.CurrentSelectedChildIndex = (int)myModePreserve;
      mybtnAuto.AdditionalButtonText = mybtnAuto.GetChildAtIndex(mybtnAuto.CurrentSelectedChildIndex).Text;
    }

    /// <summary>
    /// Opens a manual slider edit. The button's current number becomes both the slider position and
    /// the cancel value, the current mode is remembered, and the mode switches to Manual. When
    /// called with the controller as sender the cast gives null, so only the mode switch happens.
    /// </summary>
    private void ManualSettingButtonClick(object sender, EventArgs e)
    {
      base.StartSlider();
      MultiButton mybtnSender = sender as MultiButton;
      
      if (mybtnSender != null)
      {
          int liValue = 0;

          if (Int32.TryParse(mybtnSender.AdditionalButtonText, out liValue))
          {
              mybtnSender.SliderValue = liValue;

              // save to class variable used for cancel operation.
              mySliderPreserve = liValue;
          }
      }

      // The Auto button is set to show Manual, and Manual is the state set just after.
      MultiButton mybtnAuto = _pane.ApplicationMenu.GetButton("MainPanel", "btnAuto");
      // The Auto button's child index is read as a ModeOptions value, so the children must be in
      // enum order.
      myModePreserve = (SounderCommon.ModeOptions)mybtnAuto.CurrentSelectedChildIndex;
      mybtnAuto.CurrentSelectedChildIndex = (int)SounderCommon.ModeOptions.Manual;
      mybtnAuto.AdditionalButtonText = mybtnAuto.GetChildAtIndex(mybtnAuto.CurrentSelectedChildIndex).Text;
      SetModeState(SounderCommon.ModeOptions.Manual);
    }
    
    private void SetInterferenceFilter(object sender, MultiChangedEventArgs e)
    {
      MessageBox.Show("Not Implemented Yet - waiting for implementation in Sounder controller");
      ((MultiButton)sender).AdditionalButtonText = e.EventTemplate.DomainData;
    }

    /// <summary>
    /// Clears both auto gain flags on all four scopes; Manual mode uses this.
    /// </summary>
    private void SetAutoGainOff()
    {
      _pane.usrScopeA.IsAutoCruising = false;
      _pane.usrScopeA.IsAutoFishing = false;

      _pane.usrScopeALeft.IsAutoCruising = false;
      _pane.usrScopeALeft.IsAutoFishing = false;

      _pane.usrScopeSonar.IsAutoCruising = false;
      _pane.usrScopeSonar.IsAutoFishing = false;

      _pane.usrScopeSonarLeft.IsAutoCruising = false;
      _pane.usrScopeSonarLeft.IsAutoFishing = false;
    }

    /// <summary>
    /// Sets cruising auto gain on all four scopes and reapplies the three gain values. The fishing
    /// flag is left as it is.
    /// </summary>
    private void SetAutoGainCruisingOn()
    {
      _pane.usrScopeA.IsAutoCruising = true;
      _pane.usrScopeALeft.IsAutoCruising = true;
      _pane.usrScopeSonar.IsAutoCruising = true;
      _pane.usrScopeSonarLeft.IsAutoCruising = true;
      UpdateGain200View();
      UpdateGain50View();
      UpdateGainMixedView();
    }

    /// <summary>
    /// Fishing counterpart of SetAutoGainCruisingOn; the cruising flag is left as it is.
    /// </summary>
    private void SetAutoGainFishingOn()
    {
      _pane.usrScopeA.IsAutoFishing = true;
      _pane.usrScopeALeft.IsAutoFishing = true;
      _pane.usrScopeSonar.IsAutoFishing = true;
      _pane.usrScopeSonarLeft.IsAutoFishing = true;

      UpdateGain200View();
      UpdateGain50View();
      UpdateGainMixedView();
    }

    #region ( range management functions. )
    /// <summary>
    /// Only the exact text On enables auto range; the button then shows the template's Text.
    /// </summary>
    private void SetAutoRange(object sender, MultiChangedEventArgs e)
    {
      // chnage Range state
      bool isOn = (e.EventTemplate.DomainData == "On");

      // perform GUI related IsRangeAuto (usercontrols) and RangeAuto buttons. - set by AutoRangeXXX
      if (isOn)
      {
        AutoRangeEnable();
      }
      else
      {
        AutoRangeDisable();
      }

      // set the text
      ((MultiButton)sender).AdditionalButtonText = e.EventTemplate.Text;
    }

    /// <summary>
    /// Opens a range shift edit. The shown value and the auto range state are captured so Cancel
    /// can restore both, because SetRangeShift turns auto range off.
    /// </summary>
    private void SetRangeShiftButtonClick(object sender, EventArgs e)
    {
      MultiButton mybtnSender = (MultiButton)sender;
      mybtnSender.UpDownValue = _pane.usrRange.RangeShiftCurrentUnits.ToString(CultureInfo.InvariantCulture);

      // preserve the state of Range Auto(on off) -  also for range zoom onclick ("On" 0 State)
      myAutoRangeStatePreserve = _pane.ApplicationMenu.GetButton("RangeZoomSplitPanel", "btnAutoRange").CurrentSelectedChildIndex;

      // preserve the Range: not shift
      myRangeShiftPreserve = _pane.usrRange.RangeShift;

    }
    
    /// <summary>
    /// Restores the pre-edit shift if one was captured, in centimetres and display units, and sends
    /// it to the device if it changed. The auto range state from the edit's start is restored
    /// either way.
    /// </summary>
    private void SetRangeShiftCancelClick(object sender, EventArgs e)
    {
      // restore 'Range AUto' State "On" - we pushed it off onclick (was preserved in myAutoRangeStatePreserve)
      if (myRangeShiftPreserve != GUI_CONTROL_NULL)
      {
        // save this for the viewstate update.
        int liCurrentRangeShift = _pane.usrRange.RangeShift;

        MultiButton mybtnSender = (MultiButton)sender;

        mybtnSender.AdditionalButtonText = CentimetersToCurrentUnitsString(myRangeShiftPreserve);

        myRangeSounderShift.Range = myRangeShiftPreserve;

        myRangeSounderShift.RangeCurrentUnits = CentimetersToCurrentUnitsInt(myRangeShiftPreserve);

        UpdateRangeShiftView(liCurrentRangeShift, myRangeShiftPreserve);

        myRangeShiftPreserve = GUI_CONTROL_NULL;
      }

      if (myAutoRangeStatePreserve == ON_OFF_BUTTON_ON)
      {
        AutoRangeEnable();
      }
      else
      {
        AutoRangeDisable();
      }
    }

    /// <summary>
    /// Keeps the new shift by discarding the cancel value.
    /// </summary>
    private void SetRangeShiftOKClick(object sender, EventArgs e)
    {
      myRangeShiftPreserve = GUI_CONTROL_NULL;
    }

    /// <summary>
    /// Read user input and generate the new according range
    /// and depth line location if necessary.
    /// </summary>
    private void SetRangeShift(object sender, MultiChangedEventArgs e)
    {
      // A manual shift always turns auto range off, and the off state is saved below.
      AutoRangeDisable();
      // preserve range
      // save this for the viewstate update.
      int liCurrentRangeShift = _pane.usrRange.RangeShift;

      // Only the first step of an edit stores the cancel value, so repeated presses still cancel
      // back to the shift before the edit.
      if (myRangeShiftPreserve == GUI_CONTROL_NULL)
      {
        myRangeShiftPreserve = liCurrentRangeShift;
      }

      // DomainData starting with DOWN steps the shift down; the exact text ZERO then overrides the
      // stepped result with 0.
      bool isDown = e.EventTemplate.DomainData.StartsWith("DOWN");
      RangeSounder lrRangeSounder = myAutoRange.GetRangeSteppedNormal(liCurrentRangeShift, isDown, true);

      MultiButton mybtnSender = (MultiButton)sender;
      if (e.EventTemplate.DomainData == "ZERO")
      {
        lrRangeSounder.Range = 0;
        lrRangeSounder.RangeCurrentUnits = 0;
      }

      mybtnSender.AdditionalButtonText = CentimetersToCurrentUnitsString(lrRangeSounder.Range);
      mybtnSender.UpDownValue = mybtnSender.AdditionalButtonText;

      BagIt("selRangeAuto", "Off");

      // set the value
      myRangeSounderShift.RangeCurrentUnits = lrRangeSounder.RangeCurrentUnits;
      myRangeSounderShift.Range = lrRangeSounder.Range;
      myRangeSounderShift.RangeUnitsDisplay = lrRangeSounder.RangeUnitsDisplay;
   
      // The old shift is passed along so the device is updated only when the shift actually
      // changed.
      UpdateRangeShiftView(liCurrentRangeShift, lrRangeSounder.Range);
    }

    /// <summary>
    /// Loads the button's up/down field with the A-scope's share, 100 minus the sonar ratio.
    /// </summary>
    private void SetAScopeWidthButtonClick(object sender, EventArgs e)
    {
      MultiButton mybtnSender = (MultiButton)sender;
      mybtnSender.UpDownValue = GetAScopeWidthString(myAScopeRatio);
    }

    private void SetAScopeWidthClick(object sender, EventArgs e)
    {
      MultiButton mybtnSender = (MultiButton)sender;
      mybtnSender.UpDownValue = GetAScopeWidthString(myAScopeRatio);
    }

    /// <summary>
    /// Restores the pre-edit ratio, saves it and resizes both A-scopes, then ends the edit.
    /// </summary>
    private void SetAScopeWidthCancelClick(object sender, EventArgs e)
    {
      if (myAScopeRatioPreserve != GUI_CONTROL_NULL)
      {

        // restore the control.
        MultiButton mybtnSender = (MultiButton)sender;

        // restore the variables
        myAScopeRatio = myAScopeRatioPreserve;
        BagIt("AScopeWidth", myAScopeRatio.ToString(CultureInfo.InvariantCulture));

        // restore the gui elements
        mybtnSender.AdditionalButtonText = GetAScopeWidthString(myAScopeRatio);

        // update the controls, calculate the new ratio.
        UpdateAScopeWidth(_pane.pnlScopesRight, _pane.pnlScopeA, myAScopeRatioPreserve);
        UpdateAScopeWidth(_pane.pnlScopesLeft, _pane.pnlScopeALeft, myAScopeRatioPreserve);

        myAScopeRatioPreserve = GUI_CONTROL_NULL;
      }
    }

    private void SetAScopeWidthOKClick(object sender, EventArgs e)
    {
      myAScopeRatioPreserve = GUI_CONTROL_NULL;
    }


    /// <summary>
    /// Steps the A-scope ratio by 10 within 10 to 90 and resizes both A-scopes. A DomainData
    /// starting with DOWN adds 10 to the sonar's share, so the A-scope gets narrower.
    /// </summary>
    private void SetAScopeWidth(object sender, MultiChangedEventArgs e)
    {
      if (myAScopeRatioPreserve == GUI_CONTROL_NULL)
      {
        myAScopeRatioPreserve = myAScopeRatio;
      }

      bool isDown = e.EventTemplate.DomainData.StartsWith("DOWN");
      myAScopeRatio = GetNewSplitRatio(_pane.pnlScopesRight, myAScopeRatio, isDown);
      BagIt("AScopeWidth", myAScopeRatio.ToString(CultureInfo.InvariantCulture));

      MultiButton mybtnSender = (MultiButton)sender;
      mybtnSender.AdditionalButtonText = GetAScopeWidthString(myAScopeRatio);
      mybtnSender.UpDownValue = mybtnSender.AdditionalButtonText;

      SynchronizeAScopes();
    }

    /// <summary>
    /// Gives the docked panel what is left after the sonar's share, or 0 when the A-scope is Off:
    /// parent 800 at ratio 70 gives 800 − 560 = 240.
    /// </summary>
    private void UpdateAScopeWidth(NavsuitePanel prParentControl, NavsuitePanel prDockedControl, int prRatio)
    {
      int liDockedWidth = 0;

      if (myAScopeMode != AScopeOptions.Off)
      {
        liDockedWidth = prParentControl.Width - (int)(prParentControl.Width *
          (prRatio / 100.0d));
      }

      prDockedControl.Width = liDockedWidth;
    }

    /// <summary>
    /// The stored ratio is the sonar's share; the button shows the A-scope's: 70 shows 30.
    /// </summary>
    private string GetAScopeWidthString(int prValue)
    {
      return (100 - prValue).ToString();
    }

    /// <summary>
    /// Loads the split ratio button's up/down field with the left panel's share for the current
    /// display mode.
    /// </summary>
    private void SetSplitRatioButtonClick(object sender, EventArgs e)
    {
      // call the function to get the gui value for the ratio.
      int liRatio = GetCurrentSplitRatio();

      MultiButton mybtnSender = (MultiButton)sender;
      mybtnSender.UpDownValue = GetSplitRatioString(liRatio);
    }

    private void SetSplitRatioClick(object sender, EventArgs e)
    {
      // call the function to get the gui value for the ratio.
      int liRatio = GetCurrentSplitRatio();

      MultiButton mybtnSender = (MultiButton)sender;
      mybtnSender.UpDownValue = GetSplitRatioString(liRatio);
    }

    /// <summary>
    /// Restores and saves the pre-edit split ratio for the current mode and resizes the right
    /// panel, then ends the edit.
    /// </summary>
    private void SetSplitRatioCancelClick(object sender, EventArgs e)
    {      
      if (mySplitRatioPreserve != GUI_CONTROL_NULL)
      {
        // restore the control.
        MultiButton mybtnSender = (MultiButton)sender;

        mybtnSender.AdditionalButtonText = GetSplitRatioString(mySplitRatioPreserve);
        SetCurrentSplitRatio(mySplitRatioPreserve);

        UpdateSplitRatio(_pane.pnlScopes, _pane.pnlScopesRight, mySplitRatioPreserve);
        mySplitRatioPreserve = GUI_CONTROL_NULL;
      }
    }

    private void SetSplitRatioOKClick(object sender, EventArgs e)
    {
      mySplitRatioPreserve = GUI_CONTROL_NULL;
    }

    /// <summary>
    /// Steps the current mode's split ratio by 10 within 10 to 90, saves it and resizes the right
    /// panel. The first step of an edit stores the cancel value.
    /// </summary>
    private void SetSplitRatio(object sender, MultiChangedEventArgs e)
    {
      int liSplitRatio = GetCurrentSplitRatio();

      // (save to cancel option)
      if (mySplitRatioPreserve == GUI_CONTROL_NULL)
      {
        mySplitRatioPreserve = GetCurrentSplitRatio();
      }

      bool isDown = e.EventTemplate.DomainData.StartsWith("DOWN");
      liSplitRatio = GetNewSplitRatio(_pane.pnlScopes, liSplitRatio, isDown);

      SetCurrentSplitRatio(liSplitRatio);

      MultiButton mybtnSender = (MultiButton)sender;

      mybtnSender.AdditionalButtonText = GetSplitRatioString(liSplitRatio);
      mybtnSender.UpDownValue = mybtnSender.AdditionalButtonText;

      UpdateSplitRatio(_pane.pnlScopes, _pane.pnlScopesRight, liSplitRatio);
    }

    /// <summary>
    /// Shows 100 minus the ratio, the share of the left panel.
    /// </summary>
    private string GetSplitRatioString(int prValue)
    {
      return (100 - prValue).ToString();
    }

    /// <summary>
    /// Adds or subtracts 10 and clamps to 10 to 90: 50 gives 60, 90 stays 90, 10 stepped down stays
    /// 10. The panel argument does not affect the result.
    /// </summary>
    private int GetNewSplitRatio(NavsuitePanel prControl, int prCurrentRatio, bool prIsIncrement)
    {
      int retVal = prCurrentRatio;

      if (prIsIncrement)
      {
        retVal += SPLIT_RATIO_LOWER_LIMIT;
      }
      else
      {
        retVal -= SPLIT_RATIO_LOWER_LIMIT;
      }
      
      retVal = retVal < SPLIT_RATIO_LOWER_LIMIT ? SPLIT_RATIO_LOWER_LIMIT : retVal;
      retVal = retVal > SPLIT_RATIO_UPPER_LIMIT ? SPLIT_RATIO_UPPER_LIMIT : retVal;

      return retVal;
    }

    /// <summary>
    /// Update the ratio information and save to BAG.
    /// </summary>
    private void UpdateSplitRatio(NavsuitePanel prParentControl, NavsuitePanel prDockedControl, int prRatio)
    {
      // The docked (right) panel gets the parent's width less the ratio share: parent 1000 at
      // ratio 40 gives 600.
      int liDockedWidth = prParentControl.Width - (int)(prParentControl.Width *
                                (prRatio/100.0d));
      prDockedControl.Width = liDockedWidth;

      SetCurrentSplitRatio(prRatio);
    }

    /// <summary>
    /// Each split display mode keeps its own ratio; Standard and any other mode get the 50 default,
    /// which is never saved.
    /// </summary>
    private int GetCurrentSplitRatio()
    {
      int retVal;

      switch (myDisplayMode)
      {
        case DisplayModeOptions.SonarBottom:
          retVal = mySplitRatioBottom;
          break;
        case DisplayModeOptions.SonarZoom:
          retVal = mySplitRatioZoom;
          break;
        case DisplayModeOptions.SplitScreen:
          retVal = mySplitRatio50200;
          break;
        default:
          retVal = SPLIT_RATIO_DEFAULT;
          break;
      }
      return retVal;
    }

    /// <summary>
    /// Stores and saves the ratio under the current mode's key; in Standard mode nothing is stored.
    /// </summary>
    private void SetCurrentSplitRatio(int prRatio)
    {
      switch (myDisplayMode)
      {
        case DisplayModeOptions.SonarBottom:
          mySplitRatioBottom = prRatio;
          BagIt("splitRatioBottom", prRatio.ToString());
          break;
        case DisplayModeOptions.SonarZoom:
          mySplitRatioZoom = prRatio;
          BagIt("splitRatioZoom", prRatio.ToString());
          break;
        case DisplayModeOptions.SplitScreen:
          mySplitRatio50200 = prRatio;
          BagIt("splitRatio50200", prRatio.ToString());
          break;
      }
    }

    /// <summary>
    /// Opens a manual range edit. The sender's up/down field gets the range in display units, and
    /// the mode switches to Manual; since the controller is passed as sender, no slider value is
    /// captured.
    /// </summary>
    private void SetManualRangeButtonClick(object sender, EventArgs e)
    {
      // call the function to get the gui value for the range. 
      MultiButton mybtnSender = (MultiButton)sender;
      mybtnSender.UpDownValue = CentimetersToCurrentUnitsString(_pane.usrRange.Range);
      ManualSettingButtonClick(this, EventArgs.Empty);
    }

    /// <summary>
    /// Restores the centimetre range and the shown value captured at the edit's start and sends the
    /// range to the device through UpdateRangeView.
    /// </summary>
    private void SetManualRangeCancelClick(object sender, EventArgs e)
    {
      if (myRangePreserve != GUI_CONTROL_NULL)
      {
        // restore the control.
        MultiButton mybtnSender = (MultiButton)sender;
        mybtnSender.AdditionalButtonText = CentimetersToCurrentUnitsString(myRangePreserve);

        // save this for the viewstate update.
        int liCurrentRange = _pane.usrRange.Range;

        _pane.usrRange.Range = myRangePreserve;
        _pane.usrRange.RangeCurrentUnits = myRangeDisplayPreserve;

        myRangeSounder.Range = myRangePreserve;
        myRangeSounder.RangeCurrentUnits = myRangeDisplayPreserve;

        UpdateRangeView(liCurrentRange, myRangePreserve);

        myRangePreserve = GUI_CONTROL_NULL;
      }
    }

    private void SetManualRangeOKClick(object sender, EventArgs e)
    {
      myRangePreserve = GUI_CONTROL_NULL;
    }

    /// <summary>
    /// Read user input and generate the new according range
    /// and depth line location if necessary.
    /// </summary>
    private void SetManualRange(object sender, MultiChangedEventArgs e)
    {
      // save this for the viewstate update.
      int liCurrentRange = _pane.usrRange.Range;

      // save to cancel option
      if (myRangePreserve == GUI_CONTROL_NULL)
      {
        // The displayed value is captured with the range so the ruler's number comes back exactly,
        // not recomputed.
        myRangePreserve = liCurrentRange;
        myRangeDisplayPreserve = _pane.usrRange.RangeCurrentUnits;
      }

      // Unlike the other up/down handlers, this needs DomainData to be exactly DOWN, not just
      // start with it.
      bool isDown = e.EventTemplate.DomainData == "DOWN";
      RangeSounder lrRangeSounder = myAutoRange.GetRangeSteppedNormal(liCurrentRange, isDown, false);

      MultiButton mybtnSender = (MultiButton)sender;
      mybtnSender.AdditionalButtonText = CentimetersToCurrentUnitsString(lrRangeSounder.Range);
      mybtnSender.UpDownValue = mybtnSender.AdditionalButtonText;

      // A manual range step saves auto range as off; the auto range flag and button themselves are
      // not changed here.
      BagIt("selRangeAuto", "Off");

      myRangeSounder.RangeCurrentUnits = lrRangeSounder.RangeCurrentUnits;
      myRangeSounder.Range = lrRangeSounder.Range;

      UpdateRangeView(liCurrentRange, lrRangeSounder.Range);
    }

    /// <summary>
    /// A function to handle numeric key names.
    /// </summary>
    public void SetRangeFromKeypad(Keys prKey)
    {
      // save this for the viewstate update.
      int liCurrentRange = _pane.usrRange.Range;
      // Only the numeric keypad plus and minus keys change the range; every other key returns
      // without changing anything.
      bool isDown = false;

      switch (prKey)
      {
        case Keys.Add:
          isDown = false;
          break;
        case Keys.Subtract:
          isDown = true;
          break;
        case Keys.Separator:
            return;
        default:
          return;
      }

      // For this one product code the keys work the other way round: plus steps down and minus
      // steps up.
      if (Torrimex.Navsuite.Common.AppSettingsHelper.Product == Torrimex.Navsuite.Common.ProductCode.m90)
      {
          isDown = !isDown;
      }

      RangeSounder lrRangeSounder = myAutoRange.GetRangeSteppedNormal(liCurrentRange, isDown, false);

      myRangeSounder.RangeCurrentUnits = lrRangeSounder.RangeCurrentUnits;
      myRangeSounder.Range = lrRangeSounder.Range;

      // The step also switches the mode to Manual before the new range is sent through
      // UpdateRange.
      ManualSettingButtonClick(this, EventArgs.Empty);
      UpdateRange(lrRangeSounder);
    }

    public void ArrowKeys(Keys prKey)
    {
      // future arrow key support for zoom offset !!
    }

    public void VesselButton()
    {
      // future vessel button support for depth line !!
    }

    /// <summary>
    /// DomainData must hold the mode name and the button label separated by "|"; text without a
    /// separator makes lrArr[1] throw after the mode name has already been saved.
    /// </summary>
    private void SetDisplayMode(object sender, MultiChangedEventArgs e)
    {
      string lsValue = e.EventTemplate.DomainData;

      string[] lrArr = lsValue.Split('|');

      BagIt("selDisplayMode", lrArr[0]);
      ((MultiButton)sender).AdditionalButtonText = lrArr[1];

      // The field is set before UpdateDisplayModeView because that method branches on it.
      myDisplayMode = (DisplayModeOptions)Enum.Parse(typeof(SounderCommon.DisplayModeOptions), lrArr[0]);

      UpdateDisplayModeView();
    }

    /// <summary>
    /// Loads the zoom range button's up/down field in display units.
    /// </summary>
    private void SetZoomRangeButtonClick(object sender, EventArgs e)
    {
      MultiButton mybtnSender = (MultiButton)sender;
      mybtnSender.UpDownValue = CentimetersToCurrentUnitsString(myZoomRange);
    }

    /// <summary>
    /// Steps the zoom range and keeps it only if the zoom window still fits. With range 2000 and
    /// shift 1500, a step to 1000 would end at 2500 and is ignored. The depth line is re-centred
    /// either way.
    /// </summary>
    private void SetZoomRange(object sender, MultiChangedEventArgs e)
    {
      bool isDown = e.EventTemplate.DomainData.StartsWith("DOWN");
      // save to cancel option
      if (myZoomRangePreserve == GUI_CONTROL_NULL)
      {
        myZoomRangePreserve = myZoomRange;
      }
      RangeSounder lrRangeSounder = myAutoRange.GetRangeSteppedZoom(myZoomRange, isDown);
      if ((lrRangeSounder.Range + myZoomShift) <= myRange)
      {
        myZoomRange = lrRangeSounder.Range;
        BagIt("rangeZoom", myZoomRange.ToString());

        // true makes UpdateZoomRangeview recompute the zoom offset around the current depth line.
        UpdateZoomRangeview(true);

        MultiButton mybtnSender = (MultiButton)sender;
        mybtnSender.AdditionalButtonText = lrRangeSounder.RangeCurrentUnits.ToString(CultureInfo.InvariantCulture);
        mybtnSender.UpDownValue = mybtnSender.AdditionalButtonText;
      }

      SetDepthLineZoomMode();
    }

    /// <summary>
    /// Restores the pre-edit zoom range and resends it to the left subscription, recomputing the
    /// offset around the depth line.
    /// </summary>
    private void SetZoomRangeCancelClick(object sender, EventArgs e)
    {
      if (myZoomRangePreserve != GUI_CONTROL_NULL)
      {
        // restore the control.
        MultiButton mybtnSender = (MultiButton)sender;
        mybtnSender.AdditionalButtonText = CentimetersToCurrentUnitsString(myZoomRangePreserve);

        myZoomRange = myZoomRangePreserve;
        UpdateZoomRangeview(true);

        myZoomRangePreserve = GUI_CONTROL_NULL;
      }
    }

    private void SetZoomRangeOKClick(object sender, EventArgs e)
    {
      myZoomRangePreserve = GUI_CONTROL_NULL;
    }

    /// <summary>
    /// Loads the zoom shift button's up/down field in display units.
    /// </summary>
    private void SetZoomShiftButtonClick(object sender, EventArgs e)
    {
      MultiButton mybtnSender = (MultiButton)sender;
      mybtnSender.UpDownValue = CentimetersToCurrentUnitsString(myZoomShift);
    }

    /// <summary>
    /// Moves the zoom window by a tenth of the main range per press. DOWN adds to the shift, but
    /// only if the window then ends above the main range. Up clamps the shift at 0.
    /// </summary>
    private void SetZoomShift(object sender, MultiChangedEventArgs e)
    {
      int newZoomShift = 0;
      bool isDown = e.EventTemplate.DomainData.StartsWith("DOWN");

      // save to cancel option
      if (myZoomShiftPreserve == GUI_CONTROL_NULL)
      {
        myZoomShiftPreserve = myZoomShift;
      }

      if (isDown)
      {
        // Example: range 2000 gives steps of 200; from shift 1500 with zoom 1000, 1700 + 1000 is
        // not below 2000, so the shift stays 1500.
        newZoomShift = myZoomShift + myRange / SPLIT_RATIO_LOWER_LIMIT;
        if ((newZoomShift + myZoomRange) < myRange)
        {
          myZoomShift = newZoomShift;
        }
      }
      else
      {
        // Example: from 1500 an up step gives 1300; from 100 it gives −100, which becomes 0.
        newZoomShift = myZoomShift - myRange / SPLIT_RATIO_LOWER_LIMIT;
        if (newZoomShift > 0)
        {
          myZoomShift = newZoomShift;
        }
        else
        {
          myZoomShift = 0;
        }
      }

      MultiButton mybtnSender = (MultiButton)sender;
      mybtnSender.AdditionalButtonText = CentimetersToCurrentUnitsString(myZoomShift);
      mybtnSender.UpDownValue = mybtnSender.AdditionalButtonText;

      BagIt("offsetZoom", myZoomShift.ToString());

      UpdateZoomShiftView();
      SetDepthLineZoomMode();
    }

    /// <summary>
    /// Sets the zoom shift without range checks and updates the shift button and the saved value.
    /// It does not update the left subscription; callers follow it with UpdateZoomShiftView or
    /// their own update.
    /// </summary>
    private void SetZoomShift(int prZoomShift)
    {
      myZoomShift = prZoomShift;

      MultiButton mybtnSender = _pane.ApplicationMenu.GetButton("RangeZoomSplitPanel", "btnZoomRangeShift");
      mybtnSender.AdditionalButtonText = CentimetersToCurrentUnitsString(myZoomShift);
      mybtnSender.UpDownValue = mybtnSender.AdditionalButtonText;
      BagIt("offsetZoom", myZoomShift.ToString());
    }
    
    /// <summary>
    /// Restores the pre-edit shift, resends it, moves the depth line to the zoom centre, and ends
    /// the edit.
    /// </summary>
    private void SetZoomShiftCancelClick(object sender, EventArgs e)
    {
      if (myZoomShiftPreserve != GUI_CONTROL_NULL)
      {
        // restore the control.
        MultiButton mybtnSender = (MultiButton)sender;
        mybtnSender.AdditionalButtonText = CentimetersToCurrentUnitsString(myZoomShiftPreserve);

        myZoomShift = myZoomShiftPreserve;

        UpdateZoomShiftView();
        SetDepthLineZoomMode();

        myZoomShiftPreserve = GUI_CONTROL_NULL;
      }
    }

    private void SetZoomShiftOKClick(object sender, EventArgs e)
    {
      myZoomShiftPreserve = GUI_CONTROL_NULL;
    }

    #endregion ( range management functions )

    /// <summary>
    /// DomainData must be an AScopeOptions name; the button shows the enum name, not translated
    /// text.
    /// </summary>
    private void SetAScopeMode(object sender, MultiChangedEventArgs e)
    {
      myAScopeMode = (AScopeOptions)Enum.Parse(typeof(AScopeOptions), e.EventTemplate.DomainData);
      ((MultiButton)sender).AdditionalButtonText = myAScopeMode.ToString();

      BagIt("selAScope", myAScopeMode.ToString());

      UpdateAScopeModeView();
    }

    /// <summary>
    /// Sets Off, Small or Large for the depth readout; the button shows the enum name.
    /// </summary>
    private void SetDepthDisplayMode(object sender, MultiChangedEventArgs e)
    {
      myDepthDisplayMode = (SounderCommon.DepthDisplayOptions)Enum.Parse(typeof(SounderCommon.DepthDisplayOptions), e.EventTemplate.DomainData);
      ((MultiButton)sender).AdditionalButtonText = myDepthDisplayMode.ToString();
      BagIt("selDepthDisplay", myDepthDisplayMode.ToString());

      UpdateDepthDisplayModeView();
    }

    /// <summary>
    /// Shows or hides the depth line on all four scopes. The first time, the line is put at
    /// mid-height and myDepth at half the range, and both the pixel position and the 50 percent
    /// ratio are saved.
    /// </summary>
    private void SetDepthLineVisibility(object sender, MultiChangedEventArgs e)
    {
      myDepthLineVisible = e.EventTemplate.DomainData == "On";
      ((MultiButton)sender).AdditionalButtonText = e.EventTemplate.DomainData;
      BagIt("selDepthLine", e.EventTemplate.DomainData);

      if (myDepthLineHasNeverBeenDisplayed)
      {
        myDepthLineHasNeverBeenDisplayed = false;
        int liDepthLineY = (int)(_pane.usrScopeSonar.Height / 2.0);
        _pane.usrScopeA.DepthLineY = liDepthLineY;
        _pane.usrScopeSonar.DepthLineY = liDepthLineY;
        if (myDisplayMode == DisplayModeOptions.SplitScreen)
        {
          _pane.usrScopeALeft.DepthLineY = liDepthLineY;
          _pane.usrScopeSonarLeft.DepthLineY = liDepthLineY;
        }

        BagIt("DepthLineY", liDepthLineY.ToString());
        BagIt("DepthLineYRatio", (DEPTH_LINE_Y_INITIAL).ToString("F6"));
        myDepth = (int)(_pane.usrRange.Range / 2.0);
      }
      UpdateDepthLineVisibilityView();
    }

    /// <summary>
    /// Moves the line by a twentieth of the right panel's height per press, down for DOWN. The move
    /// goes through the same two handlers as a mouse drag.
    /// </summary>
    private void MoveDepthLine(object sender, MultiChangedEventArgs e)
    {
      if (myMoveDepthLinePreserve == GUI_CONTROL_NULL)
      {
        // The cancel value has the line width added back so it survives the subtraction in
        // OnDepthLineMoved.
        myMoveDepthLinePreserve = _pane.usrScopeSonar.DepthLineY + DEPTH_LINE_WIDTH;
      }

      int moveToNewDepth = e.EventTemplate.DomainData.StartsWith("DOWN") ? 1:-1;
      int moveToNewDepthLineY = moveToNewDepth * (_pane.pnlScopesRight.Height / 20);
      // Example: panel height 400 gives a 20-pixel step; a line at 97 moving down gives 97 + 3 +
      // 20 = 120, which OnDepthLineMoved draws at 117.
      int newLocationY = _pane.usrScopeA.DepthLineY + DEPTH_LINE_WIDTH + moveToNewDepthLineY;

      BottomScope.DepthLineMovedEventArgs args = new BottomScope.DepthLineMovedEventArgs(newLocationY);

      // save e.locationY in bag
      OnDepthNew(null, args);

      OnDepthLineMoved(null, args);
    }

    /// <summary>
    /// Replays the captured position through the drag handlers, which also resaves the position and
    /// depth.
    /// </summary>
    private void MoveDepthLineCancelClick(object sender, EventArgs e)
    {
      if (myMoveDepthLinePreserve != GUI_CONTROL_NULL)
      {
        BottomScope.DepthLineMovedEventArgs args = new BottomScope.DepthLineMovedEventArgs(myMoveDepthLinePreserve);

        OnDepthNew(null, args);

        OnDepthLineMoved(null, args);

        myMoveDepthLinePreserve = GUI_CONTROL_NULL;
      }
    }

    /// <summary>
    /// Ends the move edit by dropping the cancel value.
    /// </summary>
    private void MoveDepthLineOKClick(object sender, EventArgs e)
    {
      myMoveDepthLinePreserve = GUI_CONTROL_NULL;
    }


    /// <summary>
    /// Puts the depth line on the zoom window's centre. With shift 1500 and zoom 1000 the centre is
    /// 2000; with main range 4000, no range shift and a 400-pixel sonar the line goes to 200.
    /// </summary>
    public void SetDepthLineZoomMode()
    {
      // myZoomRange / 2 is integer division, so an odd zoom range of 1001 adds 500.
      double valdepth = myZoomShift + myZoomRange / 2;
      // The position scales the centre depth between the shift and the main range.
      myLocationY = (int)(((valdepth - myRangeSounderShift.Range) / (myRangeSounder.Range - myRangeSounderShift.Range)) * _pane.usrScopeSonar.Height);

      BottomScope.DepthLineMovedEventArgs lrArgs = new BottomScope.DepthLineMovedEventArgs(myLocationY);

      OnDepthLineMoved(null, lrArgs);
    }

    /// <summary>
    /// The button shows the translated Text; only DomainData On attaches the alarm handler.
    /// </summary>
    private void SetFishAlarm(object sender, MultiChangedEventArgs e)
    {
      ((MultiButton)sender).AdditionalButtonText = LT.Get( e.EventTemplate.Text );
      myFishAlarmOn = e.EventTemplate.DomainData == "On";
      UpdateFishAlarmView();
      BagIt("selFishAlarm", e.EventTemplate.DomainData);
    }

      /// <summary>
      /// Menu handler: parses the FishFilterOptions name, applies it to both sonars and saves the
      /// raw text.
      /// </summary>
      private void SetFishFilter(object sender, MultiChangedEventArgs e)
      {
          string value = e.EventTemplate.DomainData;
          ((MultiButton)sender).AdditionalButtonText = LT.Get( e.EventTemplate.Text );
          myFishFilter = (SounderCommon.FishFilterOptions)Enum.Parse(typeof(SounderCommon.FishFilterOptions), value);
          UpdateFishFilterView();
          BagIt("selFishFilter", value);
      }

    /// <summary>
    /// Only On shows fish icons; the translated DomainData becomes the button text.
    /// </summary>
    private void SetFishIcons(object sender, MultiChangedEventArgs e)
    {
      ((MultiButton)sender).AdditionalButtonText = LT.Get( e.EventTemplate.DomainData );
      myFishIconsOn = e.EventTemplate.DomainData == "On";
      UpdateFishIconsView();

      BagIt("selFishIcons", e.EventTemplate.DomainData);
    }

    /// <summary>
    /// The parsed enum's integer value becomes the pane's scroll speed, and the raw name is saved.
    /// </summary>
    private void SetScrollspeed(object sender, MultiChangedEventArgs e)
    { 
        ((MultiButton)sender).AdditionalButtonText = e.EventTemplate.Text;
        _pane.ScrollSpeed = (int)Enum.Parse(typeof(SounderCommon.ScrollSpeedOptions), e.EventTemplate.DomainData);
      BagIt("cmbScrollSpeed", e.EventTemplate.DomainData);
    }

    /// <summary>
    /// Only the colour comes from the menu; "|Bright" is always appended, so this picks palette 1,
    /// 4, 7 or 10. The key is also saved per theme, for example under "NormalColor" while the
    /// Normal theme is active.
    /// </summary>
    private void SetColorPalette(object sender, MultiChangedEventArgs e)
    {
      string lsValue = e.EventTemplate.DomainData + "|Bright";
      ((MultiButton)sender).AdditionalButtonText = LT.Get( e.EventTemplate.DomainData );
      myColorPalette = (int)_paletteColors[lsValue];

      string key = _pane.CurrentTheme.Name + "Color";
      BagIt(key, lsValue);

      BagIt("ColorPalette", myColorPalette.ToString());
      UpdateColorPaletteView();
    }

    /// <summary>
    /// Loads the palette saved for the new theme, or that theme's default, and applies it. A theme
    /// name other than Bright, Normal or Dim falls back to "White|Bright".
    /// </summary>
    private void SynchroniseColorPalette(object sender, EventArgs e)
    {
      string colorInBag = string.Empty;

      string currentTheme = _pane.CurrentTheme.Name;

      colorInBag = _app.GetStringProperty(currentTheme + "Color");
      if(colorInBag == string.Empty)
      {
        switch(currentTheme)
        {
        case "Bright":
          colorInBag = "White|Bright";
          break;
        case "Normal":
          colorInBag = "Blue|Bright";
          break;
        case "Dim":
          colorInBag = "Black|Bright";
          break;
        default:
          colorInBag = "White|Bright";
          break;
        }
      }

      // cache this value so that the get in ac works with the key "ColorPalette"
      myColorPalette = (int)_paletteColors[colorInBag];
      BagIt("ColorPalette", myColorPalette.ToString());
      UpdateColorPaletteView();
    }

    /// <summary>
    /// Shows a Not Implemented message box and changes nothing.
    /// </summary>
    private void SetFishSensitivity(object sender, MultiChangedEventArgs e)
    {
      MessageBox.Show("Not Implemented Yet - waiting for requirements");
    }

    /// <summary>
    /// Sends the pulse length straight to the device service and saves the DomainData name.
    /// </summary>
    private void SetPulseLength(object sender, MultiChangedEventArgs e)
    {
      ((MultiButton)sender).AdditionalButtonText = e.EventTemplate.Text;

      _app.SounderService.PulseLength = (SounderPulseLengths)Enum.Parse(typeof(SounderPulseLengths), e.EventTemplate.DomainData);

      BagIt("selPulseLength", e.EventTemplate.DomainData);
    }

    /// <summary>
    /// Sends the noise filter to the device service; the mediator's change event later updates the
    /// button through OnNoiseFilterChanged.
    /// </summary>
    private void SetNoiseFilter(object sender, MultiChangedEventArgs e)
    {
      ((MultiButton)sender).AdditionalButtonText = e.EventTemplate.Text;

      _app.SounderService.NoiseFilter = (SounderNoiseFilter)Enum.Parse(typeof(SounderNoiseFilter), e.EventTemplate.DomainData);

      BagIt("selNoiseFilter", e.EventTemplate.DomainData);
    }

    /// <summary>
    /// Sends the pulse power to the device service and saves the DomainData name.
    /// </summary>
    private void SetPulsePower(object sender, MultiChangedEventArgs e)
    {
      ((MultiButton)sender).AdditionalButtonText = e.EventTemplate.Text;

      _app.SounderService.PulsePower = (SounderPulsePower)Enum.Parse(typeof(SounderPulsePower), e.EventTemplate.DomainData);

      BagIt("selPulsePower", e.EventTemplate.DomainData);
    }

    /// <summary>
    /// Sets the main panel's mode and frequency buttons from the fields, using the enum values as
    /// child indices. In SplitScreen the frequency button is disabled, because that mode fixes 200
    /// kHz on the right and 50 kHz on the left.
    /// </summary>
    private void SetMainPanelState()
    {
      string mode = string.Empty;
      switch (myMode)
      {
        case ModeOptions.Manual:
          mode = "Manual";
          break;

        case ModeOptions.AutoUnderway:
          mode = "Cruising";
          break;

        case ModeOptions.AutoFishing:
          mode = "Fishing";
          break;
      }

      _pane.ApplicationMenu.GetButton("btnAuto").AdditionalButtonText = LT.Get( mode );
      _pane.ApplicationMenu.GetButton("btnAuto").CurrentSelectedChildIndex = (int)myMode;

      string freq = string.Empty;
      switch (myFrequency)
      {
        case FrequencyOptions.KHz200:
          freq = "200";
          break;

        case FrequencyOptions.KHz50:
          freq = "50";
          break;

        case FrequencyOptions.Mixed:
          freq = "Mixed";
          break;
      }

      _pane.ApplicationMenu.GetButton("btnFrequency").AdditionalButtonText = LT.Get( freq );
      _pane.ApplicationMenu.GetButton("btnFrequency").CurrentSelectedChildIndex = (int)myFrequency;

      // Standard also disables the split ratio button, which needs a split display.
      switch (myDisplayMode)
      {
        case DisplayModeOptions.Standard:
          _pane.ApplicationMenu.GetButton("RangeZoomSplitPanel", "btnSplitRatio").State = ButtonState.Disabled;
          _pane.ApplicationMenu.GetButton("btnFrequency").State = ButtonState.Enabled;
          break;

        case DisplayModeOptions.SonarZoom:
        case DisplayModeOptions.SonarBottom:
          _pane.ApplicationMenu.GetButton("btnFrequency").State = ButtonState.Enabled;
          break;

        case DisplayModeOptions.SplitScreen:
          _pane.ApplicationMenu.GetButton("btnFrequency").State = ButtonState.Disabled;
          break;
        default:
          break;
      }
    }

    /// <summary>
    /// The main panel state is refreshed every time the panel is shown, so it picks up mode or
    /// frequency changes made elsewhere.
    /// </summary>
    private void GoToMainMenu(object sender, MultiChangedEventArgs e)
    {
      _pane.ApplicationMenu.SetCurrentPanel("MainPanel");
      SetMainPanelState();
    }

    /// <summary>
    /// Shows the mixed gain panel only for Mixed frequency outside SplitScreen, and the separate
    /// 200/50 kHz panel otherwise. Either way the slider buttons are loaded from the fields and the
    /// noise filter from the device service.
    /// </summary>
    private void GoToGainAndFiltersMenu(object sender, MultiChangedEventArgs e)
    {
      if (myFrequency == FrequencyOptions.Mixed && myDisplayMode != DisplayModeOptions.SplitScreen)
      {
        _pane.ApplicationMenu.SetCurrentPanel("GainMixedPanel");
      
        _pane.ApplicationMenu.GetButton("btnMixedGain").AdditionalButtonText = myGainMixed.ToString();
        _pane.ApplicationMenu.GetButton("btnMixedThreshold").AdditionalButtonText = myThresholdMixed.ToString();
        _pane.ApplicationMenu.GetButton("btnMixedGain").SliderValue = myGainMixed;
        _pane.ApplicationMenu.GetButton("btnMixedThreshold").SliderValue = myThresholdMixed;
      }
      else
      {
        _pane.ApplicationMenu.SetCurrentPanel("GainAndFiltersPanel");

        _pane.ApplicationMenu.GetButton("btn200KHzGain").AdditionalButtonText = myGain200.ToString();
        _pane.ApplicationMenu.GetButton("btn50KHzGain").AdditionalButtonText = myGain50.ToString();
        _pane.ApplicationMenu.GetButton("btn200KHzThreshold").AdditionalButtonText = myThreshold200.ToString();
        _pane.ApplicationMenu.GetButton("btn50KHzThreshold").AdditionalButtonText = myThreshold50.ToString();
        _pane.ApplicationMenu.GetButton("btn200KHzGain").SliderValue = myGain200;
        _pane.ApplicationMenu.GetButton("btn50KHzGain").SliderValue = myGain50;
        _pane.ApplicationMenu.GetButton("btn200KHzThreshold").SliderValue = myThreshold200;
        _pane.ApplicationMenu.GetButton("btn50KHzThreshold").SliderValue = myThreshold50;
      }

        // The noise filter button is read from GainAndFiltersPanel even when the mixed panel is
        // the one shown.
        MultiButton noiseFilterButton = _pane.ApplicationMenu.GetButton("GainAndFiltersPanel", "btnNoiseFilter");
        noiseFilterButton.AdditionalButtonText = LT.Get( _app.SounderService.NoiseFilter.ToString() );
        noiseFilterButton.CurrentSelectedChildIndex = (int)_app.SounderService.NoiseFilter;
    }

    /// <summary>
    /// Shows the range/zoom/split panel and enables the zoom controls per mode: both in zoom mode,
    /// range only in bottom mode, neither otherwise. Zoom values are shown in display units.
    /// </summary>
    private void GoToRangeZoomSplitMenu(object sender, MultiChangedEventArgs e)
    {
      _pane.ApplicationMenu.SetCurrentPanel("RangeZoomSplitPanel");
      string splitValue = string.Empty;

      switch (myDisplayMode)
      {
        case DisplayModeOptions.Standard:
          splitValue = LT.Get("None");
          SetZoomState(false, false);
          break;
        case DisplayModeOptions.SonarZoom:
          splitValue = LT.Get("Zoom");
          SetZoomState(true, true);
          break;
        case DisplayModeOptions.SonarBottom:
          splitValue = LT.Get("Bottom");
          SetZoomState(true, false);
          break;
        case DisplayModeOptions.SplitScreen:
          splitValue = LT.Get("50/200");
          SetZoomState(false, false);
          break;
      }

      _pane.ApplicationMenu.GetButton("btnSonarSplits").AdditionalButtonText = LT.Get(splitValue);
      _pane.ApplicationMenu.GetButton("btnSonarSplits").CurrentSelectedChildIndex = (int)myDisplayMode;

      _pane.ApplicationMenu.GetButton("btnZoomRange").AdditionalButtonText = CentimetersToCurrentUnitsString(myZoomRange);
      _pane.ApplicationMenu.GetButton("btnZoomRangeShift").AdditionalButtonText = CentimetersToCurrentUnitsString(myZoomShift);
    }

    /// <summary>
    /// Loads the A-scope, depth value and depth line buttons from the fields; the depth line uses
    /// the fixed On and Off child indices.
    /// </summary>
    private void GoToDisplayMenu(object sender, MultiChangedEventArgs e)
    {
      _pane.ApplicationMenu.SetCurrentPanel("DisplayPanel");

      _pane.ApplicationMenu.GetButton("btnAScope").AdditionalButtonText =  LT.Get(myAScopeMode.ToString());
      _pane.ApplicationMenu.GetButton("btnAScope").CurrentSelectedChildIndex = (int)myAScopeMode;

      _pane.ApplicationMenu.GetButton("btnDepthValue").AdditionalButtonText = LT.Get(myDepthDisplayMode.ToString());
      _pane.ApplicationMenu.GetButton("btnDepthValue").CurrentSelectedChildIndex = (int)myDepthDisplayMode;

      MultiButton mybtnDepthLine = _pane.ApplicationMenu.GetButton("btnDepthLine");
      if (myDepthLineVisible)
      {
        mybtnDepthLine.AdditionalButtonText = LT.Get("On");
        mybtnDepthLine.CurrentSelectedChildIndex = ON_OFF_BUTTON_ON;
      }
      else
      {
        mybtnDepthLine.AdditionalButtonText = LT.Get("Off");
        mybtnDepthLine.CurrentSelectedChildIndex = ON_OFF_BUTTON_OFF;
      }
    }

    /// <summary>
    /// Loads scroll speed, palette and pulse power; the palette's child index is found by parsing
    /// the colour part of the current key as ColorPaletteOptions.
    /// </summary>
    private void GoToSettingsMenu(object sender, MultiChangedEventArgs e)
    {
      _pane.ApplicationMenu.SetCurrentPanel("SettingsPanel");
      string preferredScrollSpeed = ((ScrollSpeedOptions)_pane.ScrollSpeed).ToString();
      _pane.ApplicationMenu.GetButton("btnScrollSpeed").AdditionalButtonText = LT.Get(preferredScrollSpeed);
      _pane.ApplicationMenu.GetButton("btnScrollSpeed").CurrentSelectedChildIndex = _pane.ScrollSpeed;
      _pane.ApplicationMenu.GetButton("btnPalette").AdditionalButtonText = LT.Get(GetCurrentPaletteText());

      string lsColorPalette = GetCurrentPaletteText();
      // Requires ColorPaletteOptions to contain a member for each colour name used in
      // _paletteColors.
      int liColorPalette = (int)(ColorPaletteOptions)Enum.Parse(typeof(ColorPaletteOptions), lsColorPalette);
      _pane.ApplicationMenu.GetButton("btnPalette").CurrentSelectedChildIndex = liColorPalette;
  
        _pane.ApplicationMenu.GetButton("btnPulsePower").AdditionalButtonText = LT.Get( _app.SounderService.PulsePower.ToString() );
        _pane.ApplicationMenu.GetButton("btnPulsePower").CurrentSelectedChildIndex = (int)_app.SounderService.PulsePower;
    }

    /// <summary>
    /// The fish sensitivity text is cleared; the pulse length comes from the device service.
    /// </summary>
    private void GoToAdvancedMenu(object sender, MultiChangedEventArgs e)
    {
      _pane.ApplicationMenu.SetCurrentPanel("AdvancedPanel");
      _pane.ApplicationMenu.GetButton("btnFishSensitivity").AdditionalButtonText = "";
      _pane.ApplicationMenu.GetButton("btnPulseLength").AdditionalButtonText = LT.Get( _app.SounderService.PulseLength.ToString() );
      _pane.ApplicationMenu.GetButton("btnPulseLength").CurrentSelectedChildIndex = (int)_app.SounderService.PulseLength;
    }
    #endregion private methods

    #region ( device state managment functions )

    #region ( state management update gui controls. )

    /// <summary>
    /// Sends the selected frequency to the main subscription, reloads the right scopes' gain and
    /// threshold for it, then does the same for the left side.
    /// </summary>
    private void UpdateFrequencyView()
    {
        if (mySubscription != null)
        {
            switch (myFrequency)
            {
                case FrequencyOptions.KHz200:
                    mySubscription.Frequency = SounderPingFrequencys._200_Khz;
                    break;

                case FrequencyOptions.KHz50:
                    mySubscription.Frequency = SounderPingFrequencys._50_Khz;
                    break;

                case FrequencyOptions.Mixed:
                    mySubscription.Frequency = SounderPingFrequencys.Auto;
                    break;
            }

            mySubscription.UpdateSubscription();
        }

      switch (myFrequency)
      {
        case FrequencyOptions.KHz200:
          UpdateGainThreshold200View();
          break;

        case FrequencyOptions.KHz50:
          UpdateGainThreshold50View();
          break;

        case FrequencyOptions.Mixed:
          UpdateGainThresholdMixedView();
          break;
      }

      UpdateFrequencyViewLeft();
    }

    /// <summary>
    /// Same as the right-hand part of UpdateFrequencyView, for the left subscription and left
    /// scopes. The scopes are updated even when no left subscription exists.
    /// </summary>
    private void UpdateFrequencyViewLeft()
    {
        if (mySubscriptionLeft != null)
        {
            switch (myFrequency)
            {
                case FrequencyOptions.KHz200:
                    mySubscriptionLeft.Frequency = SounderPingFrequencys._200_Khz;
                    break;

                case FrequencyOptions.KHz50:
                    mySubscriptionLeft.Frequency = SounderPingFrequencys._50_Khz;
                    break;

                case FrequencyOptions.Mixed:
                    mySubscriptionLeft.Frequency = SounderPingFrequencys.Auto;
                    break;
            }

            mySubscriptionLeft.UpdateSubscription();
        }
        switch (myFrequency)
        {
            case FrequencyOptions.KHz200:
                UpdateGainThreshold200LeftView();
                break;

            case FrequencyOptions.KHz50:
                UpdateGainThreshold50LeftView();
                break;

            case FrequencyOptions.Mixed:
                UpdateGainThresholdMixedLeftView();
                break;
        }
    }

    /// <summary>
    /// Pushes the stored auto range flag to the pane and button; RefreshViewState uses it at
    /// start-up.
    /// </summary>
    private void UpdateAutoRangeView()
    {
      if (myIsAutoRange)
      {
        AutoRangeEnable();
      }
      else
      {
        AutoRangeDisable();
      }
    }

    /// <summary>
    /// Applies the fish icon flag to both sonars and both ping data objects and saves it; during
    /// RefreshViewState the save is suppressed.
    /// </summary>
    private void UpdateFishIconsView()
    {
      if (myFishIconsOn)
      {
        _pane.usrScopeSonar.ShowFishIcons = true;
        _pane.usrScopeSonarLeft.ShowFishIcons = true;
        _pane._PDALeft.IsFishIcons = true;
        _pane._PDARight.IsFishIcons = true;

        BagIt("selFishIcons", "On");
      }
      else
      {
        _pane.usrScopeSonar.ShowFishIcons = false;
        _pane.usrScopeSonarLeft.ShowFishIcons = false;
        _pane._PDALeft.IsFishIcons = false;
        _pane._PDARight.IsFishIcons = false;

        BagIt("selFishIcons", "Off");
      }
    }

    /// <summary>
    /// Attaches or detaches OnFishAlarm on the right sonar only, so only that scope raises the
    /// alarm text.
    /// </summary>
    private void UpdateFishAlarmView()
    {
      // Show Fishalarm
      if (myFishAlarmOn)
      {
        _pane.usrScopeSonar.OnFishAlarmEventHandler += this.OnFishAlarm;
      }
      else
      {
        _pane.usrScopeSonar.OnFishAlarmEventHandler -= this.OnFishAlarm;
      }
    }

    /// <summary>
    /// Same as SetFishFilter(FishFilterOptions), using the field.
    /// </summary>
    private void UpdateFishFilterView()
    {
      _pane.usrScopeSonar.FishFilter = (int)myFishFilter;
      _pane.usrScopeSonarLeft.FishFilter = (int)myFishFilter;
    }

    /// <summary>
    /// Applies the gain mode under the pane lock. Manual turns auto gain and auto range off and
    /// saves all six gain and threshold values. Both auto modes zero the thresholds, switch on
    /// their auto gain and enable auto range.
    /// </summary>
    private void UpdateModeView()
    {
      lock (_pane)
      {
        switch (myMode)
        {
          case ModeOptions.Manual:
            // turn off the pseudo gains.
            SetAutoGainOff();
            AutoRangeDisable();

            BagIt("sldThreshold50", myThreshold50.ToString());
            BagIt("sldThreshold200", myThreshold200.ToString());
            BagIt("sldThresholdMixed", myThresholdMixed.ToString());
            BagIt("sldGain50", myGain50.ToString());
            BagIt("sldGain200", myGain200.ToString());
            BagIt("sldGainMixed", myGainMixed.ToString());
            break;

          // The threshold fields themselves are overwritten, so values set in Manual mode are lost
          // once an auto mode is chosen.
          case ModeOptions.AutoUnderway:
            myThreshold50 = THRESHOLD_AUTO_CRUISING;
            myThreshold200 = THRESHOLD_AUTO_CRUISING;
            myThresholdMixed = THRESHOLD_AUTO_CRUISING;
            SetAutoGainCruisingOn();
            AutoRangeEnable();
            break;

          case ModeOptions.AutoFishing:
            myThreshold50 = THRESHOLD_AUTO_FISHING;
            myThreshold200 = THRESHOLD_AUTO_FISHING;
            myThresholdMixed = THRESHOLD_AUTO_FISHING;
            SetAutoGainFishingOn();
            AutoRangeEnable();
            break;
        }

        // The order matters: the mixed update runs last, so at Mixed frequency its threshold
        // replaces the 200 kHz one that UpdateThreshold200View also writes.
        UpdateThreshold50View();
        UpdateThreshold200View();
        UpdateThresholdMixedView();
      }

      BagIt("selMode", myMode.ToString());
    }

    /// <summary>
    /// In SplitScreen the left scopes are the 50 kHz side and get this gain whatever the frequency.
    /// Outside SplitScreen all four scopes get it, but only while the frequency is 50 kHz.
    /// </summary>
    private void UpdateGain50View()
    {
      lock (_pane)
      {
        // left scope
        if (myDisplayMode == DisplayModeOptions.SplitScreen)
        {
          _pane.usrScopeALeft.Gain = myGain50;
          _pane.usrScopeSonarLeft.Gain = myGain50;
        }
        else
        {
          // right scope
          if (myFrequency == FrequencyOptions.KHz50)
          {
            _pane.usrScopeSonar.Gain = myGain50;
            _pane.usrScopeA.Gain = myGain50;
            _pane.usrScopeSonarLeft.Gain = myGain50;
            _pane.usrScopeALeft.Gain = myGain50;
          }
        }       
      }
    }

    /// <summary>
    /// Right scopes get the 200 kHz gain at 200 kHz or in SplitScreen. The left scopes also get it
    /// only in zoom and bottom modes, where they show a window of the same frequency.
    /// </summary>
    private void UpdateGain200View()
    {
      lock (_pane)
      {
        if (myFrequency == FrequencyOptions.KHz200 || myDisplayMode == DisplayModeOptions.SplitScreen)
        {
          _pane.usrScopeSonar.Gain = myGain200;
          _pane.usrScopeA.Gain = myGain200;

          if (myDisplayMode != DisplayModeOptions.SplitScreen && myDisplayMode != DisplayModeOptions.Standard)
          {
            _pane.usrScopeSonarLeft.Gain = myGain200;
            _pane.usrScopeALeft.Gain = myGain200;
          }
        }
      }
    }

    /// <summary>
    /// Applies the mixed gain at Mixed frequency: right scopes always, left scopes except in
    /// SplitScreen, where they keep the 50 kHz gain.
    /// </summary>
    private void UpdateGainMixedView()
    {
      lock (_pane)
      {
        if (myFrequency == FrequencyOptions.Mixed)
        {
          _pane.usrScopeSonar.Gain = myGainMixed;
          _pane.usrScopeA.Gain = myGainMixed;

          if (myDisplayMode != DisplayModeOptions.SplitScreen)
          {
            _pane.usrScopeSonarLeft.Gain = myGainMixed;
            _pane.usrScopeALeft.Gain = myGainMixed;
          }
        }
      }
    }

    /// <summary>
    /// Mirrors UpdateGain50View for thresholds: left scopes in SplitScreen, all scopes at 50 kHz
    /// otherwise.
    /// </summary>
    private void UpdateThreshold50View()
    {
      lock (_pane)
      {
        if (myDisplayMode == DisplayModeOptions.SplitScreen) // left scope
        {
          _pane.usrScopeALeft.Threshold = myThreshold50;
          _pane.usrScopeSonarLeft.Threshold = myThreshold50;
        }
        else // right scope
        {
          if (myFrequency == FrequencyOptions.KHz50)
          {
            _pane.usrScopeA.Threshold = myThreshold50;
            _pane.usrScopeSonar.Threshold = myThreshold50;
            _pane.usrScopeALeft.Threshold = myThreshold50;
            _pane.usrScopeSonarLeft.Threshold = myThreshold50;
          }
        }
      }
    }

    /// <summary>
    /// Runs for both 200 kHz and Mixed; at Mixed, UpdateThresholdMixedView is called after it in
    /// UpdateModeView and writes the mixed value.
    /// </summary>
    private void UpdateThreshold200View()
    {
      lock (_pane)
      {
        if (myFrequency != FrequencyOptions.KHz50)
        {
          _pane.usrScopeA.Threshold = myThreshold200;
          _pane.usrScopeSonar.Threshold = myThreshold200;

          if (myDisplayMode != DisplayModeOptions.SplitScreen)
          {
            _pane.usrScopeALeft.Threshold = myThreshold200;
            _pane.usrScopeSonarLeft.Threshold = myThreshold200;
          }
        }
      }
    }

    /// <summary>
    /// Mixed threshold to the right scopes, and to the left ones except in SplitScreen.
    /// </summary>
    private void UpdateThresholdMixedView()
    {
      lock (_pane)
      {
        if (myFrequency == FrequencyOptions.Mixed)
        {
          _pane.usrScopeA.Threshold = myThresholdMixed;
          _pane.usrScopeSonar.Threshold = myThresholdMixed;

          if (myDisplayMode != DisplayModeOptions.SplitScreen)
          {
            _pane.usrScopeALeft.Threshold = myThresholdMixed;
            _pane.usrScopeSonarLeft.Threshold = myThresholdMixed;
          }
        }
      }
    }

    /// <summary>
    /// These six helpers write a gain and threshold pair straight to one side's two scopes, with no
    /// frequency or display mode checks.
    /// </summary>
    private void UpdateGainThreshold50View()
    {
      _pane.usrScopeA.Gain = myGain50;
      _pane.usrScopeA.Threshold = myThreshold50;
      _pane.usrScopeSonar.Gain = myGain50;
      _pane.usrScopeSonar.Threshold = myThreshold50;
    }

    private void UpdateGainThreshold200View()
    {
      _pane.usrScopeA.Gain = myGain200;
      _pane.usrScopeA.Threshold = myThreshold200;
      _pane.usrScopeSonar.Gain = myGain200;
      _pane.usrScopeSonar.Threshold = myThreshold200;
    }

    private void UpdateGainThresholdMixedView()
    {
      _pane.usrScopeA.Gain = myGainMixed;
      _pane.usrScopeA.Threshold = myThresholdMixed;
      _pane.usrScopeSonar.Gain = myGainMixed;
      _pane.usrScopeSonar.Threshold = myThresholdMixed;
    }

    private void UpdateGainThreshold50LeftView()
    {
      _pane.usrScopeALeft.Gain = myGain50;
      _pane.usrScopeALeft.Threshold = myThreshold50;
      _pane.usrScopeSonarLeft.Gain = myGain50;
      _pane.usrScopeSonarLeft.Threshold = myThreshold50;
    }

    private void UpdateGainThreshold200LeftView()
    {
      _pane.usrScopeALeft.Gain = myGain200;
      _pane.usrScopeALeft.Threshold = myThreshold200;
      _pane.usrScopeSonarLeft.Gain = myGain200;
      _pane.usrScopeSonarLeft.Threshold = myThreshold200;
    }

    private void UpdateGainThresholdMixedLeftView()
    {
      _pane.usrScopeALeft.Gain = myGainMixed;
      _pane.usrScopeALeft.Threshold = myThresholdMixed;
      _pane.usrScopeSonarLeft.Gain = myGainMixed;
      _pane.usrScopeSonarLeft.Threshold = myThresholdMixed;
    }

    /// <summary>
    /// Shows the new range shift on the ruler, saves it, and moves the main subscription's window
    /// and the echogram's history to it when it changed.
    /// </summary>
    private void UpdateRangeShiftView(int prCurrentRangeShift, int prNewRangeShift)
    {
      _pane.usrRange.RangeShift = prNewRangeShift;
      _pane.usrRange.RangeShiftCurrentUnits = CentimetersToCurrentUnitsInt(prNewRangeShift);
      BagIt("rangeShift", prNewRangeShift.ToString(CultureInfo.InvariantCulture));

      // The ruler and saved value are always updated; the device and back buffer only when a main
      // subscription exists and the shift changed. For example, a move from 0 to 500 sets the
      // subscription's offset to 500.
      if (mySubscription == null || prCurrentRangeShift == prNewRangeShift)
      {
        return;
      }

      // The accumulator resumes because the echogram history is being redrawn for the new window.
      _pane._PDARight.ResumeAccumulator();
      mySubscription.Offset = prNewRangeShift;
      mySubscription.UpdateSubscription();
      _pane._doRedrawBackBuffer = true;
    }

    /// <summary>
    /// Manual counterpart of UpdateRange. It does nothing when the range did not change or no main
    /// subscription exists; otherwise it sends the range, saves it, refreshes the cursor depth and
    /// units, and keeps the zoom window inside.
    /// </summary>
    private void UpdateRangeView(int prCurrentUserRange, int prNewUserRange)
    {
      if (prCurrentUserRange == prNewUserRange)
      {
        return;
      }

      // do not proceed if no subscription exists
      if (mySubscription == null)
      { 
        return;
      }

      // now suspend the summation when we hit zero.
      _pane._PDARight.SuspendAccumulator();

      // update the subsription
      mySubscription.Range = GetDeviceRangeFromUserRange(prNewUserRange);
      mySubscription.UpdateSubscription();

      if (myDisplayMode == DisplayModeOptions.Standard ||
        myDisplayMode == DisplayModeOptions.SplitScreen)
      {
          if (mySubscriptionLeft != null)
          {
              mySubscriptionLeft.Range = GetDeviceRangeFromUserRange(prNewUserRange);
              mySubscriptionLeft.UpdateSubscription();
          }
      }

      // Set after the device update, so the cursor depth and zoom synchronisation below use the
      // new range.
      myRange = prNewUserRange;

      // save it to BAG.
      BagIt("range", prNewUserRange.ToString());
      BagIt("rangeDisplay", myRangeSounder.RangeCurrentUnits.ToString());

      // calcualte the depth ratio
      _pane.usrBarInfo.CursorDepth = GetCursorDepth(myCursorY);

      if (_pane.usrBarInfo.Units != myRangeSounder.RangeUnitsDisplay)
      {
        // change the units display on the range bar.
        _pane.usrBarInfo.Units = myRangeSounder.RangeUnitsDisplay;

        // NULL figure will be drawn when depth = 0
        _pane.usrScopeSonar.DepthUnits = myRangeSounder.RangeUnitsDisplay;
      }

      // are we syncronizing the range zoom?
      SyncZoomRangeWithMainRange();
    }

    /// <summary>
    /// Relayouts panels, menu states, depth lines and subscriptions for the current display mode.
    /// Standard: the right panel takes the full width and the left subscription is parked. Zoom and
    /// bottom: the left side shows a window of twice the zoom range. SplitScreen: 200 kHz on the
    /// right and 50 kHz on the left.
    /// </summary>
    private void UpdateDisplayModeView()
    {
      int liLeftDepthLineY = 0;

      switch (myDisplayMode)
      {
        case DisplayModeOptions.Standard:
          SetZoomState(false, false);
          _pane.pnlScopesRight.Width = _pane.pnlScopes.Width;
          _pane.usrScopeSonar.ShowZoomArea = false;
          _pane.ApplicationMenu.GetButton("RangeZoomSplitPanel", "btnSplitRatio").State = ButtonState.Disabled;
          // Parking the left subscription detaches its ping handler; a later zoom, bottom or split
          // mode resubscribes it through SetSplitScreen(true).
          DoSounderUnsubscribeLeft();
          UpdateFrequencyView();
          SynchronizeAScopes();
          break;

        case DisplayModeOptions.SonarZoom:
        case DisplayModeOptions.SonarBottom:
          _pane.ApplicationMenu.GetButton("RangeZoomSplitPanel", "btnSplitRatio").State = ButtonState.Enabled;

          if (myDisplayMode == DisplayModeOptions.SonarZoom)
          {
            SetZoomState(true, true);
            if (mySubscriptionLeft != null)
            {
                // The offset is set before SetSplitScreen recycles the subscriptions, so the
                // resubscribe in DoSounderSubscribeLeft starts from the zoom window.
                mySubscriptionLeft.Offset = myZoomShift;
            }
            SetDepthLineZoomMode();
            _pane.usrScopeSonar.ShowZoomArea = true;
          }
          else
          {
            SetZoomState(true, false);
            if( mySubscriptionLeft != null )
            {
              mySubscriptionLeft.Offset = BOTTOM_LOCK_MODE;
            }
            _pane.usrScopeSonar.ShowZoomArea = false;
          }

          // Recycles the subscriptions once start-up has finished, so the left side is attached
          // again after Standard mode.
          SetSplitScreen(true);
          UpdateFrequencyView();

          if (myDisplayMode == DisplayModeOptions.SonarZoom)
          {
            liLeftDepthLineY = (int)(_pane.pnlScopes.Height / 2.0);
          }
          else
          {
            liLeftDepthLineY = (int)(_pane.pnlScopes.Height * BOTTOM_LOCK_RENDER_OFFSET);
          }

          _pane.usrScopeALeft.DepthLineY = liLeftDepthLineY;
          _pane.usrScopeSonarLeft.DepthLineY = liLeftDepthLineY;
          _pane.usrScopeSonarLeft.OffsetZoom = myZoomShift;
          _pane.usrScopeSonarLeft.RangeZoom = myZoomRange;
            if (mySubscriptionLeft != null)
            {
                // Left range is twice the zoom range, for example 2000 for a zoom of 1000.
                mySubscriptionLeft.Range = GetDeviceRangeFromUserRangeZoom(myZoomRange);
                mySubscriptionLeft.UpdateSubscription();
                UpdateFrequencyViewLeft();
            }

          UpdateZoomScale(myZoomRange, myZoomShift);
          _pane.usrScopeSonarLeft.ShowRange = true;

          _pane.usrScopeSonarLeft.SetSurfacesToBackgroundColor();
          break;
        case DisplayModeOptions.SplitScreen:
          _pane.ApplicationMenu.GetButton("RangeZoomSplitPanel", "btnSplitRatio").State = ButtonState.Enabled;
          _pane.usrScopeSonarLeft.ShowRange = false;
          _pane.usrScopeSonar.ShowZoomArea = false;
          SetZoomState(false, false);
          SetSplitScreen(true);

          // The left depth line uses the saved pixel position, or 0 when none is saved, so both
          // sides show the same depth.
          liLeftDepthLineY = _app.GetStringProperty("DepthLineY") == "" ? 0 : Convert.ToInt32(_app.GetStringProperty("DepthLineY"));
          _pane.usrScopeALeft.DepthLineY = liLeftDepthLineY;
          _pane.usrScopeSonarLeft.DepthLineY = liLeftDepthLineY;

          if (mySubscription != null)
          {
            // Split screen forces 200 kHz on the right and 50 kHz on the left regardless of
            // myFrequency, and loads the matching gains and thresholds.
            mySubscription.Frequency = SounderPingFrequencys._200_Khz;
            mySubscription.UpdateSubscription();
            UpdateGainThreshold200View();
          }

          if (mySubscriptionLeft != null)
          {
            mySubscriptionLeft.Offset = 0;
            mySubscriptionLeft.Frequency = SounderPingFrequencys._50_Khz;
            mySubscriptionLeft.UpdateSubscription();
            UpdateGainThreshold50LeftView();
          }

          break;
      }
    }
    #endregion (past of state managment update gui controls. )

    #region ( episodic methods to handle localized views. )

    /// <summary>
    /// Sends the zoom range and offset to the left subscription in zoom and bottom modes only, and
    /// nothing when it is missing. In zoom mode the offset is either recomputed around the depth
    /// line or kept from myZoomShift. The left sonar is cleared and rescaled afterwards.
    /// </summary>
    private void UpdateZoomRangeview(bool prDoCalculateZoomOffset)
    {
      int liDeviceRange = 0;
      int liOffset = 0;

      if (myDisplayMode == DisplayModeOptions.SonarBottom ||
        myDisplayMode == DisplayModeOptions.SonarZoom)
      {
          if (mySubscriptionLeft == null)
          {
              return;
          }

        if (myDisplayMode == DisplayModeOptions.SonarZoom)
        {
          if (prDoCalculateZoomOffset)
          {
            // Recomputing also updates myZoomShift and its button through SetZoomShift.
            liOffset = CalculateZoomOffset(myLocationY);
            SetZoomShift(liOffset);
          }
          else
          {
            liOffset = myZoomShift;
          }
        }
        else
        {
          liOffset = BOTTOM_LOCK_MODE;
        }

        // Zoom ranges are always doubled for the device (see GetDeviceRangeFromUserRangeZoom).
        liDeviceRange = GetDeviceRangeFromUserRangeZoom(myZoomRange);
        mySubscriptionLeft.Range = liDeviceRange;
        mySubscriptionLeft.Offset = liOffset;
        mySubscriptionLeft.UpdateSubscription();

        _pane.usrScopeSonarLeft.RangeZoom = myZoomRange;
        _pane.usrScopeSonarLeft.SetSurfacesToBackgroundColor();
        UpdateZoomScale(myZoomRange, myZoomShift);
      }
    }

    /// <summary>
    /// Sends myZoomShift to the left subscription and redraws the left sonar and zoom labels;
    /// without a left subscription nothing, not even the labels, is updated.
    /// </summary>
    private void UpdateZoomShiftView()
    {
        if (mySubscriptionLeft == null)
        {
            return;
        }

      mySubscriptionLeft.Offset = myZoomShift;
      mySubscriptionLeft.UpdateSubscription();
      
      _pane.usrScopeSonarLeft.OffsetZoom = myZoomShift;
      _pane.usrScopeSonarLeft.SetSurfacesToBackgroundColor();
      UpdateZoomScale(myZoomRange, myZoomShift);
    }

    /// <summary>
    /// Sets the left sonar's scale labels in display units. Zoom mode labels top, bottom and
    /// centre: offset 1500 with zoom 1000 gives 1500, 2500 and 2000 centimetres. Any other mode
    /// labels bottom-lock: 750 above and −250 below, centred on 0.
    /// </summary>
    private void UpdateZoomScale(double prRange, double prOffset)
    {
      double maxScale;
      double minScale; 
      double centerScale;

      if (myDisplayMode == DisplayModeOptions.SonarZoom)
      {
        maxScale = prRange + prOffset;
        minScale = prOffset;
        centerScale = prRange / 2.0 + prOffset;
      }
      else// (myDisplayMode == DisplayModeOptions.SonarBottom)
      {
        minScale = prRange * BOTTOM_LOCK_RENDER_OFFSET;
        maxScale = -(prRange * 0.25);
        centerScale = 0;
      }

      minScale = CentimetersToCurrentUnits(minScale);
      maxScale = CentimetersToCurrentUnits(maxScale);
      centerScale = CentimetersToCurrentUnits(centerScale);

      _pane.usrScopeSonarLeft.ScaleZoomMax = maxScale.ToString("F1");
      _pane.usrScopeSonarLeft.ScaleZoomMin = minScale.ToString("F1");
      _pane.usrScopeSonarLeft.ScaleZoomCenter = centerScale.ToString("F1");

      UpdateZoomIndication(prRange, prOffset);
    }

    /// <summary>
    /// Marks the zoom window on the right sonar in pixels: offset 1500 and zoom 1000, no shift,
    /// range 3000 and a 300-pixel panel give top 150 and bottom 250.
    /// </summary>
    private void UpdateZoomIndication(double prZoomRange, double prZoomOffset)
    {
      double ldTop;
      double ldBottom; 

      ldTop = prZoomOffset - myRangeSounderShift.Range;
      ldTop /= myRange;
      ldTop *= _pane.pnlScopes.Height;

      ldBottom = prZoomOffset + prZoomRange;
      ldBottom -= myRangeSounderShift.Range;
      ldBottom /= myRange;
      ldBottom *= _pane.pnlScopes.Height;

      _pane.usrScopeSonar.ZoomTopY = (int)ldTop;
      _pane.usrScopeSonar.ZoomBottomY = (int)ldBottom;
    }

    /// <summary>
    /// Off remembers the splitter width, collapses splitters and A-scope panels, and disables the
    /// width button. Standard and Advanced restore the splitter width, choose the A-scope's detail
    /// level and rebuild the widths through SetAScopeOn.
    /// </summary>
    private void UpdateAScopeModeView()
    {
      switch (myAScopeMode)
      {
        case AScopeOptions.Off:
          // If Off is applied twice in a row, the second call stores the already collapsed width
          // of 0.
          myWidthAScopeSplitter = _pane.splScopesRight.Width;
          _pane.splScopesRight.Width = 0;
          _pane.splScopesLeft.Width = 0;
          
          _pane.IsAScopeOn = false;
          _pane.pnlScopeA.Width = 0;
          _pane.pnlScopeALeft.Width = 0;

          _pane.splScopesRight.Enabled = false;
          _pane.splScopesLeft.Enabled = false;

          _pane.ApplicationMenu.GetButton("DisplayPanel", "btnAScopeWidth").State = ButtonState.Disabled;
          break;

        case AScopeOptions.Standard:
          _pane.splScopesLeft.Width = myWidthAScopeSplitter;
          _pane.splScopesRight.Width = myWidthAScopeSplitter;

          _pane.usrScopeA.IsAdvancedDisplay = false;
          _pane.usrScopeALeft.IsAdvancedDisplay = false;
          SetAScopeOn();
          break;

        case AScopeOptions.Advanced:
          _pane.splScopesLeft.Width = myWidthAScopeSplitter;
          _pane.splScopesRight.Width = myWidthAScopeSplitter;

          _pane.usrScopeA.IsAdvancedDisplay = true;
          _pane.usrScopeALeft.IsAdvancedDisplay = true;
          SetAScopeOn();
          break;
      }
    }

    private void UpdateAScopeWidthView()
    {
      _pane.ApplicationMenu.GetButton("DisplayPanel", "btnAScopeWidth").AdditionalButtonText = GetAScopeWidthString(myAScopeRatio);
    }

    /// <summary>
    /// Off hides the readout on both sonars; Small and Large set only the right sonar's size and
    /// visibility.
    /// </summary>
    private void UpdateDepthDisplayModeView()
    {
      switch (myDepthDisplayMode)
      {
        case DepthDisplayOptions.Off:
          _pane.usrScopeSonar.ShowDepthValue = false;
          _pane.usrScopeSonarLeft.ShowDepthValue = false;
          break;

        case DepthDisplayOptions.Small:
          _pane.usrScopeSonar.DepthValueIsLarge = false;
          _pane.usrScopeSonar.ShowDepthValue = true;
          break;

        case DepthDisplayOptions.Large:
          _pane.usrScopeSonar.DepthValueIsLarge = true;
          _pane.usrScopeSonar.ShowDepthValue = true;
          break;
      }
    }

    /// <summary>
    /// Applies the flag to all four scopes, including the left ones in zoom and bottom modes.
    /// </summary>
    private void UpdateDepthLineVisibilityView()
    {
      if (myDepthLineVisible)
      {
        _pane.usrScopeA.ShowDepthLine = true;
        _pane.usrScopeALeft.ShowDepthLine = true;
        _pane.usrScopeSonar.ShowDepthLine = true;
        _pane.usrScopeSonarLeft.ShowDepthLine = true;
      }
      else
      {
        _pane.usrScopeA.ShowDepthLine = false;
        _pane.usrScopeALeft.ShowDepthLine = false;
        _pane.usrScopeSonar.ShowDepthLine = false;
        _pane.usrScopeSonarLeft.ShowDepthLine = false;
      }
    }

    /// <summary>
    /// Applies the palette through the pane and flags the back buffer for rebuilding in the new
    /// colours.
    /// </summary>
    private void UpdateColorPaletteView()
    {
      _pane.ApplyColorPalette(_app.FetchColorPalette(myColorPalette));

      // force regeneration of the backbuffer to take the new colors.      
      _pane._doRedrawBackBuffer = true;
    }

    /// <summary>
    /// The first flag enables the zoom range button and the left scopes' zoom view; the second
    /// enables only the zoom shift button.
    /// </summary>
    private void SetZoomState(bool zoomRangeOn, bool zoomOffsetOn)
    {
      if (zoomRangeOn)
      {
        _pane.ApplicationMenu.GetButton("RangeZoomSplitPanel", "btnZoomRange").State = ButtonState.Enabled;
        _pane.usrScopeSonarLeft.IsZoomView = true;
        _pane.usrScopeALeft.IsZoomView = true;
      }
      else
      {
        _pane.ApplicationMenu.GetButton("RangeZoomSplitPanel", "btnZoomRange").State = ButtonState.Disabled;
        _pane.usrScopeSonarLeft.IsZoomView = false;
        _pane.usrScopeALeft.IsZoomView = false;
      }

      if (zoomOffsetOn)
      {
        _pane.ApplicationMenu.GetButton("RangeZoomSplitPanel", "btnZoomRangeShift").State = ButtonState.Enabled;
      }
      else
      {
        _pane.ApplicationMenu.GetButton("RangeZoomSplitPanel", "btnZoomRangeShift").State = ButtonState.Disabled;
      }
    }

    /// <summary>
    /// Takes a 200 kHz gain reported by a scope only when it lies within the menu slider's limits.
    /// Out-of-range values keep the old gain, but the scopes and slider are refreshed either way.
    /// Before the menu exists the report is ignored.
    /// </summary>
    private void AutoChangeGain200(int prGain)
    {
      if (_pane.ApplicationMenu == null)
      {
        return;
      }

      int liSliderMax = _pane.ApplicationMenu.GetButton("GainAndFiltersPanel", "btn200KHzGain").SliderMaximum;
      int liSliderMin = _pane.ApplicationMenu.GetButton("GainAndFiltersPanel", "btn200KHzGain").SliderMinimum;
      
      if (prGain <= liSliderMax && prGain >= liSliderMin)
      {
        myGain200 = prGain;
      }

      // This runs even when the value was rejected, so the scopes return to the kept gain.
      UpdateGain200View();

      _pane.ApplicationMenu.GetButton("GainAndFiltersPanel", "btn200KHzGain").SliderValue = myGain200;
      _pane.ApplicationMenu.GetButton("GainAndFiltersPanel", "btn200KHzGain").AdditionalButtonText = myGain200.ToString();
    }

    /// <summary>
    /// Same as AutoChangeGain200 for the 50 kHz slider.
    /// </summary>
    private void AutoChangeGain50(int prGain)
    {
      if (_pane.ApplicationMenu == null)
      {
        return;
      }
      int liSliderMax = _pane.ApplicationMenu.GetButton("GainAndFiltersPanel", "btn50KHzGain").SliderMaximum;
      int liSliderMin = _pane.ApplicationMenu.GetButton("GainAndFiltersPanel", "btn50KHzGain").SliderMinimum;
      
      if (prGain <= liSliderMax && prGain >= liSliderMin)
      {
        myGain50 = prGain;
      }

      UpdateGain50View();

      _pane.ApplicationMenu.GetButton("GainAndFiltersPanel", "btn50KHzGain").SliderValue = myGain50;
      _pane.ApplicationMenu.GetButton("GainAndFiltersPanel", "btn50KHzGain").AdditionalButtonText = myGain50.ToString();
    }
    /// <summary>
    /// Same as AutoChangeGain200 for the mixed slider on GainMixedPanel.
    /// </summary>
    private void AutoChangeGainMixed(int prGain)
    {
      if (_pane.ApplicationMenu == null)
      {
        return;
      }
      int liSliderMax = _pane.ApplicationMenu.GetButton("GainMixedPanel", "btnMixedGain").SliderMaximum;
      int liSliderMin = _pane.ApplicationMenu.GetButton("GainMixedPanel", "btnMixedGain").SliderMinimum;
      
      if (prGain <= liSliderMax && prGain >= liSliderMin)
      {
        myGainMixed = prGain;
      }

      UpdateGainMixedView();

      _pane.ApplicationMenu.GetButton("GainMixedPanel", "btnMixedGain").SliderValue = myGainMixed;
      _pane.ApplicationMenu.GetButton("GainMixedPanel", "btnMixedGain").AdditionalButtonText = myGainMixed.ToString();
    }

    /// <summary>
    /// Threshold reports within the slider limits are stored and shown on the slider only; the
    /// scopes are not updated from here.
    /// </summary>
    private void AutoChangeThreshold200(int prThreshold)
    {
      if (_pane.ApplicationMenu == null)
      {
        return;
      }

      int liSliderMax = _pane.ApplicationMenu.GetButton("GainAndFiltersPanel", "btn200KHzThreshold").SliderMaximum;
      int liSliderMin = _pane.ApplicationMenu.GetButton("GainAndFiltersPanel", "btn200KHzThreshold").SliderMinimum;
      
      if (prThreshold <= liSliderMax && prThreshold >= liSliderMin)
      {
        myThreshold200 = prThreshold;
      }

        _pane.ApplicationMenu.GetButton("GainAndFiltersPanel", "btn200KHzThreshold").SliderValue = myThreshold200;
        _pane.ApplicationMenu.GetButton("GainAndFiltersPanel", "btn200KHzThreshold").AdditionalButtonText = myThreshold200.ToString();
    }

    /// <summary>
    /// Same as AutoChangeThreshold200 for the 50 kHz threshold slider.
    /// </summary>
    private void AutoChangeThreshold50(int prThreshold)
    {
      if (_pane.ApplicationMenu == null)
      {
        return;
      }
      int liSliderMax = _pane.ApplicationMenu.GetButton("GainAndFiltersPanel", "btn50KHzThreshold").SliderMaximum;
      int liSliderMin = _pane.ApplicationMenu.GetButton("GainAndFiltersPanel", "btn50KHzThreshold").SliderMinimum;
      
      if (prThreshold <= liSliderMax && prThreshold >= liSliderMin)
      {
        myThreshold50 = prThreshold;
      }

        _pane.ApplicationMenu.GetButton("GainAndFiltersPanel", "btn50KHzThreshold").SliderValue = myThreshold50;
        _pane.ApplicationMenu.GetButton("GainAndFiltersPanel", "btn50KHzThreshold").AdditionalButtonText = myThreshold50.ToString();
    }

    /// <summary>
    /// Same as AutoChangeThreshold200 for the mixed threshold slider.
    /// </summary>
    private void AutoChangeThresholdMixed(int prThreshold)
    {
      if (_pane.ApplicationMenu == null)
      {
        return;
      }
      int liSliderMax = _pane.ApplicationMenu.GetButton("GainMixedPanel", "btnMixedThreshold").SliderMaximum;
      int liSliderMin = _pane.ApplicationMenu.GetButton("GainMixedPanel", "btnMixedThreshold").SliderMinimum;
      
      if (prThreshold <= liSliderMax && prThreshold >= liSliderMin)
      {
        myThresholdMixed = prThreshold;
      }

        _pane.ApplicationMenu.GetButton("GainMixedPanel", "btnMixedThreshold").SliderValue = myThresholdMixed;
        _pane.ApplicationMenu.GetButton("GainMixedPanel", "btnMixedThreshold").AdditionalButtonText = myThresholdMixed.ToString();
    }
    #endregion ( episodic methods to handle localized views. )

    #endregion

    #endregion ( menu management functions. )

    #region ( other gui functions. )
    /// <summary>
    /// Each of four colours has Bright, Normal and Dim variants, numbered 1 to 12; 7
    /// ("White|Bright") is the default used elsewhere. Recreating the list replaces earlier
    /// entries, so repeated menu setup cannot hit duplicate keys.
    /// </summary>
    private void InitialisePaletteColors()
    {
      _paletteColors = new SortedList(12);
      _paletteColors.Add("Blue|Bright", 1);
      _paletteColors.Add("Blue|Normal", 2);
      _paletteColors.Add("Blue|Dim", 3);
      _paletteColors.Add("Black|Bright", 4);
      _paletteColors.Add("Black|Normal", 5);
      _paletteColors.Add("Black|Dim", 6);
      _paletteColors.Add("White|Bright", 7);
      _paletteColors.Add("White|Normal", 8);
      _paletteColors.Add("White|Dim", 9);
      _paletteColors.Add("Vivid|Bright", 10);
      _paletteColors.Add("Vivid|Normal", 11);
      _paletteColors.Add("Vivid|Dim", 12);
    }

    /// <summary>
    /// Finds the key holding the current palette number and returns its colour part: 7 gives
    /// "White". A number not in the list makes IndexOfValue return −1, and GetKey then throws.
    /// </summary>
    private string GetCurrentPaletteText()
    {
      int i = _paletteColors.IndexOfValue(myColorPalette);
      string myKey = _paletteColors.GetKey(i).ToString();
      string[] myValues = myKey.Split('|');

      return myValues[0];
    }

    private void SetDepthLine(int prNewRange)
    {
      if (myDisplayMode == DisplayModeOptions.SonarZoom)
      {
        SetDepthLineZoomMode();
      }
      else
      {
        int valrange = prNewRange + myRangeSounderShift.Range;
        double ratio;
        int liDepthLineY;

        if (myDepth < valrange && myDepth >= myRangeSounderShift.Range)
        {
          ratio = (double)(myDepth - myRangeSounderShift.Range) / (valrange - myRangeSounderShift.Range);
          liDepthLineY = (int)(ratio * _pane.pnlScopes.Height);
        }
        else
        {
          // bottom
          ratio = (_pane.pnlScopes.Height - 6) / (double)_pane.pnlScopes.Height;
          // The line is drawn 6 pixels above the panel bottom so it stays visible.
          liDepthLineY = _pane.pnlScopes.Height - 6;
          // myDepth is moved 3 centimetres inside the end of the window so the next range change
          // can place it normally.
          myDepth = valrange - 3;
        }
        // set depth line
        _pane.usrScopeA.DepthLineY = liDepthLineY;
        _pane.usrScopeSonar.DepthLineY = liDepthLineY;

        if (myDisplayMode == DisplayModeOptions.SplitScreen)
        {
          _pane.usrScopeALeft.DepthLineY = liDepthLineY;
          _pane.usrScopeSonarLeft.DepthLineY = liDepthLineY;
        }

        // Both the pixel position and the F6 ratio are saved, the forms SetInitialValues and
        // OnResizePanelScopes read back.
        BagIt("DepthLineY", liDepthLineY.ToString());
        BagIt("DepthLineYRatio", (ratio * 100.0).ToString("F6"));
      }
    }

    /// <summary>
    /// The rounded whole number in display units, used for most button texts.
    /// </summary>
    private string CentimetersToCurrentUnitsString(double prValue)
    {
      return CentimetersToCurrentUnitsInt(prValue).ToString();
    }

    /// <summary>
    /// Math.Round rounds exact halves to the even neighbour, so a converted 2.5 becomes 2 and 3.5
    /// becomes 4.
    /// </summary>
    private int CentimetersToCurrentUnitsInt(double prValue)
    {
      double ldValue = CentimetersToCurrentUnits(prValue);
      int retVal = (int)Math.Round(ldValue);
      return retVal;
    }

    /// <summary>
    /// Converts centimetres to metres first, then lets AutoRange convert metres into the current
    /// depth units.
    /// </summary>
    public double CentimetersToCurrentUnits(double prValue)
    {
      // convert from centimters to meters
      double retVal = prValue / CENT_PER_METER;

      retVal = myAutoRange.ConvertToCurrentUnits(retVal);

      return retVal;
    }
    #endregion ( other gui functions. )
  }
}
