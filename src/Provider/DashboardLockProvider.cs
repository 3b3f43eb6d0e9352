/*
 * Gives callers one lock per key, so code holding a given id runs one caller at a time while
 * different ids do not block each other. LockDictionary holds one InnerSemaphore per key in use,
 * created with one free slot and a maximum of one. GetLock adds or reuses the entry, and the Wait
 * and WaitAsync overloads then block on it. A timed wait that fails runs the private Release with
 * release set to false, so an unused entry can still leave the dictionary. After a successful
 * wait, the caller must call Release(id), which hands the slot back and drops the entry once
 * HasWaiters is false.
 */
using System.Collections.Concurrent;

namespace LANDANIX.Module.Dashboard.Provider
{
    /// <summary>
    /// 锁的实现
    /// </summary>
    public class DashboardLockProvider<T> : IDashboardLockProvider<T>
    {
        /// <summary>
        /// Entries are added by GetLock and removed only by the private Release, when HasWaiters is
        /// false on the semaphore under its LockObject.
        /// </summary>
        private readonly ConcurrentDictionary<T, InnerSemaphore> LockDictionary;

        /// <summary>
        /// 锁实现对象
        /// </summary>
        public DashboardLockProvider()
        {
            LockDictionary = new ConcurrentDictionary<T, InnerSemaphore>();
        }

        /// <summary>
        /// 等待锁
        /// </summary>
        /// <param name="idToLock"></param>
        public void Wait(T idToLock)
        {
            var inUse = GetLock(idToLock);
            // No timeout here, so this blocks until the key's slot is freed; the caller must later
            // call Release(idToLock).
            inUse.Wait();
        }

        /// <summary>
        /// 等待锁
        /// </summary>
        /// <param name="idToLock"></param>
        /// <param name="millisecondsTimeout"></param>
        /// <returns></returns>
        public bool Wait(T idToLock, int millisecondsTimeout)
        {
            var inUse = GetLock(idToLock);
            // On a false return the slot was never taken, so Release is called with false to skip
            // handing a slot back while still letting the entry be removed. For example, a timeout
            // of 0 on a key held elsewhere returns false at once.
            if (!inUse.Wait(millisecondsTimeout))
            {
                Release(idToLock, inUse, false);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 等待锁
        /// </summary>
        /// <param name="idToLock"></param>
        /// <param name="millisecondsTimeout"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public bool Wait(T idToLock, int millisecondsTimeout, CancellationToken token)
        {
            var inUse = GetLock(idToLock);
            if (!inUse.Wait(millisecondsTimeout, token))
            {
                Release(idToLock, inUse, false);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 异步等待锁
        /// </summary>
        /// <param name="idToLock"></param>
        /// <returns></returns>
        public async Task WaitAsync(T idToLock)
        {
            var inUse = GetLock(idToLock);
            await inUse.WaitAsync();
        }

        /// <summary>
        /// 异步等待锁
        /// </summary>
        /// <param name="idToLock"></param>
        /// <param name="millisecondsTimeout"></param>
        /// <returns></returns>
        public async Task<bool> WaitAsync(T idToLock, int millisecondsTimeout)
        {
            var inUse = GetLock(idToLock);
            if (!(await inUse.WaitAsync(millisecondsTimeout)))
            {
                Release(idToLock, inUse, false);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 异步等待锁
        /// </summary>
        /// <param name="idToLock"></param>
        /// <param name="millisecondsTimeout"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public async Task<bool> WaitAsync(T idToLock, int millisecondsTimeout, CancellationToken token)
        {
            var inUse = GetLock(idToLock);
            if (!(await inUse.WaitAsync(millisecondsTimeout, token)))
            {
                Release(idToLock, inUse, false);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 释放锁
        /// </summary>
        public void Release(T idToUnlock)
        {
            // Releasing a key that has no entry does nothing.
            if (LockDictionary.TryGetValue(idToUnlock, out var usage))
            {
                Release(idToUnlock, usage, true);
            }
        }

        private void Release(T idToUnlock, InnerSemaphore semaphore, bool release = true)
        {
            // GetLock takes this same LockObject, so the waiter check and the removal below cannot
            // interleave with GetLock reusing this entry.
            lock (semaphore.LockObject)
            {
                semaphore.Release(release);
                // TryRemove overwrites the semaphore variable with the removed instance, and
                // Dispose runs only if this call actually removed the key.
                if (!semaphore.HasWaiters && LockDictionary.TryRemove(idToUnlock, out semaphore))
                {
                    semaphore.Dispose();
                }
            }
        }

        private InnerSemaphore GetLock(T idToLock)
        {
            // The first request for a key adds new InnerSemaphore(1, 1). For an existing entry,
            // its LockObject is locked. With no waiters, a fresh semaphore replaces it. Otherwise
            // Increment is called on the existing one, which is returned so the new caller queues
            // behind it.
            return LockDictionary.AddOrUpdate(idToLock, key => new InnerSemaphore(1, 1), (key, upSemaphore) =>
            {
                lock (upSemaphore.LockObject)
                {
                    if (!upSemaphore.HasWaiters)
                    {
                        return new InnerSemaphore(1, 1);
                    }
                    upSemaphore.Increment();
                }
                return upSemaphore;
            });
        }
    }
}
