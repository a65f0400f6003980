/*
 * Key event arguments exposing which modifier flags were active.
 */
namespace ZALRIVO.Common.Input
{
  public interface IKeyEventArgs
  {
    KeyEventFlags Flags { get; }

  }
}
