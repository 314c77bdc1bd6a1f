/*
 * Keeps every OfferGoose setting and replaces only the download URL with the global release build.
 */
namespace BelsaRen.Configs
{
    public class OfferGooseGlobalConfig : OfferGooseConfig
    {
        private const string GLOBAL_URL = "https://cdn.prep-global.example/assets/pc-releases/latest/com/OfferGoose-latest-x64.exe";

        public override string GetDownloadUrl() => GLOBAL_URL;
    }
}
