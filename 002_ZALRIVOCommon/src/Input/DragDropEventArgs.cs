/*
 * Holds the button and X/Y position of a drag-drop event in read-only fields set by the
 * constructor.
 */
using System;
using ZALRIVO.Common.Ui.Input;

namespace ZALRIVO.Common.Input
{
public class DragDropEventArgs : EventArgs
{
    public readonly ButtonId ButtonId;
    public readonly long X, Y;

    public DragDropEventArgs(ButtonId buttonId, long x, long y)
    {
        ButtonId = buttonId;
        X = x;
        Y = y;
    }
}
}
