using System;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Torrimex.Navsuite.Applications.Sounder;
using Torrimex.Navsuite.Common.PageController.Events;
using Torrimex.Navsuite.Common.UI;
using Torrimex.Navsuite.SharedLocalModules;
using Torrimex.Navsuite.SharedLocalModules.Sounder;
using Torrimex.Navsuite.UI;

namespace Sounder.Tests.Jobs
{
    /// <summary>
    /// Opens the Sounder pane the way the start program does (application, pane, controller, menu,
    /// theme, one window) and drives it like a user: pings from the simulated unit, clicks on soft
    /// keys and popup keys, slider moves.
    /// </summary>
    internal sealed class PaneHarness : IDisposable
    {
        public readonly SounderApplication App = new SounderApplication();
        public readonly SounderPaneForm Pane;
        public readonly SounderController Controller;
        public readonly SounderHandler Unit = SharedModuleManager.SounderHandler;
        private readonly Form _window = new Form();

        public PaneHarness(string prTheme = "Bright")
        {
            App.Initialise();
            Pane = (SounderPaneForm)App.GetPane(new ChangePaneContentsEventArgs());
            Controller = (SounderController)Pane.Controller;
            Controller.SetUpApplicationMenu(new MenuController());
            Controller.HookUpEvents();
            _window.ClientSize = new Size(960, 680);
            Pane.Dock = DockStyle.Fill;
            Pane.ApplicationMenu.Dock = DockStyle.Right;
            _window.Controls.Add(Pane);
            _window.Controls.Add(Pane.ApplicationMenu);
            _window.Show();
            Pane.ApplyTheme(prTheme);
            Pane.BeginProcessing();
            Application.DoEvents();
        }

        public void Ping(int prCount)
        {
            for (int i = 0; i < prCount; i++)
            {
                Unit.Ping();
            }
            Application.DoEvents();
        }

        /// <summary>Pumps the window's messages (timers included) for a while.</summary>
        public void Wait(int prMilliseconds)
        {
            DateTime _end = DateTime.Now.AddMilliseconds(prMilliseconds);
            while (DateTime.Now < _end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        public MultiButton Button(string prName)
        {
            return Pane.ApplicationMenu.GetButton(prName);
        }

        /// <summary>Clicks a soft key; with a navigation key, from the main panel through that key.</summary>
        public void Press(string prNavigationKey, string prButton)
        {
            if (prNavigationKey != null)
            {
                Pane.ApplicationMenu.SetCurrentPanel("MainPanel");
                Click(Button(prNavigationKey));
            }
            Click(Button(prButton));
        }

        /// <summary>Clicks the popup key with this text (UP, DOWN, ZERO, OK, Cancel).</summary>
        public void PopupKey(string prText)
        {
            Click(Find(Pane.ApplicationMenu, delegate(Control c) { return c.Text == prText && !(c is MultiButton); }));
        }

        /// <summary>Moves the open slider popup's track bar.</summary>
        public void Slide(int prValue)
        {
            ((TrackBar)Find(Pane.ApplicationMenu, delegate(Control c) { return c is TrackBar; })).Value = prValue;
        }

        public static void Click(Control prControl)
        {
            if (prControl != null)
            {
                typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(prControl, new object[] { EventArgs.Empty });
            }
        }

        /// <summary>Raises a protected mouse event (OnMouseDown, OnMouseMove, OnMouseUp) on a control.</summary>
        public static void Mouse(Control prControl, string prEvent, int prY)
        {
            typeof(Control).GetMethod(prEvent, BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(prControl, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 5, prY, 0) });
        }

        /// <summary>A private field of the pane or controller, for what the user sees but no member exposes.</summary>
        public static T Field<T>(object prOwner, string prName)
        {
            return (T)prOwner.GetType().GetField(prName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(prOwner);
        }

        /// <summary>Columns the main echogram holds.</summary>
        public int EchogramColumns
        {
            get { return Field<HistoryVisible>(Pane, "myHistoryVisible").GetHistoryCount(); }
        }

        private static Control Find(Control prParent, Predicate<Control> prMatch)
        {
            foreach (Control _child in prParent.Controls)
            {
                if (_child.Visible && prMatch(_child))
                {
                    return _child;
                }
                Control _found = Find(_child, prMatch);
                if (_found != null)
                {
                    return _found;
                }
            }
            return null;
        }

        public void Dispose()
        {
            if (_window.IsDisposed)
            {
                return;
            }
            Controller.Dispose();
            Pane.Cleanup();
            _window.Close();
            _window.Dispose();
        }
    }
}
