/*
 * Base for adapters that mirror an ITableTree held in InternalTree. Swapping that tree replays its
 * contents as node events: the old tree's nodes are reported as about to be removed and then
 * removed, and the new tree's nodes as added. The four abstract handlers receive these replays as
 * well as the live events of the attached tree. Disposal of the adapter and disposal of the inner
 * tree both detach it the same way.
 */
namespace ZALRIVO.Common.Tables.Adapters
{
  using System;
  using Helpers;
  using Logging;
	
  public abstract class AbstractTableTreeToTableCollectionAdapter<TKey> : AbstractTableModelToTableCollectionAdapter<TKey>
  {
    protected abstract void OnInternalTreeNodesAdded( object sender, TableModelNodeEventArgs<TKey> e );
    protected abstract void OnInternalTreeNodesModified( object sender, TableModelNodeEventArgs<TKey> e );
    protected abstract void OnInternalTreeNodesRemoved( object sender, TableModelNodesRemovedEventArgs<TKey> e );
    protected abstract void OnInternalTreeNodesWillBeRemoved( object sender, TableModelNodeEventArgs<TKey> e );

    /// <summary>
    /// Detaching first replays the removal of the inner tree's nodes before the base class
    /// disposes.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      InternalTree = null;

      base.Dispose( disposing );
    }

    #region Private Members

    private ITableTree<TKey> internalTree;

    #endregion

    #region Public Properties

    public ITableTree<TKey> InternalTree
    {
      get
      {
        return internalTree;
      }

      set
      {
        // Assigning the current tree again does nothing, so no removals or additions are replayed.
        if( value != internalTree )
        {
          if( internalTree != null )
          {
            TableModelNodesRemovedEventArgs<TKey> removeEventArgs = null;
            // An empty old tree skips both removal notifications.
            if( internalTree.Count > 0 )
            {
              removeEventArgs = new TableModelNodesRemovedEventArgs<TKey>( internalTree.EnumerateAllNodesUnordered() );
              OnInternalTreeNodesWillBeRemoved( this, removeEventArgs );
            }
            internalTree.NodesAdded -= OnInternalTreeNodesAdded;
            internalTree.NodesModified -= OnInternalTreeNodesModified;
            internalTree.NodesRemoved -= OnInternalTreeNodesRemoved;
            internalTree.NodesWillBeRemoved -= OnInternalTreeNodesWillBeRemoved;
            internalTree.InternalModificationStarted -= OnInternalTreeBeginInternalModification;
            internalTree.InternalModificationFinished -= OnInternalTreeEndInternalModification;
            internalTree.WillBeDisposed -= InternalTreeOnWillBeDisposed;

            // The removed notification reuses the same arguments and runs after unsubscribing,
            // with the old tree as sender. The will-be-removed call above passes this adapter as
            // sender instead.
            if( removeEventArgs != null )
              OnInternalTreeNodesRemoved( internalTree, removeEventArgs );
          }

          internalTree = value;

          if( internalTree != null )
          {
            // All of the new tree's existing nodes, nested ones included, are reported as added
            // before subscribing, so the mirror starts full, matching the nodes reported on removal.
            OnInternalTreeNodesAdded( internalTree, new TableModelNodeEventArgs<TKey>( internalTree.EnumerateKeysRecursiveRootToLeaves() ) );
            internalTree.NodesAdded += OnInternalTreeNodesAdded;
            internalTree.NodesModified += OnInternalTreeNodesModified;
            internalTree.NodesRemoved += OnInternalTreeNodesRemoved;
            internalTree.NodesWillBeRemoved += OnInternalTreeNodesWillBeRemoved;
            internalTree.InternalModificationStarted += OnInternalTreeBeginInternalModification;
            internalTree.InternalModificationFinished += OnInternalTreeEndInternalModification;
            internalTree.WillBeDisposed += InternalTreeOnWillBeDisposed;
          }
        }
      }
    }

    /// <summary>
    /// Logged as a programming error. Setting InternalTree to null then replays the removal and
    /// unsubscribes, so no handler stays attached to the disposed tree.
    /// </summary>
    private void InternalTreeOnWillBeDisposed( object sender, EventArgs eventArgs )
    {
      Logger.ProgrammingError("Unexpected disposal of {0}.InternalTree (of type {1})", GetType().Name, TypeHelpers.GetTypeName(InternalTree) );

      InternalTree = null;
    }

    protected virtual void OnInternalTreeBeginInternalModification( object sender, EventArgs e )
    {
      // Do nothing
    }

    protected virtual void OnInternalTreeEndInternalModification( object sender, EventArgs e )
    {
      // Do nothing
    }

    #endregion
  }
}
