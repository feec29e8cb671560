/*
 * Runs a caller-supplied operation on a dedicated background thread and retries it after random
 * waits. It stops when the operation succeeds, the operation sets StopTrying, Stop is called, or
 * the attempt or duration limit is reached. Callers construct it, set limits and subscribe to
 * events, then call Start. Each run reports through a fresh OperationArgs. Each ending raises one
 * status event and then Finished, after which the object disposes itself and drops all
 * subscribers. With callFromUIThread, the operation runs synchronously on the captured
 * SynchronizationContext and events are posted to it.
 */
using System;

namespace GenLib.Utils
{
    using System.Threading;

    /// <summary>
    /// 可以（UI线程安全地）返回状态信息的自动尝试异步操作类
    /// 比如实现了连接失败后断开重连的操作
    /// 在UI线程中 new 一个 AutoRetryOperation 对象，然后 start 这个 operation， （它会在一个单独的线程重按每次尝试连接，如果连接成功，则发生 Succ 事件，
    /// 如果连接失败，则发生 BeforeNextRetry 事件。callFromUIThread 为 true 时这两个事件都是在 UI 线程中的。）
    /// </summary>
    public class AutoRetryOperation : IDisposable
    {
        /// <summary>
        /// Captures the SynchronizationContext of the constructing thread. The thread is created
        /// but not started, and it is a background thread so it does not keep the process alive.
        /// The shared counter numbers thread names across instances.
        /// </summary>
        public AutoRetryOperation(Operation operation, object param, bool callFromUIThread)
        {
            if (operation == null) throw new ArgumentNullException("operation");
            m_context = SynchronizationContext.Current;
            // Throws when there is no context to post to and callFromUIThread is true.
            if (m_context == null && callFromUIThread) throw new InvalidOperationException(
                "AutoRetryOperation object must be created in UI thread when callFromUIThread is set to 'true'.");
            m_operation = operation;
            m_param = param;
            m_callFromUIThread = callFromUIThread;
            m_thread = new Thread(OperationThread);
            m_thread.IsBackground = true;
            m_thread.Name = String.Format("AutoRetryThread#{0}", m_threadCount++);
        }

        #region 公有字段

        #region 属性与事件
        public AutoRetryOperation.State CurrState { get { return m_state; } }
        AutoRetryOperation.State m_state;
        private void SetState(AutoRetryOperation.State state)
        { m_state = state; }
        SynchronizationContext m_context;
        Thread m_thread;
        bool m_callFromUIThread;
        Operation m_operation;
        object m_param;
        bool m_disposed;
        int m_attempt;
        /// <summary>
        /// Set by Stop or Dispose. It ends the current wait at once and the loop reports Stopped.
        /// </summary>
        ManualResetEvent m_stop = new ManualResetEvent(false);
        /// <summary>
        /// Reset at the top of every wait step, so only a RetryNow made during a wait shortens it.
        /// </summary>
        ManualResetEvent m_retryNow = new ManualResetEvent(false);
        Random m_rand = new Random();
        bool m_RaiseBeforeRetryEverySecond = false;
        static int m_threadCount = 0;

        /// <summary>
        /// A MaxAttempt of 0 means no attempt limit.
        /// </summary>
        public static readonly int InfinitAttempt = 0;
        public static readonly TimeSpan InfinitDuration = TimeSpan.MaxValue;

        int m_maxAttempt = InfinitAttempt;
        /// <summary>
        /// Default limit of 15 minutes, counted from when the thread starts. InfinitDuration turns
        /// it off.
        /// </summary>
        TimeSpan m_maxDuration = new TimeSpan(0, 15, 0);

        public bool CallFromUIThread { get { return m_callFromUIThread; } }

        /// <summary>
        /// 前一个状态中的 OperationResult 是成功
        /// </summary>
        public event StatusEventHandler Succ;

        public event StatusEventHandler BeforeNextRetry; // waiting
        DateTime m_startTime = DateTime.MaxValue;
        public event StatusEventHandler MaxAttemptExceeded;
        public event StatusEventHandler MaxDurationExceeded;
        public event StatusEventHandler Stopped; // aborted
        public event StatusEventHandler Finished;

        #endregion

        #region 事件触发
        /// <summary>
        /// Reset subscribed events.
        /// </summary>
        private void UnsubscribeAllEvents()
        {
            Succ = null;
            BeforeNextRetry = null;
            Stopped = null;
            Finished = null;
            MaxAttemptExceeded = null;
            MaxDurationExceeded = null;
        }

        /// <summary>
        /// The handler is read by the caller before posting, so a posted call still runs after
        /// UnsubscribeAllEvents. Post is asynchronous, so in UI mode events can arrive after the
        /// worker has already moved on.
        /// </summary>
        private void RaiseEvent(StatusEventHandler handler, StatusArgs args)
        {
            //没有赋值就不用做了
            if (handler == null)
            {
                return;
            }
            //需要在UI线程调用就投递到UI线程，否则直接调用
            if (m_callFromUIThread)
            {
                //主线程中异步调用，其实可以用同步的哈
                m_context.Post(delegate(object state) { handler(this, state as StatusArgs); }, args);
            }
            else
            {
                handler(this, args);
            }
        }
        private void OnSucc(object tag)
        {
            RaiseEvent(Succ, new StatusArgs(0, tag));
        } // connected

