/*
 * Layout section with a size request, a weight, and grow or shrink flags.
 */
namespace ZALRIVO.Common.Ui.Layout {
	public interface ILayoutSection {
		uint SizeRequest { get; }
		uint Weight { get; }
		LayoutFlags Flags { get; }
	}
}
