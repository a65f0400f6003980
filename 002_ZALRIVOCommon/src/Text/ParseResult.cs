/*
 * Outcome of a parse attempt: Success, Empty, Missing or Invalid.
 */
namespace ZALRIVO.Common.Text {
	public enum ParseResult {
		Success,
		Empty,
		Missing,
		Invalid
	}
}
