using ZALRIVO.Common.Traversal;
using ZALRIVO.Common.Helpers;
using ZALRIVO.Common.Tables.Visitors;
using ZALRIVO.Common.Tables.Traversal;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZALRIVO.Common.Tables
{
    public static class TableTreeHelper
    {
        /// <summary>
        /// Utility function to recursively travers a tree or sub-tree.
        /// It visits the node specified by the key and all of its descendant nodes.
        /// It stops the visiting and traversing when the invoked visit-function returns false.
        /// The return value reflects if the traversing finished or was interrupted.
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <param name="tree"></param>
        /// <param name="nodeKey"></param>
        /// <param name="visitor"></param>
        /// <returns></returns>
        public static bool Traverse<TKey>(ITableTree<TKey> tree, TKey nodeKey, ITableModelVisitor<TKey> visitor)
        {
            // Visit runs before Enter, so a node is visited even if the visitor declines to enter
            // it. A false from Visit stops the whole traversal at once.
            if (!visitor.Visit(tree, nodeKey)) // Visit node only if the node entered
            {
                return false; // stop traversal
            }

            if (visitor.Enter(tree, nodeKey)) // enter sub node
            {
                if (!TraverseSubNodes(tree, nodeKey, visitor)) // Continue visiting the subnodes - recursively!
                {
                    return false; // stop traversal
                }

                // Leave is only reached when every descendant completed. An interrupted traversal
                // never calls Leave for the open nodes.
                visitor.Leave(tree, nodeKey); // leave sub nodes
            }

            return true;
        }

        /// <summary>
        /// Utility function to recursively travers the sub-nodes of the node specified by the key.
        /// It does not visit the node specified by the key but it visits all descendant nodes.
        /// It stops the visiting and traversing when the invoked visit-function returns false.
        /// The return value reflects if the traversing finished or was interrupted.
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <param name="tree"></param>
        /// <param name="nodeKey"></param>
        /// <param name="visitor"></param>
        /// <returns></returns>
        public static bool TraverseSubNodes<TKey>(ITableTree<TKey> tree, TKey nodeKey, ITableModelVisitor<TKey> visitor, TraversalMode traversalMode = TraversalMode.VisitEnterLeave)
        {
            // Unknown modes return false, which callers cannot tell apart from an interrupted
            // traversal.
            switch (traversalMode)
            {
                case TraversalMode.VisitEnterLeave:
                    {
                        foreach (TKey subNodeKey in tree.EnumerateKeys(nodeKey))
                        {
                            if (!visitor.Visit(tree, subNodeKey))
                            {
                                return false; // => stop iterator
                            }

                            if (visitor.Enter(tree, subNodeKey))
                            {
                                // The recursion calls the default mode, so nested levels always
                                // use VisitEnterLeave regardless of the mode given.
                                if (!TraverseSubNodes(tree, subNodeKey, visitor)) // recursion!
                                {
                                    return false; // stop traversal
                                }

                                visitor.Leave(tree, subNodeKey);
                            }
                        }
                        return true;
                    }

                case TraversalMode.EnterVisitLeave:
                    {
                        foreach (TKey subNodeKey in tree.EnumerateKeys(nodeKey))
                        {
                            // In this mode a node that is not entered is never visited either.
                            if (visitor.Enter(tree, subNodeKey))
                            {
                                if (!visitor.Visit(tree, subNodeKey))
                                {
                                    return false; // => stop iterator
                                }

                                if (!TraverseSubNodes(tree, subNodeKey, visitor, traversalMode)) // recursion!
                                {
                                    return false; // stop traversal
                                }

                                visitor.Leave(tree, subNodeKey);
                            }
                        }
                        return true;
                    }

                case TraversalMode.EnterLeaveVisit:
                    {
                        foreach (TKey subNodeKey in tree.EnumerateKeys(nodeKey))
                        {
                            if (visitor.Enter(tree, subNodeKey))
                            {
                                if (!TraverseSubNodes(tree, subNodeKey, visitor, traversalMode)) // recursion!
                                {
                                    return false; // stop traversal
                                }

                                // Post-order: the node is visited only after its subtree and
                                // Leave, so children are visited before parents.
                                visitor.Leave(tree, subNodeKey);

                                if (!visitor.Visit(tree, subNodeKey))
                                {
                                    return false; // => stop iterator
                                }
                            }
                        }
                        return true;
                    }

                default:
                    return false;
            }            
        }

        /// <summary>
        /// Utility function to recursively travers a tree or sub-tree.
        /// It visits the node specified by the key and all of its descendant nodes.
        /// It stops the visiting and traversing when the invoked visit-function returns false.
        /// The return value reflects if the traversing finished or was interrupted.
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <param name="tree"></param>
        /// <param name="nodeKey"></param>
        /// <param name="visitFunction"></param>
        /// <returns></returns>
        public static bool Traverse<TKey>(ITableTree<TKey> tree, TKey nodeKey, Func<ITableTree<TKey>, TKey, bool> visitFunction)
        {
            if (!visitFunction(tree, nodeKey)) // Visit node only if the node entered
            {
                return false; // stop traversal
            }

            if (!TraverseSubNodes(tree, nodeKey, visitFunction)) // Continue visiting the subnodes - recursively!
            {
                return false; // stop traversal
            }

            return true;
        }

        /// <summary>
        /// Utility function to recursively travers the sub-nodes of the node specified by the key.
        /// It does not visit the node specified by the key but it visits all descendant nodes.
        /// It stops the visiting and traversing when the invoked visit-function returns false.
        /// The return value reflects if the traversing finished or was interrupted.
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <param name="tree"></param>
        /// <param name="nodeKey"></param>
        /// <param name="visitFunction"></param>
        /// <returns></returns>
        public static bool TraverseSubNodes<TKey>(ITableTree<TKey> tree, TKey nodeKey, Func<ITableTree<TKey>, TKey, bool> visitFunction)
        {
            foreach (TKey subNodeKey in tree.EnumerateKeys(nodeKey))
            {
                // Without Enter, every descendant is visited in pre-order until the function
                // returns false.
                if (!visitFunction(tree, subNodeKey))
                {
                    return false; // => stop iterator
                }

                if (!TraverseSubNodes(tree, subNodeKey, visitFunction)) // recursion!
                {
                    return false; // stop traversal
                }
            }

            return true;
        }

        /// <summary>
        /// If the reference node key is a sub node key of the (parent) tree node key this function returns true.
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <param name="tree"></param>
        /// <param name="parentKey"></param>
        /// <param name="referenceKey"></param>
        /// <returns></returns>
        public static bool IsParentOf<TKey>(ITableTree<TKey> tree, TKey parentKey, TKey referenceKey)
        {
            // The search walks the ancestors of referenceKey upward until it reaches the null
            // root. A node is never its own parent, so parentKey equal to referenceKey returns
            // true only if the key repeats in its own ancestry. A null parentKey matches every
            // non-null reference, because the walk ends on the root.
            while (!TableModelHelper.IsNullKey<TKey>(tree.KeyGenerator, referenceKey))
            {
                referenceKey = tree.GetParentKey(referenceKey);
                if (tree.KeyGenerator.Equals(referenceKey, parentKey))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// This works like IsParentOf, but stops before the null root, so a null parentKey never
        /// matches here. On return, referenceKey holds the matching ancestor, or the topmost
        /// non-null ancestor reached when there is no match. It stays unchanged for a null input.
        /// </summary>
        public static bool IsParentOf<TKey>(ITableTree<TKey> tree, TKey parentKey, ref TKey referenceKey)
        {
            if (!TableModelHelper.IsNullKey<TKey>(tree.KeyGenerator, referenceKey))
            {
                TKey key = tree.GetParentKey(referenceKey);
                do
                {
                    referenceKey = key;
                    if (tree.KeyGenerator.Equals(referenceKey, parentKey))
                    {
                        return true;
                    }

                    key = tree.GetParentKey(referenceKey);
                }
                while (!TableModelHelper.IsNullKey<TKey>(tree.KeyGenerator, key));          
            }
            return false;
        }

        /// <summary>
        /// The walk includes nodeKey itself, so a node counts as having itself as parent. This uses
        /// object Equals, not the tree's KeyGenerator comparison used elsewhere.
        /// </summary>
        public static bool HasParent<TKey>(ITableTree<TKey> tree, TKey nodeKey, TKey parentKey)
        {
            foreach (var key in EnumerateKeysFromNodeToRoot(tree, nodeKey))
            {
                if (key.Equals(parentKey))
                {
                    return true;
                }
            }

            return false;
        }

        public static bool HasParent<TKey>(ITableTree<TKey> tree, TKey nodeKey, IEnumerable<TKey> parentKeys)
        {
            // The keys are converted to a set once, so each ancestor check is a lookup instead of
            // a scan over parentKeys.
            ISet<TKey> set = TypeHelpers.ToSet(parentKeys);

            foreach (var key in EnumerateKeysFromNodeToRoot(tree, nodeKey))
            {
                if (set.Contains(key))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only the first direct child of parentKey is returned. enterNodeFunction is called for it
        /// when it has children, but its result is ignored and the search does not descend. Returns
        /// false with the null key when parentKey has no children.
        /// </summary>
        public static bool GetFirstNodeKey<TKey>(ITableTree<TKey> tree, Func<TKey, bool> enterNodeFunction, out TKey nodeKey, TKey parentKey)
        {
            foreach (var key in tree.EnumerateKeys(parentKey))
            {
                if (tree.GetChildCount(key) > 0)
                {
                    enterNodeFunction(key);
                }

                nodeKey = key;
                return true;
            }

            nodeKey = tree.NullKey;
            return false;
        }

        public static bool GetFirstNodeKey<TKey>(ITableTree<TKey> tree, Func<TKey, bool> enterNodeFunction, out TKey nodeKey)
        {
            if (tree != null)
            {
                return GetFirstNodeKey(tree, enterNodeFunction, out nodeKey, tree.NullKey);
            }

            nodeKey = default(TKey);
            return false;
        }

        /// <summary>
        /// Children are enumerated in reverse. The search descends into the last child that
        /// enterNodeFunction accepts, until it reaches one without children. Rejected children are
        /// skipped in favour of earlier siblings.
        /// </summary>
        public static bool GetLastNodeKey<TKey>(ITableTree<TKey> tree, Func<TKey, bool> enterNodeFunction, out TKey nodeKey, TKey parentKey)
        {
            foreach (var key in tree.EnumerateKeys(parentKey, true))
            {
                if (enterNodeFunction(key))
                {
                    if (tree.GetChildCount(key) > 0)
                    {
                        // If the accepted child has children but the recursion finds none it
                        // accepts, the overall result is false. The search does not fall back to
                        // the child itself.
                        return GetLastNodeKey(tree, enterNodeFunction, out nodeKey, key);
                    }

                    nodeKey = key;
                    return true;
                }
            }

            nodeKey = tree.NullKey;
            return false;
        }

        public static bool GetLastNodeKey<TKey>(ITableTree<TKey> tree, Func<TKey, bool> enterNodeFunction, out TKey nodeKey)
        {
            if (tree != null)
            {
                return GetLastNodeKey(tree, enterNodeFunction, out nodeKey, tree.NullKey);
            }

            nodeKey = default(TKey);
            return false;
        }

        public static bool GetNodeKeyAtIndex<TKey>(ITableTree<TKey> tree, Func<TKey, bool> enterNodeFunction, uint nodeIndex, out TKey nodeKey, ref uint currentNodeIndex, TKey parentKey)
        {
            foreach (var key in tree.EnumerateKeys(parentKey))
            {
                // iteration started a fist index 0

                if (currentNodeIndex == nodeIndex)
                {
                    // node index is right to the left of the current key
                    nodeKey = key;
                    return true;
                }

                currentNodeIndex++;

                // The index counter is only advanced into the children of a key that
                // enterNodeFunction accepts. Collapsed subtrees are skipped, so indexes count
                // visible rows only.
                if (enterNodeFunction(key)) // check if the iteration should continue with the nodes of this parent
                {
                    if (GetNodeKeyAtIndex(tree, enterNodeFunction, nodeIndex, out nodeKey, ref currentNodeIndex, key))
                    {
                        return true;
                    }
                }
            }

            nodeKey = tree.NullKey;
            return false;
        }

        /// <summary>
        /// Gets the node key at the given index. Returns false if the tree contains too few nodes so that the index is larger than the total amount of nodes.
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <param name="tree"></param>
        /// <param name="nodeIndex"></param>
        /// <param name="nodeKey"></param>
        /// <param name="currentNodeIndex"></param>
        /// <param name="parentKey"></param>
        /// <returns></returns>
        public static bool GetNodeKeyAtIndex<TKey>(ITableTree<TKey> tree, uint nodeIndex, out TKey nodeKey, ref uint currentNodeIndex, TKey parentKey)
        {
            foreach (var key in tree.EnumerateKeys(parentKey))
            {
                // iteration started a fist index 0

                if (currentNodeIndex == nodeIndex)
                {
                    // node index is right to the left of the current key
                    nodeKey = key;
                    return true;
                }

                currentNodeIndex++;

                if (GetNodeKeyAtIndex(tree, nodeIndex, out nodeKey, ref currentNodeIndex, key))
                {
                    return true;
                }
            }

            nodeKey = tree.NullKey;
            return false;
        }

        public static bool GetNodeKeyAtIndex<TKey>(ITableTree<TKey> tree, Func<TKey, bool> enterNodeFunction, uint nodeIndex, bool includeRootNode, out TKey nodeKey)
        {
            if (tree != null)
            {
                uint currentIndex = 0;
                // When includeRootNode is set, the null root key stands for index 0. Starting the
                // counter at 1 makes the first top-level child index 1 instead of 0.
                if (includeRootNode)
                {
                    if (nodeIndex == 0)
                    {
                        nodeKey = tree.NullKey;
                        return true;
                    }
                    currentIndex++;
                }
                return GetNodeKeyAtIndex(tree, enterNodeFunction, nodeIndex, out nodeKey, ref currentIndex, tree.NullKey);                
            }

            nodeKey = default(TKey);
            return false;
        }

        /// <summary>
        /// Gets the node key at the given index. Returns false if the tree contains too few nodes so that the index is larger than the total amount of nodes.
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <param name="tree"></param>
        /// <param name="nodeIndex"></param>
        /// <param name="includeRootNode"></param>
        /// <param name="nodeKey"></param>
        /// <returns></returns>
        public static bool GetNodeKeyAtIndex<TKey>(ITableTree<TKey> tree, uint nodeIndex, bool includeRootNode, out TKey nodeKey)
        {
            if (tree != null)
            {
                uint currentIndex = 0;
                if (includeRootNode)
                {
                    if (nodeIndex == 0)
                    {
                        nodeKey = tree.NullKey;
                        return true;
                    }
                    currentIndex++;
                }
                return GetNodeKeyAtIndex(tree, nodeIndex, out nodeKey, ref currentIndex, tree.NullKey);
            }

            nodeKey = default(TKey);
            return false;            
        }


        private static bool GetNodeIndex<TKey>(ITableTree<TKey> tree, TKey nodeKey, Func<TKey, bool> enterNodeFunction, ref uint currentIndex, TKey parentNodeKey)
        {
            foreach (var key in tree.EnumerateKeys(parentNodeKey))
            {
                if (tree.KeyGenerator.Equals(nodeKey, key))
                {
                    // node index is right to the left of the current key
                    return true;
                }

                currentIndex++;

                // Keys without children are never passed to enterNodeFunction. This differs from
                // GetNodeKeyAtIndex, which asks for every key. Both still count leaves the same
                // way.
                if (tree.GetChildCount(key) > 0)
                {
                    if (enterNodeFunction(key)) // check if the iteration should continue with the nodes of this parent
                    {
                        if (GetNodeIndex(tree, nodeKey, enterNodeFunction, ref currentIndex, key))
                        {
                            return true;
                        }
                    }
                }

            }
            return false;
        }

        /// <summary>
        /// The index is counted in the same pre-order as GetNodeKeyAtIndex, so the two methods are
        /// inverses for the same enterNodeFunction. With includeRootNode, the null root takes index
        /// 0 and every other node shifts up by one.
        /// </summary>
        public static bool GetNodeIndex<TKey>(ITableTree<TKey> tree, TKey nodeKey, bool includeRootNode, Func<TKey, bool> enterNodeFunction, out uint nodeIndex)
        {
            nodeIndex = 0;

            if (tree != null)
            {
                if (includeRootNode)
                {
                    if (TableModelHelper.IsNullKey<TKey>(tree.KeyGenerator, nodeKey))
                    {
                        return true;
                    }
                    nodeIndex++;
                }

                return GetNodeIndex(tree, nodeKey, enterNodeFunction, ref nodeIndex, tree.NullKey);
            }
            return false;
            
        }

        /// <summary>
        /// Returns the next sibling of the given nodeKey if a node with the given key exists and there is a next sibling. 
        /// Otherwise null key is returned in the out parameter and the return value is false.
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <param name="tree"></param>
        /// <param name="nodeKey"></param>
        /// <param name="nextSiblingKey"></param>
        /// <returns></returns>
        public static bool GetNextSiblingKey<TKey>(this ITableTree<TKey> tree, TKey nodeKey, out TKey nextSiblingKey)
        {
            try
            {
                // The read lock is taken inside try, so the finally block always releases it, even
                // on early returns.
                tree.LockRead();

                if (!TableModelHelper.IsNullKey<TKey>(tree.KeyGenerator, nodeKey))
                {
                    TKey parentKey;
                    // A negative index means the node was not found. TryGetNodeKeyAtIndex reports
                    // false past the last child.
                    int index = tree.GetChildIndex(nodeKey, out parentKey);
                    if (index >= 0)
                    {
                        // if the node is found get parent node
                        
                        // try to access the next child node
                        return tree.TryGetNodeKeyAtIndex(parentKey, (uint)index + 1, out nextSiblingKey);
                    }
                }

                nextSiblingKey = tree.NullKey;
                return false;
            }
            finally
            {
                tree.UnlockRead();
            }
        }

        /// <summary>
        /// Returns the previous sibling of the given nodeKey if a node with the given key exists and there is a previous sibling.
        /// Otherwise null key is returned in the out parameter and the return value is false.
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <param name="tree"></param>
        /// <param name="nodeKey"></param>
        /// <param name="previousSiblingKey"></param>
        /// <returns></returns>
        public static bool GetPreviousSiblingKey<TKey>(this ITableTree<TKey> tree, TKey nodeKey, out TKey previousSiblingKey)
        {
            try
            {
                tree.LockRead();

                if (!TableModelHelper.IsNullKey<TKey>(tree.KeyGenerator, nodeKey) && tree.ContainsKey(nodeKey))
                {
                    TKey parentKey;
                    int index = tree.GetChildIndex(nodeKey, out parentKey);
                    // An index of 0 means the node is the first child, so it has no previous
                    // sibling. Unlike GetNextSiblingKey, existence is checked first through
                    // ContainsKey.
                    if (index > 0)
                    {                        
                        // try to access the previous child node
                        return tree.TryGetNodeKeyAtIndex(parentKey, (uint)(index - 1), out previousSiblingKey);
                    }
                }

                previousSiblingKey = tree.KeyGenerator.NullKey;
                return false;
            }
            finally
            {
                tree.UnlockRead();
            }
        }

        /// <summary>
        /// Registers all given event handlers for the event of the given TableModel. 
        /// This method ensures that not null event handlers are connected. Otherwise exceptions are not possible
        /// </summary>
        /// <param name="tree"></param>
        /// <param name="nodesAddedEventHandler"></param>
        /// <param name="nodesModifiedEventHandler"></param>
        /// <param name="nodesWillBeRemovedEventHandler"></param>
        /// <param name="nodesRemovedEventHandler"></param>
        /// <param name="nodesMovedEventHandler"></param>
        /// <param name="nodesReorderedEventHandler"></param>
        /// <param name="nodeKeysChangedEventHandler"></param>
        /// <param name="internalModificationStartedEventHandler"></param>
        /// <param name="internalModificationFinishedEventHandler"></param>
        public static void RegisterTableTreeEvents<TKey>(ITableTree<TKey> tree,
            EventHandler<TableModelNodeEventArgs<TKey>> nodesAddedEventHandler,
            EventHandler<TableModelNodeEventArgs<TKey>> nodesModifiedEventHandler,
            EventHandler<TableModelNodeEventArgs<TKey>> nodesWillBeRemovedEventHandler,
            EventHandler<TableModelNodesRemovedEventArgs<TKey>> nodesRemovedEventHandler,
            EventHandler<TableModelNodeEventArgs<TKey>> nodesMovedEventHandler,
            EventHandler<TableTreeNodesReorderedEventArgs<TKey>> nodesReorderedEventHandler,
            EventHandler<TableModelNodeKeysChangedEventArgs<TKey>> nodeKeysChangedEventHandler,
            EventHandler internalModificationStartedEventHandler,
            EventHandler internalModificationFinishedEventHandler)
        {
            // Null handlers are skipped, so callers can pass only the events they need.
            // nodeKeysChangedEventHandler is never attached here, and Unregister does not detach
            // it either.
            if (nodesAddedEventHandler != null)
            {
                tree.NodesAdded += nodesAddedEventHandler;
            }

            if (nodesModifiedEventHandler != null)
            {
                tree.NodesModified += nodesModifiedEventHandler;
            }

            if (nodesWillBeRemovedEventHandler != null)
            {
                tree.NodesWillBeRemoved += nodesWillBeRemovedEventHandler;
            }

            if (nodesRemovedEventHandler != null)
            {
                tree.NodesRemoved += nodesRemovedEventHandler;
            }

            if (nodesReorderedEventHandler != null)
            {
                tree.NodesReordered += nodesReorderedEventHandler;
            }

            if (nodesMovedEventHandler != null)
            {
                tree.NodesMoved += nodesMovedEventHandler;
            }

            if (internalModificationStartedEventHandler != null)
            {
                tree.InternalModificationStarted += internalModificationStartedEventHandler;
            }

            if (internalModificationFinishedEventHandler != null)
            {
                tree.InternalModificationFinished += internalModificationFinishedEventHandler;
            }
        }

        /// <summary>
        /// Unregisters all given event handlers for the event of the given TableModel. 
        /// This method ensures that not null event handlers are connected. Otherwise exceptions are not possible
        /// </summary>
        /// <param name="tree"></param>
        /// <param name="nodesAddedEventHandler"></param>
        /// <param name="nodesModifiedEventHandler"></param>
        /// <param name="nodesWillBeRemovedEventHandler"></param>
        /// <param name="nodesRemovedEventHandler"></param>
        /// <param name="nodesMovedEventHandler"></param>
        /// <param name="nodesReorderedEventHandler"></param>
        /// <param name="nodeKeysChangedEventHandler"></param>
        /// <param name="internalModificationStartedEventHandler"></param>
        /// <param name="internalModificationFinishedEventHandler"></param>
        public static void UnregisterTableTreeEvents<TKey>(ITableTree<TKey> tree,
            EventHandler<TableModelNodeEventArgs<TKey>> nodesAddedEventHandler,
            EventHandler<TableModelNodeEventArgs<TKey>> nodesModifiedEventHandler,
            EventHandler<TableModelNodeEventArgs<TKey>> nodesWillBeRemovedEventHandler,
            EventHandler<TableModelNodesRemovedEventArgs<TKey>> nodesRemovedEventHandler,
            EventHandler<TableModelNodeEventArgs<TKey>> nodesMovedEventHandler,
            EventHandler<TableTreeNodesReorderedEventArgs<TKey>> nodesReorderedEventHandler,
            EventHandler<TableModelNodeKeysChangedEventArgs<TKey>> nodeKeysChangedEventHandler,
            EventHandler internalModificationStartedEventHandler,
            EventHandler internalModificationFinishedEventHandler)
        {
            if (nodesAddedEventHandler != null)
            {
                tree.NodesAdded -= nodesAddedEventHandler;
            }

            if (nodesModifiedEventHandler != null)
            {
                tree.NodesModified -= nodesModifiedEventHandler;
            }

            if (nodesWillBeRemovedEventHandler != null)
            {
                tree.NodesWillBeRemoved -= nodesWillBeRemovedEventHandler;
            }

            if (nodesRemovedEventHandler != null)
            {
                tree.NodesRemoved -= nodesRemovedEventHandler;
            }

            if (nodesMovedEventHandler != null)
            {
                tree.NodesMoved -= nodesMovedEventHandler;
            }

            if (nodesReorderedEventHandler != null)
            {
                tree.NodesReordered -= nodesReorderedEventHandler;
            }

            if (internalModificationStartedEventHandler != null)
            {
                tree.InternalModificationStarted -= internalModificationStartedEventHandler;
            }

            if (internalModificationFinishedEventHandler != null)
            {
                tree.InternalModificationFinished -= internalModificationFinishedEventHandler;
            }
        }





        // This visitor assumes that the nodeKeys are unique, so that all nodes are collected only once
        // Please ensure that nodeKeys can not be contained in different parent nodes
        public class CollectNodeKeysLeavesToRootVisitor<TKey> : ITableModelVisitor<TKey>
        {
            private readonly List<TKey> nodeKeys = new List<TKey>();
          
            public bool Visit(ITableModel<TKey> model, TKey nodeKey)
            {
                return true;
            }

            public bool Enter(ITableModel<TKey> model, TKey nodeKey)
            {
                return true;
            }

            /// <summary>
            /// Each key is added on leave, after all its descendants. The list is post-order,
            /// children before parents, which is a safe order for removal.
            /// </summary>
            public void Leave(ITableModel<TKey> model, TKey nodeKey)
            {
                // Add parent to the end of the result list
                nodeKeys.Add(nodeKey);
            }

            public IEnumerable<TKey> EnumerateNodeKeys()
            {
                foreach (var nodeKey in nodeKeys)
                {
                    yield return nodeKey;
                }
            }
        }





        // This visitor assumes that the nodeKeys are unique, so that all nodes are collected only once
        // Please ensure that nodeKeys can not be contained in different parent nodes
        private class CollectNodeKeysForRemovalVisitor<TKey> : ITableModelVisitor<TKey>
        {
            private readonly HashSet<TKey> originalNodeKeysToDelete;

            public HashSet<TKey> NodeKeysToDelete { get; private set; } 

            public CollectNodeKeysForRemovalVisitor(IEnumerable<TKey> nodeKeys)
            {
                this.originalNodeKeysToDelete = new HashSet<TKey>(nodeKeys);
                this.NodeKeysToDelete = new HashSet<TKey>();
            }

            public bool Visit(ITableModel<TKey> model, TKey nodeKey)
            {
                if (this.originalNodeKeysToDelete.Contains(nodeKey))
                {
                    // Add original to the node keys to delete
                    this.NodeKeysToDelete.Add(nodeKey);
                }

                return true;
            }

            /// <summary>
            /// Returning false here prunes the subtree below a key already marked for removal.
            /// Removing that key covers its descendants anyway.
            /// </summary>
            public bool Enter(ITableModel<TKey> model, TKey nodeKey)
            {
                if (this.originalNodeKeysToDelete.Contains(nodeKey))
                {
                    return false;
                }

                return true;
            }

            public void Leave(ITableModel<TKey> model, TKey nodeKey)
            {
                
            }
        }

        private class SanitizeSelectionForDragDropVisitor<TKey> : ITableModelVisitor<TKey>
        {
            private readonly HashSet<TKey> selectedNodeKeys;

            public List<TKey> SanitizedSelection { get; private set; }

            public SanitizeSelectionForDragDropVisitor(HashSet<TKey> selectedNodeKeys, List<TKey> sanitizedSelection = null)
            {
                this.selectedNodeKeys = selectedNodeKeys;
                this.SanitizedSelection = sanitizedSelection ?? new List<TKey>();
            }

            public bool Visit(ITableModel<TKey> model, TKey nodeKey)
            {
                return true;
            }

            /// <summary>
            /// Once a selected node is reached, nothing below it is examined. Selected descendants
            /// of selected nodes are left out, so a drag moves each subtree once. Keys are
            /// collected in tree order.
            /// </summary>
            public bool Enter(ITableModel<TKey> model, TKey nodeKey)
            {
                if (this.selectedNodeKeys.Contains(nodeKey))
                {
                    this.SanitizedSelection.Add(nodeKey);
                    return false;
                }

                return true;
            }

            public void Leave(ITableModel<TKey> model, TKey nodeKey)
            {
               
            }
        }

        private class GetOriginalNodeOrderVisitor<TKey> : ITableTreeVisitor<TKey>
        {
            private readonly HashSet<TKey> nodeKeys;

            private readonly List<TKey> orderedNodeKeys = new List<TKey>();

            public GetOriginalNodeOrderVisitor(IEnumerable<TKey> nodeKeys)
            {
                this.nodeKeys = new HashSet<TKey>(nodeKeys);
            }

            public GetOriginalNodeOrderVisitor(HashSet<TKey> nodeKeys)
            {
                this.nodeKeys = nodeKeys;
            }

            public IEnumerable<TKey> EnumerateOrderedNodeKeys()
            {
                foreach (var nodeKey in orderedNodeKeys)
                {
                    yield return nodeKey;
                }
            }

            /// <summary>
            /// Visit always continues into children, so selected keys come out in the tree's
            /// depth-first order regardless of input order.
            /// </summary>
            public TraversalControlCommand Visit(ITableTreeTraversal<TKey> traversal, ITableTree<TKey> tableTree, TKey nodeKey, object visitedObject)
            {
                if (nodeKeys.Contains(nodeKey))
                {
                    this.orderedNodeKeys.Add(nodeKey);
                }

                return TraversalControlCommand.VisitAndEnter;
            }

            public bool Enter(ITableTreeTraversal<TKey> traversal, ITableTree<TKey> tableTree, TKey nodeKey, object enteredObject)
            {
                return true;
            }

            public void Leave(ITableTreeTraversal<TKey> traversal, ITableTree<TKey> tableTree, TKey nodeKey, object leftObject)
            {
                
            }
        }


        /// <summary>
        /// Collects all node keys in a depth-first order
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <param name="tree"></param>
        /// <returns></returns> 
        public static IEnumerable<TKey> EnumerateKeysRecursiveRootToLeaves<TKey>(this ITableTree<TKey> tree)
        {
            return EnumerateKeysRecursiveRootToLeaves(tree, tree.NullKey);    
        }

        /// <summary>
        /// Collects the node keys of the given node and all sub-nodes in a root-to-leaves order.
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <param name="tree"></param>
        /// <param name="nodeKey"></param>
        /// <returns></returns>
        public static IEnumerable<TKey> EnumerateKeysRecursiveRootToLeaves<TKey>(this ITableTree<TKey> tree, TKey nodeKey)
        {            
            // The null root is skipped because it has no row of its own, but its children are
            // still enumerated.
            if (!TableModelHelper.IsNullKey<TKey>(tree.KeyGenerator, nodeKey))
            {
                yield return nodeKey;
            }

            foreach (TKey subNodeKey in EnumerateSubNodeKeysRecursiveRootToLeaves(tree, nodeKey))
            {
                yield return subNodeKey;
            }
        }

        public static IEnumerable<TKey> EnumerateSubNodeKeysRecursiveRootToLeaves<TKey>(ITableTree<TKey> tree, TKey nodeKey)
        {
            foreach (TKey subNodeKey1 in tree.EnumerateKeys(nodeKey))
            {
                yield return subNodeKey1;
                foreach (TKey subNodeKey2 in EnumerateSubNodeKeysRecursiveRootToLeaves(tree, subNodeKey1))
                {
                    yield return subNodeKey2;
                }
            }
        }

        /// <summary>
        /// Collects the node keys of all sub-nodes of the given node in a leaves-to-root order.
        /// Use Enumerable.Reverse() and the result list will be root-to-leaves-ordered.
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <param name="tree"></param>
        /// <param name="nodeKey"></param>
        /// <returns></returns>
        public static IEnumerable<TKey> EnumerateSubNodeKeysRecursiveLeavesToRoot<TKey>(ITableTree<TKey> tree, TKey nodeKey)
        {
            // Each child is yielded after its whole subtree, which gives a post-order.
            foreach (TKey subNodeKey1 in tree.EnumerateKeys(nodeKey))
            {
                foreach (TKey subNodeKey2 in EnumerateSubNodeKeysRecursiveLeavesToRoot(tree, subNodeKey1))
                {
                    yield return subNodeKey2;
                }

                yield return subNodeKey1;
            }
        }

        /// <summary>
        /// Enumerates the values of the given node and all of its sub-nodes in which the column with the index contains a value with the given type (TValue).
        /// The search is done in an root to leave order.
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="tree"></param>
        /// <param name="nodeKey"></param>
        /// <param name="columnIndex"></param>
        /// <returns></returns>
        public static IEnumerable<TValue> EnumerateValuesRecursiveRootToLeaves<TKey, TValue>(ITableTree<TKey> tree, TKey nodeKey, uint columnIndex)
        {
            // The root's value is skipped because the null key has no row. Values that are null or
            // of another type are skipped through the is-check.
            if (!TableModelHelper.IsNullKey<TKey>(tree.KeyGenerator, nodeKey))
            {
                var value = tree.GetValue(nodeKey, columnIndex);
                if (value is TValue)
                {
                    yield return (TValue)value;
                }
            }

            foreach (TValue subNodeValue in EnumerateSubNodeValuesRecursiveRootToLeaves<TKey, TValue>(tree, nodeKey, columnIndex))
            {
                yield return subNodeValue;
            }
        }

        /// <summary>
        /// Enumerates the values of the given node and all of its sub-nodes in which the column with the index contains a value with the given type (TValue).
        /// The search is done in an leave to root order.
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="tree"></param>
        /// <param name="nodeKey"></param>
        /// <param name="columnIndex"></param>
        /// <returns></returns>
        public static IEnumerable<TValue> EnumerateValuesRecursiveLeavesToRoot<TKey, TValue>(ITableTree<TKey> tree, TKey nodeKey, uint columnIndex)
        {
            foreach (TValue subNodeValue in EnumerateSubNodeValuesRecursiveLeavesToRoot<TKey, TValue>(tree, nodeKey, columnIndex))
            {
                yield return subNodeValue;
            }

            // In leaves-to-root order, the node's own value comes after all values of its subtree.
            if (!TableModelHelper.IsNullKey<TKey>(tree.KeyGenerator, nodeKey))
            {
                var value = tree.GetValue(nodeKey, columnIndex);
                if (value is TValue)
                {
                    yield return (TValue)value;
                }
            }
        }

        /// <summary>
        /// Gets the value of the first sub-node in which the column with the index contains a value with the given type (TValue).
        /// Returns the first value or null if no value was found. The search is done in an root to leave order.
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="tree"></param>
        /// <param name="parentNodeKey"></param>
        /// <param name="columnIndex"></param>
        /// <returns></returns>
        public static TValue GetFirstSubNodeValue<TKey, TValue>(ITableTree<TKey> tree, TKey parentNodeKey, uint columnIndex) where TValue : class
        {
            var values = EnumerateSubNodeValuesRecursiveRootToLeaves<TKey, TValue>(tree, parentNodeKey, columnIndex);
            // Only the first match is produced, because the enumeration is lazy and stops there.
            // The starting node's own value is not considered. The result is null when nothing
            // matches, hence the class constraint.
            var firstValue = values.FirstOrDefault();

            return firstValue;
        }

        /// <summary>
        /// Gets the values of the sub-nodes in which the column with the index contains a value with the given type (TValue).
        /// If there are multiple sub-nodes with values of the given type all are retrieved and enumerated in a root to leaf order.
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="tree"></param>
        /// <param name="nodeKey"></param>
        /// <param name="columnIndex"></param>
        /// <returns></returns>
        public static IEnumerable<TValue> EnumerateSubNodeValuesRecursiveRootToLeaves<TKey, TValue>(ITableTree<TKey> tree, TKey nodeKey, uint columnIndex)
        {
            foreach (TKey subNodeKey1 in tree.EnumerateKeys(nodeKey))
            {
                var value = tree.GetValue(subNodeKey1, columnIndex);
                if (value is TValue)
                {
                    yield return (TValue)value;
                }

                foreach (TValue subNodeValue in EnumerateSubNodeValuesRecursiveRootToLeaves<TKey, TValue>(tree, subNodeKey1, columnIndex))
                {
                    yield return subNodeValue;
                }
            }
        }

        /// <summary>
        /// Gets the values of the sub-nodes in which the column with the index contains a value with the given type (TValue).
        /// If there are multiple sub-nodes with values of the given type all are retrieved and enumerated in a leaf to root order.
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="tree"></param>
        /// <param name="nodeKey"></param>
        /// <param name="columnIndex"></param>
        /// <returns></returns>
        public static IEnumerable<TValue> EnumerateSubNodeValuesRecursiveLeavesToRoot<TKey, TValue>(ITableTree<TKey> tree, TKey nodeKey, uint columnIndex)
        {
            foreach (TKey subNodeKey1 in tree.EnumerateKeys(nodeKey))
            {
                foreach (TValue subNodeValue in EnumerateSubNodeValuesRecursiveLeavesToRoot<TKey, TValue>(tree, subNodeKey1, columnIndex))
                {
                    yield return subNodeValue;
                }

                var value = tree.GetValue(subNodeKey1, columnIndex);
                if (value is TValue)
                {
                    yield return (TValue)value;
                }
            }
        }

        /// <summary>
        /// Collects all leaves of the given node and its sub-nodes
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <param name="node"></param>
        /// <returns></returns>
        public static IEnumerable<TKey> EnumerateKeysOfAllLeaves<TKey>(ITableTree<TKey> tree, TKey nodeKey)
        {         
            // A node is yielded only when it has no children. Inner nodes are replaced by their
            // leaves. The starting node is never yielded, even when it has no children.
            foreach (TKey subNodeKey in tree.EnumerateKeys(nodeKey))
            {
                bool enumeratedSubLeaves = false;
                // Enumerate the leaves of the sub node key
                foreach (TKey subLeave in EnumerateKeysOfAllLeaves(tree, subNodeKey))
                {
                    enumeratedSubLeaves = true;
                    yield return subLeave;
                }

                // Only if there were no subleaves, add the subnode to the result
                if (!enumeratedSubLeaves)
                {
                    yield return subNodeKey;
                }
            }
        }



        /// <summary>
        /// Enumerates the node key and node values of all direct subnodes of the given node. For the given subnodes the key/value-pair
        /// of their direct subnodes is enumerated additional. This is a convenience method to reconstruct information about all nodes
        /// which would be removed when removing the given (deepest) subnodes.
        /// </summary>
        /// <param name="tree"></param>
        /// <param name="parentNodeKey"></param>
        /// <returns></returns>
        public static IEnumerable<Tuple<TKey, object[]>> EnumerateKeyValueTuplesForRemoval<TKey>(ITableTree<TKey> tree, TKey parentNodeKey)
        {
            // Keys are emitted depth first, children before their parent. Replaying the tuples as
            // removals then never removes a parent while its children are still indexed under it.
            foreach (var nodeKey in tree.EnumerateKeys(parentNodeKey))
            {
                // check deeper first to reconstruct the removal of all descedant nodes
                foreach (var tuple in EnumerateKeyValueTuplesForRemoval(tree, nodeKey))
                {
                    yield return tuple;
                }

                // Add info after checking deeper to avoid that the parent is removed before the child (which leads to invalid data indexes)
                yield return new Tuple<TKey, object[]>(nodeKey, tree.GetValues(nodeKey));
            }
        }

        /// <summary>
        /// Enumerates the values of all given node keys in the given order.
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <param name="tree"></param>
        /// <param name="nodeKeys"></param>
        /// <returns></returns>
        public static IEnumerable<object[]> EnumerateValuesForKeys<TKey>(ITableTree<TKey> tree, IEnumerable<TKey> nodeKeys)
        {
            foreach (var nodeKey in nodeKeys)
            {
                yield return tree.GetValues(nodeKey);
            }
        }

        /// <summary>
        /// Enumerates the keys from the given key to the root key. 
        /// NOTE: The given nodeKey is only included if includeNodeKey is set. The root (null) key is not returned!
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <param name="tree"></param>
        /// <param name="nodeKey"></param>
        /// <returns></returns>
        public static IEnumerable<TKey> EnumerateKeysFromNodeToRoot<TKey>(this ITableTree<TKey> tree, TKey nodeKey, bool includeNodeKey)
        {
            // If includeNodeKey is false, the walk starts at the parent. When TryGetParentKey
            // fails, nothing is yielded at all.
            if (includeNodeKey || tree.TryGetParentKey(nodeKey, out nodeKey))
            {
                while (!TableModelHelper.IsNullKey<TKey>(tree.KeyGenerator, nodeKey))
                {
                    yield return nodeKey;
                    nodeKey = tree.GetParentKey(nodeKey); // Assume, this is the parent and check the (grand)parents is the root in the next loop
                }
            }            
        }

        /// <summary>
        /// nodeKey itself is included and the null root is excluded. The walk stops early when a
        /// parent cannot be resolved, instead of looping or throwing.
        /// </summary>
        public static IEnumerable<TKey> EnumerateKeysFromNodeToRoot<TKey>(this ITableTree<TKey> tree, TKey nodeKey)
        {
            while (!TableModelHelper.IsNullKey<TKey>(tree.KeyGenerator, nodeKey))
            {
                yield return nodeKey;

                if (!tree.TryGetParentKey(nodeKey, out nodeKey))
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Enumerates the values from the given node to the root of the tree.
        /// All values of the given columnIndex are enumerated, if a value is not null.
        /// NOTE: The given nodeKey and its value are included!
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="tree"></param>
        /// <param name="nodeKey"></param>
        /// <param name="columnIndex"></param>
        /// <returns></returns>
        public static IEnumerable<TValue> EnumerateValuesFromNodeToRoot<TKey, TValue>(ITableTree<TKey> tree, TKey nodeKey, uint columnIndex)
        {
            foreach (var key in EnumerateKeysFromNodeToRoot(tree, nodeKey))
            {
                var value = tree.GetValue(key, columnIndex);
                if (value is TValue)
                {
                    yield return (TValue)value;
                }
            }
        }


        public static IEnumerable<TKey> EnumerateKeysFromRootToNode<TKey>(ITableTree<TKey> tree, TKey nodeKey)
        {
            // Theoretically, we could detect the amount according to the amount of levels, but the amount of levels is not available in the tableTree (if a reference tree is connected it would have to go along too)
            var result = new List<TKey>();
            // The path is collected leaf to root and then reversed, so index 0 is the topmost
            // non-null ancestor. GetCommonParent depends on this order.
            while (!TableModelHelper.IsNullKey<TKey>(tree.KeyGenerator, nodeKey))
            {
                result.Add(nodeKey);
                nodeKey = tree.GetParentKey(nodeKey);
            }

            result.Reverse();

            return result;
        }

        public static IEnumerable<TKey> EnumerateKeysFromRootToNode<TKey>(ITableTree<TKey> tree, TKey nodeKey, bool includeNodeKey)
        {
            // Theoretically, we could detect the amount according to the amount of levels, but the amount of levels is not available in the tableTree (if a reference tree is connected it would have to go along too)
            if (includeNodeKey || tree.TryGetParentKey(nodeKey, out nodeKey))
            {
                var result = new List<TKey>();
                while (!TableModelHelper.IsNullKey<TKey>(tree.KeyGenerator, nodeKey))
                {
                    result.Add(nodeKey);
                    nodeKey = tree.GetParentKey(nodeKey);
                }

                result.Reverse();

                foreach (var key in result)
                {
                    yield return key;
                } 
            }
        }

        /// <summary>
        /// Enumerates the values from the root of the tree to the given node.
        /// The values are enumerated if the given columnIndex contains a non-null value with the given type.
        /// NOTE: The given nodeKey and its value is included in the enumeration.
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="tree"></param>
        /// <param name="nodeKey"></param>
        /// <param name="columnIndex"></param>
        /// <returns></returns>
        public static IEnumerable<TValue> EnumerateValuesFromRootToNode<TKey, TValue>(ITableTree<TKey> tree, TKey nodeKey, uint columnIndex)
        {
            foreach (var key in EnumerateKeysFromRootToNode(tree, nodeKey))
            {
                var value = tree.GetValue(key, columnIndex);
                if (value is TValue)
                {
                    yield return (TValue)value;
                }
            }
        }

        public static IEnumerable<TKey> EnumerateNodeKeysForRemoval<TKey>(ITableTree<TKey> tree, IEnumerable<TKey> nodeKeys)
        {
            // The visitor does not enter a key that is itself marked for removal. Its descendants
            // are therefore never collected, so only the topmost keys of each removed subtree are
            // yielded, in no guaranteed order.
            var collectNodeKeysForRemoval = new CollectNodeKeysForRemovalVisitor<TKey>(nodeKeys);
            // The traversal starts at the null root, which covers the whole tree. Keys not found
            // in the tree are silently dropped.
            Traverse(tree, tree.NullKey, collectNodeKeysForRemoval);

            foreach (var key in collectNodeKeysForRemoval.NodeKeysToDelete)
            {
                yield return key;
            }
        }

        /// <summary>
        /// Moving is refused when the reference node is in the selection, when any selected key is
        /// missing from the tree, or when the reference lies inside a selected subtree. This keeps
        /// a node from being moved into its own descendants. relativePosition is not checked.
        /// Duplicate keys are collapsed by the set.
        /// </summary>
        public static bool CanMoveNodes<TKey>(ITableTree<TKey> tree, IEnumerable<TKey> nodeKeys, TKey referenceNodeKey, RelativeTreePosition relativePosition)
        {
            // Duplicates are removed first, so each key is checked only once.
            var set = new HashSet<TKey>(nodeKeys);

            // Can not insert at the position of a node which is part of the selection
            if (set.Contains(referenceNodeKey))
            {
                return false;
            }                 

            // Can not insert into a node which is part of the selection
            foreach (var nodeKey in set)
            {
                // Check that all nodes exist
                if (!tree.ContainsKey(nodeKey))
                {
                    return false;
                }

                // Check that we are not trying to insert into the nodes itself
                if (IsParentOf(tree, nodeKey, referenceNodeKey))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// inserts one node before the given reference node key into the parents child list
        /// returns the key of the added node
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <param name="model"></param>
        /// <param name="referenceNodeKey"></param>
        /// <param name="nodeValues"></param>
        /// <returns></returns>
        public static TKey InsertNodeBefore<TKey>(IMutableTableTree<TKey> tree, TKey referenceNodeKey, params object[] nodeValues)
        {
            TKey parentNodeKey;
            int index = tree.GetChildIndex(referenceNodeKey, out parentNodeKey);

            if (index >= 0)
            {
                // The new node takes the reference's index, which pushes the reference one
                // position later.
                return tree.InsertNode(parentNodeKey, (uint)index, nodeValues); // insert node before the given index
            }

            // A negative index means the reference is not in the tree, so nothing is inserted.
            throw new ArgumentException("Invalid reference node key");
        }

        /// <summary>
        /// inserts one node after the given reference node key into the parents child list
        /// returns the key of the added node
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <param name="model"></param>
        /// <param name="referenceNodeKey"></param>
        /// <param name="nodeValues"></param>
        /// <returns></returns>
        public static TKey InsertNodeAfter<TKey>(IMutableTableTree<TKey> tree, TKey referenceNodeKey, params object[] nodeValues)
        {            
            TKey parentNodeKey;
            int index = tree.GetChildIndex(referenceNodeKey, out parentNodeKey);

            if (index >= 0)
            {
                return tree.InsertNode(parentNodeKey, (uint)(index + 1), nodeValues); // insert node after the given index
            }

            throw new ArgumentException("Invalid reference node key");
        }

        /// <summary>
        /// The tree parameter is typed as the interface, so the instance method has priority and
        /// this call does not recurse into itself.
        /// </summary>
        public static void AddNodeWithKey<TKey>(this IMutableTableTree<TKey> tree, TKey parentNodeKey, TKey nodeKey, params object[] nodeValues)
        {
            tree.AddNodeWithKey(parentNodeKey, nodeKey, nodeValues);
        }


        public static void InsertNodeWithKey<TKey>(this IMutableTableTree<TKey> tree, TKey parentNodeKey, uint childIndex, TKey nodeKey, params object[] nodeValues)
        {
            tree.InsertNodeWithKey(parentNodeKey, childIndex, nodeKey, nodeValues);
        }

        /// <summary>
        /// Remove child nodes
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <param name="selectedNodeKeys"></param>
        /// <param name="model"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public static List<TKey> SanitizeSelectionForDragDrop<TKey>(IEnumerable<TKey> selectedNodeKeys, ITableModel<TKey> model, List<TKey> result = null)
        {
            if (result == null)
            {
                result = new List<TKey>();
            }

            // An existing HashSet is reused as-is, so its comparer applies. Any other sequence is
            // copied into a set with the default comparer.
            var selectedNodeKeysSet = selectedNodeKeys as HashSet<TKey> ?? new HashSet<TKey>(selectedNodeKeys);

            // With zero or one key there is nothing to prune, so the traversal is skipped. The
            // single key is copied unchanged, even if it is not in the tree.
            if (selectedNodeKeysSet.Count > 1)
            {
                var visitor = new SanitizeSelectionForDragDropVisitor<TKey>(selectedNodeKeysSet, result);
                TableModelHelper<TKey>.Traverse(model, visitor);

                return result;
            }
            else
            {
                result.AddRange(selectedNodeKeysSet);
                return result;
            }
        }

        /// <summary>
        /// Remove child nodes
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <param name="selectedNodeKeys"></param>
        /// <param name="model"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public static List<TKey> SanitizeSelectionForDragDrop<TKey>(HashSet<TKey> selectedNodeKeys, ITableModel<TKey> model, List<TKey> result = null)
        {
            if (result == null)
            {
                result = new List<TKey>();
            }

            if (selectedNodeKeys.Count > 1)
            {
                var visitor = new SanitizeSelectionForDragDropVisitor<TKey>(selectedNodeKeys, result);
                TableModelHelper<TKey>.Traverse(model, visitor);

                return result;
            }
            else
            {
                result.AddRange(selectedNodeKeys);
                return result;
            }
        }

        /// <summary>
        /// The search follows the last child at each level down to the deepest last descendant,
        /// ignoring expansion state. It returns false for an empty tree, because the null root is
        /// never counted as selected.
        /// </summary>
        public static bool GetLastNode<TKey>(ITableTree<TKey> tree, out TKey nodeKey)
        {
            bool somethingSelected = false;
            nodeKey = tree.NullKey;

            uint subNodeCount;

            while ((subNodeCount = tree.GetChildCount(nodeKey)) > 0)
            {
                // subNodeCount is greater than zero here, so subNodeCount - 1 cannot underflow the
                // uint.
                if (!tree.TryGetNodeKeyAtIndex(nodeKey, subNodeCount - 1, out nodeKey))
                {
                    return false;
                }

                somethingSelected = true;
            }

            return somethingSelected;
        }

        /// <summary>
        /// Gets the parent node of all specified nodes. Returns false if the root of the tree is found.
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <param name="tree"></param>
        /// <param name="nodeKeys"></param>
        /// <returns></returns>
        public static bool GetCommonParent<TKey>(ITableTree<TKey> tree, IEnumerable<TKey> nodeKeys, out TKey commonParentNodeKey)
        {
            var treeKeyComparer = tree.KeyGenerator;

            using (var iter = nodeKeys.GetEnumerator())
            {
                if (iter.MoveNext())
                {
                    var currentNodeKey = iter.Current;

                    // The path runs from the top-level ancestor down to the first node itself, so
                    // index 0 is the topmost ancestor and the last entry is the first node.
                    // Example: path [A, B, C] gives commonParentCount 2, the index of C.
                    var firstNodeParentNodeKeys =
                        EnumerateKeysFromRootToNode(tree, currentNodeKey)
                        .ToList();

                    // Set parent count to max value minus one since -1 means "null"
                    int commonParentCount = firstNodeParentNodeKeys.Count - 1;

                    while (iter.MoveNext())
                    {
                        currentNodeKey = iter.Current;

                        int commonIndex = 0;
                        foreach (var key in EnumerateKeysFromRootToNode(tree, currentNodeKey))
                        {
                            // This stops once the current path is longer than the prefix still in
                            // common. It also keeps the index inside firstNodeParentNodeKeys.
                            if (commonIndex > commonParentCount)
                            {
                                break;
                            }

                            var isEqual = treeKeyComparer.Equals(key, firstNodeParentNodeKeys[commonIndex]);
                            if (!isEqual)
                            {
                                break;
                            }

                            commonIndex++;
                        }

                        // Only the positions where both paths match are common
                        commonParentCount = Math.Min(commonParentCount, commonIndex - 1);

                        // A negative count means two keys have different top-level ancestors. The
                        // null root is never part of a path, so the method returns false instead
                        // of reporting the root as the common parent.
                        if (commonParentCount < 0)
                        {
                            commonParentNodeKey = default(TKey);
                            return false; // There is no commmon parent
                        }
                    }

                    // With a single key the common parent is that key itself, because its path
                    // ends with it. A null key gives an empty path and a count of -1, so it falls
                    // through to false. An empty sequence also returns false.
                    if (commonParentCount >= 0)
                    {
                        commonParentNodeKey = firstNodeParentNodeKeys[commonParentCount];
                        return true;
                    }
                }
            }

            commonParentNodeKey = default(TKey);
            return false;
        }

        public static IEnumerable<TKey> EnumerateNodeKeysInOriginalOrder<TKey>(ITableTree<TKey> tree, IEnumerable<TKey> nodeKeys)
        {
            var set = TypeHelpers.ToSet(nodeKeys);

            if (set.Count > 0)
            {
                var visitor = new GetOriginalNodeOrderVisitor<TKey>(set);
                // The null root is not visited itself. The 0 argument is the traversal mode passed
                // as a raw value.
                TableTreeTraversal.TraverseSubNodes(tree, tree.NullKey, visitor, 0);
                foreach (var key in visitor.EnumerateOrderedNodeKeys())
                {
                    yield return key;
                }
            }
        }

        public static IEnumerable<TValue> EnumerateInOriginalNodeOrder<TKey, TValue>(ITableTree<TKey> tree, IEnumerable<TValue> values, Func<TValue, TKey> getNodeKeyFunc)
        {
            var nodeKeys = new HashSet<TKey>();
            var valueMap = new Dictionary<TKey, TValue>();
            foreach (var value in values)
            {
                var nodeKey = getNodeKeyFunc(value);
                // Dictionary.Add throws if two values map to the same node key. Values whose keys
                // are not in the tree are never yielded.
                valueMap.Add(nodeKey, value);
                nodeKeys.Add(nodeKey);
            }

            if (nodeKeys.Count > 0)
            {
                var visitor = new GetOriginalNodeOrderVisitor<TKey>(nodeKeys);
                TableTreeTraversal.TraverseSubNodes(tree, tree.NullKey, visitor, 0);
                foreach (var nodeKey in visitor.EnumerateOrderedNodeKeys())
                {
                    yield return valueMap[nodeKey];
                }
            }
        }

        /// <summary>
        /// Before and After resolve to the reference node's parent. After inserts at index + 1.
        /// Into appends to the end of the reference's children and accepts the null root. A missing
        /// reference makes the method return false with the default key and index 0.
        /// </summary>
        public static bool GetInsertPosition<TKey>(this ITableTree<TKey> tableTree, TKey referenceNodeKey, RelativeTreePosition relativePosition, out TKey parentNodeKey, out uint index)
        {
            switch (relativePosition)
            {
                case RelativeTreePosition.Before:
                case RelativeTreePosition.After:
                    {
                        var nodeIndex = tableTree.GetChildIndex(referenceNodeKey, out parentNodeKey);
                        if (nodeIndex >= 0)
                        {
                            index = (uint)nodeIndex;
                            if (relativePosition == RelativeTreePosition.After)
                            {
                                index++;
                            }
                            return true;
                        }
                        break;
                    }
                
                case RelativeTreePosition.Into:
                    {
                        // only if reference node exists, the aboveNodeKey is interpreted as a node in the tree
                        // otherwise the aboveNodeKey will be interpreted as a node key which is not in the tree yet but will be inserted first and then used as the parent key
                        if (TableModelHelper.IsNullKey(tableTree.KeyGenerator, referenceNodeKey) || tableTree.ContainsKey(referenceNodeKey))
                        {
                            parentNodeKey = referenceNodeKey;
                            index = tableTree.GetChildCount(referenceNodeKey);
                            return true;
                        }

                        break;
                    }
            }

            parentNodeKey = default(TKey);
            index = 0;
            return false;
        }

        public static bool GetInsertPosition<TKey>(this ITableTree<TKey> tableTree, TKey referenceNodeKey, RelativeTreePosition relativePosition, out TKey parentNodeKey, out uint index, Func<TKey, bool> canInsertIntoFunction)
        {
            switch (relativePosition)
            {
                case RelativeTreePosition.Before:
                case RelativeTreePosition.After:
                    {
                        var nodeIndex = tableTree.GetChildIndex(referenceNodeKey, out parentNodeKey);
                        if (nodeIndex >= 0)
                        {
                            index = (uint)nodeIndex;
                            if (relativePosition == RelativeTreePosition.After)
                            {
                                index++;
                            }
                            return true;
                        }
                        break;
                    }

                case RelativeTreePosition.Into:
                    {
                        // only if reference node exists, the aboveNodeKey is interpreted as a node in the tree
                        // otherwise the aboveNodeKey will be interpreted as a node key which is not in the tree yet but will be inserted first and then used as the parent key
                        if (TableModelHelper.IsNullKey(tableTree.KeyGenerator, referenceNodeKey) || tableTree.ContainsKey(referenceNodeKey))
                        {
                            // Here Into is also refused when the callback rejects the target.
                            // Before and After ignore the callback.
                            if (canInsertIntoFunction(referenceNodeKey))
                            {
                                parentNodeKey = referenceNodeKey;
                                index = tableTree.GetChildCount(referenceNodeKey);
                                return true;
                            }
                        }

                        break;
                    }
            }

            parentNodeKey = default(TKey);
            index = 0;
            return false;
        }

        /// <summary>
        /// Enumerates all keys (including the null root-key) in a random order
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <param name="tableTree"></param>
        /// <returns></returns>
        public static IEnumerable<TKey> EnumerateAllNodeKeysUnordered<TKey>(this ITableTree<TKey> tableTree)
        {
            // The order comes from EnumerateAllNodesUnordered. The summary says the null root is
            // included.
            foreach (var pair in tableTree.EnumerateAllNodesUnordered())
            {
                yield return pair.Key;
            }
        }


        /// <summary>
        /// Traverses all nodes to compare the children of all nodes and sets the new sequence of the children of each node.
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <param name="tree"></param>
        /// <param name="comparison"></param>
        public static void Sort<TKey>(IMutableTableTree<TKey> tree, Comparison<TKey> comparison)
        {
            using (var traversal = new TableTreeTraversal<TKey>())
            {
                try
                {
                    // The upgradeable read lock keeps the tree unchanged while the new orders are
                    // computed. The write lock is taken only to apply them. Both locks are
                    // released in finally, in the reverse order they were taken.
                    tree.LockReadUpgradeable();

                    var visitor = new SortTableTreeVisitor<TKey>(comparison);
                    traversal.Traverse(tree, tree.NullKey, visitor);

                    try
                    {
                        tree.LockWrite();

                        // Reinsert the nodes according to the new order
                        foreach (var pair in visitor.EnumerateNewOrders())
                        {
                            tree.SetSubNodeOrder(pair.Key, pair.Value);
                        }
                    }
                    finally
                    {
                        tree.UnlockWrite();
                    }          
                }
                finally
                {
                    tree.UnlockReadUpgradeable();
                }
            }
        }
    }
}
