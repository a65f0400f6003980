/*
 * Groups pending changes by key: added and removed keys each map to an object array, while
 * modified keys are kept alone.
 */
namespace ZALRIVO.Common.Tables
{
    using System.Collections.Generic;

    public class TableCollectionFilterPendingUpdates<TKey>
    {
        public Dictionary<TKey, object[]> Added { get; private set; }
        public HashSet<TKey> Modified { get; private set; }
        public Dictionary<TKey, object[]> Removed { get; private set; }

        /// <summary>
        /// Creating all three empty means callers can add to them at once without null checks.
        /// </summary>
        public TableCollectionFilterPendingUpdates()
        {
            Added = new Dictionary<TKey, object[]>();
            Modified = new HashSet<TKey>();
            Removed = new Dictionary<TKey, object[]>();
        }
    }
}
