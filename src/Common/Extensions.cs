/*
 * Formats byte counts as readable sizes and sets up a download service for fetching the installer.
 * InstallerDownloadService sets its options once, in its constructor. The request user agent is
 * built at that moment from a fixed prefix and a SHA-256 digest of that prefix joined with the
 * current UTC day, so the agent string changes from one day to the next.
 */
using log4net;
using System;
using System.Security.Cryptography;
using System.IO;
using Downloader;
using System.Text;
namespace BelsaRen.Common
{
    public static class Extensions
    {
        /// <summary>
        /// Divides by 1024 until the value falls below 1024. The loop increment runs only when the
        /// break is skipped, so i points at the unit for the final value. For example, 1536 becomes
        /// 1.5 with i = 1, giving "1.50 KB", and anything under 1024 stays in "B".
        /// </summary>
        public static string ToShortFormatSize(this double size)
        {
            var units = new string[] { "B", "KB", "MB", "GB", "TB", "PB" };
            int i = 0;
            for (; i < units.Length; size /= 1024, i++)
            {
                if (size < 1024)
                {
                    break;
                }
            }
            return size.ToString("0.00") + " " + units[i];
        }
    }
    public class InstallerDownloadService : DownloadService
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(InstallerDownloadService));

        public InstallerDownloadService()
        {
            // The user agent is computed here and never again, so an instance built before
            // midnight UTC keeps sending the previous day's digest.
            Options = new DownloadConfiguration()
            {
                BufferBlockSize = 10240,
                ChunkCount = 6, // file parts to download
                MaxTryAgainOnFailover = 5, // the maximum number of times to fail
                ParallelDownload = true, // download parts of file as parallel or not
                ParallelCount = 6, // number of parallel downloads
                Timeout = 3000, // timeout (millisecond) per stream block reader
                RangeDownload = false,
                MinimumSizeOfChunking = 4096, // minimum size of single chunk
                ReserveStorageSpaceBeforeStartingDownload = true,
                RequestConfiguration = new RequestConfiguration()
                {
                    UserAgent = CreateC1()
                }
            };
        }
        private string UserAgentPrefix => "OfferGooseWindows/1.3.0.0/softwareApp/";
        /// <summary>
        /// The result is the prefix, then the uppercase hex SHA-256 of the prefix plus the UTC date
        /// as yyyyMMdd (64 characters once the dashes are removed), then a fixed suffix. If hashing
        /// throws, a warning is logged and c stays empty, so the prefix is followed directly by the
        /// suffix.
        /// </summary>
        private string CreateC1()
        {
            string c = string.Empty;

            try
            {
                string baseString = UserAgentPrefix;
                var timestamp = DateTimeOffset.UtcNow.ToString("yyyyMMdd");


                using (var sha256 = SHA256.Create())
                {
                    c = BitConverter.ToString(sha256.ComputeHash(Encoding.UTF8.GetBytes(baseString + timestamp))).Replace("-", "").ToUpper();
                }
            }
            catch (Exception ex)
            {
                log.Warn("Error creating C1 value", ex);
            }

            return UserAgentPrefix + c + "/75513184";
        }
    }
}
