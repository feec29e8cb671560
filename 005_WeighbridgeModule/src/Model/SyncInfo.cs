using System;
using SQLite;

namespace WeighbridgeModule.Model
{
    /// <summary>
    /// Upload/download state of a ticket or photo, kept in its own table (linked by SyncInfoId).
    /// Status follows from the times: an error wins; otherwise the item is Synced when its last upload or download
    /// is at or after its last local change, else LocalModified. An item never uploaded nor downloaded is newly created.
    /// </summary>
    [Serializable]
    public class SyncInfo
    {
        /// <summary>
        /// Server errors that uploading again cannot fix start with this text.
        /// </summary>
        public static string CriticalErrorPrefix = "CRITICAL ERROR";

        [PrimaryKey, AutoIncrement]
        public int? Id { get; set; }

        public DateTime? LocalModifiedTimeUTC { get; set; }

        public DateTime? UploadTimeUTC { get; set; }

        public DateTime? DownloadTimeUTC { get; set; }

        public string LastError { get; set; }

        public bool DoNotRetry { get; set; }

        public bool InProgress { get; set; }

        public bool LastErrorIsCritical
        {
            get { return LastError != null && LastError.StartsWith(CriticalErrorPrefix); }
        }

        public bool IsNewlyCreated
        {
            get { return UploadTimeUTC == null && DownloadTimeUTC == null; }
        }

        public SyncStatus Status
        {
            get
            {
                if (!string.IsNullOrEmpty(LastError))
                {
                    return SyncStatus.ErrorOccured;
                }
                DateTime synced = Max(UploadTimeUTC, DownloadTimeUTC) ?? DateTime.MinValue;
                if (!IsNewlyCreated && synced >= (LocalModifiedTimeUTC ?? DateTime.MinValue))
                {
                    return SyncStatus.Synced;
                }
                return SyncStatus.LocalModified;
            }
        }

        public void StartSync()
        {
            InProgress = true;
        }

        public void EndSync()
        {
            InProgress = false;
        }

        public void ResetLastError()
        {
            LastError = null;
            DoNotRetry = false;
        }

        /// <summary>
        /// Forgets the last download, so the item is no longer shown as synced until it is downloaded again.
        /// </summary>
        public void MarkAsOutOfDate()
        {
            DownloadTimeUTC = null;
        }

        /// <summary>
        /// Takes the later of each time from another copy of the same item, and its error when this copy has none.
        /// </summary>
        public void Merge(SyncInfo other)
        {
            if (other == null) return;
            Id = Id ?? other.Id;
            LocalModifiedTimeUTC = Max(LocalModifiedTimeUTC, other.LocalModifiedTimeUTC);
            UploadTimeUTC = Max(UploadTimeUTC, other.UploadTimeUTC);
            DownloadTimeUTC = Max(DownloadTimeUTC, other.DownloadTimeUTC);
            if (string.IsNullOrEmpty(LastError))
            {
                LastError = other.LastError;
                DoNotRetry = other.DoNotRetry;
            }
        }

        private static DateTime? Max(DateTime? a, DateTime? b)
        {
            if (a == null) return b;
            if (b == null) return a;
            return a > b ? a : b;
        }

        public override string ToString()
        {
            return string.Format("Id:{0}, Status:{1}, Modified:{2:s}, Uploaded:{3:s}, Downloaded:{4:s}, InProgress:{5}, DoNotRetry:{6}, Error:\"{7}\"",
                Id, Status, LocalModifiedTimeUTC, UploadTimeUTC, DownloadTimeUTC, InProgress, DoNotRetry, LastError);
        }
    }
}
