using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace TALDEVAN.Tests.Capture
{
    static class DeviceHome
    {
        /// <summary>The device (Essentials stand-in) keeps its files in a temp folder, not the user's.</summary>
        [ModuleInitializer]
        internal static void Init()
        {
            var home = Path.Combine(Path.GetTempPath(), "taldevan-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("DEVICE_HOME", home);
        }
    }
}
