/*
 * Callback reporting the address of a value removed from a sender.
 */
namespace ZALRIVO.Common.Events
{
  public delegate void ValueRemovedHandler<in TSender, in TAddress>(TSender sender, TAddress address);
}
