/*
 * Collects node add, modify and remove notifications for a table model, either raising them right
 * away or, while the base class Depth is above zero, folding them into pending key sets that
 * EmitEvents raises later as one batch per kind. Apart from the started notice, nothing is
 * recorded or raised while IgnoreDepth is nonzero. Within a batch, opposite notifications for one
 * key cancel: an add followed by a remove, or a remove followed by an add, leaves no trace of that
 * key, and a modify is dropped for keys already added or later removed.
 * Internal-modification-finished notices are counted the same way and replayed at emit time.
 */
using System.Collections.Generic;
using System;
using ZALRIVO.Common.Events;
using ZALRIVO.Common.Helpers;
using System.Linq;

namespace ZALRIVO.Common.Tables
{
  public class TableModelNodeEventAccumulator<TKey, TNodeData> : AbstractEventAccumulator
  {
    public delegate void RemovedHandler(IEnumerable<TKey> removeNodeKeys, IEnumerable<TNodeData> removedNodeValues);

    public event EventHandler<TableModelNodeEventArgs<TKey>> Added;
    public event EventHandler<TableModelNodeEventArgs<TKey>> Modified;
    public event EventHandler<TableModelNodesRemovedEventArgs<TKey, TNodeData>> Removed;
    public event EventHandler                                                 InternalModificationStarted;
    public event EventHandler                                                 InternalModificationFinished;

    public bool HasAddedListeners    { get { return Added    != null; } }
    public bool HasRemovedListeners  { get { return Removed  != null; } }
    public bool HasModifiedListeners { get { return Modified != null; } }

    private HashSet<TKey>                 added;
    private HashSet<TKey>                 modified;
    /// <summary>
    /// Keys removed in the current batch with the data passed for them, kept so Removed handlers
    /// and TryGetRemovedNodeValues can still see removed node data.
    /// </summary>
    private Dictionary<TKey, TNodeData>   removed;
    /// <summary>
    /// Number of finished notices held back while Depth was above zero; EmitEvents raises
    /// InternalModificationFinished that many times.
    /// </summary>
    private uint                          internalModificationFinishedCount;

    private void EmitAddedInternal(IEnumerable<TKey> addedNodeKeys)
    {
      var handler = Added;
      if (handler != null)
        handler.Invoke(Sender, new TableModelNodeEventArgs<TKey>(addedNodeKeys));
    }

    private void EmitModifiedInternal(IEnumerable<TKey> modifiedNodeKeys)
    {
      var handler = Modified;
      if (handler != null)
        handler.Invoke(Sender, new TableModelNodeEventArgs<TKey>(modifiedNodeKeys));
    }

    private void EmitRemovedInternal(IEnumerable<TKey> removedNodeKeys, IEnumerable<TNodeData> removedNodeValues)
    {
      var handler = Removed;
      if (handler != null)
        handler.Invoke(Sender, new TableModelNodesRemovedEventArgs<TKey, TNodeData>(removedNodeKeys, removedNodeValues));
    }

    private void EmitInternalModificationStarted(object sender)
    {
      var handler = InternalModificationStarted;
      if (handler != null)
        handler.Invoke(sender, EventArgs.Empty);
    }

    private void EmitInternalModificationFinished(object sender)
    {
      var handler = InternalModificationFinished;
      if (handler != null)
        handler.Invoke(sender, EventArgs.Empty);
    }

    public TableModelNodeEventAccumulator(object sender, IEqualityComparer<TKey> nodeKeyEqualityComparer = null)
      : base(sender)
    {
      // All three pending collections share one comparer, so a key matched in one is matched the
      // same way in the others.
      nodeKeyEqualityComparer = nodeKeyEqualityComparer ?? EqualityComparer<TKey>.Default;
      added   = new HashSet<TKey>(nodeKeyEqualityComparer);
      modified = new HashSet<TKey>(nodeKeyEqualityComparer);
      removed = new Dictionary<TKey, TNodeData>(nodeKeyEqualityComparer);
    }

    public void OnAdded(TKey nodeKey)
    {
      if (IgnoreDepth == 0)
      {
        if (Depth > 0)
        {
          // A key removed earlier in the batch and now added again cancels out: it leaves removed
          // and is not put into added, so neither event mentions it.
          if (!removed.Remove(nodeKey))
            added.Add(nodeKey);
        }
        else
          EmitAddedInternal(EnumeratorHelper.Enumerate(nodeKey));
      }
    }
    public void OnAdded(IEnumerable<TKey> nodeKeys)
    {
      if (IgnoreDepth == 0)
      {
        if (Depth > 0)
        {
          // With nothing pending removal, keys go straight into added without a lookup in removed.
          if (removed.Count > 0)
          {
            foreach (var nodeKey in nodeKeys)
              if (!removed.Remove(nodeKey))
                added.Add(nodeKey);
          }
          else
          {
            foreach (var nodeKey in nodeKeys)
              added.Add(nodeKey);
          }
        }
        else
          EmitAddedInternal(nodeKeys);
      }
    }

