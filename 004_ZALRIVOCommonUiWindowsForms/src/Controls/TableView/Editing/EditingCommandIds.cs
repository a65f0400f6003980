/*
 * Static class of command-ID string constants, with None as its only member.
 */
using System;

namespace ZALRIVO.Common.Ui.WindowsForms.Controls.TableView.Editing
{
  public static class EditingCommandIds
  {
    public const String None = "none";
  }
}
