/*
 * Builds analytics events for the install flow and hands them to FinderSender for asynchronous
 * sending. Each public sender puts its own fields into a JObject. CreateEvent then adds the device
 * id from FinderSender, merges in Config.WebCampaign when it is set, stamps the current Unix time
 * in milliseconds and serializes the parameters to a JSON string. Event names come from
 * Config.Product and are read once, when the class is first used.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BelsaRen.Configs;
using BelsaRen.Finder;
using System;

namespace BelsaRen.Utils
{
    public static class FinderUtils
    {
        private const string DOWNLOAD_TIME = "download_time";

        private const string INSTALL_TIME = "install_time";

        private const string FAIL_INFO = "fail_info";

        private const string DEVICE_UNIQUE_ID = "device_unique_id";

        /// <summary>
        /// These are copied during type initialization, so later changes to the Config.Product
        /// values are not seen by this class.
        /// </summary>
        private static string INSTALL_START_EVENT_NAME = Config.Product.InstallStartEventName;
        private static string INSTALL_SUCCESS_EVENT_NAME = Config.Product.InstallSuccessEventName;
        private static string INSTALL_CANCEL_EVENT_NAME = Config.Product.InstallCancelEventName;
        private static string INSTALL_FAIL_EVENT_NAME = Config.Product.InstallFailEventName;
        private static string DOWNLOAD_FAILED_EVENT_NAME = Config.Product.DownloadFailedEventName;

        public static string GetUserUniqueId()
        {
            return FinderSender.UserUniqueId;
        }

        public static void SendInstallStartEventAsync()
        {
            FinderSender.SendEventAsync(CreateEvent(INSTALL_START_EVENT_NAME));
        }

        public static void SendInstallSuccessEventAsync(double downloadSeconds, double installSeconds)
        {
            // Durations are rounded to whole seconds with Math.Round, which by default rounds
            // halves to even, so 2.5 becomes 2 and 3.5 becomes 4.
            var jobject = new JObject
            {
                {DOWNLOAD_TIME, JToken.FromObject(Math.Round(downloadSeconds))},
                {INSTALL_TIME, JToken.FromObject(Math.Round(installSeconds))}
            };
            FinderSender.SendEventAsync(CreateEvent(INSTALL_SUCCESS_EVENT_NAME, jobject));
        }

        public static void SendInstallCancelEventAsync(double downloadSeconds, double installSeconds)
        {
            var jobject = new JObject
            {
                {DOWNLOAD_TIME, JToken.FromObject(Math.Round(downloadSeconds))},
                {INSTALL_TIME, JToken.FromObject(Math.Round(installSeconds))}
            };
            FinderSender.SendEventAsync(CreateEvent(INSTALL_CANCEL_EVENT_NAME, jobject));
        }

        public static void SendInstallFailEventAsync(double downloadSeconds, double installSeconds, string failInfo)
        {
            var jobject = new JObject
            {
                {DOWNLOAD_TIME, JToken.FromObject(Math.Round(downloadSeconds))},
                {INSTALL_TIME, JToken.FromObject(Math.Round(installSeconds))},
                {FAIL_INFO, JToken.FromObject(failInfo)}
            };
            FinderSender.SendEventAsync(CreateEvent(INSTALL_FAIL_EVENT_NAME, jobject));
        }

        public static void SendDownloadFailedEventAsync(string failInfo)
        {
            var jobject = new JObject
            {
                {FAIL_INFO, JToken.FromObject(failInfo)}
            };
            FinderSender.SendEventAsync(CreateEvent(DOWNLOAD_FAILED_EVENT_NAME, jobject));
        }

        private static FinderEvent CreateEvent(string eventName, JObject param = null)
        {
            if (param == null)
            {
                param = new JObject();
            }
            // JObject.Add throws if the key already exists, so callers must not put a
            // device_unique_id entry into param themselves.
            param.Add(DEVICE_UNIQUE_ID, FinderSender.GetSmBiosUuid());
            if (Config.WebCampaign != null)
            {
                // Merge copies campaign properties onto param, so a campaign property with the
                // same name as an event field replaces that field's value.
                param.Merge(JObject.FromObject(Config.WebCampaign));
            }
            return new FinderEvent
            {
                EventName = eventName,
                TimeStamp = GetUnixTimeNowMilliseconds(),
                Params = JsonConvert.SerializeObject(param)
            };
        }

        private static long GetUnixTimeNowMilliseconds()
        {
            // Subtracting the Unix epoch in UTC from UtcNow gives elapsed milliseconds, and the
            // cast truncates the fraction, so 1.7 ms becomes 1.
            var unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return (long)(DateTime.UtcNow - unixEpoch).TotalMilliseconds;
        }

    }
}
