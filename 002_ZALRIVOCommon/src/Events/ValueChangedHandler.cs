/*
 * Callbacks reporting a new value for a sender, optionally with an address that locates the value.
 */
namespace ZALRIVO.Common.Events
{
  public delegate void ValueChangedHandler<in TSender, in TValue>(TSender sender, TValue newValue);

  public delegate void ValueChangedHandler<in TSender, in TAddress, in TValue>(TSender sender, TAddress address, TValue newValue);
}
