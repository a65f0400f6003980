using System;
using System.Collections.Generic;

namespace ZALRIVO.Common.Tables
{
    public class TableTreeBuilder<TKey>
    {
        private readonly IMutableTableTree<TKey> tree;
        private readonly Stack<TKey> parentNodeKeyStack;
        private TKey parentNodeKey;

        public TableTreeBuilder(IMutableTableTree<TKey> tree)
        {
            this.tree = tree;

            parentNodeKeyStack = new Stack<TKey>();
            // NullKey marks the root level, so rows added before any Begin sit at the top.
            parentNodeKey = this.tree.NullKey;
        }

        /// <summary>
        /// Begins a new group with the specified contents, and makes it the parent of all items added until End
        /// is called.  Returns the key of the group node created.
        /// </summary>
        /// <param name="values">The values to be contained in the new group.</param>
        /// <returns>The key of the group node created.</returns>
        public TKey Begin(params object[] values)
        {
            // The local shadows the field: this.parentNodeKey is the current parent the new group
            // attaches to, and the local is the new group's key.
            var parentNodeKey = tree.AddNode(this.parentNodeKey, values);

            // Saves the outer parent before switching, so End restores it; the push must follow
            // AddNode so the stack only grows when a node was added.
            parentNodeKeyStack.Push(this.parentNodeKey);
            this.parentNodeKey = parentNodeKey;

            return parentNodeKey;
        }
        /// <summary>
        /// Ends the most recently Begun group.
        /// </summary>
        public void End()
        {
            // Pops without checking; calling End more times than Begin throws
            // InvalidOperationException from the empty stack.
            parentNodeKey = parentNodeKeyStack.Pop();
        }
        /// <summary>
        /// Ends the group belonging to the specified key.  This key must match the key of the last Begun group.
        /// </summary>
        /// <param name="nodeKey">The key of the node to be ended.</param>
        public void End(TKey nodeKey)
        {
            // Only the innermost open group can be ended; a mismatched key leaves the stack and
            // current parent unchanged.
            if (tree.KeyGenerator.Equals(nodeKey, parentNodeKey))
            {
                parentNodeKey = parentNodeKeyStack.Pop();
            }
            else throw new ArgumentException("Ended group node key doesn't match the node key stack", "nodeKey");
        }
        /// <summary>
        /// Adds a new non-group node with the specified values to the table at the node level of
        /// the last begun group.
        /// </summary>
        /// <param name="values">The values to be included in the new node.</param>
        /// <returns>The key of the new node in the tree.</returns>
        public TKey Append(params object[] values)
        {
            return tree.AddNode(parentNodeKey, values);
        }
    }
}