        private void OnFinished(object tag)
        {
            SetState(AutoRetryOperation.State.Finished);
            RaiseEvent(Finished, new StatusArgs(tag));
        }
        private void OnBeforeNextRetry(int interval, object tag)
        {
            SetState(AutoRetryOperation.State.Waiting);
            RaiseEvent(BeforeNextRetry, new StatusArgs(interval, tag));
        }
        private void OnMaxAttemptExceeded(object tag)
        {
            RaiseEvent(MaxAttemptExceeded, new StatusArgs(tag));
        }
        private void OnMaxDurationExceeded(object tag)
        {
            RaiseEvent(MaxDurationExceeded, new StatusArgs(tag));
        }
        private void OnStopped(object tag) { RaiseEvent(Stopped, new StatusArgs(tag)); }
        #endregion

        #endregion
        #region 状态
        public enum State { Idle, Started, Trying, Waiting, Finished };

        public enum OperationResult { Succ, Failed };
        #endregion

        #region  OperationArgs 类
        /// <summary>
        /// A fresh instance is built for each attempt. Result defaults to Succ, the enum's first
        /// member, so an operation that returns without setting Result counts as a success.
        /// </summary>
        public class OperationArgs : EventArgs
        {
            object m_param;

            object m_resultTag;
            public object ResultTag
            {
                get { return m_resultTag; }
                set { m_resultTag = value; }
            }

            OperationResult m_result;
            public OperationResult Result
            {
                get { return m_result; }
                set { m_result = value; }
            }

            bool m_stopTrying;
            public bool StopTrying
            {
                get { return m_stopTrying; }
                set { m_stopTrying = value; }
            }

            int m_attempt;
            public int Attempt { get { return m_attempt; } }

            public object Param { get { return m_param; } }

            /// <summary>
            /// OperationArgs constructor
            /// </summary>
            internal OperationArgs(int attempt, object param)
            {
                m_attempt = attempt;
                m_param = param;
            }
        }
        #endregion

        #region 事件和委托定义

        /// <summary>
        /// Interval carries the seconds left before the next try for BeforeNextRetry and is 0 for
        /// every other event.
        /// </summary>
        public class StatusArgs : EventArgs
        {
            public readonly int Interval;
            public readonly object ResultTag;
            public StatusArgs(int interval, object tag)
            {
                Interval = interval;
                ResultTag = tag;
            }
            public StatusArgs(object tag)
                : this(0, tag)
            { }
        }

        public delegate void StatusEventHandler(object sender, StatusArgs args);

        public delegate void Operation(
            object sender, OperationArgs args);
        #endregion;

        public TimeSpan MaxDuration { get { return m_maxDuration; } set { m_maxDuration = value; } }
        /// <summary>
        /// Zero before the thread starts. It uses wall-clock time, so system clock changes shift
        /// it.
        /// </summary>
        public TimeSpan Elapsed
        {
            get
            {
                if (m_startTime == DateTime.MaxValue) return TimeSpan.Zero;
                return DateTime.Now - m_startTime;
            }
        }
        /// <summary>
        /// true：等待下次重试期间每秒触发一次 BeforeNextRetry；false：每次等待只触发一次
        /// </summary>
        public bool RaiseBeforeRetryEverySecond { get { return m_RaiseBeforeRetryEverySecond; } set { m_RaiseBeforeRetryEverySecond = value; } }

        public bool Disposed { get { return m_disposed; } }

        int m_maxInterval = 180;
        int m_minInterval = 30;
        /// <summary>
        /// Don't call RetryNow() or Stop() after object disposed.
        /// </summary>
        public void Start()
        {
            if (m_disposed) throw new InvalidOperationException();
            if (!m_thread.IsAlive)
            {
                m_thread.Start();
            }

        }
        /// <summary>
        /// 尽快重复
        /// </summary>
        public void RetryNow()
        {
            if (m_disposed) throw new InvalidOperationException();
            if (!m_thread.IsAlive)
            {
                return;
            }
            m_retryNow.Set();
        }
        /// <summary>
        /// Can be called before Start. The first attempt still runs, and if it fails the wait
        /// returns at once and Stopped is raised.
        /// </summary>
        public void Stop()
        {
            m_stop.Set();
        }

