/*
 * Holds process-wide installer settings in one static class. Fixed paths and limits are computed
 * once, when the type is first used. The mutable switches (channel, demo mode, install location
 * and desktop shortcut) can be read or set by any code. All log paths build on AppDir, which sits
 * in the application data folder, so changing its folder name moves them all.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using App.Throttling;
using BelsaRen.Common;

namespace BelsaRen.Configs {
    public static class Config {

        public const string SentryDsn = "https://SENTRY_PUBLIC_KEY@sentry.example/5";

        public static readonly string AppDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Product.AppDataFolderName);
        public static readonly string LogsDir = Path.Combine(AppDir, "logs");
        public static readonly string InstallerLogFile = Path.Combine(LogsDir, "installer.log");
        public static readonly string InstallErrorLogFile = Path.Combine(LogsDir, "install-error.log");
        public static readonly long LogFileUploadSizeLimit = 512 * 1024; // 512KB

        public static readonly string AppVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString(3);

        /// <summary>
        /// The signer names are read from the string table once, during type initialization.
        /// </summary>
        public static readonly HashSet<string> DigitalSignatureSigners = new HashSet<string> {
            StringTable.GetString(11844),
            StringTable.GetString(11869),
            StringTable.GetString(11894),
            StringTable.GetString(11919),
            StringTable.GetString(11944)
        };

        private static string m_channel = string.Empty;
        private static bool m_isRunInDemo = false;
        private static string m_customInstallLocation = string.Empty;
        private static bool m_isCreateDesktopShortcut = true;

        public static WebCampaign WebCampaign { get; set; }

        public static string Channel
        {
            get { return m_channel; }
            set { m_channel = value; }
        }

        public static bool IsRunInDemo {
            get { return m_isRunInDemo; }
            set { m_isRunInDemo = value; }
        }

        public static string CustomInstallLocation
        {
            get { return m_customInstallLocation; }
            set { m_customInstallLocation = value; }
        }

        public static bool IsCreateDesktopShortcut
        {
            get { return m_isCreateDesktopShortcut; }
            set { m_isCreateDesktopShortcut = value; }
        }

        /// <summary>
        /// Each read builds a new ObleraConfig, so callers never share an instance; AppDir reads it
        /// only once, at type initialization.
        /// </summary>
        public static IProductConfig Product => new ObleraConfig();
    }
}
