/*
 * Position relative to a reference tree node: before it, after it, or into it.
 */
namespace ZALRIVO.Common.Tables {
	public enum RelativeTreePosition {
		Before,
		After,
		Into
	}
}
