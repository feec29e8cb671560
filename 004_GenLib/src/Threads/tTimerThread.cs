/*
 * A background thread that raises TimerEvent every interval. StartTimer(seconds, checkMs) starts
 * it: the thread wakes every checkMs milliseconds and raises the event once the interval has passed
 * since the last run, or at once when FireNow is set (FireNow is cleared before the event runs).
 * ResetTimer set to true starts the interval again from now. StopTimer ends the thread after the
 * run in progress. An exception from a handler is logged and the timer keeps running.
 */
using System;
using System.Threading;
using GenLib.Utils;

namespace GenLib.Threads
{
    public class tTimerThread
    {
        public delegate void TimerDelegate();

        public event TimerDelegate TimerEvent;

        private readonly string _sName;
        private readonly object _oLock = new object();
        private Thread _thread;
        [ThreadStatic] private static tTimerThread t_running;
        private volatile bool _bStop;
        private volatile bool _bFireNow;
        private volatile bool _bReset;
        private int _iIntervalSec;
        private int _iCheckMs;

        public tTimerThread(string psName)
        {
            _sName = psName;
        }

        public string Name
        {
            get { return _sName; }
        }

        /// <summary>
        /// True from StartTimer until StopTimer.
        /// </summary>
        public bool TimerActive
        {
            get { lock (_oLock) return _thread != null; }
        }

        public bool FireNow
        {
            get { return _bFireNow; }
            set { _bFireNow = value; }
        }

        public bool ResetTimer
        {
            get { return _bReset; }
            set { _bReset = value; }
        }

        public void StartTimer(int piIntervalSec, int piCheckMs)
        {
            lock (_oLock)
            {
                _iIntervalSec = piIntervalSec;
                _iCheckMs = Math.Max(10, piCheckMs);
                // A handler that re-arms its own timer while StopTimer waits for it leaves it stopped.
                if (_thread != null || t_running == this)
                    return;
                _bStop = false;
                _thread = new Thread(Run) { IsBackground = true, Name = _sName };
                _thread.Start();
            }
        }

        public void StopTimer()
        {
            Thread thread;
            lock (_oLock)
            {
                thread = _thread;
                _thread = null;
                _bStop = true;
            }
            if (thread != null && thread != Thread.CurrentThread)
                thread.Join();
        }

        private void Run()
        {
            t_running = this;
            DateTime lastRun = DateTime.UtcNow;
            while (!_bStop)
            {
                Thread.Sleep(_iCheckMs);
                if (_bStop)
                    break;
                if (_bReset)
                {
                    _bReset = false;
                    lastRun = DateTime.UtcNow;
                }
                if (!_bFireNow && (DateTime.UtcNow - lastRun).TotalSeconds < _iIntervalSec)
                    continue;

                _bFireNow = false;
                lastRun = DateTime.UtcNow;
                try
                {
                    TimerDelegate handler = TimerEvent;
                    if (handler != null)
                        handler();
                }
                catch (Exception ex)
                {
                    Log.Add("Timer run failed: " + ex, _sName);
                }
            }
        }
    }
}
