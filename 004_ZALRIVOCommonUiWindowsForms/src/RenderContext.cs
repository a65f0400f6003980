using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using ZALRIVO.Common.Math2D;
using ZALRIVO.Common.Ui.Images;
using ZALRIVO.Common.Ui.Layout;
using ZALRIVO.Common.Ui.WindowsForms.Images;

namespace ZALRIVO.Common.Ui.WindowsForms
{


    /// <summary>
    /// This class implements a render context that paints with the WindowsForms library.
    /// </summary>
    public class RenderContext : AbstractRenderContext
    {

        /// <summary>
        /// This is a state cache for the native context state.
        /// </summary>
        private readonly Stack<GraphicsState> contextStateCache = new Stack<GraphicsState>();



        /// <summary>
        /// The drawing pen.
        /// </summary>
        private Pen pen;

        /// <summary>
        /// The drawing brush.
        /// </summary>
        private Brush brush;

        /// <summary>
        /// The line drawing pen.
        /// </summary>
        private Pen linePen;

        /// <summary>
        /// This is the current native font object.
        /// </summary>
        private System.Drawing.Font nativeFont;

        /// <summary>
        /// This is the native windows forms render context.
        /// </summary>
        private Graphics context;

        /// <summary>
        /// If this flag is set, then the "Graphics" context gets disposed, when this instance is disposed.
        /// </summary>
        private readonly bool autoDisposeContext;

        /// <summary>
        /// If this flag is set, then the font will be disposed automatically.
        /// </summary>
        private bool autoDisposeNativeFont;

        /// <summary>
        /// This is the current transformation.
        /// </summary>
        private Transform2 transform;

        /// <summary>
        /// This is a stack of transformations.
        /// </summary>
        private readonly Stack<Transform2> transformStack = new Stack<Transform2>();



        /// <summary>
        /// Initializes the <see cref="RenderContext"/> class.
        /// </summary>
        static RenderContext()
        {
            // On class initialization, register the image handler.
            ImageManager.RegisterImageHandler<RenderContext>(new WindowsFormsImageHandler());
        }



        /// <summary>
        /// This method dispatches new fonts in this context.
        /// </summary>
        protected override void SetFontInternal(AbstractFont newFont)
        {
            // The text methods read nativeFont, so the new font's native object replaces it; a
            // font created by SetFont(FontDescription) is disposed first.
            if (nativeFont != null && autoDisposeNativeFont)
            {
                nativeFont.Dispose();
            }
            nativeFont = newFont != null ? newFont.NativeFont as System.Drawing.Font : null;
            autoDisposeNativeFont = false;
        }

        /// <summary>
        /// This method resets the line drawing pen.
        /// </summary>
        protected override void SetLineStyleInternal(LineStyle newLineStyle)
        {
            // Clearing the cached pen forces the LinePen getter to rebuild it from the new style
            // on the next draw call. The setter disposes the old pen first, so a pen handed out
            // earlier must not be kept past a style change.
            LinePen = null;
        }

        /// <summary>
        /// This method resets the line drawing pen.
        /// </summary>
        protected override void SetLineWidthInternal(double newLineWidth)
        {
            // The pen width is fixed when the pen is created, so the cached line pen is dropped
            // here and rebuilt lazily with the new width.
            LinePen = null;
        }

        /// <summary>
        /// This method creates a pixelbuffer that is compatible with this render context.
        /// </summary>
        public override IPixelBuffer CreateCompatiblePixelBuffer(uint width, uint height)
        {
            return new WindowsFormsPixelBuffer(width, height);
        }
        /// <summary>
        /// This method draws the given pixel buffer.
        /// </summary>
        public override void DrawPixelBuffer(IPixelBuffer pixelBuffer)
        {
            Bitmap bitmap = ((WindowsFormsPixelBuffer)pixelBuffer).Bitmap;
            context.DrawImage(bitmap, new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height));
        }



        /// <summary>
        /// This method sets a new color.
        /// </summary>
        protected override void SetColorInternal(Color4b newColor)
        {
            // All three cached drawing objects carry the colour. Each one is set to null so that
            // its setter disposes it and its getter recreates it in the new colour on next use.
            Brush = null;
            Pen = null;
            LinePen = null;
        }

