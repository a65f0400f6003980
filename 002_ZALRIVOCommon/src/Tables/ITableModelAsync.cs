/*
 * Table model that exposes read locking through matching lock and unlock calls.
 */
namespace ZALRIVO.Common.Tables
{
  public interface ITableModelAsync : ITableModel
  {
    void LockRead();
    void UnlockRead();
  }
}
