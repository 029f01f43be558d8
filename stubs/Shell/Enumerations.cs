// Stand-in for the navigation-suite shell's shared enumerations and small types
// (Torrimex.Navsuite.Common.Enumerations, Common.UI, Common.PageController.Events).
using System;
using System.Windows.Forms;

namespace Torrimex.Navsuite.Common.Enumerations
{
    public enum ApplicationType
    {
        None,
        Sounder
    }

    /// <summary>How the shell lays out its menus while a pane is shown.</summary>
    public enum UIMode
    {
        Standard,
        Handheld
    }

    /// <summary>Whether the shell shows its menu indicator for a pane.</summary>
    public enum MenuIndicatorMode
    {
        No,
        Yes_Active
    }
}

namespace Torrimex.Navsuite.Common.UI
{
    /// <summary>The shell's panel: a plain double-buffered Panel.</summary>
    public class NavsuitePanel : Panel
    {
        public NavsuitePanel()
        {
            DoubleBuffered = true;
        }
    }
}

namespace Torrimex.Navsuite.Common.PageController.Events
{
    /// <summary>The shell's request to show an application in a pane.</summary>
    public class ChangePaneContentsEventArgs : EventArgs
    {
    }
}
