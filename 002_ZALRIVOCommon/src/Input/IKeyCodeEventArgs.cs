/*
 * Key event arguments that also carry a key code of a generic type.
 */
namespace ZALRIVO.Common.Input
{
  public interface IKeyCodeEventArgs<out TKeyCode> : IKeyEventArgs
  {
    TKeyCode KeyCode { get; }

  }
}
