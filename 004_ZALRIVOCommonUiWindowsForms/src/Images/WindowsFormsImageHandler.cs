/*
 * Creates, loads and draws raster images through System.Drawing (GDI+), wrapping each bitmap in a
 * WindowsFormsImage. The loaders, whether from a file, a stream or a byte array, log a decoding
 * failure and return null instead of throwing. A missing input argument still throws. Rendering
 * casts the context to RenderContext and draws on its Graphics. The full overload saves the
 * context state first, then applies a scale and rotation transform, then restores the state. File
 * and MIME support is decided by asking GDI+ for its installed image decoders.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using ZALRIVO.Common.Logging;
using ZALRIVO.Common.Ui.Images;

namespace ZALRIVO.Common.Ui.WindowsForms.Images
{
    internal partial class WindowsFormsImageHandler : IImageHandler
    {

        #region IImageHandler Members

        public bool CanCreate { get { return true; } }
        public bool CanLoad { get { return true; } }

        public IImage Create(uint width, uint height)
        {
            // The uint sizes are cast to int without checking, so a width above int.MaxValue wraps
            // to a negative number, and Bitmap then rejects it with ArgumentException.
            return new WindowsFormsImage(new Bitmap((int)width, (int)height), true);
        }

        public IImage Load(string filePath)
        {
            // An empty path throws ArgumentNullException the same as a null one. A path that
            // exists but cannot be decoded is logged and gives null.
            if (!string.IsNullOrEmpty(filePath))
            {
                try
                {
                    return new WindowsFormsImage(Image.FromFile(filePath), true);
                }
                catch (Exception exception)
                {
                    Logger.Error(exception, "Image file '{0}' couldn't be loaded.", filePath);
                }
                return null;
            }
            else
                throw new ArgumentNullException("filePath");
        }

        public IImage Load(string filePath, Stream stream)
        {
            if (stream != null)
            {
                try
                {
                    return new WindowsFormsImage(Image.FromStream(stream), true);
                }
                catch (Exception exception)
                {
                    // Failures are logged only when a file path is supplied for the message.
                    // Without one, the caller just gets null.
                    if (!string.IsNullOrEmpty(filePath))
                        Logger.Error(exception, "Image file '{0}' couldn't be loaded from stream", filePath);
                }
                return null;
            }
            else
                throw new ArgumentNullException("stream");
        }

        public IImage Load(string filePath, byte[] data)
        {
            if (data != null)
            {
                try
                {
                    // Image.FromStream needs its stream for the whole life of the image, so this
                    // MemoryStream is left open and stays with the image.
                    MemoryStream ms = new MemoryStream(data);
                    return new WindowsFormsImage(Image.FromStream(ms), true);
                }
                catch (Exception exception)
                {
                    if (!string.IsNullOrEmpty(filePath))
                        Logger.Error(exception, "Image file '{0}' couldn't be loaded from byte array", filePath);
                }
                return null;
            }
            else
                throw new ArgumentNullException("data");
        }

        public void Render(IRenderContext renderContext, IImage image, Rectangle destinationRectangle)
        {
            // Casts throw InvalidCastException for a context that is not a RenderContext, or for
            // an image whose native object is not a System.Drawing.Image.
            RenderContext rc = (RenderContext) renderContext;
            Image i = (Image) image.NativeImage;
            ((Graphics)rc.NativeContext).DrawImage(i, destinationRectangle.ToWindowsForms());
        }

        public void Render(IRenderContext renderContext, IImage image, Rectangle destinationRectangle, double rotationRadians, ImageScaleMode scaleMode, TextPosition alignment)
        {
            RenderContext rc = (RenderContext)renderContext;
            // Images of other kinds are silently not drawn.
            if (image is WindowsFormsImage)
            {
                // The state is popped in finally, so the transform multiplied in below cannot leak
                // into later drawing, even if the draw throws.
                renderContext.PushState();
                try
                {
                    renderContext.PushClipRectangle(null);
                    // The transform maps the image's own pixel rectangle from (0,0) to
                    // (Width,Height) into the destination, using the scale mode, alignment and
                    // rotation. The image is then drawn at its native size within that transform.
                    Matrix transform = UiHelper.GetScaleTransform((int)image.Width, (int)image.Height, destinationRectangle, rotationRadians, scaleMode, alignment).ToWindowsForms();
                    rc.Graphics.MultiplyTransform(transform);
                    Image i = (Image) image.NativeImage;
                    ((Graphics)rc.NativeContext).DrawImage(i, new System.Drawing.Rectangle(0, 0, (int)image.Width, (int)image.Height));
                    renderContext.PopClipRectangle();
                }
                finally
                {
                    renderContext.PopState();
                }
            }
        }

	    public bool CanHandleImage(IImage image)
	    {
			// Any System.Drawing.Image counts, including bitmaps drawn from SVG documents.
			if (image != null && image.NativeImage is Image)
				return true;
			return false;
	    }

	    /// <summary>
	    /// Files and MIME types count as handled when one of the GDI+ image decoders reads them.
	    /// </summary>
	    public bool CanHandleFile(string filePath)
	    {
			// GDI+ decoders list their extensions as patterns such as "*.JPG;*.JPEG", so the
			// extension is given a leading "*". For example, "photo.jpg" becomes "*.jpg" and
			// matches "*.JPG" ignoring case.
			string extension = "*" + Path.GetExtension(filePath);
			return ImageCodecInfo.GetImageDecoders().Any(decoder => decoder.FilenameExtension.Split(';').Contains(extension, StringComparer.OrdinalIgnoreCase));
	    }

	    public bool CanHandleMimeType(string mimeType)
	    {
			// MIME types are compared whole and case-insensitively, for example "image/PNG"
			// matches "image/png".
			return ImageCodecInfo.GetImageDecoders().Any(decoder => string.Equals(decoder.MimeType, mimeType, StringComparison.OrdinalIgnoreCase));
	    }

	    #endregion
    }
}
