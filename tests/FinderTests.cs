/*
 * Starts an in-process finder server with a requests-per-second limit and points the client at it
 * through BELSAREN_FINDER_URL. Each test fires FinderUtils or FinderSender send calls without
 * awaiting them, then polls the server's Accepted messages and Answers status codes until the
 * expected traffic arrives. The constructor sets Config's channel and campaign before every test,
 * so the header, user and params can be checked against them. The tests also check time rounding,
 * retry after a 429 and no retry after a 400.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using BelsaRen.Common;
using BelsaRen.Configs;
using BelsaRen.Finder;
using BelsaRen.Utils;
using Xunit;

namespace BelsaRen.Tests
{
    public class FinderTests
    {
        private const string CampaignId = "20261219";

        public FinderTests()
        {
            // FinderSender keeps the header and the user id for the whole process: every test sets the same.
            Config.Channel = "store";
            Config.WebCampaign = new WebCampaign { ID = CampaignId };
        }

        private static FinderServer.Server Start(int requestsPerSecond)
        {
            var server = new FinderServer.Server(0, requestsPerSecond);
            Environment.SetEnvironmentVariable("BELSAREN_FINDER_URL", server.Url);
            return server;
        }

        /// <summary>
        /// The send calls return before delivery, so this polls every 20 ms and fails the test once
        /// 20 seconds pass.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(20), "the events did not arrive");
                Thread.Sleep(20);
            }
        }

        [Fact]
        public void EveryEventArrivesWithTheProductsNameKeyParamsHeaderAndCampaignUser()
        {
            using var server = Start(100);
            FinderUtils.SendInstallStartEventAsync();
            FinderUtils.SendInstallSuccessEventAsync(12.4, 30.6);
            FinderUtils.SendInstallCancelEventAsync(3.7, 0);
            FinderUtils.SendInstallFailEventAsync(1.2, 2.6, "exit 1603");
            FinderUtils.SendDownloadFailedEventAsync("timeout");
            WaitFor(() => server.Accepted.Count == 5);

            var product = Config.Product;
            // Keyed by event name, so ToDictionary throws if two accepted messages share a name.
            // Each value is the params object, which arrives as a JSON string and is parsed here
            // after the shared fields are checked.
            var events = server.Accepted.ToDictionary(a => (string)a.Message["events"][0]["event"], a =>
            {
                Assert.Equal(product.FinderAppKey, a.AppKey);
                Assert.Equal(product.AppName + "_windows_installer", (string)a.Message["header"]["app_package"]);
                Assert.Equal("store", (string)a.Message["header"]["custom"]["channel"]);
                Assert.Equal(CampaignId, (string)a.Message["user"]["user_unique_id"]);
                Assert.Equal(CampaignId, (string)a.Message["user"]["web_id"]);
                var param = JsonNode.Parse((string)a.Message["events"][0]["params"]).AsObject();
                Assert.Equal(CampaignId, (string)param["ID"]);
                Assert.True(param.ContainsKey("device_unique_id"));
                return param;
            });
            Assert.Equal(CampaignId, FinderUtils.GetUserUniqueId());

            // Install start sends no extra params: its two keys are ID and device_unique_id.
            Assert.Equal(2, events[product.InstallStartEventName].Count);
            // Times are rounded to whole numbers: 12.4 gives 12, 30.6 gives 31, 3.7 gives 4 and
            // 2.6 gives 3.
            Assert.Equal(12, (double)events[product.InstallSuccessEventName]["download_time"]);
            Assert.Equal(31, (double)events[product.InstallSuccessEventName]["install_time"]);
            Assert.Equal(4, (double)events[product.InstallCancelEventName]["download_time"]);
            Assert.Equal(3, (double)events[product.InstallFailEventName]["install_time"]);
            Assert.Equal("exit 1603", (string)events[product.InstallFailEventName]["fail_info"]);
            Assert.Equal("timeout", (string)events[product.DownloadFailedEventName]["fail_info"]);
            Assert.False(events[product.DownloadFailedEventName].ContainsKey("download_time"));
        }

        [Fact]
        public void TooManyRequestsAreRetriedAfterAPauseUntilAccepted()
        {
            using var server = Start(1);
            FinderUtils.SendInstallStartEventAsync();
            FinderUtils.SendDownloadFailedEventAsync("timeout");
            WaitFor(() => server.Accepted.Count == 2);
            // At one request per second, the second event is refused with 429 at least once and is
            // accepted after the sender pauses and retries.
            Assert.InRange(server.Answers.Count(status => status == 429), 1, 2);
        }

        [Fact]
        public void BadRequestIsNotRetried()
        {
            using var server = Start(100);
            // An empty event draws a 400. Seeing only one 400 after a later event is accepted
            // shows the bad event was never resent.
            FinderSender.SendEventAsync(new FinderEvent());
            WaitFor(() => server.Answers.Contains(400));
            FinderUtils.SendInstallStartEventAsync();
            WaitFor(() => server.Accepted.Count == 1);
            Assert.Equal(1, server.Answers.Count(status => status == 400));
        }
    }
}
