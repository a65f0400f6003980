using System;

namespace ZALRIVO.Common.Ui.CellEditors {
    /// <summary>
    /// Data for the end of a cell editing session. CausingEventArgs is null when no event is given
    /// as the trigger.
    /// </summary>
    public class CellEditorEditingFinishedEventArgs : EventArgs {
        /// <summary>
        /// True, if the editing session was canceled by the user, false otherwise.
        /// </summary>
        public readonly bool Canceled;
        /// <summary>
        /// The event arguments of the event which triggered the end of the editing session. Can be null.
        /// </summary>
        public readonly EventArgs CausingEventArgs;

        public CellEditorEditingFinishedEventArgs(bool canceled, EventArgs causingEventArgs) {
            this.Canceled = canceled;
            this.CausingEventArgs = causingEventArgs;
        }
    }
}
