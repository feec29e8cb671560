/*
 * A Windows Forms control that polls a video capture device on a Forms timer, raises ImageCaptured
 * for each grabbed frame and reports connection state through StatusChanged. Start checks
 * Config.Vars.ImageCaptureIsValid, recreates the VideoCaptureDevice and starts the timer. Each
 * tick stops the timer, grabs a bitmap, flips and resizes it into one reused WebCamEventArgs, and
 * restarts the timer unless Stop ran meanwhile. On a failure the control sets Error and either
 * stops or, when auto retry is on, schedules Restart on a thread-pool timer that hands back to the
 * UI thread before calling Start. bStopped, m_webCap and m_status are shared by all these paths.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;
using GenLib.Utils;
using GenLib;

namespace GenLib.Camera
{
    public enum WebCamStatus { Disconnected, Connecting, Connected, Error, Disabled }
    /// <summary>
    /// Tag carries whatever ChangeStatusTo was given; for Error transitions raised here it is the
    /// exception that caused them.
    /// </summary>
    public class WebCamStatusChangedArgs : EventArgs
    {
        public readonly WebCamStatus Old;
        public readonly WebCamStatus New;
        public object Tag;
        public WebCamStatusChangedArgs(WebCamStatus oldStatus, WebCamStatus newStatus)
        {
            Old = oldStatus;
            New = newStatus;
        }
    }

    [ToolboxBitmap(typeof(WebCamCapture), "CAMERA.ICO"),
      Designer("System.Windows.Forms.Design.ParentControlDesigner,System.Design", typeof(System.ComponentModel.Design.IDesigner))]
    public class WebCamCapture : UserControl
    {
        public delegate void WebCamEventHandler(object source, WebCamEventArgs e);
        /// <summary>
        /// Ticks of a Forms timer run on the UI thread, so handlers run there too, and every call
        /// passes the same WebCamEventArgs instance, so a kept reference sees later frames replace
        /// WebCamImage.
        /// </summary>
        public event WebCamCapture.WebCamEventHandler ImageCaptured;
        public event EventHandler<WebCamStatusChangedArgs> StatusChanged;
        #region WebCamStatus

        public WebCamStatus Status { get { return m_status; } }
        private void ChangeStatusTo(WebCamStatus status)
        {
            ChangeStatusTo(status, null);
        }
        /// <summary>
        /// The status is stored before LastError is derived and before handlers run, so a handler
        /// reading Status or LastError sees the new values. Disconnected and Error take tag as an
        /// Exception, which gives null for a plain Stop. Disabled gets a fixed exception, and any
        /// other state clears it. The event fires even when the old and new status are equal.
        /// </summary>
        private void ChangeStatusTo(WebCamStatus status, object tag)
        {
            var oldStatus = m_status;
            m_status = status;
            switch (m_status)
            {
                case WebCamStatus.Disconnected:
                case WebCamStatus.Error:
                    // receive error
                    m_lastError = tag as Exception;
                    break;
                case WebCamStatus.Disabled:
                    // Feature disabled
                    m_lastError = new ApplicationException("WebCam feature disabled.");
                    break;
                default:
                    m_lastError = null;
                    break;
            }
            if (StatusChanged != null)
            {
                var args = new WebCamStatusChangedArgs(oldStatus, m_status);
                args.Tag = tag;
                StatusChanged(this, args);
            }
        }
        private Exception m_lastError;
        public Exception LastError { get { return m_lastError; } }

        #endregion

        IContainer components;

        System.Windows.Forms.Timer timer1;

        private ulong m_FrameNumber;

        /// <summary>
        /// The timer is stopped while a frame is read, so the real frame period is read time plus
        /// this value; 100 ms gives at most 10 frames per second.
        /// </summary>
        private int m_TimeToCapture_milliseconds = 100; // defines maximal FPS (frames per second) of the video stream
        /// <summary>
        /// Width and height are used both to open the device and as the size of the delivered
        /// thumbnail.
        /// </summary>
        private int m_Width = 640;
        private int m_Height = 480;
        private WebCamStatus m_status;
        private VideoCaptureDevice m_webCap;

        public WebCamCapture()
        {
            InitializeComponent();
        }

        /// <summary>
        /// One instance is reused for every ImageCaptured call rather than allocated per frame.
        /// </summary>
        WebCamEventArgs x = new WebCamEventArgs();
        /// <summary>
        /// Starts true, so a Stop before any Start returns at once; only Start clears it.
        /// </summary>
        bool bStopped = true;
        /// <summary>
        /// Freed with Marshal.FreeCoTaskMem on every tick and in Dispose, and reset to IntPtr.Zero
        /// each time, so it is never freed twice.
        /// </summary>
        IntPtr m_imageData = IntPtr.Zero;
        private bool m_autoRetryOnError;
        /// <summary>
        /// Integer division turns this into whole seconds for the log, so 4000 is reported as 4.
        /// </summary>
        private int m_retryIntervalOnError = 4000;
        private System.Threading.Timer m_retryTimer;

        // Destructor: Will run if the application calling the Dispose method forgets to do so
        ~WebCamCapture()
        {
            Dispose(false);
        }

        /// <summary>
        /// Only an explicit Dispose stops capture and releases the device and components, because
        /// from the finalizer those managed objects may already be finalized. The unmanaged buffer
        /// is freed on both paths.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Managed objects
                if (components != null)
                {
                    components.Dispose();
                }
                Stop();
                Log.Add("Closing connection to video device.", "WebCamCapture");
                if (m_webCap != null)
                {
                    m_webCap.Dispose();
                }
            }
            // We are forced to use Unmanaged code in this project, so ALWAYS FOLLOW THE STEPS BELOW TO AVOID MEMORY LEAKS.
            // Unmanaged objects
            base.Dispose(disposing);
            if (m_imageData != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(m_imageData);
                m_imageData = IntPtr.Zero;
            }
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            this.Name = "WebCamCapture";
            this.Size = new System.Drawing.Size(342, 252);
        }

        /// <summary>Define maximal FPS (frames per second) of the video stream</summary>
        /// <value>The time in milliseconds to capture a new frame</value>
        public int TimeToCapture_milliseconds
        {
            get { return m_TimeToCapture_milliseconds; }
            set { m_TimeToCapture_milliseconds = value; }
        }
        public int CaptureHeight
        {
            get { return m_Height; }
            set { m_Height = value; }

        }
        public int CaptureWidth
        {
            get { return m_Width; }
            set { m_Width = value; }
        }

        public ulong FrameNumber
        {
            get { return m_FrameNumber; }
            set { m_FrameNumber = value; }
        }

        /// <summary>
        /// When the config check fails, the only effect is the Disabled status; the timer and
        /// device are not touched.
        /// </summary>
        public void Start(ulong FrameNum)
        {
            if (!Config.Vars.ImageCaptureIsValid)
            {
                Log.Add("Image capture feature disabled or invalid.", "WebCamCapture");
                ChangeStatusTo(WebCamStatus.Disabled);
                return;
            }
            try
            {
                // Stop halts the timer and releases the old device only while capture is running;
                // the next check disposes a device that remains when Stop returns early.
                Stop();

                if (m_webCap != null)
                    m_webCap.Dispose();

                // Opening the device can throw. bStopped is cleared only after it succeeds, so a
                // failure here leaves the control marked stopped.
                m_webCap = new VideoCaptureDevice(m_Width, m_Height, 0, null);
                bStopped = false;
                // Saved so that Restart can start again with the same frame number.
                m_FrameNumber = FrameNum;

                timer1.Interval = m_TimeToCapture_milliseconds;
                timer1.Start();
            }
            catch (Exception ex)
            {
                ChangeStatusTo(WebCamStatus.Error, ex);
                if (m_autoRetryOnError)
                {
                    Log.Add(string.Format("Failed to connect to video device (Error: {0}), will retry in {1} seconds", ex.Message, m_retryIntervalOnError / 1000), "WebCamCapture");
                    // A one-shot timer (period -1) calls Restart once on a thread-pool thread
                    // after m_retryIntervalOnError milliseconds.
                    m_retryTimer = new System.Threading.Timer(Restart, null, m_retryIntervalOnError, -1);
                }
                else
                {
                    Log.Add(string.Format("An Error has occured while initialising the video stream. The application will not record images. (Error: {0})", ex.Message), "WebCamCapture");
                    // This Stop acts only if bStopped was already cleared, that is, when the
                    // failure came after the device was opened.
                    Stop();
                }
            }
        }

        /// <summary>
        /// Setting bStopped first means a tick that is in progress won't restart the timer. If
        /// disposing the device throws, the status becomes Error while bStopped stays true.
        /// </summary>
        public void Stop()
        {
            if (bStopped)
                return;

            Log.Add("Stopping image capture", "WebCamCapture");
            try
            {
                bStopped = true;

                timer1.Stop();
                if (m_webCap != null)
                {
                    m_webCap.Dispose();
                    m_webCap = null;
                }
                Application.DoEvents();
                ChangeStatusTo(WebCamStatus.Disconnected);
            }
            catch (Exception ex)
            {
                ChangeStatusTo(WebCamStatus.Error, ex);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. The device release and Start are sent to the UI thread
        /// because they touch the device, timer1 and raise events.
        /// </summary>
        private void Restart(object state)
        {
            DoRestart();
        }

        private void DoRestart()
        {
            // BeginInvoke needs the control's window handle to exist.
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(DoRestart));
                return;
            }
            if (m_webCap != null)
            {
                m_webCap.Dispose();
                m_webCap = null;
            }
            Start(m_FrameNumber);
        }

        /// <summary>
        /// The timer is stopped for the whole tick, so slow reads or the DoEvents call cannot start
        /// a second tick inside this one.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            if (m_webCap == null)
                return;
            timer1.Stop();

            if (m_imageData != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(m_imageData);
                m_imageData = IntPtr.Zero;
            }

            Bitmap bitmap;
            try
            {
                bitmap = m_webCap.CaptureAsBitmap();
            }
            catch (Exception ex)
            {
                // Listeners first see Error with the exception. Stop then reports Disconnected,
                // which clears LastError, because bStopped is still false at this point.
                ChangeStatusTo(WebCamStatus.Error, ex);
                Log.Add(string.Format("An Error has occured reading video from the stream. (Error: {0})", ex.Message), "WebCamCapture");
                Stop();
                // Covers the case where Stop returned early and so left the device in place.
                if (m_webCap != null)
                {
                    m_webCap.Dispose();
                    m_webCap = null;
                }
                return;
            }

            // A frame is only processed when someone subscribes; otherwise the bitmap is read and
            // then dropped.
            if (bitmap != null && ImageCaptured != null)
            {
                // Rotate180FlipX is the same as a vertical flip, so the image is turned top to
                // bottom in place.
                bitmap.RotateFlip(RotateFlipType.Rotate180FlipX);
                Image previousImage = x.WebCamImage;
                x.WebCamImage = bitmap.GetThumbnailImage(m_Width, m_Height, null, IntPtr.Zero);
                if (previousImage != null)
                    previousImage.Dispose();
                x.FrameNumber = m_FrameNumber++;
                x.Time = DateTime.Now;
                ImageCaptured(this, x);
                // Reading the interval again here lets a change to TimeToCapture_milliseconds take
                // effect from the next frame onward.
                timer1.Interval = m_TimeToCapture_milliseconds;
            }
            if (bitmap != null)
                bitmap.Dispose();
            Application.DoEvents();
            // A Stop called from a handler or during DoEvents sets bStopped, and that ends the
            // capture loop here.
            if (!bStopped)
            {
                timer1.Start();
            }
        }
    }


    // Class: WebCamEventArgs
    //
    // This is a small class that extends the EventArgs class in combination with
    // the webcam component. It allows the user to get a snap shot image and
    // the FrameNumber through the event handler ImageCaptured.
    //
    public class WebCamEventArgs : EventArgs
    {
        ///////////////////////////////////////////////////////////////////////////
        // PRIVATE DATA
        private System.Drawing.Image m_Image;
        private ulong m_FrameNumber;
        private System.DateTime m_time;

        ///////////////////////////////////////////////////////////////////////////
        // PUBLIC METHODS
        public WebCamEventArgs()
        {
        }

        public System.Drawing.Image WebCamImage
        {
            get { return m_Image; }
            set { m_Image = value; }
        }

        public ulong FrameNumber
        {
            get { return m_FrameNumber; }
            set { m_FrameNumber = value; }
        }

        public DateTime Time
        {
            get { return m_time; }
            set { m_time = value; }
        }
    }
}
