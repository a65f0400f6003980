/*
 * Loads SVG documents with the Svg library and draws each one into a bitmap straight away. After
 * that the image is a normal WindowsFormsImage, and rendering and image checks are passed to a
 * private WindowsFormsImageHandler. Load failures are logged and give null; null arguments throw.
 * Files and MIME types are recognised only by the ".svg" extension and the "image/svg+xml" type.
 */
using System;
using System.IO;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using ZALRIVO.Common.Logging;
using ZALRIVO.Common.Ui.Images;
using Svg;

namespace ZALRIVO.Common.Ui.WindowsForms.Images
{
    internal partial class WindowsFormsSvgImageHandler : IImageHandler
    {

        #region IImageHandler Members

        /// <summary>
        /// Blank SVG images cannot be created; Create throws NotSupportedException.
        /// </summary>
        public bool CanCreate { get { return false; } }
        public bool CanLoad { get { return true; } }

        /// <summary>
        /// Loaded documents are drawn once at their own size into a bitmap, which is rendered like
        /// any other Windows Forms image.
        /// </summary>
        private readonly WindowsFormsImageHandler bitmapHandler = new WindowsFormsImageHandler();

        public IImage Create(uint width, uint height)
        {
            throw new NotSupportedException();
        }

        public IImage Load(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
                throw new ArgumentNullException("filePath");
            try
            {
                // Drawing happens once, at load time, so later scaling enlarges pixels instead of
                // redrawing vectors.
                return new WindowsFormsImage(SvgDocument.Open(filePath).Draw(), true);
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "SVG file '{0}' couldn't be loaded.", filePath);
            }
            return null;
        }

        public IImage Load(string filePath, Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");
            try
            {
                return new WindowsFormsImage(SvgDocument.Open<SvgDocument>(stream).Draw(), true);
            }
            catch (Exception exception)
            {
                // Unlike the bitmap handler, this logs even when filePath is null or empty.
                Logger.Error(exception, "SVG file '{0}' couldn't be loaded from stream", filePath);
            }
            return null;
        }

        public IImage Load(string filePath, byte[] data)
        {
            if (data == null)
                throw new ArgumentNullException("data");
            // Disposing the stream right after loading is allowed because the document has already
            // been drawn into a bitmap that does not depend on the stream.
            using (var stream = new MemoryStream(data))
            {
                return Load(filePath, stream);
            }
        }

        public void Render(IRenderContext renderContext, IImage image, Rectangle destinationRectangle)
        {
            // Loaded SVGs are already bitmaps, so the raster drawing path applies unchanged.
            bitmapHandler.Render(renderContext, image, destinationRectangle);
        }

        public void Render(IRenderContext renderContext, IImage image, Rectangle destinationRectangle, double rotationRadians, ImageScaleMode scaleMode, TextPosition alignment)
        {
            bitmapHandler.Render(renderContext, image, destinationRectangle, rotationRadians, scaleMode, alignment);
        }

        public bool CanHandleFile(string filePath)
        {
            // Only the extension is checked, ignoring case; the file contents are not inspected.
            return string.Equals(Path.GetExtension(filePath), ".svg", StringComparison.OrdinalIgnoreCase);
        }

        public bool CanHandleMimeType(string mimeType)
        {
            return string.Equals(mimeType, "image/svg+xml", StringComparison.OrdinalIgnoreCase);
        }

        public bool CanHandleImage(IImage image)
        {
            // Because this delegates, any GDI+ image is accepted, whether or not it came from an
            // SVG.
            return bitmapHandler.CanHandleImage(image);
        }

	    #endregion
    }
}
