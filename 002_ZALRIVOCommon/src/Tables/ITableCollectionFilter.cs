namespace ZALRIVO.Common.Tables
{
  /// <summary>
  /// A filtered view over a table collection.
  /// </summary>
  public interface ITableCollectionFilter<TKey> : ITableCollection<TKey>
  {
  }
}
