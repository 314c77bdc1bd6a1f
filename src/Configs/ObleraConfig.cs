/*
 * Supplies Oblera's product settings through IProductConfig: display and registry names, install
 * event names, install location, ports, icon and download URL. Demo mode changes both the app name
 * and the download host, and ARM64 machines get an "-arm" download path. The recommend content
 * picks a bundled guide image by locale and system theme. Launching the desktop client always ends
 * the current process.
 */
using System;
using log4net;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using App.Throttling;
using BelsaRen.Utils;

namespace BelsaRen.Configs
{
    public class ObleraConfig : IProductConfig
    {
        private const string DEMO_URL = "https://demo.paperapp-cn.example";
        private const string NON_DEMO_URL = "https://www.paperapp-cn.example";
        private static readonly ILog log = LogManager.GetLogger(typeof(ObleraConfig));

        public string AppName => Config.IsRunInDemo ? "OfferGooseDemo" : "Oblera";

        public string AppName_Chinese => "Oblera";

        public string InstallLocationName => AppName;

        public string RegistryAppName => "Oblera";

        public string AppDataFolderName => "OfferGooseWindows";

        public string InstallStartEventName => "BELSAREN_INSTALL_START_EVENT";

        public string InstallSuccessEventName => "BELSAREN_INSTALL_SUCCESS_EVENT";

        public string InstallCancelEventName => "BELSAREN_INSTALL_CANCEL_EVENT";

        public string InstallFailEventName => "BELSAREN_INSTALL_FAIL_EVENT";

        public string DownloadFailedEventName => "BELSAREN_DOWNLOAD_FAILED_EVENT";

        public string FinderAppKey => "Oblera";

        public string WebView2RuntimeDir => string.Empty;
        
        /// <summary>
        /// Installs per user under LocalApplicationData\Programs. Because InstallLocationName
        /// follows AppName, a demo run installs into an OfferGooseDemo folder instead of Oblera.
        /// </summary>
        public string DefaultInstallLocation => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Programs", InstallLocationName);

        public string SilenceInstallArguments => "/S";

        /// <summary>
        /// A new array is built on every read, so a caller that changes it does not affect later
        /// readers.
        /// </summary>
        public int[] AgreedPorts => new int[] { 12366, 12367, 12368, 12369, 12370 };

        public ImageSource MainWindowIcon => new BitmapImage(new Uri("pack://application:,,,/BelsaRen;component/oblera-icon.png"));

        public bool ShouldDeployWebView2 => false;

        public bool ShouldExtractZip => false;

        public bool IsCustomInstallationEnabled => false;

        public virtual string GetDownloadUrl()
        {
            var baseUrl = Config.IsRunInDemo ? DEMO_URL : NON_DEMO_URL;
            var platformSuffix = OSInfoUtils.IsArm64Platform() ? "-arm" : "";
            return $"{baseUrl}/api/v1/download/windows/install{platformSuffix}";
        }

        public FrameworkElement GetRecommendContent()
        {
            var language = LocaleInfo.IsChinese ? "zh" : "en";
            var themeName = OSInfoUtils.IsDarkMode() ? "dark" : "light";
            // For example, dark mode with a Chinese locale resolves to
            // Resources/guides/dark/zh/Guide inside the BelsaRen assembly.
            var imageUrl = $"pack://application:,,,/BelsaRen;component/Resources/guides/{themeName}/{language}/Guide";

            return new Image()
            {
                Source = new BitmapImage(new Uri(imageUrl))
            };
        }

        /// <summary>
        /// Opens the installed executable through explorer.exe and waits at most 3000 ms. The
        /// finally block then exits the process with code 0 whether the launch worked or threw.
        /// </summary>
        public void LaunchDesktopClient()
        {
            try
            {
                var desktopPath = Path.Combine(DefaultInstallLocation, AppName + ".exe");
                Process.Start("explorer.exe", desktopPath).WaitForExit(3000);
            }
            catch (Exception ex)
            {
                log.Error("An error occurred while launching desktop client", ex);
            }
            finally
            {
                System.Environment.Exit(0);
            }
        }
    }
}
