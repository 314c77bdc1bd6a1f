using System.Windows;
using System.Windows.Media;

namespace BelsaRen.Configs
{
    /// <summary>
    /// 每个产品的安装配置
    /// </summary>
    public interface IProductConfig
    {
        string AppName { get; }

        string AppName_Chinese { get; }

        string InstallLocationName { get; }

        string RegistryAppName { get; }

        string AppDataFolderName { get; }

        string InstallStartEventName { get; }

        string InstallSuccessEventName { get; }

        string InstallCancelEventName { get; }

        string InstallFailEventName { get; }

        string DownloadFailedEventName { get; }

        string FinderAppKey { get; }

        string WebView2RuntimeDir { get; }

        string DefaultInstallLocation { get; }

        string SilenceInstallArguments { get; }

        int[] AgreedPorts { get; }

        ImageSource MainWindowIcon { get; }

        bool ShouldDeployWebView2 { get; }

        bool ShouldExtractZip { get; }

        bool IsCustomInstallationEnabled { get; }

        string GetDownloadUrl();

        FrameworkElement GetRecommendContent();

        void LaunchDesktopClient();
    }
}
