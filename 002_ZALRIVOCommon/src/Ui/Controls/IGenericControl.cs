/*
 * Control contract that exposes its implementation and creates a render context plus pointer and
 * key input handlers.
 */
using ZALRIVO.Common.Ui.Input;

namespace ZALRIVO.Common.Ui.Controls {
	public interface IGenericControl {
		IGenericControlImplementation Implementation { get; }
		IRenderContext CreateRenderContext();
		AbstractPointerInputHandler CreateButtonEventHandler();
		AbstractKeyInputHandler CreateKeyEventHandler();
	}
}
