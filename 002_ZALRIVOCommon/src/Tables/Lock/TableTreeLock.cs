/*
 * Wraps a ReaderWriterLockSlim so tree code can take shared read, upgradeable read or exclusive
 * write access. Each Lock call must be matched by its Unlock on the same thread, or
 * ReaderWriterLockSlim throws.
 */
namespace ZALRIVO.Common.Tables.Lock
{
using System.Threading;
using ZALRIVO.Common;

public class TableTreeLock : AbstractDisposable, ITableTreeLock
{
    private ReaderWriterLockSlim readWriteLock;

    /// <summary>
    /// Initializes a new instance of the <see cref="TableTreeLock"/> class.
    /// </summary>
    public TableTreeLock()
    {
        // Recursion support lets a thread that already holds the lock enter it again, e.g. taking
        // a read lock while holding the write lock, as long as it exits as many times as it
        // entered.
        this.readWriteLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
    }

    public void LockRead()
    {
        this.readWriteLock.EnterReadLock();
    }

    public void UnlockRead()
    {
        this.readWriteLock.ExitReadLock();
    }

    public void LockReadUpgradeable()
    {
        this.readWriteLock.EnterUpgradeableReadLock();
    }

    public void UnlockReadUpgradeable()
    {
        this.readWriteLock.ExitUpgradeableReadLock();
    }

    public void LockWrite()
    {
        this.readWriteLock.EnterWriteLock();
    }

    public void UnlockWrite()
    {
        this.readWriteLock.ExitWriteLock();
    }

    #region IDisposable implementation

    protected override void Dispose(bool disposing)
    {
        if (disposing && this.readWriteLock != null)
        {
            this.readWriteLock.Dispose();
            // Clearing the field makes a second Dispose do nothing.
            this.readWriteLock = null;
        }
    }
    #endregion //IDisposable implementation
}
}
