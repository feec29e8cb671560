/*
 * Holds one status line with its type, texts, icon, flicker flag and an optional action button,
 * keyed by a fixed Id. Every setter ignores an unchanged value; otherwise it calls
 * OnPropertyChanged, which raises Updated only while AutoUpdate is on. StatusMessageMgr listens to
 * Updated to relay changes. UpdateAction and Reset change several fields but raise Updated once,
 * so listeners never see a half-set button. Activate and DoAction only raise their events for
 * listeners.
 */
using System;
using System.Windows.Forms;
using GenLib.Utils;

namespace RMSLib.App
{
    public class StatusMessage
    {
        public readonly string Id;

        private StatusMessageType m_type = StatusMessageType.None;

        private string m_text;
        private string m_detailText;
        private string m_speechText;

        private bool m_actionButtonEnabled = true;
        private bool m_actionButtonVisible = false;
        private string m_actionButtonText;
        private System.Drawing.Image m_actionButtonImage;

        private System.Drawing.Image m_icon;

        private bool m_flicker = false;

        public object Tag;

        public StatusMessage(string id, string text)
        {
            this.Id = id;
            // Set through the property, but no handler can be attached yet, so construction raises
            // no Updated.
            this.Text = text;
        }

        public void Reset()
        {
            // Writes the fields directly so no per-field events fire, then raises one Updated
            // regardless of AutoUpdate. Texts become empty strings, not null, and the action
            // handler is dropped.
            m_text = string.Empty;
            m_speechText = string.Empty;

            m_icon = null;

            m_flicker = false;

            m_type = StatusMessageType.None;

            m_detailText = string.Empty;

            m_actionButtonEnabled = true;
            m_actionButtonVisible = false;
            m_actionButtonText = string.Empty;
            m_actionButtonImage = null;

            m_action = null;

            Update();
        }

        public StatusMessageType Type
        {
            get { return m_type; }
            set
            {
                if (m_type == value)
                    return;

                m_type = value;
                OnPropertyChanged();
            }
        }

        public string Text
        {
            get { return m_text; }
            set
            {
                // Strings compare by value, so assigning equal text raises nothing; the image
                // setters compare references.
                if (m_text == value)
                    return;

                m_text = value;
                OnPropertyChanged();
            }
        }

        public string DetailText
        {
            get { return m_detailText; }
            set
            {
                if (m_detailText == value)
                    return;

                m_detailText = value;
                OnPropertyChanged();
            }
        }

        public string SpeechText
        {
            get { return m_speechText; }
            set
            {
                if (m_speechText == value)
                    return;

                m_speechText = value;
                OnPropertyChanged();
            }
        }

        public event EventHandler Activated;
        /// <summary>
        /// Activated is raised with null event data; no state changes here.
        /// </summary>
        public void Activate()
        {
            if (Activated != null)
                Activated(this, null);
        }

        #region Action Button
        public bool ActionButtonVisible
        {
            get { return m_actionButtonVisible; }
            set
            {
                if (m_actionButtonVisible == value)
                    return;

                m_actionButtonVisible = value;
                OnPropertyChanged();
            }
        }

        public bool ActionButtonEnabled
        {
            get { return m_actionButtonEnabled; }
            set
            {
                if (m_actionButtonEnabled == value)
                    return;

                m_actionButtonEnabled = value;
                OnPropertyChanged();
            }
        }

        public string ActionButtonText
        {
            get { return m_actionButtonText; }
            set
            {
                if (m_actionButtonText == value)
                    return;

                m_actionButtonText = value;
                OnPropertyChanged();
            }
        }

        public System.Drawing.Image ActionButtonImage
        {
            get { return m_actionButtonImage; }
            set
            {
                if (m_actionButtonImage == value)
                    return;

                m_actionButtonImage = value;
                OnPropertyChanged();
            }
        }

        private EventHandler m_action;
        /// <summary>
        /// Holds at most one handler: adding replaces the current one, and removing clears it
        /// whichever handler is given.
        /// </summary>
        public event EventHandler Action
        {
            add { m_action = value; }
            remove { m_action = null; }
        }

        public void DoAction()
        {
            if (m_action != null)
                m_action(this, null);
        }

        public void UpdateAction(System.Drawing.Image image, string text, bool enabled, EventHandler action)
        {
            // AutoUpdate is off while the three properties are set, so their changes raise
            // nothing. The previous setting is then restored and one Updated is raised, even when
            // nothing changed. The handler is stored directly, replacing any earlier one.
            bool temp = m_autoUpdate;
            AutoUpdate = false;
            ActionButtonImage = image;
            ActionButtonText = text;
            ActionButtonEnabled = enabled;
            m_action = action;
            AutoUpdate = temp;
            Update();
        }
        #endregion

        public System.Drawing.Image Icon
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

        public bool Flicker
        {
            get { return m_flicker; }
            set
            {
                if (m_flicker == value)
                    return;

                m_flicker = value;
                OnPropertyChanged();
            }
        }

        private bool m_autoUpdate = true;
        /// <summary>
        /// When false, setters change state silently, and a later Update call publishes the
        /// changes.
        /// </summary>
        public bool AutoUpdate
        {
            get { return m_autoUpdate; }
            set { m_autoUpdate = value; }
        }

        /// <summary>
        /// Set when the object is created; CompareLastUpdated and StatusMessageMgr.GetLatestUpdated
        /// order messages by it.
        /// </summary>
        internal DateTime LastUpdated = DateTime.Now;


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

        public static int CompareLastUpdated(StatusMessage a, StatusMessage b)
        {
            // Nulls sort before any message; otherwise the older LastUpdated sorts first.
            if (a == null && b == null)
                return 0;
            if (a == null)
                return -1;
            if (b == null)
                return 1;

            return a.LastUpdated.CompareTo(b.LastUpdated);
        }
    }
}
