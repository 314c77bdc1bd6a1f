using System.Runtime.InteropServices;
using BelsaRen.Configs;
using BelsaRen.Utils;
using Xunit;

namespace BelsaRen.Tests
{
    public class ConfigTests
    {
        private static readonly bool IsArm = RuntimeInformation.OSArchitecture == Architecture.Arm64;
        private static readonly string Suffix = IsArm ? "-arm" : "";

        private static string UrlWithDemo(IProductConfig product, bool demo)
        {
            Config.IsRunInDemo = demo;
            try
            {
                return product.GetDownloadUrl();
            }
            finally
            {
                Config.IsRunInDemo = false;
            }
        }

        [Fact]
        public void ObleraConfigsPickTheDemoSiteAndTheMachinesArchitecture()
        {
            Assert.Equal("https://demo.paperapp-cn.example/api/v1/download/windows/install" + Suffix, UrlWithDemo(new ObleraConfig(), true));
            Assert.Equal("https://www.paperapp-cn.example/api/v1/download/windows/install" + Suffix, UrlWithDemo(new ObleraConfig(), false));
            Assert.Equal("https://demo.paperapp-global.example/api/v1/download/windows/install" + Suffix, UrlWithDemo(new ObleraGlobalConfig(), true));
            Assert.Equal("https://www.paperapp-global.example/api/v1/download/windows/install" + Suffix, UrlWithDemo(new ObleraGlobalConfig(), false));
        }

        [Fact]
        public void OfferGooseConfigsHaveOneUrlPerRegion()
        {
            const string cn = "https://cdn.prep-cn.example/assets/pc-releases/latest/cn/OfferGoose-latest-x64.exe";
            const string global = "https://cdn.prep-global.example/assets/pc-releases/latest/com/OfferGoose-latest-x64.exe";
            Assert.Equal(cn, UrlWithDemo(new OfferGooseConfig(), true));
            Assert.Equal(cn, UrlWithDemo(new OfferGooseConfig(), false));
            Assert.Equal(global, UrlWithDemo(new OfferGooseGlobalConfig(), true));
            Assert.Equal(global, UrlWithDemo(new OfferGooseGlobalConfig(), false));
        }

        [Fact]
        public void WebView2RuntimeFollowsTheArchitecture()
        {
            var expected = IsArm ? WebView2Utils.WebView2RuntimeDownloadLink_arm64
                : RuntimeInformation.OSArchitecture == Architecture.X64 ? WebView2Utils.WebView2RuntimeDownloadLink_x64
                : WebView2Utils.WebView2RuntimeDownloadLink_x86;
            Assert.Equal(expected, WebView2Utils.GetDownloadUrl());
        }
    }
}
