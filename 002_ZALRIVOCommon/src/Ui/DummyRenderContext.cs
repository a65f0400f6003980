/*
 * Do-nothing render context exposed as a single shared Instance behind a private constructor.
 * Every drawing, state, clip and transform method returns without effect. Queries return fixed
 * values: MeasureText gives Size.Empty, GetTransform gives Transform2.Identity, and
 * CreateCompatiblePixelBuffer gives null.
 */
using System.Collections.Generic;
using ZALRIVO.Common.Math2D;

namespace ZALRIVO.Common.Ui
{
	public class DummyRenderContext : AbstractDisposable, IRenderContext
	{
        public static readonly DummyRenderContext Instance = new DummyRenderContext();

		private DummyRenderContext ()
		{
			// Transform starts as the identity and nothing here changes it.
			this.Transform = Transform2.Identity;
		}

		#region IRenderContext Members

        /// <summary>
        /// These properties keep their type defaults, because the Set methods below ignore their
        /// arguments; EllipsizeMode alone can be assigned from outside.
        /// </summary>
        public object			NativeContext { get; private set; }
		public Rectangle		ClipRectangle { get; private set; }
		public Color4b			Color { get; private set; }
		public AbstractFont		Font { get; private set; }
		public LineStyle		LineStyle { get; private set; }
		public double			LineWidth { get; private set; }
        public EllipsizeMode    EllipsizeMode { get; set; }

		/// <summary>
		/// Ignores its arguments, so OffsetX and OffsetY stay 0.
		/// </summary>
		public void				SetOffset( long offsetX, long offsetY )
		{
		}

		public long				OffsetX { get; private set; }
		public long				OffsetY { get; private set; }

		public void				SetColor( byte r, byte g, byte b, byte a )
		{
		}

		public void				SetColor( Color3b color )
		{
		}

		public void				SetColor( Color4b color )
		{
		}

		public void				SetFont( AbstractFont newFont )
		{
		}

		public void				SetFont( FontDescription fontDescription )
		{
		}

		public void				SetLineStyle( LineStyle newLineStyle )
		{
		}

		public void				SetLineWidth( double newLineWidth )
		{
		}

		/// <summary>
		/// Every text measures as empty, whatever its content.
		/// </summary>
		public Size				MeasureText( string text )
		{
			return Size.Empty;
		}

        public Size MeasureText(string text, IRectangle destination)
        {
            return Size.Empty;
        }

        public void DrawText(string text, IRectangle destination, double xAlignment, double yAlignment, TextWrapMode wrapMode, EllipsizeMode ellipsizeMode )
		{
		}

		public void DrawText( string text, IRectangle textRectangle, TextPosition textAlignment )
		{
		}

		public void				DrawLine( double x1, double y1, double x2, double y2 )
		{
		}

		public void				DrawLine( int x1, int y1, int x2, int y2 )
		{
		}

		public void				DrawLineStrip( IEnumerable<Point> points )
		{
		}

		public void				DrawLineStrip( IEnumerable<Point2D> points )
		{
		}

		public void				DrawRectangle( int x, int y, uint width, uint height )
		{
		}

		public void				DrawRectangle( double x, double y, double width, double height )
		{
		}

		public void				FillRectangle( int x, int y, uint width, uint height )
		{
		}

		public void				FillRectangle( double x, double y, double width, double height )
		{
		}

		public void				DrawRectangle( IRectangle rectangle )
		{
		}

		public void				FillRectangle( IRectangle rectangle )
		{
		}

		public void				DrawPolygon( params Point[] points )
		{
		}

		public void				FillPolygon( params Point[] points )
		{
		}

		public void				DrawArc( double centerX, double centerY, double radius, double angle1, double angle2 )
		{
		}

		public void				FillArc( double centerX, double centerY, double radius, double angle1, double angle2 )
		{
		}

		public void				DrawImage( object image, IRectangle destinationRectangle, ImageRenderingInfo imageRenderingInfo )
		{
		}

		public void				SetClipRectangle( Rectangle clipRectangle )
		{
		}

		/// <summary>
		/// Clip pushes and pops keep no stack, so an unmatched PopClipRectangle does not throw
		/// here.
		/// </summary>
		public void				PushClipRectangle( Rectangle clipRectangle )
		{
		}

		public void				PushAbsoluteClipRectangle( Rectangle clipRectangle )
		{
		}

		public void				PopClipRectangle()
		{
		}

		/// <summary>
		/// State and transform pushes likewise store nothing, so pops need no matching push.
		/// </summary>
		public void				PushState()
		{
		}

		public void				PopState()
		{
		}

		public void				LoadIdentity()
		{
		}

		public void				Translate( double x, double y )
		{
		}

		public void				Scale( double x, double y )
		{
		}

		/// <summary>
		/// Returns Transform2.Identity directly rather than the Transform property.
		/// </summary>
		public Transform2		GetTransform()
		{
			return Transform2.Identity;
		}
		
		public Transform2 Transform { get; protected set; }

		public void				PushTransform( Transform2 transform )
		{
		}

		public void				PopTransform()
		{
		}

		public void				SetTransform( Transform2 transform )
		{
		}

	    /// <summary>
	    /// Callers get null, not a buffer.
	    /// </summary>
	    public IPixelBuffer CreateCompatiblePixelBuffer( uint width, uint height )
	    {
            return null;
	    }

		public void DrawPixelBuffer( IPixelBuffer pixelBuffer )
		{
		}

		public void DrawImage(IRectangle destinationRectangle, object image, uint width, uint height, double alignX, double alignY)
		{
		}

        /// <summary>
        /// Nothing is held, so disposing does nothing.
        /// </summary>
        protected override void Dispose( bool disposing )
		{
		}

		#endregion
	}
}
