using System;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;

using GenLib.Utils;

namespace GenLib.Camera
{
	/// <summary>
	/// Base for a camera source: subclasses supply DoConnect, DoDisconnect and DoCaptureFrame,
	/// while this class owns status, reconnect polling, auto shutter, overlay, the camera roll and
	/// disk archiving.
	/// </summary>
	public abstract class CameraBase : IDisposable
	{
		static readonly string LogSource = "CameraBase";

		/// <summary>
		/// A Windows Forms timer ticks on the thread that created it, so construct this object on
		/// the UI thread or the reconnect checks never run.
		/// </summary>
		private System.Windows.Forms.Timer	m_reconnectTimer;	//定时查看connection是否还活着.
		private int		m_width			= 640;
		private int		m_height		= 480;
		private short	m_bpp;
		private bool	m_powerWentOffline;	//电源是否已经离线了

		/// <summary>
		/// Serializes DoCaptureFrame between the reconnect probe and photo taking, which may run on
		/// different threads.
		/// </summary>
		private object		m_frmaeLock		= new object();
		private CameraStatus	m_status;
		private string		m_lastError;

		private System.Threading.Timer		m_autoShutterTimer;
		private int			m_intervalInMillisecond;	//ms
		private bool		m_autoShutterHasStarted;		//是否自动连续拍
		private bool		m_keepAllPhotosOnDisk;
		private long		m_photoRecordedCount;
		private string		m_keepAllPhotosInPath;

		private CameraRoll	m_cameraRoll	= new CameraRoll();

		public CameraBase()
		{ 
			InitializeComponent();
		}

		/// <summary>
		/// Ticks every 2000 ms; the timer starts disabled and is first enabled by Connect.
		/// </summary>
		private void InitializeComponent()
		{
			m_reconnectTimer = new System.Windows.Forms.Timer();
			m_reconnectTimer.Interval = 2000;
			m_reconnectTimer.Tick += new EventHandler(OnReconnectTimerTick);
		}


		/// <summary>
		/// 要想使用的camera设备的Device Path
		/// </summary>
		public string	TargetDevicePath { get; set; }

		/// <summary>
		/// 实际正在使用的camera设备的Devicde Path
		/// </summary>
		public string DevicePath { get; protected set; }

		/// <summary>
		/// 设备名（比如：PC Camera, USB2.0 VGA UVC WebCam）
		/// </summary>
		public string	DeviceName { get; set; }

		/// <summary>
		/// Connect to the specified camera
		/// </summary>
		/// <param name="targetDevicePath">Device Path</param>
		/// <returns>连接后的状态</returns>
		public CameraStatus	Connect(string targetDevicePath)
		{	//由于Connect会有超时，所以可能会被阻塞一小段时间
			// Connect re-enables the reconnect timer, so refusing here keeps a disposed camera
			// from being revived.
			if (IsDisposed)
				throw new ObjectDisposedException("CameraBase");

			// Stored before connecting so the reconnect timer retries this same device after a
			// failure.
			TargetDevicePath = targetDevicePath;

			//设置照片保存目录
			if (!Directory.Exists(this.KeepAllPhotosInPath)) 
				Directory.CreateDirectory(this.KeepAllPhotosInPath);
			//如果照片目录里的文件夹已经存在了超过30天，那么删除旧的。
			GenLib.Utils.General.RemoveOldSubDirectory(KeepAllPhotosInPath, 30);

			//这里可能会要花一些时间，比如这里需要识别USB的摄像头。
			Disconnect();
			// Set before DoConnect so the timer tick, which skips while Connecting, does not start
			// a second connect during a slow init.
			UpdateCameraStatus(CameraStatus.Connecting);

			string error;
			// A subclass may return Connecting for an asynchronous connect and later report
			// Connected or Error itself through UpdateCameraStatus.
			CameraStatus status = DoConnect(targetDevicePath, out error);

			//Connecting状态已经在上面更新过了.
			if (status != CameraStatus.Connecting)
				UpdateCameraStatus(status, error);

			//一旦启动了这个定时器，就不要再关闭了，后面的一些操作需要这个定时器.
			m_reconnectTimer.Enabled = true;
			// The timer is never disabled here on failure; it keeps calling Connect every 2
			// seconds until the status becomes Connected.
			return status;
		}

