/*
 * Connects to an MJPEG stream addressed by a URI. DoConnect parses the URI, creates an
 * MjpegDecoder, wires its FrameReady and Error events and starts parsing, returning Connecting
 * because the stream opens asynchronously. The base Connect leaves that status unchanged. The
 * first decoded frame then moves the camera to Connected, and decoder errors move it to Error.
 * Each frame updates the frame-rate log, replaces a cloned LastFrameImage and is forwarded through
 * FrameReady. DoDisconnect detaches the handlers, stops the stream and resets the frame counters,
 * so the next connection again treats its first frame as the connect signal.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

using GenLib.Utils;

using MjpegProcessor;

namespace GenLib.Camera
{
	public class IpCamera : CameraBase
	{
		private static readonly string LogSource = "IpCamera";

		private MjpegDecoder	m_decoder;

		private long			m_frameCount;
		/// <summary>
		/// MinValue means no frame has arrived since the last connect; OnDecoderFrameReady tests it
		/// to detect the first frame.
		/// </summary>
		private DateTime		m_lastFrameLogTime = DateTime.MinValue;

		public IpCamera()
		{ 
		}
		
		public string Username { get; set; }
		public string Password { get; set; }

		protected override CameraStatus DoConnect(string devicePath, out string error)
		{
			error = null;
			// Stored before parsing, so DevicePath holds the given string even when it is not a
			// valid URI.
			base.DevicePath = devicePath;

			Logger.Info(LogSource, string.Format("Initing IP camera: \"{0}\"", devicePath));

			//通过URI连接到网路摄像头设备
			Uri deviceUri;
			try
			{
				deviceUri = new Uri(this.DevicePath);
			}
			catch (Exception ex)
			{
				error = string.Format("Error occured when parsing URI: {0}", ex.Message);
				// No decoder is created here, so DoCaptureFrame returns null for this camera.
				return CameraStatus.Error;
			}

			m_decoder = new MjpegDecoder();
			m_decoder.FrameReady += new EventHandler<FrameReadyEventArgs>(OnDecoderFrameReady);
			m_decoder.Error += new EventHandler<MjpegProcessor.ErrorEventArgs>(OnDecoderError);

			// The credential overload is used when either value is non-empty. For example,
			// Username "x" with a null Password still sends credentials.
			if (!string.IsNullOrEmpty(this.Username) || !string.IsNullOrEmpty(this.Password))
				m_decoder.ParseStream(deviceUri, this.Username, this.Password);
			else
				m_decoder.ParseStream(deviceUri);

			Logger.Info(LogSource, string.Format(">>> Connecting to IP camera: \"{0}\"", deviceUri));

			//Init是异步的.
			return CameraStatus.Connecting;
		}

		private void OnDecoderError(object sender, MjpegProcessor.ErrorEventArgs e)
		{
			//设备连接性错误也会报
			this.UpdateCameraStatus(CameraStatus.Error, string.Format("Error code: {0}. Message:{1}", e.ErrorCode, e.Message));
		}

		public Image LastFrameImage { get; private set; }

		private void SetLastFrameImage(Bitmap bmp)
		{
			if (bmp == null)
				return;

			// Clone first, then dispose the old one
			var oldImage = LastFrameImage;

			// The clone keeps LastFrameImage independent of the decoder's bitmap. The property is
			// switched to the new clone before the old image is disposed.
			LastFrameImage = bmp.Clone(new Rectangle(0, 0, bmp.Width, bmp.Height), bmp.PixelFormat);

			if (oldImage != null)
				oldImage.Dispose();
		}
  
		/// <summary>
		/// 即使没有处理器订阅也会响应（比如显示在UI界面上）
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnDecoderFrameReady(object sender, FrameReadyEventArgs e)
		{
			if (m_lastFrameLogTime == DateTime.MinValue)
			{
				Logger.Info(LogSource, String.Format("Got the first frame from: {0}.", this.DevicePath));
				m_lastFrameLogTime = DateTime.Now;
				m_frameCount = 0;

				//收到第一帧，意味着已经是Connected了。
				UpdateCameraStatus(CameraStatus.Connected);
			}

			m_frameCount++;

			TimeSpan passedTime = DateTime.Now - m_lastFrameLogTime;
			// Throughput is logged about once a minute. For example, 1800 frames over 61 seconds
			// logs FPS 29.51, then the count restarts.
			if (passedTime.TotalMinutes > 1)
			{
				double fps = m_frameCount / passedTime.TotalSeconds;
				Logger.Info(LogSource, String.Format("Got {0} frames from: {1}. FPS: {2:F2}", m_frameCount, this.DevicePath, fps));

				if (e.Bitmap != null)
					Logger.Info(LogSource, String.Format("Frame image size: {0}.", e.Bitmap.Size));

				m_lastFrameLogTime = DateTime.Now;
				m_frameCount = 0;
			}

			SetLastFrameImage(e.Bitmap);

			//Fire the event
			if (this.FrameReady != null)
				FrameReady(this, e);
		}

		public event EventHandler<FrameReadyEventArgs> FrameReady;

		protected override Bitmap DoCaptureFrame()
		{
			if (m_decoder != null)
			{
				// Return a copy
				Bitmap bmp = m_decoder.Bitmap;
				return bmp.Clone(new Rectangle(0, 0, bmp.Width, bmp.Height), bmp.PixelFormat);
			}
			else
				return null;
		}

		protected override void DoDisconnect()
		{
			if (m_decoder != null)
			{
				// Handlers are removed first, so this camera no longer reacts to events from the
				// stopped decoder.
				EventHelper.RemoveAllEventHandlers(m_decoder);

				m_decoder.StopStream();
				m_decoder = null;

				Logger.Info(LogSource, string.Format("<<< Stopped streaming from: {0}",this.TargetDevicePath));
				// Resetting this lets the next connection's first frame raise Connected again.
				m_lastFrameLogTime = DateTime.MinValue;
				m_frameCount = 0;
			}
		}
	}
}
