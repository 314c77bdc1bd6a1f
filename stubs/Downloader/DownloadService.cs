// Stand-in for the Downloader package, which is not served here. It keeps only the members
// that BelsaRen calls: one plain HTTP download into a file, with the configured User-Agent,
// per-read timeout and retries; chunking and parallel options are kept as plain properties.
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace Downloader
{
    public class RequestConfiguration
    {
        public string UserAgent { get; set; }
    }

    public class DownloadConfiguration
    {
        public int BufferBlockSize { get; set; } = 8192;
        public int ChunkCount { get; set; } = 1;
        public int MaxTryAgainOnFailover { get; set; }
        public bool ParallelDownload { get; set; }
        public int ParallelCount { get; set; } = 1;
        public int Timeout { get; set; } = 100000; // 毫秒, 每次读取流的超时
        public bool RangeDownload { get; set; }
        public long MinimumSizeOfChunking { get; set; }
        public bool ReserveStorageSpaceBeforeStartingDownload { get; set; }
        public RequestConfiguration RequestConfiguration { get; set; } = new RequestConfiguration();
    }

    public class DownloadProgressChangedEventArgs : EventArgs
    {
        public DownloadProgressChangedEventArgs(long receivedBytesSize, long totalBytesToReceive)
        {
            ReceivedBytesSize = receivedBytesSize;
            ProgressPercentage = totalBytesToReceive > 0 ? receivedBytesSize * 100.0 / totalBytesToReceive : 0;
        }

        public long ReceivedBytesSize { get; }
        public double ProgressPercentage { get; }
    }

    public class DownloadService : IDisposable
    {
        private volatile bool _cancelled;
        private volatile HttpWebRequest _request;

        public DownloadConfiguration Options { get; set; } = new DownloadConfiguration();

        public event EventHandler<DownloadProgressChangedEventArgs> DownloadProgressChanged;
        public event EventHandler<AsyncCompletedEventArgs> DownloadFileCompleted;

        /// <summary>
        /// 下载到文件; 失败不抛出, 由 DownloadFileCompleted 的 Error 报告.
        /// </summary>
        public Task DownloadFileTaskAsync(string address, string fileName)
        {
            _cancelled = false;
            return Task.Run(() =>
            {
                Exception error = null;
                for (var attempt = 0; attempt <= Options.MaxTryAgainOnFailover && !_cancelled; attempt++)
                {
                    try
                    {
                        Download(address, fileName);
                        error = null;
                        break;
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }
                }
                DownloadFileCompleted?.Invoke(this, new AsyncCompletedEventArgs(_cancelled ? null : error, _cancelled, null));
            });
        }

        public void CancelAsync()
        {
            _cancelled = true;
            _request?.Abort();
        }

        public void Dispose()
        {
            _request?.Abort();
        }

        private void Download(string address, string fileName)
        {
            var request = (HttpWebRequest)WebRequest.Create(address);
            request.UserAgent = Options.RequestConfiguration?.UserAgent;
            request.Timeout = Options.Timeout;
            request.ReadWriteTimeout = Options.Timeout;
            _request = request;

            using (var response = request.GetResponse())
            using (var input = response.GetResponseStream())
            using (var output = File.Create(fileName))
            {
                var buffer = new byte[Math.Max(Options.BufferBlockSize, 1)];
                long received = 0;
                int read;
                while (!_cancelled && (read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    output.Write(buffer, 0, read);
                    received += read;
                    DownloadProgressChanged?.Invoke(this, new DownloadProgressChangedEventArgs(received, response.ContentLength));
                }
            }
        }
    }
}
