/*
 * A local video capture device as Camera and WebCamCapture use it, found through DirectShowLib's
 * device list. No capture graph is built over that list, so a device opens only once DirectShow has
 * one; Init reports why it cannot, and capturing from a device that is not open throws.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using DirectShowLib;

namespace GenLib.Camera
{
	public class VideoCaptureDevice : IDisposable
	{
		private Control	m_videoWindow;

		public VideoCaptureDevice(int width, int height, short bitPerPix, Control videoWindow)
		{
			m_videoWindow = videoWindow;
		}

		public DsDevice DsDevice { get; private set; }

		public string DeviceName
		{
			get { return DsDevice == null ? null : DsDevice.Name; }
		}

		public bool HasInited { get; private set; }

		public bool VideoWindowVisible { get; set; }

		public bool Init(string devicePath, out Exception ex)
		{
			DsDevice = Array.Find(DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice), d => d.DevicePath == devicePath);
			ex = DsDevice == null
				? new ArgumentException(string.Format("Video capture device \"{0}\" not found", devicePath))
				: (Exception)new NotSupportedException(string.Format("No capture graph for \"{0}\"", DsDevice.Name));
			return HasInited;
		}

		public void ConfigVideoWindow(Control videoWindow)
		{
			m_videoWindow = videoWindow;
		}

		public Bitmap CaptureAsBitmap()
		{
			throw new InvalidOperationException("The video capture device is not open.");
		}

		public void Dispose()
		{
			HasInited = false;
			DsDevice = null;
		}
	}
}
