/*
 * Adds a recursive ReaderWriterLockSlim to the tree adapter. The public read lock takes this lock
 * and then the inner tree's read lock. The protected methods give subclasses read,
 * upgradeable-read and write access to this lock alone.
 */
namespace ZALRIVO.Common.Tables.Adapters
{
  using System.Threading;

  public abstract class AbstractTableTreeToTableTreeAdapterWithReadWriteLock<TKey> : AbstractTableTreeToTableTreeAdapter<TKey>
  {
    #region Construction

    protected AbstractTableTreeToTableTreeAdapterWithReadWriteLock()
    {
      // Recursion lets a thread that already holds a read lock take it again, as the NullKey
      // getter does through LockRead. Entering the write lock while holding a plain read lock
      // still throws LockRecursionException.
      readWriteLock = new ReaderWriterLockSlim( LockRecursionPolicy.SupportsRecursion );
    }

    #endregion

    #region Disposal

    /// <summary>
    /// The lock is disposed after base disposal has detached the inner tree. The field is then
    /// null, and every lock method throws.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      base.Dispose( disposing );

      if( disposing && readWriteLock != null )
      {
        readWriteLock.Dispose();
        readWriteLock = null;
      }
    }

    #endregion

    #region Read

    public override void LockRead()
    {
      readWriteLock.EnterReadLock();

      base.LockRead();
    }

    /// <summary>
    /// Releases in the reverse order of LockRead: the inner tree first, then this lock.
    /// </summary>
    public override void UnlockRead()
    {
      base.UnlockRead();

      readWriteLock.ExitReadLock();
    }

    #region Internal Read

    /// <summary>
    /// Takes only this adapter's lock and leaves the inner tree unlocked.
    /// </summary>
    protected void LockReadInternal()
    {
      readWriteLock.EnterReadLock();
    }

    protected void UnlockReadInternal()
    {
      readWriteLock.ExitReadLock();
    }

    #endregion

    #region Read Upgradeable

    protected void LockReadUpgradeable()
    {
      readWriteLock.EnterUpgradeableReadLock();
    }

    protected void UnlockReadUpgradeable()
    {
      readWriteLock.ExitUpgradeableReadLock();
    }

    #endregion

    #endregion

    #region Write

    protected void LockWrite()
    {
      readWriteLock.EnterWriteLock();
    }

    protected void UnlockWrite()
    {
      readWriteLock.ExitWriteLock();
    }

    #endregion

    #region Private Members

    private ReaderWriterLockSlim readWriteLock;

    #endregion
  }
}
