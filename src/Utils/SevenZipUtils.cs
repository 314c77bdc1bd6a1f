using SharpCompress.Archives;
using SharpCompress.Archives.SevenZip;
using SharpCompress.Common;

namespace BelsaRen.Utils
{
    public static class SevenZipUtils
    {
        /// <summary>
        /// 把 .7z 压缩包中的所有文件解压到目标文件夹
        /// </summary>
        public static void Unzip(string archivePath, string targetDir)
        {
            using (var archive = SevenZipArchive.Open(archivePath))
            {
                archive.WriteToDirectory(targetDir, new ExtractionOptions { ExtractFullPath = true, Overwrite = true });
            }
        }
    }
}
