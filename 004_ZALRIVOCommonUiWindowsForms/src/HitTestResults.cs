/*
 * Holds the HT_TRANSPARENT hit-test result value, -1, as a shared static field.
 */
namespace ZALRIVO.Common.Ui.WindowsForms
{
  public static class HitTestResults
  {
    public static readonly int HT_TRANSPARENT = -1;
  }
}
