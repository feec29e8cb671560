using System;
using System.Linq;
using SQLite;
using WeighbridgeModule.Repository;

#pragma warning disable CS0162,CS0618
namespace WeighbridgeModule.Model
{
    [Serializable()]
    class Photo
    {
        private string m_fileName;
        public string Category { get; set; } = string.Empty;
        /// <summary>
        /// Set when the object is constructed, including when it is loaded from storage, and has no
        /// setter.
        /// </summary>
        DateTime m_generationTimeUTC = DateTime.UtcNow;

        public Photo()
        {
            Sync = new SyncInfo();
        }
        /// <summary>
        /// Nullable so a photo not yet inserted has no id until SQLite assigns one.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int? Id { get; set; }
        /// <summary>
        /// This is the ID from SINK. In the future, it could also be the external Guid from third party web system
        /// </summary>
        public string IdFromServer { get; set; }
        public string TicketNumber { get; set; }
        public bool Deleted { get; set; }

        /// <summary>
        /// Not stored in the table; the link is kept through SyncInfoId.
        /// </summary>
        [Ignore]
        public SyncInfo Sync { get; set; }
        public int SyncInfoId { get; set; }
        public SyncStatus SyncStatus { get; set; }

        public DateTime GenerationTimeUTC
        {
            get
            {
                return m_generationTimeUTC;
            }
        }
        /// <summary>
        /// The file name must be unique across stored photos.
        /// </summary>
        [Unique]
        public string FileName { get => m_fileName; set => m_fileName = value; }
        /// <summary>
        /// Local version when the file is taken on light station
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// Server version when the file is synced, which points to a download link
        /// </summary>
        public string DownloadLink { get; set; }

        [Ignore]
        public bool IsDownloading { get; set; }
    }
}
