/*
 * Callback at the end of a drag that tells whether the drag was canceled.
 */
namespace ZALRIVO.Common.Ui.DragDrop {
	public delegate void DragFinishedHandler(bool canceled);
}