		/// <summary>
		/// Disconnect the camera so that other applications can use it, from camera list.
		/// </summary>
		public void		Disconnect()
		{
			// Stopped first so a tick cannot reconnect while the device is being torn down.
			m_reconnectTimer.Enabled = false;
			DoDisconnect();
			UpdateCameraStatus(CameraStatus.Disconnected);
		}

		public bool IsDisposed { get; protected set; }

		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// The flag is set before Disconnect so a second Dispose, including the one a subclass
		/// override triggers, returns at once.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{ 
			if (this.IsDisposed)
				return;

			this.IsDisposed = true;

			this.Disconnect();

			if (m_autoShutterTimer != null)
				m_autoShutterTimer.Dispose();

			// Detaches outside subscribers so this object no longer raises events to them after
			// disposal.
			GenLib.Utils.EventHelper.RemoveAllEventHandlers(this);
			m_reconnectTimer.Enabled = false;
			m_reconnectTimer.Dispose();
		}

		public short BitPerPix
		{
			get
			{
				return m_bpp;
			}
			set
			{ 
				m_bpp = value;
			}
		}

		/// <summary>
		/// 图像大小(比如：640 x 480, 320 x 240)
		/// </summary>
		public Size Resolution
		{
			get
			{ 
				return new Size(this.m_width, this.m_height);
			}
			protected set
			{ 
				this.m_width = value.Width;
				this.m_height = value.Height;
			}
		}

		/// <summary>
		/// 显示名（同devicename，但是用与显示在程序里的）
		/// </summary>
		public string DisplayName { get; set; }

		/// <summary>
		/// Every 2 seconds: reconnects when not Connected, otherwise grabs a test frame to detect a
		/// dead device.
		/// </summary>
		private void OnReconnectTimerTick(object sender, EventArgs e)
		{
			//The frequency is fixed, so when there's blocking, don't do anything
			if (this.Status == CameraStatus.Connecting)
				return;

			// Connect blocks and re-enables the timer itself; the finally below restores it in
			// every case, including when Connect throws.
			this.m_reconnectTimer.Enabled = false; //disable it, so that Connect won't be called reentrantly.

			try
			{
				//Log the power cable status change.
				if (PowerLine != PowerLineStatus.Online && !m_powerWentOffline)
				{
					Log.Add("Power cable is now offline.", LogSource);
					m_powerWentOffline = true;
				}

				//Check whether we need to re-init camera if power cable is back online 
				if (m_powerWentOffline && PowerLine == PowerLineStatus.Online)
				{
					//Re-init the camera in this case.
					//Because the camera is not removable, it can only be bad when using despite we can't detect it.
					m_powerWentOffline = false;
					// Forcing Error makes the branch below reconnect on this same tick.
					UpdateCameraStatus(CameraStatus.Error, "Power cable is back online, needs to re-init camera.");
				}

				if (this.Status != CameraStatus.Connected)
					this.Connect(this.TargetDevicePath);
				else
				{
					//Try to check whether camera if off when connected to it.
					Bitmap frame = this.CaptureFrameSafely();

					// A null frame is taken as a lost device; the next tick then reconnects
					// because the status is no longer Connected.
					if (frame == null)
						UpdateCameraStatus(CameraStatus.Error, "Lost connection with video capture device.");
					else
						frame.Dispose();
				}
			}
			catch (Exception ex)
			{
				Logger.Warn(LogSource, string.Format("Timer error: {0}", ex.Message));
			}
			finally
			{
				m_reconnectTimer.Enabled = true;
			}
		}

		/// <summary>
		/// Mono's Windows Forms has no power status on Linux and throws; the power line then counts
		/// as online, so the reconnect check still runs.
		/// </summary>
		private static PowerLineStatus PowerLine
		{
			get
			{
				try
				{
					return SystemInformation.PowerStatus.PowerLineStatus;
				}
				catch (NotImplementedException)
				{
					return PowerLineStatus.Online;
				}
			}
		}

		private Bitmap CaptureFrameSafely()
		{
			lock (m_frmaeLock)
			{
				return this.DoCaptureFrame();
			}
		}

