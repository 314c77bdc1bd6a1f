/*
 * Carries the user ID for a message; web_id is emitted only when the ID is all digits, e.g.
 * "12345", while a GUID leaves it null and omitted.
 */
using Newtonsoft.Json;
using System.Text.RegularExpressions;

namespace BelsaRen.Finder
{
    [JsonObject(MemberSerialization.OptIn)]
    public class FinderUser
    {
        [JsonProperty("user_unique_id")]
        public string UserUniqueId { get; }
        private readonly string _webId;
        internal FinderUser(string uid)
        {
            UserUniqueId = uid;
            if (Regex.IsMatch(uid, "^[0-9]+$"))
            {
                _webId = uid;
            }
        }

        [JsonProperty("web_id", NullValueHandling = NullValueHandling.Ignore)]
        public string WebId => _webId;
    }
}
