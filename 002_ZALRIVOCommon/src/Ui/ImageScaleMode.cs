/*
 * How an image fits a destination: fill, fit, stretch, tile or original size.
 */
namespace ZALRIVO.Common.Ui {
	public enum ImageScaleMode {
		Fill,
		Fit,
		Stretch,
		Tile,
		Original
	}
}
