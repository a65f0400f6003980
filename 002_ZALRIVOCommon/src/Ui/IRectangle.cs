/*
 * Rectangle with a signed position and an unsigned size, so its width and height cannot be
 * negative.
 */
namespace ZALRIVO.Common.Ui {
	public interface IRectangle {
		int X { get; }
		int Y { get; }
		uint Width { get; }
		uint Height { get; }
	}
}
