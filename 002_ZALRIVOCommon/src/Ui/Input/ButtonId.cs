/*
 * Pointer button identity, where Unknown is the default value 0.
 */
namespace ZALRIVO.Common.Ui.Input {
	public enum ButtonId {
		Unknown,
		Left,
		Middle,
		Right
	}
}
