using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// Config's statics (IsRunInDemo, Channel, WebCampaign) are shared by every test.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BelsaRen.Tests
{
    internal static class TestSetup
    {
        /// <summary>Keeps Config.AppDir (ApplicationData) inside a temporary folder.</summary>
        [ModuleInitializer]
        internal static void Init()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "belsaren-tests-" + Guid.NewGuid().ToString("N")));
        }
    }
}
