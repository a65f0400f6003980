/*
 * Extends reference handling with focusing a referenced object, returning a message through an out
 * parameter.
 */
namespace ZALRIVO.Common.Data.ObjectReferences
{
  public interface IObjectReferenceUiHandler<in TContext> : IObjectReferenceHandler<TContext>
  {
    bool Focus(TContext context, IObjectReference objectReference, out string message);
  }
}
