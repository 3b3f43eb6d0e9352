/*
 * Lock contract keyed by T, in blocking and async forms. The overloads with a timeout return a
 * bool, and Release takes the key to free.
 */
namespace LANDANIX.Module.Dashboard.Provider
{
    /// <summary>
    /// 锁
    /// </summary>
    public interface IDashboardLockProvider<T>
    {
        void Wait(T idToLock);

        bool Wait(T idToLock, int millisecondsTimeout);

        bool Wait(T idToLock, int millisecondsTimeout, CancellationToken token);

        Task WaitAsync(T idToLock);

        Task<bool> WaitAsync(T idToLock, int millisecondsTimeout);

        Task<bool> WaitAsync(T idToLock, int millisecondsTimeout, CancellationToken token);

        void Release(T idToUnlock);
    }
}
