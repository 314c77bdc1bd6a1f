namespace BelsaRen.Common
{
    /// <summary>
    /// 推广链接带来的活动信息, 其字段会合并到每个事件的参数中
    /// </summary>
    public class WebCampaign
    {
        /// <summary>
        /// 推广链接配置的用户id
        /// </summary>
        public string ID { get; set; }
    }
}
