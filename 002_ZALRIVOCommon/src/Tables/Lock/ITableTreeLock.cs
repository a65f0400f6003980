/*
 * Lock contract for a table tree with read, upgradeable-read and write modes, each taken and
 * released by its own lock and unlock pair.
 */
using System;

namespace ZALRIVO.Common.Tables.Lock
{
    public interface ITableTreeLock
        : IDisposable
    {
        void LockRead();
        void UnlockRead();
        void LockReadUpgradeable();
        void UnlockReadUpgradeable();
        void LockWrite();
        void UnlockWrite();
    }
}
