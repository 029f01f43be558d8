// Stand-in for the navigation-suite shell's soft-key menu: the shell's menu controller, which
// builds an application's soft-key menu from the application's menu definition
// (<ApplicationMenu name>Menu.xml beside the program) and the application's list of handlers.
using System;
using System.Collections;
using System.IO;
using Torrimex.Navsuite.Common.UI;

namespace Torrimex.Navsuite.UI
{
  /// <summary>The applications that have a soft-key menu.</summary>
  public enum ApplicationMenu
  {
    Sounder
  }

  public class MenuController
  {
    /// <summary>
    /// Builds the menu from "&lt;menu&gt;Menu.xml" in the program's folder. Each button event of the
    /// definition is bound to the delegate at the position it names in <paramref name="delegates"/>.
    /// </summary>
    public SoftKeyMenu GetMenu(ApplicationMenu menu, ArrayList delegates)
    {
      string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, menu + "Menu.xml");
      if (!File.Exists(path))
      {
        throw new FileNotFoundException("The menu definition of " + menu + " is missing.", path);
      }
      return SoftKeyMenuLoader.Load(path, delegates);
    }
  }
}
