namespace ZALRIVO.Common.Ui
{
	/// <summary>
	/// A width and height that can never be negative.
	/// </summary>
	public struct Size
	{
		public static readonly Size Empty = new Size ();

		public Size ( uint width, uint height )
			: this ()
		{
			this.Width = width;
			this.Height = height;
		}

		public uint Width { get; private set; }
		public uint Height { get; private set; }
	}
}
