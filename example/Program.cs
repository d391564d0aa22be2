// The host's part: loads the exporter plug-in the way the migration host does, runs an export into a folder, or shows
// the options panel.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Talnelio.Common;
using Talnelio.Common.EcmContentServerExporter;
using Talnelio.Common.EcmContentServerExporter.CustomOptionsWizard;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmExporterWizard;
using Talnelio.Common.WebAuth;

namespace Example
{
    /// <summary>
    /// A console host with three commands, export, panel and signin, each returning 0 on success
    /// and 1 on failure, with 2 kept for a usage error.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            // Under Mono the first use of System.Web's HttpUtility would swap the app config for the web configuration,
            // after which the exporter's settings and sections read as missing; setting the encoder first keeps it.
            System.Web.Util.HttpEncoder.Current = new System.Web.Util.HttpEncoder();
            // Export takes exactly a settings file and an output folder, plus an optional previous
            // output folder as the fourth argument; any other count falls through to usage.
            if ((args.Length == 3 || args.Length == 4) && args[0] == "export")
            {
                return Export(args[1], args[2], args.Length == 4 ? args[3] : null);
            }

            // Panel accepts any number of arguments; only the second, when present, is used as the
            // settings file.
            if (args.Length >= 1 && args[0] == "panel")
            {
                return Panel(args.Length > 1 ? args[1] : null);
            }

            if (args.Length == 2 && args[0] == "signin")
            {
                return SignIn(args[1]);
            }

