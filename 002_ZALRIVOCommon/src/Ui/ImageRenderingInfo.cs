/*
 * Mutable options for DrawImage with defaults of full opacity, Fit scaling, centered 0.5 alignment
 * and no rotation; ImageWidth and ImageHeight start at 0. Rotation is stored only in radians, and
 * RotationDegrees converts on each access.
 */
using ZALRIVO.Common.Math2D;

namespace ZALRIVO.Common.Ui
{
	public class ImageRenderingInfo
	{
		public ImageRenderingInfo ()
		{
			this.Alpha = 1.0;
			this.ScaleMode = ImageScaleMode.Fit;
			this.AlignmentX = this.AlignmentY = 0.5;
			this.RotationRadians = 0.0;
		}

		public double Alpha { get; set; }
		public ImageScaleMode ScaleMode { get; set; }
		
		public uint ImageWidth { get; set; }
		public uint ImageHeight { get; set; }

		public double AlignmentX { get; set; }
		public double AlignmentY { get; set; }

		public double RotationRadians { get; set; }
		public double RotationDegrees
		{
			get { return MathConstants.RadianToDegree*this.RotationRadians; }
			set { this.RotationRadians=MathConstants.DegreeToRadian*value; }
		}
	}
}
