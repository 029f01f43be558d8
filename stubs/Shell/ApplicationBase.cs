// Stand-in for the navigation-suite shell's application framework (Torrimex.Navsuite.Applications.Common):
// the application, its pane, its controller, the themes and the UI-thread context. It does the
// shell's part that the Sounder pane relies on and no more.
using System;
using System.Drawing;
using System.Windows.Forms;
using Torrimex.Navsuite.Common.Enumerations;
using Torrimex.Navsuite.Common.PageController.Events;
using Torrimex.Navsuite.Common.UI;
using Torrimex.Navsuite.UI;
using Torrimex.Toolkit.DisposableBase;

namespace Torrimex.Navsuite.Applications.Common
{
    public enum AppUnavailableReason
    {
        None,
        Unavailable
    }

    /// <summary>
    /// An application the shell can show in a pane.
    /// </summary>
    public abstract class ApplicationBase
    {
        public abstract void Initialise();

        public virtual AppUnavailableReason GetAppUnavailableReason(ChangePaneContentsEventArgs paneArgs)
        {
            return AppUnavailableReason.None;
        }

        protected abstract PaneBaseControl DeliverPaneChild(ChangePaneContentsEventArgs paneArgs);

        /// <summary>
        /// The shell's call for the application's pane; null while the application is unavailable.
        /// </summary>
        public PaneBaseControl GetPane(ChangePaneContentsEventArgs paneArgs)
        {
            if (GetAppUnavailableReason(paneArgs) != AppUnavailableReason.None)
            {
                return null;
            }
            return DeliverPaneChild(paneArgs);
        }
    }

    /// <summary>
    /// The controller behind a pane: it is handed the soft-key menu and tracks an open slider.
    /// </summary>
    public abstract class ControllerBase : DisposableBase
    {
        private bool _sliderActive;

        public virtual void HookUpEvents()
        {
        }

        public abstract void SetUpApplicationMenu(MenuController menuController);

        /// <summary>A slider popup has opened; its value changes count until it is cancelled.</summary>
        protected void StartSlider()
        {
            _sliderActive = true;
        }

        protected void CancelSlider()
        {
            _sliderActive = false;
        }

        protected bool SliderStillActive(ValueChangedEventArgs e)
        {
            return _sliderActive;
        }
    }

    /// <summary>
    /// A colour theme of the shell: Bright, Normal or Dim.
    /// </summary>
    public class Theme
    {
        private readonly Color _back;
        private readonly Color _fore;

        public Theme(string prName)
        {
            Name = prName;
            switch (prName)
            {
                case "Bright":
                    _back = Color.DodgerBlue;
                    _fore = Color.White;
                    break;
                case "Normal":
                    _back = Color.Navy;
                    _fore = Color.White;
                    break;
                case "Dim":
                    _back = Color.Black;
                    _fore = Color.DarkRed;
                    break;
                default:
                    throw new ArgumentException("Unknown theme " + prName);
            }
        }

        public string Name { get; private set; }

        public Color GetColor(string prKey)
        {
            return prKey.EndsWith("ForeColor") ? _fore : _back;
        }

        public Font GetFont(string prKey)
        {
            return new Font(FontFamily.GenericSansSerif, 10f);
        }
    }

    /// <summary>
    /// The shell's pane: pnlPane holds the application's controls and pnlMenus, the shell's menu
    /// indicator.
    /// </summary>
    public class PaneBaseControl : UserControl
    {
        protected NavsuitePanel pnlPane;
        protected NavsuitePanel pnlMenus;
        protected HelpProvider _HelpProvider;
        protected ApplicationType _ApplicationType;
        protected Theme _currentTheme = new Theme("Bright");
        private string _helpTopic;
        private bool _available = true;

        public PaneBaseControl()
        {
            _HelpProvider = new HelpProvider();
            pnlPane = new NavsuitePanel();
            pnlPane.Dock = DockStyle.Fill;
            pnlPane.Padding = new Padding(4);
            pnlMenus = new NavsuitePanel();
            pnlMenus.Size = new Size(0, 0);
            pnlPane.Controls.Add(pnlMenus);
            Controls.Add(pnlPane);
            InitialisePaneChild();
        }

        public ControllerBase Controller { get; set; }

        public SoftKeyMenu ApplicationMenu { get; set; }

        public bool Available
        {
            get { return _available; }
            set { _available = value; }
        }

        public Theme CurrentTheme
        {
            get { return _currentTheme; }
        }

        public string HelpTopic
        {
            get { return _helpTopic; }
        }

        public void SetHelpTopic(string prTopic)
        {
            _helpTopic = prTopic;
        }

        /// <summary>
        /// The shell's call when the user picks a theme.
        /// </summary>
        public void ApplyTheme(string prThemeName)
        {
            _currentTheme = new Theme(prThemeName);
            RefreshTheme();
        }

        /// <summary>Keypad zoom keys; the shell itself uses none, so it returns false.</summary>
        public virtual bool ZoomEvent(Keys keyCode)
        {
            return false;
        }

        /// <summary>Arrow keys; the shell itself uses none, so it returns false.</summary>
        public virtual bool PanEvent(Keys keyCode)
        {
            return false;
        }

        public virtual void ShowBoat()
        {
        }

        public virtual void BeginProcessing()
        {
        }

        public virtual void EndProcessing()
        {
        }

        public virtual void Cleanup()
        {
        }

        public virtual void PaneHasResized()
        {
        }

        protected virtual void InitialisePaneChild()
        {
        }

        protected virtual void RefreshTheme()
        {
            BackColor = _currentTheme.GetColor("PaneBackColor");
        }

        protected virtual UIMode PaneMode
        {
            get { return UIMode.Standard; }
        }

        protected virtual MenuIndicatorMode UseMenuIndicator()
        {
            return MenuIndicatorMode.No;
        }
    }

    /// <summary>
    /// Runs work on the UI thread: events from the sounder and timers arrive on other threads.
    /// </summary>
    public static class SingletonApplicationContext
    {
        private static Control _uiThread;

        /// <summary>
        /// The shell's call at its start, on its UI thread, before it loads any application: from
        /// then on calls from other threads are queued on this thread and run once its message loop
        /// runs.
        /// </summary>
        public static void Initialise()
        {
            _uiThread = new Control();
            _uiThread.CreateControl();
        }

        /// <summary>
        /// Calls the delegate on the UI thread, queued when prAsynchronous is set; on the UI thread,
        /// or before the shell has started the context, it is called at once.
        /// </summary>
        public static void Invoke(Delegate prMethod, bool prAsynchronous, params object[] prArgs)
        {
            Control _ui = _uiThread;
            if (_ui != null && _ui.InvokeRequired)
            {
                try
                {
                    if (prAsynchronous)
                    {
                        _ui.BeginInvoke(prMethod, prArgs);
                    }
                    else
                    {
                        _ui.Invoke(prMethod, prArgs);
                    }
                }
                catch (InvalidOperationException)
                {
                    // The program is closing; the work is dropped.
                }
                return;
            }
            prMethod.DynamicInvoke(prArgs);
        }
    }
}
