/*
 * Wraps a DirectShow video input device as a CameraBase. GetLocalCameraList lists the machine's
 * video input devices. DoConnect is run by the base Connect after it has disconnected and set the
 * status to Connecting; it builds a VideoCaptureDevice from the base Resolution, BitPerPix and the
 * current video window control, then initializes it against the target path. On failure or
 * exception the device is disposed and nulled. The video window control is shared state: setting
 * it moves the SizeChanged subscription and, once the device has inited, re-points the device's
 * window.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Windows.Forms;

using DirectShowLib;

using GenLib.Utils;
using Microsoft.Win32;

namespace GenLib.Camera
{
	/// <summary>
	/// 表示一个Camera的设备
	/// </summary>
	public class CameraInfo
	{
		public string DeviceName { get; set; }
		public string DevicePath { get; set; }
		public Guid ClassID { get; set; }
	}

	/// <summary>
	/// 这是个实际使用的camera类
	/// </summary>
	public class Camera : CameraBase
	{
		static readonly string LogSource = "Camera";

		private VideoCaptureDevice	m_device;
		private Control				m_control;

		/// <summary>
		/// Set at the start of DoConnect and cleared in its finally block; a second call made while
		/// it is set returns Connecting with an error instead of building a second device.
		/// </summary>
		private volatile bool		m_initInProgress;	//Init函数是否已在运行，防止重复进入。

		public Camera()
		{ 
		}

		/// <summary>
		/// 获取本机上的Camera设备列表
		/// </summary>
		public static List<CameraInfo> GetLocalCameraList()
		{
			List<CameraInfo> list = new List<CameraInfo>();

			DsDevice[] devs = DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice);
			Log.Add(string.Format("{0} devices found.", devs.Length), LogSource);
			for (int i = 0; i < devs.Length; i++)
			{
				DsDevice dev = devs[i];

				CameraInfo info = new CameraInfo();
				info.DeviceName = dev.Name;
				info.DevicePath = dev.DevicePath;
				info.ClassID = dev.ClassID;

				list.Add(info);
			}

			return list;
		}

		protected override void Dispose(bool disposing)
		{
			// The base Dispose calls Disconnect again; DoDisconnect's null check makes that second
			// pass skip the already released device.
			this.Disconnect();

			base.Dispose(disposing);
		}

		protected override void DoDisconnect()
		{
			if (m_device != null)
			{
				m_device.Dispose();
				m_device = null;
			}
		}

		public CameraStatus	Connect()
		{ 
			// Goes through the two-argument overload, which reassigns the same control: the setter
			// unsubscribes and resubscribes SizeChanged, leaving exactly one handler.
			return this.Connect(TargetDevicePath, VideoWindowControl);
		}

		public CameraStatus	Connect(string devicePath, Control control)
		{
			// Must precede Connect, because DoConnect reads m_control when it constructs the
			// VideoCaptureDevice.
			this.VideoWindowControl = control;
			return this.Connect(devicePath);
		}

		public Guid ClassID { get; private set; }

		protected override CameraStatus DoConnect(string targetDevicePath, out string error)
		{
			error = null;

			if (m_initInProgress)
			{
				error = "Init in progress.";
				return CameraStatus.Connecting;
			}

			m_initInProgress = true;

			bool success = false;

			try
			{
				Logger.Info(LogSource, string.Format("Init video capture device...(Width:{0}, Height:{1}, BPP:{2}, Control:{3}).",
					Resolution.Width, Resolution.Height, BitPerPix, m_control));

				if (this.Status == CameraStatus.Connected)
				{
					Logger.Info(LogSource, "Camera is already connected. Ignoring this call.");
					return CameraStatus.Connected;
				}

				m_device = new VideoCaptureDevice(Resolution.Width, Resolution.Height, BitPerPix, m_control);
				Exception ex;

				if (!m_device.Init(targetDevicePath, out ex))
				{
					// Newlines are stripped so the message stays on one line in the log and in the
					// status event.
					error = string.Format("Failed to init video capture device: {0}.", ex.Message ?? "Unknown Error");
					error = error.Replace(System.Environment.NewLine, "");

					m_device.Dispose();
					m_device = null;
				}
				else
				{ 
					Logger.Info(LogSource, string.Format("Successfully connected to video device \"{0}\".",m_device.DeviceName));

					// Copied from the device actually opened, so DevicePath shows the device in
					// use while TargetDevicePath keeps the requested one.
					DevicePath = m_device.DsDevice.DevicePath;
					DeviceName = m_device.DsDevice.Name;
					ClassID = m_device.DsDevice.ClassID;

					success = true;
				}
			}
			catch (Exception ex)
			{
				error = string.Format("Error occured when init video capture device: {0}.", ex.Message);
				Logger.Error(LogSource, error);

				if (m_device != null)
				{
					m_device.Dispose();
					m_device = null;
				}
			}
			finally
			{
				// Runs on every exit, including the early Connected return and exceptions, so a
				// later connect is never locked out.
				m_initInProgress = false;
			}

			return success ? CameraStatus.Connected : CameraStatus.Error;
		}

		/// <summary>
		/// 播放窗口
		/// </summary>
		public Control VideoWindowControl
		{
			get
			{
				return m_control;
			}
			set
			{
				// The old control is unsubscribed first so a replaced control stops resizing this
				// camera's window.
				var oldControl = m_control;
				if (oldControl != null)
					oldControl.SizeChanged -= OnVideoWindowSizeChanged;

				m_control = value;

				if (m_control != null)
					m_control.SizeChanged += OnVideoWindowSizeChanged;

				if (m_device != null && m_device.HasInited == true)
				{
					if (oldControl == m_control) // Don't set it to the same control object
						return;

					// The window is first detached from the old control by passing null, then
					// attached to the new one.
					if (oldControl != null)
						m_device.ConfigVideoWindow(null);

					m_device.ConfigVideoWindow(m_control);
				}
			}
		}

		/// <summary>
		/// 当播放窗口大小改变时responses
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void OnVideoWindowSizeChanged(object sender, EventArgs e)
		{
			// Only m_control is subscribed, so sender is the current video window control.
			Control control = sender as Control;

			if (m_device != null && m_device.HasInited)
				m_device.ConfigVideoWindow(control);
		}

		public bool VideoWindowVisible
		{
			get
			{
				return m_device != null && m_device.VideoWindowVisible;
			}
			set
			{
				if (m_device == null)
					return;

				m_device.VideoWindowVisible = value;
			}
		}

		protected override Bitmap DoCaptureFrame()
		{ 
			// Called by the base under its frame lock; the base treats a null result as a lost
			// connection.
			return m_device.CaptureAsBitmap();
		}
	}
}
