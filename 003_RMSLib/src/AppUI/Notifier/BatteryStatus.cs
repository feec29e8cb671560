/*
 * Hosts a status notification icon that starts with the no-battery image. When the icon is
 * activated, it shows the delete image as a flickering overlay. The icon is exposed to the rest of
 * the assembly through NotifyIcon.
 */
using System;
using System.Windows.Forms;

namespace RMSLib.AppUI.Notifier
{
    public class BatteryStatus : UserControl
    {
        private System.ComponentModel.IContainer components;

        internal RMSLib.App.StatusNotifyIcon NotifyIcon { get { return m_notifyIcon; } }
        
       RMSLib.App.StatusNotifyIcon m_notifyIcon = new App.StatusNotifyIcon();

        public BatteryStatus()
        {
            InitializeComponent();

            m_notifyIcon.Activated += m_notifyIcon_Activated;
            m_notifyIcon.Icon = RMSLib.Properties.Resources.Battery_None;
        }

        /// <summary>
        /// Activation turns on the flickering delete overlay; nothing in this control turns it off
        /// again.
        /// </summary>
        void m_notifyIcon_Activated(object sender, EventArgs e)
        {
            m_notifyIcon.FlickerOverlay = true;
            m_notifyIcon.OverlayIcon = RMSLib.Properties.Resources.delete_16;
        }

        #region WINDOWS FORMS

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }

        #endregion

        #endregion
    }
}
