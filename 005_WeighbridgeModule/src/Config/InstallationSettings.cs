using System;

namespace WeighbridgeModule.Config
{
    /// <summary>
    /// Settings of this installation (server, company and site), kept in Installation.xml. The site name and
    /// branch are written at login from the server's data.
    /// </summary>
    [Serializable]
    public class InstallationSettings
    {
        /// <summary>
        /// Made once and kept in the file; identifies this installation in the crash reports.
        /// </summary>
        public string UniqueId { get; set; } = Guid.NewGuid().ToString();

        public string ServerUrl { get; set; }

        public string Company { get; set; }

        /// <summary>
        /// The site's vendor number as text, e.g. "400.0" (the server's vendor number written as "0.0##").
        /// </summary>
        public string SiteNumber { get; set; }

        public string BranchTitles { get; set; }

        public string ScaleSiteName { get; set; }

        public string SiteBranchId { get; set; }

        public string SiteBranchName { get; set; }

        public string ReadableSiteInfo
        {
            get { return string.IsNullOrEmpty(ScaleSiteName) ? SiteNumber : string.Format("{0} ({1})", ScaleSiteName, SiteNumber); }
        }

        public string ReadableBranchInfo
        {
            get { return string.IsNullOrEmpty(SiteBranchName) ? BranchTitles : SiteBranchName; }
        }
    }
}
