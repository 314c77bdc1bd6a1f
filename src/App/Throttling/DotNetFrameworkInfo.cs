/*
 * Reports which .NET Framework is installed by reading the local machine registry hive. A release
 * value under one subkey is compared against fixed thresholds, and when that value is absent, the
 * last child name under another subkey is used instead. IsDotNet462OrLater and
 * GetDotNetVersionName read the same subkey and value; GetDotNetVersionName falls back to
 * GetLatestDotNet4Version, which IsDotNet4OrLater also parses. IsFrameworkKeyPresent picks one of
 * two subkey paths depending on whether the operating system is 64-bit. Registry keys are opened
 * in using blocks so each handle is closed before the result is returned.
 */
using log4net;
using Microsoft.Win32;
using BelsaRen.Utils;
using System;

namespace App.Throttling
{
    internal class DotNetFrameworkInfo
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(DotNetFrameworkInfo));

        #region dot net version

        /// <summary>
        ///     .net版本4或更高
        /// </summary>
        /// <returns>
        ///     true:已安装环境
        ///     false:未安装环境
        /// </returns>
        public static bool IsDotNet4OrLater()
        {
            // An empty string here, from a missing subkey or one with no children, falls straight
            // through to false.
            string latestVersion = GetLatestDotNet4Version();
            if (!string.IsNullOrEmpty(latestVersion))
            {
                double version;
                // The first character is dropped before parsing, so a name such as "x4.5" parses
                // as 4.5 and passes; a name that still fails to parse yields false.
                if (double.TryParse(latestVersion.Substring(1), out version))
                {
                    return version >= 4;
                }
            }
            return false;
        }

        #endregion

        #region dot net 4

        /// <summary>
        ///     .net版本4.6.2或更高
        /// </summary>
        /// <returns>
        ///     true:已安装环境
        ///     false:未安装环境
        /// </returns>
        public static bool IsDotNet462OrLater()
        {
            bool result;
            // OpenRemoteBaseKey with an empty machine name opens the local machine's own hive
            // rather than a remote one.
            using (var baseKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, string.Empty))
            using (
                RegistryKey ndpKey =
                    baseKey.OpenSubKey(SecurityUtils.DeDe("TygpcSk3I0A3JH9jeWA2byM=")))
            {
                // The value must exist and, cast to int, be at least 394802; a missing subkey or
                // value short-circuits to false before the cast runs.
                result = ndpKey?.GetValue(SecurityUtils.DeDe("OiIgJSQ=")) != null &&
                         (int) (ndpKey.GetValue(SecurityUtils.DeDe("OiIgJSQ=")) ??
                                new object()) >= 394802;
            }
            return result;
        }

        /// <summary>
        ///     .net framework注册表项存在
        /// </summary>
        /// <returns>
        ///     true:已安装环境
        ///     false:未安装环境
        /// </returns>
        public static bool IsFrameworkKeyPresent()
        {
            bool result;
            // The two branches differ only in the subkey path they query; both open it read-only
            // and report only whether the key exists, not anything stored in it.
            if (OSInfoUtils.Is64BitOperatingSystem)
            {
                using (
                    var ndpKey =
                        Registry.LocalMachine.OpenSubKey(
                            SecurityUtils.DeDe(
                                "TygpcSk3I0A3JH9jPyMrb35yMyU2Ky0gOy1vZwAgIGlzLTEqJjIsM31SMSY3dTZ5IiE7LyIj"),
                            false))
                {
                    result = ndpKey != null;
                }
            }
            else
            {
                using (
                    var ndpKey =
                        Registry.LocalMachine.OpenSubKey(
                            SecurityUtils.DeDe(
                                "TygpcSk3I0A3JH9jPyMrb0x5MyU2Ky0gOy1vZx8zKyszJSNRMz4lJW8jHyAlPTd9fiY3KyI7Lw=="),
                            false))
                {
                    result = ndpKey != null;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the last name GetSubKeyNames yields, or an empty string when the subkey is
        /// missing or has no children; nothing is sorted, so "latest" depends on the order the
        /// registry returns.
        /// </summary>
        private static string GetLatestDotNet4Version()
        {
            string[] versions;
            using (
                var ndpKey =
                    Registry.LocalMachine.OpenSubKey(
                        SecurityUtils.DeDe("TygpcSk3I0A3JH9jeWA2b2MxLzYrLSA1RyM0dWcgWCM3KzU=")))
            {
                versions = ndpKey?.GetSubKeyNames();
            }
            if (versions != null)
            {
                if (versions.Length > 0)
                {
                    return versions[versions.Length - 1];
                }
            }
            return string.Empty;
        }


        /// <summary>
        ///     查询已安装的.net framework的版本号
        /// </summary>
        /// <returns>版本名称</returns>
        public static string GetDotNetVersionName()
        {
            try
            {
                // Prefers the numeric release value; when the subkey or value is missing, it falls
                // back to the subkey-name lookup, which can itself return an empty string.
                using (var baseKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, string.Empty))
                using (
                    var subkey =
                        baseKey.OpenSubKey(SecurityUtils.DeDe("TygpcSk3I0A3JH9jeWA2byM="), false))
                {
                    return subkey == null || subkey.GetValue(SecurityUtils.DeDe("OiIgJSQ=")) == null
                        ? GetLatestDotNet4Version()
                        : DecodeDotNetVersionFromRelease((int) subkey.GetValue(SecurityUtils.DeDe("OiIgJSQ=")));
                }
            }
            catch (Exception e)
            {
                // Any registry or cast failure is logged at Info level and reported as an empty
                // string instead of being thrown.
                Logger.Info(SecurityUtils.DeDe("ISQqdyYzODI8LSgwJTc5cHcjOS82LSwlQyY8dT4hJ2kjUg=="), e);
                return string.Empty;
            }
        }

        /// <summary>
        /// Thresholds are checked from highest to lowest, so the first match is the greatest one
        /// not above release; for example, 394802 fails 461308 and 460798 and returns the third
        /// string, and anything below 378389 returns the last one.
        /// </summary>
        private static string DecodeDotNetVersionFromRelease(int release)
        {
            if (release >= 461308)
            {
                return SecurityUtils.DeDe("UDEy");
            }
            if (release >= 460798)
            {
                return SecurityUtils.DeDe("USdq");
            }
            if (release >= 394802)
            {
                return SecurityUtils.DeDe("USdy");
            }
            if (release >= 394254)
            {
                return SecurityUtils.DeDe("USdu");
            }
            if (release >= 393295)
            {
                return SecurityUtils.DeDe("USdi");
            }
            if (release >= 379893)
            {
                return SecurityUtils.DeDe("U0E9");
            }
            if (release >= 378675)
            {
                return SecurityUtils.DeDe("U0E6");
            }
            if (release >= 378389)
            {
                return SecurityUtils.DeDe("U0E3");
            }
            return SecurityUtils.DeDe("U0dz");
        }

        #endregion
    }
}
