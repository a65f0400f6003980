/*
 * Callback reporting the objects added to and removed from a given container.
 */
using System.Collections.Generic;

namespace ZALRIVO.Common.Events
{
  public delegate void AddedRemovedContainerEventHandler<in TContainer, in TObject>(TContainer container, IEnumerable<TObject> addedObjects, IEnumerable<TObject> removedObjects);
}
