/*
 * Keeps status messages by id in one dictionary and re-raises their changes as a single Updated
 * event tagged Added, Updated or Removed. Reading an unknown id creates an empty message, so
 * callers fetch a message and then fill it in. Every stored message is subscribed to while it
 * stays in the collection. Global is one lazily created shared instance, and General is the
 * message under the fixed GeneralID key.
 */
using System;
using System.Collections.Generic;

namespace RMSLib.App
{
    public class StatusMessageMgr
    {
        public class UpdatedEventArgs : EventArgs
        {
            public readonly UpdateType UpdateType;
            public readonly StatusMessage Message;

            public UpdatedEventArgs(StatusMessage msg, UpdateType type)
            {
                this.UpdateType = type;
                this.Message = msg;
            }
        }

        /// <summary>
        /// Type of update
        /// </summary>
        public enum UpdateType
        {
            /// <summary>
            /// New message is added to collection
            /// </summary>
            Added,

            /// <summary>
            /// There is an update in an existing message
            /// </summary>
            Updated,

            /// <summary>
            /// A message is removed from collection
            /// </summary>
            Removed,
        }

        public event EventHandler<UpdatedEventArgs> Updated;

        public static readonly string GeneralID = "{AEF67C06-D311-404c-8370-1FF16BF1EA35}";

        public StatusMessage General {
            get {
                // Reading General creates it on first use and raises Added.
                return this[GeneralID];
            }
        }

        public StatusMessage this[string id]
        {
            get
            {
                if (id == null)
                    throw new ArgumentNullException("id");

                StatusMessage msg = null;
                m_msg.TryGetValue(id, out msg);
                // Creation raises Added with an empty message; text set afterward arrives as
                // Updated.
                if (msg == null) {
                    msg = new StatusMessage(id, string.Empty);
                    m_msg.Add(id, msg);
                    msg.Updated += new EventHandler(msg_Updated);
                    OnUpdated(msg, UpdateType.Added);
                }

                return msg;
            }
            set
            {
                if (id == null)
                    throw new ArgumentNullException("id");
                if (value == null)
                    throw new ArgumentNullException("value");
                // A message already stored under any id is ignored; otherwise it is stored and
                // subscribed, without an Added event.
                if (!m_msg.ContainsValue(value))
                {
                    StatusMessage old;
                    if (m_msg.TryGetValue(id, out old))
                        old.Updated -= new EventHandler(msg_Updated);
                    m_msg[id] = value;
                    value.Updated += new EventHandler(msg_Updated);
                }
            }
        }

        public void Remove(string id)
        {
            if (id == null)
                return;

            StatusMessage msg;
            if (m_msg.TryGetValue(id, out msg))
            {
                m_msg.Remove(id);
                // A new delegate for the same method and instance matches the subscribed one, so
                // this detaches it.
                msg.Updated -= new EventHandler(msg_Updated);
                OnUpdated(msg, UpdateType.Removed);
            }
        }

        private void msg_Updated(object sender, EventArgs e)
        {
            // Every change to a stored message surfaces here as UpdateType.Updated.
            OnUpdated(sender as StatusMessage, UpdateType.Updated);
        }

        private void OnUpdated(StatusMessage msg, UpdateType type)
        {
            if (Updated != null)
            {
                UpdatedEventArgs args = new UpdatedEventArgs(msg, type);
                Updated(this, args);
            }
        }

        public StatusMessage GetLatestUpdated()
        {
            return GetLatestUpdated(true);
        }

        public StatusMessage GetLatestUpdated(bool higherLevelFirst)
        {
            StatusMessage ret = null;
            DateTime latestTime = DateTime.MinValue;
            foreach (StatusMessage m in m_msg.Values)
            {
                // Takes a message if it is newer than the current pick or, with higherLevelFirst,
                // if its Type is above the pick's, so of two messages of one Type the newer one
                // is kept. In that second case latestTime can move back to an older time. An empty
                // collection returns null.
                if (m.LastUpdated > latestTime
                    || (higherLevelFirst && ret != null && ret.Type < m.Type))
                {
                    latestTime = m.LastUpdated;
                    ret = m;
                }
            }
            return ret;
        }

        public StatusMessage[] GetAllMessages()
        {
            StatusMessage[] ret = new StatusMessage[m_msg.Count];
            m_msg.Values.CopyTo(ret, 0);
            // Sorted oldest first by LastUpdated, with nulls ahead.
            Array.Sort(ret, StatusMessage.CompareLastUpdated);
            return ret;
        }

        private Dictionary<string, StatusMessage> m_msg = new Dictionary<string, StatusMessage>();

        private static StatusMessageMgr m_global;
        public static StatusMessageMgr Global
        {
            get
            {
                // Created on the first read; later reads return the same instance.
                if (m_global == null)
                    m_global = new StatusMessageMgr();
                return m_global;
            }
        }
    }
}
