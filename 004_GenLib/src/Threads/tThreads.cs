/*
 * The application's two timer threads: QueueThread sends the server queue and handles its
 * replies, GPSThread captures the position. The host gives each its TimerEvent handler and starts
 * it with its interval; requests that want to go out at once set FireNow.
 */
namespace GenLib.Threads
{
    public static class tThreads
    {
        public static readonly tTimerThread QueueThread = new tTimerThread("Queue");

        public static readonly tTimerThread GPSThread = new tTimerThread("GPS");
    }
}
