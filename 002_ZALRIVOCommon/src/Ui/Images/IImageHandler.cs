/*
 * Image format handler that creates images from a size, loads them from a path, a stream or bytes,
 * and renders them into a rectangle. The CanHandle methods test a file path, a MIME type or an
 * existing image.
 */
using System.IO;

namespace ZALRIVO.Common.Ui.Images {
	public interface IImageHandler {
		bool CanCreate { get; }
		bool CanLoad { get; }
		IImage Create(uint width, uint height);
		IImage Load(string filePath);
		IImage Load(string filePath, Stream stream);
		IImage Load(string filePath, byte[] data);
		void Render(IRenderContext renderContext, IImage image, Rectangle destinationRectangle);
		void Render(IRenderContext renderContext, IImage image, Rectangle destinationRectangle, double rotationRadians, ImageScaleMode scaleMode, TextPosition alignment);
		bool CanHandleFile(string filePath);
		bool CanHandleMimeType(string mimeType);
		bool CanHandleImage(IImage image);
	}
}
