/*
 * Draws a map into an off-screen square bitmap and paints that bitmap onto a control, transformed
 * to follow the live viewport until a newer image arrives. A viewport change invalidates the
 * control at once and asks the map to redraw with the viewport's centre, zoom and rotation. When
 * the map reports ready, the picture is copied into the bitmap on the thread that created the
 * renderer. Three viewports are kept: the live one, the one the pending drawing started with, and
 * the one the bitmap shows; painting transforms from the last to the live one. Painting, resizing,
 * copying and disposal share the bitmap and its viewport under one lock.
 */
using System;
using System.Drawing;
using Cydelio;
using GenLib;
using GenLib.Utils;
using System.Windows.Forms;
using System.Threading;
using System.Drawing.Drawing2D;
using System.Diagnostics;

namespace Dalvaria.Mapping
{
	class MapRenderer : IRenderable, IDisposable
	{
		private static string LogSource = "MapRenderer";

		/// <summary>
		/// Counters shared by every renderer through the static Statis field and shown by ToString
		/// for diagnostics; the code only ever increments them.
		/// </summary>
		public class MapRendererStatis
		{
			public long DrawMapCalled = 0;
			public long BlitMapCalled = 0;
			public long OnMapReady = 0;
			public long RedrawMapIgnored = 0;
			public long Draw = 0;

			public override string ToString()
			{
				return string.Format( "DrawMapCalled={0}\n BlitMapCalled={1}\n OnMapReady={2}\n RedrawMapIgnored={3}\n Draw={4}",
					DrawMapCalled, BlitMapCalled, OnMapReady, RedrawMapIgnored, Draw );
			}
		}

		public static MapRendererStatis Statis = new MapRendererStatis();


		private mvMap m_map;
		private Image m_buff;
		/// <summary>
		/// Context of the creating thread; map ready notifications are posted to it, so the bitmap
		/// copy and the events raised afterwards run on that thread.
		/// </summary>
		private SynchronizationContext m_context;

		private bool m_initialized = false;

		public bool Initialized
		{
			get { return m_initialized; }
		}

		public event EventHandler InitCompleted;

		private object m_locker = new object();

		/// <summary>
		/// Viewport (used to move map).
		/// </summary>
		private Viewport m_viewport;
		private Viewport m_bufferViewport; //The viewport for the buffer (image)
		/// <summary>
		/// Copy of the live viewport taken when the latest drawing started; it is compared with the
		/// live viewport once that drawing is ready.
		/// </summary>
		private Viewport m_drawingViewport;


		/// <summary>
		/// Side length of the square bitmap, equal to the viewport diagonal.
		/// </summary>
		private Size m_mapSize;

		public MapRenderer(mvMap map, Viewport viewport)
		{
			// Without a context there is nowhere to post ready notifications, so construction
			// without one is refused.
			m_context = SynchronizationContext.Current;
			if (m_context == null)
			{
				throw new InvalidOperationException("MapRenderer object must be created in UI thread.");
			}
			if (map == null)
			{
				throw new ArgumentNullException("map");
			}
			if (viewport == null)
			{
				throw new ArgumentNullException("viewport");
			}

			m_map = map;
			m_map.ReadyStatus += new EventHandler(OnMapStatus);

			// A copy rather than the same object, so later changes to the live viewport do not
			// alter what the bitmap is taken to show.
			m_bufferViewport = new Viewport(viewport);

			m_viewport = viewport;
			m_viewport.SizeChanged += new EventHandler(OnViewportSizeChanged);
			m_viewport.Changed += new EventHandler(OnViewportChanged);

			// Sizes the bitmap and requests the first drawing before any viewport event has fired.
			OnViewportSizeChanged(null, null);
		}

		private MapRenderer()
		{

		}

		private void OnViewportSizeChanged(object sender, EventArgs e)
		{
			double width = m_viewport.Size.Height;
			double height = m_viewport.Size.Width;

			// A square whose side is the viewport diagonal covers the viewport at any rotation
			// about its centre; a 400 by 300 viewport gives a 500 by 500 bitmap.
			int v = (int)Math.Sqrt(width * width + height * height);

			// A zero-size viewport leaves the previous size and bitmap in place and requests no
			// drawing.
			if (v > 0)
			{
				m_mapSize = new Size(v, v);

				this.OnMapSizeChanged();
			}
		}

		private void OnViewportChanged( object sender, EventArgs e)
		{
			// Invalidating first lets the old bitmap be repainted at once under the new transform
			// while the new drawing is pending.
			this.OnInvalidated(null);

			this.RedrawMap();
		}

