using System;

namespace GalbeFen.Software
{
    [Serializable]
    public class VersionCheckResult
    {
        /// <summary>
        /// Leaves every property at its default: both flags false, both version strings null,
        /// DownloadId Guid.Empty and FileSizeKb 0.
        /// </summary>
        public VersionCheckResult()
        {
        }

        /// <summary>
        /// Treats the checked version as also the latest, with DownloadId Guid.Empty, Public true
        /// and FileSizeKb 0; for example (true, "1.2") yields CheckVersion and LatestVersion both
        /// "1.2".
        /// </summary>
        public VersionCheckResult(bool isCurrent, string checkVersion)
            : this(isCurrent, checkVersion, checkVersion, Guid.Empty, true, 0d)
        {
        }

        public VersionCheckResult(bool isCurrent, string checkVersion, string latestVersion,
        Guid downloadId, bool isPublic, double fileSizeKb)
        {
            this.IsCurrent = isCurrent;
            this.CheckVersion = checkVersion;
            this.LatestVersion = latestVersion;
            this.DownloadId = downloadId;
            this.Public = isPublic;
            this.FileSizeKb = fileSizeKb;
        }

        public bool IsCurrent { get; set; }
        public string CheckVersion { get; set; }
        public string LatestVersion { get; set; }
        public Guid DownloadId { get; set; }
        public double FileSizeKb { get; set; }
        public bool Public { get; set; }
    }
}
