using System;
using System.Collections;
using System.Collections.Generic;

namespace ZALRIVO.Common.Tables
{
  public interface ITableTree : ITableModel, IEnumerable
  {
    /// <summary>
    /// Occurs when the tree is locked for internal modifications (write operations)
    /// and released.
    /// These events are not automatically accumulated, so you may receive them repeatedly.
    /// </summary>
    event EventHandler InternalModificationStarted;
    /// <summary>
    /// Paired with InternalModificationStarted around each internal write.
    /// </summary>
    event EventHandler InternalModificationFinished;

    /// <summary>
    /// Enumerates all nodes in the tree, i.e. each node as an array of its values.
    /// </summary>
    IEnumerable<object[]> EnumerateNodes();

    /// <summary>
    /// Number of top-level nodes.
    /// </summary>
    uint ChildCount { get; }

    /// <summary>
    /// Acquires a recursive read lock on the tree.
    /// </summary>
    void LockRead();

    /// <summary>
    /// Releases a recursive read lock on the tree.
    /// </summary>
    void UnlockRead();
  }
}
