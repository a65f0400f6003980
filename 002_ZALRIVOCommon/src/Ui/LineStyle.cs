namespace ZALRIVO.Common.Ui {
	/// <summary>
	/// Dash pattern used by line and rectangle drawing.
	/// </summary>
	public enum LineStyle {
		Solid,
		Dashed,
		Dotted
	}
}
