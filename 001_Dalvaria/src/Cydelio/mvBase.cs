/*
 * Common base of the engine wrappers: the engine handle (m_nID), the dispose flag, readiness, and
 * the ReadyStatus event. The engine works asynchronously and only keeps a "has new data" flag per
 * object, so a shared status thread polls ForceStatusEvent on every object with ReadyStatus
 * handlers and raises the event on that thread. Also the helpers that turn engine text, strings
 * and time_t values to and from their managed forms.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace Cydelio
{
    public abstract partial class mvBase
    {
        protected int m_nID = -1;
        protected bool m_bDisposed = false;

        static readonly List<mvBase> s_watched = new List<mvBase>();
        static Thread s_statusThread;
        static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        EventHandler m_readyStatus;

        protected mvBase()
        {
        }

        public abstract int GetReadyStatus();
        public abstract bool WaitForReady(int nTimeoutMS);
        public abstract bool ForceStatusEvent();

        public bool IsReady()
        {
            return GetReadyStatus() == 1;
        }

        /// <summary>
        /// Raised on the status thread when the engine has finished a query of this object.
        /// </summary>
        public event EventHandler ReadyStatus
        {
            add { lock (s_watched) { m_readyStatus += value; } Watch(); }
            remove { lock (s_watched) { m_readyStatus -= value; } }
        }

        /// <summary>
        /// Keeps the object polled by the status thread while it has handlers.
        /// </summary>
        protected void Watch()
        {
            lock (s_watched)
            {
                if (!s_watched.Contains(this))
                    s_watched.Add(this);
                if (s_statusThread == null)
                {
                    s_statusThread = new Thread(StatusLoop) { IsBackground = true, Name = "Cydelio status" };
                    s_statusThread.Start();
                }
            }
        }

        /// <summary>
        /// One poll of this object; false once it has nothing more to report.
        /// </summary>
        protected virtual bool PollStatus()
        {
            EventHandler handler;
            lock (s_watched) { handler = m_readyStatus; }
            if (handler == null || m_bDisposed)
                return false;
            if (ForceStatusEvent())
                handler(this, EventArgs.Empty);
            return true;
        }

        static void StatusLoop()
        {
            while (true)
            {
                mvBase[] objs;
                lock (s_watched) { objs = s_watched.ToArray(); }
                foreach (mvBase o in objs)
                {
                    bool keep;
                    try
                    {
                        keep = o.PollStatus();
                    }
                    catch (Exception)
                    {
                        keep = !o.m_bDisposed;
                    }
                    if (!keep)
                        lock (s_watched) { s_watched.Remove(o); }
                }
                Thread.Sleep(20);
            }
        }

        protected static unsafe string BytesToString(byte* p)
        {
            if (p == null)
                return string.Empty;
            int n = 0;
            while (p[n] != 0)
                n++;
            return Encoding.UTF8.GetString(p, n);
        }

        /// <summary>
        /// A NUL-terminated byte copy of the string for the engine.
        /// </summary>
        protected static byte[] ToCharStar(string s)
        {
            byte[] text = Encoding.UTF8.GetBytes(s ?? string.Empty);
            byte[] buf = new byte[text.Length + 1];
            Array.Copy(text, buf, text.Length);
            return buf;
        }

        protected static long ConvertToTime_T(DateTime dt)
        {
            return (long)(dt.ToUniversalTime() - Epoch).TotalSeconds;
        }

        protected static DateTime ConvertFromTime_T(int t)
        {
            return Epoch.AddSeconds(t).ToLocalTime();
        }
    }
}
