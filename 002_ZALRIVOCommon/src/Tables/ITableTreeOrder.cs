/*
 * Ordered tree that marks user modifications made relative to a reference node position.
 */
namespace ZALRIVO.Common.Tables
{
  public interface ITableTreeOrder<TKey> : ITableTree<TKey>
  {
    void BeginUserModification(TKey referenceNodeKey, RelativeTreePosition relativePosition);
    void EndUserModification();
  }
}
