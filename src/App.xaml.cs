using System.IO;
using System.Reflection;
using System.Windows;
using BelsaRen.Common;
using BelsaRen.Configs;
using BelsaRen.Utils;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;

namespace BelsaRen
{
    /// <summary>
    /// 安装程序入口. 命令行: [--demo] [--channel=渠道] [--campaign=推广用户id]
    /// </summary>
    public partial class App : Application
    {
        private void OnStartup(object sender, StartupEventArgs e)
        {
            Directory.CreateDirectory(Config.LogsDir);
            var layout = new PatternLayout("%date [%thread] %-5level %logger - %message%newline");
            layout.ActivateOptions();
            var appender = new FileAppender { File = Config.InstallerLogFile, Layout = layout };
            appender.ActivateOptions();
            BasicConfigurator.Configure(LogManager.GetRepository(Assembly.GetEntryAssembly()), appender);

            foreach (var arg in e.Args)
            {
                if (arg == "--demo") Config.IsRunInDemo = true;
                else if (arg.StartsWith("--channel=")) Config.Channel = arg.Substring("--channel=".Length);
                else if (arg.StartsWith("--campaign=")) Config.WebCampaign = new WebCampaign { ID = arg.Substring("--campaign=".Length) };
            }

            FinderUtils.SendInstallStartEventAsync();
            new MainWindow().Show();
        }
    }
}
