/*
 * Sends single events as JSON over HTTP POST on the thread pool. Each event is wrapped in a
 * message that pairs a lazily built, cached header with a user whose unique ID is resolved once
 * and kept in static state. SendEventAsync calls _POST synchronously, and calls itself again after
 * a delay when the server answers 429. _POST turns the HTTP status into a success flag and a retry
 * flag, and throws on anything unexpected so that the caller logs it.
 */
using System;
using System.Collections.Generic;
using System.Net;
using BelsaRen.Configs;
using BelsaRen.Utils;
using System.IO;
using System.Net.Sockets;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace BelsaRen.Finder
{
    /// <summary>
    /// Header part of every message; only members marked JsonProperty are written, and the
    /// getter-only values are fixed when the instance is constructed.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class FinderHeader
    {
        /// <summary>
        /// A custom object holding a channel entry is added only when channel is non-empty;
        /// otherwise CustomHeaders stays null and the custom key is left out of the JSON.
        /// </summary>
        public FinderHeader(string appVersion, string clientIp, string channel = null)
        {
            AppVersion = appVersion;
            ClientIp = clientIp;
            if (!string.IsNullOrEmpty(channel))
            {
                CustomHeaders = new JObject { { "channel", Config.Channel } };
            }
        }

        [JsonProperty("app_package")]
        public string AppPackage { get; } = $"{Config.Product.AppName}_windows_installer";
        [JsonProperty("os_version")]
        public string OsVersion { get; } = Environment.OSVersion.VersionString;
        [JsonProperty("app_version")]
        public string AppVersion { get; set; }
        [JsonProperty("os_name")]
        public string OsName => "windows";
        [JsonProperty("device_model")]
        public string DeviceModel { get; } = "windows";
        [JsonProperty("client_ip")]
        public string ClientIp { get; set; }
        [JsonProperty("traffic_type")]
        public string TrafficType { get; } = "client";
        [JsonProperty("custom", NullValueHandling = NullValueHandling.Ignore)]
        public JObject CustomHeaders { get; set; }
    }
    /// <summary>
    /// Request body posted by _POST; SendEventAsync always fills Events with exactly one event.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class FinderMessage
    {
        [JsonProperty("user")]
        public FinderUser User { get; set; }
        [JsonProperty("header")]
        public FinderHeader Header { get; set; }
        [JsonProperty("events")]
        public ICollection<FinderEvent> Events { get; set; }
    }

    [JsonObject(MemberSerialization.OptIn)]
    internal class FinderResponse
    {
        [JsonProperty("message")]
        public string Message { get; set; }
        [JsonProperty("sc")]
        public int EventsNum { get; set; }
    }

    public static class FinderSender
    {
        #region Private Fields
        private const string baseURL = "https://mcs.ctobsnssdk.com/v2/event/json";
        private const string baseURLVariable = "BELSAREN_FINDER_URL"; // 设置后事件发往此地址
        private const string httpMethod = "POST";
        private const string contentType = "application/json";
        private const int retryDelay = 1000; // 毫秒, 429 后等待再重发
        private const string httpHeaderKey = "X-MCS-AppKey";
        private const string computerSystemProductClass = "Win32_ComputerSystemProduct";
        private const string uuidProperty = "UUID";
        private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(typeof(FinderSender));
        private static string _appKey = Config.Product.FinderAppKey;
        /// <summary>
        /// Caches used by GetSmBiosUuid and _UserUniqueId; an empty string means not resolved yet,
        /// so a failed lookup is tried again on the next call.
        /// </summary>
        private static string _smBiosUuid = string.Empty;
        private static string _userUniqueId = string.Empty;
        private static FinderHeader _header = null;

        #endregion

        #region Properties
        /// <summary>
        /// Returns only the cached value, so it stays empty until a send has resolved the ID
        /// through _UserUniqueId.
        /// </summary>
        public static string UserUniqueId => _userUniqueId;
        #endregion

        #region Interfaces
        /// <summary>
        /// Fire-and-forget: returns at once, and any exception from building or posting the message
        /// is logged with the event name instead of reaching the caller.
        /// </summary>
        public static void SendEventAsync(FinderEvent finderEvent)
        {
            var _ = Task.Run(async () =>
            {
                try
                {
                    var eventSent = _POST(
                        new FinderMessage
                        {
                            User = new FinderUser(_UserUniqueId),
                            Header = _FinderHeader,
                            Events = new List<FinderEvent> { finderEvent },
                        },
                        out bool retried
                    );
                    // Only a 429 sets retried; after the delay a fresh message with the same event
                    // is sent, which repeats for as long as the server answers 429. Failures from
                    // 400, 413, 503 or a non-success 200 are only logged.
                    if (!eventSent && retried)
                    {
                        await Task.Delay(retryDelay);
                        SendEventAsync(finderEvent);
                    }
                }
                catch (Exception ex)
                {
                    _log.Warn($"Send event: {finderEvent?.EventName} error", ex);
                }
            });
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Posts one message synchronously and returns true only for a 200 whose body reports
        /// success; canRetry is set only for status 429, and unhandled statuses throw.
        /// </summary>
        private static bool _POST(FinderMessage message, out bool canRetry)
        {
            canRetry = false;
            // The environment variable, when set, replaces the default endpoint; a non-HTTP scheme
            // such as ftp yields another WebRequest type, the cast gives null and the method
            // throws.
            var request = WebRequest.Create(Environment.GetEnvironmentVariable(baseURLVariable) ?? baseURL) as HttpWebRequest;
            if (request == null)
            {
                throw new InvalidOperationException("WebRequest.Create does not return a HttpWebRequest object");
            }

            HttpWebResponse response;
            var jsonMessage = JsonConvert.SerializeObject(message);
            try
            {
                request.Method = httpMethod;
                request.ContentType = contentType;
                request.Headers.Add(httpHeaderKey, _appKey);
                // Disposing the writer flushes and closes the request stream, so the whole body is
                // written before GetResponse is called.
                using (var stream = request.GetRequestStream())
                {
                    using (var sw = new StreamWriter(stream))
                    {
                        sw.Write(jsonMessage);
                    }
                    response = request.GetResponse() as HttpWebResponse;
                }
            }
            catch (WebException ex)
            {
                // HttpWebRequest throws WebException for error statuses; the attached response is
                // recovered so 400, 413, 429 and 503 reach the switch, while failures with no
                // response, such as connection errors, are rethrown to SendEventAsync.
                var webResponse = ex.Response as HttpWebResponse;
                if (webResponse != null)
                {
                    response = webResponse;
                }
                else
                {
                    throw;
                }
            }

            if (response == null)
            {
                throw new Exception("Http response is null.");
            }

            using (response)
            switch ((int)response.StatusCode)
            {
                case (int)HttpStatusCode.OK:
                    {
                        _log.Info("状态 200(成功)" + Environment.NewLine + "信息:" + jsonMessage);
                        return _OnResponseOK(response);
                    }
                case (int)HttpStatusCode.BadRequest:
                    {
                        _log.Info("状态 400(表示请求参数失败)" + Environment.NewLine + "信息:" + jsonMessage);
                        return false;
                    }
                case (int)HttpStatusCode.RequestEntityTooLarge:
                    {
                        _log.Info($"状态 413(表示请求数量超过限制): 事件数量为: {message.Events.Count}");
                        return false;
                    }
                case 429:
                    {
                        canRetry = true;
                        _log.Info("状态 429(表示请求太频繁，请稍后再试)");
                        return false;
                    }
                case (int)HttpStatusCode.ServiceUnavailable:
                    {
                        _log.Info("状态 503(表示服务器暂时不可用)");
                        return false;
                    }
                // Any other status, including other 2xx codes, throws and is logged by
                // SendEventAsync without a retry.
                default:
                    throw new Exception($"Unexpected http response: {(int)response.StatusCode}");
            }
        }

        /// <summary>
        /// Reads the whole body as JSON; a null result, a missing message, or any text other than
        /// success in any letter case gives false.
        /// </summary>
        private static bool _OnResponseOK(WebResponse response)
        {
            using (var stream = response.GetResponseStream())
            {
                using (var reader = new StreamReader(stream))
                {
                    var data = reader.ReadToEnd();
                    var finderResponse = JsonConvert.DeserializeObject<FinderResponse>(data);
                    return finderResponse?.Message?.Equals("success", StringComparison.OrdinalIgnoreCase) ?? false;
                }
            }
        }

        /// <summary>
        /// Built on first read from the app version, the local IPv4 address and the channel; later
        /// reads reuse it even if those inputs change.
        /// </summary>
        private static FinderHeader _FinderHeader
        {
            get
            {
                if (_header == null)
                {
                    _header = new FinderHeader(Config.AppVersion, _LocalIpAddress, Config.Channel);
                }
                return _header;
            }
        }

        /// <summary>
        /// Returns the first IPv4 address resolved for the machine name, skipping IPv6 entries;
        /// lookup errors and hosts with no IPv4 address give an empty string.
        /// </summary>
        private static string _LocalIpAddress
        {
            get
            {
                try
                {
                    var host = Dns.GetHostEntry(Environment.MachineName);
                    foreach (var ip in host.AddressList)
                    {
                        if (ip.AddressFamily == AddressFamily.InterNetwork)
                        {
                            return ip.ToString();
                        }
                    }
                }
                catch (Exception ex)
                {
                    _log.Warn("Get Local Ip Address failed", ex);
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the cached ID when non-empty, otherwise caches the first non-empty source; if
        /// all three are empty, the empty string is stored and the lookup runs again on the next
        /// send.
        /// </summary>
        private static string _UserUniqueId
        {
            get
            {
                if (!string.IsNullOrEmpty(_userUniqueId))
                {
                    return _userUniqueId;
                }

                // 优先使用推广链接配置的用户id
                var webCampaignUserId = Config.WebCampaign?.ID;
                if (!string.IsNullOrEmpty(webCampaignUserId))
                {
                    _userUniqueId = webCampaignUserId;
                    return _userUniqueId;
                }

                // 其次使用系统ID
                var smBiosUuid = GetSmBiosUuid();
                if (!string.IsNullOrEmpty(smBiosUuid))
                {
                    _userUniqueId = smBiosUuid;
                    return smBiosUuid;
                }

                // 最后使用注册表记录的ID
                _userUniqueId = _GetOrCreateFromRegistry();
                return _userUniqueId;
            }
        }

        /// <summary>
        /// Returns the first non-empty UUID string among the WMI instances, disposing each, and
        /// caches it; errors are logged at Info level and give an empty string.
        /// </summary>
        public static string GetSmBiosUuid()
        {
            try
            {
                if (!string.IsNullOrEmpty(_smBiosUuid))
                {
                    return _smBiosUuid;
                }
                using (var managementClass = new System.Management.ManagementClass(computerSystemProductClass))
                {
                    foreach (var each in managementClass.GetInstances())
                    {
                        using (each)
                        {
                            if (each[uuidProperty] is string uuid && !string.IsNullOrEmpty(uuid))
                            {
                                _smBiosUuid = uuid;
                                return _smBiosUuid;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Info("Get AppProduct UUID Error", ex);
            }
            return string.Empty;
        }

        /// <summary>
        /// Reuses the ID stored in the registry or creates an upper-case GUID and saves it; if
        /// reading or saving throws, an empty string is returned, even when a GUID was just
        /// generated.
        /// </summary>
        private static string _GetOrCreateFromRegistry()
        {
            try
            {
                var uniqueId = RegistryUtils.GetUserUniqueId();
                if (string.IsNullOrEmpty(uniqueId))
                {
                    uniqueId = Guid.NewGuid().ToString().ToUpper();
                    RegistryUtils.SetUserUniqueId(uniqueId);
                }
                return uniqueId;
            }
            catch (Exception ex)
            {
                _log.Warn("GetAppProductRegID Error", ex);
            }
            return string.Empty;
        }
        #endregion

    }
}
