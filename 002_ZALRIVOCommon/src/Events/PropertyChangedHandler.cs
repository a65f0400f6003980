/*
 * Callback reporting a property identifier and its new value for a sender.
 */
namespace ZALRIVO.Common.Events
{
  public delegate void PropertyChangedHandler<in TSender, in TPropertyId, in TValue>(TSender sender, TPropertyId propertyId, TValue newValue);
}
