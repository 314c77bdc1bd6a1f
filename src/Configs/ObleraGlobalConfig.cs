/*
 * Oblera settings identical to ObleraConfig, except that the download comes from the global hosts,
 * with demo versus regular chosen the same way.
 */
using BelsaRen.Utils;

namespace BelsaRen.Configs
{
    public class ObleraGlobalConfig : ObleraConfig
    {
        private const string DEMO_URL = "https://demo.paperapp-global.example";
        private const string NON_DEMO_URL = "https://www.paperapp-global.example";

        public override string GetDownloadUrl()
        {
            var baseUrl = Config.IsRunInDemo ? DEMO_URL : NON_DEMO_URL;
            var platformSuffix = OSInfoUtils.IsArm64Platform() ? "-arm" : "";
            return $"{baseUrl}/api/v1/download/windows/install{platformSuffix}";
        }
    }
}