        /// <summary>
        /// This method returns the native windows forms graphics object for this rendering context.
        /// </summary>
        public Graphics Graphics { get { return (NativeContext as Graphics); } }

        /// <summary>
        /// This method returns the current native drawing object.
        /// </summary>
        public override object NativeContext { get { return context; } }

        /// <summary>
        /// This method sets the coordinate offset.
        /// </summary>
        public void SetOffset(long offsetX, long offsetY)
        {
            OffsetX = offsetX;
            OffsetY = offsetY;
        }

        /// <summary>
        /// Gets the x-axis offset.
        /// </summary>
        public long OffsetX { get; private set; }

        /// <summary>
        /// Gets the y-axis offset.
        /// </summary>
        public long OffsetY { get; private set; }

        /// <summary>
        /// The drawing pen.
        /// </summary>
        protected Pen Pen
        {
            get
            {
                if (pen != null)
                {
                    return pen;
                }

                // With no colour set, black is used. For example, a null Color gives FromArgb(255,
                // 0, 0, 0), assuming Color4b.Black is opaque.
                Color4b color = Color ?? Color4b.Black;
                pen = new Pen(System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B));
                return pen;
            }
            set
            {
                // The setter owns the previous pen and disposes it before replacing it. Assigning
                // null is therefore the way to release the GDI+ resource and invalidate the cache.
                if (pen != null)
                {
                    pen.Dispose();
                }
                pen = value;
            }
        }

        /// <summary>
        /// The drawing brush.
        /// </summary>
        protected Brush Brush
        {
            get
            {
                if (brush != null)
                {
                    return brush;
                }

                Color4b color = Color ?? Color4b.Black;
                brush = new SolidBrush(System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B));
                return brush;
            }
            set
            {
                // Same ownership rule as Pen: the old brush is disposed on every assignment,
                // including an assignment of null.
                if (brush != null)
                {
                    brush.Dispose();
                }
                brush = value;
            }
        }

        /// <summary>
        /// The line drawing pen.
        /// </summary>
        protected Pen LinePen
        {
            get
            {
                if (linePen != null)
                {
                    return linePen;
                }

                // Styles with no case of their own fall through to a solid pen. LongDash maps to
                // the GDI+ Dash pattern and Dashed maps to Dot. Both use a dash offset of 1.
                switch (LineStyle)
                {
                    case LineStyle.Solid:
                        linePen = new Pen(UiHelper.ToWindowsForms(Color), (float)LineWidth);
                        break;
                    case LineStyle.LongDash:
                        linePen = new Pen(UiHelper.ToWindowsForms(Color), (float)LineWidth)
                        {
                            DashOffset = 1.0f,
                            DashStyle = DashStyle.Dash
                        };
                        break;
                    case LineStyle.Dashed:
                        linePen = new Pen(UiHelper.ToWindowsForms(Color), (float)LineWidth)
                        {
                            DashOffset = 1.0f,
                            DashStyle = DashStyle.Dot
                        };
                        break;
                    default:
                        linePen = new Pen(UiHelper.ToWindowsForms(Color), (float)LineWidth);
                        break;
                }


                return linePen;
            }
            set
            {
                // The previous line pen is disposed on replacement. Callers must not keep a
                // LinePen reference across colour, width or style changes.
                if (linePen != null)
                {
                    linePen.Dispose();
                }
                linePen = value;
            }
        }

        /// <summary>
        /// This is the current native font object.
        /// </summary>
        protected System.Drawing.Font NativeFont
        {
            get
            {
                if (nativeFont != null)
                {
                    return nativeFont;
                }

                // This is a lazy fallback to the abstract font's native object when SetFont has
                // not created one. That object is not created here, so autoDisposeNativeFont is
                // left unchanged.
                if (Font != null)
                {
                    nativeFont = Font.NativeFont as System.Drawing.Font;
                }
                return nativeFont;
            }
            set { nativeFont = value; }
        }



        /// <summary>
        /// Initializes an instance of the <see cref="RenderContext"/> class.
        /// </summary>
        public RenderContext(Graphics context, Rectangle clipRectangle, bool autoDisposeContext)
            : base(clipRectangle)
        {
            // These settings favour speed over quality for every drawing made through this
            // context: no antialiasing and no half-pixel offset.
            context.CompositingQuality = CompositingQuality.HighSpeed;
            context.PixelOffsetMode = PixelOffsetMode.None;
            context.SmoothingMode = SmoothingMode.None;
            context.InterpolationMode = InterpolationMode.Default;

            this.autoDisposeContext = autoDisposeContext;
            this.context = context;

            // The transform mirror starts from whatever transform the Graphics already carries.
            // The stack and the pushes below then compose on top of that transform, not on top of
            // the identity.
            this.transform = UiHelper.ToCommon(this.context.Transform);
        }



        /// <summary>
        /// This method draws a line.
        /// </summary>
        public override void DrawLine(int x1, int y1, int x2, int y2)
        {
            // OffsetX and OffsetY are added before the cast to float. A long offset beyond float
            // precision loses low bits.
            context.DrawLine(LinePen, (float)(x1 + OffsetX), (float)(y1 + OffsetY), (float)(x2 + OffsetX), (float)(y2 + OffsetY));
        }

        /// <summary>
        /// This method draws an arbitrary line.
        /// </summary>
        public override void DrawLine(double x1, double y1, double x2, double y2)
        {
            context.DrawLine(LinePen, (float)(x1 + OffsetX), (float)(y1 + OffsetY), (float)(x2 + OffsetX), (float)(y2 + OffsetY));
        }

        /// <summary>
        /// This method draws a line strip.
        /// </summary>
        public override void DrawLineStrip(IEnumerable<Point> points)
        {
            // Unlike the other draw methods, the line strips apply no offset. Point2D coordinates
            // are truncated toward zero by the int cast.
            context.DrawLines(LinePen, points.Select(point => new System.Drawing.Point(point.X, point.Y)).ToArray());
        }

        /// <summary>
        /// This method draws a line strip.
        /// </summary>
        public override void DrawLineStrip(IEnumerable<Point2D> points)
        {
            context.DrawLines(LinePen, points.Select(point => new System.Drawing.Point((int)point.X, (int)point.Y)).ToArray());
        }

        /// <summary>
        /// This method draws a simple rectangle using the currently set color.
        /// </summary>
        public override void DrawRectangle(int x, int y, uint width, uint height)
        {
            context.DrawRectangle(LinePen, (float)(x + OffsetX), (float)(y + OffsetY), width, height);
        }

        /// <summary>
        /// This method draws a simple rectangle using the currently set color.
        /// </summary>
        public override void DrawRectangle(double x, double y, double width, double height)
        {
            context.DrawRectangle(LinePen, (float)(x + OffsetX), (float)(y + OffsetY), (float)width, (float)height);
        }

        /// <summary>
        /// This method fills a rectangle using the currently set color.
        /// </summary>
        public override void FillRectangle(int x, int y, uint width, uint height)
        {
            context.FillRectangle(Brush, (float)(x + OffsetX), (float)(y + OffsetY), (float)width, (float)height);
        }

        /// <summary>
        /// This method fills a rectangle using the currently set color.
        /// </summary>
        public override void FillRectangle(double x, double y, double width, double height)
        {
            context.FillRectangle(Brush, (float)(x + OffsetX), (float)(y + OffsetY), (float)width, (float)height);
        }

        /// <summary>
        /// This method draws an arc, where the angles are specified in degrees.
        /// </summary>
        public override void DrawArc(double centerX, double centerY, double radius, double angle1, double angle2)
        {
            // The centre and radius arguments are converted to the top-left corner and the
            // bounding box of the GDI+ arc. The angles are in degrees, and angle2 is taken as a
            // sweep. No offset is applied.
            context.DrawArc(Pen, (float)(centerX - radius), (float)(centerY - radius), (float)(radius * 2.0), (float)(radius * 2.0), (float)angle1, (float)angle2);
        }

        /// <summary>
        /// This method fills an arc with the given color.
        /// </summary>
        public override void FillArc(double centerX, double centerY, double radius, double angle1, double angle2)
        {
            context.FillPie(Brush, (float)(centerX - radius), (float)(centerY - radius), (float)(radius * 2.0), (float)(radius * 2.0), (float)angle1, (float)angle2);
        }

        /// <summary>
        /// This method draws an image at a given position.
        /// </summary>
        public override void DrawImage(IRectangle destinationRectangle, object image, uint width, uint height, double alignX, double alignY)
        {
            // The cast throws InvalidCastException if the object is not a System.Drawing.Image.
            Image windowsFormsImage = (Image)image;

            double x, y;
            // The image is aligned inside the destination rectangle by alignX and alignY. For
            // example, a 100-wide destination at x=0 with a 20-wide image and alignX 0.5 would
            // give x=40, assuming a linear alignment.
            LayoutHelpers.GetRectanglePosition(destinationRectangle, width, height, alignX, alignY, out x, out y);

            context.DrawImage(windowsFormsImage, new System.Drawing.Rectangle((int)(x + OffsetX), (int)(y + OffsetY), (int)width, (int)height));
        }

        /// <summary>
        /// This method draws an image.
        /// </summary>
        public override void DrawImage(object image, IRectangle destinationRectangle, ImageRenderingInfo imageRenderingInfo)
        {
            // Use the common image handler, if possibe.
            IImage commonImage = (image as IImage);
            // Common images go through the handler registered in the static constructor. If no
            // handler is found, nothing is drawn, and the early return prevents the System.Drawing
            // path from being tried.
            if (commonImage != null)
            {
                IImageHandler imageHandler = ImageManager.GetImageHandler<RenderContext>(commonImage);
                if (imageHandler != null)
                {
                    uint imageWidth = imageRenderingInfo.ImageWidth;
                    // An ImageWidth or ImageHeight of zero means the image's own size is used for
                    // that dimension.
                    if (imageWidth == 0)
                    {
                        imageWidth = commonImage.Width;
                    }

                    uint imageHeight = imageRenderingInfo.ImageHeight;
                    if (imageHeight == 0)
                    {
                        imageHeight = commonImage.Height;
                    }

                    double x, y;
                    LayoutHelpers.GetRectanglePosition(destinationRectangle, imageWidth, imageHeight, imageRenderingInfo.AlignmentX, imageRenderingInfo.AlignmentY, out x, out y);

                    // The handler receives offset-adjusted coordinates, in the same way as the
                    // direct DrawImage path below.
                    imageHandler.Render(this, commonImage, new Rectangle((int)(x + OffsetX), (int)(y + OffsetY), imageWidth, imageHeight));
                }
                return;
            }

            // Otherwise use the windows forms image.
            Image windowsFormsImage = (image as Image);
            // Objects that are neither IImage nor Image are silently ignored.
            if (windowsFormsImage != null)
            {
                uint imageWidth = imageRenderingInfo.ImageWidth;
                if (imageWidth == 0)
                {
                    imageWidth = (uint)windowsFormsImage.Width;
                }

                uint imageHeight = imageRenderingInfo.ImageHeight;
                if (imageHeight == 0)
                {
                    imageHeight = (uint)windowsFormsImage.Height;
                }

                double x, y;
                LayoutHelpers.GetRectanglePosition(destinationRectangle, imageWidth, imageHeight, imageRenderingInfo.AlignmentX, imageRenderingInfo.AlignmentY, out x, out y);

                context.DrawImage(windowsFormsImage, new System.Drawing.Rectangle((int)(x + OffsetX), (int)(y + OffsetY), (int)imageWidth, (int)imageHeight));
            }
        }

        /// <summary>
        /// This method sets a new font description.
        /// </summary>
        public override void SetFont(FontDescription fontDescription)
        {
            // A font created by SetFont is disposed here. SystemFonts.DefaultFont and fonts taken
            // from the abstract font are only dropped, because autoDisposeNativeFont is false for
            // them.
            if (nativeFont != null)
            {
                if (autoDisposeNativeFont)
                {
                    nativeFont.Dispose();
                }
                nativeFont = null;
            }

            if (fontDescription != null)
            {
                bool autoDisposeFontFamily = false;
                FontFamily fontFamily;
                try
                {
                    // The FontFamily constructor throws for unknown family names. In that case the
                    // generic sans-serif family is used and is not disposed, because it is shared.
                    fontFamily = new FontFamily(fontDescription.FamilyName);
                    autoDisposeFontFamily = true;
                }
                catch
                {
                    fontFamily = FontFamily.GenericSansSerif;
                }

                try
                {
                    FontStyle fontStyle = FontStyle.Regular;
                    if (fontDescription.Bold)
                    {
                        fontStyle |= FontStyle.Bold;
                    }
                    if (fontDescription.Italic)
                    {
                        fontStyle |= FontStyle.Italic;
                    }

                    // The Font is built from the family before the family is disposed in the
                    // finally block. If the Font constructor throws, nativeFont stays null.
                    nativeFont = new System.Drawing.Font(fontFamily, (float)fontDescription.Size, fontStyle);
                    autoDisposeNativeFont = true;
                }
                finally
                {
                    if (autoDisposeFontFamily)
                    {
                        fontFamily.Dispose();
                    }
                }
            }
            else
            {
                // A null description selects the system default font, which is shared and
                // therefore marked as not to be disposed.
                nativeFont = SystemFonts.DefaultFont;
                autoDisposeNativeFont = false;
            }
        }

        /// <summary>
        /// This method returns a string format suitable for the given text alignment.
        /// </summary>
        private static StringFormat GetStringFormat(double xAlignment, TextWrapMode? wrapMode, EllipsizeMode ellipsizeMode)
        {
            StringFormat result = new StringFormat();
            // Only NoWrap changes the flags. Every other wrap mode keeps the default StringFormat
            // wrapping.
            if (wrapMode != null)
            {
                switch (wrapMode.Value)
                {
                    case TextWrapMode.None:
                        result.FormatFlags |= StringFormatFlags.NoWrap;
                        break;
                }
            }

            switch (ellipsizeMode)
            {
                case EllipsizeMode.None:
                    result.Trimming = StringTrimming.None;
                    break;
                case EllipsizeMode.Start:
                    result.Trimming = StringTrimming.EllipsisPath;
                    break;
                case EllipsizeMode.Middle:
                    result.Trimming = StringTrimming.EllipsisCharacter;
                    break;
                case EllipsizeMode.End:
                    result.Trimming = StringTrimming.EllipsisWord;
                    break;
            }

            // Alignment snaps to three positions with a dead band around 0.5. For example, 0.3
            // gives Near, 0.5 gives Center and 0.7 gives Far.
            if (xAlignment < 0.49)
            {
                result.Alignment = StringAlignment.Near;
            }
            else if (xAlignment > 0.51)
            {
                result.Alignment = StringAlignment.Far;
            }
            else
            {
                result.Alignment = StringAlignment.Center;
            }

            return result;
        }

        /// <summary>
        /// This method measures the size of a single line text block.
        /// </summary>
        public override Size MeasureText(string text)
        {
            // This method falls back to the default font without assigning it, so the NativeFont
            // getter's lazy lookup is not used here.
            System.Drawing.Font font = nativeFont ?? SystemFonts.DefaultFont;

            SizeF size = context.MeasureString(text, font);

            // Fractional sizes are truncated. For example, 12.9 by 15.6 measures as 12 by 15.
            return new Size((uint)size.Width, (uint)size.Height);
        }
        /// <summary>
        /// This method measures the size of a single line text block using a given
        /// destination rectangle to constrain the text rendering. This method can
        /// be used to save multiple measurement passes, because if a text does not
        /// fit into a rectangle of a certain size, it implies that the text will
        /// also not fit into a smaller rectangle.
        /// </summary>
        public override Size MeasureText(string text, IRectangle destination)
        {
            System.Drawing.Font font = nativeFont ?? SystemFonts.DefaultFont;

            // The measurement always uses near alignment and no wrapping, so the measured height
            // is that of a single line clipped to the destination width.
            StringFormat stringFormat = GetStringFormat(0.0, TextWrapMode.None, EllipsizeMode);

            SizeF size = context.MeasureString(text, font, new System.Drawing.Size((int)destination.Width, (int)destination.Height), stringFormat);

            return new Size((uint)size.Width, (uint)size.Height);
        }

        /// <summary>
        /// This method draws the given text inside the destination rectangle
        /// in the current color and with the specified wrap mode and alignment flags.
        /// </summary>
        public override void DrawText(string text, IRectangle destination, double xAlignment, double yAlignment,
            TextWrapMode wrapMode, EllipsizeMode ellipsizeMode)
        {
            if (!String.IsNullOrEmpty(text))
            {
                StringFormat stringFormat = GetStringFormat(xAlignment, wrapMode, ellipsizeMode);
                System.Drawing.Font font = nativeFont ?? SystemFonts.DefaultFont;
                // The text is measured first so that the block can be placed by yAlignment.
                // DrawString only aligns horizontally through the StringFormat.
                SizeF size = context.MeasureString(text, font, new SizeF((float)destination.Width, (float)destination.Height), stringFormat);
                double x, y;
                LayoutHelpers.GetRectanglePosition(destination, size.Width, size.Height, xAlignment, yAlignment, out x, out y);
                // No offset is added to the text rectangle, unlike the image and rectangle
                // methods.
                System.Drawing.Rectangle relativeDestination = new System.Drawing.Rectangle((int)x, (int)y, (int)size.Width, (int)size.Height);
                context.DrawString(text, font, Brush, relativeDestination, stringFormat);
            }
        }

        /// <summary>
        /// This method draws the given text inside the destination rectangle
        /// in the current color.
        /// </summary>
        public override void DrawText(string text, IRectangle textRectangle, TextPosition textAlignment)
        {
            double xAlignment, yAlignment;
            textAlignment.GetAlignment(out xAlignment, out yAlignment);

            DrawText(text, textRectangle, xAlignment, yAlignment, TextWrapMode.None, EllipsizeMode.None);
        }

        /// <summary>
        /// This method draws a polygon.
        /// </summary>
        public override void DrawPolygon(params Point[] points)
        {
            context.DrawPolygon(LinePen, points.Select(point => new PointF((float)(point.X + OffsetX), (float)(point.Y + OffsetY))).ToArray());
        }
        /// <summary>
        /// This method fills a convex polygon.
        /// </summary>
        public override void FillPolygon(params Point[] points)
        {
            // Winding fill mode fills self-overlapping regions fully, not alternately.
            context.FillPolygon(Brush, points.Select(point => new PointF((float)(point.X + OffsetX), (float)(point.Y + OffsetY))).ToArray(), FillMode.Winding);
        }

        /// <summary>
        /// This method sets the clip rectangle.
        /// </summary>
        public override void SetClipRectangle(Rectangle clipRectangle)
        {
            // The base class records the clip before the native clip is applied, so that
            // ClipRectangle stays in step with GDI+.
            base.SetClipRectangle(clipRectangle);
            if (clipRectangle != null)
            {
                context.SetClip(new System.Drawing.Rectangle(
                    (int)(clipRectangle.X - OffsetX), (int)(clipRectangle.Y - OffsetY),
                    (int)clipRectangle.Width, (int)clipRectangle.Height));
            }
            else
            {
                context.ResetClip();
            }
        }

        /// <summary>
        /// This method pushes a clip rectangle relative to the current clip state.
        /// </summary>
        public override void PushClipRectangle(Rectangle relativeClipRectangle)
        {
            base.PushClipRectangle(relativeClipRectangle);
            // The base class combines the relative rectangle into ClipRectangle. That result is
            // then shifted by minus the offset before being applied natively.
            Rectangle clipRectangle = ClipRectangle;
            if (clipRectangle != null)
            {
                context.SetClip(new System.Drawing.Rectangle(
                    (int)(clipRectangle.X - OffsetX), (int)(clipRectangle.Y - OffsetY),
                    (int)clipRectangle.Width, (int)clipRectangle.Height));
            }
            else
            {
                context.ResetClip();
            }
        }

        /// <summary>
        /// This method pushes an absolute clip rectangle, ignoring all previously
        /// pushed clip rectangles.
        /// </summary>
        public override void PushAbsoluteClipRectangle(Rectangle absoluteClipRectangle)
        {
            base.PushAbsoluteClipRectangle(absoluteClipRectangle);
            Rectangle clipRectangle = ClipRectangle;
            // The clip is reset first, so the absolute rectangle replaces the clip and is not
            // intersected with it.
            context.ResetClip();
            if (clipRectangle != null)
            {
                context.SetClip(new System.Drawing.Rectangle(
                    (int)(clipRectangle.X - OffsetX), (int)(clipRectangle.Y - OffsetY),
                    (int)clipRectangle.Width, (int)clipRectangle.Height));
            }
        }

        /// <summary>
        /// This method pops the last pushed clip rectangle of the clip rectangle stack.
        /// </summary>
        public override void PopClipRectangle()
        {
            base.PopClipRectangle();
            Rectangle clipRectangle = ClipRectangle;
            // The clip that is now the top of the base stack is reapplied from scratch. A null
            // clip leaves the context unclipped.
            context.ResetClip();
            if (clipRectangle != null)
            {
                context.SetClip(new System.Drawing.RectangleF((float)(clipRectangle.X - OffsetX), (float)(clipRectangle.Y - OffsetY), (float)(clipRectangle.Width), (float)(clipRectangle.Height)));
            }
        }

        /// <summary>
        /// This method saves the current transformation matrix and the clip state.
        /// </summary>
        public override void PushState()
        {
            // The clip and transform stacks are pushed before the native state is saved. PopState
            // unwinds in the reverse order so that the three stacks stay paired.
            PushClipRectangle(ClipRectangle);
            PushTransform(Transform2.Identity);
            contextStateCache.Push(context.Save());
        }

        /// <summary>
        /// This method restores the last saved transformation matrix and the clip state.
        /// </summary>
        public override void PopState()
        {
            // Throws InvalidOperationException if PopState is called more times than PushState.
            context.Restore(contextStateCache.Pop());
            PopTransform();
            PopClipRectangle();
        }



        /// <summary>
        /// This method loads the identity matrix to the current transformation matrix.
        /// </summary>
        public override void LoadIdentity()
        {
            // The mirrored transform and the native transform are changed together, so
            // GetTransform always matches what GDI+ draws with.
            transform.LoadIdentity();

            context.ResetTransform();
        }

        /// <summary>
        /// This method translates th 2d coordinate system by the given translation vector.
        /// </summary>
        public override void Translate(double x, double y)
        {
            transform.Translate(x, y);

            context.TranslateTransform((float)x, (float)y);
        }
        /// <summary>
        /// This method scales the 2d coordinate system by the given scaling factors.
        /// </summary>
        public override void Scale(double scaleFactorX, double scaleFactorY)
        {
            transform.Scale(scaleFactorX, scaleFactorY);

            context.ScaleTransform((float)scaleFactorX, (float)scaleFactorY);
        }

        /// <summary>
        /// This method returns the current tranformation matrix.
        /// </summary>
        public override Transform2 GetTransform()
        {
            return transform;
        }

        /// <summary>
        /// This method pushes a transformation matrix with the indicated transformation.
        /// </summary>
        public override void PushTransform(Transform2 transform)
        {
            // The current transform is saved before being multiplied. PopTransform restores this
            // exact value and reapplies it natively.
            this.transformStack.Push(this.transform);

            this.transform.Multiply(transform);

            context.Transform = UiHelper.ToWindowsForms(this.transform);
        }

        /// <summary>
        /// This method loads the previously saved transformation matrix.
        /// </summary>
        public override void PopTransform()
        {
            // Throws InvalidOperationException on an empty stack, meaning more pops than pushes.
            transform = transformStack.Pop();

            context.Transform = UiHelper.ToWindowsForms(transform);
        }

        /// <summary>
        /// This method sets the current transformation matrix.
        /// </summary>
        public override void SetTransform(Transform2 transform)
        {
            this.transform = transform;

            context.Transform = UiHelper.ToWindowsForms(this.transform);
        }

        /// <summary>
        /// This method is the dispose pattern.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Assigning null disposes the cached brush and pen through their setters. The
                // Graphics object is disposed only if it was handed over with autoDisposeContext.
                Brush = null;
                Pen = null;
                if (context != null)
                {
                    if (autoDisposeContext)
                    {
                        context.Dispose();
                    }
                    context = null;
                }
            }
        }

    }

}
