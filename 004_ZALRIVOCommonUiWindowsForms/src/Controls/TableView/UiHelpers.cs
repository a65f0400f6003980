/*
 * Static drawing helpers for the table view. They cover text drawing and measuring over
 * System.Drawing and the Windows Forms TextRenderer, arrow and expander shapes drawn through
 * IRenderContext, rectangle alignment arithmetic, and running an action on a control's thread.
 * Text and shape helpers place their content inside a destination rectangle through
 * TextPosition.GetPosition, with Center used when no position is given. The class keeps no state.
 */
using System;
using System.Linq;
using System.Drawing;
using ZALRIVO.Common.Ui;

using DrawingColor = System.Drawing.Color;
using SDTextFormatFlags = System.Windows.Forms.TextFormatFlags;
using SDTextRenderer = System.Windows.Forms.TextRenderer;
using SBPoint = ZALRIVO.Common.Ui.Point;

namespace ZALRIVO.Common.Ui.WindowsForms.Controls.TableView
{
	using Font = System.Drawing.Font;
	using Size = System.Drawing.Size;

	public static class UiHelpers
	{
        public static void DrawText(System.Drawing.Graphics context, Font font, System.Drawing.Brush brush, string text, IRectangle destination, TextPosition textPosition)
        {
            DrawText(context, font, brush, text, destination, textPosition, false);
        }

        /// <summary>
        /// Measures with Graphics.MeasureString, limited to the destination width when wrap is set
        /// so that lines break to fit. It then places the measured box by textPosition and draws it
        /// with DrawString. Null or empty text draws nothing.
        /// </summary>
        public static void DrawText(System.Drawing.Graphics context, Font font, Brush brush, string text, IRectangle destination, TextPosition textPosition, bool wrap)
		{
			if (!string.IsNullOrEmpty(text))
			{
				if (textPosition == null)
				{
					textPosition = TextPosition.Center;
				}

                {
                    // Any exception thrown while measuring, positioning or drawing is caught and
                    // ignored, leaving the text undrawn.
                    try
                    {
                        SizeF sz = wrap ?
                            context.MeasureString(text, font, (int)destination.Width) :
                            context.MeasureString(text, font);
                        double textX;
                        double textY;
                        textPosition.GetPosition(
                            destination,
                            new Rectangle(0, 0, (uint)sz.Width, (uint)sz.Height),
                            0, 0,
                            out textX, out textY);

                        context.DrawString(text, font, brush, new RectangleF((float)textX, (float)textY, sz.Width, sz.Height));
                    }
                    catch
                    {

                    }
                }
			}
		}

        /// <summary>
        /// Null or empty text returns Size.Empty without measuring.
        /// </summary>
        public static Size MeasureText(Graphics context, Font font, string text)
        {
            if (!string.IsNullOrEmpty(text))
            {
                return SDTextRenderer.MeasureText(context, text, font);
            }
            return Size.Empty;
        }

        public static Size MeasureText(Graphics context, Font font, string text, System.Drawing.Rectangle destination, SDTextFormatFlags textFormatFlags)
        {
            if (!string.IsNullOrEmpty(text))
            {
                return SDTextRenderer.MeasureText(context, text, font, destination.Size, textFormatFlags);
            }
            return Size.Empty;
        }

        /// <summary>
        /// Measures with TextRenderer inside the destination size, then fits the drawing box. If
        /// the text overflows both ways, it takes the whole destination. If it overflows only one
        /// way, it is positioned by textPosition and then stretched over the destination along the
        /// overflowing axis. For a 100 by 20 destination and text measuring 140 by 16, X and width
        /// become destination.X and 100, while Y comes from textPosition and height stays 16.
        /// </summary>
        public static void DrawText(Graphics context, Font font, DrawingColor color, string text, IRectangle destination, TextPosition textPosition, SDTextFormatFlags textFormatFlags)
        {
            if (!string.IsNullOrEmpty(text))
            {
                if (textPosition == null)
                {
                    textPosition = TextPosition.Center;
                }

                System.Drawing.Size fontSize = SDTextRenderer.MeasureText(context, text, font, new Size((int)destination.Width, (int)destination.Height), textFormatFlags);
                bool textTooWideForRectangle = fontSize.Width > destination.Width;
                bool textTooHighForRectangle = fontSize.Height > destination.Height;

                double textX;
                double textY;
                double textWidth = fontSize.Width;
                double textHeight = fontSize.Height;
                if (textTooWideForRectangle && textTooHighForRectangle)
                {
                    textX = destination.X;
                    textWidth = destination.Width;
                    textY = destination.Y;
                    textHeight = destination.Height;
                }
                else
                {
                    textPosition.GetPosition(
                        destination,
                        new Rectangle(destination.X, destination.Y, (uint)textWidth, (uint)textHeight),
                        0, 0,
                        out textX, out textY);
                    if (textTooWideForRectangle)
                    {
                        textX = destination.X;
                        textWidth = destination.Width;
                    }
                    else if (textTooHighForRectangle)
                    {
                        textY = destination.Y;
                        textHeight = destination.Height;
                    }
                }


                // PreserveGraphicsClipping and PreserveGraphicsTranslateTransform make
                // TextRenderer honour the Graphics clip and translation, which it otherwise
                // ignores, so the text respects the clipped and offset drawing area.
                SDTextRenderer.DrawText(
                    context,
                    text, font,
                    new System.Drawing.Rectangle((int)textX, (int)textY, (int)textWidth, (int)textHeight),
                    color,
                    textFormatFlags |
                    SDTextFormatFlags.PreserveGraphicsClipping |
                    SDTextFormatFlags.PreserveGraphicsTranslateTransform);
            }
        }

