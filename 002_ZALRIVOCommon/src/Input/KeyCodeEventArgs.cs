/*
 * Key event data with a generic key code and flags, both fixed at construction; only Handled stays
 * writable afterwards.
 */
using System;

namespace ZALRIVO.Common.Input
{
public class KeyCodeEventArgs<TKeyCode> : EventArgs, IKeyCodeEventArgs<TKeyCode>
{
    public bool Handled { get; set; }
    public TKeyCode KeyCode { get; private set; }
    public KeyEventFlags Flags { get; private set; }

    public KeyCodeEventArgs(TKeyCode keyCode, KeyEventFlags flags)
    {
        KeyCode = keyCode;
        Flags = flags;
    }
}
}
