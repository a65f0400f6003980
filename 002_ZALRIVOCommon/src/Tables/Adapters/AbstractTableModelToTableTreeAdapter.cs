/*
 * Base for tree-shaped table models that route change notifications through a
 * TableTreeNodeEventAccumulator. Subclasses report added, modified, moved and removed nodes
 * through the protected On* methods, which feed the accumulator while holding a lock on it. The
 * accumulator's own events are then re-raised as this object's public events, with this object as
 * sender. Will-be-removed and reorder notifications, and every Emit* method, raise the public
 * events directly and bypass the accumulator. Dispose detaches from the accumulator and clears it.
 */
namespace ZALRIVO.Common.Tables.Adapters
{
  using System;
  using System.Collections;
  using System.Collections.Generic;

  public abstract class AbstractTableModelToTableTreeAdapter<TKey> : AbstractExtendedDisposable, ITableTree<TKey>
  {
    #region Public Properties

    public TableModelUpdateInfo UpdateInfo { get; private set; }

    public TableTreeNodeEventAccumulator<TKey> EventAccumulator { get; private set; }

    #endregion

    #region Public & Protected Events

    public event EventHandler<TableModelNodeEventArgs<TKey>> NodesAdded;
    public event EventHandler<TableModelNodeEventArgs<TKey>> NodesModified;
    public event EventHandler<TableModelNodeEventArgs<TKey>> NodesWillBeRemoved;
    public event EventHandler<TableModelNodesRemovedEventArgs<TKey>> NodesRemoved;
    public event EventHandler<TableModelNodeEventArgs<TKey>> NodesMoved;

    public event EventHandler EventsSuspended;
    public event EventHandler EventsResumed;

    protected void EmitEventsSuspended()
    {
      EventHandler localEvent = EventsSuspended;
      if( localEvent != null )
        localEvent( this, EventArgs.Empty );
    }

    protected void EmitEventsResumed()
    {
      EventHandler localEvent = EventsResumed;
      if( localEvent != null )
        localEvent( this, EventArgs.Empty );
    }

    #endregion

    #region Public Methods

    public abstract ITableModelKeyGenerator<TKey> KeyGenerator { get; }
    public abstract TableModelColumnDescriptor Columns { get; }
    public abstract IEnumerable<Type> EnumerateColumnTypes();
    public abstract Type GetColumnType( uint columnIndex );
    public abstract uint ColumnCount { get; }

    /// <summary>
    /// Top-level keys are listed as the children of NullKey.
    /// </summary>
    public IEnumerable<TKey> EnumerateKeys()
    {
      return EnumerateKeys( NullKey );
    }

    public abstract uint Count { get; }
    public abstract IEnumerable<object> EnumerateValues( uint columnIndex );
    public abstract IEnumerable<T> EnumerateValues<T>( uint columnIndex );

    public abstract TKey NullKey { get; }

    public abstract IEnumerable<object[]> EnumerateNodes();

    public event EventHandler InternalModificationStarted;
    public event EventHandler InternalModificationFinished;

    public event EventHandler<TableTreeNodesReorderedEventArgs<TKey>> NodesReordered;

    public abstract uint ChildCount { get; }

    /// <summary>
    /// BeginAccumulation runs under the accumulator lock. EventsSuspended is raised only when it
    /// returns true, and only after the lock is released.
    /// </summary>
    public void SuspendEvents()
    {
      bool suspendingEvents;
      // After Dispose, EventAccumulator is null and lock throws ArgumentNullException, so
      // suspension only works before disposal.
      lock( EventAccumulator )
      {
        suspendingEvents = EventAccumulator.BeginAccumulation();
      }

      if( suspendingEvents )
        EmitEventsSuspended();
    }

    /// <summary>
    /// Mirrors SuspendEvents: EventsResumed is raised outside the lock, and only when
    /// EndAccumulation returns true.
    /// </summary>
    public void ResumeEvents()
    {
      bool resumingEvents;
      lock( EventAccumulator )
      {
        resumingEvents = EventAccumulator.EndAccumulation();
      }

      if( resumingEvents )
        EmitEventsResumed();
    }

    public abstract void LockRead();
    public abstract void UnlockRead();

    public abstract IEnumerable<TKey> EnumerateKeys( TKey parentNodeKey );
    public abstract IEnumerable<TKey> EnumerateKeys( TKey parentNodeKey, bool reverse );

    public abstract IEnumerable<object> EnumerateValues( TKey parentNodeKey, uint columnIndex );
    public abstract IEnumerable<object[]> EnumerateNodes( TKey parentNodeKey );

