using System;
using System.Windows.Threading;

namespace JaldaTra
{
    /// <summary>
    /// Waits for the local library source (the disc folder): every few seconds, on the window's
    /// dispatcher, it asks the window to check again, and stops once the folder is there. The
    /// window's CheckForDVD(true) then queues the update check itself. One watcher at a time.
    /// </summary>
    public static class DVDWatcher
    {
        private static DispatcherTimer timer;

        public static bool running { get { return timer != null; } }

        public static void WatchForDVD(MainWindow window)
        {
            if (running)
                return;

            timer = new DispatcherTimer(TimeSpan.FromSeconds(3), DispatcherPriority.Normal, (sender, e) =>
            {
                if (window.CheckForDVD(true))
                    Stop();
            }, window.Dispatcher);
        }

        public static void Stop()
        {
            if (timer != null)
                timer.Stop();
            timer = null;
        }
    }
}
