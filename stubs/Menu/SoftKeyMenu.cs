// Stand-in for the navigation-suite shell's soft-key menu: the vertical strip of soft keys that
// the host docks at the right of the window. It shows the keys of the current panel, or the popup
// of an up/down or slider key in their place, and raises the handlers bound by the definition.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace Torrimex.Navsuite.Common.UI
{
  public class SoftKeyMenu : UserControl
  {
    /// <summary>A slider popup closes by itself after this long without a touch.</summary>
    private const int SliderAutoCloseMilliseconds = 10000;

    private const string StartPanel = "MainPanel";

    private readonly Dictionary<string, List<MultiButton>> myPanels;
    private readonly List<MultiButton> myAllButtons;
    private readonly Panel myStrip;
    private readonly Timer myAutoCloseTimer;
    private string myCurrentPanel;
    private bool myAvailable = true;

    // the open popup, if any
    private MultiButton myPopupButton;
    private Label myPopupValueLabel;
    private List<Control> myPopupControls;

    internal SoftKeyMenu(Dictionary<string, List<MultiButton>> panels)
    {
      myPanels = panels;
      myAllButtons = new List<MultiButton>();
      foreach (List<MultiButton> buttons in panels.Values)
      {
        foreach (MultiButton button in buttons)
        {
          if (!myAllButtons.Contains(button))
          {
            myAllButtons.Add(button);
            button.Owner = this;
          }
        }
      }
      if (!myPanels.ContainsKey(StartPanel))
      {
        throw new InvalidOperationException("The soft-key menu has no panel '" + StartPanel + "'.");
      }

      Name = "SoftKeyMenu";
      BackColor = SoftKeyLook.StripBack;
      Size = new Size(SoftKeyLook.StripWidth, 600);

      myStrip = new Panel();
      myStrip.Dock = DockStyle.Fill;
      myStrip.AutoScroll = true;
      myStrip.BackColor = SoftKeyLook.StripBack;
      Controls.Add(myStrip);

      myAutoCloseTimer = new Timer();
      myAutoCloseTimer.Interval = SliderAutoCloseMilliseconds;
      myAutoCloseTimer.Tick += OnAutoCloseTimerTick;

      myCurrentPanel = StartPanel;
      ShowStrip(new List<Control>(myPanels[StartPanel].ToArray()));
    }

    /// <summary>Shows or hides the menu.</summary>
    public bool Available
    {
      get { return myAvailable; }
      set
      {
        myAvailable = value;
        Visible = value;
      }
    }

    public MultiButton GetButton(string panelName, string buttonName)
    {
      foreach (MultiButton button in GetPanel(panelName))
      {
        if (button.Name == buttonName)
        {
          return button;
        }
      }
      throw new ArgumentException(string.Format("The soft-key panel '{0}' has no button '{1}'.", panelName, buttonName));
    }

    /// <summary>Finds a button in any panel.</summary>
    public MultiButton GetButton(string buttonName)
    {
      foreach (MultiButton button in myAllButtons)
      {
        if (button.Name == buttonName)
        {
          return button;
        }
      }
      throw new ArgumentException(string.Format("The soft-key menu has no button '{0}'.", buttonName));
    }

    /// <summary>Shows the keys of a panel (after the open popup closes, if there is one).</summary>
    public void SetCurrentPanel(string panelName)
    {
      List<MultiButton> buttons = GetPanel(panelName);
      myCurrentPanel = panelName;
      if (myPopupButton == null)
      {
        ShowStrip(new List<Control>(buttons.ToArray()));
      }
    }

    private List<MultiButton> GetPanel(string panelName)
    {
      List<MultiButton> buttons;
      if (panelName == null || !myPanels.TryGetValue(panelName, out buttons))
      {
        throw new ArgumentException(string.Format("The soft-key menu has no panel '{0}'.", panelName));
      }
      return buttons;
    }

    #region clicks
    internal void Press(MultiButton button)
    {
      if (button.State == ButtonState.Disabled || myPopupButton != null)
      {
        return;
      }

      switch (button.Type)
      {
        case ButtonType.Enumerated:
          {
            int next = (button.CurrentSelectedChildIndex + 1) % button.ChildCount;
            button.CurrentSelectedChildIndex = next;
            RaiseChanged(button, button.GetChildAtIndex(next));
          }
          break;

        case ButtonType.Navigation:
          RaiseChanged(button, new MultiButtonTemplate(button.Text, button.Name));
          break;

        case ButtonType.AdjustableWithUpDown:
        case ButtonType.EnumeratedWithUpDown:
          OpenUpDownPopup(button);
          break;

        case ButtonType.AdjustableWithSlider:
          OpenSliderPopup(button);
          break;
      }
    }

    private static void RaiseChanged(MultiButton button, MultiButtonTemplate template)
    {
      if (button.ChangedHandler != null)
      {
        button.ChangedHandler(button, new MultiChangedEventArgs(template));
      }
    }

    private static void Raise(MultiButton button, EventHandler handler)
    {
      if (handler != null)
      {
        handler(button, EventArgs.Empty);
      }
    }
    #endregion

    #region up/down popup
    private void OpenUpDownPopup(MultiButton button)
    {
      if (button.Type == ButtonType.EnumeratedWithUpDown)
      {
        button.UpDownValue = button.GetChildAtIndex(button.CurrentSelectedChildIndex).Text;
      }
      if (button.ClickedHandler != null)
      {
        button.ClickedHandler(button, EventArgs.Empty);
      }

      List<Control> controls = new List<Control>();
      controls.Add(SoftKeyLook.MakeCaption(button.Text, 30, SoftKeyLook.LabelFont, SoftKeyLook.LabelColor));
      Label valueLabel = SoftKeyLook.MakeCaption(button.UpDownValue, 40, SoftKeyLook.BigValueFont, SoftKeyLook.ValueColor);
      valueLabel.Name = "popupValue";
      controls.Add(valueLabel);
      controls.Add(new PopupKey("UP", delegate { UpDownStep(button, "UP"); }));
      controls.Add(new PopupKey("DOWN", delegate { UpDownStep(button, "DOWN"); }));
      if (button.HasZero)
      {
        controls.Add(new PopupKey("ZERO", delegate { UpDownStep(button, "ZERO"); }));
      }
      controls.Add(new PopupKey("OK", delegate
      {
        ClosePopup();
        Raise(button, button.OkHandler);
      }));
      controls.Add(new PopupKey("Cancel", delegate
      {
        ClosePopup();
        Raise(button, button.CancelHandler);
      }));

      OpenPopup(button, valueLabel, controls);
    }

    private void UpDownStep(MultiButton button, string step)
    {
      MultiButtonTemplate template;
      if (button.Type == ButtonType.EnumeratedWithUpDown)
      {
        int index = button.CurrentSelectedChildIndex + (step == "UP" ? 1 : step == "DOWN" ? -1 : 0);
        index = Math.Max(0, Math.Min(button.ChildCount - 1, index));
        if (step == "ZERO")
        {
          index = 0;
        }
        button.CurrentSelectedChildIndex = index;
        template = button.GetChildAtIndex(index);
        button.UpDownValue = template.Text;
      }
      else
      {
        template = new MultiButtonTemplate(step, step);
      }
      RaiseChanged(button, template);
      RefreshUpDownValue(button);
    }

    /// <summary>Called when a button's UpDownValue is set: refreshes its open popup.</summary>
    internal void RefreshUpDownValue(MultiButton button)
    {
      if (myPopupButton == button && myPopupValueLabel != null && button.Type != ButtonType.AdjustableWithSlider)
      {
        myPopupValueLabel.Text = button.UpDownValue;
      }
    }
    #endregion

    #region slider popup
    private void OpenSliderPopup(MultiButton button)
    {
      if (button.ClickedHandler != null)
      {
        button.ClickedHandler(button, EventArgs.Empty);
      }

      int value = (int)Math.Round(button.SliderValue);
      value = Math.Max(button.SliderMinimum, Math.Min(button.SliderMaximum, value));

      List<Control> controls = new List<Control>();
      controls.Add(SoftKeyLook.MakeCaption(button.Text, 30, SoftKeyLook.LabelFont, SoftKeyLook.LabelColor));
      Label valueLabel = SoftKeyLook.MakeCaption(value.ToString(CultureInfo.InvariantCulture), 40,
                                                 SoftKeyLook.BigValueFont, SoftKeyLook.ValueColor);
      valueLabel.Name = "popupValue";
      controls.Add(valueLabel);

      TrackBar track = new TrackBar();
      track.Name = "popupSlider";
      track.Orientation = Orientation.Vertical;
      track.Minimum = button.SliderMinimum;
      track.Maximum = button.SliderMaximum;
      track.TickFrequency = Math.Max(1, (button.SliderMaximum - button.SliderMinimum) / 8);
      track.SmallChange = 1;
      track.LargeChange = Math.Max(1, (button.SliderMaximum - button.SliderMinimum) / 8);
      track.Value = value;
      track.AutoSize = false;
      track.Size = new Size(48, 220);
      track.Location = new Point((SoftKeyLook.KeyWidth - track.Width) / 2, 0);
      track.BackColor = SoftKeyLook.StripBack;
      track.ValueChanged += delegate
      {
        RestartAutoClose();
        button.SliderValue = track.Value;
        valueLabel.Text = track.Value.ToString(CultureInfo.InvariantCulture);
        if (button.ValueChangedHandler != null)
        {
          button.ValueChangedHandler(button, new ValueChangedEventArgs(track.Value));
        }
      };
      track.MouseDown += delegate { RestartAutoClose(); };
      // the track bar, centred in a strip-wide holder
      Panel trackHolder = new Panel();
      trackHolder.Size = new Size(SoftKeyLook.KeyWidth, track.Height);
      trackHolder.BackColor = SoftKeyLook.StripBack;
      trackHolder.Controls.Add(track);
      controls.Add(trackHolder);

      controls.Add(new PopupKey("OK", delegate
      {
        string text = track.Value.ToString(CultureInfo.InvariantCulture);
        ClosePopup();
        RaiseChanged(button, new MultiButtonTemplate(text, text));
      }));
      controls.Add(new PopupKey("Cancel", delegate
      {
        ClosePopup();
        Raise(button, button.CancelHandler);
      }));

      OpenPopup(button, valueLabel, controls);
      RestartAutoClose();
    }

    private void RestartAutoClose()
    {
      myAutoCloseTimer.Stop();
      myAutoCloseTimer.Start();
    }

    private void OnAutoCloseTimerTick(object sender, EventArgs e)
    {
      myAutoCloseTimer.Stop();
      MultiButton button = myPopupButton;
      if (button == null || button.Type != ButtonType.AdjustableWithSlider)
      {
        return;
      }
      ClosePopup();
      Raise(button, button.AutoCloseHandler);
    }
    #endregion

    #region strip
    private void OpenPopup(MultiButton button, Label valueLabel, List<Control> controls)
    {
      myPopupButton = button;
      myPopupValueLabel = valueLabel;
      myPopupControls = controls;
      ShowStrip(controls);
    }

    private void ClosePopup()
    {
      myAutoCloseTimer.Stop();
      List<Control> controls = myPopupControls;
      myPopupButton = null;
      myPopupValueLabel = null;
      myPopupControls = null;
      ShowStrip(new List<Control>(myPanels[myCurrentPanel].ToArray()));
      if (controls != null)
      {
        // The popup is usually closed from the Click of one of its own keys: dispose them once
        // that click has finished.
        MethodInvoker dispose = delegate
        {
          foreach (Control control in controls)
          {
            control.Dispose();
          }
        };
        if (IsHandleCreated)
        {
          BeginInvoke(dispose);
        }
        else
        {
          dispose();
        }
      }
    }

    /// <summary>Replaces the strip's contents with these controls, stacked from the top.</summary>
    private void ShowStrip(List<Control> controls)
    {
      myStrip.SuspendLayout();
      myStrip.Controls.Clear();
      myStrip.AutoScrollPosition = new Point(0, 0);
      int y = SoftKeyLook.Gap;
      foreach (Control control in controls)
      {
        control.Location = new Point(SoftKeyLook.Gap, y);
        myStrip.Controls.Add(control);
        y += control.Height + SoftKeyLook.Gap;
      }
      myStrip.ResumeLayout();
      myStrip.Invalidate(true);
    }
    #endregion

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        myAutoCloseTimer.Dispose();
        if (myPopupControls != null)
        {
          foreach (Control control in myPopupControls)
          {
            control.Dispose();
          }
        }
        foreach (MultiButton button in myAllButtons)
        {
          button.Dispose();
        }
      }
      base.Dispose(disposing);
    }
  }
}
