/*
 * One tag as a reader reports it, and the event arguments the readers raise: the tags of one
 * report (TagDetected) and the change of the reader's tag list (TagListUpdated).
 */
using System;
using System.Collections.Generic;

namespace GenLib.Periphery.Rfid
{
    public class RfidTag
    {
        public string TagID { get; set; }
        public double PeakRssiInDbm { get; set; }
        public int AntennaPortNumber { get; set; }
        public DateTime TimeLastSeenUTC { get; set; } = DateTime.UtcNow;

        public override string ToString()
        {
            return string.Format("{0} (antenna {1}, {2} dBm)", TagID, AntennaPortNumber, PeakRssiInDbm);
        }
    }

    public class RfidTagEventArgs : EventArgs
    {
        public List<RfidTag> Tags { get; } = new List<RfidTag>();
    }

    /// <summary>
    /// Updated is true when tags were added to or removed from the list; TagsAdded holds the new
    /// ones only.
    /// </summary>
    public class TagListUpdatedEventArgs : EventArgs
    {
        public TagListUpdatedEventArgs(bool updated, List<RfidTag> tagsAdded)
        {
            Updated = updated;
            TagsAdded = tagsAdded ?? new List<RfidTag>();
        }

        public bool Updated { get; }
        public List<RfidTag> TagsAdded { get; }
    }

    public enum ConnectionStatus { Disconnected, Connecting, Connected }
}
