using System;

namespace ZALRIVO.Common.Ui.DragDrop {
    /// <summary>
    /// Data for the end of a drag operation. Canceled is true when it ended without completing.
    /// </summary>
    public class DragFinishedEventArgs : EventArgs {
        /// <summary>
        /// True, if the other operation has been canceled, false otherwise.
        /// </summary>
        public readonly bool Canceled;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="canceled">True, if the operation has been canceled, false otherwise.</param>
        public DragFinishedEventArgs(bool canceled) {
            this.Canceled = canceled;
        }
    }
}
