// Stand-in for the navigation-suite shell's soft-key menu: the kinds of soft key, their states,
// the template of a choice and the events a soft key raises.
using System;

namespace Torrimex.Navsuite.Common.UI
{
  /// <summary>
  /// How a soft key behaves when it is clicked.
  /// </summary>
  public enum ButtonType
  {
    /// <summary>Steps to the next of its children (wrapping) and raises MultiChanged with it.</summary>
    Enumerated,
    /// <summary>Raises MultiChanged; its handler changes the current panel.</summary>
    Navigation,
    /// <summary>Opens a popup with UP, DOWN (and ZERO) that raise MultiChanged, then OK / Cancel.</summary>
    AdjustableWithUpDown,
    /// <summary>Like AdjustableWithUpDown, but UP / DOWN step through its children.</summary>
    EnumeratedWithUpDown,
    /// <summary>Opens a popup with a track bar that raises ValueChanged, then OK / Cancel.</summary>
    AdjustableWithSlider
  }

  public enum ButtonState
  {
    Enabled,
    /// <summary>Greyed; clicks are ignored.</summary>
    Disabled
  }

  /// <summary>
  /// One choice of a soft key: the text shown and the value handed to the handler.
  /// </summary>
  public class MultiButtonTemplate
  {
    public MultiButtonTemplate(string text, string domainData)
    {
      Text = text;
      DomainData = domainData;
    }

    public string Text { get; private set; }

    public string DomainData { get; private set; }
  }

  public class MultiChangedEventArgs : EventArgs
  {
    public MultiChangedEventArgs(MultiButtonTemplate eventTemplate)
    {
      if (eventTemplate == null)
      {
        throw new ArgumentNullException("eventTemplate");
      }
      EventTemplate = eventTemplate;
    }

    public MultiButtonTemplate EventTemplate { get; private set; }
  }

  public class ValueChangedEventArgs : EventArgs
  {
    public ValueChangedEventArgs(float newValue)
    {
      NewValue = newValue;
    }

    /// <summary>The slider's new value.</summary>
    public float NewValue { get; private set; }
  }

  public delegate void MultiChangedEventHandler(object sender, MultiChangedEventArgs e);

  public delegate void ValueChangedEventHandler(object sender, ValueChangedEventArgs e);

  public delegate void MultiClickedEventHandler(object sender, EventArgs e);
}