		public void SetSkin(string skin, string customSkin)
		{
			try
			{
				m_map.SetSkin(skin, customSkin);
			}
			catch (Exception e)
			{
				Log.Add(string.Format("CydeLio error: {0}. STACK:{1}", e.Message, e.StackTrace), LogSource);
			}

			// The redraw is requested even if setting the skin failed.
			this.RedrawMap();
		}

        public event EventHandler Invalidated;

		private void OnInvalidated(EventArgs args)
		{
			if (this.Invalidated != null)
			{
				this.Invalidated(this, args);
			}
		}

		private void OnMapSizeChanged()
		{
			lock (m_locker)
			{
				if (m_buff == null)
				{
					m_buff = new Bitmap(m_mapSize.Width, m_mapSize.Height);
					Logger.Info(LogSource, string.Format("created a new image buffer, size={0}", m_mapSize));
				}
				else
				{
					Image oldBuff = m_buff;
					// The old picture is scaled into the new bitmap, so painting still has
					// something to show until a fresh drawing is copied in; the old bitmap is
					// disposed only after that copy.
					m_buff = new Bitmap(oldBuff, m_mapSize);
					oldBuff.Dispose();
					Logger.Info(LogSource, string.Format("change image buffer size to ={0}", m_mapSize));	
				}
			}

			this.RedrawMap();
		}

		public void RedrawMap()
		{
			// A request made while the map is not ready is dropped; UpdateMapContent later redraws
			// if the live viewport has moved away from the one last drawn.
			if (m_map != null && m_map.IsReady())
			{
				// Start does not restart a running stopwatch, so the time logged on ready covers
				// everything since the first request after the last ready notification.
				this.m_stopWatch.Start();

                Statis.DrawMapCalled++;

				try
				{
					m_map.MoveCenter(m_viewport.Center);
					m_map.SetZoomLevel(m_viewport.ZoomLevel, m_viewport.Center);
					// Converts degrees to radians; for example, a north direction of 90 gives
					// pi/2.
					m_map.SetRotation(Math.PI * m_viewport.NorthDirection / 180.0d);
                    // Snapshot of the viewport this drawing uses, taken before DrawMap so the
                    // ready handler can tell whether the picture is stale.
                    m_drawingViewport = new Viewport(m_viewport);

					m_map.DrawMap(m_mapSize.Width, m_mapSize.Height);
				}
				catch (Exception e)
				{
					Log.Add(string.Format("CydeLio error: {0}. STACK:{1}", e.Message, e.StackTrace), LogSource);
				}
			}
		}

		long m_lastElapsed;
		Stopwatch m_stopWatch = new Stopwatch();

		private void OnMapStatus(object sender, EventArgs e)
		{
			mvMap m = sender as mvMap;
			if (!m.IsReady())
			{
				return;
			}

			// Posted rather than handled here, so the bitmap copy, calibration and events happen
			// on the creating thread.
			m_context.Post(
				new SendOrPostCallback(UpdateMapContent), m
				);
		}

		private void UpdateMapContent(object state)
		{
			mvMap m = state as mvMap;
			if (m == null) return;
			if (!m.IsReady())
			{
				return;
			}

            Statis.OnMapReady++;

			this.m_lastElapsed = m_stopWatch.ElapsedMilliseconds;
			this.m_stopWatch.Reset();
			Console.WriteLine("MapContent::OnMapStatus: map IsReady, elapsed: {0} ms", this.m_lastElapsed);

			//If the viewport changed while drawing, draw again
			if (m_drawingViewport == null || (!m_drawingViewport.IsSame(m_viewport)))
			{
                this.RedrawMap();
                
				return;
			}

			// The lock keeps painting from seeing a half-copied bitmap or a bitmap paired with the
			// wrong viewport.
			lock (m_locker)
			{
                Statis.BlitMapCalled++;

				using (Graphics gr = Graphics.FromImage(m_buff))
				{
					try
					{
						// The device context from GetHdc has to be released before the Graphics is
						// disposed, so ReleaseHdc runs after the catch whether or not BlitMap
						// failed.
						m_map.BlitMap(gr.GetHdc(), 0, 0);
					}
					catch (Exception e)
					{
						Log.Add(string.Format("CydeLio error: {0}. STACK:{1}", e.Message, e.StackTrace), LogSource);
					}

					gr.ReleaseHdc();
				}

				// The bitmap now shows the viewport the drawing started with, which the check
				// above found equal to the live one.
				m_bufferViewport = new Viewport(m_drawingViewport);
			}

			// Runs after the copy and outside the lock, with the map and the bitmap size just
			// used.
			m_viewport.Calibrate(m, m_mapSize);

			// InitCompleted is raised only once, on the first ready notification that gets past
			// the staleness check.
			if (!this.m_initialized)
			{
				this.m_initialized = true;

				if (this.InitCompleted != null)
				{
					this.InitCompleted(this, null);
				}
			}

			//Force invalidate.
			this.OnInvalidated(null);
        }

