/*
 * Position relative to a reference item in a list, either before it or after it.
 */
namespace ZALRIVO.Common.Tables {
	public enum RelativeListPosition {
		Before,
		After,
	}
}
