/*
 * Filtered tree that marks user modifications with begin and end calls.
 */
namespace ZALRIVO.Common.Tables
{
  public interface ITableTreeFilter<TKey> : ITableTree<TKey>
  {
    void BeginUserModification();
    void EndUserModification();
  }
}
