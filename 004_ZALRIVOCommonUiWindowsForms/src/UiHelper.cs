using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using ZALRIVO.Common.Math2D;

namespace ZALRIVO.Common.Ui.WindowsForms
{
  /// <summary>
  /// Conversions between the common UI types and their Windows Forms counterparts, plus helpers
  /// for measuring, placing popups and walking the active control hierarchy.
  /// </summary>
  public static class UiHelper
  {
    public static Color3b ToCommon(this System.Drawing.Color color)
    {
      return new Color3b(color.R, color.G, color.B);
    }

    public static Color4b ToCommon4(this System.Drawing.Color color)
    {
      return new Color4b(color.R, color.G, color.B, color.A);
    }

    public static System.Drawing.Color ToWindowsForms(this Color3b color)
    {
      return System.Drawing.Color.FromArgb(color.R, color.G, color.B);
    }

    public static System.Drawing.Color ToWindowsForms(this Color4b color)
    {
      return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
    }

    public static Size ToCommon(this System.Drawing.Size size)
    {
      // Negative sizes count as empty.
      return new Size((uint)Math.Max(0, size.Width), (uint)Math.Max(0, size.Height));
    }

    public static Rectangle ToCommon(this System.Drawing.Rectangle rectangle)
    {
      return new Rectangle(rectangle.X, rectangle.Y, (uint)Math.Max(0, rectangle.Width), (uint)Math.Max(0, rectangle.Height));
    }

    public static MutableRectangle ToCommonMutable(this System.Drawing.Rectangle rectangle)
    {
      return new MutableRectangle(rectangle.X, rectangle.Y, (uint)Math.Max(0, rectangle.Width), (uint)Math.Max(0, rectangle.Height));
    }

    public static System.Drawing.Rectangle ToWindowsForms(this IRectangle rectangle)
    {
      return new System.Drawing.Rectangle(rectangle.X, rectangle.Y, (int)rectangle.Width, (int)rectangle.Height);
    }

    /// <summary>
    /// Both types map a point (x, y) to (x*xx + y*yx + px, x*xy + y*yy + py).
    /// </summary>
    public static Transform2 ToCommon(this Matrix matrix)
    {
      float[] e = matrix.Elements;
      return new Transform2(e[0], e[1], e[2], e[3], e[4], e[5]);
    }

    public static Matrix ToWindowsForms(this Transform2 transform)
    {
      return new Matrix((float)transform.X.X, (float)transform.X.Y, (float)transform.Y.X, (float)transform.Y.Y, (float)transform.P.X, (float)transform.P.Y);
    }

    /// <summary>
    /// Maps the image's pixel space onto the destination: scaled by the mode, rotated about the
    /// centre of the scaled image and placed by the alignment. Tile and Original keep the size.
    /// </summary>
    public static Transform2 GetScaleTransform(int imageWidth, int imageHeight, Rectangle destination, double rotationRadians, ImageScaleMode scaleMode, TextPosition alignment)
    {
      double scaleX = imageWidth > 0 ? (double)destination.Width / imageWidth : 1.0;
      double scaleY = imageHeight > 0 ? (double)destination.Height / imageHeight : 1.0;
      switch (scaleMode)
      {
        case ImageScaleMode.Fit:
          scaleX = scaleY = Math.Min(scaleX, scaleY);
          break;
        case ImageScaleMode.Fill:
          scaleX = scaleY = Math.Max(scaleX, scaleY);
          break;
        case ImageScaleMode.Stretch:
          break;
        default:
          scaleX = scaleY = 1.0;
          break;
      }

      double width = imageWidth * scaleX;
      double height = imageHeight * scaleY;
      double alignX, alignY;
      (alignment ?? TextPosition.Center).GetAlignment(out alignX, out alignY);

      Transform2 transform = Transform2.Identity;
      transform.Translate(destination.X + (destination.Width - width) * alignX, destination.Y + (destination.Height - height) * alignY);
      transform.Translate(width / 2, height / 2);
      transform.Rotate(rotationRadians);
      transform.Translate(-width / 2, -height / 2);
      transform.Scale(scaleX, scaleY);
      return transform;
    }

    /// <summary>
    /// Keeps a popup of the given size at (x, y) inside the working area of the screen holding
    /// the origin; one that would leave the bottom is shown above the origin instead.
    /// </summary>
    public static Rectangle AlignPopupRectangleToScreen(int originX, int originY, int x, int y, uint width, uint height)
    {
      System.Drawing.Rectangle area = Screen.FromPoint(new System.Drawing.Point(originX, originY)).WorkingArea;

      if (x + width > area.Right)
      {
        x = (int)(area.Right - width);
      }

      if (y + height > area.Bottom)
      {
        y = (int)(originY - height);
      }

      return new Rectangle(Math.Max(x, area.Left), Math.Max(y, area.Top), width, height);
    }

    public static Size MeasureText(Control control, string text)
    {
      return TextRenderer.MeasureText(text, control.Font).ToCommon();
    }

    /// <summary>
    /// Measures the text wrapped at the given width.
    /// </summary>
    public static Size MeasureText(Control control, uint width, string text)
    {
      return TextRenderer.MeasureText(text, control.Font, new System.Drawing.Size((int)width, int.MaxValue), TextFormatFlags.WordBreak).ToCommon();
    }

    /// <summary>
    /// The active child as told by the hierarchy handler registered for the control's type, or
    /// null.
    /// </summary>
    public static Control GetActiveControl(Control control)
    {
      IControlHierarchyHandler handler = ControlHierarchyHandlerRegistry.Get(control.GetType());
      return handler != null ? handler.GetActiveControl(control) : null;
    }

    /// <summary>
    /// Descends through the active controls from the form to the innermost one; without MDI
    /// support the form's own active control is taken instead of its active MDI child.
    /// </summary>
    public static Control GetActiveControlRecursive(Form form, bool supportMdi)
    {
      Control control = form;
      for (;;)
      {
        Control activeControl = !supportMdi && control is Form ? ((Form)control).ActiveControl : GetActiveControl(control);
        if (activeControl == null || activeControl == control)
        {
          return control;
        }

        control = activeControl;
      }
    }

    /// <summary>
    /// Yields the parents of the control up to the top-level one, starting with the control itself
    /// when includeControl is set; parents come from the registered hierarchy handlers.
    /// </summary>
    public static IEnumerable<Control> EnumerateControlPathTopToBottom(Control control, bool includeControl)
    {
      if (!includeControl && control != null)
      {
        control = GetParentControl(control);
      }

      for (; control != null; control = GetParentControl(control))
      {
        yield return control;
      }
    }

    private static Control GetParentControl(Control control)
    {
      IControlHierarchyHandler handler = ControlHierarchyHandlerRegistry.Get(control.GetType());
      return handler != null ? handler.GetParentControl(control) : control.Parent;
    }
  }
}
