using System;

namespace ZALRIVO.Common.Ui.Input
{
    /// <summary>
    /// A source of pointer button, drag and move events.
    /// </summary>
    public interface IPointerInputHandler : IDisposable
    {
        event EventHandler<ButtonEventArgs> ButtonPressed;
        event EventHandler<ButtonEventArgs> ButtonReleased;
        event EventHandler<ButtonEventArgs> ButtonClick;
        event EventHandler<ButtonEventArgs> ButtonDoubleClick;
        event EventHandler<ButtonEventArgs> ButtonTripleClick;
        event EventHandler<ButtonDragEventArgs> DraggingStarted;
        event EventHandler<ButtonDragEventArgs> DraggingMotion;
        event EventHandler<ButtonDragEventArgs> DraggingFinished;
        event EventHandler<PointerEventArgs> Moved;

        /// <summary>
        /// Routes all pointer events to the handler until Ungrab is called.
        /// </summary>
        void Grab(object contextObject);
        void Ungrab();
    }
}
