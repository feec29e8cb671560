/*
 * Status icons of the message bar beside BatteryStatus. LoginStatus shows whether a driver is
 * logged in: a login puts its icon plain, a cleared session crosses it out. NetworkStatus flickers
 * while the server queue is being sent and crosses its icon out when the last send got no answer.
 * GpsStatus reads the position text the GPS thread posts (tUIMessage "gps",
 * time_lon_lat_sat_alt_spd_trk) every five seconds and crosses its icon out while no satellite is
 * in view or no position came yet.
 */
using System;
using System.Windows.Forms;
using GenLib.Threads;
using RMSLib.App;

namespace RMSLib.AppUI.Notifier
{
    public class LoginStatus
    {
        internal StatusNotifyIcon NotifyMsg { get { return m_notifyIcon; } }

        StatusNotifyIcon m_notifyIcon = new StatusNotifyIcon();

        public LoginStatus()
        {
            m_notifyIcon.Icon = RMSLib.Properties.Resources.Gnome_Emblem_Important_32;
            Show(aSession.HasActiveSession);
            aSession.OnClear += delegate { Show(false); };
            uiRLogin.OnLoginSuccess += delegate { Show(true); };
        }

        void Show(bool pbLoggedIn)
        {
            m_notifyIcon.OverlayIcon = pbLoggedIn ? null : RMSLib.Properties.Resources.delete_16;
        }
    }

    public class NetworkStatus
    {
        internal StatusNotifyIcon NotifyIcon { get { return m_notifyIcon; } }

        StatusNotifyIcon m_notifyIcon = new StatusNotifyIcon();

        public NetworkStatus()
        {
            m_notifyIcon.Icon = RMSLib.Properties.Resources.info_32;
            tQueue.PreSend += delegate
            {
                m_notifyIcon.FlickerOverlay = true;
                m_notifyIcon.OverlayIcon = RMSLib.Properties.Resources.Zoom_In_UI;
            };
            tQueue.PostSend += delegate
            {
                m_notifyIcon.FlickerOverlay = false;
                m_notifyIcon.OverlayIcon = string.IsNullOrEmpty(tQueue.LastResponseText) ? RMSLib.Properties.Resources.delete_16 : null;
            };
        }
    }

    public class GpsStatus
    {
        internal StatusNotifyIcon NotifyIcon { get { return m_notifyIcon; } }

        StatusNotifyIcon m_notifyIcon = new StatusNotifyIcon();
        Timer m_timer = new Timer { Interval = 5000 };

        public GpsStatus()
        {
            m_notifyIcon.Icon = RMSLib.Properties.Resources.Location_Pin;
            m_timer.Tick += delegate { Check(); };
            m_timer.Start();
            Check();
        }

        void Check()
        {
            string[] parts = tUIMessage.Get("gps").Split('_');
            int satellites;
            bool fixed_ = parts.Length > 3 && int.TryParse(parts[3], out satellites) && satellites > 0;
            m_notifyIcon.OverlayIcon = fixed_ ? null : RMSLib.Properties.Resources.delete_16;
        }
    }
}
