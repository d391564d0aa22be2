using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ContentServerStub;
using Newtonsoft.Json.Linq;
using Talnelio.Common.EcmContentServerExporter;
using Talnelio.Common.EcmContentServerExporter.CustomOptionsWizard;
using Talnelio.Common.EcmExporter;
using Xunit;

// Windows Forms under Mono is not safe for forms made on several threads at once, and the exporter keeps static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>The server replacement, started in-process on a free loopback port with the sample data.</summary>
    public sealed class ServerFixture : IDisposable
    {
        public ServerFixture()
        {
            MonoConfig.KeepAppConfig();
            Server = Start("sample.json");
        }

        public Server Server { get; }

        /// <summary>Another server on the sample data whose tickets expire after a second.</summary>
        public static Server StartWithShortTickets() => StartChanged("short-tickets.json", data => data["server"]["ticket_ttl"] = 1);

        /// <summary>A server on the sample data after a change to it, written to the data folder under the given name.</summary>
        public static Server StartChanged(string dataFile, Action<JObject> change)
        {
            JObject data = JObject.Parse(File.ReadAllText(DataFile("sample.json")));
            change(data);
            File.WriteAllText(DataFile(dataFile), data.ToString());
            return Start(dataFile);
        }

        /// <summary>The node with this id, wherever it sits in the data's tree.</summary>
        public static JObject Node(JObject data, int id) => (JObject)data["nodes"].SelectToken($"$..[?(@.id == {id})]");

        /// <summary>A server replacement on a data file of the tests' data folder, on a free loopback port.</summary>
        public static Server Start(string dataFile) =>
            Server.Start(DataFile(dataFile), $"http://127.0.0.1:{Server.FreePort()}/otcs/cs.exe/");

        /// <summary>Signs in through the server's form as the example does, which writes the cookie it got into the cache.</summary>
        public void SignInAndCacheCookie() => Assert.Equal(0, Example.Program.SignIn(Server.CgiUrl, "admin", "admin-password"));

        /// <summary>An exporter connected to the given server as the host does it.</summary>
        public ContentServerExporter Connect(Server server, Action<CustomOptions> configure = null)
        {
            CustomOptions options = Options();
            options.WebFullCgiUrl = server.CgiUrl;
            configure?.Invoke(options);
            var exporter = new ContentServerExporter { CustomOptions = options };
            Assert.True(exporter.Connect(options.WebFullCgiUrl, options.WebUsername, options.WebPassword, true));
            return exporter;
        }

        public static string DataFile(string name) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", name);

        public CustomOptions Options(string password = "admin-password") =>
            new CustomOptions
            {
                WebFullCgiUrl = Server.CgiUrl, WebUsername = "admin", WebPassword = password, TimeZoneInfoId = "UTC",
                MaxVersionNumber = "", AdditionalRootFolders = new System.Collections.Generic.List<string>()
            };

        /// <summary>An exporter created and connected the way the host does it.</summary>
        public ContentServerExporter Connect(Action<CustomOptions> configure = null) => Connect(Server, configure);

        /// <summary>Every folder and item below the roots, walked as the host walks them.</summary>
        public static List<Item> Walk(ContentServerExporter exporter, Func<Folder, bool> descend = null)
        {
            var found = new List<Item>();
            var queue = new Queue<Folder>(exporter.GetRootFolders());
            while (queue.Count > 0)
            {
                Folder folder = queue.Dequeue();
                found.Add(folder);
                found.AddRange(exporter.GetFolderItems(folder, new PropertyValuePair[0], false, int.MaxValue));
                foreach (Folder child in exporter.GetSubFolders(folder).Where(f => descend == null || descend(f)))
                {
                    queue.Enqueue(child);
                }
            }

            return found;
        }

        public void Dispose() => Server.Dispose();
    }

    public static class MonoConfig
    {
        /// <summary>
        /// Under Mono the first use of System.Web's HttpUtility looks up the encoder type in the web configuration and
        /// swaps the process's configuration system for the web one, after which the app config's settings and sections
        /// read as missing. Setting the encoder first, as the example does at its start, keeps the app config.
        /// </summary>
        public static void KeepAppConfig() => System.Web.Util.HttpEncoder.Current = new System.Web.Util.HttpEncoder();
    }

    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }
}
