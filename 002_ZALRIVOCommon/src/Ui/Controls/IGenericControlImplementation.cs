/*
 * Control logic that renders into a given context and offers layout-update and invalidate requests
 * as events.
 */
using System;

namespace ZALRIVO.Common.Ui.Controls {
	public interface IGenericControlImplementation {
		event EventHandler UpdateLayoutRequest;
		event EventHandler InvalidateRequest;
		void Render(IRenderContext renderContext);
	}
}
