/*
 * Obsolete non-generic base for older actions, exposing state and revertibility.
 */
using System;

namespace ZALRIVO.Common.Editing.Actions
{
  [Obsolete]
  public interface IAction2
  {
    ActionState State { get; }
    bool IsRevertable { get; }
  }
}
