// Stand-in for the navigation-suite shell's soft-key menu: one soft key, showing its label on top
// and its current value (AdditionalButtonText) below. Its behaviour comes from the menu
// definition; the SoftKeyMenu that owns it opens the popups and raises the bound handlers.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Torrimex.Navsuite.Common.UI
{
  public class MultiButton : Control
  {
    private readonly ButtonType myType;
    private readonly List<MultiButtonTemplate> myChildren;
    private string myAdditionalButtonText = string.Empty;
    private string myUpDownValue = string.Empty;
    private int myCurrentSelectedChildIndex;
    private ButtonState myState = ButtonState.Enabled;
    private float mySliderValue;
    private bool myPressed;

    internal MultiButton(string name, string text, ButtonType type, IList<MultiButtonTemplate> children,
                         int sliderMinimum, int sliderMaximum)
    {
      Name = name;
      Text = text;
      myType = type;
      myChildren = new List<MultiButtonTemplate>(children);
      SliderMinimum = sliderMinimum;
      SliderMaximum = sliderMaximum;
      mySliderValue = sliderMinimum;

      Size = new Size(SoftKeyLook.KeyWidth, SoftKeyLook.KeyHeight);
      SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer |
               ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
      SetStyle(ControlStyles.Selectable, false);
    }

    #region bound by the menu definition
    internal SoftKeyMenu Owner { get; set; }
    internal string PanelName { get; set; }
    internal bool HasZero { get; set; }
    internal MultiChangedEventHandler ChangedHandler { get; set; }
    internal MultiClickedEventHandler ClickedHandler { get; set; }
    internal ValueChangedEventHandler ValueChangedHandler { get; set; }
    internal EventHandler OkHandler { get; set; }
    internal EventHandler CancelHandler { get; set; }
    internal EventHandler AutoCloseHandler { get; set; }
    internal int ChildCount { get { return myChildren.Count; } }
    #endregion

    public ButtonType Type
    {
      get { return myType; }
    }

    /// <summary>The value shown below the label.</summary>
    public string AdditionalButtonText
    {
      get { return myAdditionalButtonText; }
      set
      {
        myAdditionalButtonText = value ?? string.Empty;
        Invalidate();
      }
    }

    /// <summary>Index of the current child; setting it does not change AdditionalButtonText.</summary>
    public int CurrentSelectedChildIndex
    {
      get { return myCurrentSelectedChildIndex; }
      set
      {
        CheckChildIndex(value);
        myCurrentSelectedChildIndex = value;
      }
    }

    public MultiButtonTemplate GetChildAtIndex(int i)
    {
      CheckChildIndex(i);
      return myChildren[i];
    }

    /// <summary>A disabled key is greyed and ignores clicks.</summary>
    public ButtonState State
    {
      get { return myState; }
      set
      {
        myState = value;
        Invalidate();
      }
    }

    public float SliderValue
    {
      get { return mySliderValue; }
      set { mySliderValue = value; }
    }

    public int SliderMinimum { get; private set; }

    public int SliderMaximum { get; private set; }

    /// <summary>The value shown in the up/down popup; the popup refreshes when it is set.</summary>
    public string UpDownValue
    {
      get { return myUpDownValue; }
      set
      {
        myUpDownValue = value ?? string.Empty;
        if (Owner != null)
        {
          Owner.RefreshUpDownValue(this);
        }
      }
    }

    private void CheckChildIndex(int i)
    {
      if (i < 0 || i >= myChildren.Count)
      {
        throw new ArgumentOutOfRangeException("index", i,
          string.Format("Soft key '{0}/{1}' has {2} children; index {3} does not exist.",
                        PanelName, Name, myChildren.Count, i));
      }
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      SoftKeyLook.PaintKey(e.Graphics, ClientRectangle, Text, myAdditionalButtonText,
                           myState == ButtonState.Enabled, myPressed);
    }

    protected override void OnTextChanged(EventArgs e)
    {
      base.OnTextChanged(e);
      Invalidate();
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
      base.OnMouseDown(e);
      if (myState == ButtonState.Enabled)
      {
        myPressed = true;
        Invalidate();
      }
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
      base.OnMouseUp(e);
      myPressed = false;
      Invalidate();
    }

    protected override void OnClick(EventArgs e)
    {
      base.OnClick(e);
      if (myState == ButtonState.Disabled || Owner == null)
      {
        return;
      }
      Owner.Press(this);
    }
  }
}
