/*
 * Pointer event data extended with the button that acted and a click count. The count is 0 for
 * releases and drags, and 1 to 3 for clicks.
 */
namespace ZALRIVO.Common.Ui.Input
{
    public class ButtonEventArgs : PointerEventArgs
    {
        public ButtonId ButtonId { get; private set; }
        public uint Count { get; private set; }

        /// <summary>
        /// Copy constructor that ButtonDragEventArgs uses to carry over an existing event's fields.
        /// </summary>
        protected ButtonEventArgs(ButtonEventArgs buttonEventArgs)
            : base(buttonEventArgs)
        {
            this.ButtonId = buttonEventArgs.ButtonId;
            this.Count = buttonEventArgs.Count;
        }

        public ButtonEventArgs(ButtonId buttonId, long x, long y, uint count, object nativeEvent)
            : base(x, y, nativeEvent)
        {
            this.ButtonId = buttonId;
            this.Count = count;
        }
    }
}
