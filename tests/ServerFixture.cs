using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Web;
using ContentServerStub;
using Talnelio.Common.EcmContentServerExporter;
using Talnelio.Common.EcmContentServerExporter.CustomOptionsWizard;
using Xunit;

namespace Tests
{
    /// <summary>The server replacement, started in-process on a free loopback port with the sample data.</summary>
    public sealed class ServerFixture : IDisposable
    {
        public ServerFixture()
        {
            KeepAppSettings();
            Server = Server.Start(DataFile("sample.json"), $"http://127.0.0.1:{Server.FreePort()}/otcs/cs.exe/");
        }

        public Server Server { get; }

        /// <summary>On Mono, the first use of System.Web in the test AppDomain (the server replacement parses queries with
        /// it) swaps in the web configuration system, after which the app settings of Tests.dll.config read as empty; the
        /// client configuration system is put back once System.Web is set up.</summary>
        private static void KeepAppSettings()
        {
            FieldInfo configSystem = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic);
            _ = ConfigurationManager.AppSettings;
            object clientConfigSystem = configSystem?.GetValue(null);
            HttpUtility.UrlEncode("a b");
            configSystem?.SetValue(null, clientConfigSystem);
        }

        public static string DataFile(string name) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", name);

        public CustomOptions Options(string password = "admin-password") =>
            new CustomOptions
            {
                WebFullCgiUrl = Server.CgiUrl, WebUsername = "admin", WebPassword = password, TimeZoneInfoId = "UTC",
                MaxVersionNumber = "", AdditionalRootFolders = new System.Collections.Generic.List<string>()
            };

        /// <summary>An exporter created and connected the way the host does it.</summary>
        public ContentServerExporter Connect(Action<CustomOptions> configure = null)
        {
            CustomOptions options = Options();
            configure?.Invoke(options);
            var exporter = new ContentServerExporter { CustomOptions = options };
            Assert.True(exporter.Connect(options.WebFullCgiUrl, options.WebUsername, options.WebPassword, true));
            return exporter;
        }

        public void Dispose() => Server.Dispose();
    }

    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }
}
