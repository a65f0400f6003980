/*
 * Static drawing and layout helpers for Windows Forms code that works in the shared Rectangle and
 * Size types. Text is drawn either with GDI+ (MeasureString and DrawString) or with TextRenderer
 * and format flags. Each drawing overload first measures the text and then places the measured box
 * with a TextPosition, which defaults to centred. Other helpers intersect rectangles, place one
 * rectangle inside another by alignment or by position, draw an outlined box, and run an action on
 * a control's UI thread. Null or empty text is not drawn and measures as Size.Empty.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ZALRIVO.Common.Logging;
using ZALRIVO.Common.Ui;
using ZALRIVO.Common.Ui.WindowsForms;
using ZALRIVO.Common.Ui.WindowsForms.Controls;
using Cursors=System.Windows.Forms.Cursors;
using Keys=System.Windows.Forms.Keys;
using Rectangle=ZALRIVO.Common.Ui.Rectangle;
using Control=System.Windows.Forms.Control;
using Point=System.Drawing.Point;
using Size=ZALRIVO.Common.Ui.Size;
using IRectangle=ZALRIVO.Common.Ui.IRectangle;
using Font=System.Drawing.Font;

namespace UpdateManagerView_Forms.UI
{
    public static class UiHelpers
    {
        /// <summary>
        /// Draws on a single line; the overload below handles wrapping.
        /// </summary>
        public static void DrawText(Graphics context, Font font, Brush brush, string text, Rectangle destination, TextPosition textPosition)
        {
            DrawText(context, font, brush, text, destination, textPosition, false);
        }
        
        /// <summary>
        /// With wrap set, MeasureString limits the width to the destination, so long text breaks
        /// into lines and the height grows. Without it the text is measured on one line and can be
        /// wider than the destination.
        /// </summary>
        public static void DrawText(Graphics context, Font font, Brush brush, string text, Rectangle destination, TextPosition textPosition, bool wrap)
        {
            if (!string.IsNullOrEmpty(text))
            {
                if (textPosition == null)
                  textPosition = TextPosition.Center;

                var textSize = (wrap) ? context.MeasureString(text, font, (int)destination.Width) : 
                                           context.MeasureString(text, font);

                double x, y;
                // Only the measured size is used here; GetPosition places that size inside
                // destination with zero spacing.
                textPosition.GetPosition(destination, new Rectangle(0, 0, (uint)textSize.Width, (uint)textSize.Height), 0.0, 0.0, out x, out y);
                
                context.DrawString(text, font, brush, new RectangleF((float)x, (float)y, textSize.Width, textSize.Height));
            }
        }
        
        /// <summary>
        /// Measures with TextRenderer, whose results can differ from the GDI+ MeasureString used by
        /// the DrawString overloads, so pair it with the TextRenderer drawing overload.
        /// </summary>
        public static Size MeasureText(Graphics context, Font font, string text)
        {
            if (!string.IsNullOrEmpty(text))
            {
                var textSize = TextRenderer.MeasureText(context, text, font);

                return new Size((uint)textSize.Width, (uint)textSize.Height);
            }
            
            return Size.Empty;
        }

        /// <summary>
        /// The destination's width and height are passed as the proposed size, so flags such as
        /// word breaking can wrap the text to fit that width.
        /// </summary>
        public static Size MeasureText(Graphics context, Font font, string text, Rectangle destination, System.Windows.Forms.TextFormatFlags textFormatFlags)
        {
            if (!string.IsNullOrEmpty(text))
            {
                var size = new System.Drawing.Size((int)destination.Width, (int)destination.Height);
                return TextRenderer.MeasureText(context, text, font, size, textFormatFlags).ToCommon();
            }

            return Size.Empty;
        }
        
        /// <summary>
        /// Measures exactly as the flags-based MeasureText does, places the measured box with
        /// textPosition, and draws it with the same flags, so measuring and drawing agree.
        /// </summary>
        public static void DrawText(Graphics context, Font font, System.Drawing.Color color, string text, Rectangle destination, TextPosition textPosition, System.Windows.Forms.TextFormatFlags textFormatFlags)
        {
            if (!string.IsNullOrEmpty(text))
            {
                if (textPosition == null)
                  textPosition = TextPosition.Center;

                var size = new System.Drawing.Size((int)destination.Width, (int)destination.Height);
                var textSize = TextRenderer.MeasureText(context, text, font, size, textFormatFlags);

                double x, y;
                textPosition.GetPosition(destination, new Rectangle(0, 0, (uint)textSize.Width, (uint)textSize.Height), 0.0, 0.0, out x, out y);

                TextRenderer.DrawText(context, text, font, new System.Drawing.Rectangle((int)x, (int)y, textSize.Width, textSize.Height), color, textFormatFlags);
            }
        }
        
        /// <summary>
        /// Right and bottom edges are held as long, so adding X and Width cannot overflow.
        /// </summary>
        public static bool GetIntersection(Rectangle r1, Rectangle r2, out Rectangle intersection)
        {
            long right1 = r1.X + r1.Width;
            long right2 = r2.X + r2.Width;
            long bottom1 = r1.Y + r1.Height;
            long bottom2 = r2.Y + r2.Height;

            // Rectangles that only touch still count as intersecting and give a zero-sized side.
            // For example, (0,0,10,10) and (10,0,5,10) give (10,0,0,10) and true.
            if (right1 < r2.X  || right2 < r1.X || bottom1 < r2.Y|| bottom2 < r1.Y)
            {
                // Disjoint rectangles give an empty Rectangle and false.
                intersection = new Rectangle();
                return false;
            }

            var x = Math.Max(r1.X, r2.X);
            var y = Math.Max(r1.Y, r2.Y);

            var right = Math.Min(right1, right2);
            var bottom = Math.Min(bottom1, bottom2);

            // For example, (0,0,10,10) and (5,5,10,10) give right 10 and bottom 10, so the result
            // is (5,5,5,5).
            intersection = new Rectangle(x, y, (uint)(right - x), (uint)(bottom - y));

            return true;
        }

        /// <summary>
        /// Draws the outline of a width by height box, centred in layoutRectangle, using four black
        /// lines.
        /// </summary>
        public static void DrawExpander(Graphics context, Rectangle layoutRectangle, uint width, uint height, bool expanded)
        {
            double x, y;
            // Gives the top-left corner that centres the box.
            TextPosition.Center.GetPosition(layoutRectangle, new Rectangle(0, 0, width, height), 0.0, 0.0, out x, out y);

            using (var pen = new System.Drawing.Pen(System.Drawing.Color.Black))
            {
                context.DrawLine(pen, (int)x, (int)y, (int)(x+width), (int)y);
                context.DrawLine(pen, (int)x, (int)(y+height), (int)(x+width), (int)(y+height));
                context.DrawLine(pen, (int)x, (int)y, (int)x, (int)(y+height));
                context.DrawLine(pen, (int)(x+width), (int)y, (int)(x+width), (int)(y+height));
            }
        }
        
        /// <summary>
        /// Places a box by alignment: the space left after both paddings is multiplied by xAlign
        /// and yAlign and added after the leading pad. For example, destination X 10 and width 100,
        /// box width 40, xPad 5 and xAlign 0.5 leave 100-40-10=50, giving an offset of 25 and x =
        /// 10+5+25 = 40.
        /// </summary>
        public static void LayoutRectangle(Rectangle rectangleToLayout, IRectangle destinationRectangle, uint xPad, uint yPad, float xAlign, float yAlign, out int x, out int y)
        {
            // Computed in long so that a box larger than the space gives a negative remainder,
            // which pulls the box left or up instead of wrapping around.
            var remainingHorizontalSpace = (long)destinationRectangle.Width - rectangleToLayout.Width - ((long)xPad * 2);
            var remainingVerticalSpace = (long)destinationRectangle.Height - rectangleToLayout.Height - ((long)yPad * 2);

            var offsetX = (remainingHorizontalSpace*xAlign);
            var offsetY = (remainingVerticalSpace*yAlign);

            x = (int)(destinationRectangle.X + xPad + offsetX);
            y = (int)(destinationRectangle.Y + yPad + offsetY);
        }
        
        /// <summary>
        /// Places a box by TextPosition, keeping the spacing from the near edge for Left and Top or
        /// from the far edge for Right and Bottom; Center ignores the spacing. For example, with
        /// destination X 0 and width 100, box width 40 and spacing 4, Left gives 4, Center 30 and
        /// Right 56.
        /// </summary>
        public static void LayoutRectangle(Rectangle rectangleToLayout, Rectangle destinationRectangle, double horizontalSpacing, double verticalSpacing, out double layoutX, out double layoutY, TextPosition position)
        {
            switch (position.HorizontalTextPosition)
            {
                case HorizontalTextPosition.Left:
                    layoutX = destinationRectangle.X + horizontalSpacing;
                    break;
                case HorizontalTextPosition.Center:
                    // The double cast keeps the difference signed, so a box wider than the
                    // destination is centred with a negative offset.
                    layoutX = destinationRectangle.X + ((double)destinationRectangle.Width - rectangleToLayout.Width) * 0.5;
                    break;
                case HorizontalTextPosition.Right:
                    layoutX = destinationRectangle.X - horizontalSpacing + destinationRectangle.Width - rectangleToLayout.Width;
                    break;
                // Any other position falls back to Left with spacing.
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
                    layoutY = destinationRectangle.Y + ((double)destinationRectangle.Height - rectangleToLayout.Height) * 0.5;
                    break;
                case VerticalTextPosition.Bottom:
                    layoutY = destinationRectangle.Y - verticalSpacing + destinationRectangle.Height - rectangleToLayout.Height;
                    break;
                // Any other position falls back to Top with spacing.
                default:
                    layoutY = destinationRectangle.Y + verticalSpacing;
                    break;
            }
        }



        /// <summary>
        /// Runs action on the control's UI thread. From another thread, Invoke blocks the caller
        /// until the action has run there; on the UI thread it runs directly.
        /// </summary>
        public static void InvokeInMainThread(Control control, Action action)
        {
            if (control.InvokeRequired)
            {
                control.Invoke(action);
            }
            else action();
        }

    }
}
