namespace BelsaRen
{
    /// <summary>
    /// 完成按钮的用途
    /// </summary>
    public enum ButtonTag
    {
        Unknown,
        LaunchClient,
        RetryDownload,
        PackLogs
    }
}
