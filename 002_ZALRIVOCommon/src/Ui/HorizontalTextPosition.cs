/*
 * Horizontal placement of text: left, center or right.
 */
namespace ZALRIVO.Common.Ui {
	public enum HorizontalTextPosition {
		Left,
		Center,
		Right
	}
}
