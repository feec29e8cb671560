using System;
using System.Collections.Generic;

namespace GenLib.Camera
{
	/// <summary>
	/// 记录了拍摄的照片信息
	/// </summary>
	public class CameraRoll
	{
		/// <summary>
		/// Holds only the photos from the last LengthInSecond seconds, oldest first; trimming
		/// happens only when RemoveOldPhotos is called.
		/// </summary>
		private long m_imageCount;

		private Queue<Photo> m_photos = new Queue<Photo>();
		private int m_lengthInSecond = 5;

		public CameraRoll()
		{
		}

		/// <summary>
		/// Time as seconds of images to keep in history
		/// </summary>
		public int LengthInSecond
		{
			get
			{
				return m_lengthInSecond;
			}
			set
			{
				// The allowed range is 1 to 30 inclusive, despite the message text.
				if (value <= 0 || value > 30)
					throw new ArgumentOutOfRangeException("HistoryDurationInSecond must > 0 and < 30");

				m_lengthInSecond = value;
			}
		}

		/// <summary>
		/// Raised when the camera has just taken a photo.
		/// </summary>
		public event EventHandler<PhotoEventArgs> PhotoAdded;

		private void OnPhotoAdded(Photo image)
		{
			m_imageCount++;

			if (PhotoAdded != null)
			{
				PhotoEventArgs e = new PhotoEventArgs(image);
				PhotoAdded(this, e);
			}
		}

		/// <summary>
		/// Removes the old photos (beyon the specified history duration)
		/// </summary>
		internal bool RemoveOldPhotos()
		{
			bool removedSomething = false;
			List<Photo> list = new List<Photo>();

			//Remove the old photos
			lock (m_photos)
			{
				while (m_photos.Count > 0)
				{
					Photo p = m_photos.Peek();

					//Use system up time rather than camera's time just in case timestamp is different.
					if ((Device.GetSystemUpTime() - p.TimeSinceSystemUp).TotalSeconds < m_lengthInSecond)
						break;
					else
					{
						Photo item = m_photos.Dequeue();
						list.Add(item);
						removedSomething = true;
					}
				}
			}
			// Fires even when nothing was removed, with an empty list; the removed photos are not
			// disposed here.
			if (PhotoRemoved != null)
			{
				MultiplePhotoEventArgs e = new MultiplePhotoEventArgs(list);
				PhotoRemoved(this, e);
			}

			return removedSomething;
		}

		/// <summary>
		/// 所有图片被Remove事件
		/// </summary>
		public event EventHandler<MultiplePhotoEventArgs>	PhotoRemoved;

		public Photo[] Photos
		{
			get
			{
				lock (m_photos)
				{
					return m_photos.ToArray();
				}
			}
		}

		public void Clear()
		{ 
			lock(m_photos)
			{ 
				m_photos.Clear();
			}
		}

		public void Dispose()
		{ 
			lock(m_photos)
			{ 
				m_photos.Clear();
			}
		}

		/// <summary>
		/// 新拍的照片被添加到roll里去.
		/// </summary>
		/// <param name="item"></param>
		internal void Append(Photo item)
		{
			if (item == null)
				return;

			lock (m_photos)
			{ 
				// The reference check stops the same Photo being queued twice; it is a linear scan
				// of the queue.
				if (m_photos.Contains(item))
					return;

				m_photos.Enqueue(item);
			}
			OnPhotoAdded(item);
		}
	}
}