    public abstract uint GetChildCount( TKey parentNodeKey );
    public abstract int GetChildIndex( TKey parentNodeKey, TKey nodeKey );
    /// <summary>
    /// Gives the index among the top-level nodes by using NullKey as the parent.
    /// </summary>
    public int GetChildIndex( TKey nodeKey )
    {
      return GetChildIndex( NullKey, nodeKey );
    }
    public abstract int GetChildIndex( TKey nodeKey, out TKey parentNodeKey );
    public abstract TKey GetParentKey( TKey nodeKey );
    public abstract bool TryGetParentKey( TKey nodeKey, out TKey parentKey );
    public abstract bool TryGetNextKey( TKey referenceKey, Func<TKey, bool> enterNodeFunc, out TKey nextKey );
    public abstract bool TryGetPreviousKey( TKey referenceKey, Func<TKey, bool> enterNodeFunc, out TKey previousKey );
    public abstract bool ContainsKey( TKey nodeKey );
    public abstract int GetNodeIndex( TKey nodeKey );

    public abstract bool TryGetValue<TValue>( TKey nodeKey, uint columnIndex, out TValue value );
    public abstract bool TryGetValue( TKey nodeKey, uint columnIndex, out object value );
    public abstract bool TryGetValues( TKey nodeKey, out object[] values );
    public abstract object GetValue( TKey nodeKey, uint columnIndex );
    public abstract object[] GetValues( TKey nodeKey );

    public abstract bool GetNodeKeyAtIndex( uint index, out TKey nodeKey );
    public abstract bool TryGetNodeKeyAtIndex( TKey parentNodeKey, uint index, out TKey nodeKey );
    public abstract bool GetNodeKey( object value, uint columnIndex, out TKey nodeKey );
    public abstract bool GetNodeKey( ICollectionPath path, out TKey nodeKey );

    public abstract bool IsFirstNode( TKey nodeKey );
    public abstract bool IsLastNode( TKey nodeKey );

    public abstract bool TryGetNextKey( TKey referenceKey, out TKey nextKey );
    public abstract bool TryGetPreviousKey( TKey referenceKey, out TKey previousKey );

    public abstract ICollectionPath GetNodePath( TKey nodeKey );

    public abstract IEnumerable<TKey> EnumerateAllNodeKeysUnordered();
    public abstract IEnumerable<KeyValuePair<TKey, object[]>> EnumerateAllNodesUnordered();

    public abstract int GetNodeDepth( TKey nodeKey );

    public abstract bool CanMoveNodes( IEnumerable<TKey> nodeKeys );
    public abstract bool CanMoveNodes( IEnumerable<TKey> nodeKeys, TKey referenceNodeKey, RelativeTreePosition relativePosition );

    public abstract IEnumerator GetEnumerator();

    #endregion

    #region Protected Constructors

    protected AbstractTableModelToTableTreeAdapter()
    {
      UpdateInfo = new TableModelUpdateInfo();

      // The accumulator is given this object. Its four events feed NodesAdded, NodesModified,
      // NodesRemoved and NodesMoved through the handlers below, alongside the Emit* methods that
      // raise those events directly.
      EventAccumulator = new TableTreeNodeEventAccumulator<TKey>( this, null );
      EventAccumulator.Added += EventAccumulatorOnAdded;
      EventAccumulator.Modified += EventAccumulatorOnModified;
      EventAccumulator.Removed += EventAccumulatorOnRemoved;
      EventAccumulator.Moved += EventAccumulatorOnMoved;
    }

    private void EventAccumulatorOnAdded( object sender, TableModelNodeEventArgs<TKey> e )
    {
      EventHandler<TableModelNodeEventArgs<TKey>> localEvent = NodesAdded;
      if( localEvent != null )
        localEvent( this, e );
    }

    private void EventAccumulatorOnModified( object sender, TableModelNodeEventArgs<TKey> e )
    {
      EventHandler<TableModelNodeEventArgs<TKey>> localEvent = NodesModified;
      if( localEvent != null )
        localEvent( this, e );
    }

    /// <summary>
    /// Rebuilds the accumulator's key-and-values removal arguments into the single-type-argument
    /// form that NodesRemoved publishes, passing on both enumerations.
    /// </summary>
    private void EventAccumulatorOnRemoved( object sender, TableModelNodesRemovedEventArgs<TKey, object[]> e )
    {
      EventHandler<TableModelNodesRemovedEventArgs<TKey>> localEvent = NodesRemoved;
      if( localEvent != null )
        localEvent( this, new TableModelNodesRemovedEventArgs<TKey>( e.EnumerateNodeKeys(), e.EnumerateValues() ) );
    }

    private void EventAccumulatorOnMoved( object sender, TableModelNodeEventArgs<TKey> e )
    {
      EventHandler<TableModelNodeEventArgs<TKey>> localEvent = NodesMoved;
      if( localEvent != null )
        localEvent(this, e);
    }

    /// <summary>
    /// Calls into the accumulator are serialized by locking on the accumulator instance itself. The
    /// public NodesAdded event comes from the accumulator's Added handler, not from this method.
    /// </summary>
    protected void OnNodesAdded( IEnumerable<TKey> nodeKeys )
    {
      lock( EventAccumulator )
      {
        EventAccumulator.OnAdded( nodeKeys );
      }
    }

