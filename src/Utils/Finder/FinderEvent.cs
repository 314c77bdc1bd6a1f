/*
 * Serializable event record: only the three JsonProperty members reach the JSON, as event, params
 * (default "{}") and local_time_ms.
 */
using Newtonsoft.Json;

namespace BelsaRen.Finder
{
    [JsonObject(MemberSerialization.OptIn)]
    public class FinderEvent
    {
        [JsonProperty("event")]
        public string EventName { get; set; } = string.Empty; // 必填
        [JsonProperty("params")]
        public string Params { get; set; } = "{}"; // 接口不允许为空
        [JsonProperty("local_time_ms")]
        public long TimeStamp { get; set; }
    }
}
