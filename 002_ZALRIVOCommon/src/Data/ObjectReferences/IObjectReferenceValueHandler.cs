/*
 * Extends reference handling with creating an action that assigns a new value to a referenced
 * object.
 */
using ZALRIVO.Common.Editing.Actions;

namespace ZALRIVO.Common.Data.ObjectReferences
{
  public interface IObjectReferenceValueHandler<in TContext> : IObjectReferenceHandler<TContext>
  {
    IAction CreateSetValueAction(TContext context, IObjectReference objectReference, object newValue);
  }
}
