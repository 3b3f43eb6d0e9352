/*
 * Pairs a SemaphoreSlim with a count of users, so the owner of many such entries can tell when one
 * is no longer in use. The count starts at 1 for the caller that creates the entry, and Increment
 * adds one for each further user. Release(bool) takes one off the count and frees a semaphore slot
 * only when told to, so a user that never got the slot can leave without freeing one. HasWaiters
 * stays true until the count reaches 0; for example, create, Increment, Release(true), then
 * Release(false) ends at 0.
 */
namespace LANDANIX.Module.Dashboard.Provider
{
    /// <summary>
    /// 按键计数使用者的信号量
    /// </summary>
    internal class InnerSemaphore : IDisposable
    {
        private readonly SemaphoreSlim _semaphore;
        private int _users = 1;

        public InnerSemaphore(int initialCount, int maxCount)
        {
            _semaphore = new SemaphoreSlim(initialCount, maxCount);
        }

        /// <summary>
        /// lock 使用的对象
        /// </summary>
        public object LockObject { get; } = new object();

        /// <summary>
        /// 是否还有持有或等待的使用者
        /// </summary>
        public bool HasWaiters => Volatile.Read(ref _users) > 0;

        public void Increment()
        {
            Interlocked.Increment(ref _users);
        }

        /// <summary>
        /// 减少一个使用者，release 为 true 时释放信号量
        /// </summary>
        public void Release(bool release)
        {
            Interlocked.Decrement(ref _users);
            if (release)
            {
                _semaphore.Release();
            }
        }

        public void Wait() => _semaphore.Wait();

        public bool Wait(int millisecondsTimeout) => _semaphore.Wait(millisecondsTimeout);

        public bool Wait(int millisecondsTimeout, CancellationToken token) => _semaphore.Wait(millisecondsTimeout, token);

        public Task WaitAsync() => _semaphore.WaitAsync();

        public Task<bool> WaitAsync(int millisecondsTimeout) => _semaphore.WaitAsync(millisecondsTimeout);

        public Task<bool> WaitAsync(int millisecondsTimeout, CancellationToken token) => _semaphore.WaitAsync(millisecondsTimeout, token);

        public void Dispose()
        {
            _semaphore.Dispose();
        }
    }
}
