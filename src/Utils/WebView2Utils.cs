/*
 * Decides whether a usable WebView2 runtime is installed and picks the runtime package URL for the
 * current processor architecture. IsWebView2Available asks _GetWebView2RuntimeVersion, which
 * probes several EdgeUpdate client registry keys in a fixed order through
 * _GetWebViewVersionWithKey and takes the first version backed by an executable on disk. Each
 * lookup layer catches and logs its own exceptions, so a failure shows up as an empty version and
 * a false result.
 */
using Microsoft.Win32;
using BelsaRen.Configs;
using System;
using System.IO;
using System.Linq;

namespace BelsaRen.Utils
{
    public static class WebView2Utils
    {
        /// <see cref="https://learn.microsoft.com/zh-cn/microsoft-edge/webview2/concepts/distribution"/>

        /// <summary>
        /// 默认x64
        /// </summary>
        public static string WebView2RuntimeDownloadLink_x64 = "https://pkg-cdn-demo.example/static/exe/installer/WebView2Runtime-x64.7z";

        /// <summary>
        /// Win10 x86
        /// </summary>
        public static string WebView2RuntimeDownloadLink_x86 = "https://pkg-cdn-demo.example/static/exe/installer/WebView2Runtime-x86.7z";


        /// <summary>
        /// Win10 arm64
        /// </summary>
        public static string WebView2RuntimeDownloadLink_arm64 = "https://pkg-cdn-demo.example/static/exe/installer/WebView2Runtime-arm64.7z";

        /// <summary>
        /// Fixed alternatives that GetDownloadUrl returns when Config.IsRunInDemo is set; unlike
        /// the three static fields above, these cannot be reassigned at run time.
        /// </summary>
        public const string WebView2RuntimeDownloadLink_x64_Demo = "https://pkg-cdn-demo.example/static/exe/installer/WebView2Runtime-x64.7z";
        public const string WebView2RuntimeDownloadLink_x86_Demo = "https://pkg-cdn-demo.example/static/exe/installer/WebView2Runtime-x86.7z";
        public const string WebView2RuntimeDownloadLink_arm64_Demo = "https://pkg-cdn-demo.example/static/exe/installer/WebView2Runtime-arm64.7z";

        /// <summary>
        /// All Windows operating systems include an incomplete version of the WebView2 runtime named Edge.
        /// </summary>
        private const string EdgeUpdate64Key = @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}";
        private const string EdgeUpdateKey = @"HKEY_CURRENT_USER\Software\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}";

        /// <summary>
        /// Same client ID under the non-redirected machine hive, then the current-user hive; these
        /// are checked after the two keys above.
        /// </summary>
        private const string WebView2x64Key = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}";
        private const string WebView2x32Key = @"HKEY_CURRENT_USER\Software\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}";

        private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(typeof(OSInfoUtils));

        /// <summary>
        /// 判断系统是否安装了WebView2
        /// </summary>
        /// <returns></returns>
        public static bool IsWebView2Available()
        {
            try
            {
                var value = _GetWebView2RuntimeVersion();
                if (!string.IsNullOrEmpty(value))
                {
                    // A runtime whose major version is 100 or lower counts as absent:
                    // "100.0.1185.36" becomes empty and gives false, while "101.0.1210.39" gives
                    // true. A malformed version string makes the Version constructor throw, which
                    // is logged and also gives false.
                    var version = new Version(value);
                    if (version.Major <= 100)
                    {
                        value = string.Empty;
                    }
                }
                _log.Info($"WebView2 Version: {value}");
                return !string.IsNullOrEmpty(value);
            }
            catch (Exception ex)
            {
                _log.Warn("_InstalledWebView2Version", ex);
            }
            return false;
        }

        /// <summary>
        /// ARM64 is tested first, so an ARM64 machine gets the arm64 package whatever
        /// Is64BitOperatingSystem reports; a machine that is neither ARM64 nor 64-bit gets x86.
        /// </summary>
        public static string GetDownloadUrl()
        {
            if (OSInfoUtils.IsArm64Platform())
            {
                return Config.IsRunInDemo ? WebView2RuntimeDownloadLink_arm64_Demo : WebView2RuntimeDownloadLink_arm64;
            }
            else if (OSInfoUtils.Is64BitOperatingSystem)
            {
                return Config.IsRunInDemo ? WebView2RuntimeDownloadLink_x64_Demo : WebView2RuntimeDownloadLink_x64;
            }
            else
            {
                return Config.IsRunInDemo ? WebView2RuntimeDownloadLink_x86_Demo : WebView2RuntimeDownloadLink_x86;
            }
        }

        /// <summary>
        /// Returns the first non-empty version from the four keys in the order written; an empty
        /// result means no key held a version with a matching executable.
        /// </summary>
        private static string _GetWebView2RuntimeVersion()
        {
            try
            {
                // 检查全局64位
                var version = _GetWebViewVersionWithKey(EdgeUpdate64Key);
                if (!string.IsNullOrEmpty(version))
                {
                    return version;
                }

                version = _GetWebViewVersionWithKey(EdgeUpdateKey);
                if (!string.IsNullOrEmpty(version))
                {
                    return version;
                }

                version = _GetWebViewVersionWithKey(WebView2x64Key);
                if (!string.IsNullOrEmpty(version))
                {
                    return version;
                }

                version = _GetWebViewVersionWithKey(WebView2x32Key);
                if (!string.IsNullOrEmpty(version))
                {
                    return version;
                }
            }
            catch (Exception ex)
            {
                _log.Warn("GetWebViewVersion", ex);
            }
            return string.Empty;
        }

        /// <summary>
        /// A key counts only when it has both a pv value and a location value and
        /// msedgewebview2.exe exists somewhere under that folder, searched recursively; the pv text
        /// is then returned as it is. A missing value gives null and an empty result, and a missing
        /// folder makes the enumeration throw, which is logged and also gives empty.
        /// </summary>
        private static string _GetWebViewVersionWithKey(string key)
        {
            try
            {
                var versionObj = Registry.GetValue(key, "pv", null);
                if (null == versionObj)
                {
                    return string.Empty;
                }
                var locationObj = Registry.GetValue(key, "location", null);
                if (null == locationObj)
                {
                    return string.Empty;
                }
                if (Directory.EnumerateFiles(locationObj.ToString(), "msedgewebview2.exe", SearchOption.AllDirectories).Any())
                {
                    return versionObj.ToString();
                }
            }
            catch (Exception ex)
            {
                _log.Warn("_GetWebViewVersionWithKey", ex);
            }
            return string.Empty;
        }

    }
}