		protected abstract CameraStatus	DoConnect(string devicePath, out string error);
		protected abstract void			DoDisconnect();
		protected abstract Bitmap		DoCaptureFrame();

		/// <summary>
		/// quick take a picture from the device. Before that, please set the resolution.
		/// </summary>
		/// <param name="shutterClickSound">whether to play the shutter click sound</param>
		/// <returns></returns>
		public Photo TakePhoto(bool shutterClickSound)
		{
			//Must be connected to take photo
			if (this.Status != CameraStatus.Connected)
				return null;

			// Returns null rather than throwing when the device is gone, and this is treated as an
			// error below.
			Bitmap frame = CaptureFrameSafely();

			if (frame == null)
			{//如果拍出来的是空的，那么问题可能不是因为设备掉了就是其他问题了
				// Setting Error here lets the reconnect timer pick up the failure on its next
				// tick.
				this.UpdateCameraStatus(CameraStatus.Error, "Error occured while taking photo.");
				return null;
			}

			if (shutterClickSound)
				PlayShutterClickSound();

			//如果启用了，则在照片上画出时间戳和设备名
			this.DrawOverlay(frame);

			// The photo takes ownership of the frame bitmap; the same instance goes to the roll,
			// the disk save and PhotoTaken subscribers.
			Photo shot = new Photo(DateTime.Now, frame);
			OnPhotoTaken(shot);
			return shot;
		}

		/// <summary>
		/// Draws the device name and/or timestamp in the top-left corner as white text with a 2 px
		/// black outline.
		/// </summary>
		private void DrawOverlay(Bitmap image)
		{
			string text = string.Empty;

			if (this.CameraNameOnPhoto)
				text = this.DisplayName ?? string.Empty;

			if (this.TimestampOnPhoto)
			{
				DateTime now = DateTime.Now;
				// With only the timestamp enabled the text starts with "\n"; the Trim below
				// removes it.
				text = string.Join("\n", new string[] { 
					text,  
					string.Format("{0} {1:HH:mm:ss}", now.ToShortDateString(), now)});
			}

			text = text.Trim();

			if (string.IsNullOrEmpty(text))
				return;

			using (var g = Graphics.FromImage(image))
			using (GraphicsPath path = new GraphicsPath())
			using (StringFormat format = StringFormat.GenericDefault)
			using (Pen pen = new Pen(Color.Black))
			using (Font font = SystemFonts.DefaultFont)
			{
				g.SmoothingMode = SmoothingMode.HighQuality;
				format.Alignment = StringAlignment.Near;
				format.LineAlignment = StringAlignment.Near;
				format.Trimming = StringTrimming.EllipsisCharacter;

				Rectangle partToFill = new Rectangle(0,0,image.Width, image.Height);
				// The em size is a fixed 14, whatever the frame resolution, so the text takes up
				// more of a small frame.
				path.AddString(text, font.FontFamily, (int)font.Style, 14, partToFill, format);
				path.CloseAllFigures();

				pen.Width = 2;
				// The outline is drawn first and the fill second, so the white fill covers the
				// inner half of the stroke.
				pen.Alignment = PenAlignment.Outset;
				pen.LineJoin = LineJoin.Round;
				g.DrawPath(pen, path);
				g.FillPath(Brushes.White, path);
			}
		}

		/// <summary>
		/// 拍照时是否加上时间戳
		/// </summary>
		public bool TimestampOnPhoto { get; set; }

		/// <summary>
		/// 拍照时是否加上设备名
		/// </summary>
		public bool CameraNameOnPhoto { get; set; }

		/// <summary>
		/// 拍照（播放快门声）
		/// </summary>
		public Photo TakePhoto()
		{
			return TakePhoto(true);
		}

		/// <summary>
		/// Raised when the camera has just taken a photo.
		/// </summary>
		public event EventHandler<PhotoEventArgs>	PhotoTaken;

		/// <summary>
		/// Order: add to the roll, archive to disk, then notify subscribers; all run on the
		/// caller's thread, which for auto shutter is a thread-pool thread.
		/// </summary>
		protected void OnPhotoTaken(Photo item)
		{
			//将拍到的照片放进CameraRoll里.
			m_cameraRoll.Append(item);

			//将照片放到本地
			if (this.KeepAllPhotosOnDisk)
				this.SavePhotoOnDisk(item);

			if (PhotoTaken != null)
			{
				PhotoEventArgs e = new PhotoEventArgs(item);
				PhotoTaken(this, e);
			}
		}

