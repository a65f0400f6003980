using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZALRIVO.Common.Helpers;

namespace ZALRIVO.Common.Tables
{
	/// <summary>
	/// Represents a table with a tree view data instance.
	/// </summary>
	/// <remarks>
	/// <para>This table is safe for multi-threaded reading from the outside. Reading
	/// threads can safely synchronize reading operations with the <see cref="LockRead"/>
	/// and <see cref="UnlockRead"/> methods to not interfere with internal updates.</para>
	/// <para>Note that the iteration methods like <see cref="EnumerateKeys(TKey)" />
	/// and <see cref="EnumerateChildNodeKeys" /> lock the reading internally and then automatically
	/// unlock the reading again after enumeration has finished. This only locks this enumeration,
	/// not others that might be running at the same time.
	/// <b>There is no way to end the internal reading lock that the iteration methods use internally.
	/// Restrict the use of those iteration methods to reading threads.</b> This situation can result
	/// in a deadlock, for example when the reading thread waits for a 2nd reading thread to finish
	/// enumeration, while this 2nd reading thread waits to gain a write-lock for the tree. As the
	/// first reading thread is doing that, the reading lock at the 2nd thread that it uses to
	/// iterate keys is not accessible and the 2nd thread will never leave the iteration, causing
	/// a deadlock.
	/// </para></remarks>
	public abstract class AbstractTableTree<TKey, TNodeData> :
		AbstractExtendedDisposable,
		ITableTree<TKey>,
		ITableModel<TKey>,
		ITableModel,
		ITableTree,
		IEnumerable
	{
		#region Private Node Classes

		/// <summary>
		/// Represents the basic entry of a row, which is a node of a tree.
		/// Note that the class has no key assigned, as its key has to be unique in a tree context.
		/// Therefore the key is handled somewhere externally and is associated to a node there, not
		/// within the nodes itself necessarily.
		/// </summary>
		[System.Diagnostics.DebuggerDisplay("Parent: {ParentNodeKey}; {children.Count} Children")]
		protected class Node
		{
			/// <summary>
			/// The keys of the child nodes attached to this node.
			/// </summary>
			private List<TKey> children;

			/// <summary>
			/// Gets or sets the key of the parent node this node is attached to.
			/// </summary>
			public TKey ParentNodeKey { get; set; }
            
			/// <summary>
			/// Gets or sets the data this node contains.
			/// </summary>
			public TNodeData Values { get; set; }

			/// <summary>
			/// Initializes a new node attached to the specified parent node.
			/// </summary>
			/// <param name="parentNodeKey">The key of the parent node.</param>
			public Node(TKey parentNodeKey)
			{
				this.ParentNodeKey = parentNodeKey;
			}

			/// <summary>
			/// Initializes a new node attached to the specified parent node holding the given data.
			/// </summary>
			/// <param name="parentNodeKey">The key of the parent node.</param>
			/// <param name="values">The data of the node.</param>
			public Node(TKey parentNodeKey, TNodeData values) : this(parentNodeKey)
			{
				this.Values = values;
			}
            
			/// <summary>
			/// Adds a new child key to the node. The child node is not created or assigned.
			/// This is just a registration of a child key here.
			/// </summary>
			/// <param name="key">The new child key to add.</param>
			public void AddChildKey(TKey key)
			{
				// The list is passed by reference so that ListHelper can assign the children field
				// itself.
				ListHelper.Add(ref this.children, key);
			}
            
			/// <summary>
			/// Adds a range of child keys to this node.
			/// </summary>
			/// <param name="keys">The child keys to add.</param>
			public void AddChildKeys(IEnumerable<TKey> keys)
			{
				ListHelper.Add(ref this.children, keys);
			}
            
			/// <summary>
			/// Inserts a child key at the specified place of the child list.
			/// </summary>
			/// <param name="index">Zero-based index to insert the child at.</param>
			/// <param name="key">The child key to insert.</param>
			public void InsertChildKey(uint index, TKey key)
			{
				ListHelper.Insert(ref this.children, index, key);
			}
            
			/// <summary>
			/// Inserts a range of child keys at the specified place of the child list.
			/// </summary>
			/// <param name="index">The index in the child list to start the insertion at.</param>
			/// <param name="keys">The child keys to insert.</param>
			public void InsertChildKeys(uint index, IEnumerable<TKey> keys)
			{
				ListHelper.InsertRange(ref this.children, index, keys);
			}

			/// <summary>
			/// Removes the given child key from the child node array.
			/// </summary>
			/// <param name="key">The child key to remove.</param>
			/// <param name="keyComparer">Used to compare the keys of two child nodes.</param>
			/// <returns><c>True</c> on success, otherwise <c>false</c> if the key is not registered.</returns>
			public bool RemoveChildKey(TKey key, IEqualityComparer<TKey> keyComparer)
			{
				return ListHelper.Remove(ref this.children, key, keyComparer);
			}
            
			/// <summary>
			/// Removes all child keys from this node.
			/// </summary>
			public void ClearChildKeys()
			{
				ListHelper.Clear(ref this.children);
			}
            
			/// <summary>
			/// Enumerates the child nodes of this node.
			/// </summary>
			public IEnumerable<TKey> EnumerateChildNodeKeys()
			{
				// The helper's sequence is wrapped in an iterator, so reading the child list is
				// deferred until enumeration.
				foreach (TKey childKey in ListHelper.Enumerate(this.children)) {
					yield return childKey;
				}
			}

			/// <summary>
			/// Gets the child index of a child node referenced by name.
			/// </summary>
			/// <param name="nodeKey">The node key of the child node to find the index of.</param>
			/// <param name="keyComparer">Used to compare the names (keys) of two child nodes.</param>
			/// <returns>The index of the child node or -1 if a child node with that key doesn't exist.</returns>
			public int GetChildIndex(TKey nodeKey, IEqualityComparer<TKey> keyComparer)
			{
				return ListHelper.IndexOf(this.children, nodeKey, keyComparer);
			}

			/// <summary>
			/// Gets the number of children this node has.
			/// </summary>
			public uint ChildCount
			{
				get {
					// The count is returned as uint, matching the unsigned indices used by the
					// child accessors.
					return ListHelper.GetCount(this.children);
				}
			}

			/// <summary>
			/// Sets or replaces the key of the child at the specified position.
			/// </summary>
			/// <remarks>
			/// If the parent key of the child with the currently associated key equals the key parameter,
			/// and that node is listed as a child node of the names index parameter, nothing
			/// is going to happen.
			/// Otherwise it is assumed that the user makes sure that the parent key of the child node to add
			/// is equal to the key of the parent node and has the role of a parent. This way the system maintains
			/// the static invariant of alway being able to consistently navigate up and down the tree.
			/// </remarks>
			/// <param name="index">The numeric index of the child to get or replace.</param>
			/// <param name="key">The key of the child to replace the key of the child at the specified index with.</param>
			public void SetChildKey(uint index, TKey key)
			{
				ListHelper.Set(this.children, index, key);
			}
			/// <summary>
			/// Gets or sets the child key at the specified index. If null is returned, the child is not existing.
			/// Setting a null value has no effect.
			/// </summary>
			/// <param name="index">The numeric index of the child to get or replace.</param>
			/// <returns>The child at the specified index. If null is returned, the child doesn't exist.</returns>
			public TKey GetChildKey(uint index)
			{
				return ListHelper.Get(this.children, index);
			}
		}

		#endregion

		/// <summary>
		/// Default factory used when a constructor receives no factory. It creates plain Node
		/// instances.
		/// </summary>
		private class DefaultNodeFactory : ITableTreeNodeFactory<Node, TKey, TNodeData>
		{
			public Node Create(TKey parentNodeKey)
			{
				return new Node(parentNodeKey);
			}

			public Node Create(TKey parentNodeKey, TNodeData data)
			{
				return new Node(parentNodeKey, data);
			}
		}

		/// <summary>
		/// Called after ResumeEvents() was called and accumulated events are emitted now.
		/// </summary>
		public event EventHandler EventsResumed;
		/// <summary>
		/// Called after SuspendEvents() was called and events are being accumulated now instead of being emmitted directly.
		/// </summary>
		public event EventHandler EventsSuspended;
		/// <summary>
		/// Gets or sets the update info which can be used to accumulate changes. See the documentation section
		/// on update info classes for more information.
		/// </summary>
		public TableModelUpdateInfo UpdateInfo { get; private set; }
		/// <summary>
		/// Accumulates events happening in this table. This is to build up composite events.
		/// </summary>
		public TableTreeNodeEventAccumulator<TKey> EventAccumulator { get; private set;}
		/// <summary>
		/// Suspends the events of thie table until <see cref="ResumeEvents"/> is called.
		/// In the meantime they are accumulated in the event accumulator and sent after resuming.
		/// </summary>
		public void SuspendEvents()
		{
			// Nested SuspendEvents calls are allowed; only the call that actually starts
			// accumulation reports true, so EventsSuspended fires once per outermost suspend.
			bool isFirstSuspend;
			lock (this.EventAccumulator) {
				 isFirstSuspend = this.EventAccumulator.BeginAccumulation();
			}
			// The event is raised after the accumulator lock is released, so a handler that calls
			// back into this table or takes other locks does not run while that lock is held.
			if (isFirstSuspend) {
				this.EventsSuspended?.Invoke(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Resumes the event system after it was suspended.
		/// </summary>
		public void ResumeEvents()
		{
			// Mirrors SuspendEvents: the accumulator decides whether this call ends the outermost
			// suspension, and only then is EventsResumed raised.
			bool firstResume;
			lock (this.EventAccumulator) {
				firstResume = this.EventAccumulator.EndAccumulation();
			}
			// Raised outside the accumulator lock for the same reason as EventsSuspended, so
			// resume handlers can call back into this table.
			if (firstResume) {
                this.EventsResumed?.Invoke(this, EventArgs.Empty);
            }
		}

		#region Private Data

		/// <summary>
		/// Underlying root node of the tree.
		/// </summary>
		protected Node RootNode { get; private set; }

		/// <summary>
		/// Gets or sets the key generator of this table.
		/// </summary>
		public ITableModelKeyGenerator<TKey> KeyGenerator { get; protected set; }

		protected ITableTreeNodeFactory<Node, TKey, TNodeData> NodeFactory { get; private set; }
		#endregion
		
		/// <summary>
		/// Initializes a new instance of the <see cref="AbstractTableTree{TKey, TNodeData}"/> class with the specified key generator.
		/// </summary>
		/// <param name="nodeFactory">Node factory to use while building the tree.</param>
		protected AbstractTableTree(ITableTreeNodeFactory<Node, TKey, TNodeData> nodeFactory = null)
		{
            this.UpdateInfo = new TableModelUpdateInfo();
			// The accumulator is created and its handlers are attached before anything else, so
			// events collected during construction already reach the public events.
			this.EventAccumulator = new TableTreeNodeEventAccumulator<TKey>(this);
			this.EventAccumulator.Added += this.EventAccumulatorOnAdded;
			this.EventAccumulator.Modified += this.EventAccumulatorOnModified;
			this.EventAccumulator.Removed += this.EventAccumulatorOnRemoved;
			this.EventAccumulator.Moved += this.EventAccumulatorOnMoved;
			this.EventAccumulator.Reordered += this.EventAccumulatorOnReordered;
			// A null factory falls back to plain Node instances; subclasses can pass their own
			// factory to create derived node types.
			this.NodeFactory = nodeFactory ?? new DefaultNodeFactory();
			// The root node is keyed by NullKey, so every lookup of NullKey (GetNode, TryGetNode)
			// must resolve to this node. In this constructor KeyGenerator is still unset, so
			// NullKey here is default(TKey).
			this.RootNode = this.NodeFactory.Create(this.NullKey);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AbstractTableTree{TKey, TNodeData}"/> class with the specified key generator.
		/// </summary>
		/// <param name="keyGenerator">Generator for keys of new nodes.</param>
		/// <param name="nodeFactory">Node factory to use while building the tree.</param>
		protected AbstractTableTree(ITableModelKeyGenerator<TKey> keyGenerator, ITableTreeNodeFactory<Node, TKey, TNodeData> nodeFactory = null)
		{
            // Same initialization order as the other constructor; only the key generator differs.
            this.UpdateInfo = new TableModelUpdateInfo();
			this.EventAccumulator = new TableTreeNodeEventAccumulator<TKey>(this);
			this.EventAccumulator.Added += this.EventAccumulatorOnAdded;
			this.EventAccumulator.Modified += this.EventAccumulatorOnModified;
			this.EventAccumulator.Removed += this.EventAccumulatorOnRemoved;
			this.EventAccumulator.Moved += this.EventAccumulatorOnMoved;
			this.EventAccumulator.Reordered += this.EventAccumulatorOnReordered;
			// KeyGenerator must be assigned before the root node is created on the next lines,
			// because NullKey reads it. Swapping the order would give the root default(TKey)
			// instead of the generator's null key.
			this.KeyGenerator = keyGenerator;
			this.NodeFactory = nodeFactory ?? new DefaultNodeFactory();
			this.RootNode = this.NodeFactory.Create(this.NullKey);
		}

		private void EventAccumulatorOnAdded(object sender, TableModelNodeEventArgs<TKey> e)
		{
			// The delegate is copied to a local so that a subscriber removed between the null
			// check and the call cannot turn the invocation into a null dereference.
			var handlers = this.NodesAdded;
			if (handlers != null) {
				// Exceptions from subscribers are swallowed so that one failing handler cannot
				// abort delivery of the remaining accumulated events or leave the accumulator
				// mid-flush.
				try {
					handlers(this, e);
				}
				catch {
				}
			}
		}
		private void EventAccumulatorOnModified(object sender, TableModelNodeEventArgs<TKey> e)
		{
			var handlers = this.NodesModified;
			if (handlers != null) {
				try {
					handlers(this, e);
				}
				catch {
				}
			}
		}
		/// <summary>
		/// The accumulator carries removed values as object[] per node; they are repackaged here
		/// into the public removed-event arguments.
		/// </summary>
		private void EventAccumulatorOnRemoved(object sender, TableModelNodesRemovedEventArgs<TKey, object[]> e)
		{
			var handlers = this.NodesRemoved;
			if (handlers != null) {
				try {
					// The keys and values are passed as enumerables taken from the accumulator
					// arguments; they are read in whatever order those arguments enumerate them.
					handlers(this, new TableModelNodesRemovedEventArgs<TKey>(e.EnumerateNodeKeys(), e.EnumerateValues()));
				}
				catch {
				}
			}
		}
		/// <summary>
		/// Same copy-then-invoke pattern with swallowed handler exceptions as the added handler.
		/// </summary>
		private void EventAccumulatorOnMoved(object sender, TableModelNodeEventArgs<TKey> e)
		{
			var handlers = this.NodesMoved;
			if (handlers != null) {
				try {
					handlers(this, e);
				}
				catch {
				}
			}
		}
		
		/// <summary>
		/// Same copy-then-invoke pattern with swallowed handler exceptions as the added handler.
		/// </summary>
		private void EventAccumulatorOnReordered(object sender, TableTreeNodesReorderedEventArgs<TKey> e)
		{
			var handlers = this.NodesReordered;
			if (handlers != null) {
				try {
					handlers(this, e);
				}
				catch {
				}
			}
		}

		/// <summary>
		/// Gets the key that represents no node, which is the key of the root node.
		/// </summary>
		public TKey NullKey
		{
			get {
				if (this.KeyGenerator == null) {
					return default(TKey);
				}
				return this.KeyGenerator.NullKey;
			}
		}

		/// <summary>
		/// Called from the underlying data layer. Raises the NodeAdded event.
		/// </summary>
		/// <param name="nodeKey">The key of the newly created node.</param>
		/// <param name="childIndex">Zero-based index of the new node in its parents child list.</param>
		protected void OnNodeAdded(TKey nodeKey, uint childIndex)
		{
			// Every accumulator call is made under a lock on the accumulator itself, which
			// serializes writers reporting changes with suspend and resume.
			lock (this.EventAccumulator) {
				this.EventAccumulator.OnAdded(nodeKey);
			}
		}

		/// <summary>
		/// Raises the added event.
		/// </summary>
		/// <param name="nodeKeys">The new nodes.</param>
		protected void OnNodesAdded(IEnumerable<TKey> nodeKeys)
		{
			lock (this.EventAccumulator) {
				this.EventAccumulator.OnAdded(nodeKeys);
			}
		}

		/// <summary>
		/// Raises the node will be removed event.
		/// </summary>
		/// <param name="parentNodeKey">The key of the parent node that the removed node is attached to.</param>
		/// <param name="nodeKey">The key of the node that will be removed.</param>
		protected void OnNodeWillBeRemoved(TKey parentNodeKey, TKey nodeKey)
		{
			// The will-be-removed notification bypasses the accumulator and is raised immediately,
			// even while events are suspended, so subscribers still see the nodes before they
			// disappear. Unlike the accumulated events, handler exceptions propagate to the caller
			// here.
			var handlers = this.NodesWillBeRemoved;
			if (handlers != null) {
				handlers(this, new TableModelNodeEventArgs<TKey>(nodeKey));
			}
		}

		/// <summary>
		/// Raises the removing event.
		/// </summary>
		/// <param name="nodeKeys">The keys ofthe removed nodes.</param>
		protected void OnNodesWillBeRemoved(IEnumerable<TKey> nodeKeys)
		{
			// Raised immediately and not accumulated, like the single-node variant. An exception
			// thrown by a handler reaches the caller.
			var handlers = this.NodesWillBeRemoved;
			if (handlers != null) {
				handlers(this, new TableModelNodeEventArgs<TKey>(nodeKeys));
			}
		}

		/// <summary>
		/// Called from the underlying data layer. Raises the NodeRemoved event.
		/// </summary>
		/// <param name="nodeKey">The key of the node no longer existant.</param>
		/// <param name="nodeValues">The data of the removed node before it was removed.</param>
		protected void OnNodeRemoved(TKey nodeKey, object[] nodeValues)
		{
			// Removed values are collected together with the key because the node data is gone
			// once the removal completes.
			lock (this.EventAccumulator) {
				this.EventAccumulator.OnRemoved(nodeKey, nodeValues);
			}
		}

		/// <summary>
		/// Called from the underlying data layer. Raises the NodesRemoved event.
		/// </summary>
		/// <param name="nodeKeys">The keys of the removed nodes.</param>
		/// <param name="removedNodes">The data of the removed nodes.</param>
		protected void OnNodesRemoved(IEnumerable<TKey> nodeKeys, IEnumerable<object[]> removedNodes)
		{
			lock (this.EventAccumulator) {
				this.EventAccumulator.OnRemoved(nodeKeys, removedNodes);
			}
		}

		/// <summary>
		/// Called from the underlying data layer. Raises the NodeModified event.
		/// </summary>
		/// <param name="nodeKey">The key of the changed node.</param>
		protected void OnNodeModified(TKey nodeKey)
		{
			lock (this.EventAccumulator) {
				this.EventAccumulator.OnModified(nodeKey);
			}
		}

		/// <summary>
		/// Called from the underlying data layer. Raises the NodeModified event.
		/// </summary>
		/// <param name="nodeKeys">The keys of the changed nodes.</param>
		protected void OnNodesModified(IEnumerable<TKey> nodeKeys)
		{
			lock (this.EventAccumulator) {
				this.EventAccumulator.OnModified(nodeKeys);
			}
		}

		/// <summary>
		/// Raises the moved event.
		/// </summary>
		/// <param name="nodeKeys">The moved nodes.</param>
		protected void OnNodesMoved(IEnumerable<TKey> nodeKeys)
		{
			lock (this.EventAccumulator) {
				this.EventAccumulator.OnMoved(nodeKeys);
			}
		}

		/// <summary>
		/// Raises the reordered event.
		/// </summary>
		/// <param name="parentNodeKeys">The parent nodes of reordered children.</param>
		protected void OnNodesReordered(IEnumerable<TKey> parentNodeKeys)
		{
			lock (this.EventAccumulator) {
				this.EventAccumulator.OnReordered(parentNodeKeys);
			}
		}

		/// <summary>
		/// This is an iterator, so LockRead does not run when the method is called but on the first
		/// MoveNext. The read lock then stays held until the enumeration completes or the
		/// enumerator is disposed, which is what runs the finally block. An enumerator that is
		/// abandoned without Dispose keeps the lock.
		/// </summary>
		protected virtual IEnumerable<TKey> EnumerateChildNodeKeys(TKey parentNodeKey)
		{
			this.LockRead();
			try {
				Node parentNode = this.GetNode(parentNodeKey);
				foreach (TKey childKey in parentNode.EnumerateChildNodeKeys()) {
					yield return childKey;
				}
			}
			finally {
				this.UnlockRead();
			}
		}

		/// <summary>
		/// The given node has been added.
		/// </summary>
		public event EventHandler<TableModelNodeEventArgs<TKey>> NodesAdded;

		/// <summary>
		/// Occurs when the value of a data holding node instance changed.
		/// </summary>
		public event EventHandler<TableModelNodeEventArgs<TKey>> NodesModified;

		/// <summary>
		/// The given nodes are going to be removed.
		/// </summary>
		public event EventHandler<TableModelNodeEventArgs<TKey>> NodesWillBeRemoved;
        
		/// <summary>
		/// The given node and all its children were removed.
		/// </summary>
		public event EventHandler<TableModelNodesRemovedEventArgs<TKey>> NodesRemoved;

		/// <summary>
		/// The given node was moved.
		/// </summary>
		public event EventHandler<TableModelNodeEventArgs<TKey>> NodesMoved;
        
		/// <summary>
		/// Child nodes of the specified parent have been reordered.
		/// </summary>
		public event EventHandler<TableTreeNodesReorderedEventArgs<TKey>> NodesReordered;
        
		/// <summary>
		/// Passes the reordering of the children of the given parent nodes to the event accumulator.
		/// </summary>
		/// <param name="parentNodeKey">The key of the parent node that the reordering occurred at.</param>
		/// <param name="reorderedParentNodeKeys">The keys of the parent nodes whose children were reordered.</param>
		protected void EmitNodesReordered(TKey parentNodeKey, IEnumerable<TKey> reorderedParentNodeKeys)
		{
			// This forwards only the reordered parent keys; the parentNodeKey argument is not
			// used.
			this.EventAccumulator.OnReordered(reorderedParentNodeKeys);
		}

		/// <summary>
		/// Occurs right after a structural change was made that <em>may</em> be only internal.
		/// </summary>
		public event EventHandler InternalModificationStarted;
		/// <summary>
		/// Occurs after a structural change was made that <em>may</em> be only internal.
		/// </summary>
		public event EventHandler InternalModificationFinished;

		/// <summary>
		/// Obtains the indices of the keys in the global context of this model.
		/// </summary>
		public IEnumerable<TKey> EnumerateKeys()
		{
			return this.EnumerateKeys(this.NullKey);
		}

		/// <summary>
		/// Obtains the indices of the keys in the context of the parent node specified.
		/// </summary>
		/// <param name="parentNodeKey">The parent node that the child keys in question must be attached to.</param>
		public virtual IEnumerable<TKey> EnumerateKeys(TKey parentNodeKey)
		{
			// Same deferred locking as EnumerateChildNodeKeys: the read lock is taken on the first
			// MoveNext and held across every yield until the enumerator finishes or is disposed.
			// Callers should use foreach or dispose the enumerator explicitly.
			this.LockRead();
			try {
				Node parentNode = this.GetNode(parentNodeKey);
				foreach (TKey childKey in parentNode.EnumerateChildNodeKeys()) {
					yield return childKey;
				}
			}
			finally {
				this.UnlockRead();
			}
		}

		/// <summary>
		/// Obtains the indices of the keys in the context of the parent node specified.
		/// </summary>
		/// <param name="parentNodeKey">The parent node that the keys in question must be attached to.</param>
		/// <param name="reverse">Enumerate in reverse order if true.</param>
		public IEnumerable<TKey> EnumerateKeys(TKey parentNodeKey, bool reverse)
		{
			// The lock is taken lazily on the first MoveNext and released only when the enumerator
			// finishes or is disposed, for both the forward and the reverse branch.
			this.LockRead();
			try {
				Node parentNode = this.GetNode(parentNodeKey);
				if (reverse) {
					// The unsigned count is converted to int so the loop can reach -1 and stop;
					// with uint the decrement would wrap around instead of ending.
					int count = (int)parentNode.ChildCount;
					// The pre-decrement yields indices count-1 down to 0. For example, 3 children
					// yield indices 2, 1 and 0, and 0 children yield nothing.
					while (--count >= 0) {
						TKey childKey = parentNode.GetChildKey((uint)count);
						yield return childKey;
					}
				}
				else {
					foreach (TKey childKey in parentNode.EnumerateChildNodeKeys()) {
						yield return childKey;
					}
				}
			}
			finally {
				this.UnlockRead();
			}
		}

		public virtual uint GetChildCount(TKey parentNodeKey)
		{
			this.LockRead();
			try {
				Node parentNode = this.GetNode(parentNodeKey);
				return parentNode.ChildCount;
			}
			finally {
				this.UnlockRead();
			}
		}

		/// <summary>
		/// Gets the child index into the parent's collection of children.
		/// </summary>
		/// <param name="nodeKey">The key of the node in question.</param>
		/// <returns>-1 if the node key is invalid or the node is no longer attached, otherwise the index of the node.</returns>
		/// <remarks>The method can take a null node key to ask for global node indices.</remarks>
		public virtual int GetChildIndex(TKey nodeKey)
		{
			// NullKey is only supported as referenceNodeKey here, not as nodeKey.
			return this.GetChildIndex(this.NullKey, nodeKey);
		}

		/// <summary>
		/// Gets the child index into the parent's collection of children.
		/// </summary>
		/// <param name="nodeKey">The key of the node in question.</param>
		/// <param name="parentNodeKey">The key of the parent node for which to retrieve the child index. A null key
		/// can be specified to ask for indices in the global context.</param>
		/// <returns>-1 if the node key is invalid or the node is no longer attached, otherwise the index of the node.</returns>
		public virtual int GetChildIndex(TKey parentNodeKey, TKey nodeKey)
		{
			this.LockRead();
			try {
				Node parentNode;
				// TryGetNode is used rather than GetNode, so an unknown parent yields -1 instead
				// of failing.
				if (this.TryGetNode(parentNodeKey, out parentNode)) {
					// The key generator is passed as the key equality comparer. When no generator
					// is set, null is passed.
					int childIndex = parentNode.GetChildIndex(nodeKey, this.KeyGenerator);
					return childIndex;
				}
				else {
					// Parent node is no longer valid, therefore this node cannot exist.
					return -1;
				}
			}
			finally {
				this.UnlockRead();
			}
		}

		/// <summary>
		/// Gets the node key of a child node at the given index.
		/// </summary>
		/// <param name="nodeKey">The key of the node to retrieve the index of.</param>
		/// <param name="parentNodeKey">Receives the key of the parent node if the specified node is registered and still valid.</param>
		/// <returns>-1 if the key is not registered, valid and registered, otherwise the index of the node in the parent's child list.</returns>
		public virtual int GetChildIndex(TKey nodeKey, out TKey parentNodeKey)
		{
			this.LockRead();
			try {
				// The parent is resolved through the node itself. For NullKey, TryGetParentKey
				// returns false and this returns -1, because the root has no index.
				if (this.TryGetParentKey(nodeKey, out parentNodeKey)) {
					Node parentNode = this.GetNode(parentNodeKey);
					int childIndex = parentNode.GetChildIndex(nodeKey, this.KeyGenerator);
					return childIndex;
				}
				else {
					// Parent node is no longer valid, therefore this node cannot exist.
					return -1;
				}
			}
			finally {
				this.UnlockRead();
			}
		}

		/// <summary>
		/// Gets the node key of a node at the given index.
		/// </summary>
		/// <param name="index">The index of the node to get the key for.</param>
		/// <param name="nodeKey">Receives the node key of the requested node.</param>
		/// <returns><c>True</c> if a node is existing at the position and the node key is valid, otherwise <c>false</c>.</returns>
		public bool GetNodeKeyAtIndex(uint index, out TKey nodeKey)
		{
			return this.TryGetNodeKeyAtIndex(this.NullKey, index, out nodeKey);
		}

		/// <summary>
		/// Gets the node key of a node's child at the given index.
		/// </summary>
		/// <param name="parentNodeKey">The key of the parent node to get the child key from at the given index.</param>
		/// <param name="index">The index of the child node to get the key for.</param>
		/// <returns>The child at the specified index.</returns>
		/// <exception cref="ArgumentOutOfRangeException">If the parentNodeKey is no longer valid or the specified index is not existing.</exception>
		public TKey GetNodeKeyAtIndex(TKey parentNodeKey, uint index)
		{
			this.LockRead();
			try {
				Node parentNode = this.GetNode(parentNodeKey);
				// The index is range-checked explicitly so that an out-of-range request raises
				// ArgumentOutOfRangeException for index rather than whatever the child list would
				// do.
				if (parentNode.ChildCount > index) {
					TKey childKey = parentNode.GetChildKey(index);
					return childKey;
				}
				else {
					throw new ArgumentOutOfRangeException(nameof(index));
				}
			}
			finally {
				this.UnlockRead();
			}
		}

		/// <summary>
		/// Gets the node key of a node's child at the given index.
		/// </summary>
		/// <param name="parentNodeKey">The key of the parent node to get the child key from at the given index.</param>
		/// <param name="index">The index of the child node to get the key for.</param>
		/// <param name="nodeKey">Returns the node key of the child node or receives <c>null</c> was reference if no child at the given
		/// index is available.</param>
		/// <returns><c>True</c> on success, otherwise <c>false</c>. False is returned if the parent node is not existing or the given child index is not existing.</returns>
		public bool TryGetNodeKeyAtIndex(TKey parentNodeKey, uint index, out TKey nodeKey)
		{
			this.LockRead();
			try {
				Node parentNode;
				// Both conditions must hold: an unknown parent and a too-large index both return
				// false with nodeKey set to default(TKey).
				if (this.TryGetNode(parentNodeKey, out parentNode) && parentNode.ChildCount > index) {
					nodeKey = parentNode.GetChildKey(index);
					return true;
				}
				else {
					nodeKey = default(TKey);
					return false;
				}
			}
			finally {
				this.UnlockRead();
			}
		}

		/// <summary>
		/// Gets the parent node key of the node with the specified key.
		/// </summary>
		/// <param name="nodeKey">The key of the node to get the parent key of.</param>
		/// <exception cref="ArgumentNullException">If the parameter is null.</exception>
		/// <exception cref="ArgumentOutOfRangeException">If the key doesn't exist.</exception>
		public virtual TKey GetParentKey(TKey nodeKey)
		{
			this.LockRead();
			try {
				Node node = this.GetNode(nodeKey);
				return node.ParentNodeKey;
			}
			finally {
				this.UnlockRead();
			}
		}

		/// <summary>
		/// Tries to get the parent node key of the node with the specified key.
		/// </summary>
		/// <param name="nodeKey">The key of the node to get the parent key of.</param>
		/// <param name="parentKey">Returns the parent key of the specified node.</param>
		/// <returns><c>True</c> if the key was valid and has a parent (which is not only true for top-level nodes), otherwise <c>false</c>.</returns>
		public bool TryGetParentKey(TKey nodeKey, out TKey parentKey)
		{
			this.LockRead();
			try {
				// NullKey names the root, which has no parent, so it reports false with NullKey as
				// the out value instead of looking up a node.
				if (!TableModelHelper.IsNullKey(this.KeyGenerator, nodeKey)) {
					// For any other key TryGetNode is used, so an unknown key reports false with
					// NullKey as the out value.
					Node node;
					if (this.TryGetNode(nodeKey, out node)) {
						parentKey = node.ParentNodeKey;
						return true;
					}
					parentKey = this.NullKey;
					return false;
				}
				else {
					parentKey = this.NullKey;
					return false;
				}
			}
			finally {
				this.UnlockRead();
			}
		}

		/// <summary>
		/// Determines whether the given node is the first node in the context of the global node index space.
		/// </summary>
		/// <param name="nodeKey">The key of the node to determine whether it's the first node.</param>
		/// <returns>True if the node with the given data is the first one in the global context, otherwise <c>false</c>.</returns>
		public virtual bool IsFirstNode(TKey nodeKey)
		{
			this.LockRead();
			try {
				// Only the root's children are compared, so a nested node is never the first node,
				// even if it is the first in its own parent.
				Node root = this.GetNode(this.NullKey);
				if (root.ChildCount > 0) {
					TKey key = root.GetChildKey(0);
					return key.Equals(nodeKey);
				}
				return false;
			}
			finally {
				this.UnlockRead();
			}
		}
        
		/// <summary>
		/// Determines whether the given node is the last node in the context of the global node index space.
		/// </summary>
		/// <param name="nodeKey">The key of the node to determine whether it's the last node in the context of the global nodes.</param>
		/// <returns>True if the node with the given data is the last one in the global context, otherwise <c>false</c>.</returns>
		public virtual bool IsLastNode(TKey nodeKey)
		{
			this.LockRead();
			try {
				Node root = this.GetNode(this.NullKey);
				// The count is taken as int so that an empty root gives -1 and the branch is
				// skipped rather than reading index 0xFFFFFFFF.
				int count = (int)this.ChildCount-1;
				if (count >= 0) {
					TKey key = root.GetChildKey((uint)count);
					return key.Equals(nodeKey);
				}
				return false;
			}
			finally {
				this.UnlockRead();
			}
		}

		/// <summary>
		/// Obtains all node values of the column with the specified index of all nodes.
		/// </summary>
		/// <param name="columnIndex">The column index of the column to get the values of.</param>
		/// <returns>An enumerable of the values starting with the root's first child.</returns>
		public IEnumerable<T> EnumerateValues<T>(uint columnIndex)
		{
			// Only items that are instances of T are yielded. Null values are skipped because
			// "null is T" is false.
			foreach (object item in this.EnumerateValues(columnIndex)) {
				if (item is T) {
					yield return (T)item;
				}
			}
		}

		/// <summary>
		/// Acts as an alias for EnumerateNodes, as there is no difference between nodes and rows in an table
		/// beside the natural offset caused by the tree root node.
		/// </summary>
		public IEnumerable<object[]> EnumerateRows()
		{
			return this.EnumerateNodes();
		}

		/// <summary>
		/// Gets the number of children of the root node.
		/// </summary>
		public uint ChildCount
		{
			// The root is looked up through NullKey under the read lock, so this counts top-level
			// nodes only, not all nodes.
			get {
				this.LockRead();
				try {
					Node rootNode = this.GetNode(this.NullKey);
					return rootNode.ChildCount;
				}
				finally {
					this.UnlockRead();
				}
			}
		}

		/// <summary>
		/// Gets the path from root to the specified node.
		/// </summary>
		/// <param name="nodeKey">The key of the node to get the path from root to for.</param>
		/// <param name="reverseNodeKeys">Collection to receive the keys to be pushed to the collection. This
		/// ensures that the order is reverse when the method is returned, which is necessary while recursing.</param>
		private void GetNodePath(TKey nodeKey, ICollection<uint> reverseNodeKeys)
		{
			// The recursion stops at NullKey. Each level appends the node's own index before
			// recursing into its parent, so the list is filled leaf first.
			if (!TableModelHelper.IsNullKey(this.KeyGenerator, nodeKey)) {
				TKey parentKey = this.GetParentKey(nodeKey);
				Node parentNode = this.GetNode(parentKey);
				// The index is the node's position in its parent's child list as compared by the
				// key generator.
				uint index = (uint)parentNode.GetChildIndex(nodeKey, this.KeyGenerator);
				reverseNodeKeys.Add(index);
				this.GetNodePath(parentKey, reverseNodeKeys);
			}
		}

		public ICollectionPath GetNodePath(TKey nodeKey)
		{
			this.LockRead();
			try {
				var nodePath = new List<uint>();
				// The list comes back leaf first and is reversed into root-first order. For
				// example, the third child of the first top-level node is collected as [2, 0] and
				// becomes [0, 2].
				this.GetNodePath(nodeKey, nodePath);
				nodePath.Reverse();
				return new TableTreePath(nodePath.ToArray());
			}
			finally {
				this.UnlockRead();
			}
		}

		public int GetNodeDepth(TKey nodeKey)
		{
			this.LockRead();
			try {
				// Counting starts at -1 so that a top-level node has depth 0 and NullKey itself
				// gives -1. Each step up to a parent adds one.
				int depth = -1;
				while (!TableModelHelper.IsNullKey(this.KeyGenerator, nodeKey)) {
					nodeKey = this.GetParentKey(nodeKey);
					depth++;
				}
				return depth;
			}
			finally {
				this.UnlockRead();
			}
		}

		/// <summary>
		/// Resolves the given node path down to the last valid node key in the path, starting from
		/// the specified row node.
		/// </summary>
		/// <param name="nodePath">List of indices describing the path of nodes to follow until the last available one.</param>
		/// <param name="nodeKey">Receives the node key at the last valid position. Receives the null key if not existing at all, or the last
		/// valid node key in the given path position.</param>
		/// <returns>True on success or false if the referenceRow was null or is no longer valid. Even if true is returned the index
		/// doesn't have to point to an existing node. This value must be checked, therefore.</returns>
		public bool GetNodeKey(uint[] nodePath, out TKey nodeKey)
		{
			if (nodePath != null) {
				this.LockRead();
				try {
					// nodeKey starts at NullKey, so an empty path returns true with the root's
					// key.
					nodeKey = this.NullKey;
					var currentRowNode = this.GetNode(this.NullKey);
					foreach (var index in nodePath) {
						// The path is walked from the root one index per level. On the first index
						// that is out of range the method returns false, and nodeKey keeps the
						// last key that did resolve.
						if (currentRowNode.ChildCount > index) {
							nodeKey = currentRowNode.GetChildKey(index);
							currentRowNode = this.GetNode(nodeKey);
						}
						else {
							return false;
						}
					}
					return true;
				}
				finally {
					this.UnlockRead();
				}
			}
			else {
				throw new ArgumentNullException(nameof(nodePath));
			}
		}

		/// <summary>
		/// Resolves the given node path down to the last valid node key in the path, starting from
		/// the specified row node.
		/// </summary>
		/// <param name="nodePath">List of indices describing the path of nodes to follow until the last available one.</param>
		/// <param name="nodeKey">Receives the node key at the last valid position. Receives the null key if not existing at all, or the last
		/// valid node key in the given path position.</param>
		/// <returns>True on success or false if the referenceRow was null or is no longer valid. Even if true is returned the index
		/// doesn't have to point to an existing node. This value must be checked, therefore.</returns>
		public bool GetNodeKey(ICollectionPath nodePath, out TKey nodeKey)
		{
			// Same walk as the array overload, applied to the path's Indices.
			if (nodePath != null) {
				this.LockRead();
				try {
					nodeKey = this.NullKey;
					var currentRowNode = this.GetNode(this.NullKey);
					foreach (var index in nodePath.Indices) {
						if (currentRowNode.ChildCount > index) {
							nodeKey = currentRowNode.GetChildKey(index);
							currentRowNode = this.GetNode(nodeKey);
						}
						else {
							return false;
						}
					}
					return true;
				}
				finally {
					this.UnlockRead();
				}
			}
			else {
				throw new ArgumentNullException(nameof(nodePath));
			}
		}
        
		/// <summary>
		/// Obtains node keys for a given enumeration of collection paths.
		/// </summary>
		/// <param name="nodePaths">The paths to get node keys for.</param>
		/// <returns>An enumeration of all nodes valid.</returns>
		public IEnumerable<TKey> EnumerateNodeKeys(IEnumerable<ICollectionPath> nodePaths)
		{
			if (nodePaths != null) {
				// The read lock is held across the whole enumeration, including the nested
				// GetNodeKey calls, and is released only when the enumerator finishes or is
				// disposed.
				this.LockRead();
				try {
					foreach (var rowPath in nodePaths) {
						TKey nodeKey;
						// Paths that do not resolve completely are skipped. Partly resolved keys
						// are not yielded.
						if (this.GetNodeKey(rowPath.Indices, out nodeKey))
							yield return nodeKey;
					}
				}
				finally {
					this.UnlockRead();
				}
			}
			else {
				throw new ArgumentNullException(nameof(nodePaths));
			}
		}
        
		/// <summary>
		/// Obtains collection paths for a given enumeration of node keys.
		/// </summary>
		/// <param name="nodeKeys">The keys of the nodes to get collection paths for.</param>
		/// <remarks>The enumeration of node paths does not contain invalid nodes, it just skips those.</remarks>
		/// <returns>An enumeration of all node paths that are valid.</returns>
		public IEnumerable<ICollectionPath> EnumerateNodePaths(IEnumerable<TKey> nodeKeys)
		{
			if (nodeKeys != null) {
				// The read lock is held for the whole enumeration. Each GetNodePath call takes the
				// read lock again inside it.
				this.LockRead();
				try {
					foreach (var nodeKey in nodeKeys) {
						var nodePath = this.GetNodePath(nodeKey);
						// Only non-null paths are yielded.
						if (nodePath != null)
							yield return nodePath;
					}
				}
				finally {
					this.UnlockRead();
				}
			}
			else {
				throw new ArgumentNullException(nameof(nodeKeys));
			}
		}

		/// <summary>
		/// Provides essential basic methods needed for managing the tree underneath the hood.
		/// </summary>
		#region Essential Methods

		protected abstract bool TryGetNode(TKey nodeKey, out Node node);
		/// <summary>
		/// Implementations must map NullKey to RootNode, because navigation here always ends at the
		/// null key.
		/// </summary>
		protected abstract Node GetNode(TKey nodeKey);

		/// <summary>
		/// Gets whether the specified node key is existing.
		/// </summary>
		/// <param name="nodeKey">The key of the node to check existance of.</param>
		/// <returns><c>True</c> if the node is existing or the specified node is the null key (which always exists), otherwise <c>false</c>.</returns>
		public abstract bool ContainsKey(TKey nodeKey);

		/// <summary>
		/// Obtains the value at the given column index and node key combination. False
		/// is returned if the value doesn't exist or columnIndex is out of range.
		/// </summary>
		/// <param name="nodeKey">The key of the node to get the value from.</param>
		/// <param name="columnIndex">The column index of the column to get the value from at the specified node.</param>
		/// <param name="value">Receives the value of the specified location if available, otherwise unchanged.</param>
		/// <returns><c>True</c> on success, <c>false</c> if nodeKey is not valid or columnIndex is out of range.</returns>
		public abstract bool TryGetValue(TKey nodeKey, uint columnIndex, out object value);

		/// <summary>
		/// Obtains the value at the given column index and node key combination. False
		/// is returned if the value doesn't exist or columnIndex is out of range.
		/// </summary>
		/// <param name="nodeKey">The key of the node to get the value from.</param>
		/// <param name="columnIndex">The column index of the column to get the value from at the specified node.</param>
		/// <param name="value">Receives the value of the specified location if available, otherwise unchanged.</param>
		/// <returns><c>True</c> on success, <c>false</c> if nodeKey is not valid or columnIndex is out of range.</returns>
		public abstract bool TryGetValue<TValue>(TKey nodeKey, uint columnIndex, out TValue value);

		/// <summary>
		/// Obtains all values of the node with the specified key.
		/// </summary>
		/// <param name="nodeKey">The key of the node to get the values of.</param>
		/// <param name="nodeData">Receives the values of a node if the key is valid, otherwise the array is
		/// set to <c>null</c> and no values are returned.</param>
		/// <returns><c>True</c> on success, othrwise <c>false</c>. False is mostly returned if the node key is not valid.</returns>
		/// <remarks>The returned array has the length of the amount of available columns and contains null entries for columns that don't
		/// have a value.</remarks>
		public abstract bool TryGetValues(TKey nodeKey, out object[] nodeData);

		/// <summary>
		/// Obtains the value at the given column index and node key combination.
		/// </summary>
		/// <param name="nodeKey">The key of the node to get the value from.</param>
		/// <param name="columnIndex">The column index of the column to get the value from at the specified node.</param>
		/// <returns>The value at the specified index and column or the null reference if no such node is available in the tree.</returns>
		public abstract object GetValue(TKey nodeKey, uint columnIndex);

		/// <summary>
		/// Obtains all values of the node with the specified key.
		/// </summary>
		/// <param name="nodeKey">The key of the node to get the values of.</param>
		/// <returns>An array filled with all values of the given node. Returns the null reference in case the <paramref name="nodeKey" /> is not valid.</returns>
		/// <remarks>The returned array has the length of the amount of available columns and contains null entries for columns that don't
		/// have a value.</remarks>
		public abstract object[] GetValues(TKey nodeKey);

		/// <summary>
		/// Obtains the first node key that is associated with the specified value for the given column index.
		/// </summary>
		/// <param name="value">The value to be associated with the column specified by columnIndex.</param>
		/// <param name="columnIndex">The column index to find the value at. Specify ~0 to search all columns for the given row.</param>
		/// <param name="nodeKey">Returns the node key that identifies the first node holding the specified value.</param>
		/// <returns><c>True</c> on success, otherwise <c>false</c>.</returns>
		public abstract bool GetNodeKey(object value, uint columnIndex, out TKey nodeKey);

		/// <summary>
		/// Gets the descriptor of the columns of this table.
		/// </summary>
		public abstract TableModelColumnDescriptor Columns { get; }

		/// <summary>
		/// Enumerates the types of all columns.
		/// </summary>
		public abstract IEnumerable<Type> EnumerateColumnTypes();

		/// <summary>
		/// Enumerates the values of the column with the specified index of the top-level nodes.
		/// </summary>
		/// <param name="columnIndex">The column index of the column to get the values of.</param>
		public abstract IEnumerable<object> EnumerateValues(uint columnIndex);

		/// <summary>
		/// Enumerates the values of the column with the specified index of the children of the given parent node.
		/// </summary>
		/// <param name="parentNodeKey">The key of the parent node whose children are enumerated.</param>
		/// <param name="columnIndex">The column index of the column to get the values of.</param>
		public abstract IEnumerable<object> EnumerateValues(TKey parentNodeKey, uint columnIndex);

		/// <summary>
		/// Enumerates the values of the column with the specified index of the children of the given parent node.
		/// </summary>
		/// <param name="parentNodeKey">The key of the parent node whose children are enumerated.</param>
		/// <param name="columnIndex">The column index of the column to get the values of.</param>
		/// <param name="recursive">Also enumerate the descendants of the children if true.</param>
		public abstract IEnumerable<object> EnumerateValues(TKey parentNodeKey, uint columnIndex, bool recursive);

		/// <summary>
		/// Enumerates the values of the column with the specified index of all nodes.
		/// </summary>
		/// <param name="columnIndex">The column index of the column to get the values of.</param>
		public abstract IEnumerable<object> EnumerateAllValues(uint columnIndex);

		/// <summary>
		/// Enumerates the values of the column with the specified index of all nodes.
		/// </summary>
		/// <param name="columnIndex">The column index of the column to get the values of.</param>
		public abstract IEnumerable<TResult> EnumerateAllValues<TResult>(uint columnIndex);

		/// <summary>
		/// Enumerates the values of the top-level nodes.
		/// </summary>
		public abstract IEnumerable<object[]> EnumerateNodes();

		/// <summary>
		/// Enumerates the values of the children of the given parent node.
		/// </summary>
		/// <param name="parentNodeKey">The key of the parent node whose children are enumerated.</param>
		public abstract IEnumerable<object[]> EnumerateNodes(TKey parentNodeKey);

		/// <summary>
		/// Gets the type of the column with the specified index.
		/// </summary>
		/// <param name="columnIndex">The index of the column.</param>
		public abstract Type GetColumnType(uint columnIndex);

		/// <summary>
		/// Gets the number of columns.
		/// </summary>
		public abstract uint ColumnCount { get; }

		/// <summary>
		/// Gets the number of nodes.
		/// </summary>
		public abstract uint Count { get; }

		/// <summary>
		/// Acquires the reading lock of this table.
		/// </summary>
		public abstract void LockRead();

		/// <summary>
		/// Releases the reading lock of this table.
		/// </summary>
		public abstract void UnlockRead();

		/// <summary>
		/// Gets an enumerator over the content of this table.
		/// </summary>
		public abstract IEnumerator GetEnumerator();

		#endregion

		/// <summary>
		/// Enumerates all nodes not ordered in any way. Does not contain the null node key value and
		/// therefore is safe to be enumerated and passed to a tree function refusing null as node key.
		/// </summary>
		public abstract IEnumerable<TKey> EnumerateAllNodeKeysUnordered();

		/// <summary>
		/// Enumerates all nodes not ordered in any way. Does not contain the null node key value and
		/// therefore is safe to be enumerated and passed to a tree function refusing null as node key.
		/// </summary>
		public abstract IEnumerable<KeyValuePair<TKey, object[]>> EnumerateAllNodesUnordered();

		/// <summary>
		/// Determines if a given node can be moved elsewhere.
		/// </summary>
		/// <param name="nodeKeys">The keys of the nodes to check.</param>
		/// <returns><c>True</c> if the kind of <paramref name="nodeKeys"/> can be moved or not, or if
		/// no kind of nodes are added, <c>false</c>.</returns>
		public virtual bool CanMoveNodes(IEnumerable<TKey> nodeKeys)
		{
			// The base implementation allows every move; derived tables restrict it by overriding.
			return true;
		}

		/// <summary>
		/// Determines if a given node can be moved elsewhere.
		/// </summary>
		/// <param name="nodeKeys">The keys of the nodes to check.</param>
		/// <param name="referenceNodeKey">The reference node key into the tree. Any node type can be specified,
		/// but only parent or siblings are allowed to be passed.</param>
		/// <param name="relativePosition">Determines the relative position of the nodes in combination with the reference node key.
		/// The referenceNodeKey can be a parent node or a sibling (or directly a node itself), siblings of the yet to add nodes are not allowed there.</param>
		/// <returns><c>True</c> if the kind of <paramref name="nodeKeys"/> can be moved or not, or if
		/// no kind of nodes are added, <c>false</c>.</returns>
		public bool CanMoveNodes(IEnumerable<TKey> nodeKeys, TKey referenceNodeKey, RelativeTreePosition relativePosition)
		{
			this.LockRead();
			try {
				// The check runs under the read lock so the tree cannot change between the
				// helper's individual lookups.
				return TableTreeHelper.CanMoveNodes(this, nodeKeys, referenceNodeKey, relativePosition);
			}
			finally {
				this.UnlockRead();
			}
		}

		/// <summary>
		/// Gets the key in the global context of the tree of a node's predecessor, which is the successor of the reference node
		/// when it were sorted linearly.
		/// </summary>
		/// <param name="referenceKey">Reference to resolve the node preceding it.</param>
		/// <param name="nextKey">Receives the key of the node succeeding the specified node, if available.</param>
		/// <returns><c>True</c> if a next node is available, <c>false</c> if the reference key is invalid or there are no more nodes after it.</returns>
		public bool TryGetNextKey(TKey referenceKey, out TKey nextKey)
		{
			// This is a pre-order (depth-first) step: first child, else next sibling, else the
			// next sibling of the nearest ancestor that has one.
			this.LockRead();
			try {
				// If reference node has children, go depth-first.
				Node referenceNode = this.GetNode(referenceKey);
				// A node with children always continues with its first child, so a whole subtree
				// is visited before the node's next sibling.
				if (referenceNode.ChildCount > 0) {
					nextKey = referenceNode.GetChildKey(0);
					return true;
				}
				// Try siblings.
				TKey siblingKey;
				if (TableTreeHelper.GetNextSiblingKey(this, referenceKey, out siblingKey)) {
					nextKey = siblingKey;
					return true;
				}
				// Check ancestors' siblings.
				TKey parentKey = this.GetParentKey(referenceKey);
				// The walk climbs until NullKey. A node whose ancestors all lack a next sibling is
				// the last node, and NullKey is returned with false.
				while (!TableModelHelper.IsNullKey(this.KeyGenerator, parentKey)) {
					if (TableTreeHelper.GetNextSiblingKey(this, parentKey, out siblingKey)) {
						nextKey = siblingKey;
						return true;
					}
					parentKey = this.GetParentKey(parentKey);
				}
				// We're a node with no successor.
				nextKey = this.NullKey;
				return false;
			}
			finally {
				this.UnlockRead();
			}
		}
		
		/// <summary>
		/// Gets the key in the global context of the tree of a node's predecessor, which is the predecessor of the reference node
		/// when it were sorted linearly.
		/// </summary>
		/// <param name="referenceKey">Reference to resolve the node preceding it.</param>
		/// <param name="previousKey">Receives the key of the node preceding the specified node, if available.</param>
		/// <returns><c>True</c> if a previous node is available, <c>false</c> if the reference key is invalid or there is no more node before it.</returns>
		public bool TryGetPreviousKey(TKey referenceKey, out TKey previousKey)
		{
			this.LockRead();
			try {
				// As there is no back pointer at the tree's nodes a previous sibling is searched and then
				// it is checked for having a last child node to be searched afterwards.
				TKey previousSiblingKey;
				// With a previous sibling, the result is that sibling's last child if it has one,
				// otherwise the sibling itself. Only one level below the sibling is examined.
				if (TableTreeHelper.GetPreviousSiblingKey(this, referenceKey, out previousSiblingKey)) {
					Node previousSiblingNode = this.GetNode(previousSiblingKey);
					uint childCount = previousSiblingNode.ChildCount;
					if (childCount > 0) {
						previousKey = previousSiblingNode.GetChildKey(childCount-1);
						return true;
					}
					else {
						previousKey = previousSiblingKey;
						return true;
					}
				}
				// Last fallback - previous node has to be the parent node, or no previous node exists.
				TKey parentKey = this.GetParentKey(referenceKey);
				// Without a previous sibling, the parent precedes the node. A top-level node whose
				// parent is NullKey has no predecessor.
				if (!TableModelHelper.IsNullKey(this.KeyGenerator, parentKey)) {
					previousKey = parentKey;
					return true;
				}
				previousKey = this.NullKey;
				return false;
			}
			finally {
				this.UnlockRead();
			}
		}

		/// <summary>
		/// Gets the key in the global context of the tree of a node's predecessor, which is the successor of the reference node
		/// when it were sorted linearly.
		/// </summary>
		/// <param name="referenceKey">Reference to resolve the node preceding it.</param>
		/// <param name="enterNodeFunc">A function that determines for each node whether or not to enter children of a node when searching them. In that
		/// situation only the first child node is encountered, otherwise the next sibling or other ancestor is searched.</param>
		/// <param name="nextKey">Receives the key of the node succeeding the specified node, if available.</param>
		/// <returns><c>True</c> if a next node is available, <c>false</c> if the reference key is invalid or there are no more nodes after it.</returns>
		public virtual bool TryGetNextKey(TKey referenceKey, Func<TKey, bool> enterNodeFunc, out TKey nextKey)
		{
			this.LockRead();
			try {
				// enterNodeFunc decides per node whether its children take part. When it returns
				// false for the reference node, its children are skipped and the search continues
				// with siblings and ancestors.
				if (enterNodeFunc(referenceKey)) {
					Node referenceNode = this.GetNode(referenceKey);
					if (referenceNode.ChildCount > 0) {
						nextKey = referenceNode.GetChildKey(0);
						return true;
					}
				}
				// Try siblings.
				TKey siblingKey;
				if (TableTreeHelper.GetNextSiblingKey(this, referenceKey, out siblingKey)) {
					nextKey = siblingKey;
					return true;
				}
				// Check ancestors' siblings.
				TKey parentKey = this.GetParentKey(referenceKey);
				while (!TableModelHelper.IsNullKey(this.KeyGenerator, parentKey)) {
					if (TableTreeHelper.GetNextSiblingKey(this, parentKey, out siblingKey)) {
						nextKey = siblingKey;
						return true;
					}
					parentKey = this.GetParentKey(parentKey);
				}
				// We're a node with no successor.
				nextKey = this.NullKey;
				return false;
			}
			finally {
				this.UnlockRead();
			}
		}
		
		/// <summary>
		/// Gets the key in the global context of the tree of a node's predecessor, which is the predecessor of the reference node
		/// when it were sorted linearly.
		/// </summary>
		/// <param name="referenceKey">Reference to resolve the node preceding it.</param>
		/// <param name="enterNodeFunc">A function that determines for each node whether or not to enter children of a node when searching them. In that
		/// situation only the last child node is encountered, otherwise the previous sibling or the parent node is returned.</param>
		/// <param name="previousKey">Receives the key of the node preceding the specified node, if available.</param>
		/// <returns><c>True</c> if a previous node is available, <c>false</c> if the reference key is invalid or there is no more node before it.</returns>
		public virtual bool TryGetPreviousKey(TKey referenceKey, Func<TKey, bool> enterNodeFunc, out TKey previousKey)
		{
			this.LockRead();
			try {
				// As there is no back pointer at the tree's nodes a previous sibling is searched and then
				// it is checked for having a last child node to be searched afterwards.
				TKey previousSiblingKey;
				if (TableTreeHelper.GetPreviousSiblingKey(this, referenceKey, out previousSiblingKey)) {
					// The previous sibling's last child is returned only if enterNodeFunc allows
					// entering that sibling and it has children. Otherwise the sibling itself is
					// the result.
					if (enterNodeFunc(previousSiblingKey)) {
						Node previousSiblingNode = this.GetNode(previousSiblingKey);
						uint childCount = previousSiblingNode.ChildCount;
						if (childCount > 0) {
							previousKey = previousSiblingNode.GetChildKey(childCount-1);
							return true;
						}
					}
					previousKey = previousSiblingKey;
					return true;
				}
				// Last fallback - previous node has to be the parent node, or no previous node exists.
				TKey parentKey = this.GetParentKey(referenceKey);
				if (!TableModelHelper.IsNullKey(this.KeyGenerator, parentKey)) {
					previousKey = parentKey;
					return true;
				}
				previousKey = this.NullKey;
				return false;
			}
			finally {
				this.UnlockRead();
			}
		}
        
		/// <summary>
		/// Gets the index of the node in the global context. This is valid for top-level nodes and simple models.
		/// </summary>
		/// <param name="nodeKey">The key of the node to get the index of.</param>
		public int GetNodeIndex(TKey nodeKey)
		{
			// This delegates to the root-context lookup, so it gives an index only for top-level
			// nodes and -1 for nested ones.
			return this.GetChildIndex(nodeKey);
		}
		
		/// <summary>
		/// See base class.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
            // The null check together with clearing the field makes a second Dispose call skip the
            // unsubscription.
            if (this.EventAccumulator != null) {
                this.EventAccumulator.Added -= this.EventAccumulatorOnAdded;
                this.EventAccumulator.Modified -= this.EventAccumulatorOnModified;
                this.EventAccumulator.Removed -= this.EventAccumulatorOnRemoved;
                this.EventAccumulator.Moved -= this.EventAccumulatorOnMoved;
                this.EventAccumulator = null;
            }
		}

		/// <summary>
		/// Emmits modified events for the nodes with the given keys.
		/// </summary>
		/// <param name="nodeKeys">Keys of the modified nodes.</param>
		public void EmitNodesModified(IEnumerable<TKey> nodeKeys)
		{
			this.EventAccumulator.OnModified(nodeKeys);
        }
    }
}
