/*
 * Checks size formatting at unit boundaries, log collection while the installer log is still open
 * for writing, and extraction of a 7z archive from the test data folder.
 */
using System.IO;
using System.IO.Compression;
using BelsaRen.Common;
using BelsaRen.Configs;
using BelsaRen.Utils;
using Xunit;

namespace BelsaRen.Tests
{
    public class UtilsTests
    {
        /// <summary>
        /// 1023 stays in bytes, 1024 becomes 1.00 KB, 1536 × 1024 is 1.50 MB and 1024 to the fifth
        /// power is 1.00 PB, each with two decimals.
        /// </summary>
        [Theory]
        [InlineData(1023, "1023.00 B")]
        [InlineData(1024, "1.00 KB")]
        [InlineData(1536 * 1024, "1.50 MB")]
        [InlineData(1024.0 * 1024 * 1024 * 1024 * 1024, "1.00 PB")]
        public void ToShortFormatSizeCrossesUnitBoundaries(double size, string expected)
        {
            Assert.Equal(expected, size.ToShortFormatSize());
        }

        [Fact]
        public void LogPackerPacksTheLogFolderAndReadsOpenLogs()
        {
            Directory.CreateDirectory(Config.LogsDir);
            // FileShare.ReadWrite keeps the file open for writing, so reading and packing must
            // work on a log that is in use.
            using (var log = new FileStream(Config.InstallerLogFile, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
            {
                // Non-ASCII text checks that reading decodes UTF-8.
                var bytes = System.Text.Encoding.UTF8.GetBytes("安装日志 line");
                log.Write(bytes, 0, bytes.Length);
                log.Flush();

                Assert.True(LogPacker.TryReadAllText(Config.InstallerLogFile, out var text));
                Assert.Equal("安装日志 line", text);

                var zipPath = LogPacker.CollectAndPackLogs();
                using var zip = ZipFile.OpenRead(zipPath);
                using var reader = new StreamReader(zip.GetEntry("installer.log").Open());
                Assert.Equal("安装日志 line", reader.ReadToEnd());
            }

            // A missing file yields false and a null text instead of throwing.
            Assert.False(LogPacker.TryReadAllText(Path.Combine(Config.LogsDir, "missing.log"), out var missing));
            Assert.Null(missing);
        }

        [Fact]
        public void SevenZipUnzipExtractsEveryEntry()
        {
            var target = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            SevenZipUtils.Unzip(Path.Combine("data", "runtime.7z"), target);
            Assert.Equal("msedgewebview2", File.ReadAllText(Path.Combine(target, "runtime", "msedgewebview2.exe")));
        }
    }
}
