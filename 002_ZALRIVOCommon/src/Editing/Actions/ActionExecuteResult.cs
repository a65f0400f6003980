/*
 * Obsolete outcome codes returned by the older action interfaces when executing.
 */
using System;

namespace ZALRIVO.Common.Editing.Actions
{
  [Obsolete]
  public enum ActionExecuteResult
  {
    Success,
    Error,
    Canceled
  }
}