		/// <summary>
		/// 播放拍照的声音
		/// </summary>
		protected void PlayShutterClickSound()
		{
			try
			{
				// Play is asynchronous, so the player may be disposed while the sound is still
				// playing.
				using (var player = new System.Media.SoundPlayer(GenLib.Properties.Resources.Camera_Shutter_Click))
				{
					player.Play();
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// The camera status.
		/// </summary>
		public CameraStatus Status
		{
			get
			{
				return m_status;
			}
		}

		/// <summary>
		/// Raised when camera status has changed
		/// </summary>
		public event EventHandler<CameraStatusEventArgs> StatusChanged;
		
		protected void UpdateCameraStatus(CameraStatus newStatus)
		{
			UpdateCameraStatus(newStatus, null);
		}

		/// <summary>
		/// A null or empty error never replaces m_lastError, so repeating the same message does not
		/// log again.
		/// </summary>
		protected void UpdateCameraStatus(CameraStatus newStatus, string error)
		{
			//Avoid logging the same error over and over again (comes from the reconnect timer)
			if (m_lastError != error && !string.IsNullOrEmpty(error))
			{
				Logger.Error(LogSource, error);
				m_lastError = error;
			}

			// With the same status and a null error, this still fires whenever an earlier error is
			// stored, because null differs from m_lastError.
			if (m_status != newStatus || error != m_lastError)
			{
				Logger.Info(LogSource, string.Format("Status:{0}, Error:{1}", newStatus, error));
				CrashReporter.TrackEvent(string.Format("Camera status: {0}", newStatus));

				m_status = newStatus;
				// StatusChanged is delivered on the main thread even when the status changes on a
				// timer or decoder thread.
				ThreadMarshaller.InvokeOnMainThread(StatusChanged, this, new CameraStatusEventArgs(m_status, error));
			}
		}

		/// <summary>
		/// Recorded image to display to the user
		/// </summary>
		public CameraRoll CameraRoll
		{
			get
			{ 
				return m_cameraRoll;
			}
		}

		/// <summary>
		/// Starts capturing continuously
		/// </summary>
		/// <param name="intervalInMillisecond">Interval in millisecond.</param>
		public void StartAutoShutter(int intervalInMillisecond)
		{
			if (intervalInMillisecond < 100)
				throw new ArgumentOutOfRangeException("intervalInMillisecond must be greater than 100");

			// With the default 5-second roll the interval must be under 5000 ms, so the roll keeps
			// at least one photo.
			if (m_cameraRoll.LengthInSecond * 1000 <= intervalInMillisecond)
				throw new ArgumentOutOfRangeException("CameraRoll.LengthInSecond must > intervalInMillisecond");

			//Return if nothing needs to be changed.
			if (m_intervalInMillisecond == intervalInMillisecond && m_autoShutterHasStarted)
				return;

			m_intervalInMillisecond = intervalInMillisecond;

			if (m_autoShutterTimer == null)
				m_autoShutterTimer = new System.Threading.Timer(AutoShutterCallback);

			// A due time of 0 and period -1 fires once at once; each callback re-arms itself, so
			// shots never overlap.
			m_autoShutterTimer.Change(0, -1);

			this.AutoShutterHasStarted = true;
		}

		/// <summary>
		/// Stops capturing continuously
		/// </summary>
		public void StopAutoShutter()
		{
			this.AutoShutterHasStarted = false;
		}

		public bool AutoShutterHasStarted
		{ 
			get
			{
				return m_autoShutterHasStarted;
			}
			private set
			{
				if (m_autoShutterHasStarted == value)
					return;

				m_autoShutterHasStarted = value;

				if (m_autoShutterHasStarted && this.AutoShutterStarted != null)
					this.AutoShutterStarted(this, EventArgs.Empty);

				if (!m_autoShutterHasStarted && this.AutoShutterStopped != null)
					this.AutoShutterStopped(this, EventArgs.Empty);
			}
		}

		public event EventHandler AutoShutterStarted;
		public event EventHandler AutoShutterStopped;

		/// <summary>
		/// Runs on a thread-pool thread. It keeps re-arming after stop but takes no photo while
		/// stopped; the timer is released when this object is disposed.
		/// </summary>
		private void AutoShutterCallback(object param)
		{
			try
			{
				// Stopped first so a slow capture cannot make callbacks overlap.
				m_autoShutterTimer.Change(-1, -1);	//Anti-reentry

				m_cameraRoll.RemoveOldPhotos();

				if (m_autoShutterHasStarted && this.Status == CameraStatus.Connected)
					this.TakePhoto(false);
			}
			catch (Exception ex)
			{
				Logger.Warn(LogSource, string.Format("Auto shutter error: {0}", ex.Message));
			}

			try
			{
				// The interval is counted from the end of this shot, so the real period is the
				// interval plus the capture time.
				if (!this.IsDisposed)
					m_autoShutterTimer.Change(m_intervalInMillisecond, -1);
			}
			catch (ObjectDisposedException)
			{
			}
		}

		/// <summary>
		/// 是否把所有照片都保存到硬盘
		/// </summary>
		public bool KeepAllPhotosOnDisk
		{
			get
			{
				return m_keepAllPhotosOnDisk;
			}
			set
			{
				m_keepAllPhotosOnDisk = value;
			}
		}

		/// <summary>
		/// 如果把所有图片都存到硬盘，那么存到哪？
		/// </summary>
		public string KeepAllPhotosInPath
		{
			// Falls back to an ImageRecorded folder under the application's startup directory when
			// unset.
			get
			{
				if (string.IsNullOrEmpty(m_keepAllPhotosInPath))
					m_keepAllPhotosInPath = Path.Combine(Application.StartupPath, "ImageRecorded");

				return m_keepAllPhotosInPath;
			}
			set
			{
				m_keepAllPhotosInPath = value;
			}
		}

		/// <summary>
		/// 保存到硬盘的照片
		/// </summary>
		/// <param name="photo"></param>
		private void SavePhotoOnDisk(Photo photo)
		{
			m_photoRecordedCount++;

			DateTime now = DateTime.Now;

			//按日期和分钟分目录保存
			string folder = string.Format("{0:yyyy-MM-dd}", now);
			folder = Path.Combine(this.KeepAllPhotosInPath, folder);
			if (!Directory.Exists(folder))
				Directory.CreateDirectory(folder);

			folder = Path.Combine(folder, string.Format("{0:yyyy-MM-dd_HH-mm}", now));
			if (!Directory.Exists(folder))
				Directory.CreateDirectory(folder);

			string filename = string.Format("Image_{0:yyyy-MM-dd_HH-mm-ss}_{1}.jpg", now, now.Millisecond);
			filename = Path.Combine(folder, filename);

			string message;
			try
			{
				// A failed save is only logged at debug level; the photo stays in the roll and the
				// event still fires.
				photo.Image.Save(filename, ImageFormat.Jpeg);
				message = string.Format("[# {0}] Image captured and saved to \"{1}\"", m_photoRecordedCount, filename);
			}
			catch (Exception ex)
			{
				message = string.Format("Error when writing image file (\"{0}\": {1}", filename, ex.Message);
			}

			Logger.Debug(LogSource, message);
		}
	}

	/// <summary>
	/// Bundles the camera event info.
	/// </summary>
	public class PhotoEventArgs : EventArgs
	{
		public readonly Photo Photo;

		public PhotoEventArgs(Photo image)
		{
			Photo = image;
		}
	}

	/// <summary>
	/// 多张图片，一次性传递
	/// </summary>
	public class MultiplePhotoEventArgs : EventArgs
	{
		public readonly List<Photo> Photos;

		public MultiplePhotoEventArgs(List<Photo> photos)
		{
			Photos = photos;
		}
	}

	/// <summary>
	/// Bundles a camera status changed event
	/// </summary>
	public class CameraStatusEventArgs : EventArgs
	{
		public readonly CameraStatus Status;
		public readonly string ErrorMessage;

		public CameraStatusEventArgs(CameraStatus status, string error)
		{
			Status = status;
			ErrorMessage = error;
		}
	}
}
