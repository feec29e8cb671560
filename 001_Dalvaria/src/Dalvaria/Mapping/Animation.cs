/*
 * Runs a timed linear interpolation between two PointF values on a BackgroundWorker and reports
 * each frame to calling code. Start creates the worker once and runs m_worker_DoWork, which loops
 * through one or more passes. Each pass measures the time since it started, turns that into a
 * fraction of m_duration, derives the current value, and sends it through ReportProgress so
 * m_worker_ProgressChanged can raise UpdateFrame. Cancel flags the worker and signals m_quitFlag
 * so frame and repeat waits end early, and Completed fires when the worker ends. The scalar and
 * Point constructors map onto the PointF one, and a scalar uses only X.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;

namespace Dalvaria.Mapping
{
    /// <summary> 
    /// Animation event arguments
    /// </summary>
    public class AnimationEventArgs : EventArgs
    {
        /// <summary>
        /// Interpolated position for this frame; with the float constructor only X carries the
        /// value and Y stays 0.
        /// </summary>
        public PointF Value;
        /// <summary>
        /// Milliseconds since the current pass began, measured with DateTime.Now.
        /// </summary>
        public double Elapsed;
        /// <summary> 
        /// progress percentage
        /// </summary>
        public float Percent;
        /// <summary>
        /// Current repeated number
        /// </summary>
        public int RepeatNum = 1;

        /// <summary>
        /// animation event args initialize
        /// </summary>
        /// <param name="value">current value</param>
        /// <param name="elapsed">elapsed time</param>
        /// <param name="percent">progress percentage</param>
        public AnimationEventArgs(PointF value,double elapsed,float percent)
        {
            this.Value = value;
            this.Elapsed = elapsed;
            // Values above 100 are clamped to 100; lower values pass through unchanged.
            this.Percent = percent > 100f ? 100f : percent;
        }
    }

    public class Animation : IDisposable
    {
        /// <summary>
        /// The work mode of animation
        /// </summary>
        private AnimationMode m_mode;
        /// <summary>
        /// The interval of update animation frame
        /// </summary>
        private int m_interval = 20;
        /// <summary>
        /// The Repeat count of animation
        /// </summary>
        private int m_repeatCount = 1;
        /// <summary>
        /// The interval before recapture the animation
        /// </summary>
        private int m_repeatInterval = 0;
        /// <summary>
        /// set if Capture the animation inversely when repeat
        /// </summary>
        private bool m_reverseRepeat = false;
        /// <summary>
        /// time(ms) of duration
        /// </summary>
        private int m_duration;
        /// <summary>
        /// The background thread run the animation
        /// </summary>
        private BackgroundWorker m_worker;
        /// <summary>
        /// start time of animation
        /// </summary>
        private DateTime m_startTime;
        /// <summary>
        /// the startup value of animation
        /// </summary>
        private PointF m_StartValue;
        /// <summary>
        /// the terminated value of animation
        /// </summary>
        private PointF m_EndValue;
        /// <summary>
        /// the current value of animation
        /// </summary>
        private PointF m_value;
        /// <summary>
        /// set the work mode of animation
        /// </summary>
        public AnimationMode Mode
        {
            get { return m_mode; }
            set { m_mode = value; }
        }
      
        /// <summary>
        /// The interval of update animation frame
        /// </summary>
        public int Interval
        {
            get { return m_interval; }
            set
            {
                m_interval = value;
                // Clamps so a single frame wait never exceeds the whole duration; for example,
                // duration 300 with Interval set to 500 stores 300.
                if (m_interval > m_duration)
                    m_interval = m_duration;
            }
        }
        /// <summary>
        /// The interval before recapture the animation
        /// </summary>
        public int RepeatInterval
        {
            get { return m_repeatInterval; }
            set
            {
                // Applied only between passes, never after the last pass.
                m_repeatInterval = value;
            }
        }
        /// <summary>
        /// The Repeat count of animation
        /// </summary>
        public int RepeatCount
        {
            get { return m_repeatCount; }
            // Values of 0 or less make the loop repeat until Cancel is called.
            set { m_repeatCount = value; }
        }
        /// <summary>
        /// set if Capture the animation inversely when repeat
        /// </summary>
        public bool ReverseRepeat
        {
            get { return m_reverseRepeat; }
            set { m_reverseRepeat = value; }
        }
        /// <summary>
        ///  initialize animation class with out start-up value
        /// </summary>
        /// <param name="duration">time of duration</param>
		public Animation(int duration,EventHandler<AnimationEventArgs> callback)
			: this(new PointF(), new PointF(), duration, callback)
        {
        }
        /// <summary>
        /// initialize animation class
        /// </summary>
        /// <param name="start">startup value</param>
        /// <param name="end">terminated value</param>
        /// <param name="duration">time of duration</param>
		public Animation(PointF start, PointF end, int duration, EventHandler<AnimationEventArgs> callback)
        {
            // Duration is a divisor in the frame loop, so zero and negative values are rejected
            // here.
            if (duration <= 0)
                throw new ArgumentOutOfRangeException("duration must larger than 0.");
			if (callback == null)
				throw new ArgumentNullException("callback");
			
            m_StartValue = start;
            m_EndValue = end;
            m_duration = duration;
			// The callback becomes the first UpdateFrame subscriber; more handlers can be added
			// through the event.
			UpdateFrame = callback;
        }
        /// <summary>
        /// initialize animation class
        /// </summary>
        /// <param name="start">startup value</param>
        /// <param name="end">terminated value</param>
        /// <param name="duration">time of duration</param>
		public Animation(Point start, Point end, int duration, EventHandler<AnimationEventArgs> callback)
			: this(new PointF(start.X, start.Y), new PointF(end.X, end.Y), duration, callback)
        {
        }
        /// <summary>
        /// initialize animation class
        /// </summary>
        /// <param name="start">startup value</param>
        /// <param name="end">terminated value</param>
        /// <param name="duration">time of duration</param>
		public Animation(float start, float end, int duration, EventHandler<AnimationEventArgs> callback)
			: this(new PointF(start, 0), new PointF(end, 0), duration, callback)
        {
        }
        /// <summary> 
        /// Get the duration time of animation
        /// </summary>
        public int Duration
        {
            get { return m_duration; }
        }
        /// <summary>
        /// Wakes the animation thread when the animation is cancelled.
        /// </summary>
        private AutoResetEvent m_quitFlag = new AutoResetEvent(false);
        /// <summary>
        /// Signalled when the animation thread has left its work loop.
        /// </summary>
        private ManualResetEvent m_doneFlag = new ManualResetEvent(true);
        
        /// <summary>
        /// Run the animation.Do not run when animation is running.
        /// </summary>
        public void Start()
        {
            // The worker and its handlers are created once and reused by later Start calls.
            if (m_worker == null)
            {
                m_worker = new BackgroundWorker();
                m_worker.DoWork += new DoWorkEventHandler(m_worker_DoWork);
                m_worker.WorkerReportsProgress = true;
                m_worker.WorkerSupportsCancellation = true;
                m_worker.ProgressChanged += new ProgressChangedEventHandler(m_worker_ProgressChanged);
                m_worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(m_worker_RunWorkerCompleted);
            }
            // A call made while a run is in progress is ignored, not queued.
            if (m_worker.IsBusy)
                return;
            m_doneFlag.Reset();
			m_worker.RunWorkerAsync();
        }
        /// <summary>
        /// Cancel animation only if animation in background thread running.
        /// </summary>
        public void Cancel()
        {
            // Does nothing before Start or after the run has finished.
            if (m_worker == null || !m_worker.IsBusy)
                return;
            m_worker.CancelAsync();
            // Releases the worker from its current WaitOne at once instead of after the frame or
            // repeat interval.
            m_quitFlag.Set();
        }

        void m_worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Completed receives null event args, whether the run finished, was cancelled or
            // stopped after a failed progress report.
            if (Completed != null)
                Completed(this, null);
        }

        private void m_worker_DoWork(object sender, DoWorkEventArgs e)
        {
            //run while repeat count is not reached
            int repeat = 1;
            try
            {
            // Each pass restarts from m_StartValue with a fresh start time.
            do
            {//if reverse in repeat capture
                m_value = m_StartValue;
                m_startTime = DateTime.Now;//set start time
                double elapsed = 0;
                //run when elapsed time is not reached or cancel
                do
                {
                    //get elapsed time
                    TimeSpan ts = DateTime.Now - m_startTime;
                    // The loop test uses this value, taken before the frame wait, so an
                    // uncancelled pass always ends on a frame whose fraction is clamped to 1 (0 on
                    // a reversed pass), and the end value is reported.
                    elapsed = ts.TotalMilliseconds;
                    // For example, duration 1000 and elapsed 250 gives 0.25; elapsed times past
                    // the duration are clamped to 1 below.
                    float percent = (float)(elapsed / m_duration);
                    //check percent 
                    if (percent > 1f)
                        percent = 1f;
                    // When start equals end, the value stays at the start value for every frame.
                    if (m_StartValue != m_EndValue)
                    {//caculate current value
                        // With ReverseRepeat on, even-numbered passes (2, 4, ...) run from the end
                        // value back to the start.
                        if (m_reverseRepeat && (repeat & 1) == 0)
                        {
                            percent = 1 - percent;
                        }
                        // Trace: start (0,0), end (100,50) and fraction 0.25 give (25,12.5); on a
                        // reversed pass the fraction becomes 0.75, giving (75,37.5).
                        float x = (m_EndValue.X - m_StartValue.X) * percent;
                        float y = (m_EndValue.Y - m_StartValue.Y) * percent;
                        m_value.X = m_StartValue.X + x;
                        m_value.Y = m_StartValue.Y + y;
                    }

                    //capture current value
                    float progress = 100 * percent;
                    // A new args object per frame, because the receiving thread reads it later
                    // while the worker moves on.
                    AnimationEventArgs args = new AnimationEventArgs(m_value, elapsed, progress);
                    args.RepeatNum = repeat;
                    try
                    {
                        // Truncated to int for ReportProgress; the unrounded percentage travels
                        // inside the args.
                        m_worker.ReportProgress((int)progress, args);
                    }
                    catch (InvalidOperationException)//for unknown reason sometimes backgorundWorker's progressChanged dosen't work
                    {
                        // A failed report ends the run the same way Cancel does.
                        m_worker.CancelAsync();
                    }
                    // Paces frames at Interval milliseconds, returning early if Cancel signals
                    // m_quitFlag.
                    m_quitFlag.WaitOne(m_interval, false);
                }
                while (!m_worker.CancellationPending && elapsed < m_duration);
                //sleep repate interval
                if (!m_worker.CancellationPending && (m_repeatCount <= 0 || repeat < m_repeatCount))
                {
                    // Skipped after the final pass or a cancel, so Completed is not delayed by the
                    // repeat interval.
                    m_quitFlag.WaitOne(m_repeatInterval, false);
                }
                // For example, RepeatCount 3 runs passes 1, 2 and 3, and the loop stops when
                // repeat reaches 4.
                repeat++;
            }
            while (!m_worker.CancellationPending && (m_repeatCount <= 0 || repeat <= m_repeatCount));
            }
            finally
            {
                m_doneFlag.Set();
            }
        }
        /// <summary>
        /// Updataing the current animation frame in foreground thread
        /// </summary>
        private void m_worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // BackgroundWorker raises this on the thread that called Start when that thread has a
            // synchronization context.
            if (UpdateFrame != null)
            {
                AnimationEventArgs args = e.UserState as AnimationEventArgs;
                UpdateFrame(this,args);
            }
        }
        /// <summary>
        /// Get the animation startup value
        /// </summary>
        public PointF StartValue
        {
            get { return m_StartValue; }
        }
        /// <summary>
        /// Get the animation terminated value
        /// </summary>
        public PointF EndValue
        {
            get { return m_EndValue; }
        }
        /// <summary>
        /// Get the animation current value
        /// </summary>
        public PointF Value
        {
            // Written by the worker thread each frame; between passes it holds the last frame's
            // value.
            get { return m_value; }
        }
        /// <summary>
        /// Event: the animation updated frame outside the animation thread. 
        /// </summary>
        public event EventHandler<AnimationEventArgs> UpdateFrame;

        ///
        /// Event: the animation completed.
        /// 
		public event EventHandler Completed;
        #region IDisposable 成员

        public void Dispose()
        {
            // Cancels a running animation and then blocks the calling thread until the worker
            // stops before disposing it. Before Start this does nothing.
            if (m_worker != null)
            {
                //wait for complete
                if (m_worker.IsBusy)
                    Cancel();
                m_doneFlag.WaitOne();
                m_worker.Dispose();
            }
            m_doneFlag.Close();
            m_quitFlag.Close();
        }

        #endregion
    }
}
