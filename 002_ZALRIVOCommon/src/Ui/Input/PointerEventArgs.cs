/*
 * Base event data for pointer input: the position as long coordinates, plus the platform's event
 * object, which is passed through untouched.
 */
using System;

namespace ZALRIVO.Common.Ui.Input
{
    public class PointerEventArgs : EventArgs
    {
        public long X { get; private set; }
        public long Y { get; private set; }
        public object NativeEvent { get; private set; }

        /// <summary>
        /// Copies position and native event from another instance, so derived event types can be
        /// built from an existing event.
        /// </summary>
        protected PointerEventArgs(PointerEventArgs buttonEventArgs)
        {
            this.X = buttonEventArgs.X;
            this.Y = buttonEventArgs.Y;
            this.NativeEvent = buttonEventArgs.NativeEvent;
        }

        public PointerEventArgs(long x, long y, object nativeEvent)
        {
            this.X = x;
            this.Y = y;
            this.NativeEvent = nativeEvent;
        }
    }
}
