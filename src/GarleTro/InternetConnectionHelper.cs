/*
 * Tracks whether the machine can reach the internet and raises InternetConnectionChanged whenever
 * that flag flips. A timer polls the Windows connected state once a second. When the adapter goes
 * down the flag is cleared at once; when it comes up, a background ping loop against
 * k_IxneviaDownloadUrl sets the flag. CheckInternetConnectivityAsync lets only one ping loop run
 * at a time and keeps one follow-up request for calls made meanwhile. WebAction retries a caller's
 * action and starts such checks between failures.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Runtime.InteropServices;


namespace GarleTro
{
    public class InternetConnectionChangedEventArgs : EventArgs
    {
        public bool ConnecetedToTheInternet { get; set; }
    }

    public static class InternetConnectionHelper
    {
        public const string k_IxneviaDownloadUrl = "www.ixnevia.com";
    
        /// <summary>
        /// Raised with a null sender, synchronously on whichever thread changed the flag, such as
        /// the timer thread or the ping loop.
        /// </summary>
        public static event EventHandler<InternetConnectionChangedEventArgs> InternetConnectionChanged;

        private static bool m_ConnectedToTheInternet;

        private static Timer m_InternetConnectionCheckingTimer;

        /// <summary>
        /// Public field; writing it directly skips the change handling in
        /// InternetConnectionAdapterIsConnected.
        /// </summary>
        public static bool m_InternetConnectionAdapterIsConnected;

        [DllImport("wininet.dll", CharSet = CharSet.Auto)]
        static extern bool InternetGetConnectedState(out int Description, int ReservedValue);

        static InternetConnectionHelper()
        {
            // Starts optimistic, so no change event fires until a check actually fails or the
            // adapter is found disconnected.
            m_ConnectedToTheInternet = true;
            m_InternetConnectionAdapterIsConnected = true;
            StartInternetAdapterConnectionTimer();
        }

        public static void StartInternetAdapterConnectionTimer()
        {
            // Disposes any earlier timer, so calling this again restarts polling; the first tick
            // comes after 1000 ms, then one every 1000 ms.
            m_InternetConnectionCheckingTimer?.Dispose();
            m_InternetConnectionCheckingTimer = new Timer(obj => { checkNetworkAdapterPoll(); }, null, 1000, 1000);
        }

        public static void StopInternetAdapterConnectionTimer()
        {
            // -1 is Timeout.Infinite for both arguments: the timer stops without being disposed,
            // and StartInternetAdapterConnectionTimer can replace it later.
            m_InternetConnectionCheckingTimer.Change(-1, -1);
        }

        
        private static void onInternetConnectionChanged(InternetConnectionChangedEventArgs i_Args)
        {
            if (InternetConnectionChanged != null)
            {
                InternetConnectionChanged.Invoke(null, i_Args);
            }
        }

        public static bool ConnectedToTheInternet
        {
            get { return m_ConnectedToTheInternet; }
            set
            {
                if (m_ConnectedToTheInternet != value)
                {
                    m_ConnectedToTheInternet = value;
                    onInternetConnectionChanged(new InternetConnectionChangedEventArgs() 
                    { ConnecetedToTheInternet = m_ConnectedToTheInternet });
                }
            }
        }

        public delegate void AsyncAction();

        /// <summary>
        /// Executes a web action with the given retries
        /// </summary>
        public static bool WebAction(AsyncAction i_AsyncAction, int i_Retries, int i_RetryInterval)
        {
            // Starts as true, so zero retries returns true without calling the action.
            bool success = true; 
            for (int i = 0; i < i_Retries; i++)
            {
                try
                {
                    i_AsyncAction();
                    success = true;
                }
                catch (WebException)
                {
                    success = false;
                }
                catch (Exception)
                {
                    success = false;
                }

                if (success)
                {
                    break;
                }
                else
                {
                    // Once the flag says offline, gives up after the fourth failure (i = 3)
                    // instead of using every retry.
                    if (!ConnectedToTheInternet && i > 2)
                    {
                        break;
                    }
                    CheckInternetConnectivityAsync();
                    // The wait grows linearly; with an interval of 1000 it is 0 ms after the first
                    // failure, 1000 after the second, 2000 after the third. A wait also follows
                    // the last failure.
                    System.Threading.Thread.Sleep(i_RetryInterval * i);
                }
            }

            return success;
        }

        public static bool CheckInternetConnectivityRetryRequest { get; set; }

        public static bool CheckingInternetConnectivityInProgress { get; set; }

        private static readonly object s_ConnectivityCheckLock = new object();

        public static void CheckInternetConnectivityAsync()
        {
            lock (s_ConnectivityCheckLock)
            {
                if (!CheckingInternetConnectivityInProgress)
                {
                    CheckingInternetConnectivityInProgress = true;

                    AsyncAction asyncAction = new AsyncAction(() =>
                        {
                            // Up to eleven pings: iTry reaches 10 after ten failures, the loop
                            // still runs at 10, and an eleventh failure makes it 11. Waits are 500
                            // × iTry ms, from 500 to 5500, about 33 seconds in all besides ping
                            // time. A retry request found at iTry 10 restarts the count once.
                            for (int iTry = 0; iTry <= 10;)
                            {
                                if (PingTest(k_IxneviaDownloadUrl))
                                {
                                    ConnectedToTheInternet = true;
                                    break;
                                }
                                else
                                {
                                    // Each failed ping clears the flag, so listeners hear of the
                                    // change on the first failure, not after the loop.
                                    ConnectedToTheInternet = false;
                                    iTry++;
                                    System.Threading.Thread.Sleep(500 * iTry);

                                    if (iTry == 10 && CheckInternetConnectivityRetryRequest)
                                    {
                                        CheckInternetConnectivityRetryRequest = false;
                                        iTry = 0;
                                    }
                                }
                            }
                            lock (s_ConnectivityCheckLock)
                            {
                                CheckingInternetConnectivityInProgress = false;
                                // A request raised after the round's last retry check starts a new round.
                                if (CheckInternetConnectivityRetryRequest && !ConnectedToTheInternet)
                                {
                                    CheckInternetConnectivityRetryRequest = false;
                                    CheckInternetConnectivityAsync();
                                }
                            }
                        });
                    // Started with BeginInvoke so the caller does not wait. The in-progress flag
                    // was already set under the lock, so concurrent callers only set the retry
                    // request.
                    asyncAction.BeginInvoke(null, null);
                }
                else
                {
                    CheckInternetConnectivityRetryRequest = true;
                }
            }
        }

        private static void checkNetworkAdapterPoll()
        {
            int flags;
            InternetConnectionAdapterIsConnected = InternetGetConnectedState(out flags, 0);
        }

        public static bool InternetConnectionAdapterIsConnected
        {
            get { return m_InternetConnectionAdapterIsConnected; }
            set
            {
                if (m_InternetConnectionAdapterIsConnected != value)
                {
                    m_InternetConnectionAdapterIsConnected = value;

                    if (!m_InternetConnectionAdapterIsConnected)
                    {
                        // A down adapter clears the flag at once; an up adapter only starts a ping
                        // check, and the check sets the flag.
                        ConnectedToTheInternet = false;
                    }
                    else
                    {
                        CheckInternetConnectivityAsync();
                    }
                }
            }
        }

        public static bool PingTest(string i_Url)
        {
            using Ping pingSender = new Ping();

            try
            {
                // 30000 ms timeout; any non-success status or any exception, such as a host name
                // that fails to resolve, counts as unreachable.
                PingReply reply = pingSender.Send(i_Url, 30000);

                if (reply.Status == IPStatus.Success)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
