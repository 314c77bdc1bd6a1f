/*
 * Finds the URL at which a local HTTP request arrives. It starts an HttpListener on the first
 * configured port that no active TCP listener on the matching address is using, then waits briefly
 * for one request. Before listening, AddUrlAclForWin7 runs an external process for every
 * configured port with the current user's account name. This happens at most once per process, and
 * only when OSInfoUtils reports a version below Windows 10 and IsDotNet462OrLater is true. When
 * every port is taken, GetCorrectListenerPort's exception reaches GetWebRequestUrlAsync, which
 * logs it and returns an empty string.
 */
using App.Throttling;
using log4net;
using BelsaRen.Configs;
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Principal;
using System.Threading.Tasks;

namespace BelsaRen.Utils
{
    public static class HttpListenerUtils
    {
        /// <summary>
        /// Set before the commands run, so no second attempt is made later in the process even if
        /// the first one failed.
        /// </summary>
        private static bool _urlAclAttempted = false;

        private static readonly ILog Logger = LogManager.GetLogger(typeof(HttpListenerUtils));

        private static readonly string IpOctet = SecurityUtils.DeDe("JklQJjkqMio4JQ==");

        private static readonly int[] AgreedPorts = Config.Product.AgreedPorts;

        /// <summary>
        /// 此方法存在获取到空的可能！！
        /// </summary>
        public static async Task<string> GetWebRequestUrlAsync()
        {
            try
            {
                AddUrlAclForWin7();
                using (HttpListener httpListener = new HttpListener())
                {
                    int agreedPort = GetCorrectListenerPort(AgreedPorts);
                    string prefix = string.Format(SecurityUtils.DeDe("JklQJjkqMio4JQ0kKjp3UlIyMHJTDyQgJT0kJA=="), IpOctet, agreedPort);
                    httpListener.Prefixes.Add(prefix);
                    httpListener.Start();
                    var getContextTask = httpListener.GetContextAsync();
                    // Waits at most 2000 ms for a request; on timeout, the using block disposes
                    // the listener and an empty string is returned.
                    if (await Task.WhenAny(getContextTask, Task.Delay(2000)) == getContextTask)
                    {
                        var httpContext = await getContextTask;
                        // Returns the full URL of the first incoming request, query string
                        // included.
                        return httpContext.Request.Url.AbsoluteUri;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Warn(SecurityUtils.DeDe("OzMyIGUtLyUlJS0gNUc7UlInanU+IyQ="), e);
            }
            return string.Empty;
        }

        public static void AddUrlAclForWin7()
        {
            try
            {
                // Does nothing on Windows 10 or later, when the 4.6.2-or-later check fails, or
                // once an attempt has already been made.
                if (OSInfoUtils.IsWin10OrGreater || !DotNetFrameworkInfo.IsDotNet462OrLater() || _urlAclAttempted) return;
                _urlAclAttempted = true;
                var userAccount = WindowsIdentity.GetCurrent().Name;
                foreach (var port in AgreedPorts)
                {
                    string prefix = string.Format(SecurityUtils.DeDe("JklQJjkqMio4JQ0kKjp3UlIyMHJTDyQgJT0kJA=="), IpOctet, port);
                    string arguments = SecurityUtils.DeDe("VUgtfm9wJlEuMVN9dzA3Pihpcy0xKiYyLDN9US0mI24qO3pxSS0mJTJwLD0ob0AwIip0enk3PicjITtRIQ==") + prefix + SecurityUtils.DeDe("dWUuMyhpcy0xKiYyLDN9NTQ1JlY1KzBRIS0mOCMmdTc3KT4=") + "\"" + userAccount + "\"";
                    var process = Process.Start(new ProcessStartInfo
                    {
                        FileName = SecurityUtils.DeDe("I1E/MDIqLylUKDM="),
                        Arguments = arguments,
                        UseShellExecute = false,
                        CreateNoWindow = true
                    });
                    // The processes run one port at a time, each blocking until it exits, and
                    // their exit codes are not checked.
                    using (process)
                    {
                        process.WaitForExit();
                    }
                }
                Logger.Info(SecurityUtils.DeDe("Oyo1Oyo1JlU8LzY6JSgweWhmVyoqPSUhamZpfiY3KyIlJCM="));
            }
            catch (Exception e)
            {
                Logger.Warn(SecurityUtils.DeDe("IiUyIDICKi8pJSthb3U8ISlxczYgdVJ7UiM7I3grIDchDyQq"), e);
            }
        }

        private static int GetCorrectListenerPort(int[] agreedPorts)
        {
            try
            {
                // Only listeners whose address text starts with IpOctet count as occupying a port;
                // listeners on other addresses are ignored.
                var listeningPorts = IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners()
                    .Where(p => p.Address.ToString().StartsWith(IpOctet)).Select(p => p.Port);
                var listeningPortsSet = new System.Collections.Generic.HashSet<int>(listeningPorts);
                // Ports are tried in configuration order, so with agreed ports 8000 and 8001 and
                // 8000 busy, the result is 8001.
                foreach (var agreedPort in agreedPorts)
                {
                    if (!listeningPortsSet.Contains(agreedPort))
                    {
                        return agreedPort;
                    }
                }
                throw new HttpListenerException(32, SecurityUtils.DeDe("ISQqdyYzOA8qIXJufjAgJSJhcTwjPHN0SSQqOyU="));
            }
            catch (HttpListenerException)
            {
                // The no-free-port exception is rethrown unchanged, so the handler below does not
                // turn it into a fallback port.
                throw;
            }
            catch (Exception e)
            {
                Logger.Warn(SecurityUtils.DeDe("OzMyPFI+IzZILzElKSM+I3UlchUjJiU1MypjOiN1OTArNSs="), e);
                // If enumerating listeners fails for any other reason, the first configured port
                // is returned without checking whether it is free.
                return agreedPorts[0];
            }
        }
    }
}
