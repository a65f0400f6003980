/*
 * Vertical placement of text: top, center or bottom.
 */
namespace ZALRIVO.Common.Ui {
	public enum VerticalTextPosition {
		Top,
		Center,
		Bottom
	}
}
