using System;
using System.Diagnostics.Contracts;
using ZALRIVO.Common.Tables;
using ZALRIVO.Common.Ui.DragDrop;

namespace ZALRIVO.Common.Ui.WindowsForms.Controls.TableView
{
  /// <summary>
  /// Generic tree list view drag drop event arguments.
  /// </summary>
  public class TableTreeViewDragDropEventArgs<TKey> : EventArgs
  {
      /// <summary>
      /// The current drag drop event arguments as they are reported by the drag end event or the
      /// drag hover event.
      /// </summary>
      public AbstractDragEventArgs DragEventArgs { get; private set; }

      /// <summary>
      /// The key of the destination node of this drag drop event arguments instance.
      /// </summary>
      public TKey DestinationNodeKey { get; private set; }

      /// <summary>
      /// The relative position of this event arguments.
      /// </summary>
      public RelativeTreePosition RelativeDestinationPosition { get; private set; }

      /// <summary>
      /// A plain holder for the drag data, the destination node and the drop position relative to
      /// that node. The values are fixed at construction.
      /// </summary>
      public TableTreeViewDragDropEventArgs(
        AbstractDragEventArgs args, TKey destinationNodeKey, RelativeTreePosition relativeDestinationPosition)
      {
        this.DragEventArgs = args;
        this.DestinationNodeKey = destinationNodeKey;
        this.RelativeDestinationPosition = relativeDestinationPosition;
      }
  }
}
