/*
 * Disposable drawing contract around a native context. It holds the current color, font, line
 * style, line width, ellipsize mode and clip rectangle, beside text, line, shape and image calls.
 * Clip rectangles, transforms and the whole state each come as push and pop pairs, so nested
 * changes are undone in reverse order.
 */
using System;
using System.Collections.Generic;
using ZALRIVO.Common.Math2D;

namespace ZALRIVO.Common.Ui {
	public interface IRenderContext
		: IDisposable {
		object NativeContext { get; }
		Rectangle ClipRectangle { get; }
		Color4b Color { get; }
		AbstractFont Font { get; }
		LineStyle LineStyle { get; }
		double LineWidth { get; }
		EllipsizeMode EllipsizeMode { get; set; }

		/// <summary>
		/// Each channel is a byte from 0 to 255, and a is alpha.
		/// </summary>
		void SetColor(byte r, byte g, byte b, byte a);
		/// <summary>
		/// A Color3b is drawn fully opaque.
		/// </summary>
		void SetColor(Color3b color);
		void SetColor(Color4b color);
		void SetFont(AbstractFont newFont);
		void SetFont(FontDescription fontDescription);

		Size MeasureText(string text);
		Size MeasureText(string text, IRectangle destination);
		/// <summary>
		/// This overload takes double alignments plus per-call wrap and ellipsize modes; the next
		/// overload takes a TextPosition instead.
		/// </summary>
		void DrawText(string text, IRectangle destination, double xAlignment, double yAlignment, TextWrapMode wrapMode, EllipsizeMode ellipsizeMode);
		void DrawText(string text, IRectangle textRectangle, TextPosition textAlignment);

		void SetLineStyle(LineStyle newLineStyle);
		void SetLineWidth(double newLineWidth);
		void DrawLine(double x1, double y1, double x2, double y2);
		void DrawLine(int x1, int y1, int x2, int y2);
		void DrawLineStrip(IEnumerable<Point> points);
		void DrawLineStrip(IEnumerable<Point2D> points);
		/// <summary>
		/// The int overloads take an unsigned width and height, as IRectangle does.
		/// </summary>
		void DrawRectangle(int x, int y, uint width, uint height);
		void DrawRectangle(double x, double y, double width, double height);
		void FillRectangle(int x, int y, uint width, uint height);
		void FillRectangle(double x, double y, double width, double height);
		void DrawRectangle(IRectangle rectangle);
		void FillRectangle(IRectangle rectangle);
		void DrawPolygon(params Point[] points);
		void FillPolygon(params Point[] points);
		/// <summary>
		/// Arcs take a center, a radius and two angles.
		/// </summary>
		void DrawArc(double centerX, double centerY, double radius, double angle1, double angle2);
		void FillArc(double centerX, double centerY, double radius, double angle1, double angle2);

		void DrawImage(IRectangle destinationRectangle, object image, uint width, uint height, double alignX, double alignY);
		void DrawImage(object image, IRectangle destinationRectangle, ImageRenderingInfo imageRenderingInfo);

		/// <summary>
		/// SetClipRectangle replaces the clip. The two push calls take a relative rectangle or an
		/// absolute one, and each push needs a matching PopClipRectangle.
		/// </summary>
		void SetClipRectangle(Rectangle clipRectangle);
		void PushClipRectangle(Rectangle relativeClipRectangle);
		void PushAbsoluteClipRectangle(Rectangle absoluteClipRectangle);
		void PopClipRectangle();

		void PushState();
		void PopState();

		/// <summary>
		/// LoadIdentity resets the transform, Translate and Scale change it, and each PushTransform
		/// needs a matching PopTransform.
		/// </summary>
		void LoadIdentity();
		void Translate(double x, double y);
		void Scale(double scaleFactorX, double scaleFactorY);
		Transform2 GetTransform();
		void PushTransform(Transform2 transform);
		void PopTransform();
		void SetTransform(Transform2 transform);

		/// <summary>
		/// Creates a pixel buffer of the given size that this context can draw with
		/// DrawPixelBuffer.
		/// </summary>
		IPixelBuffer CreateCompatiblePixelBuffer(uint width, uint height);
		void DrawPixelBuffer(IPixelBuffer pixelBuffer);
	}
}
