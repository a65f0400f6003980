/*
 * Flat table that adds or inserts rows from values and returns each new row's key.
 */
namespace ZALRIVO.Common.Tables
{
  public interface IMutableTableCollection<TKey> : IMutableTableModel<TKey>, ITableCollection<TKey>
  {
    TKey AddRow(params object[] values);
    TKey InsertRow(int insertIndex, params object[] values);
  }
}
