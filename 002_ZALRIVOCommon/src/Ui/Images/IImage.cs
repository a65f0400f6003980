/*
 * Disposable image with a native handle, a size and a Changed event; Retain and Release each
 * return a bool.
 */
using System;

namespace ZALRIVO.Common.Ui.Images {
	public interface IImage
		: IExtendedDisposable {
		event EventHandler Changed;
		object NativeImage { get; }
		uint Width { get; }
		uint Height { get; }
		bool Retain();
		bool Release();
	}
}
