/*
 * Holds the starting value and multiplier named for hash code computation.
 */
namespace ZALRIVO.Common
{
  public static class Constants
  {
    public const int HashCodeSeed = 13;
    public const int HashCodeFactor = 7;
  }
}
