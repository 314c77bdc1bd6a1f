using System.Globalization;
using BelsaRen.Configs;

namespace App.Throttling
{
    /// <summary>
    /// 界面文字, 按当前界面语言选择中文或英文
    /// </summary>
    public static class LocaleInfo
    {
        public static bool IsChinese => CultureInfo.CurrentUICulture.Name.StartsWith("zh");

        public static string AppName => IsChinese ? Config.Product.AppName_Chinese : Config.Product.AppName;

        public static string DialogTitleText => IsChinese ? $"{AppName} 安装程序" : $"{AppName} Setup";

        public static string PreparingToDownload => IsChinese ? $"正在准备下载 {AppName}..." : $"Preparing to download {AppName}...";

        /// <summary>{0}: 失败原因</summary>
        public static string DownloadFailed => IsChinese ? "下载失败: {0}" : "Download failed: {0}";

        public static string NetWorkDisconnected => IsChinese ? "网络连接异常, 请检查网络后重试" : "the network is unavailable, please check it and retry";

        /// <summary>{0}: 百分比, {1}: 每秒速度</summary>
        public static string ProgressDownloadingText => IsChinese ? "正在下载 {0}%  {1}/s" : "Downloading {0}%  {1}/s";

        public static string VerifyingDownloadedFileText => IsChinese ? "正在验证安装包..." : "Verifying the installer...";

        public static string SignatureNotValid => IsChinese ? "安装包签名无效, 可能已被篡改, 请重新下载" : "The installer's signature is not valid, it may have been tampered with; please download it again";

        public static string UnableVerifySignature => IsChinese ? "无法验证安装包的签名, 请打包日志并联系客服" : "Unable to verify the installer's signature; please pack the logs and contact support";

        public static string InstallingText => IsChinese ? $"正在安装 {AppName}..." : $"Installing {AppName}...";

        public static string InstallSuccess => IsChinese ? $"{AppName} 安装成功" : $"{AppName} has been installed";

        /// <summary>{0}: 联系客服的提示</summary>
        public static string InstallFailed => IsChinese ? "安装失败, {0}" : "Installation failed, {0}";

        public static string ContactService => IsChinese ? "请打包日志并联系客服" : "please pack the logs and contact support";

        /// <summary>{0}: 文件夹</summary>
        public static string CreateDirectoryFailed => IsChinese ? "无法创建文件夹 {0}, 请检查权限" : "Unable to create the folder {0}, please check your permissions";

        /// <summary>{0}: 已完成/总数</summary>
        public static string ExtractZipFileText => IsChinese ? "正在释放媒体文件 {0}" : "Extracting media files {0}";

        public static string UninstallClientTipTitle => IsChinese ? "取消安装" : "Cancel installation";

        public static string UninstallClientTipContent => IsChinese ? $"{AppName} 还没有安装完成, 确定要退出吗?" : $"{AppName} is not installed yet. Do you want to quit?";

        public static string ERROR_INSTALL_ALREADY_RUNNING => IsChinese ? "另一个安装程序正在运行, 请等它结束后重试" : "Another installation is in progress; please retry when it has finished";

        public static string ERROR_INSTALL_PACKAGE_REJECTED => IsChinese ? "系统策略禁止了这次安装" : "The installation is prohibited by a system policy";

        public static string ERROR_INSTALL_FAILURE => IsChinese ? "安装过程中出现错误" : "An error occurred during the installation";

        public static string ERROR_SUCCESS_REBOOT_REQUIRED => IsChinese ? "安装已完成, 重启电脑后生效" : "The installation is complete; restart the computer to finish it";

        public static string CreateDesktopShortcutText => IsChinese ? "创建桌面快捷方式" : "Create a desktop shortcut";

        public static string StartInstallText => IsChinese ? "开始安装" : "Install";

        public static string LaunchClientText => IsChinese ? "启动" : "Launch";

        public static string RetryDownloadText => IsChinese ? "重试" : "Retry";

        public static string PackLogsText => IsChinese ? "打包日志" : "Pack logs";
    }
}