            Console.WriteLine("usage: Example.exe export <settings.xml> <output folder> [previous output folder] | panel [settings.xml] | signin <settings.xml>");
            return 2;
        }

        /// <summary>
        /// Loads the whole XML file and hands its root element to CustomOptionsParser; the cast
        /// expects the parser to give CustomOptions.
        /// </summary>
        public static CustomOptions ReadSettings(string file)
        {
            var document = new XmlDocument();
            document.Load(file);
            return (CustomOptions)new CustomOptionsParser().GetCustomOptions(document.DocumentElement);
        }

        /// <summary>
        ///     Posts the server's sign-in form as a browser would and writes the LLCookie it got into the cookie cache
        ///     that the exporter reads on Connect when comments or forms are exported.
        /// </summary>
        public static int SignIn(string settingsFile)
        {
            CustomOptions options = ReadSettings(settingsFile);
            // Only the URL is trimmed; the user name and password are sent as stored.
            return SignIn(options.WebFullCgiUrl.Trim(), options.WebUsername, options.WebPassword);
        }

        public static int SignIn(string url, string username, string password)
        {
            var cookies = new CookieContainer();
            using (var handler = new HttpClientHandler { CookieContainer = cookies })
            using (var client = new HttpClient(handler))
            {
                var form = new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    ["func"] = "ll.login", ["username"] = username, ["password"] = password
                });
                // The post is waited on synchronously with .Result.
                HttpResponseMessage response = client.PostAsync(url, form).Result;
                // A 2xx answer alone is not success: the container must also hold an LLCookie for
                // this URL, so a page returned with 200 and no cookie still gives 1.
                if (!response.IsSuccessStatusCode || cookies.GetCookies(new Uri(url))["LLCookie"] == null)
                {
                    Console.WriteLine("Sign-in failed: " + (int)response.StatusCode + " " + response.ReasonPhrase);
                    return 1;
                }
            }

            // The cookies are written after the client is disposed; the container outlives the
            // handler and still holds the cookie received.
            string cacheFile = Utils.GetTalnelioSiteCookie(url);
            CookieContainerHelpers.WriteCookiesToDisk(cacheFile, cookies);
            Console.WriteLine("Signed in; the cookie is cached in " + cacheFile);
            return 0;
        }

        /// <summary>
        ///     With a previous output folder, only what failed there (its Exporter_Report_*.html) is exported again, under
        ///     the direct roots of the settings.
        /// </summary>
        public static int Export(string settingsFile, string outputFolder, string previousOutputFolder = null)
        {
            CustomOptions options = ReadSettings(settingsFile);
            var exporter = new ContentServerExporter { CustomOptions = options };
            // A previous output folder turns on partial migration, points the exporter at that
            // folder's reports and limits the crawl to the additional root folders of the
            // settings.
            if (previousOutputFolder != null)
            {
                exporter.IsPartialMigration = true;
                exporter.PreviousRePortLoacation = previousOutputFolder;
                exporter.FoldersToExport = options.AdditionalRootFolders.ToArray();
            }

            Directory.CreateDirectory(outputFolder);
            try
            {
                // On a false result or an exception, TestConnection is called only to get a
                // message, the execution report is printed and 1 is returned, without writing any
                // listing or report file.
                if (!exporter.Connect(options.WebFullCgiUrl, options.WebUsername, options.WebPassword, true))
                {
                    exporter.TestConnection(out string message);
                    Console.WriteLine("Connect failed: " + message);
                    PrintReport(exporter);
                    return 1;
                }
            }
            catch (Exception e)
            {
                exporter.TestConnection(out string message);
                Console.WriteLine("Connect failed: " + message + " (" + e.Message + ")");
                PrintReport(exporter);
                return 1;
            }

            var listing = new StringBuilder();
            var acls = new StringBuilder();
            var failed = new StringBuilder();
            int folders = 0, items = 0, files = 0;
            // Full paths already chosen for a document, used to rename later versions with the
            // same name.
            var written = new HashSet<string>();
            // Breadth first: children are queued as each folder is read, so all folders of one
            // level are listed before any deeper one.
            var queue = new Queue<Folder>(exporter.GetRootFolders());
            while (queue.Count > 0)
            {
                Folder folder = queue.Dequeue();
                folders++;
                listing.AppendLine("F " + folder.Path + Describe(folder));
                WriteAcl(acls, folder.Path, exporter.GetFolderACL(folder));
                foreach (Folder child in exporter.GetSubFolders(folder))
                {
                    queue.Enqueue(child);
                }

                // The host picks up what the exporter created during the crawl, such as a duplicate container as a link.
                foreach (Document link in folder.Documents.Where(d => d.IsCreatedDuringFolderCrawl))
                {
                    items++;
                    listing.AppendLine("I " + link.Path + Describe(link));
                }

                if (!folder.IsSucessFullyExported)
                {
                    failed.AppendLine(ReportRow(folder, folder.ErrorMessage));
                }

                // Items are read with no filter pairs and int.MaxValue as the last argument, after
                // the folder's own listing, ACL and subfolders.
                foreach (Item item in exporter.GetFolderItems(folder, new PropertyValuePair[0], false, int.MaxValue))
                {
                    items++;
                    listing.AppendLine("I " + item.Path + Describe(item));
                    WriteAcl(acls, item.Path, exporter.GetItemACL(item));
                    // Files go under content, mirroring the folder path split into sanitised
                    // segments.
                    string target = Path.Combine(outputFolder, "content", Safe(folder.Path));
                    Directory.CreateDirectory(target);
                    string fileName = FileUtil.GetValidFileSystemName(item.Name);
                    if (item is Document document)
                    {
                        // Versions of one document share its name: the newest keeps it, older ones get their label.
                        if (!written.Add(Path.Combine(target, fileName)))
                        {
                            fileName = Path.GetFileNameWithoutExtension(fileName) + " (version " + document.VersionLabel + ")" +
                                       Path.GetExtension(fileName);
                        }

                        bool downloaded = exporter.DownloadItem(folder, item, target, fileName, out string error);
                        // A failed download is counted nowhere but the listing and the failure
                        // report, where it becomes a Document row with its error.
                        files += downloaded ? 1 : 0;
                        listing.AppendLine(downloaded ? "  downloaded " + fileName : "  download failed: " + error);
                        if (!downloaded)
                        {
                            failed.AppendLine(ReportRow(item, error));
                        }
                    }

                    if (item.Attachments.Any())
                    {
                        // The exporter writes into the folder it is given; creating it is the host's part, as for items.
                        Directory.CreateDirectory(Path.Combine(outputFolder, "attachments", Safe(item.Path)));
                        if (exporter.DownloadAttachments(item, Path.Combine(outputFolder, "attachments"), Safe(item.Path), true))
                        {
                            // All attachments are counted only when DownloadAttachments returns
                            // true; a false result adds none.
                            files += item.Attachments.Count();
                        }
                    }
                }
            }

            File.WriteAllText(Path.Combine(outputFolder, "listing.txt"), listing.ToString());
            // The file name carries the local time as yyyyMMdd_HHmmss, matching the
            // Exporter_Report_*.html pattern a later partial run reads.
            WriteReport(Path.Combine(outputFolder, $"Exporter_Report_{DateTime.Now:yyyyMMdd_HHmmss}.html"), failed);
            File.WriteAllText(Path.Combine(outputFolder, "acl.txt"), acls.ToString());
            exporter.ExportGlobalAcl(Path.Combine(outputFolder, "global-acl.xml"));
            var model = new StringBuilder();
            // The filter fields set is listed after the exporter's property sets, one line per set
            // with its property titles.
            foreach (PropertySet set in exporter.GetPropertiesSets().Concat(new[] { exporter.GetFilterFields() }))
            {
                model.AppendLine(set.Id + ": " + string.Join(", ", set.Properties.Select(p => p.Title)));
            }

            File.WriteAllText(Path.Combine(outputFolder, "property-sets.txt"), model.ToString());
            // Close is reached only on this success path.
            exporter.Close();
            Console.WriteLine($"Exported {folders} folders, {items} items, {files} files to {outputFolder}");
            PrintReport(exporter);
            return 0;
        }

        /// <summary>
        ///     The host's report of what failed, in the form a partial migration reads back: one row per failed folder or
        ///     item, its cells the name, the path, the error (its evc attribute counts the errors) and the kind.
        /// </summary>
        private static void WriteReport(string file, StringBuilder rows) =>
            File.WriteAllText(file, "<html><body><table>\n<tr><th>Name</th><th>Path</th><th>Error</th><th>Type</th></tr>\n" +
                                    rows + "</table></body></html>\n");

        /// <summary>
        /// Each cell is HTML-encoded; any item that is not a Folder is written with the kind
        /// Document.
        /// </summary>
        private static string ReportRow(Item item, string error) =>
            $"<tr><td>{WebUtility.HtmlEncode(item.Name)}</td><td>{WebUtility.HtmlEncode(item.Path)}</td>" +
            $"<td evc='1'>{WebUtility.HtmlEncode(error)}</td><td>{(item is Folder ? "Folder" : "Document")}</td></tr>";

        /// <summary>
        /// Properties with a null or empty value are left out; each other one goes on its own line,
        /// indented four spaces under the item's line.
        /// </summary>
        private static string Describe(Item item) =>
            string.Concat(item.Properties.Where(p => p.Value != null && p.Value.ToString() != string.Empty)
                .Select(p => "\n    " + p.Property.Title + " = " + Flatten(p.Value)));

        /// <summary>
        /// Collections other than strings are joined with "; ", so a string array of "A" and "B"
        /// gives "A; B"; other values have line breaks turned into spaces to keep one line per
        /// property.
        /// </summary>
        private static string Flatten(object value) =>
            value is System.Collections.IEnumerable list && !(value is string)
                ? string.Join("; ", list.Cast<object>())
                : value.ToString().Replace("\n", " ");

        /// <summary>
        /// A null ACL writes nothing; each entry gives one tab-separated line of path, entity id,
        /// group or user, and mask.
        /// </summary>
        private static void WriteAcl(StringBuilder acls, string path, AccessControlList acl)
        {
            if (acl == null)
            {
                return;
            }

            foreach (AccessControlEntry entry in acl.Entries)
            {
                acls.AppendLine($"{path}\t{entry.EntityId}\t{(entry.IsGroup ? "group" : "user")}\t{entry.Mask}");
            }
        }

        /// <summary>
        /// Splits on "/", drops empty segments and sanitises each one, so "/Enterprise/Projects/"
        /// becomes Enterprise and Projects joined by the platform's separator.
        /// </summary>
        private static string Safe(string path) =>
            string.Join(Path.DirectorySeparatorChar.ToString(),
                path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(FileUtil.GetValidFileSystemName));

        private static void PrintReport(ContentServerExporter exporter)
        {
            Console.WriteLine("Execution report:");
            // Prints each entry of the exporter's execution report with two leading spaces.
            foreach (var entry in exporter.ExecutionReport.Entries)
            {
                Console.WriteLine("  " + entry);
            }
        }

        public static int Panel(string settingsFile)
        {
            // A settings file is optional; without one the panel starts from a new CustomOptions,
            // and only the first panel returned is shown.
            object options = settingsFile == null ? new CustomOptions() : ReadSettings(settingsFile);
            CustomOptionsWizardPanel panel = new ContentServerExporter().GetCustomOptionsPanels(options)[0];
            using (var form = new Form { Text = "Content Server options", Width = 900, Height = 700 })
            {
                var ok = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
                panel.Dock = DockStyle.Fill;
                form.Controls.Add(panel);
                form.Controls.Add(ok);
                form.AcceptButton = ok;
                form.ShowDialog();
                // Validity is checked after the dialog closes, however it was closed, and an
                // invalid panel gives 1 with no options printed.
                if (!panel.IsValid())
                {
                    Console.WriteLine("The options are not valid.");
                    return 1;
                }
            }

            // The chosen options are printed without passwords.
            Console.WriteLine(((CustomOptions)panel.GetExportParams()).GetPasswordFreeCustomOptions());
            return 0;
        }
    }
}
