using System;
using System.IO;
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
            Server = Server.Start(DataFile("sample.json"), $"http://127.0.0.1:{Server.FreePort()}/otcs/cs.exe/");
        }

        public Server Server { get; }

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
