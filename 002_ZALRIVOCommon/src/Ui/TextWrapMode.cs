namespace ZALRIVO.Common.Ui {
	/// <summary>
	/// Describes the possibilities to wrap lines when breaking text into multiple lines.
	/// </summary>
	public enum TextWrapMode {
		/// <summary>
		/// WordChar combines word and character wrapping modes.
		/// </summary>
		None,
		Char,
		Word,
		WordChar,
	}
}
