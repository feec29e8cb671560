/*
 * Shows the current status message in a status strip, with its icon, colors, an optional action
 * button and spoken text, next to a row of status-icon buttons and a system menu. The constructor
 * binds to the global message manager, then builds the strip in order: action button, separator,
 * one button per status notifier, separator, and the system drop-down moved to the end. Message
 * changes flow from the manager's Updated event through SetActiveMessage into UpdateMessage, which
 * marshals onto the UI thread. A 500 ms timer alternates between a plain and a decorated look for
 * flickering messages and overlay icons. Each notify button keeps its icon in Tag and in
 * m_notifyButtons, so clicks, updates and balloon placement can get from one to the other.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace RMSLib.AppUI
{
    public partial class MessageBarAdv : UserControl, RMSLib.App.IStatusNotifyIconHost
    {
        /// <summary>
        /// Maps each status icon to its strip button; the Updated handler and GetBallonWindow look
        /// buttons up here, and the timer walks its values.
        /// </summary>
        Dictionary<RMSLib.App.StatusNotifyIcon, ToolStripButton> m_notifyButtons = new Dictionary<App.StatusNotifyIcon, ToolStripButton>();
        /// <summary>
        /// One button shared by every message; hidden until UpdateMessage finds a message with
        /// action text.
        /// </summary>
        ToolStripButton m_btnAction = new ToolStripButton();

        public MessageBarAdv()
        {
            this.InitializeComponent();
            // Assigning Messages subscribes to the manager and shows its latest message straight
            // away, before any strip items are added below.
            this.Messages = RMSLib.App.StatusMessageMgr.Global;
            m_btnAction.ImageScaling = ToolStripItemImageScaling.None;
            m_btnAction.Visible = false;
            m_btnAction.Click += btnAction_Click;
            statusStrip1.Items.Add(m_btnAction);
            statusStrip1.Items.Add(new ToolStripSeparator());

            RMSLib.AppUI.Notifier.LoginStatus loginStatus = new RMSLib.AppUI.Notifier.LoginStatus();
            // The login notifier contributes its NotifyMsg rather than a NotifyIcon; this button
            // is given a starting text of "Logged OFF" in white.
            ToolStripButton btn = AddNotifyButton(loginStatus.NotifyMsg);
            btn.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            btn.Text = "Logged OFF";
            btn.ForeColor = Color.White;

            RMSLib.AppUI.Notifier.NetworkStatus network = new RMSLib.AppUI.Notifier.NetworkStatus();
            this.AddNotifyButton(network.NotifyIcon);

            RMSLib.AppUI.Notifier.GpsStatus gps = new RMSLib.AppUI.Notifier.GpsStatus();
            this.AddNotifyButton(gps.NotifyIcon);

            RMSLib.AppUI.Notifier.BatteryStatus batt = new Notifier.BatteryStatus();
            this.AddNotifyButton(batt.NotifyIcon);

            statusStrip1.Items.Add(new ToolStripSeparator());
            // Removing and re-adding btnSystem moves it after every item added above, so the
            // system menu stays last in the item list.
            statusStrip1.Items.Remove(btnSystem);
            statusStrip1.Items.Add(btnSystem);
            WireSystemMenu();
        }

        /// <summary>
        /// Registers a status icon: subscribes to its Updated event, makes this bar its host, and
        /// adds a button carrying the icon in Tag so the click and timer handlers can reach it. The
        /// button gets its first image, with overlay, before it is returned.
        /// </summary>
        private ToolStripButton AddNotifyButton(RMSLib.App.StatusNotifyIcon icon)
        {
            icon.Updated += NotifyMsg_Updated;
            icon.Host = this;

            ToolStripButton btnNotify = new ToolStripButton();
            btnNotify.Tag = icon;
            btnNotify.ImageScaling = ToolStripItemImageScaling.None;
            btnNotify.Click += NotifyButton_Click;
            statusStrip1.Items.Add(btnNotify);
            m_notifyButtons[icon] = btnNotify;
            this.UpdateNotifyButton(btnNotify, icon, true);
            return btnNotify;
        }

        /// <summary>
        /// With applyOverlay false, or no overlay present, the plain icon is used; otherwise
        /// ImageOverlayHelper combines the two. The timer passes false and true on alternate ticks
        /// to blink the overlay.
        /// </summary>
        private void UpdateNotifyButton(ToolStripButton btn, RMSLib.App.StatusNotifyIcon icon, bool applyOverlay)
        {
            if (!applyOverlay || icon.OverlayIcon == null) {
                btn.Image = icon.Icon;
                return;
            }
            btn.Image = ImageOverlayHelper.Overlay(icon.Icon, icon.OverlayIcon);
        }

        /// <summary>
        /// The sender is the icon that changed; it is used to find its button and redraw it with
        /// its overlay.
        /// </summary>
        private void NotifyMsg_Updated(object sender, EventArgs e)
        {
            RMSLib.App.StatusNotifyIcon icon = sender as RMSLib.App.StatusNotifyIcon;
            ToolStripButton btn;
            m_notifyButtons.TryGetValue(icon, out btn);
            this.UpdateNotifyButton(btn, icon, true);
        }

        /// <summary>
        /// Clicks are forwarded to the icon stored in the button's Tag.
        /// </summary>
        private void NotifyButton_Click(object sender, EventArgs e)
        {
            ToolStripButton btn = (ToolStripButton)sender;
            RMSLib.App.StatusNotifyIcon icon = (RMSLib.App.StatusNotifyIcon)btn.Tag;
            icon.Activate();
        }

        /// <summary>
        /// Builds a taskbar-less fixed dialog sized to the content and places it so its
        /// bottom-right corner sits at the top-right corner of the icon's button on screen.
        /// Example: a button with top-left at screen (500, 700) and width 40, and a dialog 200 by
        /// 150 pixels overall, gives location (340, 550). If the icon has no button here, the
        /// anchor is the bottom-right of the working area.
        /// </summary>
        public System.Windows.Forms.Form GetBallonWindow(RMSLib.App.StatusNotifyIcon icon, Control content)
        {
            Form f = new Form();
            f.ShowInTaskbar = false;
            f.FormBorderStyle = FormBorderStyle.FixedDialog;
            f.ShowIcon = false;
            f.MinimizeBox = false;
            f.MaximizeBox = false;
            f.StartPosition = FormStartPosition.Manual;
            f.ClientSize = content.Size;
            f.Controls.Add(content);
            ToolStripButton btnNotify;
            m_notifyButtons.TryGetValue(icon, out btnNotify);

            Point loc;
            if (btnNotify == null)
            {
                loc = new Point(SystemInformation.WorkingArea.Right, SystemInformation.WorkingArea.Bottom);
            }
            else {
                // Bounds are relative to the strip, so they are converted to screen coordinates
                // before the width is added to reach the button's right edge.
                loc = statusStrip1.PointToScreen(btnNotify.Bounds.Location);
                loc.X += btnNotify.Bounds.Width;
            }
            // Width and Height include the dialog border, so the whole window, not only the
            // content, ends above and left of the anchor.
            loc.X -= f.Width;
            loc.Y -= f.Height;
            f.Location = loc;
            return f;
        }

        /// <summary>
        /// Replaces the message source; null throws ArgumentNullException, and the new manager's
        /// latest updated message is shown at once.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public RMSLib.App.StatusMessageMgr Messages
        {
            get { return m_messages; }
            set {
                if (value == null) throw new ArgumentNullException("Messages");
                // The old manager is always unsubscribed before the handler is added again, so
                // assigning the same manager twice leaves one handler attached.
                if (m_messages != null)
                {
                    m_messages.Updated -= new EventHandler<RMSLib.App.StatusMessageMgr.UpdatedEventArgs>(m_manager_Updated);
                }
                m_messages = value;
                m_messages.Updated += new EventHandler<RMSLib.App.StatusMessageMgr.UpdatedEventArgs>(m_manager_Updated);
                this.SetActiveMessage(m_messages.GetLatestUpdated());
            }
        }
        /// <summary>
        /// Added or updated messages become active at once; on removal the bar falls back to the
        /// manager's latest updated message, which may be null and then clears the bar. Other
        /// update types are ignored.
        /// </summary>
        private void m_manager_Updated(object sender, RMSLib.App.StatusMessageMgr.UpdatedEventArgs e)
        {
            if ((e.UpdateType == RMSLib.App.StatusMessageMgr.UpdateType.Added) || (e.UpdateType == RMSLib.App.StatusMessageMgr.UpdateType.Updated))
            {
                SetActiveMessage(e.Message);
            }
            else if (e.UpdateType == RMSLib.App.StatusMessageMgr.UpdateType.Removed) 
            {
                RMSLib.App.StatusMessage msg = m_messages.GetLatestUpdated();
                this.SetActiveMessage(msg);
            }
        }

        /// <summary>
        /// Read-only; it changes only through SetActiveMessage.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public RMSLib.App.StatusMessage ActiveMessage
        {
            get { return m_activeMessage; }
        }
        
        /// <summary>
        /// Stores the message, redraws, then speaks its SpeechText; the speech call runs on
        /// whatever thread raised the change, since only UpdateMessage marshals to the UI thread.
        /// </summary>
        private void SetActiveMessage(RMSLib.App.StatusMessage msg)
        {
            m_activeMessage = msg;
            UpdateMessage();

            if (msg != null)
            {
                Speak(msg.SpeechText);
            }
        }
        
        /// <summary>
        /// Off the UI thread it queues itself with BeginInvoke and returns; the queued call reads
        /// m_activeMessage when it runs, so if several changes arrive first only the newest is
        /// drawn.
        /// </summary>
        private void UpdateMessage()
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new MethodInvoker(UpdateMessage));
                return;
            }
            RMSLib.App.StatusMessage msg = m_activeMessage;
            m_btnAction.Visible = msg != null;

            if (msg != null)
            {
                // The message's own icon and text win over the type defaults; the colors always
                // come from the type.
                labActiveMsg.Image = (msg.Icon == null) ? GetDefaultIcons(msg.Type) : msg.Icon;
                labActiveMsg.Text = (msg.Text == null) ? string.Empty : msg.Text;
                labActiveMsg.BackColor = labActiveMsg.BackColor = GetDefaultBkgrndColor(msg.Type);
                labActiveMsg.ForeColor = GetDefaultForeColor(msg.Type);

                m_btnAction.Text = (msg.ActionButtonText == null) ? string.Empty : msg.ActionButtonText;
                // The action button shows only when its text is non-empty and the message asks for
                // it; enabled state and image are copied either way.
                m_btnAction.Visible = (m_btnAction.Text.Length > 0 && msg.ActionButtonVisible);
                m_btnAction.Enabled = msg.ActionButtonEnabled;
                m_btnAction.Image = msg.ActionButtonImage;
            }
            else 
            {
                // With no message the label is blanked and takes the control's background; the
                // action button was already hidden above.
                labActiveMsg.Text = string.Empty;
                labActiveMsg.Image = null;
                labActiveMsg.BackColor = this.BackColor;
            }
        }
        
        /// <summary>
        /// Warning and Critical have their own icons; every other type gets the info icon.
        /// </summary>
        public Image GetDefaultIcons(GenLib.Utils.StatusMessageType type)
        {
            switch (type)
            {
                case GenLib.Utils.StatusMessageType.Warning:
                    return Properties.Resources.Gnome_Dialog_Warning_32;
                case GenLib.Utils.StatusMessageType.Critical:
                    return Properties.Resources.Gnome_Emblem_Important_32;
            }
            return Properties.Resources.info_32;
        }

        /// <summary>
        /// Critical is red, Warning yellow, and any other type transparent.
        /// </summary>
        public Color GetDefaultBkgrndColor(GenLib.Utils.StatusMessageType type)
        {
            switch (type)
            {
                case GenLib.Utils.StatusMessageType.Critical:
                    return Color.Red;
                case GenLib.Utils.StatusMessageType.Warning:
                    return Color.Yellow;
            }
            return Color.Transparent;
        }

        /// <summary>
        /// White on red for Critical, black on yellow for Warning; other types use the control's
        /// own ForeColor.
        /// </summary>
        public Color GetDefaultForeColor(GenLib.Utils.StatusMessageType type)
        {
            switch (type)
            {
                case GenLib.Utils.StatusMessageType.Critical:
                    return Color.White;
                case GenLib.Utils.StatusMessageType.Warning:
                    return Color.Black;
            }
            return this.ForeColor;
        }

        /// <summary>
        /// Runs the action of whichever message is active at click time; with none, the click does
        /// nothing.
        /// </summary>
        private void btnAction_Click(object sender, EventArgs e)
        {
            if (m_activeMessage != null)
            {
                m_activeMessage.DoAction();
            }
        }

        /// <summary>
        /// Called every 500 ms. The flag alternates, so each flickering element spends one tick in
        /// its plain look and the next in its decorated look, a one-second cycle. On the plain tick
        /// a flickering message takes the control's colors and flickering icons lose their overlay;
        /// on the other tick UpdateMessage restores the type colors and overlays are redrawn.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            if (m_flickerFlag)
            {
                if (m_activeMessage != null && m_activeMessage.Flicker)
                {
                    labActiveMsg.BackColor = this.BackColor;
                    labActiveMsg.BackColor = this.BackColor;
                    labActiveMsg.ForeColor = this.ForeColor;
                }

                foreach (ToolStripButton btn in m_notifyButtons.Values)
                {
                    RMSLib.App.StatusNotifyIcon icon = btn.Tag as RMSLib.App.StatusNotifyIcon;
                    if (icon.FlickerOverlay) 
                    {
                        this.UpdateNotifyButton(btn, icon, false); 
                    }
                }
            }
            else
            {
                if (m_activeMessage != null && m_activeMessage.Flicker)
                {
                    this.UpdateMessage();
                }

                foreach (ToolStripButton btn in m_notifyButtons.Values)
                {
                    RMSLib.App.StatusNotifyIcon icon = btn.Tag as RMSLib.App.StatusNotifyIcon;
                    if (icon.FlickerOverlay)
                    {
                        this.UpdateNotifyButton(btn, icon, true);
                    }
                }
            }
            m_flickerFlag = !m_flickerFlag;
        }

        /// <summary>
        /// Never null once the constructor has run, since the setter rejects null.
        /// </summary>
        RMSLib.App.StatusMessageMgr m_messages;
        RMSLib.App.StatusMessage m_activeMessage;
        /// <summary>
        /// False on the first tick, so that tick takes the branch that redraws the message and the
        /// overlays.
        /// </summary>
        bool m_flickerFlag;

        string m_msgSpeaking = string.Empty;
        private Cydelio.mvMapApp m_mapApp;
        /// <summary>
        /// Null or empty text is skipped; the speech object is created and initialised on the first
        /// non-empty message and reused afterwards.
        /// </summary>
        private void Speak(string msg)
        {
            if (string.IsNullOrEmpty(msg))
            {
                return;
            }
            if (m_mapApp == null) {
                m_mapApp = new Cydelio.mvMapApp();
                m_mapApp.InitLocal();
            }
            m_mapApp.Speak(msg);
        }

        private void MessageBarAdv_BackColorChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Disposing components also disposes timer1, which was created in that container;
        /// unsubscribing stops the manager from calling into, and holding on to, this disposed
        /// control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            if (disposing && (m_mapApp != null))
            {
                m_mapApp.Dispose();
            }
            if (disposing && (m_messages != null))
            {
                m_messages.Updated -= new EventHandler<RMSLib.App.StatusMessageMgr.UpdatedEventArgs>(m_manager_Updated);
            }
            base.Dispose(disposing);
        }
    }
}