        /// <summary>
        /// 这个线程就是每轮进行多次尝试，直到成功、被停止或超出限制
        /// </summary>
        private void OperationThread()
        {
            OperationArgs args = null;
            m_startTime = DateTime.Now;
            SetState(AutoRetryOperation.State.Started);
            try
            {
                bool stopped;
                do
                {
                    args = new OperationArgs(m_attempt, m_param);
                    if (m_callFromUIThread)
                    {
                        // Send blocks this worker until the operation has finished on the UI
                        // thread.
                        m_context.Send(InvokeOperation, args);
                    }
                    else
                    {
                        InvokeOperation(args);
                    }

                    //如果没有出错
                    if (args.Result == OperationResult.Succ)
                    {
                        OnSucc(args.ResultTag); // 相应succ结果
                        return;
                    }
                    // 否则失败
                    stopped = args.StopTrying;
                    if (!stopped)
                    {
                        // Counted only after a failure. For example, with MaxAttempt 3, attempts
                        // 0, 1 and 2 fail, m_attempt reaches 3, and MaxAttemptExceeded is raised
                        // without waiting, so there are three tries in all.
                        Interlocked.Increment(ref m_attempt);
                        if (m_maxAttempt != InfinitAttempt && m_attempt >= m_maxAttempt)
                        {
                            OnMaxAttemptExceeded(args.ResultTag); return;
                        }
                        // Checked only after a failure and before waiting, so the total time can
                        // pass the limit by up to one wait plus one operation run.
                        if (m_maxDuration != InfinitDuration && Elapsed >= m_maxDuration)
                        {
                            OnMaxDurationExceeded(args.ResultTag); return;
                        }
                        // The upper bound is exclusive, so the defaults give 30 to 179 seconds.
                        int interval = m_rand.Next(m_minInterval, m_maxInterval);
                        // In per-second mode this counts down. For example, an interval of 45
                        // raises BeforeNextRetry with 45, 44, … 1, one second apart. Otherwise
                        // there is one event with 45 and a single 45-second wait.
                        for (; interval > 0; interval--)
                        {
                            m_retryNow.Reset();
                            OnBeforeNextRetry(interval, args.ResultTag);

                            int wait = m_RaiseBeforeRetryEverySecond ? 1 : interval;
                            int iR = WaitHandle.WaitAny(
                                new WaitHandle[] { m_stop, m_retryNow },
                                wait * 1000,
                                false);
                            // Index 0 is m_stop, which ends the whole loop.
                            if (iR == 0)                {
                                stopped = true; break;
                            }
                            else if (iR == 1 || m_RaiseBeforeRetryEverySecond == false)
                            {
                                break; //delay seconds
                            }
                        }//end for
                    }//end if stop
                } while (!stopped);
                // Reached only after StopTrying or Stop; the exceeded and success paths return
                // before it.
                OnStopped(args.ResultTag);
            }
            catch { }
            finally
            {
                // Order: dispose, raise Finished with the last result tag, then clear every
                // subscriber. In UI mode, Finished is already posted, so clearing does not cancel
                // it.
                Dispose();
                OnFinished(
                    (args == null) ? null : args.ResultTag);
                UnsubscribeAllEvents();
            }
        }

        /// <summary>
        /// Values below 0 throw; 0 means unlimited.
        /// </summary>
        public int MaxAttempt
        {
            get { return m_maxAttempt; }
            set
            {
                if (value < 0) throw new ArgumentOutOfRangeException("MaxAttempt must larger than 0");
                m_maxAttempt = value;
            }
        }

        public int Attempt { get { return m_attempt; } }
        /// <summary>
        /// Values are in seconds. When raising both bounds, set MaxInterval first. For example,
        /// going from 30–180 to 200–400 works as Max 400 then Min 200, but setting Min 200 first
        /// throws. Equal bounds are allowed.
        /// </summary>
        public int MaxInterval
        {
            get { return m_maxInterval; }
            set
            {
                if (value <= 0 || value < m_minInterval) throw new ArgumentOutOfRangeException("MaxInterval must be greater than 0, and greater than MinInterval.");
                m_maxInterval = value;
            }
        }

        public int MinInterval
        {
            get { return m_minInterval; }
            set
            {
                if (value <= 0 || value > m_maxInterval) throw new ArgumentOutOfRangeException("MinInterval must be greater than 0, and less than MaxInterval.");
                m_minInterval = value;
            }
        }

        /// <summary>
        /// An exception from the operation becomes a Failed result with the exception as ResultTag,
        /// so retrying continues rather than ending the thread.
        /// </summary>
        private void InvokeOperation(object state)
        {
            SetState(AutoRetryOperation.State.Trying);
            OperationArgs args = state as OperationArgs;
            try
            {
                m_operation(this, args);
            }
            catch (Exception error)
            {
                args.Result = OperationResult.Failed;
                args.ResultTag = error;
            }
        }

        #region IDisposable 成员

        /// <summary>
        /// Signals stop and closes the stop and retry events.
        /// </summary>
        public void Dispose()
        {
            if (m_disposed) return;
            Stop();
            m_disposed = true;
            if (m_stop != null)
            {
                m_stop.Close();
            }
            if (m_retryNow != null)
            {
                m_retryNow.Close();
            }
        }

        #endregion
    }
}
