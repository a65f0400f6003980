/*
 * Records a tree position as a parent node key plus the child's index beneath that parent.
 */
namespace ZALRIVO.Common.Tables
{
    public class TableTreePosition<TKey>
    {
        public TKey ParentNodeKey { get; private set; }
        public uint Index { get; private set; }

        public TableTreePosition(TKey parentNodeKey, uint index)
        {
            ParentNodeKey = parentNodeKey;
            Index = index;
        }
    }
}
