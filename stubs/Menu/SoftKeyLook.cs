// Stand-in for the navigation-suite shell's soft-key menu: the plain look shared by the soft keys,
// the popup keys and the popup captions.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Torrimex.Navsuite.Common.UI
{
  internal static class SoftKeyLook
  {
    public const int KeyWidth = 110;
    public const int KeyHeight = 60;
    public const int Gap = 4;
    public const int StripWidth = KeyWidth + 2 * Gap;

    public static readonly Color StripBack = Color.FromArgb(22, 26, 32);
    public static readonly Color KeyBack = Color.FromArgb(52, 60, 72);
    public static readonly Color KeyBackPressed = Color.FromArgb(92, 112, 142);
    public static readonly Color KeyBackDisabled = Color.FromArgb(36, 38, 42);
    public static readonly Color KeyBorder = Color.FromArgb(112, 122, 138);
    public static readonly Color KeyBorderDisabled = Color.FromArgb(60, 62, 66);
    public static readonly Color LabelColor = Color.White;
    public static readonly Color ValueColor = Color.FromArgb(255, 212, 90);
    public static readonly Color DisabledColor = Color.FromArgb(105, 105, 105);

    public static readonly Font LabelFont = new Font(FontFamily.GenericSansSerif, 9f, FontStyle.Bold);
    public static readonly Font ValueFont = new Font(FontFamily.GenericSansSerif, 9f, FontStyle.Regular);
    public static readonly Font BigValueFont = new Font(FontFamily.GenericSansSerif, 14f, FontStyle.Bold);

    /// <summary>
    /// Paints a soft key: the label on top and, when there is one, the value below it.
    /// </summary>
    public static void PaintKey(Graphics g, Rectangle bounds, string label, string value, bool enabled, bool pressed)
    {
      Color back = !enabled ? KeyBackDisabled : (pressed ? KeyBackPressed : KeyBack);
      using (SolidBrush brush = new SolidBrush(back))
      {
        g.FillRectangle(brush, bounds);
      }
      using (Pen pen = new Pen(enabled ? KeyBorder : KeyBorderDisabled))
      {
        g.DrawRectangle(pen, bounds.X, bounds.Y, bounds.Width - 1, bounds.Height - 1);
      }

      TextFormatFlags flags = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter |
                              TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis;
      Rectangle inner = Rectangle.Inflate(bounds, -3, -3);
      if (string.IsNullOrEmpty(value))
      {
        TextRenderer.DrawText(g, label ?? string.Empty, LabelFont, inner, enabled ? LabelColor : DisabledColor, flags);
      }
      else
      {
        int half = inner.Height / 2;
        Rectangle top = new Rectangle(inner.X, inner.Y, inner.Width, half);
        Rectangle bottom = new Rectangle(inner.X, inner.Y + half, inner.Width, inner.Height - half);
        TextRenderer.DrawText(g, label ?? string.Empty, LabelFont, top, enabled ? LabelColor : DisabledColor, flags);
        TextRenderer.DrawText(g, value, ValueFont, bottom, enabled ? ValueColor : DisabledColor, flags);
      }
    }

    public static Label MakeCaption(string text, int height, Font font, Color color)
    {
      Label label = new Label();
      label.Size = new Size(KeyWidth, height);
      label.Text = text ?? string.Empty;
      label.Font = font;
      label.ForeColor = color;
      label.BackColor = StripBack;
      label.TextAlign = ContentAlignment.MiddleCenter;
      return label;
    }
  }

  /// <summary>
  /// A key of a popup (UP, DOWN, ZERO, OK, Cancel): looks like a soft key, calls one action.
  /// </summary>
  internal sealed class PopupKey : Control
  {
    private readonly Action myAction;
    private bool myPressed;

    public PopupKey(string label, Action action)
    {
      myAction = action;
      Text = label;
      Name = "popup" + label;
      Size = new Size(SoftKeyLook.KeyWidth, SoftKeyLook.KeyHeight);
      SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer |
               ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
      SetStyle(ControlStyles.Selectable, false);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      SoftKeyLook.PaintKey(e.Graphics, ClientRectangle, Text, null, true, myPressed);
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
      base.OnMouseDown(e);
      myPressed = true;
      Invalidate();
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
      myAction();
    }
  }
}