		#region IRenderable Members
		public void Draw(PaintEventArgs e)
		{
			Statis.Draw++;

			Graphics g = e.Graphics;

			Matrix matrix = g.Transform;

			lock (m_locker)
			{
				// The transform is built from the buffer viewport and the live viewport and
				// applies to the whole bitmap draw; reading both under the lock keeps them
				// consistent with the bitmap.
				Matrix gdiMatrix = Viewport.GetTransformBetween( m_bufferViewport, m_viewport );
				g.Transform = gdiMatrix;

				this.DrawImage(g, 1.0f);
				gdiMatrix.Dispose();
			}
			// The Transform getter returns a copy, so the saved matrix is put back and then
			// disposed.
			g.Transform = matrix; //Restore
			matrix.Dispose();
		}

		private void DrawImage(Graphics g, float alpha)
		{
			int width = m_mapSize.Width;
			int height = m_mapSize.Height;
			RectangleF srcRect = new RectangleF(0, 0, width, height);
			// Centres the square bitmap on the viewport; with a 500 by 500 bitmap and a 400 by 300
			// viewport, the image's top-left corner lands at (-50, -100).
			RectangleF destRect = new RectangleF(-((width - m_viewport.Size.Width) * 0.5f), -((height - m_viewport.Size.Height) * 0.5f),
				width, height );

			Rectangle rectDest = new Rectangle(
				(int)destRect.Left, (int)destRect.Top, (int)destRect.Width, (int)destRect.Height);

			// These size checks only write to the log; the draw is still attempted.
			if (srcRect.Width <= 0 || srcRect.Height <= 0 ||
				rectDest.Width <= 0 || rectDest.Height <= 0
				)
			{
				Logger.Error(LogSource, string.Format("Source or dest rectange is blank: src={0}, dest={1}",
					new object[] { srcRect, rectDest }));
			}

			if (srcRect.Width >= 5000 || srcRect.Height >= 5000 ||
				rectDest.Width >= 5000 || rectDest.Height >= 5000
				)
			{
				Logger.Error(LogSource, string.Format("Source or dest rectange is too large: src={0}, dest={1}",
					new object[] { srcRect, rectDest }));
			}

			try
			{
				if (alpha == 1f)
				{
					g.DrawImage(m_buff, rectDest, srcRect, GraphicsUnit.Pixel);
				}
			}
			catch (OutOfMemoryException e)
			{
				Logger.Error(LogSource, string.Format("Got OutOfMemoryException: src={0}, destRect={1}, error:{2}",
					srcRect, rectDest, e));
			}
		}

		private void DrawCross(Graphics g, float x, float y, Color c)
		{
			using (Pen p = new Pen(c))
			{
				// The pixel is taken to latitude and longitude through the viewport and back to
				// screen coordinates through the map; if the map's conversion throws, nothing is
				// drawn.
				mvLatLongPos llp = m_viewport.PixToLatLong(x, y);
				mvScreenPos sp = new mvScreenPos();
				try
				{
					sp = m_map.LatLongToGDI(llp);

				}
				catch (Exception e)
				{
					Log.Add(string.Format("CydeLio error: {0}. STACK:{1}", e.Message, e.StackTrace), LogSource);
					return;
				}
				x = sp.nX;
				y = sp.nY;

				// Each stroke of the X reaches 10 pixels from the centre along both axes.
				float length = 10.0f;
				//Draw a X
				g.DrawLine(p, x - length, y - length, x + length, y + length);
				g.DrawLine(p, x + length, y - length, x - length, y + length);
			}
		}
		#endregion

		#region IDisposable 成员

		public void Dispose()
		{
			Log.Add("Disposing...", LogSource);

			EventHelper.RemoveAllEventHandlers(this);

			if (m_map != null)
			{
				Log.Add("Calling m_map.Dispose...", LogSource);
				m_map.Dispose();
			}

			// The bitmap is disposed under the lock, so it cannot be released in the middle of a
			// paint or copy that holds the lock.
			lock (m_locker)
			{
				if (m_buff != null)
				{
					m_buff.Dispose();
				}
			}

			Log.Add("Disposed.", LogSource);
		}

		#endregion

    }
}
