/*
 * Describes a child-order change in a table tree in one of two forms: parent keys only, with no
 * new order, or one parent key mapped to its new ordered child keys. Readers list the parents,
 * then per parent take either the stored order alone or the stored order with the tree's current
 * children as fallback. Inputs are copied with ToArray, so later changes to the caller's sequence
 * are not seen.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

using ZALRIVO.Common.Collections;
using ZALRIVO.Common.Helpers;

namespace ZALRIVO.Common.Tables
{
  public class TableTreeNodesReorderedEventArgs<TKey> : EventArgs
    {
        /// <summary>
        /// Set only by the parent-keys constructor; the other form leaves it null and keeps its
        /// parent in the map.
        /// </summary>
        readonly TKey[] parentNodeKeys;

        readonly IDictionary<TKey, TKey[]> reorderedNodeKeysByParentNodeKey;


        public TableTreeNodesReorderedEventArgs(IEnumerable<TKey> parentNodeKeys)
        {
            if (parentNodeKeys != null)
            {
                this.parentNodeKeys = parentNodeKeys.ToArray();
            }
        }
        public TableTreeNodesReorderedEventArgs(TKey parentNodeKey, IEnumerable<TKey> orderedSubNodeKeys)
        {            
            // Dictionary throws on a null key, so where TKey admits null the map type that takes a
            // null key is used instead.
            if (TypeHelpers.IsNullableType<TKey>())
            {
                // A null child sequence is stored as null, meaning the parent is named but no new
                // order is given.
                this.reorderedNodeKeysByParentNodeKey = new DictionaryWithNullableKey<TKey, TKey[]> { { parentNodeKey, orderedSubNodeKeys != null ? orderedSubNodeKeys.ToArray() : null } };
            }
            else
            {
                this.reorderedNodeKeysByParentNodeKey = new Dictionary<TKey, TKey[]> { { parentNodeKey, orderedSubNodeKeys != null ? orderedSubNodeKeys.ToArray() : null } };
            }
        }


	public IEnumerable<TKey> EnumerateParentNodeKeys()
        {
            // The parent-keys form wins; otherwise the map's single key is yielded.
            if (this.parentNodeKeys != null)
            {
                foreach (TKey n in this.parentNodeKeys)
                {
                    yield return n;
                }
            }
            else
            {
                foreach (TKey n in this.reorderedNodeKeysByParentNodeKey.Keys)
                {
                    yield return n;
                }
            }
        }


        /// <summary>
        /// Returns null rather than an empty sequence when the parent has no stored order, so
        /// callers must null-check.
        /// </summary>
        public IEnumerable<TKey> GetEnumerableOrderedSubNodeKeys(TKey parentNodeKey)
        {
            TKey[] nodeKeys;
            if (this.reorderedNodeKeysByParentNodeKey != null && this.reorderedNodeKeysByParentNodeKey.TryGetValue(parentNodeKey, out nodeKeys) && nodeKeys != null)
            {
                return EnumeratorHelper.EnumerateEnumerable(nodeKeys);
            }
            return null;
        }


        public bool IsNewOrderAvailable(TKey parentNodeKey)
        {
            TKey[] nodeKeys;
            return 
                this.reorderedNodeKeysByParentNodeKey != null &&
                this.reorderedNodeKeysByParentNodeKey.TryGetValue(parentNodeKey, out nodeKeys) && 
                nodeKeys != null;
        }

        /// <summary>
        /// Yields nothing for a missing parent or a null order and never consults the tree.
        /// </summary>
        public IEnumerable<TKey> EnumerateOrderedSubNodeKeys(TKey parentNodeKey)
        {
            TKey[] nodeKeys;
            if (this.reorderedNodeKeysByParentNodeKey != null && this.reorderedNodeKeysByParentNodeKey.TryGetValue(parentNodeKey, out nodeKeys))
            {
                if (nodeKeys != null)
                {
                    foreach (var n in nodeKeys)
                    {
                        yield return n;
                    }
                }                
            }
        }


        /// <summary>
        /// When the stored order is null, or the args hold only parent keys, falls back to the
        /// tree's current child keys; a parent that is absent from the map yields nothing.
        /// </summary>
        public IEnumerable<TKey> EnumerateOrderedSubNodeKeys(TKey parentNodeKey, ITableTree<TKey> internalTableTree)
        {
            // Initialised because the short-circuit on a null map skips TryGetValue; with
            // parent-keys args that null sends every parent to the tree's current keys.
            TKey[] nodeKeys = null;
            if (this.reorderedNodeKeysByParentNodeKey == null || this.reorderedNodeKeysByParentNodeKey.TryGetValue(parentNodeKey, out nodeKeys))
            {
                if (nodeKeys != null)
                {
                    foreach (var n in nodeKeys)
                    {
                        yield return n;
                    }
                }
                else
                {
                    if (internalTableTree != null)
                    {
                        foreach (var n in internalTableTree.EnumerateKeys(parentNodeKey))
                        {
                            yield return n;
                        }
                    }
                }
            }
        }
	}
}
