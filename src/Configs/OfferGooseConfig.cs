/*
 * Supplies OfferGoose's product settings through IProductConfig, with a fixed installer URL that
 * does not depend on demo mode or CPU architecture. The registry name is still Oblera, and app
 * data also goes to an Oblera folder. The recommend content picks a guide image by locale and
 * theme. Launching the client starts the executable directly, then always ends the current
 * process.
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
    public class OfferGooseConfig : IProductConfig
    {
        private const string CN_URL = "https://cdn.prep-cn.example/assets/pc-releases/latest/cn/OfferGoose-latest-x64.exe";
        private static readonly ILog log = LogManager.GetLogger(typeof(OfferGooseConfig));

        public string AppName => "OfferGoose";

        public string AppName_Chinese => "OfferGoose";

        public string InstallLocationName => AppName;

        public string RegistryAppName => "Oblera";

        public string AppDataFolderName => "Oblera";

        public string InstallStartEventName => "BELSAREN_INSTALL_START_EVENT";

        public string InstallSuccessEventName => "BELSAREN_INSTALL_SUCCESS_EVENT";

        public string InstallCancelEventName => "BELSAREN_INSTALL_CANCEL_EVENT";

        public string InstallFailEventName => "BELSAREN_INSTALL_FAIL_EVENT";

        public string DownloadFailedEventName => "BELSAREN_DOWNLOAD_FAILED_EVENT";

        public string FinderAppKey => "OfferGoose";

        public string WebView2RuntimeDir => string.Empty;
        
        public string DefaultInstallLocation => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Programs", InstallLocationName);

        public string SilenceInstallArguments => "/S";

        /// <summary>
        /// Ten candidate ports, from 10089 down to 10080; a fresh array is returned on each read.
        /// </summary>
        public int[] AgreedPorts => new int[] { 10089, 10088, 10087, 10086, 10085, 10084, 10083, 10082, 10081, 10080 };

        public ImageSource MainWindowIcon => new BitmapImage(new Uri("pack://application:,,,/BelsaRen;component/OfferGoose-Icon.png"));

        public bool ShouldDeployWebView2 => false;

        public bool ShouldExtractZip => false;

        public bool IsCustomInstallationEnabled => false;

        /// <summary>
        /// Virtual so that OfferGooseGlobalConfig can return the global release build instead.
        /// </summary>
        public virtual string GetDownloadUrl() => CN_URL;

        public FrameworkElement GetRecommendContent()
        {
            var language = LocaleInfo.IsChinese ? "zh" : "en";
            var themeName = OSInfoUtils.IsDarkMode() ? "dark" : "light";
            // Same resource layout as in ObleraConfig, for example Resources/guides/light/en/Guide
            // for the light theme with a non-Chinese locale.
            var imageUrl = $"pack://application:,,,/BelsaRen;component/Resources/guides/{themeName}/{language}/Guide";

            return new Image()
            {
                Source = new BitmapImage(new Uri(imageUrl))
            };
        }

        /// <summary>
        /// Unlike ObleraConfig, the executable is started directly rather than through
        /// explorer.exe. It waits at most 3000 ms, and the finally block exits with code 0 even
        /// when starting the process throws.
        /// </summary>
        public void LaunchDesktopClient()
        {
            try
            {
                var desktopPath = Path.Combine(DefaultInstallLocation, AppName + ".exe");
                Process.Start(desktopPath).WaitForExit(3000);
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
