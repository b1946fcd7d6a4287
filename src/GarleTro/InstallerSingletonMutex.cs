using System.Threading;

namespace GarleTro
{
    /// <summary>
    /// One installer at a time: the first installer to ask holds a named mutex for its lifetime.
    /// </summary>
    public static class InstallerSingletonMutex
    {
        private const string k_MutexName = "GarleTroInstaller";
        private static Mutex s_Mutex;

        /// <summary>
        /// True when another installer holds the mutex. i_Global names it for all sessions of the
        /// machine; i_KeepOwnership keeps it for this installer when it was free.
        /// </summary>
        public static bool InstallerAlreadyRunning(bool i_Global, bool i_KeepOwnership)
        {
            lock (k_MutexName)
            {
                if (s_Mutex != null)
                    return false;

                bool createdNew;
                var mutex = new Mutex(true, (i_Global ? @"Global\" : @"Local\") + k_MutexName, out createdNew);
                if (!createdNew)
                {
                    mutex.Dispose();
                    return true;
                }
                if (i_KeepOwnership)
                    s_Mutex = mutex;
                else
                {
                    mutex.ReleaseMutex();
                    mutex.Dispose();
                }
                return false;
            }
        }
    }
}
