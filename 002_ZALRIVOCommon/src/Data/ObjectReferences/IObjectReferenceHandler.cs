/*
 * Gets a display name for an object reference within a context; the older overload without a field
 * name is marked obsolete.
 */
using System;

namespace ZALRIVO.Common.Data.ObjectReferences
{
  public interface IObjectReferenceHandler<in TContext>
  {
    [Obsolete("Use GetDisplayName() with additional 'fieldName' parameter")]
    string GetDisplayName(TContext context, IObjectReference reference);
    string GetDisplayName(TContext context, string fieldName, IObjectReference reference);
  }
}
