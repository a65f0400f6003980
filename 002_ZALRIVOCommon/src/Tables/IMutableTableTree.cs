/*
 * Editable tree model. Nodes are added or inserted under a parent with generated or
 * caller-supplied keys, moved before, after or into a reference node or to explicit positions, and
 * a parent's child order can be replaced. It also exposes lock calls for an upgradeable read and
 * for writing, each with a matching unlock.
 */
using System;
using System.Collections.Generic;

namespace ZALRIVO.Common.Tables
{
  public interface IMutableTableTree<TKey> : IMutableTableModel<TKey>, ITableTree<TKey>
  {
    TKey AddNode(TKey parentNodeKey, params object[] values);
    void AddNodeWithKey(TKey parentNodeKey, TKey nodeKey, IEnumerable<object> values);

    TKey InsertNode(TKey parentNodeKey, uint childIndex, params object[] values);
    void InsertNodeWithKey(TKey parentNodeKey, uint childIndex, TKey nodeKey, IEnumerable<object> values);

    void MoveNodesBefore(IEnumerable<TKey> nodeKeys, TKey referenceNodeKey);
    void MoveNodesAfter(IEnumerable<TKey> nodeKeys, TKey referenceNodeKey);
    void MoveNodesInto(IEnumerable<TKey> nodeKeys, TKey referenceNodeKey);

    void MoveNodes(IEnumerable<Tuple<TKey, ICollectionPath, uint>> moveInfos);
    void MoveNodes(IEnumerable<Tuple<TKey, TKey, uint>> moveInfos);

    bool SetSubNodeOrder(TKey parentNodeKey, TKey[] orderedSubNodeKeys);

    void LockReadUpgradeable();
    void UnlockReadUpgradeable();
    void LockWrite();
    void UnlockWrite();
  }
}
