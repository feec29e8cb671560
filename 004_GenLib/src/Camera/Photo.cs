/*
 * Holds one captured image along with its wall-clock time and a system-uptime stamp. CameraRoll
 * ages photos out by the uptime stamp. When no image is held, the image is loaded lazily from
 * Filename, and Dispose releases it.
 */
using System;
using System.Drawing;
using GenLib.Utils;

namespace GenLib.Camera
{
	/// <summary>
	/// 表示一张照片
	/// </summary>
	public class Photo : IDisposable
	{
		static string LogSource = "Photo";

		public string		Id;		//标识，用于对照片进行分类
		public object		Tag;	//附加信息
		public readonly DateTime Time;	//拍摄照片的时间
		private Image		m_image;	//拍摄的图片

		public string		Filename;	//图片的路径信息

		public string		Description;	//只是对这张图片的描述、

		public Photo(DateTime time, Image image)
		{
			Time		= time;
			// CameraRoll.RemoveOldPhotos compares this stamp with the current uptime, so changes
			// to the wall clock do not affect aging.
			TimeSinceSystemUp = Device.GetSystemUpTime();
			m_image		= image;
		}

		public TimeSpan TimeSinceSystemUp { get; private set; }

		public Image Image
		{
			get
			{
				// Loads only when no image is held and Filename is set. A failed load is logged,
				// returns null and is retried on the next access.
				if (m_image == null && string.IsNullOrEmpty(this.Filename) == false)
				{
					try
					{
						m_image = Image.FromFile(Filename);
					}
					catch (Exception ex)
					{
						Log.Add(string.Format("Error loading image from \"{0}\": {1}", Filename, ex.Message), LogSource);
					}
				}

				return m_image;
			}
		}

		#region IDisposable Members

		public void Dispose()
		{
			// This goes through the Image property, so a photo holding only a Filename loads the
			// file before disposing it.
			if (Image != null) (Image as IDisposable).Dispose();
		}
		#endregion

		public override string ToString()
		{
			return string.Format("Photo taken at {0:yyyy-MM-dd HH:mm:ss}.{1}. Desc:{2}, Filename={3}", Time, Time.Millisecond, Description, Filename);
		}
	}
}
