/*
 * Extends the standard disposal contract with a disposed flag and a notification event.
 */
using System;

namespace SharedLibrary.Tool
{
    /// <summary>
    /// Inside SharedLibrary.Tool the bare name IDisposable means this interface, so the base must
    /// be written as System.IDisposable.
    /// </summary>
    public interface IDisposable : System.IDisposable
    {
        bool IsDisposed { get; }

        event PropertyChangedEventHandler OnDisposed;
    }
}
