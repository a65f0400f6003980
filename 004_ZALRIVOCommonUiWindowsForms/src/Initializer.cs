/*
 * Performs one-time setup: the first Initialize call registers the command representation
 * handlers, and later calls do nothing.
 */
#region using
using ZALRIVO.Common.Ui.WindowsForms.Commands;
#endregion

namespace ZALRIVO.Common.Ui.WindowsForms
{
  public static class Initializer
  {
    private static bool initialized;

    public static void Initialize()
    {
      if(!initialized)
      {
        CommandRepresentationHandlers.Register();
        initialized = true;
      }
    }
  }
}
