// Stand-in for the navigation-suite shell: it does the shell's part for the Sounder pane and no
// more. It starts the UI-thread context, creates the application, gets its pane, hands the
// controller the soft-key menu, applies the theme named by setting NAVSUITE_THEME (Bright, Normal or
// Dim), shows the pane and its menu in one window, and forwards the keypad + and - keys (range) and
// the arrow keys. F2 stands for the shell's units setting (it cycles the depth unit and publishes
// the change) and F3 for its language setting (it publishes a language change).
using System;
using System.Drawing;
using System.Windows.Forms;
using Torrimex.Navsuite.Applications.Common;
using Torrimex.Navsuite.Applications.Sounder;
using Torrimex.Navsuite.Common;
using Torrimex.Navsuite.Common.PageController.Events;
using Torrimex.Navsuite.Common.UnitConversion;
using Torrimex.Navsuite.EventMediator;
using Torrimex.Navsuite.EventMediatorPublishableEvents;
using Torrimex.Navsuite.UI;

namespace Torrimex.Navsuite.Host
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            System.Diagnostics.Trace.Listeners.Add(new System.Diagnostics.ConsoleTraceListener());
            Application.EnableVisualStyles();
            SingletonApplicationContext.Initialise();

            SounderApplication _application = new SounderApplication();
            _application.Initialise();
            PaneBaseControl _pane = _application.GetPane(new ChangePaneContentsEventArgs());
            _pane.Controller.SetUpApplicationMenu(new MenuController());
            _pane.Controller.HookUpEvents();

            Form _form = new Form();
            _form.Text = "Sounder";
            _form.ClientSize = new Size(960, 680);
            _form.KeyPreview = true;
            _pane.Dock = DockStyle.Fill;
            _pane.ApplicationMenu.Dock = DockStyle.Right;
            _form.Controls.Add(_pane);
            _form.Controls.Add(_pane.ApplicationMenu);

            _pane.ApplyTheme(AppSettingsHelper.GetSetting("NAVSUITE_THEME", "Bright"));
            _pane.BeginProcessing();

            _form.KeyDown += delegate(object sender, KeyEventArgs e)
            {
                switch (e.KeyCode)
                {
                    case Keys.Add:
                    case Keys.Subtract:
                        e.Handled = _pane.ZoomEvent(e.KeyCode);
                        break;
                    case Keys.Left:
                    case Keys.Right:
                    case Keys.Up:
                    case Keys.Down:
                        e.Handled = _pane.PanEvent(e.KeyCode);
                        break;
                    case Keys.F2:
                        DepthUnits _units = (DepthUnits)(((int)Enum.Parse(typeof(DepthUnits), NauticalFormatProvider.Instance.GetUnitInfo("Depth").CurrentDisplayUnit) + 1) % 3);
                        Environment.SetEnvironmentVariable("NAVSUITE_DEPTH_UNIT", _units.ToString());
                        EventMediatorFacade.Publish(new UnitsDepthChangedEventArgs(_units));
                        break;
                    case Keys.F3:
                        EventMediatorFacade.Publish(new SystemLanguageChangedEventArgs("English"));
                        break;
                }
            };
            _form.Resize += delegate { _pane.PaneHasResized(); };
            _form.FormClosed += delegate
            {
                _pane.EndProcessing();
                _pane.Controller.Dispose();
                _pane.Cleanup();
            };

            Application.Run(_form);
        }
    }
}
