using System;

namespace ZALRIVO.Common.Ui.Input
{
    /// <summary>
    /// A source of key events; the platform classes declare the events themselves.
    /// </summary>
    public interface IKeyInputHandler : IDisposable
    {
    }
}
