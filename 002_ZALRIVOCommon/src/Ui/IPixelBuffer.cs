/*
 * Disposable pixel buffer with a fixed size; BeginRendering returns a context that is handed back
 * to EndRendering.
 */
using System;

namespace ZALRIVO.Common.Ui {
	public interface IPixelBuffer
		: IDisposable {
		uint Width { get; }
		uint Height { get; }
		IRenderContext BeginRendering();
		void EndRendering(IRenderContext context);
	}
}
