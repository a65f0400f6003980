/*
 * Callback receiving an object's previous instance and its replacement.
 */
namespace ZALRIVO.Common.Events
{
  public delegate void ObjectChangedHandler<in TObject>(TObject oldObject, TObject newObject);
}
