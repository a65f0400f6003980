/*
 * Re-raises the drag-start notifications of a PointerInputHandler as this object's own
 * DraggingStarted event, carrying a DragDropEventArgs with the button and the coordinates from the
 * drag arguments. The constructor subscribes. Disposal clears the control reference and
 * unsubscribes, after which nothing more is forwarded.
 */
using System;
using System.Windows.Forms;
using ZALRIVO.Common.Input;
using ZALRIVO.Common.Ui.Input;

namespace ZALRIVO.Common.Ui.WindowsForms.Input
{
    public class DragDropInputHandler : AbstractDisposable, IDragDropInputHandler
    {
        private Control inputSource;
        private PointerInputHandler inputHandler;

        public DragDropInputHandler(Control inputSource, PointerInputHandler inputHandler)
        {
            this.inputSource = inputSource;
            this.inputHandler = inputHandler;
            // This subscription lasts until Dispose(true) removes it; until then the pointer
            // handler's delegate keeps this object reachable.
            this.inputHandler.DraggingStarted += InputHandlerOnDraggingStarted;
        }

        private void InputHandlerOnDraggingStarted(object sender, ButtonDragEventArgs args)
        {
            // Forwarding is skipped when no control was given, or after disposal has cleared the
            // reference.
            if(inputSource != null)
            {
                EmitDraggingStarted(args.ButtonId, args.X, args.Y);
            }
        }

        protected void EmitDraggingStarted(ButtonId buttonId, long x, long y)
        {
            DraggingStarted(this, new DragDropEventArgs(buttonId, x, y));
        }

        /// <summary>
        /// The empty default delegate lets EmitDraggingStarted invoke the event without a null
        /// check.
        /// </summary>
        public event EventHandler<DragDropEventArgs> DraggingStarted = delegate { };

        protected override void Dispose(bool disposing)
        {
            if(disposing)
            {
                if(inputSource != null)
                {
                    inputSource = null;
                }

                if(inputHandler != null)
                {
                    inputHandler.DraggingStarted -= InputHandlerOnDraggingStarted;
                    inputHandler = null;
                }
            }
        }
    }
}
