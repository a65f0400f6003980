namespace ZALRIVO.Common.Ui {
	/// <summary>
	/// Dash pattern used by line and rectangle drawing.
	/// </summary>
	public enum LineStyle {
		Solid,
		Dashed,
		Dotted,
		LongDash,
		/// <summary>
		/// No line: used where a style is asked for but no line is wanted, such as a grid.
		/// </summary>
		None
	}
}
