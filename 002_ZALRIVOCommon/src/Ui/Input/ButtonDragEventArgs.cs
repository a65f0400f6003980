/*
 * Event data for drag events: a button event's id, current position and native event, plus the
 * position where the drag began in OriginalX and OriginalY.
 */
namespace ZALRIVO.Common.Ui.Input
{
    public class ButtonDragEventArgs : ButtonEventArgs
    {
        public long OriginalX { get; private set; }
        public long OriginalY { get; private set; }

        /// <summary>
        /// Copies the id, position, count and native event from an existing button event.
        /// </summary>
        public ButtonDragEventArgs(ButtonEventArgs buttonEventArgs, long originalX, long originalY)
            : base(buttonEventArgs)
        {
            this.OriginalX = originalX;
            this.OriginalY = originalY;
        }

        /// <summary>
        /// Drag events built this way always carry a count of 0.
        /// </summary>
        public ButtonDragEventArgs(ButtonId buttonId, long originalX, long originalY, long x, long y, object nativeEvent)
            : base(buttonId, x, y, 0, nativeEvent)
        {
            this.OriginalX = originalX;
            this.OriginalY = originalY;
        }
    }
}
