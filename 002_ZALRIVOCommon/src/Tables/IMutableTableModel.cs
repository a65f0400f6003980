/*
 * Table model that can be emptied through Clear.
 */
namespace ZALRIVO.Common.Tables
{
  public interface IMutableTableModel : ITableModel
  {
    void Clear();
  }
}
