/*
 * Base class for drawing contexts that keeps the current color, font, line style, line width and
 * clip rectangle, and leaves the actual rendering to subclasses. Each Set method stores the new
 * value first and then passes it to a protected Internal hook so the backend can apply it. Integer
 * and rectangle drawing overloads convert to doubles and funnel into the abstract double
 * overloads, and line strips and polygons are built from repeated DrawLine calls. Clip rectangles
 * form a stack: every Push saves the current clip and a later PopClipRectangle restores it, so
 * pushes and pops must be paired.
 */
using System;
using System.Collections.Generic;

namespace ZALRIVO.Common.Ui
{
	public abstract class AbstractRenderContext : AbstractDisposable, IRenderContext
	{
		/// <summary>
		/// Holds one saved clip per Push call; popping an empty stack throws
		/// InvalidOperationException from Stack&lt;T&gt;.
		/// </summary>
		private readonly Stack<Rectangle> clipRectangleStack = new Stack<Rectangle>();

		/// <summary>
		/// Current clip; null until set, unless the constructor received one.
		/// </summary>
		private Rectangle clipRectangle;

		protected AbstractRenderContext()
		{
		}

		protected AbstractRenderContext(Rectangle initialClipRectangle)
		{
			this.clipRectangle = initialClipRectangle;
		}

		public Rectangle ClipRectangle
		{
			get { return this.clipRectangle; }
		}

		/// <summary>
		/// These properties change only through the Set methods below, which also forward each
		/// value to its Internal hook.
		/// </summary>
		public Color4b Color { get; private set; }
		public AbstractFont Font { get; private set; }
		public LineStyle LineStyle { get; private set; }
		public double LineWidth { get; private set; }
		public EllipsizeMode EllipsizeMode { get; set; }

		public void SetColor( byte r, byte g, byte b, byte a )
		{
			this.Color = new Color4b ( r, g, b, a );
			this.SetColorInternal( this.Color );
		}

		public void SetColor( Color3b color )
		{
			this.SetColor( color.R, color.G, color.B, 255 );
		}

		public void SetColor( Color4b color )
		{
			this.SetColor( color.R, color.G, color.B, color.A );
		}

		public void SetFont( AbstractFont newFont )
		{
		    // Equal fonts are skipped, so setting the same font again neither adds a retain nor
		    // calls the hook.
		    if (!AbstractFont.Equals(this.Font, newFont))
		    {
                // The context holds one retain on its current font; the new font is retained
                // first, and the old one is released only after the backend has switched, so it is
                // not disposed while still in use.
                if (newFont != null)
                    newFont.Retain();
		        var oldFont = this.Font;
                this.Font = newFont;
		        this.SetFontInternal( this.Font );
                if (oldFont != null)
                    oldFont.Release();
		    }
		}

		public void SetLineStyle( LineStyle newLineStyle )
		{
			this.LineStyle = newLineStyle;
			this.SetLineStyleInternal( this.LineStyle );
		}

		public void SetLineWidth( double newLineWidth )
		{
			this.LineWidth = newLineWidth;
			this.SetLineWidthInternal( this.LineWidth );
		}

		public virtual void DrawLine( int x1, int y1, int x2, int y2 )
		{
			this.DrawLine ( ( double )x1, ( double )y1, ( double )x2, ( double )y2 );
		}

		/// <summary>
		/// Draws one segment per consecutive pair: n points give n - 1 lines, and zero or one point
		/// draws nothing.
		/// </summary>
		public virtual void DrawLineStrip( IEnumerable<Point> points )
		{
			using ( var enumerator = points.GetEnumerator() )
			{
				if ( enumerator.MoveNext() )
				{
					var lastPoint = enumerator.Current;
					while ( enumerator.MoveNext() )
					{
						var thisPoint = enumerator.Current;
						this.DrawLine( lastPoint.X, lastPoint.Y, thisPoint.X, thisPoint.Y );
						lastPoint = thisPoint;
					}
				}
			}
		}

		/// <summary>
		/// Same as the Point overload but with double coordinates, which go straight to the
		/// abstract DrawLine.
		/// </summary>
		public virtual void DrawLineStrip( IEnumerable<Point2D> points )
		{
			using ( var enumerator = points.GetEnumerator() )
			{
				if ( enumerator.MoveNext() )
				{
					var lastPoint = enumerator.Current;
					while ( enumerator.MoveNext() )
					{
						var thisPoint = enumerator.Current;
						this.DrawLine( lastPoint.X, lastPoint.Y, thisPoint.X, thisPoint.Y );
						lastPoint = thisPoint;
					}
				}
			}
		}

		public virtual void DrawRectangle( int x, int y, uint width, uint height )
		{
			this.DrawRectangle ( ( double )x, ( double )y, ( double )width, ( double )height );
		}

		public virtual void FillRectangle( int x, int y, uint width, uint height )
		{
			this.FillRectangle ( ( double )x, ( double )y, ( double )width, ( double )height );
		}

		/// <summary>
		/// The rectangle's integer position and unsigned size go through the int/uint overload,
		/// which casts them to double.
		/// </summary>
		public virtual void DrawRectangle( IRectangle rectangle )
		{
			this.DrawRectangle ( rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height );
		}

