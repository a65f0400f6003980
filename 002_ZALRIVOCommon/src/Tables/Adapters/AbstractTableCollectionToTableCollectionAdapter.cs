/*
 * Relays the rows of an inner table collection into this adapter's handlers, so a subclass sees
 * one stream of added, modified, removed, reordered and re-keyed rows even when the inner
 * collection is swapped. The InternalCollection setter is the only place that hooks and unhooks
 * the inner collection's events. Before it unhooks the old collection it reports that collection's
 * rows as removed, and after it takes the new one it reports that collection's rows as added.
 * Disposing clears the property, so the same removal path runs at teardown.
 */
using System;

namespace ZALRIVO.Common.Tables.Adapters
{
  public abstract class AbstractTableCollectionToTableCollectionAdapter<TKey> : AbstractTableModelToTableCollectionAdapter<TKey>
  {
    #region Fields

    private ITableCollection<TKey> internalCollection;

    #endregion

    #region Methods

    /// <summary>
    /// Clearing the property first reports the old rows as removed and unhooks its events while
    /// this object is still intact, and only then runs base disposal.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      this.InternalCollection = null;
      base.Dispose(disposing);
    }

    protected abstract void OnInternalCollectionRowsAdded(object sender, TableModelNodeEventArgs<TKey> e);

    protected abstract void OnInternalCollectionRowsModified(object sender, TableModelNodeEventArgs<TKey> e);

    protected abstract void OnInternalCollectionRowsRemoved(object sender, TableModelNodesRemovedEventArgs<TKey> e);

    protected abstract void OnInternalCollectionRowsWillBeRemoved(object sender, TableModelNodeEventArgs<TKey> e);

    protected abstract void OnInternalCollectionRowsReordered(object sender, TableCollectionNodesReorderedEventArgs<TKey> e);

    protected abstract void OnInternalCollectionRowKeysChanged(object sender, TableModelNodeKeysChangedEventArgs<TKey> e);

    #endregion

    #region Properties

    public ITableCollection<TKey> InternalCollection
    {
      get { return internalCollection; }
      set
      {
        if (!ReferenceEquals(value, internalCollection))
        {
          if (internalCollection != null)
          {
            // The same args object, built from every node before unhooking, goes to both the
            // will-be-removed and the removed handlers. For an empty collection it stays null and
            // neither handler runs.
            TableModelNodesRemovedEventArgs<TKey> e = null;
            if (internalCollection.Count > 0)
            {
              e = new TableModelNodesRemovedEventArgs<TKey>(internalCollection.EnumerateAllNodesUnordered(), true);
              this.OnInternalCollectionRowsWillBeRemoved(internalCollection, e);
            }

            // Unhooking happens between the two notifications, so any events the old collection
            // raises after this point no longer reach this adapter.
            TableCollectionHelper<TKey>.UnregisterTableCollectionEvents(internalCollection, OnInternalCollectionRowsAdded, OnInternalCollectionRowsModified, OnInternalCollectionRowsWillBeRemoved, OnInternalCollectionRowsRemoved, OnInternalCollectionRowsReordered, OnInternalCollectionRowKeysChanged, OnInternalTreeBeginInternalModification, OnInternalTreeEndInternalModification);

            if (e != null)
              this.OnInternalCollectionRowsRemoved(internalCollection, e);
          }

          // The base model and the field are set in one step, so both always refer to the same
          // collection.
          this.InternalModel = internalCollection = value;

          if (internalCollection != null)
          {
            // Rows that are already in the new collection are announced through the same added
            // handler as later additions, so a subclass needs no separate path for the initial
            // contents.
            if (internalCollection.Count > 0)
              OnInternalCollectionRowsAdded(internalCollection, new TableModelNodeEventArgs<TKey>(((ITableModel<TKey>)internalCollection).EnumerateKeys()));

            TableCollectionHelper<TKey>.RegisterTableCollectionEvents(internalCollection, OnInternalCollectionRowsAdded, OnInternalCollectionRowsModified, OnInternalCollectionRowsWillBeRemoved, OnInternalCollectionRowsRemoved, OnInternalCollectionRowsReordered, OnInternalCollectionRowKeysChanged, OnInternalTreeBeginInternalModification, OnInternalTreeEndInternalModification);
          }
        }
      }
    }

    /// <summary>
    /// Left empty: attaching and detaching the model is done by the InternalCollection setter
    /// instead.
    /// </summary>
    protected override void OnInternalModelChanged(ITableModel<TKey> oldInternalModel, ITableModel<TKey> newInternalModel)
    {
    }

    /// <summary>
    /// Sealed pass-throughs: subclasses react through the OnInternalCollection handlers rather than
    /// by overriding these base model handlers.
    /// </summary>
    protected sealed override void InternalModelOnNodesAdded(object sender, TableModelNodeEventArgs<TKey> e)
    {
      base.InternalModelOnNodesAdded(sender, e);
    }

    protected sealed override void InternalModelOnNodesModified(object sender, TableModelNodeEventArgs<TKey> e)
    {
      base.InternalModelOnNodesModified(sender, e);
    }

    protected sealed override void InternalModelOnNodesWillBeRemoved(object sender, TableModelNodeEventArgs<TKey> e)
    {
      base.InternalModelOnNodesWillBeRemoved(sender, e);
    }

    protected sealed override void InternalModelOnNodesRemoved(object sender, TableModelNodesRemovedEventArgs<TKey> e)
    {
      base.InternalModelOnNodesRemoved(sender, e);
    }

    #endregion

    #region Eventhandler

    /// <summary>
    /// No-op hooks for the inner collection's begin and end modification events. Subclasses
    /// override them to bracket batches of changes.
    /// </summary>
    protected virtual void OnInternalTreeBeginInternalModification(object sender, EventArgs e)
    {
    }

    protected virtual void OnInternalTreeEndInternalModification(object sender, EventArgs e)
    {
    }

    #endregion
  }
}
