/*
 * Callback reporting added and removed objects without naming their container.
 */
using System.Collections.Generic;

namespace ZALRIVO.Common.Events
{
  public delegate void AddedRemovedEventHandler<in TObject>(IEnumerable<TObject> addedObjects, IEnumerable<TObject> removedObjects);
}