		public virtual void FillRectangle( IRectangle rectangle )
		{
			this.FillRectangle ( rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height );
		}

		/// <summary>
		/// Draws a closed outline: for A, B, C it draws AB, BC and then the closing CA; a single
		/// point draws nothing and null throws.
		/// </summary>
		public virtual void DrawPolygon( params Point[] points )
		{
			if ( points != null )
			{
				var numberOfPoints = points.Length;
				if ( numberOfPoints > 1 )
				{
					var pointIndex0 = points[0];

					for ( var pointIndex = 1; pointIndex < numberOfPoints; ++pointIndex )
					{
						var pointIndex1 = points[pointIndex];
						this.DrawLine( pointIndex0.X, pointIndex0.Y, pointIndex1.X, pointIndex1.Y );
						pointIndex0 = pointIndex1;
					}

					var pointIndexLast = points[0];
					this.DrawLine( pointIndex0.X, pointIndex0.Y, pointIndexLast.X, pointIndexLast.Y );
				}
			}
			else
				throw new ArgumentNullException ( "points" );
		}

		public virtual void SetClipRectangle( Rectangle clipRectangle )
		{
			// Stores a new Rectangle built from the argument rather than the caller's instance;
			// the clip stack is not touched.
			this.clipRectangle = clipRectangle != null ? new Rectangle ( clipRectangle ) : null;
		}

		/// <summary>
		/// Narrows the clip: the new clip is the intersection with the current one, Rectangle.Empty
		/// when they do not overlap, the argument itself when there is no current clip, and null
		/// when the argument is null.
		/// </summary>
		public virtual void PushClipRectangle( Rectangle relativeClipRectangle )
		{
			this.clipRectangleStack.Push( this.clipRectangle );
			if ( relativeClipRectangle != null )
			{
				this.clipRectangle = this.clipRectangle != null ? RectangleHelper.GetIntersection ( this.clipRectangle, relativeClipRectangle ) ?? Rectangle.Empty : relativeClipRectangle;
			}
			else
				this.clipRectangle = null;
		}

		/// <summary>
		/// Replaces the clip with the argument as given, without intersecting it with the current
		/// clip.
		/// </summary>
		public virtual void PushAbsoluteClipRectangle( Rectangle absoluteClipRectangle )
		{
			this.clipRectangleStack.Push( this.clipRectangle );
			this.clipRectangle = absoluteClipRectangle;
		}

		/// <summary>
		/// Restores the clip saved by the matching Push call.
		/// </summary>
		public virtual void PopClipRectangle()
		{
			this.clipRectangle = this.clipRectangleStack.Pop();
		}

		/// <summary>
		/// Backend hooks, each called after the matching public Set method has stored the new
		/// value.
		/// </summary>
		protected abstract void SetColorInternal( Color4b newColor );
		protected abstract void SetFontInternal( AbstractFont newFont );
		protected abstract void SetLineStyleInternal( LineStyle newLineStyle );
		protected abstract void SetLineWidthInternal( double newLineWidth );

		#region IRenderContext Members

		public abstract object		 NativeContext{ get; }
		public abstract void         SetFont( FontDescription fontDescription );
		public abstract Size         MeasureText( string text );
        public abstract Size         MeasureText( string text, IRectangle destination );
		public abstract void         DrawText( string text, IRectangle destination, double xAlignment, double yAlignment, TextWrapMode wrapMode, EllipsizeMode ellipsizeMode );
		public abstract void         DrawText( string text, IRectangle textRectangle, TextPosition textAlignment );
		public abstract void         DrawLine( double x1, double y1, double x2, double y2 );
		public abstract void         DrawRectangle( double x, double y, double width, double height );
		public abstract void         FillRectangle( double x, double y, double width, double height );
		public abstract void         FillPolygon( params Point[] points );
		public abstract void         DrawArc( double centerX, double centerY, double radius, double angle1, double angle2 );
		public abstract void         FillArc( double centerX, double centerY, double radius, double angle1, double angle2 );
	    public abstract IPixelBuffer CreateCompatiblePixelBuffer( uint width, uint height );
	    public abstract void         DrawPixelBuffer( IPixelBuffer pixelBuffer );
        public abstract void         DrawImage(IRectangle destinationRectangle, object image, uint width, uint height, double alignX, double alignY);
	    public abstract void         DrawImage( object image, IRectangle destinationRectangle, ImageRenderingInfo imageRenderingInfo );
		public abstract void         PushState();
		public abstract void         PopState();
		public abstract void         LoadIdentity();
		public abstract void         Translate( double x, double y );
		public abstract void         Scale( double scaleFactorX, double scaleFactorY );
		public abstract ZALRIVO.Common.Math2D.Transform2 GetTransform();
		public abstract void         PushTransform( ZALRIVO.Common.Math2D.Transform2 transform );
		public abstract void         PopTransform();
		public abstract void         SetTransform( ZALRIVO.Common.Math2D.Transform2 transform );

		#endregion
	}
}