    protected void OnNodesModified( IEnumerable<TKey> nodeKeys )
    {
      lock( EventAccumulator )
      {
        EventAccumulator.OnModified( nodeKeys );
      }
    }

    protected void OnNodesMoved( IEnumerable<TKey> nodeKeys )
    {
      lock (EventAccumulator)
      {
        EventAccumulator.OnMoved( nodeKeys );
      }
    }

    /// <summary>
    /// Raised directly rather than through the accumulator, unlike OnNodesRemoved.
    /// </summary>
    protected void OnNodesWillBeRemoved( IEnumerable<TKey> rowKeys )
    {
      EventHandler<TableModelNodeEventArgs<TKey>> localEvent = NodesWillBeRemoved;
      if( localEvent != null )
        localEvent( this, new TableModelNodeEventArgs<TKey>( rowKeys ) );
    }

    protected void OnNodesRemoved( IEnumerable<TKey> nodeKeys, IEnumerable<object[]> nodeValues )
    {
      lock( EventAccumulator )
      {
        EventAccumulator.OnRemoved( nodeKeys, nodeValues );
      }
    }


    /// <summary>
    /// Reorder notifications also bypass the accumulator, as do all the Emit* methods below.
    /// </summary>
    protected void OnNodesReordered( TKey parentNodeKey, IEnumerable<TKey> newOrder )
    {
      EventHandler<TableTreeNodesReorderedEventArgs<TKey>> localEvent = NodesReordered;
      if( localEvent != null )
        localEvent( this, new TableTreeNodesReorderedEventArgs<TKey>( parentNodeKey, newOrder ) );
    }

    /// <summary>
    /// Public, unlike the other Emit methods, so outside code can raise NodesModified directly
    /// without the accumulator.
    /// </summary>
    public void EmitNodesModified( IEnumerable<TKey> nodeKeys )
    {
      EventHandler<TableModelNodeEventArgs<TKey>> localEvent = NodesModified;
      if( localEvent != null )
        localEvent( this, new TableModelNodeEventArgs<TKey>( nodeKeys ) );
    }

    /// <summary>
    /// The sender argument is ignored; listeners always receive this object as sender.
    /// </summary>
    protected virtual void OnBeginInternalModification( object sender, EventArgs e )
    {
      EventHandler localEvent = InternalModificationStarted;
      if( localEvent != null )
        localEvent( this, e );
    }

    protected virtual void OnEndInternalModification( object sender, EventArgs e )
    {
      EventHandler localEvent = InternalModificationFinished;
      if( localEvent != null )
        localEvent( this, e );
    }

    protected void EmitNodesAdded( IEnumerable<TKey> nodeKeys )
    {
      EventHandler<TableModelNodeEventArgs<TKey>> localEvent = NodesAdded;
      if( localEvent != null )
        localEvent( this, new TableModelNodeEventArgs<TKey>( nodeKeys ) );
    }

    protected void EmitNodesMoved( IEnumerable<TKey> nodeKeys )
    {
      EventHandler<TableModelNodeEventArgs<TKey>> localEvent = NodesMoved;
      if( localEvent != null )
        localEvent( this, new TableModelNodeEventArgs<TKey>( nodeKeys ) );
    }

    protected void EmitNodesRemoved( IEnumerable<TKey> nodeKeys, IEnumerable<object[]> nodeValues )
    {
      EventHandler<TableModelNodesRemovedEventArgs<TKey>> localEvent = NodesRemoved;
      if( localEvent != null )
        localEvent( this, new TableModelNodesRemovedEventArgs<TKey>( nodeKeys, nodeValues ) );
    }

    protected void EmitNodesWillBeRemoved( IEnumerable<TKey> nodeKeys )
    {
      EventHandler<TableModelNodeEventArgs<TKey>> localEvent = NodesWillBeRemoved;
      if( localEvent != null )
        localEvent( this, new TableModelNodeEventArgs<TKey>( nodeKeys ) );
    }

    protected void EmitNodesReordered( TKey parentNodeKey, IEnumerable<TKey> nodeKeys )
    {
      EventHandler<TableTreeNodesReorderedEventArgs<TKey>> localEvent = NodesReordered;
      if( localEvent != null )
        localEvent( this, new TableTreeNodesReorderedEventArgs<TKey>( parentNodeKey, nodeKeys ) );
    }

    #endregion

    #region Protected Methods

    /// <summary>
    /// Unsubscribes the four forwarding handlers and drops the accumulator. Afterwards the On*
    /// methods, SuspendEvents and ResumeEvents throw because they lock on a null reference.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      if( EventAccumulator != null )
      {
        EventAccumulator.Added -= EventAccumulatorOnAdded;
        EventAccumulator.Modified -= EventAccumulatorOnModified;
        EventAccumulator.Removed -= EventAccumulatorOnRemoved;
        EventAccumulator.Moved -= EventAccumulatorOnMoved;

        EventAccumulator = null;
      }
    }

    #endregion
  }
}
