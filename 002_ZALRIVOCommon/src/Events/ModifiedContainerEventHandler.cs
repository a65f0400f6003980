/*
 * Callback reporting a set of modified objects within a container.
 */
using System.Collections.Generic;

namespace ZALRIVO.Common.Events
{
  public delegate void ModifiedContainerEventHandler<in TContainer, in TObject>(TContainer container, IEnumerable<TObject> objects);
}
