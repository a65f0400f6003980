/*
 * Builds a StorableTree by adding each node under a current parent key, nesting groups through a
 * stack of saved parent keys. BeginGroup adds a node and makes it the parent, PushGroup makes an
 * existing key the parent, and each needs a matching EndGroup.
 */
using System.Collections.Generic;

namespace ZALRIVO.Common.Collections.StorableTree
{
    public abstract class AbstractStorableTreeBuilder<TKey, TValue>
    {
        public StorableTree<TKey, TValue> Tree { get; private set; }
        /// <summary>
        /// Starts as default(TKey), so top-level nodes are added under that key.
        /// </summary>
        protected TKey CurrentParentNodeKey { get; private set; }
        private readonly Stack<TKey> parentNodeKeyStack = new Stack<TKey>();

        protected AbstractStorableTreeBuilder(StorableTree<TKey, TValue> tree)
        {
            Tree = tree;
        }

        protected void PushGroup(TKey groupNodeKey)
        {
            parentNodeKeyStack.Push(CurrentParentNodeKey);
            CurrentParentNodeKey = groupNodeKey;
        }

        protected TKey BeginGroup(TValue value)
        {
            TKey groupNodeKey = GetNextNodeKey();
            Tree.Add(CurrentParentNodeKey, groupNodeKey, value);

            parentNodeKeyStack.Push(CurrentParentNodeKey);
            CurrentParentNodeKey = groupNodeKey;

            return groupNodeKey;
        }

        protected void EndGroup()
        {
            // An unmatched call empties the stack, and Pop then throws InvalidOperationException.
            CurrentParentNodeKey = parentNodeKeyStack.Pop();
        }

        protected virtual TKey Add(TValue value)
        {
            TKey nodeKey = GetNextNodeKey();
            Tree.Add(CurrentParentNodeKey, nodeKey, value);
            return nodeKey;
        }

        /// <summary>
        /// Supplies the key for each new node from BeginGroup and Add.
        /// </summary>
        protected abstract TKey GetNextNodeKey();
    }
}
