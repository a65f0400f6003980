/*
 * Meets the tree lock contract with empty methods, for trees that need no locking. One shared
 * instance is exposed, and the private constructor prevents any other.
 */
namespace ZALRIVO.Common.Tables.Lock
{
using ZALRIVO.Common;

public class TableTreeLockDummy : AbstractDisposable, ITableTreeLock
{
    public static readonly TableTreeLockDummy Instance = new TableTreeLockDummy();

    private TableTreeLockDummy()
    {
    }

    public void LockRead()
    {
    }

    public void UnlockRead()
    {
    }

    public void LockReadUpgradeable()
    {
    }

    public void UnlockReadUpgradeable()
    {
    }

    public void LockWrite()
    {
    }

    public void UnlockWrite()
    {
    }

    #region IDisposable implementation

    /// <summary>
    /// Empty, so disposing the shared instance leaves it usable.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
    }
    #endregion //IDisposable implementation
}
}
