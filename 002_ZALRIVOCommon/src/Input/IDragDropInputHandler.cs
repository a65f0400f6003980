/*
 * Disposable input handler that raises an event when dragging starts.
 */
using System;

namespace ZALRIVO.Common.Input
{
  public interface IDragDropInputHandler :IDisposable
  {
    event EventHandler<DragDropEventArgs> DraggingStarted; 
  }
}
