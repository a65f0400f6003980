/*
 * Immutable name/value pair; HtmlTextWriter writes a null value as a bare attribute name.
 */
namespace ZALRIVO.Common.FileFormats.Html
{
	public class HtmlAttribute
	{
		public string Name { get; private set; }
		public string Value { get; private set; }

		public HtmlAttribute(string name, string value)
		{
			Name = name;
			Value = value;
		}
	}
}