    public virtual void OnRemoved(TKey nodeKey, TNodeData nodeValues)
    {
      if (IgnoreDepth == 0)
      {
        if (Depth > 0)
        {
          // Removing a key added in this batch just drops it from added. Otherwise any pending
          // modify is discarded and the data is kept; a key already in removed makes
          // Dictionary.Add throw.
          if (!added.Remove(nodeKey))
          {
            modified.Remove(nodeKey);
            removed.Add(nodeKey, nodeValues);
          }
        }
        else
          EmitRemovedInternal(EnumeratorHelper.Enumerate(nodeKey), new[] { nodeValues });
      }
    }
    public virtual void OnRemoved(IEnumerable<TKey> nodeKeys, IEnumerable<TNodeData> nodeValues)
    {
      if (IgnoreDepth == 0)
      {
        if (Depth > 0)
        {
          // Same rules as the single-key overload; the added check is skipped when added is empty.
          if(added.Count > 0)
          {
            foreach(var tuple in EnumeratorHelper.EnumerateTuples(nodeKeys, nodeValues))
            {
              var key = tuple.Item1;
              if (!added.Remove(key))
              {
                modified.Remove(key);
                removed.Add(key, tuple.Item2);
              }
            }
          }
          else
          {
            foreach (var tuple in EnumeratorHelper.EnumerateTuples(nodeKeys, nodeValues))
            {
              modified.Remove(tuple.Item1);
              removed.Add(tuple.Item1, tuple.Item2);
            }
          }
        }
        else
          EmitRemovedInternal(nodeKeys, nodeValues);
      }
    }

    public void OnModified(TKey nodeKey)
    {
      if (IgnoreDepth == 0)
      {
        if (Depth > 0)
        {
          // Keys already added in this batch are reported only as added, so a modify on them is
          // not recorded.
          if (!added.Contains(nodeKey) && !modified.Contains(nodeKey))
            modified.Add(nodeKey);
        }
        else
          EmitModifiedInternal(EnumeratorHelper.Enumerate(nodeKey));
      }
    }
    public void OnModified(IEnumerable<TKey> nodeKeys)
    {
      if (IgnoreDepth == 0)
      {
        if (Depth > 0)
        {
          if (added.Count > 0)
          {
            foreach (var nodeKey in nodeKeys)
            {
              if (!added.Contains(nodeKey) && !modified.Contains(nodeKey))
                modified.Add(nodeKey);
            }
          }
          else
          {
            foreach (var nodeKey in nodeKeys)
            {
              if (!modified.Contains(nodeKey))
                modified.Add(nodeKey);
            }
          }
        }
        else
          EmitModifiedInternal(nodeKeys);
      }
    }

    /// <summary>
    /// Raised at once, unlike the finished notice, with no check of IgnoreDepth or Depth.
    /// </summary>
    public void OnInternalModificationStarted()
    {
      EmitInternalModificationStarted(this);
    }
    public void OnInternalModificationFinished()
    {
      if (IgnoreDepth == 0)
      {
        if (Depth > 0)
          ++internalModificationFinishedCount;
        else
          EmitInternalModificationFinished(this);
      }
    }

    /// <summary>
    /// Looks only at the current batch; after EmitEvents or ClearEvents the dictionary is empty and
    /// this returns false.
    /// </summary>
    public bool TryGetRemovedNodeValues(TKey nodeKey, out TNodeData nodeValues)
    {
      return removed.TryGetValue(nodeKey, out nodeValues);
    }

    protected override void EmitEvents()
    {
      // Fresh collections with the same comparers are swapped in before any handler runs, so
      // notifications made from inside a handler start a new batch instead of changing the sets
      // being reported.
      var removedNodes = removed;
      removed = new Dictionary<TKey, TNodeData>(removedNodes.Comparer);
      var addedNodes = added;
      added = new HashSet<TKey>(addedNodes.Comparer);
      var modifiedNodes = modified;
      modified = new HashSet<TKey>(modifiedNodes.Comparer);

      // Order is removed, then added, then modified, then finished; each kind is raised once, and
      // only when its set is not empty.
      var removeHandler = Removed;
      if (removeHandler != null && removedNodes.Count > 0)
        removeHandler.Invoke(Sender, new TableModelNodesRemovedEventArgs<TKey, TNodeData>(removedNodes.Keys, removedNodes.Values));

      var addHandler = Added;
      if (addHandler != null && addedNodes.Count > 0)
        addHandler.Invoke(Sender, new TableModelNodeEventArgs<TKey>(addedNodes));

      var modifyHandler = Modified;
      if (modifyHandler != null && modifiedNodes.Count > 0)
        modifyHandler.Invoke(Sender, new TableModelNodeEventArgs<TKey>(modifiedNodes));

      var internalModificationFinishedHandler = InternalModificationFinished;
      var finishedCount = internalModificationFinishedCount;
      internalModificationFinishedCount = 0;
      if (internalModificationFinishedHandler != null)
      {
        // The count is taken and reset before the finished handlers run.
        for (int i = 0; i < finishedCount; ++i)
          internalModificationFinishedHandler(this, EventArgs.Empty);
      }
    }

    /// <summary>
    /// Drops everything pending without raising any event.
    /// </summary>
    public override void ClearEvents()
    {
      added.Clear();
      modified.Clear();
      removed.Clear();
      internalModificationFinishedCount = 0;
    }
  }
}
