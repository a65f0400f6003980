/*
 * Holds three per-key collections of pending changes: object arrays keyed for additions and
 * removals, plus a set of modified keys, all created empty.
 */
using System.Collections.Generic;
namespace ZALRIVO.Common.Tables
{
    public class TableCollectionOrderPendingUpdates<TKey>
    {
        public Dictionary<TKey, object[]> Added {get; private set;}
        /// <summary>
        /// A set keeps keys only, so each modified key appears at most once and carries no values.
        /// </summary>
        public HashSet<TKey> Modified {get; private set;}
        public Dictionary<TKey, object[]> Removed {get; private set;}
        public TableCollectionOrderPendingUpdates()
        {
            Added = new Dictionary<TKey, object[]>();
            Modified = new HashSet<TKey>();
            Removed = new Dictionary<TKey, object[]>();
        }
    }
}
