using System;
using System.Collections;
using System.Collections.Generic;

namespace ZALRIVO.Common.Tables
{
  /// <summary>
  /// A collection stores entries which are identified by their key.
  /// </summary>
  public interface ITableCollection : ITableModel, IEnumerable
  {
    /// <summary>
    /// Occurs when the collection is locked for internal modifications (write operations)
    /// and released.
    /// These events are not automatically accumulated, so you may receive them repeatedly.
    /// </summary>
    event EventHandler InternalModificationStarted;
    /// <summary>
    /// Paired with InternalModificationStarted around each internal write.
    /// </summary>
    event EventHandler InternalModificationFinished;

    /// <summary>
    /// Enumerates all rows in the tree, i.e. each node as an array of its values.
    /// </summary>
    IEnumerable<object[]> EnumerateRows();
  }
}
