/*
 * A disposable that announces its disposal through an event.
 */
using System;

namespace ZALRIVO.Common
{
  public interface IExtendedDisposable : IDisposable
  {
    event EventHandler WillBeDisposed;
  }
}
