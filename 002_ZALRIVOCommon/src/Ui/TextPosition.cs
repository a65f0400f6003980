namespace ZALRIVO.Common.Ui
{
	/// <summary>
	/// Where text or other content is placed inside its box, horizontally and vertically.
	/// </summary>
	public class TextPosition
	{
		public static readonly TextPosition Center = new TextPosition ( HorizontalTextPosition.Center, VerticalTextPosition.Center );
		public static readonly TextPosition CenterLeft = new TextPosition ( HorizontalTextPosition.Left, VerticalTextPosition.Center );

		public TextPosition ( HorizontalTextPosition horizontalTextPosition, VerticalTextPosition verticalTextPosition )
		{
			this.HorizontalTextPosition = horizontalTextPosition;
			this.VerticalTextPosition = verticalTextPosition;
		}

		public HorizontalTextPosition HorizontalTextPosition { get; private set; }
		public VerticalTextPosition VerticalTextPosition { get; private set; }

		/// <summary>
		/// Left and top give 0, center 0.5, right and bottom 1.
		/// </summary>
		public void GetAlignment ( out double xAlignment, out double yAlignment )
		{
			xAlignment = this.HorizontalTextPosition == HorizontalTextPosition.Left ? 0.0 : this.HorizontalTextPosition == HorizontalTextPosition.Center ? 0.5 : 1.0;
			yAlignment = this.VerticalTextPosition == VerticalTextPosition.Top ? 0.0 : this.VerticalTextPosition == VerticalTextPosition.Center ? 0.5 : 1.0;
		}

		/// <summary>
		/// Gives the top left corner of content placed in destination, kept xPadding and yPadding
		/// away from the edge it is aligned to; only the content's size is read.
		/// </summary>
		public void GetPosition ( IRectangle destination, IRectangle content, double xPadding, double yPadding, out double x, out double y )
		{
			double xAlignment, yAlignment;
			this.GetAlignment ( out xAlignment, out yAlignment );
			x = destination.X + xPadding + ( ( double )destination.Width - 2 * xPadding - content.Width ) * xAlignment;
			y = destination.Y + yPadding + ( ( double )destination.Height - 2 * yPadding - content.Height ) * yAlignment;
		}
	}
}
