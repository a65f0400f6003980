/*
 * Routes table-model operations by the model's runtime shape: an ITableTree gets tree navigation,
 * often through TableTreeHelper, while an ITableCollection is treated as one flat level of rows
 * under the null key. Models of neither kind mostly get false, zero, null or an empty sequence.
 * The next/previous-key methods and the three-argument GetNodeDepth hold the tree's read lock
 * across the key check and the lookup, so both see the same state. The GetNodeKeyAtIndex overloads
 * share a ref counter of visible nodes in display order, which lets nested and follow-up calls
 * continue counting where the last one stopped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALRIVO.Common.Traversal;

namespace ZALRIVO.Common.Tables
{
	/// <summary>
	/// Keeps no state; every method works only on the model and arguments it is given.
	/// </summary>
	public static class TableModelHelper<TKey>
	{
		public static void AddEnumValues(IMutableTableCollection<TKey> model, Type enumType)
		{
			// A type that is not an enum is ignored, and the model is left unchanged.
			if (enumType.IsEnum)
			{
				// Each enum member becomes a one-column row, added in the order Enum.GetValues
				// returns.
				foreach (object value in Enum.GetValues(enumType)) model.AddRow(new object[] { value });
			}
		}

		public static bool ContainsValue(ITableModel<TKey> model, object value, uint columnIndex)
		{
			foreach (object v in model.EnumerateValues(columnIndex))
			{
				// ReferenceEquals matches the same instance, including null against null, without
				// calling any Equals override.
				if (ReferenceEquals(v, value)) return true;
				// object.Equals handles null on either side and otherwise calls v.Equals, so two
				// separately boxed 3s still match; the scan stops at the first hit.
				if (Equals(v, value)) return true;
			}
			return false;
		}

		public static object GetValue(ITableModel<TKey> model, TKey nodeKey, uint columnIndex)
		{
			// A null model gives null instead of throwing.
			if (model != null)
				return model.GetValue(nodeKey, columnIndex);
			return null;
		}

		public static bool GetNextKey(ITableModel<TKey> model, TKey referenceKey, Func<TKey, bool> enterNodeFunc, out TKey nextKey)
		{
			ITableTree<TKey> tree = model as ITableTree<TKey>;
			if (tree != null)
			{
				try
				{
					// The lock is held across ContainsKey and TryGetNextKey so the key cannot be
					// removed between the check and the step; finally releases it even if
					// enterNodeFunc throws.
					tree.LockRead();
					// An unknown reference key gives false and the default key without calling
					// TryGetNextKey.
					if (tree.ContainsKey(referenceKey))
						return tree.TryGetNextKey(referenceKey, enterNodeFunc, out nextKey);
					nextKey = default(TKey);
					return false;
				}
				finally
				{
					tree.UnlockRead();
				}
			}

			ITableCollection<TKey> collection = model as ITableCollection<TKey>;
			if (collection != null)
			{
				// Collections are checked without a lock, and enterNodeFunc is not used because
				// rows have no children to enter.
				if (collection.ContainsKey(referenceKey))
					return collection.TryGetNextKey(referenceKey, out nextKey);
				nextKey = default(TKey);
				return false;
			}
			nextKey = default(TKey);
			return false;
		}

		/// <summary>
		/// Mirrors GetNextKey in the opposite direction, with the same lock, key check and
		/// fallbacks.
		/// </summary>
		public static bool GetPreviousKey(ITableModel<TKey> model, TKey referenceKey, Func<TKey, bool> enterNodeFunc, out TKey previousKey)
		{
			ITableTree<TKey> tree = model as ITableTree<TKey>;
			if (tree != null)
			{
				try
				{
					tree.LockRead();
					if (tree.ContainsKey(referenceKey))
						return tree.TryGetPreviousKey(referenceKey, enterNodeFunc, out previousKey);
					previousKey = default(TKey);
					return false;
				}
				finally
				{
					tree.UnlockRead();
				}
			}

			ITableCollection<TKey> collection = model as ITableCollection<TKey>;
			if (collection != null)
			{
				if (collection.ContainsKey(referenceKey))
					return collection.TryGetPreviousKey(referenceKey, out previousKey);
				previousKey = default(TKey);
				return false;
			}
			previousKey = default(TKey);
			return false;
		}

		public static IEnumerable<Tuple<TKey, object[]>> EnumerateKeyValueTuplesForRemoval(ITableModel<TKey> model, TKey parentNodeKey)
		{
			// Only trees produce tuples; for any other model the sequence is empty, and nothing
			// runs until it is enumerated.
			ITableTree<TKey> tree = model as ITableTree<TKey>;
			if (tree != null)
			{
				foreach (Tuple<TKey, object[]> tuple in TableTreeHelper.EnumerateKeyValueTuplesForRemoval(tree, parentNodeKey))
					yield return tuple;
			}
		}

		public static bool GetNodeIndex(ITableModel<TKey> model, TKey nodeKey, bool includeRootNode, Func<TKey, bool> enterNodeFunction, out uint nodeIndex)
		{
			ITableTree<TKey> tree = model as ITableTree<TKey>;
			if (tree != null)
				return TableTreeHelper.GetNodeIndex<TKey>(tree, nodeKey, includeRootNode, enterNodeFunction, out nodeIndex);

			ITableCollection<TKey> collection = model as ITableCollection<TKey>;
			if (collection != null)
			{
				// The index is the row position; for example 2 gives nodeIndex 2 and true, while
				// -1 (not found) gives 0 and false.
				int childIdx = collection.GetChildIndex(nodeKey);
				if (childIdx >= 0)
				{
					nodeIndex = (uint) childIdx;
					return true;
				}
			}
			nodeIndex = 0u;
			return false;
		}

		public static IEnumerable<TKey> EnumerateSubNodeKeysRecursiveRootToLeaves(ITableModel<TKey> model, TKey parentNodeKey)
		{
			ITableTree<TKey> tree = model as ITableTree<TKey>;
			if (tree != null)
			{
				foreach (TKey nodeKey in TableTreeHelper.EnumerateSubNodeKeysRecursiveRootToLeaves(tree, parentNodeKey))
					yield return nodeKey;
				// yield break stops a tree model from also falling into the flat branch below.
				yield break;
			}

			// In a flat model only the null key acts as parent of every row; any other parent key
			// gives an empty sequence.
			if (TableModelHelper.IsNullKey(model.KeyGenerator, parentNodeKey))
			{
				foreach (TKey nodeKey in model.EnumerateKeys())
					yield return nodeKey;
			}
		}

		public static IEnumerable<TKey> EnumerateSubNodeKeysRecursiveLeavesToRoot(ITableModel<TKey> model, TKey parentNodeKey)
		{
			ITableTree<TKey> tree = model as ITableTree<TKey>;
			if (tree != null)
			{
				foreach (TKey nodeKey in TableTreeHelper.EnumerateSubNodeKeysRecursiveLeavesToRoot(tree, parentNodeKey))
					yield return nodeKey;
				yield break;
			}

			// A flat model has one level, so this order is the same as in the root-to-leaves
			// method.
			if (TableModelHelper.IsNullKey(model.KeyGenerator, parentNodeKey))
			{
				foreach (TKey nodeKey in model.EnumerateKeys())
					yield return nodeKey;
			}
		}

		public static bool Traverse(ITableModel<TKey> model, ITableModelVisitor<TKey> visitor)
		{
			ITableTree<TKey> tree = model as ITableTree<TKey>;
			if (tree != null)
				return TableTreeHelper.Traverse<TKey>(tree, tree.NullKey, visitor);

			ITableCollection<TKey> collection = model as ITableCollection<TKey>;
			return collection != null && TableCollectionHelper<TKey>.Traverse(collection, visitor);
		}

		public static bool Traverse(ITableModel<TKey> model, TKey nodeKey, ITableModelVisitor<TKey> visitor)
		{
			ITableTree<TKey> tree = model as ITableTree<TKey>;
			if (tree != null)
				return TableTreeHelper.Traverse<TKey>(tree, nodeKey, visitor);

			ITableCollection<TKey> collection = model as ITableCollection<TKey>;
			if (collection != null)
			{
				// A flat model can only be walked from the null key; any other start key throws
				// ArgumentException.
				if (TableModelHelper.IsNullKey(collection.KeyGenerator, nodeKey))
					return TableCollectionHelper<TKey>.Traverse(collection, visitor);
				throw new ArgumentException("nodeKey can't be != model.NullKey, when model is ITableCollection");
			}
			return false;
		}

		public static bool TraverseSubNodes(ITableModel<TKey> model, TKey parentNodeKey, ITableModelVisitor<TKey> visitor)
		{
			ITableTree<TKey> tree = model as ITableTree<TKey>;
			if (tree != null)
				return TableTreeHelper.TraverseSubNodes<TKey>(tree, parentNodeKey, visitor, TraversalMode.VisitEnterLeave);

			ITableCollection<TKey> collection = model as ITableCollection<TKey>;
			if (collection != null)
			{
				if (TableModelHelper.IsNullKey(collection.KeyGenerator, parentNodeKey))
					return TableCollectionHelper<TKey>.Traverse(collection, visitor);
				throw new ArgumentException("nodeKey can't be != model.NullKey, when model is ITableCollection");
			}
			return false;
		}

		public static bool GetNodeKeyAtIndex(ITableModel<TKey> model, Func<TKey, bool> enterNodeFunction,
		                                     uint nodeIndex,
		                                     out TKey nodeKey,
		                                     ref uint currentNodeIndex, TKey parentKey, bool nullKeyIsVisible)
		{
			// Walks visible nodes in display order, raising currentNodeIndex once per node until
			// it equals nodeIndex, and descends only into children for which enterNodeFunction
			// returns true. For example, with the root visible, the counter at 0 and an expanded
			// child A ahead of B, the root is index 0 and A is 1, and the counter is 2 when the
			// search enters A.
			ITableTree<TKey> tree = model as ITableTree<TKey>;
			if (tree != null)
			{
				// The null-key root takes an index of its own only when nullKeyIsVisible is true.
				if (TableModelHelper.IsNullKey(tree.KeyGenerator, parentKey) && nullKeyIsVisible)
				{
					if (currentNodeIndex == nodeIndex)
					{
						nodeKey = parentKey;
						return true;
					}
					currentNodeIndex++;
					// A visible root that is not entered ends the search with false and the null
					// key, after the counter has already moved past the root.
					if (!enterNodeFunction(parentKey))
					{
						nodeKey = tree.NullKey;
						return false;
					}
				}
				foreach (TKey subKey in tree.EnumerateKeys(parentKey))
				{
					if (currentNodeIndex == nodeIndex)
					{
						nodeKey = subKey;
						return true;
					}
					currentNodeIndex++;
					// The counter is passed by ref, so the recursive call keeps counting where
					// this loop stopped.
					if (enterNodeFunction(subKey) && TableTreeHelper.GetNodeKeyAtIndex(tree, enterNodeFunction, nodeIndex, out nodeKey, ref currentNodeIndex, subKey))
						return true;
				}
			}

			// Also reached when a tree finds no match; if the model is a collection as well, its
			// rows are searched with the advanced counter.
			ITableCollection<TKey> collection = model as ITableCollection<TKey>;
			if (collection != null)
			{
				// deltaIdx is the remaining row offset, for example nodeIndex 5 and counter 3 give
				// row 2. If the counter is already past nodeIndex, the unsigned subtraction wraps
				// to a large value, the Count test fails and the rows are skipped.
				uint deltaIdx = nodeIndex - currentNodeIndex;
				if (collection.Count > deltaIdx && collection.GetNodeKeyAtIndex(deltaIdx, out nodeKey))
				{
					currentNodeIndex += deltaIdx;
					return true;
				}
				// On a miss the counter moves past every row, so a caller can keep counting after
				// this model.
				currentNodeIndex += collection.Count;
			}
			nodeKey = model.NullKey;
			return false;
		}

		/// <summary>
		/// Same search as the overload above, without the separate step for a visible root.
		/// </summary>
		public static bool GetNodeKeyAtIndex(ITableModel<TKey> model, Func<TKey, bool> enterNodeFunction,
		                                     uint nodeIndex,
		                                     out TKey nodeKey,
		                                     ref uint currentNodeIndex, TKey parentKey)
		{
			ITableTree<TKey> tree = model as ITableTree<TKey>;
			if (tree != null)
			{
				foreach (TKey subKey in tree.EnumerateKeys(parentKey))
				{
					if (currentNodeIndex == nodeIndex)
					{
						nodeKey = subKey;
						return true;
					}
					currentNodeIndex++;
					if (enterNodeFunction(subKey) && TableTreeHelper.GetNodeKeyAtIndex(tree, enterNodeFunction, nodeIndex, out nodeKey, ref currentNodeIndex, subKey))
						return true;
				}
			}

			ITableCollection<TKey> collection = model as ITableCollection<TKey>;
			if (collection != null)
			{
				uint deltaIdx = nodeIndex - currentNodeIndex;
				if (collection.Count > deltaIdx && collection.GetNodeKeyAtIndex(deltaIdx, out nodeKey))
				{
					currentNodeIndex += deltaIdx;
					return true;
				}
				currentNodeIndex += collection.Count;
			}
			nodeKey = model.NullKey;
			return false;
		}

		/// <summary>
		/// Descends into every subtree, since there is no enterNodeFunction to stop it.
		/// </summary>
		public static bool GetNodeKeyAtIndex(ITableModel<TKey> model,
		                                     uint nodeIndex, out TKey nodeKey, ref uint currentNodeIndex, TKey parentKey)
		{
			ITableTree<TKey> tree = model as ITableTree<TKey>;
			if (tree != null)
			{
				foreach (TKey subKey in tree.EnumerateKeys(parentKey))
				{
					if (currentNodeIndex == nodeIndex)
					{
						nodeKey = subKey;
						return true;
					}
					currentNodeIndex++;
					if (TableTreeHelper.GetNodeKeyAtIndex(tree, nodeIndex, out nodeKey, ref currentNodeIndex, subKey))
						return true;
				}
			}

			ITableCollection<TKey> collection = model as ITableCollection<TKey>;
			if (collection != null)
			{
				uint deltaIdx = nodeIndex - currentNodeIndex;
				if (collection.Count > deltaIdx && collection.GetNodeKeyAtIndex(deltaIdx, out nodeKey))
				{
					// The row is looked up at its offset from currentNodeIndex; setting the counter
					// to nodeIndex equals adding that offset.
					currentNodeIndex = nodeIndex;
					return true;
				}
				currentNodeIndex += collection.Count;
			}
			nodeKey = model.NullKey;
			return false;
		}

		public static uint GetChildCount(ITableModel<TKey> model, TKey nodeKey)
		{
			ITableTree<TKey> tree = model as ITableTree<TKey>;
			// Flat and other models report 0 children for any key.
			if (tree != null) return tree.GetChildCount(nodeKey);
			return 0u;
		}

		public static ICollectionPath GetNodePath(ITableModel<TKey> model, TKey nodeKey)
		{
			ITableTree<TKey> tree = model as ITableTree<TKey>;
			if (tree != null)
				return tree.GetNodePath(nodeKey);

			ITableCollection<TKey> collection = model as ITableCollection<TKey>;
			if (collection != null)
				return collection.GetNodePath(nodeKey);
			// Null when the model is neither a tree nor a collection.
			return null;
		}

		public static int GetNodeDepth(ITableModel<TKey> model, TKey nodeKey)
		{
			ITableTree<TKey> tree = model as ITableTree<TKey>;
			// Non-tree models report depth 0 for any key, whether or not it exists.
			if (tree != null) return tree.GetNodeDepth(nodeKey);
			return 0;
		}

		public static bool GetNodeDepth(ITableModel<TKey> model, TKey nodeKey, bool rootNodeIsVisible, out uint depth)
		{
			// A key that is missing gives false with depth 0, whatever the model kind.
			if (model.ContainsKey(nodeKey))
			{
				ITableTree<TKey> tree = model as ITableTree<TKey>;
				if (tree != null)
				{
					int d = tree.GetNodeDepth(nodeKey);
					if (d >= 0)
					{
						// For example, a tree depth of 2 with a visible root gives 3.
						depth = (uint) d + (rootNodeIsVisible ? 1u : 0u);
						return true;
					}
					depth = 0u;
					return false;
				}
				depth = 0u;
				// An existing row in a non-tree model always has depth 0.
				return true;
			}
			depth = 0u;
			return false;
		}

		public static int GetNodeDepth(ITableModel<TKey> model, TKey nodeKey, bool rootNodeIsVisible)
		{
			ITableTree<TKey> tree = model as ITableTree<TKey>;
			if (tree != null)
			{
				try
				{
					tree.LockRead();
					if (tree.ContainsKey(nodeKey))
					{
						int d = tree.GetNodeDepth(nodeKey);
						if (d >= 0)
							return d + (rootNodeIsVisible ? 1 : 0);
					}
					// -1 covers both an unknown key and a negative depth from the tree.
					return -1;
				}
				finally
				{
					tree.UnlockRead();
				}
			}
			
			// Non-tree models give 0 without checking whether the key exists.
			return 0;
		}

		public static bool IsParentOf(ITableModel<TKey> model, TKey parentKey, TKey referenceKey)
		{
			ITableTree<TKey> tree = model as ITableTree<TKey>;
			// ITableCollection<TKey> doesn't have a parent concept
			return tree != null && TableTreeHelper.IsParentOf<TKey>(tree, parentKey, referenceKey);
		}

		public static bool GetFirstNodeKey(ITableModel<TKey> model, Func<TKey, bool> enterNodeFunction, out TKey nodeKey)
		{
			if (model != null)
			{
				ITableTree<TKey> tree = model as ITableTree<TKey>;
				if (tree != null)
				{
					return TableTreeHelper.GetFirstNodeKey(tree, enterNodeFunction, out nodeKey);
				}
				// In a flat model the first key accepted by enterNodeFunction wins; if none is
				// accepted the result is false.
				if (enterNodeFunction != null)
				{
					foreach (TKey key in model.EnumerateKeys())
					{
						// firstKey is visible
						if (enterNodeFunction(key))
						{
							nodeKey = key;
							return true;
						}
					}
					nodeKey = default(TKey);
					return false;
				}
				// The loop returns on its first key, so only an empty model falls through to
				// default and false.
				foreach (TKey key in model.EnumerateKeys())
				{
					nodeKey = key;
					return true;
				}
			}
			nodeKey = default(TKey);
			return false;
		}

		public static bool GetLastNodeKey(ITableModel<TKey> model, Func<TKey, bool> enterNodeFunction, out TKey nodeKey)
		{
			if (model != null)
			{
				ITableTree<TKey> tree = model as ITableTree<TKey>;
				if (tree != null)
				{
					return TableTreeHelper.GetLastNodeKey(tree, enterNodeFunction, out nodeKey);
				}

				if (enterNodeFunction != null)
				{
					// Reverse reads the whole key sequence into a buffer before yielding the last
					// key.
					foreach (TKey key in model.EnumerateKeys().Reverse())
					{
						if (enterNodeFunction(key))
						{
							nodeKey = key;
							return true;
						}
					}
					nodeKey = default(TKey);
					return false;					
				}
				foreach (TKey key in model.EnumerateKeys().Reverse())
				{
					nodeKey = key;
					return true;
				}
			}
			nodeKey = default(TKey);
			return false;
		}

		public static bool IsNullKey(ITableModel<TKey> model, TKey nodeKey)
		{
			if (model != null)
				return EqualityComparer<TKey>.Default.Equals(nodeKey, model.KeyGenerator.NullKey);
			// Without a model, default(TKey) is treated as the null key.
			return EqualityComparer<TKey>.Default.Equals(nodeKey, default(TKey));
		}

		public static TKey GetNullKey(ITableModel<TKey> model)
		{
			if (model != null)
				return model.KeyGenerator.NullKey;
			return default(TKey);
		}

		public static bool ContainsKey(ITableModel<TKey> model, TKey nodeKey)
		{
			return model != null && model.ContainsKey(nodeKey);
		}

		public static bool KeysAreEqual(ITableModel<TKey> model, TKey key1, TKey key2)
		{
			if (model != null)
				return ((IEqualityComparer<TKey>) model.KeyGenerator).Equals(key1, key2);
			return object.Equals(key1, key2);
		}

		public static void RegisterEvents(ITableModel<TKey> model,
		                                  EventHandler<TableModelNodeEventArgs<TKey>> nodesAddedEventHandler,
		                                  EventHandler<TableModelNodeEventArgs<TKey>> nodesModifiedEventHandler,
		                                  EventHandler<TableModelNodeEventArgs<TKey>> nodesWillBeRemovedEventHandler,
		                                  EventHandler<TableModelNodesRemovedEventArgs<TKey>> nodesRemovedEventHandler)
		{
			// Null handlers are skipped; to detach, UnregisterEvents must receive equal delegates
			// for the same events.
			if (nodesAddedEventHandler != null) model.NodesAdded += nodesAddedEventHandler;
			if (nodesModifiedEventHandler != null) model.NodesModified += nodesModifiedEventHandler;
			if (nodesWillBeRemovedEventHandler != null) model.NodesWillBeRemoved += nodesWillBeRemovedEventHandler;
			if (nodesRemovedEventHandler != null) model.NodesRemoved += nodesRemovedEventHandler;
		}

		public static void UnregisterEvents(ITableModel<TKey> model,
		                                    EventHandler<TableModelNodeEventArgs<TKey>> nodesAddedEventHandler,
											EventHandler<TableModelNodeEventArgs<TKey>> nodesModifiedEventHandler,
		                                    EventHandler<TableModelNodeEventArgs<TKey>> nodesWillBeRemovedEventHandler,
		                                    EventHandler<TableModelNodesRemovedEventArgs<TKey>> nodesRemovedEventHandler)
		{
			if (nodesAddedEventHandler != null) model.NodesAdded -= nodesAddedEventHandler;
			if (nodesModifiedEventHandler != null) model.NodesModified -= nodesModifiedEventHandler;
			if (nodesWillBeRemovedEventHandler != null) model.NodesWillBeRemoved -= nodesWillBeRemovedEventHandler;
			if (nodesRemovedEventHandler != null) model.NodesRemoved -= nodesRemovedEventHandler;
		}

		public static bool GetNodeKey(ITableModel<TKey> model, object value, uint columnIndex, out TKey nodeKey, Func<object, object, bool> equalityComparisonFunction)
		{
			uint columnCount = model.ColumnCount;
			// A columnIndex at or above ColumnCount throws before any row is read.
			if (columnIndex < columnCount)
			{
				foreach (TKey candidate in model.EnumerateKeys())
				{
					object candidateValue = model.GetValue(candidate, columnIndex);
					// The searched value is passed first and the candidate second; the first match
					// in EnumerateKeys order wins, and no match gives NullKey with false.
					if (equalityComparisonFunction(value, candidateValue))
					{
						nodeKey = candidate;
						return true;
					}
				}
				nodeKey = model.NullKey;
				return false;
			}
			throw new ArgumentOutOfRangeException("columnIndex");
		}
	}
}
