/*
 * Indexes the nodes of a table tree by object path, meaning the node names from the root down,
 * joined with a configurable separator, so that a path plus a type id can be resolved to node
 * keys. Callers feed the index one node at a time through Add, Update and Remove. Each call
 * records the node's parent, asks the subclass through GetObjectInfo for the node's name, type id
 * and group flag, and files the node in its parent's GroupNode, a two-way table between names and
 * keys. When siblings start or stop sharing a name and type id, the subclass is told through
 * SetNodeKeysWithSamePath. Lookups split the path and descend group by group from the root group,
 * which stands for the tree's null key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALRIVO.Common.Collections.Trees;

namespace ZALRIVO.Common.Tables.Indexes
{
  public abstract class AbstractTableTreeObjectPathIndex<TKey>
  {
    #region Fields

    /// <summary>
    /// Dropped when the tree announces disposal, so the index stops holding the tree and its event
    /// subscription.
    /// </summary>
    private ITableTree<TKey> tree;

    /// <summary>
    /// Every indexed node maps to its parent key, whether or not it had object info. GetPath and
    /// Remove walk this map, and it is compared with the tree's key generator.
    /// </summary>
    private readonly Dictionary<TKey, TKey> parentNodeKeysByNodeKey;
    /// <summary>
    /// Name table for the top-level nodes, whose parent is the null key. GetGroupNode returns it
    /// for that key instead of looking it up in groupNodesByNodeKey.
    /// </summary>
    private readonly GroupNode rootGroupNode;
    /// <summary>
    /// Holds one child name table for each node whose object info marked it as a group. Only nodes
    /// listed here can have children filed under them.
    /// </summary>
    private readonly Dictionary<TKey, GroupNode> groupNodesByNodeKey;
    /// <summary>
    /// Nodes for which GetObjectInfo returned false. They sit in the parent map but in no name
    /// table, so they have no path element.
    /// </summary>
    private readonly HashSet<TKey> otherNodeKeys;

    #endregion

    #region Constructors

    protected AbstractTableTreeObjectPathIndex(ITableTree<TKey> tree, char pathSeparator, IEqualityComparer<string> objectNameEqualityComparer)
    {
      this.Tree = tree;
      this.PathSeparator = pathSeparator;
      // The tree's key generator also serves as the key equality comparer here.
      this.parentNodeKeysByNodeKey = new Dictionary<TKey, TKey>(tree.KeyGenerator);
      // Name matching defaults to ordinal, so "A" and "a" are different path elements unless a
      // comparer is supplied.
      this.rootGroupNode = new GroupNode(tree.KeyGenerator, objectNameEqualityComparer ?? StringComparer.Ordinal);
      this.groupNodesByNodeKey = new Dictionary<TKey, GroupNode>();
      this.otherNodeKeys = new HashSet<TKey>();
    }

    #endregion

    #region Properties

    protected ITableTree<TKey> Tree
    {
      get { return tree; }
      private set
      {
        if (!ReferenceEquals(value, tree))
        {
          if (tree != null)
            tree.WillBeDisposed -= TreeOnWillBeDisposed;

          tree = value;

          if (tree != null)
            tree.WillBeDisposed += TreeOnWillBeDisposed;
        }
      }
    }

    private void TreeOnWillBeDisposed(object sender, EventArgs eventArgs)
    {
      Tree = null;
    }
    
    protected char PathSeparator { get; private set; }

    #endregion

    #region ProtectedMethods

    #region GroupNode

    /// <summary>
    /// Children of one group, indexed both ways: name, then type id, then the set of keys, and key
    /// back to name. Sets emptied by Remove are deleted, so any set still stored holds at least one
    /// key.
    /// </summary>
    protected class GroupNode
    {
      public Dictionary<string, Dictionary<uint, ISet<TKey>>> NodeKeysByName { get; private set; }
      public Dictionary<TKey, string> NamesByNodeKey { get; private set; }

      public GroupNode(IEqualityComparer<TKey> nodeKeyEqualityComparer, IEqualityComparer<string> nameEqualityComparer)
      {
        this.NodeKeysByName = new Dictionary<string, Dictionary<uint, ISet<TKey>>>(
          nameEqualityComparer ?? StringComparer.Ordinal);
        this.NamesByNodeKey = new Dictionary<TKey, string>(nodeKeyEqualityComparer ?? EqualityComparer<TKey>.Default);
      }

      /// <summary>
      /// Returns false only if the key is already in the set for this name and type id.
      /// allNodeKeysWithSameName is non-null only when that set now holds two or more keys, so it
      /// counts siblings with the same name and the same type id. A sibling with the same name but
      /// another type id does not count. A key already filed under a different name makes
      /// NamesByNodeKey.Add throw.
      /// </summary>
      public bool Add(TKey nodeKey, string name, uint typeId, out TKey[] allNodeKeysWithSameName)
      {
        allNodeKeysWithSameName = null;

        Dictionary<uint, ISet<TKey>> nodeKeysByTypeId;
        if (!NodeKeysByName.TryGetValue(name, out nodeKeysByTypeId))
        {
          NodeKeysByName.Add(name, new Dictionary<uint, ISet<TKey>> { { typeId, new HashSet<TKey>(NamesByNodeKey.Comparer) { nodeKey } } });
          NamesByNodeKey.Add(nodeKey, name);
          return true;
        }

        ISet<TKey> theNodeKeys;
        if (!nodeKeysByTypeId.TryGetValue(typeId, out theNodeKeys))
        {
          nodeKeysByTypeId.Add(typeId, new HashSet<TKey>(NamesByNodeKey.Comparer) { nodeKey });
          NamesByNodeKey.Add(nodeKey, name);
          return true;
        }

        if (theNodeKeys.Add(nodeKey))
        {
          NamesByNodeKey.Add(nodeKey, name);
          if (theNodeKeys.Count > 1)
          {
            allNodeKeysWithSameName = theNodeKeys.ToArray();
          }

          return true;
        }

        return false;
      }

      /// <summary>
      /// The out array tells the caller what is left. It is null when no key shares the name and
      /// type any longer. It is empty when exactly one key remains, which means that key no longer
      /// has a duplicate. Otherwise it holds the remaining keys. For example, removing a from {a,b}
      /// yields an empty array, and removing a from {a,b,c} yields [b,c].
      /// </summary>
      public bool Remove(TKey nodeKey, out TKey[] allNodeKeysWithSameName)
      {
        string name;
        if (NamesByNodeKey.TryGetValue(nodeKey, out name))
        {
          NamesByNodeKey.Remove(nodeKey);

          Dictionary<uint, ISet<TKey>> nodeKeysByTypeId;
          if (NodeKeysByName.TryGetValue(name, out nodeKeysByTypeId))
          {
            foreach (var pair in nodeKeysByTypeId)
            {
              var typeId = pair.Key;
              var nodeKeys = pair.Value;
              // The loop can end right after changing nodeKeysByTypeId because every branch below
              // returns before the enumeration continues.
              if (nodeKeys.Remove(nodeKey))
              {
                switch (nodeKeys.Count)
                {
                  case 0:
                    allNodeKeysWithSameName = null;
                    nodeKeysByTypeId.Remove(typeId);
                    if (nodeKeysByTypeId.Count == 0)
                      NodeKeysByName.Remove(name);
                    break;
                  case 1:
                    allNodeKeysWithSameName = new TKey[0];
                    break;
                  default:
                    allNodeKeysWithSameName = nodeKeys.ToArray();
                    break;
                }

                NamesByNodeKey.Remove(nodeKey);
                return true;
              }
            }
          }
        }

        allNodeKeysWithSameName = null;
        return false;
      }

      /// <summary>
      /// With a single type id the stored set itself is handed out, not a copy. With several type
      /// ids a new union set is built.
      /// </summary>
      public bool GetNodeKeys(string name, out ISet<TKey> nodeKeys)
      {
        Dictionary<uint, ISet<TKey>> nodeKeysByTypeId;
        if (NodeKeysByName.TryGetValue(name, out nodeKeysByTypeId))
        {
          if (nodeKeysByTypeId.Count == 1)
          {
            nodeKeys = nodeKeysByTypeId.First().Value;
            return true;
          }

          nodeKeys = new HashSet<TKey>(NamesByNodeKey.Comparer);
          foreach (var pair in nodeKeysByTypeId)
            nodeKeys.UnionWith(pair.Value);

          return true;
        }

        nodeKeys = null;
        return false;
      }

      public bool GetNodeKeys(string name, uint typeId, out ISet<TKey> nodeKeys)
      {
        Dictionary<uint, ISet<TKey>> nodeKeysByTypeId;
        if (NodeKeysByName.TryGetValue(name, out nodeKeysByTypeId))
          return nodeKeysByTypeId.TryGetValue(typeId, out nodeKeys);

        nodeKeys = null;
        return false;
      }

      public string GetName(TKey nodeKey)
      {
        string name;
        if (NamesByNodeKey.TryGetValue(nodeKey, out name))
          return name;

        return null;
      }

      /// <summary>
      /// Returns true and re-files the key only when the name changes under the name comparer. A
      /// changed type id with an unchanged name returns false and leaves the key under its old type
      /// id. Unknown keys throw.
      /// </summary>
      public bool Update(TKey nodeKey, string newObjectName, uint typeId, out TKey[] remainingNodeKeysWithTheSameName, out TKey[] nodeKeysWithTheSameName)
      {
        string objectName;
        if (NamesByNodeKey.TryGetValue(nodeKey, out objectName))
        {
          if (!NodeKeysByName.Comparer.Equals(objectName, newObjectName))
          {
            Remove(nodeKey, out remainingNodeKeysWithTheSameName);
            Add(nodeKey, newObjectName, typeId, out nodeKeysWithTheSameName);
            return true;
          }
          else
            remainingNodeKeysWithTheSameName = nodeKeysWithTheSameName = null;
        }
        else
          throw new ArgumentException("Invalid node key", "nodeKey");

        return false;
      }
    }

    #endregion
  
    /// <summary>
    /// Returning false files the node under otherNodeKeys instead of a name table. When isGroup is
    /// true, the node gets its own GroupNode so that children can be filed under it.
    /// </summary>
    protected abstract bool GetObjectInfo(TKey nodeKey, out string objectName, out bool isGroup, out uint typeId);
    /// <summary>
    /// Called with the path and keys of siblings sharing it: updateOnly is false after an add, and
    /// true after a removal or move reports the keys left behind, possibly an empty array.
    /// </summary>
    protected abstract void SetNodeKeysWithSamePath(string objectPath, TKey[] nodeKeysWithTheSamePath, bool updateOnly);

    #endregion

    #region Methods

    #region AbstractObjectIndexStorage<TKey,TObjectKey> Members

    public void Add(TKey nodeKey)
    {
      TKey parentNodeKey;
      if (Tree.TryGetParentKey(nodeKey, out parentNodeKey))
        Add(parentNodeKey, nodeKey);
    }

    /// <summary>
    /// The parent is recorded first and unconditionally, and Dictionary.Add throws if the node is
    /// already indexed. The node enters a name table only if its parent's group node exists, so
    /// parents must be added before their children.
    /// </summary>
    public void Add(TKey parentNodeKey, TKey nodeKey)
    {
      parentNodeKeysByNodeKey.Add(nodeKey, parentNodeKey);

      GroupNode parentGroupNode;
      if (GetGroupNode(parentNodeKey, out parentGroupNode))
      {
        string objectName;
        bool isGroup;
        uint typeId;
        if (GetObjectInfo(nodeKey, out objectName, out isGroup, out typeId))
        {
          TKey[] allNodeKeysWithSameName;
          if (parentGroupNode.Add(nodeKey, objectName, typeId, out allNodeKeysWithSameName) && (allNodeKeysWithSameName != null) && !string.IsNullOrEmpty(objectName))
          {
            // The path is built only after the node is filed, because GetPath reads the node's
            // name from the parent group.
            var path = GetPath(nodeKey);
            SetNodeKeysWithSamePath(path, allNodeKeysWithSameName, false);
          }

          if (isGroup)
            groupNodesByNodeKey.Add(nodeKey, new GroupNode(groupNodesByNodeKey.Comparer, rootGroupNode.NodeKeysByName.Comparer));
        }
        else
          otherNodeKeys.Add(nodeKey);
      }
    }

    public void Update(TKey nodeKey)
    {
      TKey parentNodeKey;
      if (Tree.TryGetParentKey(nodeKey, out parentNodeKey))
        Update(nodeKey, parentNodeKey);
    }

    /// <summary>
    /// The old path is captured before the parent entry is overwritten, because GetPath follows
    /// parentNodeKeysByNodeKey. The branches handle four cases: a node that gains object info, a
    /// rename under the same parent, a move to a new parent, and a node that loses object info.
    /// </summary>
    public void Update(TKey nodeKey, TKey newParentNodeKey)
    {
      TKey oldParentNodeKey;
      if (parentNodeKeysByNodeKey.TryGetValue(nodeKey, out oldParentNodeKey))
      {
        var oldPath = GetPath(nodeKey);

        parentNodeKeysByNodeKey[nodeKey] = newParentNodeKey;

        GroupNode oldParentGroupNode;
        if (GetGroupNode(oldParentNodeKey, out oldParentGroupNode))
        {
          string objectName;
          bool isGroup;
          uint typeId;
          if (GetObjectInfo(nodeKey, out objectName, out isGroup, out typeId))
          {
            // The node had no object info before, so it is only filed into the new parent's table,
            // with nothing to remove from the old one.
            if (otherNodeKeys.Remove(nodeKey))
            {
              GroupNode newParentGroupNode;
              TKey[] allNodeKeysWithSameName;
              if (GetGroupNode(newParentNodeKey, out newParentGroupNode) && newParentGroupNode.Add(nodeKey, objectName, typeId, out allNodeKeysWithSameName) && (allNodeKeysWithSameName != null) && !string.IsNullOrEmpty(objectName))
              {
                var newPath = GetPath(nodeKey);
                SetNodeKeysWithSamePath(newPath, allNodeKeysWithSameName, false);
                return;
              }
            }
            else if (Tree.KeyGenerator.Equals(oldParentNodeKey, newParentNodeKey))
            {
              TKey[] remainingNodeKeysWithTheSameName;
              TKey[] nodeKeysWithTheSameName;
              if (oldParentGroupNode.Update(nodeKey, objectName, typeId, out remainingNodeKeysWithTheSameName, out nodeKeysWithTheSameName))
              {
                if (remainingNodeKeysWithTheSameName != null)
                  SetNodeKeysWithSamePath(oldPath, remainingNodeKeysWithTheSameName, true);

                if (nodeKeysWithTheSameName != null && !string.IsNullOrEmpty(objectName))
                {
                  var newPath = GetPath(nodeKey);
                  SetNodeKeysWithSamePath(newPath, nodeKeysWithTheSameName, false);
                  return;
                }
              }
            }
            else
            {
              //move node keys to new group node
              TKey[] remainingNodeKeysWithTheSameName;
              // Different parent: the node is removed from the old group, with the siblings it
              // leaves reported under the old path, and then added to the new group.
              if (oldParentGroupNode.Remove(nodeKey, out remainingNodeKeysWithTheSameName) && (remainingNodeKeysWithTheSameName != null) && !string.IsNullOrEmpty(objectName))
              {
                SetNodeKeysWithSamePath(oldPath, remainingNodeKeysWithTheSameName, true);
              }

              GroupNode newParentGroupNode;
              TKey[] allNodeKeysWithSameName;
              if (GetGroupNode(newParentNodeKey, out newParentGroupNode) && newParentGroupNode.Add(nodeKey, objectName, typeId, out allNodeKeysWithSameName) && (allNodeKeysWithSameName != null) && !string.IsNullOrEmpty(objectName))
              {
                var newPath = GetPath(nodeKey);
                SetNodeKeysWithSamePath(newPath, allNodeKeysWithSameName, false);
                return;
              }
            }
          }
          else
          {
            TKey[] allNodeKeysWithSameName;
            // The node lost its object info, so it moves to otherNodeKeys and leaves its old name
            // group. This happens only if it was not already there.
            if (otherNodeKeys.Add(nodeKey))
            {
              if (oldParentGroupNode.Remove(nodeKey, out allNodeKeysWithSameName) && (allNodeKeysWithSameName != null))
              {
                SetNodeKeysWithSamePath(oldPath, allNodeKeysWithSameName, true);
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// The path is taken before the parent entry goes, for the same reason as in Update. Removing a
    /// group node also drops all of its descendants from the index, but only the removed node's own
    /// siblings are reported through SetNodeKeysWithSamePath.
    /// </summary>
    public void Remove(TKey nodeKey)
    {
      TKey parentNodeKey;
      if (parentNodeKeysByNodeKey.TryGetValue(nodeKey, out parentNodeKey))
      {
        var path = GetPath(nodeKey);

        parentNodeKeysByNodeKey.Remove(nodeKey);

        GroupNode groupNode;
        TKey[] allNodeKeysWithSameName;
        if (GetGroupNode(parentNodeKey, out groupNode) && groupNode.Remove(nodeKey, out allNodeKeysWithSameName) && (allNodeKeysWithSameName != null))
        {
          SetNodeKeysWithSamePath(path, allNodeKeysWithSameName, true);
        }

        GroupNode subGroupNode;
        if (!otherNodeKeys.Remove(nodeKey) && GetGroupNode(nodeKey, out subGroupNode))
        {
          RemoveSubNodes(subGroupNode.NamesByNodeKey.Keys);
          RemoveOtherSubNodes(nodeKey);
          groupNodesByNodeKey.Remove(nodeKey);
        }
      }
    }

    /// <summary>
    /// Walks down through the child name tables. Descendants that are not groups and have no object
    /// info are found separately by RemoveOtherSubNodes, because they appear in no name table.
    /// </summary>
    private void RemoveSubNodes(IEnumerable<TKey> nodeKeys)
    {
      foreach (var nodeKey in nodeKeys)
      {
        parentNodeKeysByNodeKey.Remove(nodeKey);

        GroupNode groupNode;
        if (!otherNodeKeys.Remove(nodeKey) && GetGroupNode(nodeKey, out groupNode))
        {
          RemoveSubNodes(groupNode.NamesByNodeKey.Keys);
          RemoveOtherSubNodes(nodeKey);
          groupNodesByNodeKey.Remove(nodeKey);
        }
      }
    }

    private void RemoveOtherSubNodes(TKey groupNodeKey)
    {
      var comparer = parentNodeKeysByNodeKey.Comparer;
      // The matches are copied with ToList before removal, because changing a HashSet while it is
      // being enumerated throws.
      var subNodeKeys = otherNodeKeys.Where(k =>
      {
        TKey parentNodeKey;
        return parentNodeKeysByNodeKey.TryGetValue(k, out parentNodeKey) && comparer.Equals(parentNodeKey, groupNodeKey);
      }).ToList();
      foreach (var subNodeKey in subNodeKeys)
      {
        otherNodeKeys.Remove(subNodeKey);
        parentNodeKeysByNodeKey.Remove(subNodeKey);
      }
    }

    /// <summary>
    /// otherNodeKeys is cleared as well.
    /// </summary>
    public virtual void Clear()
    {
      this.otherNodeKeys.Clear();
      this.groupNodesByNodeKey.Clear();
      this.parentNodeKeysByNodeKey.Clear();
      this.rootGroupNode.NamesByNodeKey.Clear();
      this.rootGroupNode.NodeKeysByName.Clear();
    }

    #endregion

    #region IObjectIndex Members

    public bool ContainsNodeKey(TKey nodeKey)
    {
      return this.parentNodeKeysByNodeKey.ContainsKey(nodeKey);
    }

    /// <summary>
    /// Walks upward, taking each node's name from its parent's group, and stops at the null key or
    /// at a parent with no group node. For example, for root, then "a" (key 5), then "b" (key 7)
    /// with separator '/', GetPath(7) collects "b" and then "a", reverses them, and returns "a/b".
    /// An unindexed node gives an empty string.
    /// </summary>
    public string GetPath(TKey nodeKey)
    {
      var pathElements = new List<string>();
      TKey parentNodeKey;
      while (parentNodeKeysByNodeKey.TryGetValue(nodeKey, out parentNodeKey))
      {
        GroupNode groupNode;
        if (!GetGroupNode(parentNodeKey, out groupNode))
          break;
        pathElements.Add(groupNode.GetName(nodeKey));
        nodeKey = parentNodeKey;
        if (TableModelHelper.IsNullKey(Tree.KeyGenerator, nodeKey))
          break;
      }
      
      return string.Join(PathSeparator.ToString(), pathElements.AsEnumerable().Reverse());
    }

    /// <summary>
    /// The walk starts at the null key, so the path is read as absolute, from the root group.
    /// </summary>
    public GetTreeNodeByPathResult GetNodeKey(string path, uint typeId, out TKey nodeKey)
    {
      var pathElements = path.Split(this.PathSeparator);
      if (pathElements.Length != 0)
        return GetNodeKey(Tree.NullKey, pathElements, 0, typeId, out nodeKey);

      nodeKey = default(TKey);
      return GetTreeNodeByPathResult.Missing;
    }

    /// <summary>
    /// A single-element path returns the index's own stored set. Longer paths return a newly built
    /// set.
    /// </summary>
    public bool GetNodeKeys(string path, uint typeId, out ISet<TKey> nodeKeys)
    {
      var pathElements = path.Split(this.PathSeparator);
      if (pathElements.Length != 0)
        return GetNodeKeys(Tree.NullKey, pathElements, 0, typeId, out nodeKeys);

      nodeKeys = null;
      return false;
    }

    #endregion

    private GetTreeNodeByPathResult GetNodeKey(TKey parentNodeKey, string[] pathElements, uint pathElementIndex, out TKey nodeKey)
    {
      var pathElement = pathElements[pathElementIndex];

      GroupNode parentGroupNode;
      Dictionary<uint, ISet<TKey>> nodeKeysByTypeId;
      if (GetGroupNode(parentNodeKey, out parentGroupNode) && parentGroupNode.NodeKeysByName.TryGetValue(pathElement, out nodeKeysByTypeId))
      {
        pathElementIndex++;

        if (pathElementIndex < pathElements.Length)
        {
          bool foundNodeKey = false;
          nodeKey = default(TKey);

          foreach (var continueWith in nodeKeysByTypeId)
          {
            if (!CanHaveSubNodes(continueWith.Key))
              continue;

            foreach (var nodeKey2 in continueWith.Value)
            {
              GroupNode groupNode;
              if (GetGroupNode(nodeKey2, out groupNode))
              {
                TKey branchNodeKey;
                var r = GetNodeKey(nodeKey2, pathElements, pathElementIndex, out branchNodeKey);
                switch (r)
                {
                  case GetTreeNodeByPathResult.Exists:
                    if (!foundNodeKey)
                    {
                      foundNodeKey = true;
                      nodeKey = branchNodeKey;
                    }
                    else
                      return GetTreeNodeByPathResult.Ambiguous;
                    break;
                  case GetTreeNodeByPathResult.Ambiguous:
                    return GetTreeNodeByPathResult.Ambiguous;
                }
              }
            }
          }

          return foundNodeKey ? GetTreeNodeByPathResult.Exists : GetTreeNodeByPathResult.Missing;
        }
        else
        {
          return GetSingleNodeKey(nodeKeysByTypeId, out nodeKey) ? GetTreeNodeByPathResult.Exists : GetTreeNodeByPathResult.Ambiguous;
        }
      }
      else
      {
        nodeKey = default(TKey);
        return GetTreeNodeByPathResult.Missing;
      }
    }

    /// <summary>
    /// Intermediate elements match any type id that CanHaveSubNodes allows. Every matching group is
    /// searched, and the result is Ambiguous if two branches resolve or any branch is ambiguous.
    /// Only the last element is filtered by typeId. For example, "a/b" with two groups named "a"
    /// that each contain a "b" of that type gives Ambiguous.
    /// </summary>
    private GetTreeNodeByPathResult GetNodeKey(TKey parentNodeKey, string[] pathElements, uint pathElementIndex, uint typeId, out TKey nodeKey)
    {
      var pathElement = pathElements[pathElementIndex];
      GroupNode parentGroupNode;
      Dictionary<uint, ISet<TKey>> nodeKeysByTypeId;
      if (GetGroupNode(parentNodeKey, out parentGroupNode) && parentGroupNode.NodeKeysByName.TryGetValue(pathElement, out nodeKeysByTypeId))
      {
        pathElementIndex++;

        if (pathElementIndex < pathElements.Length)
        {
          bool foundNodeKey = false;
          nodeKey = default(TKey);

          foreach (var continueWith in nodeKeysByTypeId)
          {
            if (!CanHaveSubNodes(continueWith.Key))
              continue;

            foreach (var nodeKey2 in continueWith.Value)
            {
              GroupNode groupNode;
              if (GetGroupNode(nodeKey2, out groupNode))
              {
                TKey branchNodeKey;
                var r = GetNodeKey(nodeKey2, pathElements, pathElementIndex, typeId, out branchNodeKey);
                switch (r)
                {
                  case GetTreeNodeByPathResult.Exists:
                    if (!foundNodeKey)
                    {
                      foundNodeKey = true;
                      nodeKey = branchNodeKey;
                    }
                    else
                      return GetTreeNodeByPathResult.Ambiguous;
                    break;
                  case GetTreeNodeByPathResult.Ambiguous:
                    return GetTreeNodeByPathResult.Ambiguous;
                }
              }
            }
          }

          return foundNodeKey ? GetTreeNodeByPathResult.Exists : GetTreeNodeByPathResult.Missing;
        }
        else
        {
          ISet<TKey> theNodeKeys;
          // If nothing of this type carries the final name, control falls through to the Missing
          // result below.
          if (nodeKeysByTypeId.TryGetValue(typeId, out theNodeKeys))
          {
            if (theNodeKeys.Count == 1)
            {
              nodeKey = theNodeKeys.First();
              return GetTreeNodeByPathResult.Exists;
            }
            else
            {
              nodeKey = default(TKey);
              return GetTreeNodeByPathResult.Ambiguous;
            }
          }
        }
      }

      nodeKey = default(TKey);
      return GetTreeNodeByPathResult.Missing;
    }

    /// <summary>
    /// Shares one accumulator across all branches, so matches in sibling groups with the same name
    /// are merged instead of being reported as ambiguous.
    /// </summary>
    private void CollectNodeKeys(GroupNode parentGroupNode, string[] pathElements, uint pathElementIndex, uint typeId, ISet<TKey> nodeKeys)
    {
      var pathElement = pathElements[pathElementIndex];
      Dictionary<uint, ISet<TKey>> nodeKeysByTypeId;
      if (parentGroupNode.NodeKeysByName.TryGetValue(pathElement, out nodeKeysByTypeId))
      {
        pathElementIndex++;

        if (pathElementIndex < pathElements.Length)
        {
          foreach (var continueWith in nodeKeysByTypeId)
          {
            if (!CanHaveSubNodes(continueWith.Key))
              continue;

            foreach (var nodeKey2 in continueWith.Value)
            {
              GroupNode groupNode;
              if (GetGroupNode(nodeKey2, out groupNode))
              {
                CollectNodeKeys(groupNode, pathElements, pathElementIndex, typeId, nodeKeys);
              }
            }
          }
        }
        else
        {
          ISet<TKey> theNodeKeys;
          if (nodeKeysByTypeId.TryGetValue(typeId, out theNodeKeys))
            nodeKeys.UnionWith(theNodeKeys);
        }
      }
    }

    private bool GetNodeKeys(TKey parentNodeKey, string[] pathElements, uint pathElementIndex, uint typeId, out ISet<TKey> nodeKeys)
    {
      var pathElement = pathElements[pathElementIndex];
      GroupNode parentGroupNode;
      Dictionary<uint, ISet<TKey>> nodeKeysByTypeId;
      if (GetGroupNode(parentNodeKey, out parentGroupNode) && parentGroupNode.NodeKeysByName.TryGetValue(pathElement, out nodeKeysByTypeId))
      {
        pathElementIndex++;

        if (pathElementIndex < pathElements.Length)
        {
          nodeKeys = new HashSet<TKey>(parentGroupNode.NamesByNodeKey.Comparer);
          foreach (var continueWith in nodeKeysByTypeId)
          {
            if (!CanHaveSubNodes(continueWith.Key))
              continue;

            foreach (var nodeKey2 in continueWith.Value)
            {
              GroupNode groupNode;
              if (GetGroupNode(nodeKey2, out groupNode))
              {
                CollectNodeKeys(groupNode, pathElements, pathElementIndex, typeId, nodeKeys);
              }
            }
          }

          // No match in any branch becomes a false result with a null set rather than an empty
          // set.
          if (nodeKeys.Count > 0)
            return true;
          else
            nodeKeys = null;
        }
        else
        {
          return nodeKeysByTypeId.TryGetValue(typeId, out nodeKeys);
        }
      }

      nodeKeys = null;
      return false;
    }

    /// <summary>
    /// The null key always maps to the root group. Any other key resolves only if that node was
    /// added with isGroup set.
    /// </summary>
    protected bool GetGroupNode(TKey groupNodeKey, out GroupNode groupNode)
    {
      if (TableModelHelper.IsNullKey(Tree.KeyGenerator, groupNodeKey))
      {
        groupNode = rootGroupNode;
        return true;
      }

      if (groupNodesByNodeKey.TryGetValue(groupNodeKey, out groupNode))
        return true;

      return false;
    }

    /// <summary>
    /// Subclasses can return false to stop path lookups from descending through nodes of the given
    /// type.
    /// </summary>
    protected virtual bool CanHaveSubNodes(uint nodeTypeId)
    {
      return true;
    }

    protected virtual bool CanHaveMultipleNodesWithSamePath(uint nodeTypeId)
    {
      return true;
    }

    private static bool GetSingleNodeKey(Dictionary<uint, ISet<TKey>> nodeKeysByTypeId, out TKey nodeKey)
    {
      if (nodeKeysByTypeId.Count == 1)
      {
        ISet<TKey> theNodeKeys = nodeKeysByTypeId.First().Value;
        if (theNodeKeys.Count == 1)
        {
          nodeKey = theNodeKeys.First();
          return true;
        }
      }

      nodeKey = default(TKey);
      return false;
    }

    #endregion

    #region Abstract Methods

    public abstract bool HasDuplicatePaths();
    public abstract IEnumerable<string> EnumerateDuplicatePaths();

    #endregion
  }
}
