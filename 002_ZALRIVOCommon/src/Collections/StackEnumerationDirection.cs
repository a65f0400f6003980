/*
 * Names the two orders in which a stack's items can be enumerated.
 */
namespace ZALRIVO.Common.Collections
{
  public enum StackEnumerationDirection
  {
    TopToBottom = 0,
    BottomToTop = 1
  }
}
