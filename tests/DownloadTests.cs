/*
 * Runs an HttpListener on a free loopback port in the background. It serves 100,000 seeded random
 * bytes at /installer.exe and a 404 for any other path, and stores each request's user agent in a
 * field. The two tests point InstallerDownloadService at it, then check what its events reported,
 * the file it wrote and the stored user agent. Dispose closes the listener, which ends the serving
 * loop.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using BelsaRen.Common;
using Xunit;

namespace BelsaRen.Tests
{
    public class DownloadTests : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _baseUrl;
        private readonly byte[] _content = new byte[100_000];
        private string _userAgent;

        public DownloadTests()
        {
            // Seed 1 gives the same bytes on every run.
            new Random(1).NextBytes(_content);
            // Binding port 0 makes the OS choose a free port, which is read back and released so
            // the HttpListener can take it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _baseUrl = $"http://127.0.0.1:{port}/";
            _listener.Prefixes.Add(_baseUrl);
            _listener.Start();
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                var context = await _listener.GetContextAsync();
                // Overwritten on every request, so after a test's single download it holds that
                // download's agent.
                _userAgent = context.Request.UserAgent;
                if (context.Request.Url.AbsolutePath == "/installer.exe")
                {
                    // The length must be set before the first write, because the headers are sent
                    // with it.
                    context.Response.ContentLength64 = _content.Length;
                    await context.Response.OutputStream.WriteAsync(_content);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                // Closing ends the response, including the 404, which has no body.
                context.Response.Close();
            }
        }

        public void Dispose() => _listener.Close();

        [Fact]
        public async Task DownloadsTheFileWithProgressAndTheInstallersUserAgent()
        {
            var path = Path.GetTempFileName();
            var service = new InstallerDownloadService();
            double progress = 0;
            AsyncCompletedEventArgs completed = null;
            service.DownloadProgressChanged += (_, e) => progress = e.ProgressPercentage;
            service.DownloadFileCompleted += (_, e) => completed = e;

            await service.DownloadFileTaskAsync(_baseUrl + "installer.exe", path);

            Assert.Null(completed.Error);
            Assert.Equal(_content, File.ReadAllBytes(path));
            Assert.Equal(100, progress);
            Assert.StartsWith("OfferGooseWindows/1.3.0.0/softwareApp/", _userAgent);
            Assert.Equal(service.Options.RequestConfiguration.UserAgent, _userAgent);
        }

        [Fact]
        public async Task ReportsAnErrorForAMissingFile()
        {
            var service = new InstallerDownloadService();
            AsyncCompletedEventArgs completed = null;
            service.DownloadFileCompleted += (_, e) => completed = e;

            // missing.exe falls into the 404 branch, yet the await must still return; the failure
            // shows up only in the completed event's Error.
            await service.DownloadFileTaskAsync(_baseUrl + "missing.exe", Path.GetTempFileName());

            Assert.IsType<WebException>(completed.Error);
            Assert.False(completed.Cancelled);
        }
    }
}
