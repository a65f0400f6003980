/*
 * Base for tree adapters that wrap another ITableTree held in InternalTree and republish it as
 * their own tree. Changing InternalTree replays the old tree's nodes as removals and the new
 * tree's nodes as additions through the abstract handlers, bracketed by the Uninitialize,
 * Initialize and OnInternalTreeChanged hooks. Live events of the attached tree then flow to the
 * same handlers. Moves, reorders, suspension and modification brackets are instead turned into
 * this adapter's own events. Column metadata, NullKey, the unordered enumerations and read locking
 * are delegated to the inner tree.
 */
namespace ZALRIVO.Common.Tables.Adapters
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using Helpers;
  using Logging;

  public abstract class AbstractTableTreeToTableTreeAdapter<TKey> : AbstractTableModelToTableTreeAdapter<TKey>
  {
    protected abstract void OnInternalTreeNodesAdded( object sender, TableModelNodeEventArgs<TKey> e );
    protected abstract void OnInternalTreeNodesModified( object sender, TableModelNodeEventArgs<TKey> e );
    protected abstract void OnInternalTreeNodesRemoved( object sender, TableModelNodesRemovedEventArgs<TKey> e );
    protected abstract void OnInternalTreeNodesWillBeRemoved( object sender, TableModelNodeEventArgs<TKey> e );

    #region Public Properties

    public ITableTree<TKey> InternalTree
    {
      get
      {
        return internalTree;
      }

      set
      {
        if( value != internalTree )
        {
          if( internalTree != null )
          {
            // The arguments are built even for an empty tree, so any old tree always gets a
            // will-be-removed call, possibly with no nodes.
            var removeEventArgs = new TableModelNodesRemovedEventArgs<TKey>( internalTree.EnumerateAllNodesUnordered() );
            OnInternalTreeNodesWillBeRemoved( internalTree, removeEventArgs );
            internalTree.NodesAdded -= OnInternalTreeNodesAdded;
            internalTree.NodesModified -= OnInternalTreeNodesModified;
            internalTree.NodesRemoved -= OnInternalTreeNodesRemoved;
            internalTree.NodesWillBeRemoved -= OnInternalTreeNodesWillBeRemoved;
            internalTree.NodesReordered -= OnInternalTreeNodesReordered;
            internalTree.NodesMoved -= OnInternalTreeNodesMoved;
            internalTree.InternalModificationStarted -= OnInternalTreeBeginInternalModification;
            internalTree.InternalModificationFinished -= OnInternalTreeEndInternalModification;
            internalTree.WillBeDisposed -= InternalTreeOnWillBeDisposed;
            internalTree.EventsSuspended -= InternalTreeOnEventsSuspended;
            internalTree.EventsResumed -= InternalTreeOnEventsResumed;

            // Unlike will-be-removed, the removed handler runs only when the old tree has nodes,
            // and only after every handler is detached.
            if( internalTree.Count > 0 )
              OnInternalTreeNodesRemoved( internalTree, removeEventArgs );

            // Uninitialize comes after the removal replay, so subclass state tied to the old tree
            // still exists while its removal is handled.
            UninitializeForInternalTree( internalTree );
          }

          var oldInternalTree = internalTree;
          internalTree = value;

          if( internalTree != null )
          {
            // Initialize runs before the additions are replayed, so subclass setup for the new
            // tree is in place when the handler sees them.
            InitializeForInternalTree( internalTree );

            // Keys below the new tree's NullKey are gathered by TableTreeHelper and replayed as
            // one added notification, but only when the tree has nodes.
            if( internalTree.Count > 0 )
              OnInternalTreeNodesAdded( internalTree, new TableModelNodeEventArgs<TKey>( TableTreeHelper.EnumerateSubNodeKeysRecursiveRootToLeaves( internalTree, internalTree.NullKey ) ) );
            internalTree.NodesAdded += OnInternalTreeNodesAdded;
            internalTree.NodesModified += OnInternalTreeNodesModified;
            internalTree.NodesRemoved += OnInternalTreeNodesRemoved;
            internalTree.NodesWillBeRemoved += OnInternalTreeNodesWillBeRemoved;
            internalTree.NodesReordered += OnInternalTreeNodesReordered;
            internalTree.NodesMoved += OnInternalTreeNodesMoved;
            internalTree.InternalModificationStarted += OnInternalTreeBeginInternalModification;
            internalTree.InternalModificationFinished += OnInternalTreeEndInternalModification;
            internalTree.WillBeDisposed += InternalTreeOnWillBeDisposed;
            internalTree.EventsSuspended += InternalTreeOnEventsSuspended;
            internalTree.EventsResumed += InternalTreeOnEventsResumed;
          }

          // Called on every real change, including to or from null, with the old tree captured
          // before the assignment.
          OnInternalTreeChanged( oldInternalTree, internalTree );
        }
      }
    }

    #endregion

    /// <summary>
    /// Passed on as this adapter's suspended event without calling its own SuspendEvents, so this
    /// adapter's accumulator does not start accumulating because of it.
    /// </summary>
    private void InternalTreeOnEventsSuspended( object sender, EventArgs e )
    {
      EmitEventsSuspended();
    }

    private void InternalTreeOnEventsResumed( object sender, EventArgs e )
    {
      EmitEventsResumed();
    }

    #region Private Members

    private ITableTree<TKey> internalTree;



    #endregion

    #region Protected Members

    protected virtual void InitializeForInternalTree( ITableTree<TKey> newInternalTree )
    {
      // Do nothing
    }

    protected virtual void UninitializeForInternalTree( ITableTree<TKey> oldInternalTree )
    {
      // Do nothing
    }

    protected virtual void OnInternalTreeChanged( ITableTree<TKey> oldInternalTree, ITableTree<TKey> newInternalTree )
    {
      // Do nothing
    }

    private void InternalTreeOnWillBeDisposed( object sender, EventArgs eventArgs )
    {
      Logger.ProgrammingError("Unexpected disposal of {0}.InternalTree (of type {1})", GetType().Name, TypeHelpers.GetTypeName(InternalTree) );

      InternalTree = null;
    }

    /// <summary>
    /// Raises one reordered notification per parent in the arguments, each carrying that parent's
    /// new child order.
    /// </summary>
    protected virtual void OnInternalTreeNodesReordered( object sender, TableTreeNodesReorderedEventArgs<TKey> e )
    {
      foreach( var parentNodeKey in e.EnumerateParentNodeKeys() )
      {
        OnNodesReordered( parentNodeKey, e.GetEnumerableOrderedSubNodeKeys( parentNodeKey ) );
      }
    }

    /// <summary>
    /// Moves go through the base accumulator, unlike reorders, which are raised directly.
    /// </summary>
    protected virtual void OnInternalTreeNodesMoved( object sender, TableModelNodeEventArgs<TKey> e )
    {
      OnNodesMoved( e.EnumerateNodeKeys() );
    }

    protected virtual void OnInternalTreeBeginInternalModification( object sender, EventArgs e )
    {
      OnBeginInternalModification( sender, e );
    }

    protected virtual void OnInternalTreeEndInternalModification( object sender, EventArgs e )
    {
      OnEndInternalModification( sender, e );
    }

    /// <summary>
    /// Clearing InternalTree first replays the removal and unsubscribes while the accumulator still
    /// exists; base.Dispose then sets it to null.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      InternalTree = null;

      base.Dispose( disposing );
    }

    #endregion

    #region Public Methods

    public override TKey NullKey
    {
      get
      {
        // Read-locks around the fetch and falls back to default(TKey) when no tree is attached.
        // The finally block releases the lock on both paths.
        try
        {
          LockRead();

          var tree = InternalTree;
          if( tree != null )
            return tree.NullKey;
        }
        finally
        {
          UnlockRead();
        }

        return default( TKey );
      }
    }

    public override TableModelColumnDescriptor Columns
    {
      get
      {
        // The column members dereference InternalTree directly, so they throw
        // NullReferenceException when no tree is attached.
        return InternalTree.Columns;
      }
    }

    public override Type GetColumnType( uint columnIndex )
    {
      return InternalTree.GetColumnType( columnIndex );
    }

    public override uint ColumnCount
    {
      get
      {
        return InternalTree.ColumnCount;
      }
    }

    public override IEnumerable<Type> EnumerateColumnTypes()
    {
      return InternalTree.EnumerateColumnTypes();
    }

    #region All Nodes

    public override IEnumerable<TKey> EnumerateAllNodeKeysUnordered()
    {
      return InternalTree.EnumerateAllNodeKeysUnordered();
    }

    public override IEnumerable<KeyValuePair<TKey, object[]>> EnumerateAllNodesUnordered()
    {
      return InternalTree.EnumerateAllNodesUnordered();
    }

    #endregion

    #region Locking

    /// <summary>
    /// Forwarded to the inner tree only while one is attached; otherwise this does nothing.
    /// </summary>
    public override void LockRead()
    {
      if( InternalTree != null )
        InternalTree.LockRead();
    }

    public override void UnlockRead()
    {
      if( InternalTree != null )
        InternalTree.UnlockRead();
    }

    #endregion

    #endregion
  }
}
