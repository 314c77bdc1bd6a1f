/*
 * Drives the installer window: it downloads the client installer to a temporary .exe, checks its
 * signature, runs it silently, and reports progress, errors and timings through bound properties
 * and FinderUtils events. StartCommand may create the custom install folder, then runs
 * DownloadAndInstallAsync on a thread-pool thread. When the product needs WebView2, a second
 * download of a .7z runtime archive runs in parallel and sets _done when it ends, and Install
 * waits on _done before it reports the outcome. SetMessage changes Message, HasError and ButtonTag
 * together, and FinishCommand picks its action from ButtonTag. Closing the window either cancels a
 * running installer download after confirmation or deletes the temporary files.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using App.Throttling;
using Downloader;
using log4net;
using BelsaRen.Binder;
using BelsaRen.Common;
using BelsaRen.Configs;
using BelsaRen.Utils;

namespace BelsaRen
{
    /// <summary>
    /// Window-facing state lives in ModelBase-backed properties, while download and timing state
    /// lives in the private fields at the end of the class.
    /// </summary>
    public class MainWindowViewModel : ModelBase
    {
        /// <summary>
        /// Owner window for every message box, and the source of the Closing event hooked in the
        /// constructor.
        /// </summary>
        private readonly Window _window;
        private static readonly ILog Log = log4net.LogManager.GetLogger(typeof(MainWindowViewModel));

        /// <summary>
        /// 设置主窗口中部的图标
        /// </summary>
        public ImageSource Icon => Config.Product.MainWindowIcon;

        /// <summary>
        /// 设置主窗口下部的推荐内容
        /// </summary>
        public FrameworkElement RecommendContent => Config.Product.GetRecommendContent();

        /// <summary>
        /// 开始安装
        /// </summary>
        public bool IsInstallReady
        {
            // Set to true just before the background download starts, and nothing in this class
            // sets it back.
            get => GetValue<bool>();
            set => SetValue(value);
        }

        /// <summary>
        /// 自定义安装位置
        /// </summary>
        public string CustomInstallLocation
        {
            // Starts as Config.Product.DefaultInstallLocation and can be changed by the folder
            // browser. StartCommand copies it into Config, and ExtractZipFile builds its paths
            // from it.
            get => GetValue<string>(() => string.Empty);
            set => SetValue(value);
        }

        /// <summary>
        /// 安装完成后是否生成桌面快捷方式
        /// </summary>
        public bool IsCreateDesktopShortcutChecked
        {
            get => GetValue<bool>(() => true);
            // Besides storing the value, the setter passes an action that mirrors the choice into
            // Config.IsCreateDesktopShortcut.
            set => SetValue(value, () => Config.IsCreateDesktopShortcut = value);
        }

        /// <summary>
        /// 下载进度
        /// </summary>
        public double ProgressValue
        {
            // Percent from 0 to 100. DownloadInstallerAsync resets it to 0 on each attempt,
            // including retries. After that it only rises, because OnDownloadProgressChanged
            // writes only larger values and a successful completion sets 100.
            get => GetValue<double>(() => 0);
            set => SetValue(value);
        }

        /// <summary>
        /// 正在安装
        /// </summary>
        public bool IsInstalling
        {
            get => GetValue<bool>(() => false);
            // Covers only the installer-process step. The separate private _isInstalling field
            // tracks the installer download, and that field is the one OnWindowClosing checks.
            set => SetValue(value);
        }

        /// <summary>
        /// 用于标记进度条的颜色
        /// </summary>
        public bool HasError
        {
            get => GetValue<bool>(() => false);
            set => SetValue(value);
        }

        /// <summary>
        /// 提醒信息
        /// </summary>
        public string Message
        {
            get => GetValue<string>(() => string.Empty);
            set => SetValue(value);
        }

        /// <summary>
        /// 按钮的文字
        /// </summary>
        public ButtonTag ButtonTag
        {
            // Written through SetMessage. FinishCommand reads it to choose between launching the
            // client, retrying the download and packing logs. Unknown, the default for plain
            // status messages, makes FinishCommand do nothing.
            get => GetValue<ButtonTag>(() => ButtonTag.Unknown);
            set => SetValue(value);
        }

        /// <summary>
        /// 按钮的命令
        /// </summary>
        public ICommand StartCommand { get; set; }

        /// <summary>
        /// 选择自定义安装路径
        /// </summary>
        public ICommand BrowserFolderCommand { get; set; }

        /// <summary>
        /// 完成时的命令
        /// </summary>
        public ICommand FinishCommand { get; set; }

        /// <summary>
        /// _shouldDeployWebView2 and _tempFilePath are set before any command exists, because in
        /// silent mode the constructor ends by executing StartCommand, which starts the background
        /// download.
        /// </summary>
        public MainWindowViewModel(Window window)
        {
            _window = window;
            _window.Closing += OnWindowClosing;

            // Read once into a readonly field, so DownloadAndInstallAsync and both waits in
            // Install agree on whether a WebView2 download takes place.
            _shouldDeployWebView2 = Config.Product.ShouldDeployWebView2;

            // 必须要使用 .exe 作为后缀名, 绕过 Win7 下不能运行无后缀名文件的 bug.
            _tempFilePath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".exe");

            // 自定义安装路径
            CustomInstallLocation = Config.Product.DefaultInstallLocation;

            // SetMessage's defaults leave ButtonTag as Unknown, so FinishCommand stays inert until
            // a later step sets a tag.
            SetMessage(LocaleInfo.PreparingToDownload);

            // 当用户点击开始进行安装时触发此命令
            StartCommand = new Command(() =>
            {
                // The user's path is copied into Config, and its folder created, only when custom
                // installation is enabled. Otherwise Config.CustomInstallLocation is left
                // untouched.
                if (Config.Product.IsCustomInstallationEnabled)
                {
                    Config.CustomInstallLocation = CustomInstallLocation;

                    // 如果用户填写的安装路径文件夹不存在, 则需要创建
                    if (!Directory.Exists(Config.CustomInstallLocation))
                    {
                        // If creating the folder fails, for example for lack of permission, the
                        // user gets an alert and the command returns before IsInstallReady is set.
                        // No download starts, and another path can be chosen.
                        try
                        {
                            Directory.CreateDirectory(Config.CustomInstallLocation);
                        }
                        catch (Exception ioe)
                        {
                            Log.Warn($"创建文件夹 {Config.CustomInstallLocation} 出错, 请查看是否有权限", ioe);

                            MessageBoxEx.Alert(_window,
                                string.Format(LocaleInfo.CreateDirectoryFailed,
                                    Config.CustomInstallLocation),
                                LocaleInfo.DialogTitleText, MessageBoxImage.Error);
                            return;
                        }
                    }
                }

                IsInstallReady = true;
                // Keeps the download, the signature check and the blocking installer wait off the
                // UI thread. The task is not awaited, so its outcome reaches the user only through
                // SetMessage and the log.
                Task.Run(DownloadAndInstallAsync);
            });

            // 浏览自定义安装路径
            BrowserFolderCommand = new Command(() =>
            {
                // Browsing starts at the current path under the My Computer root.
                var dialog = new System.Windows.Forms.FolderBrowserDialog()
                {
                    RootFolder = Environment.SpecialFolder.MyComputer,
                    SelectedPath = CustomInstallLocation,
                };

                // Cancelling the dialog leaves CustomInstallLocation unchanged.
                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }

                // The product's folder name is appended to the chosen folder. For example, picking
                // D:\Apps with name X gives D:\Apps\X.
                CustomInstallLocation = Path.Combine(dialog.SelectedPath, Config.Product.InstallLocationName);
            });

            // 点击开始按钮时触发的命令
            FinishCommand = new Command(() =>
            {
                // Dispatches on the current ButtonTag. Any tag other than the three handled here
                // does nothing.
                if (ButtonTag == ButtonTag.LaunchClient)
                {
                    Config.Product.LaunchDesktopClient();
                    return;
                }

                if (ButtonTag == ButtonTag.RetryDownload)
                {
                    // A retry goes through StartCommand again, so the custom path is re-read and
                    // the folder check repeats before a fresh download into the same
                    // _tempFilePath.
                    StartCommand.Execute(null);
                    return;
                }

                if (ButtonTag == ButtonTag.PackLogs)
                {
                    LogPacker.CollectAndPackLogs();
                }
            });

            // 如果是静默安装, 则直接开始
            if (!Config.Product.IsCustomInstallationEnabled)
            {
                // In silent mode the download starts during construction, without a click.
                StartCommand.Execute(null);
            }
        }

        /// <summary>
        /// While the installer download is running, closing asks for confirmation. Yes stops the
        /// download timer, reports a cancel event with the elapsed seconds and cancels both
        /// download services. No sets e.Cancel and keeps the window open. When no download is
        /// running, the temporary installer and WebView2 archive are deleted instead.
        /// </summary>
        private void OnWindowClosing(object sender, CancelEventArgs e)
        {
            try
            {
                if (_isInstalling)
                {
                    var confirm = MessageBoxEx.Confirm(_window,
                        LocaleInfo.UninstallClientTipContent,
                        LocaleInfo.UninstallClientTipTitle,
                        MessageBoxImage.Warning);
                    if (confirm == MessageBoxResult.Yes)
                    {
                        _downloadWatch.Stop();
                        FinderUtils.SendInstallCancelEventAsync(_downloadWatch.Elapsed.TotalSeconds, 0);
                        // A cancelled installer download leaves downloadSucceed false, so no
                        // signature check or install follows. A cancelled WebView2 download still
                        // sets _done through its completion handler.
                        _downloadService?.CancelAsync();
                        _extraDownloadService?.CancelAsync();
                    }
                    else
                    {
                        e.Cancel = true;
                        return;
                    }
                }
                else
                {
                    // 退出时删除下载的安装包
                    if (File.Exists(_tempFilePath))
                    {
                        File.Delete(_tempFilePath);
                    }

                    // 退出时删除下载的 WebView2 组件临时文件
                    if (File.Exists(_extraTempFile))
                    {
                        File.Delete(_extraTempFile);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception in this handler, from the dialog, the cancel calls or the deletes,
                // is only logged, and the window still closes.
                Log.Warn("无法删除下载的安装包", ex);
            }
        }

        /// <summary>
        /// 开始下载并安装客户端.
        /// </summary>
        private async Task DownloadAndInstallAsync()
        {
            // The WebView2 download is started first and runs alongside the installer download. It
            // is not awaited here; Install later waits for it through _done.
            if (_shouldDeployWebView2)
            {
                StartWebView2Download();
            }

            // Short-circuiting means VerifySignature runs only after a successful download, and
            // Install only after a valid signature. Each failing step has already set its own
            // message and button.
            if (await DownloadInstallerAsync() && VerifySignature())
            {
                Install(_tempFilePath);
            }
        }

        /// <summary>
        /// 下载客户端安装包, 返回下载是否成功
        /// </summary>
        private async Task<bool> DownloadInstallerAsync()
        {
            // Returns true only when the completion handler saw neither cancellation nor an error.
            // The handler's verdict reaches this method through the captured downloadSucceed
            // local, which is read after DownloadFileTaskAsync has been awaited.
            try
            {
                bool downloadSucceed = false;
                ProgressValue = 0;
                // Restart discards time from an earlier attempt, so the speed shown and the
                // durations reported cover only this attempt.
                _downloadWatch.Restart();
                // Marks the period during which OnWindowClosing asks before letting the window
                // close.
                _isInstalling = true;

                var downloadUrl = Config.Product.GetDownloadUrl();
                Log.Info("开始下载坚果云客户端..." + downloadUrl);
                // A new service is created for each attempt because the previous one is disposed
                // in the finally block.
                _downloadService = new InstallerDownloadService();

                // 下载进度
                _downloadService.DownloadProgressChanged += OnDownloadProgressChanged;

                // 下载完成
                _downloadService.DownloadFileCompleted += (o, args) =>
                {
                    // A cancellation from the closing dialog returns quietly, leaving
                    // downloadSucceed false and the message unchanged.
                    if (args.Cancelled)
                    {
                        return;
                    }

                    if (args.Error != null)
                    {
                        Log.Warn("下载客户端出错", args.Error);
                        SetMessage(
                            string.Format(LocaleInfo.DownloadFailed,
                                LocaleInfo.NetWorkDisconnected),
                            true, ButtonTag.RetryDownload);

                        downloadSucceed = false;
                        return;
                    }

                    // Forces the bar to 100, because the progress handler rounds percentages down
                    // and may never show 100 itself.
                    ProgressValue = 100;
                    downloadSucceed = true;
                };

                Log.Info("开始下载临时文件...");
                await _downloadService.DownloadFileTaskAsync(downloadUrl, _tempFilePath);
                // Cleared once the await finishes, even when the handler reported a failure.
                _isInstalling = false;

                _downloadWatch.Stop();
                return downloadSucceed;
            }
            catch (Exception ex)
            {
                // Exceptions thrown by the download call get the same retry message as an error
                // reported through the completion event.
                Log.Warn("下载失败:", ex);
                _isInstalling = false;
                SetMessage(string.Format(LocaleInfo.DownloadFailed,
                    LocaleInfo.NetWorkDisconnected), true, ButtonTag.RetryDownload);
                return false;
            }
            finally
            {
                // Disposed on every path, whether the download succeeded, failed or threw.
                _downloadService?.Dispose();
            }
        }

        /// <summary>
        /// 如果 WebView2 组件没有在下载, 则在后台开始下载
        /// </summary>
        private void StartWebView2Download()
        {
            // _extraDownloading stops a second parallel WebView2 download from starting, for
            // example when a retry runs DownloadAndInstallAsync again while the first one is still
            // going.
            if (_extraDownloading) return;

            Task.Run(DownloadWebView2IfAbsentAsync);
        }

        /// <summary>
        /// 验证下载的文件是不是真实的可信文件
        /// </summary>
        /// <returns></returns>
        private bool VerifySignature()
        {
            // A rejected signature offers a fresh download, while an exception during verification
            // offers log packing instead. Both report a failure event with the download seconds
            // and zero install time.
            try
            {
                SetMessage(LocaleInfo.VerifyingDownloadedFileText);

                if (CertUtils.VerifySignature(_tempFilePath))
                {
                    Log.Info("下载验证成功, 可以继续安装.");
                    return true;
                }

                Log.Warn("下载验证不通过!疑似文件被篡改, 无法继续安装.");
                FinderUtils.SendInstallFailEventAsync(_downloadWatch.Elapsed.TotalSeconds, 0, "下载验证不通过!疑似文件被篡改, 无法继续安装.");
                SetMessage(
                    LocaleInfo.SignatureNotValid,
                    true, ButtonTag.RetryDownload);
                return false;
            }
            catch (Exception e)
            {
                Log.Warn("无法验证下载文件的真实性: ", e);
                FinderUtils.SendInstallFailEventAsync(_downloadWatch.Elapsed.TotalSeconds, 0, "无法验证下载文件的真实性: ");
                SetMessage(
                    LocaleInfo.UnableVerifySignature,
                    true, ButtonTag.PackLogs);
                return false;
            }
        }

        /// <summary>
        /// 运行自动安装程序
        /// </summary>
        /// <param name="file">下载好的 .exe 文件</param>
        private void Install(string file)
        {
            Log.Info("开始运行客户端安装文件: " + file);

            // exitcode 0  安装OK,不需要重启  
            // exitcode 1644   指定了非法的安装镜像
            // exitcode 1638   已经安装同样产品的其他版本
            // exitcode 3010   安装ok 但需要重新启动机器
            int exitcode;

            // Every failure path ends in the catch block, including the ArgumentException thrown
            // for an unsuccessful exit code. That block reports the failure and offers log
            // packing.
            try
            {
                IsInstalling = true;
                SetMessage(LocaleInfo.InstallingText);

                // Stopping the download timer here fixes the download time used in the final
                // event, so the install timer measures only the installer process.
                _downloadWatch.Stop();
                _installWatch.Start();

                // Runs the installer hidden, without the shell and without an error dialog, using
                // the product's silent-install arguments.
                var processStartInfo = new ProcessStartInfo()
                {
                    Arguments = Config.Product.SilenceInstallArguments,
                    CreateNoWindow = true,
                    FileName = file,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    ErrorDialog = false,
                    UseShellExecute = false,
                };

                using var process = Process.Start(processStartInfo);

                // Blocks this background thread until the installer exits.
                process.WaitForExit();
                exitcode = process.ExitCode;
                Log.Info($"安装完成, 退出代码为 {exitcode}");

                _installWatch.Stop();

                // 注意: 返回 3010 时说明安装完成, 但需要重启系统
                // 此代码见: https://learn.microsoft.com/en-us/windows/win32/msi/error-codes
                // 根据 issue 报告, 重启似乎不会影响任何功能并可以放心使用软件.
                if (exitcode is 0 or 3010)
                {
                    // 等待 webview2 下载完成后再继续
                    if (_shouldDeployWebView2) _done.WaitOne();

                    // Reached only after the wait on _done above, so the WebView2 step has ended
                    // before extraction and before success is reported.
                    if (Config.Product.ShouldExtractZip)
                    {
                        // 这里会释放出 nsplayer 视频播放组件
                        ExtractZipFile();
                    }

                    HttpListenerUtils.AddUrlAclForWin7();

                    IsInstalling = false;

                    // The reported download time is the larger of the installer and WebView2
                    // timers, since the two downloads ran in parallel. For example, 40 s and 55 s
                    // report 55 s.
                    FinderUtils.SendInstallSuccessEventAsync(Math.Max(_downloadWatch.Elapsed.TotalSeconds, _extraWatch.Elapsed.TotalSeconds), _installWatch.Elapsed.TotalSeconds);

                    SetMessage(LocaleInfo.InstallSuccess, false, ButtonTag.LaunchClient);

                    // Exit code 3010 still counts as success. The reboot alert is shown before
                    // LaunchDesktopClient is called.
                    if (exitcode == 3010)
                    {
                        MessageBoxEx.Alert(_window,
                            LocaleInfo.ERROR_SUCCESS_REBOOT_REQUIRED,
                            LocaleInfo.DialogTitleText,
                            MessageBoxImage.Warning);
                    }

                    Config.Product.LaunchDesktopClient();
                    return;
                }

                IsInstalling = false;
                // Only 1618 and 1625 get their own texts; every other unsuccessful code falls back
                // to the generic failure text.
                var exitText = exitcode switch
                {
                    1618 => LocaleInfo.ERROR_INSTALL_ALREADY_RUNNING,
                    1625 => LocaleInfo.ERROR_INSTALL_PACKAGE_REJECTED,
                    _ => LocaleInfo.ERROR_INSTALL_FAILURE
                };

                var logOnDisk = exitText;
                // When the installer's error log can be read, it is appended after a CRLF, so the
                // alert shows both the text and the log.
                if (LogPacker.TryReadAllText(Config.InstallErrorLogFile, out string log))
                {
                    logOnDisk += "\r\n" + log;
                }

                if (!string.IsNullOrEmpty(logOnDisk))
                {
                    MessageBoxEx.Alert(_window,
                        logOnDisk,
                        LocaleInfo.DialogTitleText,
                        MessageBoxImage.Error);
                }

                // Throwing sends the exit code and text into the catch below, which logs them and
                // sends the message as the failure reason.
                throw new ArgumentException($"客户端安装失败! 返回值: {exitcode}, 提示: {logOnDisk}");
            }
            catch (Exception ex)
            {
                IsInstalling = false;
                Log.Error("客户端安装失败: " + LocaleInfo.AppName, ex);
                _installWatch.Stop();

                // Even on failure the WebView2 task is waited for, so its timer is final before
                // the failure event is sent.
                if (_shouldDeployWebView2) _done.WaitOne();
                
                FinderUtils.SendInstallFailEventAsync(Math.Max(_downloadWatch.Elapsed.TotalSeconds, _extraWatch.Elapsed.TotalSeconds), _installWatch.Elapsed.TotalSeconds, ex.Message);
                SetMessage(string.Format(LocaleInfo.InstallFailed, LocaleInfo.ContactService),
                    true, ButtonTag.PackLogs);
            }
        }

        /// <summary>
        /// 下载成功后如果机器中存在 7-zip 作为解压软件, 就使用它解压 zip 文件
        /// </summary>
        /// <remarks>
        /// 客户端程序员说: 因为 ziparchive 的问题, 会导致用户无法听到声音, 
        /// 所以将 bass 播放器插件打包了出来, 但实际上这个问题应该以优化 ziparchive 为优先选项.
        /// </remarks>
        private void ExtractZipFile()
        {
            // Looks for 7z.exe in SCHOLAR\nsplayer under CustomInstallLocation and returns quietly
            // if it is missing. Otherwise every top-level .zip file in that folder is extracted
            // into the same folder by a hidden 7z process.
            var sw = Stopwatch.StartNew();
            Log.Info("开始解压释放提取媒体文件");

            var installPath = Path.Combine(Path.Combine(CustomInstallLocation, "SCHOLAR"), "nsplayer");
            var sevenZip = Path.Combine(installPath,  "7z.exe");
            if (!File.Exists(sevenZip))
            {
                return;
            }

            // The query is lazy, so Count() and Parallel.ForEach each enumerate the folder
            // separately.
            var zipFiles = Directory.EnumerateFiles(installPath, "*.zip", SearchOption.TopDirectoryOnly)
                .OrderByDescending(filename => filename);

            int zipFilesCount = zipFiles.Count();
            int finishCount = 0;

            SetMessage(string.Format(LocaleInfo.ExtractZipFileText,
                $"{finishCount}/{zipFilesCount}"));

            // Archives are extracted in parallel. Interlocked.Increment keeps the shared counter
            // exact, so with three archives the messages read 1/3, 2/3 and 3/3 in completion
            // order.
            Parallel.ForEach(zipFiles, zipFile =>
            {
                // 7z's x command extracts with full paths, and -o sets the output folder. The
                // quotes let paths contain spaces.
                var arg = "x \"" + zipFile + "\" -o\"" + installPath + "\"";
                using var process = Process.Start(new ProcessStartInfo(sevenZip, arg)
                {
                    WindowStyle = ProcessWindowStyle.Hidden,
                    CreateNoWindow = true
                });
                process.WaitForExit();
                Log.Info(Path.GetFileName(zipFile) + "解压成功");

                int currentFinish = Interlocked.Increment(ref finishCount);
                SetMessage(string.Format(LocaleInfo.ExtractZipFileText,
                    $"{currentFinish}/{zipFilesCount}"));
            });

            sw.Stop();
            Log.Info($"解压释放提取媒体文件结束, 累计用时: {sw.ElapsedMilliseconds} ms");
        }

        /// <summary>
        /// Omitted arguments reset HasError to false and ButtonTag to Unknown, so a plain status
        /// message also clears an earlier error state.
        /// </summary>
        private void SetMessage(string message, bool hasError = false, ButtonTag buttonTag = ButtonTag.Unknown)
        {
            Message = message;
            HasError = hasError;
            ButtonTag = buttonTag;
        }

        /// <summary>
        /// 下载进度变化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="progressChangedEventArgs">进度变化参数</param>
        private void OnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs progressChangedEventArgs)
        {
            // Average speed in bytes per second over the whole attempt, since _downloadWatch was
            // restarted when the attempt began. For example, 20 MB received after 10 s gives 2
            // MB/s.
            var speed = progressChangedEventArgs.ReceivedBytesSize / _downloadWatch.Elapsed.TotalSeconds;
            // 要求百分比数字向小取整, 防止安装包不完整的情况下达到 100%
            double progress = Math.Floor(progressChangedEventArgs.ProgressPercentage);
            // Updating only on a higher whole percent limits UI updates to about one per percent
            // and keeps the bar from moving backwards.
            if (progress > ProgressValue)
            {
                ProgressValue = progress;
                SetMessage(string.Format(LocaleInfo.ProgressDownloadingText,
                    progress, speed.ToShortFormatSize()).PadRight(40));
            }
        }

        /// <summary>
        /// 在后台发起下载请求
        /// </summary>
        private async Task DownloadWebView2IfAbsentAsync()
        {
            // _done is set in the finally block on every path through this method, including the
            // early return when the runtime already exists and any exception. As a result,
            // Install's wait is released on those paths too.
            try
            {
                Log.Info("准备部署 WebView2 运行时组件.");
                _extraDownloading = true;
                _extraWatch.Start();

                // If the runtime executable is already present in the product's WebView2 folder,
                // the download is skipped.
                if (File.Exists(Path.Combine(Config.Product.WebView2RuntimeDir, "msedgewebview2.exe")))
                {
                    return;
                }

                var downloadUrl = WebView2Utils.GetDownloadUrl();
                Log.Info("开始下载 WebView2 组件..." + downloadUrl);

                _extraDownloadService = new InstallerDownloadService();

                // 下载完成
                _extraDownloadService.DownloadFileCompleted += (sender, args) =>
                {
                    // Cancellation and errors are logged and swallowed, so the client install goes
                    // on without the runtime. On success the .7z is unpacked into
                    // WebView2RuntimeDir, and the folder is created first if needed.
                    _extraWatch.Stop();

                    try
                    {
                        if (args.Cancelled)
                        {
                            Log.Info("用户取消下载了 PDF 预览运行环境, 跳过这次下载和安装.");
                            return;
                        }

                        if (args.Error != null)
                        {
                            FinderUtils.SendDownloadFailedEventAsync("Error On WebView2Runtime: " + args.Error.Message);
                            Log.Error("下载 PDF 预览运行环境出现错误!", args.Error);

                            // 这里不阻断后续的安装, 继续进行
                            return;
                        }

                        Log.Info($"下载WebView2运行时组件, 累计用时: {_extraWatch.ElapsedMilliseconds} ms");

                        // 因为文件本来就已经被上文下载了, 所以这里不检查签名

                        if (!File.Exists(_extraTempFile))
                        {
                            Log.Info("无需再进行任何后续的下载和安装步骤.");
                            return;
                        }

                        var unzipSw = Stopwatch.StartNew();
                        if(!Directory.Exists(Config.Product.WebView2RuntimeDir)) Directory.CreateDirectory(Config.Product.WebView2RuntimeDir);
                        SevenZipUtils.Unzip(_extraTempFile, Config.Product.WebView2RuntimeDir);
                        unzipSw.Stop();
                        Log.Info($"解压 WebView2运行时组件, 累计用时: {unzipSw.ElapsedMilliseconds} ms");
                    }
                    catch (Exception e)
                    {
                        Log.Fatal("安装pdf组件时发生了异常. 但无需终止, 继续运行下去! " +
                                  "可能影响的功能: 桌面客户端预览PDF文件", e);
                    }
                    finally
                    {
                        _extraDownloading = false;
                        _done.Set();
                    }
                };

                // The temporary path is assigned before the download starts, so the completion
                // handler and OnWindowClosing use this .7z path.
                _extraTempFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".7z");
                await _extraDownloadService.DownloadFileTaskAsync(downloadUrl, _extraTempFile);
                _extraDownloadService.Dispose();
            }
            catch (Exception ex)
            {
                Log.Warn("下载 webview2 运行时组件失败:", ex);
            }
            finally
            {
                _extraWatch.Stop();
                _extraDownloading = false;
                _done.Set();
            }
        }

        /// <summary>
        /// 临时存储 .7z 文件的地址
        /// </summary>
        private string _extraTempFile = string.Empty;

        /// <summary>
        /// 临时存储安装包的地址
        /// </summary>
        private string _tempFilePath = string.Empty;

        /// <summary>
        /// 下载是否已经完成, 如果下载完成或下载出错, 会由回调函数置为 true
        /// </summary>
        private readonly ManualResetEvent _done = new (false);

        /// <summary>
        /// 统计下载时长
        /// </summary>
        private readonly Stopwatch _downloadWatch = new ();

        /// <summary>
        /// 统计安装时长
        /// </summary>
        private readonly Stopwatch _installWatch = new ();

        /// <summary>
        /// 统计并行下载时长, 比如下载 WebView2 组件的时长
        /// </summary>
        private readonly Stopwatch _extraWatch = new ();

        /// <summary>
        /// Volatile because it is written on thread-pool threads and read by StartWebView2Download
        /// on another thread.
        /// </summary>
        private volatile bool _extraDownloading;

        /// <summary>
        /// 是否安装WebView2插件
        /// </summary>
        private readonly bool _shouldDeployWebView2;

        /// <summary>
        /// Volatile because it is written by the download task and read by OnWindowClosing on the
        /// UI thread.
        /// </summary>
        private volatile bool _isInstalling;

        /// <summary>
        /// Both services are replaced by a new InstallerDownloadService before each of their
        /// downloads.
        /// </summary>
        private DownloadService _downloadService = new DownloadService();
        private DownloadService _extraDownloadService = new DownloadService();
    }
}
