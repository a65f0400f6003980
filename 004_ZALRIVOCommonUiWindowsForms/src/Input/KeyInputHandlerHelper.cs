/*
 * Converts Windows Forms key events into the toolkit-neutral KeyPressedEventArgs<Keys>. The Shift,
 * Control and Alt modifier bits are mapped to KeyEventFlags, and the key value is turned into a
 * char. Missing or unconvertible input yields the shared Empty instance instead of an exception.
 */
using System;
using System.Windows.Forms;
using ZALRIVO.Common.Events;
using ZALRIVO.Common.Input;

namespace ZALRIVO.Common.Ui.WindowsForms.Input
{
    public static class KeyInputHandlerHelper
    {
        public static KeyEventFlags ConvertKeyModifiersToKeyEventFlags(Keys keyModifiers)
        {
            // Bits other than the three modifiers are ignored, so Keys.Shift | Keys.Alt | Keys.A
            // yields Shift | Alt.
            KeyEventFlags flags = 0;

            if((keyModifiers & Keys.Shift) != 0)
            {
                flags |= KeyEventFlags.Shift;
            }

            if((keyModifiers & Keys.Control) != 0)
            {
                flags |= KeyEventFlags.Control;
            }

            if((keyModifiers & Keys.Alt) != 0)
            {
                flags |= KeyEventFlags.Alt;
            }

            return flags;
        }

        public static KeyPressedEventArgs ConvertKeyEventArgsToKeyPressedEventArgs(KeyEventArgs keyEventArgs)
        {
            if(keyEventArgs == null || keyEventArgs == EventArgs.Empty)
                return KeyPressedEventArgs<Keys>.Empty;

            char keyValue;
            try
            {
                // Convert.ToChar throws for an int outside the char range; such a key is reported
                // as Empty instead of the exception propagating.
                keyValue = Convert.ToChar(keyEventArgs.KeyValue);
            }
            catch
            {
                return KeyPressedEventArgs<Keys>.Empty;
            }

            return new KeyPressedEventArgs<Keys>
            (
                keyEventArgs.KeyCode,
                keyValue,
                ConvertKeyModifiersToKeyEventFlags(keyEventArgs.Modifiers)
            );
        }
    }
}
