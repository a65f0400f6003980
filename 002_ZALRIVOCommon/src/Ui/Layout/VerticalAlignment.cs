/*
 * Vertical alignment, where None is the default value 0.
 */
namespace ZALRIVO.Common.Ui.Layout {
	public enum VerticalAlignment {
		None,
		Top,
		Center,
		Bottom,
	}
}