        /// <summary>
        /// DrawArrow draws only the first four values; the diagonal ones make it throw
        /// NotSupportedException.
        /// </summary>
        public enum ArrowDirection
        {
            Up,
            Down,
            Left,
            Right,
            UpperLeft,
            UpperRight,
            LowerLeft,
            LowerRight,
        }

        /// <summary>
        /// Centers a width by height box in layoutRectangle and draws a filled triangle inside it,
        /// outlined in the same color, which is black when color is null.
        /// </summary>
        public static void DrawArrow(IRenderContext context, IRectangle layoutRectangle, uint width, uint height, UiHelpers.ArrowDirection direction,
            Color3b color = null)
        {
            context.SetLineStyle(LineStyle.Solid);

            double textX;
            double textY;
            TextPosition.Center.GetPosition(
                layoutRectangle,
                new Rectangle(
                    destx: 0, desty: 0,
                    width: width, height: height),
                    0.0, 0.0,
                    out textX, out textY);

            context.SetColor(color ?? Color3b.Black);

            // Center of the box, shifted one further right and down; with textX 10 and width 8, cx
            // is 10 + 4 + 1 = 15.
            int cx = (int)(textX + (width >> 1) + 1);
            int cy = (int)(textY + (height >> 1) + 1);
            uint minSize = Math.Min(width, height);

            switch (direction)
            {
                case ArrowDirection.Up:
                    {
                        // The triangle is minSize wide and about half as tall. For minSize 8,
                        // halfMinHeight is ceil(8.9 / 2) = 5, so top and bottom are cy - 2 and cy
                        // + 2, and the base runs from cx - 4 to cx + 4.
                        int halfMinHeight = (int)Math.Ceiling((minSize + 0.9) / 2.0);
                        uint halfMinWidth = minSize;

                        int top = cy - (halfMinHeight >> 1);
                        int bottom = cy + (halfMinHeight >> 1);
                        long leftX = cx - (halfMinWidth >> 1);
                        long rightX = cx + (halfMinWidth >> 1);
                        context.FillPolygon(new[] { new SBPoint((int)leftX, bottom), new SBPoint(cx, top), new SBPoint((int)rightX, bottom) });
                        context.DrawPolygon(new[] { new SBPoint((int)leftX, bottom), new SBPoint(cx, top), new SBPoint((int)rightX, bottom) });
                    }
                    break;
                case ArrowDirection.Down:
                    {
                        int halfMinHeight = (int)Math.Ceiling((minSize + 0.9) / 2.0);
                        uint halfMinWidth = minSize;

                        int top = cy - (halfMinHeight >> 1);
                        int bottom = cy + (halfMinHeight >> 1);
                        long leftX = cx - (halfMinWidth >> 1);
                        long rightX = cx + (halfMinWidth >> 1);
                        context.FillPolygon(new[] { new SBPoint((int)rightX, top), new SBPoint(cx, bottom), new SBPoint((int)leftX, top) });
                        context.DrawPolygon(new[] { new SBPoint((int)rightX, top), new SBPoint(cx, bottom), new SBPoint((int)leftX, top) });
                    }
                    break;
                // Left and Right swap the axes: the triangle is minSize tall and about half as
                // wide, with its point on the side the arrow faces.
                case ArrowDirection.Left:
                    {
                        int halfMinWidth = (int)Math.Ceiling((minSize + 0.9) / 2.0);
                        uint halfMinHeight = minSize;

                        long topY = cy - (halfMinHeight >> 1);
                        long bottomY = cy + (halfMinHeight >> 1);
                        int leftX = cx - (halfMinWidth >> 1);
                        int rightX = cx + (halfMinWidth >> 1);
                        context.FillPolygon(new[] { new SBPoint(leftX, cy), new SBPoint(rightX, (int)topY), new SBPoint(rightX, (int)bottomY) });
                        context.DrawPolygon(new[] { new SBPoint(leftX, cy), new SBPoint(rightX, (int)topY), new SBPoint(rightX, (int)bottomY) });
                    }
                    break;
                case ArrowDirection.Right:
                    {
                        int halfMinWidth = (int)Math.Ceiling((minSize + 0.9) / 2.0);
                        uint halfMinHeight = minSize;

                        long topY = cy - (halfMinHeight >> 1);
                        long bottomY = cy + (halfMinHeight >> 1);
                        int leftX = cx - (halfMinWidth >> 1);
                        int rightX = cx + (halfMinWidth >> 1);
                        context.FillPolygon(new[] { new SBPoint(rightX, cy), new SBPoint(leftX, (int)bottomY), new SBPoint(leftX, (int)topY) });
                        context.DrawPolygon(new[] { new SBPoint(rightX, cy), new SBPoint(leftX, (int)bottomY), new SBPoint(leftX, (int)topY) });
                    }
                    break;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Draws only the outline of a width by height box centered in layoutRectangle, as four
        /// black lines for the top, bottom, left and right edges.
        /// </summary>
        public static void DrawExpander(IRenderContext context, IRectangle layoutRectangle, uint width, uint height, bool expanded)
        {
            context.SetLineStyle(LineStyle.Solid);

            double textX;
            double textY;
            TextPosition.Center.GetPosition(
                layoutRectangle,
                new ZALRIVO.Common.Ui.Rectangle(
                    destx: 0, desty: 0,
                    width: width, height: height),
                    0.0, 0.0,
                    out textX, out textY);

            context.SetColor(ZALRIVO.Common.Ui.Color3b.Black);

            context.DrawLine((int)textX, (int)textY, (int)(textX + width), (int)textY);
            context.DrawLine((int)textX, (int)(textY + height), (int)(textX + width), (int)(textY + height));
            context.DrawLine((int)textX, (int)textY, (int)textX, (int)(textY + height));
            context.DrawLine((int)(textX + width), (int)textY, (int)(textX + width), (int)(textY + height));
        }


        /// <summary>
        /// The free space left after padding on both sides is scaled by the align factor: 0 for the
        /// start, 0.5 for centered, 1 for the end. A 20-wide rectangle in a 100-wide destination at
        /// X 0, with xPad 5 and xAlign 0.5, leaves 100 - 20 - 10 = 70, so x = 0 + 5 + 35 = 40.
        /// </summary>
        public static void LayoutRectangle(
        IRectangle rectangleToLayout,
        IRectangle destinationRectangle,
        uint xPad,
        uint yPad,
        float xAlign,
        float yAlign,
        out int x,
        out int y)
        {
            // The difference is negative when the rectangle plus padding is larger than the
            // destination, which moves the result before destinationRectangle.X + xPad for a
            // positive alignment.
            long differenceWidth = (int)(destinationRectangle.Width - rectangleToLayout.Width) - (xPad << 1);
            long differenceHeight = (int)(destinationRectangle.Height - rectangleToLayout.Height) - (yPad << 1);

            float offsetX = differenceWidth * xAlign;
            float offsetY = differenceHeight * yAlign;

            x = (int)(destinationRectangle.X + xPad + offsetX);
            y = (int)(destinationRectangle.Y + yPad + offsetY);
        }

        /// <summary>
        /// Left and Top add the spacing to the destination's start, Center ignores the spacing, and
        /// Right and Bottom subtract it from the far edge. For a 30-wide rectangle in a 100-wide
        /// destination at X 0 with spacing 4, Left gives 4, Center 35 and Right 66. Unrecognised
        /// values fall back to Left and Top.
        /// </summary>
        public static void LayoutRectangle(IRectangle rectangleToLayout, IRectangle destinationRectangle, double horizontalSpacing, double verticalSpacing, out double layoutX, out double layoutY, TextPosition position)
        {
            switch (position.HorizontalTextPosition)
            {
                case HorizontalTextPosition.Left:
                    layoutX = destinationRectangle.X + horizontalSpacing;
                    break;
                case HorizontalTextPosition.Center:
                    layoutX = destinationRectangle.X + ((int)(destinationRectangle.Width - rectangleToLayout.Width) * 0.5);
                    break;
                case HorizontalTextPosition.Right:
                    layoutX = destinationRectangle.X - horizontalSpacing + (int)destinationRectangle.Width - (int)rectangleToLayout.Width;
                    break;
                default:
                    layoutX = destinationRectangle.X + horizontalSpacing;
                    break;
            }
            switch (position.VerticalTextPosition)
            {
                case VerticalTextPosition.Top:
                    layoutY = destinationRectangle.Y + verticalSpacing;
                    break;
                case VerticalTextPosition.Center:
                    layoutY = destinationRectangle.Y + ((int)(destinationRectangle.Height - rectangleToLayout.Height) * 0.5);
                    break;
                case VerticalTextPosition.Bottom:
                    layoutY = destinationRectangle.Y - verticalSpacing + (int)destinationRectangle.Height - (int)rectangleToLayout.Height;
                    break;
                default:
                    layoutY = destinationRectangle.Y + verticalSpacing;
                    break;
            }
        }

        /// <summary>
        /// From another thread, the action is queued with BeginInvoke and this method returns
        /// before it runs; on the control's own thread, it runs at once. Callers therefore cannot
        /// rely on the action having finished when the method returns.
        /// </summary>
        public static void InvokeInMainThread(System.Windows.Forms.Control control, Action action)
        {
            if (control.InvokeRequired)
            {
                control.BeginInvoke(action);
            }
            else
            {
                action();
            }
        }
    }
}
