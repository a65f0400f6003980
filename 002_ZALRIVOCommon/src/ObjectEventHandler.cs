/*
 * Callback receiving a single object of the given type.
 */
namespace ZALRIVO.Common
{
  public delegate void ObjectEventHandler<in T>(T theObject);
}
