/*
 * Text builder with Enter and Leave calls that raise and lower an indentation level.
 */
namespace ZALRIVO.Common.Text {
	public interface IIndentedStringBuilder {
		void Append(string text);
		void AppendLine(string text);
		void EnterIndentationLevel();
		void LeaveIndentationLevel();
	}
}
