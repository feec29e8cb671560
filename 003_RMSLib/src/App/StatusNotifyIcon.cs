/*
 * Describes a notification icon with an optional overlay image, raising Updated when either image
 * changes while AutoUpdate is on. Drawing and balloon windows are left to the assigned host.
 * GetBallonWindow asks that host for a window, passing this icon and the content control.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RMSLib.App
{
    public class StatusNotifyIcon
    {
        private IStatusNotifyIconHost m_host;
        private Image m_icon;
        private Image m_overlayIcon;
        private bool m_flickerOverlay = false;

        public object Tag;

        public StatusNotifyIcon()
        {
        }

        public IStatusNotifyIconHost Host
        {
            get { return m_host; }
            set { m_host = value; }
        }

        public Image Icon
        {
            get { return m_icon; }
            set
            {
                if (m_icon == value)
                    return;

                m_icon = value;
                OnPropertyChanged();
            }
        }

        public Image OverlayIcon
        {
            get { return m_overlayIcon; }
            set
            {
                if (m_overlayIcon == value)
                    return;

                m_overlayIcon = value;
                OnPropertyChanged();
            }
        }

        public bool FlickerOverlay
        {
            get { return m_flickerOverlay; }
            // Changing this raises no Updated; a caller must call Update to publish it.
            set { m_flickerOverlay = value; }
        }

        public event EventHandler Activated;
        public void Activate()
        {
            if (Activated != null)
                Activated(this, null);
        }

        /// <summary>
        /// When false, image changes are stored silently until Update is called.
        /// </summary>
        private bool m_autoUpdate = true;
        public bool AutoUpdate
        {
            get { return m_autoUpdate; }
            set { m_autoUpdate = value; }
        }

        private void OnPropertyChanged()
        {
            if (m_autoUpdate)
                Update();
        }

        public event EventHandler Updated;
        public void Update()
        {
            if (Updated != null)
                Updated(this, null);
        }

        public Form GetBallonWindow(Control content)
        {
            // Without a host no window is created and null is returned.
            if (m_host != null)
                return m_host.GetBallonWindow(this, content);
            else
                return null;
        }
    }
}
