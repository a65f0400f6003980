/*
 * Obsolete base manager offering undo and redo along with their availability flags.
 */
using System;

namespace ZALRIVO.Common.Editing.Actions
{
  [Obsolete]
  public interface IActionManager2 : IDisposable
  {
    bool CanUndo { get; }
    bool CanRedo { get; }

    void Undo();
    void Redo();
  }
}
