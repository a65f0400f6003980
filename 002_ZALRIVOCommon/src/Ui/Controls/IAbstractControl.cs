/*
 * Control contract that supplies a render context and its font.
 */
namespace ZALRIVO.Common.Ui.Controls {
	public interface IAbstractControl {
		IRenderContext CreateRenderContext();
		AbstractFont GetFont();
	}
}
