using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Text;
using BelsaRen.Configs;
using log4net;

namespace BelsaRen.Utils
{
    public static class LogPacker
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(LogPacker));

        /// <summary>
        /// 把日志文件夹中的文件打包成一个 zip, 交给用户发给客服, 并在资源管理器中选中它
        /// </summary>
        /// <returns>zip 文件的路径</returns>
        public static string CollectAndPackLogs()
        {
            var zipPath = Path.Combine(Config.AppDir, $"logs-{DateTime.Now:yyyyMMddHHmmss}.zip");
            using (var zip = new ZipArchive(File.Create(zipPath), ZipArchiveMode.Create))
            {
                foreach (var file in Directory.EnumerateFiles(Config.LogsDir))
                {
                    // 日志可能正被写入, 以共享方式读取
                    using (var input = OpenShared(file))
                    using (var output = zip.CreateEntry(Path.GetFileName(file)).Open())
                    {
                        input.CopyTo(output);
                    }
                }
            }
            Log.Info("日志已打包: " + zipPath);

            try
            {
                Process.Start("explorer.exe", $"/select,\"{zipPath}\"");
            }
            catch (Exception ex)
            {
                Log.Warn("无法打开日志所在的文件夹", ex);
            }
            return zipPath;
        }

        /// <summary>
        /// 读取文件内容, 文件正被写入时也可读取; 读取失败返回 false
        /// </summary>
        public static bool TryReadAllText(string path, out string text)
        {
            try
            {
                using (var reader = new StreamReader(OpenShared(path), Encoding.UTF8))
                {
                    text = reader.ReadToEnd();
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.Info("无法读取文件: " + path, ex);
                text = null;
                return false;
            }
        }

        private static FileStream OpenShared(string path) =>
            new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
    }
}
