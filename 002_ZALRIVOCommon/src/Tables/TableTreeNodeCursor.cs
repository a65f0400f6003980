/*
 * Tracks one node key inside an ITableTree and steps through the tree in depth-first pre-order, so
 * MoveNext and MovePrevious visit nodes in expanded-listing order. The cursor starts on the tree's
 * null key and moves only through Set or the Move methods, which leave NodeKey unchanged when they
 * return false. Assigning Tree moves the NodesRemoved subscription from the old tree to the new
 * one.
 */
namespace ZALRIVO.Common.Tables
{
	public class TableTreeNodeCursor<TKey> :
	    AbstractDisposable
	{
	    /// <summary>
	    /// Written directly only on the finalizer path of Dispose; every other assignment goes
	    /// through the Tree setter so the event subscription stays in step.
	    /// </summary>
	    private ITableTree<TKey> tree;
	    public TKey NodeKey
	    {
	        get;
	        private set;
	    }
	    protected ITableTree<TKey> Tree
	    {
	        get { return tree; }
	        private set
	        {
	            // Reassigning the same tree is skipped, so the handler is never subscribed twice.
	            if (value != tree)
	            {
	                if (tree != null)
	                {
	                    Tree.NodesRemoved -= TreeOnNodesRemoved;
	                }
	                tree = value;
	                if (tree != null)
	                {
	                    Tree.NodesRemoved += TreeOnNodesRemoved;
	                }
	            }
	        }
	    }
	    public TableTreeNodeCursor(ITableTree<TKey> tree)
	    {
	        Tree = tree;
	        NodeKey = TableModelHelper.GetNullKey(Tree);
	    }
	    public TableTreeNodeCursor(ITableTree<TKey> tree, TKey nodeKey)
	        : this(tree)
	    {
	        // If the tree lacks nodeKey, Set returns false and the cursor stays on the null key.
	        this.Set(nodeKey);
	    }
		
	    protected override void Dispose(bool disposing)
		{
	        if(disposing)
	        {
	            this.Tree = null;
	        }
	        else
	        {
	            // Without disposing, only the field is cleared and the tree's event is not
	            // touched.
	            this.tree = null;
	        }
		}
	
	
	    private void TreeOnNodesRemoved(object sender, TableModelNodesRemovedEventArgs<TKey> e)
	    {
	
	    }
	
	    /// <summary>
	    /// Sets the <see cref="NodeKey"/> to the new value
	    /// </summary>
	    /// <returns>true if the tree contains the new key, false otherwise</returns>
	    public bool Set(TKey newNodeKey)
	    {
	        if (this.Tree.ContainsKey(newNodeKey))
	        {
	            this.NodeKey = newNodeKey;
	            return true;
	        }
	        return false;
	    }
	
	    
	    public virtual bool MovePrevious()
	    {
	        TKey nodeKey;
	        // The predecessor is the previous sibling's deepest last descendant, e.g. root nodes A
	        // then F, A's last child C, C's last child E: from F the cursor lands on E.
	        if (TableTreeHelper.GetPreviousSiblingKey(Tree, NodeKey, out nodeKey))
	            while (true)
	            {
	                var childCount = Tree.GetChildCount(nodeKey);
	                if (childCount <= 0)
	                {
	                    break;
	                }
	                Tree.TryGetNodeKeyAtIndex(nodeKey, childCount - 1, out nodeKey);
	            }
	        else
	        {
	            TKey parentKey;
	            // With no previous sibling the parent is the predecessor; a parentless first node
	            // gives false.
	            if (Tree.TryGetParentKey(NodeKey, out parentKey))
	            {
	                this.NodeKey = parentKey;
	                return true;
	            }
	            return false;
	        }
	        this.NodeKey = nodeKey;
	        return true;
	    }
	
	
	
	    public virtual bool MoveNext()
	    {
	        TKey nodeKey;
	        if (Tree.TryGetNodeKeyAtIndex(NodeKey, 0, out nodeKey))
	        {
	            this.NodeKey = nodeKey;
	            return true;
	        }
	        bool retVal;
	        if (!(retVal = TableTreeHelper.GetNextSiblingKey(Tree, NodeKey, out nodeKey)))
	        {
	            var currentKey = NodeKey;
	            // Climb ancestors until one has a next sibling; running out of parents means the
	            // cursor was on the last node.
	            while (true)
	            {
	                TKey parentKey;
	                if (Tree.TryGetParentKey(currentKey, out parentKey))
	                {
	                    currentKey = parentKey;
	                }
	                else
	                {
	                    return false;
	                }
	                if ((retVal = TableTreeHelper.GetNextSiblingKey(Tree, currentKey, out nodeKey)))
	                    break;
	            }
	        }
	        if (retVal)
	        {
	            this.NodeKey = nodeKey;
	            return true;
	        }
	        return false;
	    }

    }
}
