/*
 * Key-press event data holding the typed character and flags, plus a generic subclass that adds a
 * key code. Each class has one shared Empty instance with '\0' and no flags, so its writable
 * Handled is shared by every user of Empty.
 */
using System;

namespace ZALRIVO.Common.Input
{
public class KeyPressedEventArgs<TKeyCode> : KeyPressedEventArgs, IKeyCodeEventArgs<TKeyCode>
{
    // Static
    public static readonly new KeyPressedEventArgs<TKeyCode> Empty = new KeyPressedEventArgs<TKeyCode>(default(TKeyCode), '\0', KeyEventFlags.None);


    public TKeyCode KeyCode { get; private set; }


    public KeyPressedEventArgs(TKeyCode keyCode, char keyChar, KeyEventFlags flags) : base(keyChar, flags)
    {
        KeyCode = keyCode;
    }
}

public class KeyPressedEventArgs : EventArgs, IKeyEventArgs
{
    // Static
    public static readonly KeyPressedEventArgs Empty = new KeyPressedEventArgs('\0', KeyEventFlags.None);

    /// <summary>
    /// Values are the ASCII control codes, for example 0x0D for Enter.
    /// </summary>
    public enum KeyChars
    {
        None       = 0x00,
        Backspace  = 0x08,
        Tab        = 0x09,
        Enter      = 0x0D,
        Escape     = 0x1B,
        Space      = 0x20
    }


    public bool Handled { get; set; }
    public char KeyChar { get; private set; }
    public KeyEventFlags Flags { get; private set; }


    public KeyPressedEventArgs(char keyChar, KeyEventFlags flags)
    {
        KeyChar = keyChar;
        Flags = flags;
    }
}
}
