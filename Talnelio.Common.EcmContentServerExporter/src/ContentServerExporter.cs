/*
 * Exports items, attachments and security entities from a Content Server through its REST API,
 * with ticket-based authentication. The constructor fills static lookup tables and reads tuning
 * values from the application settings. Connect must succeed before any download: it checks that
 * custom options are set, builds the TokenHelper, gets session cookies when comments or forms are
 * exported, and checks that a ticket can be obtained. Only after that does it set _url and
 * IsConnected and load the delta, ACL and user files. DownloadItem picks one of three paths by
 * item type and property set, and the shared _securityEntityCache is filled by CacheEntityDetails
 * and GetEntityDetails and emptied by Close.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using PuppeteerSharp;
using RestSharp;
using Talnelio.Common.EcmContentServerExporter.AccessControl;
using Talnelio.Common.EcmContentServerExporter.ContentServerProperty;
using Talnelio.Common.EcmContentServerExporter.ContentServerRolePermission;
using Talnelio.Common.EcmContentServerExporter.Utilities;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmExporter.Interfaces;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.WebAuth;
using File = System.IO.File;
using Group = Talnelio.Common.EcmExporter.Group;
using Task = System.Threading.Tasks.Task;
using User = Talnelio.Common.EcmExporter.User;
using Talnelio.Common.EcmContentServerExporter.CustomOptionsWizard;
using Talnelio.Common.Logging;

namespace Talnelio.Common.EcmContentServerExporter
{
    public partial class ContentServerExporter : PauseAndResume, IEcmXmlStoreExporter, ISecurityExporter
    {
        private const string UnKnownFeature = "An unknown feature was specified";
        private const int PageLimit = 25;
        /// <summary>
        /// Chunk size in bytes for copying a response stream to disk, used by both the attachment
        /// and the item download loops.
        /// </summary>
        private const int WebClientDownloadBufferLength = 16384;
        private const string LogName = "OpenText Content Server Exporter";

        /// <summary>
        /// Set when ticket authentication fails in Connect, just before the exception is rethrown.
        /// </summary>
        private string _errorMessage;
        private WizardPanelCustomOptions _customOptionsPanel;
        private TokenHelper _tokenHelper;
        private CustomOptions _customOptions;
        /// <summary>
        /// ACL entries read from AclFilePath during Connect, only when security settings are
        /// exported and the path is set.
        /// </summary>
        private List<EntityPermission> _permissionsCache;
        private ItemsToReExport _itemsToReExport;
        /// <summary>
        /// Replaced with an empty dictionary on every Connect.
        /// </summary>
        private Dictionary<string, bool> _duplicateItemsId = new Dictionary<string, bool>();

        /// <summary>
        /// Collects the warnings and errors from connecting and downloading; exposed through the
        /// ExecutionReport property.
        /// </summary>
        private readonly IExecutionReport _executionReport = new EcmExecutionReport();

        /// <summary>
        /// Stays empty until Connect succeeds. Download request URLs are built from it after
        /// trimming a trailing slash.
        /// </summary>
        private string _url = string.Empty;

        /// <summary>
        /// Cleared by Close together with the other two caches.
        /// </summary>
        private readonly ConcurrentDictionary<string, PropertySet> _categoryPropertySets =
            new ConcurrentDictionary<string, PropertySet>();

        private readonly ConcurrentDictionary<string, Property> _attributeIdToProperty =
            new ConcurrentDictionary<string, Property>();

        /// <summary>
        /// Its stop and pause flags are checked by DownloadAttachments between attachments and
        /// between buffer chunks.
        /// </summary>
        private readonly ProgressStatusIndicator _psi = new ProgressStatusIndicator();
        /// <summary>
        /// Milliseconds; the default of 300000 is five minutes. It is used as the RestClient
        /// timeout and passed to GetDocumentTimeout for item downloads.
        /// </summary>
        private readonly int _timeout = 300000;
        /// <summary>
        /// Passed to the TokenHelper built in Connect.
        /// </summary>
        private readonly int _waitBeforeTokenRenew = 30000;
        /// <summary>
        /// Starting retry budget for API and form downloads, and the base used to number attempts
        /// in the log.
        /// </summary>
        private readonly int _apiRetryAttempts = 10;

        /// <summary>
        /// Keyed by the numeric entity id. Both CacheEntityDetails and GetEntityDetails read from
        /// it and add to it, and Close clears it.
        /// </summary>
        private readonly ConcurrentDictionary<int, SecurityEntity> _securityEntityCache =
            new ConcurrentDictionary<int, SecurityEntity>();

        /// <summary>
        /// Replaced in Connect with the contents of DeltaItemIdFilePath when that path is set.
        /// </summary>
        private Dictionary<int, string> _dataIdWithParentIdFromFileForDelta = new Dictionary<int, string>();

        private List<int> _directRoots = new List<int>();

        private object _lockCurrentlyReExportingFolder = new object();

        /// <summary>
        /// The static tables for images, properties, property sets, permissions and roles are set
        /// up first, before any setting is read.
        /// </summary>
        public ContentServerExporter()
        {
            ContentServerImages.InitializeImageList();
            ContentServerProperties.InitializeProperties();
            ContentServerPropertiesSets.InitializePropertySets();
            ContentServerPermissions.InitializePermissions();
            ContentServerRoles.InitializeRoles();

            // When the OtdsAuthQuery setting is present it is stored with a leading "?". Connect
            // appends it to the server URL when it asks ClaimWebAuth for cookies.
            var otdsAuthQuery = ConfigurationManager.AppSettings["OtdsAuthQuery"];
            if (!string.IsNullOrEmpty(otdsAuthQuery))
            {
                Log.WriteLine(LogName, "Content Server OtdsAuthQuery: {0}", otdsAuthQuery);
                _otdsAuthQuery = "?" + otdsAuthQuery;
            }
            try
            {

                // TryParse writes 0 into _timeout when it fails, so the explicit reset is what
                // restores the five-minute default for a missing or non-numeric setting.
                if (!int.TryParse(ConfigurationManager.AppSettings["Timeout"], out _timeout))
                {
                    _timeout = 300000;
                }
                Log.WriteLine(LogName, "Content Server API Timeout: {0}", _timeout);
            }
            catch (Exception e)
            {
                Log.WriteLine(LogLevel.DEBUG, LogName,
                    "Warning: Error reading configuration parameter 'Timeout'", e);
            }

            try
            {
                bool otdsAuthNoSso = false;
                if (!bool.TryParse(ConfigurationManager.AppSettings["ContentServerOtdsAuthNoSso"], out otdsAuthNoSso))
                {
                    otdsAuthNoSso = true;
                }
                Log.WriteLine(LogLevel.DEBUG, LogName, "ContentServerOtdsAuthNoSso: {0}", otdsAuthNoSso);
            }
            catch (Exception e)
            {
                Log.WriteLine(LogLevel.DEBUG, LogName,
                    "Warning: Error reading configuration parameter 'ContentServerOtdsAuthNoSso'", e);
        }

            try
            {
                // A missing or unparsable value keeps the field's default.
                if (int.TryParse(ConfigurationManager.AppSettings["ContentServerWaitBeforeTokenRenew"], out var waitBeforeTokenRenew))
                {
                    _waitBeforeTokenRenew = waitBeforeTokenRenew;
                }
                Log.WriteLine(LogLevel.DEBUG, LogName, "ContentServerWaitBeforeTokenRenew: {0}", _waitBeforeTokenRenew);
            }
            catch (Exception e)
            {
                Log.WriteLine(LogLevel.DEBUG, LogName,
                    "Warning: Error reading configuration parameter 'ContentServerWaitBeforeTokenRenew'", e);
            }

            try
            {
                // As with Timeout, a missing or unparsable value keeps the field's default of 10,
                // so the retry budget is never left at 0.
                if (int.TryParse(ConfigurationManager.AppSettings["ContentServerApiRetryAttempts"], out var apiRetryAttempts))
                {
                    _apiRetryAttempts = apiRetryAttempts;
                }
                Log.WriteLine(LogLevel.DEBUG, LogName, "ContentServerApiRetryAttempts: {0}", _apiRetryAttempts);
            }
            catch (Exception e)
            {
                Log.WriteLine(LogLevel.DEBUG, LogName,
                    "Warning: Error reading configuration parameter 'ContentServerApiRetryAttempts'", e);
            }

            try
            {
                // bool.Parse throws on a missing (null) or non-boolean setting, and the catch then
                // falls back to exporting nested groups.
                _exportNestedGroups = bool.Parse(ConfigurationManager.AppSettings["ContentServerExportNestedGroups"]);
                Log.WriteLine(LogName, "ContentServerExportNestedGroups: {0}", _exportNestedGroups);
            }
            catch (Exception e)
            {
                Log.WriteLine(LogName,
                    "Warning: Error reading configuration parameter 'ContentServerExportNestedGroups'. Default value of 'true' will be used.", e);
                _exportNestedGroups = true;
            }
        }

        /// <summary>
        /// Browser cookie built from the LLCookie session cookie when forms are exported; passed to
        /// FormUtilities.DownloadFormToPdf.
        /// </summary>
        private CookieParam _cookieParam;
        private readonly bool _exportNestedGroups;
        private CookieContainer _cookieContainer;

        /// <summary>
        /// Builds group membership from the user file, whose rows each pair a parent id with one
        /// child entity. Rows are grouped by parent id. The parent comes from the cache or
        /// GetEntityDetails, and each child is either reused from the cache or created from the
        /// row, then attached when the parent is a Group. Only the per-row work is inside the try,
        /// so a non-numeric parent id throws out of the method.
        /// </summary>
        private void CacheEntityDetails()
        {
            Log.WriteLine(LogLevel.DEBUG, LogName, "Caching group and user details.");
            List<EntityDetails> assignments = ReadFileUtilities.ReadGroupOrUserFromFile(_executionReport, _customOptions.UserFilePath);
            if (assignments == null)
            {
                return;
            }

            // For example, rows (10, 20) and (10, 21) form one grouping with key "10", and both
            // children are attached to entity 10.
            foreach (IGrouping<string, EntityDetails> parentRows in assignments.GroupBy(x => x.Id))
            {
                String id = parentRows.Key;
                SecurityEntity entity = null;

                if (!string.IsNullOrEmpty(id) && !_securityEntityCache.TryGetValue(
                        Int32.Parse(id), out entity))
                {
                    entity = GetEntityDetails(id);
                }

                foreach (EntityDetails assignment in parentRows)
                {
                    try
                    {
                        SecurityEntity member;

                        // A child already cached is only attached to the parent, if it is not a
                        // member yet. No new object is built for it.
                        if (_securityEntityCache.TryGetValue(Int32.Parse(assignment.ChildId), out member))
                        {
                            Group parentGroup = entity as Group;
                            if (parentGroup != null &&
                                !parentGroup.ContainsMember(member, this))
                            {
                                parentGroup.AddMember(member);
                            }
                            continue;
                        }

                        string fullName = ExporterUtilities.GetUserFullName(assignment.FirstName, null, assignment.LastName);
                        // A Type of 0 builds a User with the row's name and email. Any other value
                        // builds a Group with an empty third argument.
                        if (assignment.Type == 0)
                        {
                            member = new User(assignment.ChildId, assignment.ChildName, fullName, assignment.Email);
                        }
                        else
                        {
                            member = new Group(assignment.ChildId, assignment.ChildName, "");
                        }

                        // Caching the child here lets later rows that name the same ChildId under
                        // another parent reuse this same object.
                        _securityEntityCache.TryAdd((Int32.Parse(assignment.ChildId)), member);
                        Group parentGroup1 = entity as Group;
                        if (parentGroup1 != null &&
                            !parentGroup1.ContainsMember(member, this))
                        {
                            parentGroup1.AddMember(member);
                        }
                    }
                    catch (Exception e)
                    {
                        Log.WriteLine(LogLevel.WARN, LogName, "Error parsing Object", e);
                    }
                }

                // The parent goes into the cache only after its members are attached. TryAdd is a
                // no-op when GetEntityDetails already cached it, and a null entity from a failed
                // lookup is not cached.
                if (!string.IsNullOrEmpty(id) && entity != null)
                {
                    _securityEntityCache.TryAdd(Int32.Parse(id), entity);
                }
            }
        }

        /// <summary>
        /// Builds a fresh client on each call, based at the connected _url and using the configured
        /// _timeout.
        /// </summary>
        private RestClient GetRestClient()
        {
            return new RestClient(_url) {Timeout = _timeout};
        }

        #region IEcmExporter

        public string Name => "Content Server";

        public string Version => "1.0";

        public bool IsConnected
        {
            get;
            private set;
        }

        /// <summary>
        /// Fixed capability flags for the host. Full export, threads, supplied filters and OR
        /// filter conditions are reported as supported; lite export, counting, remote access,
        /// filtering and authentication prompts are not.
        /// </summary>
        public bool IsDBConnected => false;

        public bool IsFolderAnalyzable => false;

        public bool RequiresAuthentication => false;

        public bool RequiresStaThreadModelExport => false;

        public bool RequiresOpenAuthentication => false;

        public bool SupportsRemoteAccess => false;

        public bool SupportLiteExport => false;

        public bool SupportFullExport => true;

        public bool SupportOrFilteringCondition => true;

        public bool SupportsFiltering => false;

        public bool SupplyFilters => true;

        public bool SupportsCounting => false;

        public bool SupportsThreads => true;

        public bool HasUniqueVersionComments => true;

        public IExecutionReport ExecutionReport => _executionReport;

        public ImageList IconsImageList => ContentServerImages.IconsImageList;

        public string[] RunningApps => new string[0];

        public bool AppsRunning => false;

        public string TypePropertyName => "type_name";

        /// <summary>
        /// The getter always returns null and the setter discards its value. The same holds for
        /// GroupWithMaximumUsers.
        /// </summary>
        public Dictionary<string, List<string>> SkippedGroupsWithTheirSubGroupCount
        {
            get => null;
            set { }
        }

        public Dictionary<string, int> GroupWithMaximumUsers
        {
            get => null;
            set { }
        }

        /// <summary>
        /// Empties the three caches and clears IsConnected. _url, the TokenHelper and the cookies
        /// stay as they are until the next Connect replaces them.
        /// </summary>
        public void Close()
        {
            _securityEntityCache.Clear();
            _attributeIdToProperty.Clear();
            _categoryPropertySets.Clear();
            IsConnected = false;
        }

        /// <summary>
        /// Replaced with an empty list on every Connect.
        /// </summary>
        private List<int> _treeNodes = new List<int>();
        private readonly string _otdsAuthQuery;

        /// <summary>
        /// Returns false only when no custom options are set. A missing session cookie collection
        /// or a failure to get a ticket throws, and in the ticket case _errorMessage is set before
        /// the rethrow.
        /// </summary>
        public bool Connect(string connection, string username, string password, bool runAsCommandLine)
        {
            _duplicateItemsId = new Dictionary<string, bool>();
            _treeNodes = new List<int>();
            if (_customOptions == null)
            {
                Log.WriteLine(LogLevel.WARN, LogName, "No custom options were specified");
                _executionReport.AddEntry(ExecutionReportEntryType.ERROR, "No custom options were specified");
                return false;
            }
            try
            {
                Log.WriteLine(LogLevel.TRACE, this, "Connect(): Custom options:\r\n'{0}'", _customOptions.GetPasswordFreeCustomOptions());
            }
            catch (Exception e)
            {
                Log.DebugWrite(this, e, "Failed to dump connection information");
            }

            // This trimmed URL is used for the ticket, the cookie requests, the cookie lookup and,
            // once authentication passes, _url.
            string url = _customOptions.WebFullCgiUrl.Trim();

            _tokenHelper = new TokenHelper(url, _customOptions.WebUsername, _customOptions.WebPassword, _waitBeforeTokenRenew);

            // Comment export needs the LLCookie session cookies, fetched from the URL plus the
            // optional OTDS query.
            if (_customOptions.ExportComments)
            {
                CookieCollection cookies = new ClaimWebAuth(url + _otdsAuthQuery).GetCookies(_executionReport, "LLCookie");
                if (cookies == null)
                {
                    throw new Exception("CookieCollection is null.");
                }
                _cookieContainer = new CookieContainer();
                _cookieContainer.Add(cookies);
            }

            // Form export reuses the container when comment export already filled it and fetches
            // cookies otherwise. In both branches the LLCookie for the URL is copied into a
            // PuppeteerSharp CookieParam. If no such cookie is found, _cookieParam keeps its
            // previous value.
            if (_customOptions.ExportForms)
            {
                if (_cookieContainer == null)
                {
                    CookieCollection cookies = new ClaimWebAuth(url + _otdsAuthQuery).GetCookies(_executionReport, "LLCookie");
                    if (cookies == null)
                    {
                        throw new Exception("CookieCollection is null.");
                    }
                    _cookieContainer = new CookieContainer();
                    _cookieContainer.Add(cookies);
                    Cookie cookie = _cookieContainer.GetCookies(new Uri(url))["LLCookie"];
                    if (cookie != null)
                    {
                        _cookieParam = new CookieParam()
                        {
                            Name = cookie.Name,
                            Value = cookie.Value,
                            Domain = cookie.Domain,
                            Secure = cookie.Secure,
                            Path = cookie.Path,
                            HttpOnly = cookie.HttpOnly
                        };
                    }
                }
                else
                {
                    Cookie cookie = _cookieContainer.GetCookies(new Uri(url))["LLCookie"];
                    if (cookie != null)
                    {
                        _cookieParam = new CookieParam()
                        {
                            Name = cookie.Name,
                            Value = cookie.Value,
                            Domain = cookie.Domain,
                            Secure = cookie.Secure,
                            Path = cookie.Path,
                            HttpOnly = cookie.HttpOnly
                        };
                    }
                }
            }

            try
            {
                // The token is read only for its side effect. Any exception while getting it fails
                // Connect here, before _url and IsConnected are set.
                _ = _tokenHelper.AuthenticatedToken;
            }
            catch (Exception e)
            {
                // Before rethrowing, clears the cached cookies of a SeleniumAuthenticator whose
                // cache location is derived from the URL.
                SeleniumAuthenticator selenium = new SeleniumAuthenticator();
                selenium.CacheLocation = Utils.GetTalnelioSiteCookie(url);
                selenium.UseCache = true;
                selenium.ClearCookies();

                Type exceptionType = e.GetType();
                // The type name is compared exactly, so only UnauthorizedAccessException itself,
                // and no subclass, gets the fixed message.
                _errorMessage = exceptionType.Name.Equals("UnauthorizedAccessException")
                    ? "User is not authorized to connect server."
                    : e.Message;

                throw;
            }

            _url = url;
            ExporterUtilities.GetHostUrl(_url);
            IsConnected = true;
            SetTimeZoneConverterZoneName();

            if (!string.IsNullOrEmpty(_customOptions.DeltaItemIdFilePath))
            {
                _dataIdWithParentIdFromFileForDelta = ReadFileUtilities
                    .ReadItemsFromFile(_executionReport, _customOptions.DeltaItemIdFilePath, "Delta item");
            }
            // The options are saved to file only when a custom options panel exists.
            _customOptionsPanel?.SaveCustomOptionsToFile();
            // The ACL and user files are read only when security settings are exported. Each file
            // is read only when its path is set.
            if (_customOptions.ExportSecuritySettings)
            {
                if (!string.IsNullOrEmpty(_customOptions.AclFilePath))
                {
                    _permissionsCache = ReadFileUtilities.ReadAclFromFile(_executionReport, _customOptions.AclFilePath);
                }

                if (!string.IsNullOrEmpty(_customOptions.UserFilePath))
                {
                    CacheEntityDetails();
                }
            }
            return true;
        }

        /// <summary>
        /// The first map entry whose Windows zone equals the configured TimeZoneInfoId sets the
        /// IANA zone. When no entry matches, the selected zone is left unchanged.
        /// </summary>
        private void SetTimeZoneConverterZoneName()
        {
            foreach (MapZone val in TimeZoneConverter.ZoneStandardMaps.Where(val => val.WindowsTimeZone == _customOptions.TimeZoneInfoId))
            {
                TimeZoneConverter.SelectedStandardTimeZone = val.IANATimeZone;
                return;
            }
        }

        public bool DownloadAttachment(string itemId, string attachmentId, string destinationPath, string filename)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Saves each attachment under a new GUID file name and always requests version 1 of the
        /// attachment node. PhysicalPath records the folder and name without the base path, while
        /// the file is written under the base path. Stopping ends the copy and the loop, and the
        /// method still returns true. The first failed attachment returns false and skips the rest.
        /// </summary>
        public bool DownloadAttachments(Item item, string destinationBasePath, string destinationFolder,
            bool useRealNames)
        {
            // Parsed outside the try, so an id that is not numeric throws to the caller instead of
            // returning false.
            int itemId = int.Parse(item.GetPropertyValue(ContentServerProperties.IdProperty).ToString());
            Log.WriteLine(LogLevel.DEBUG, LogName, "Downloading the attachment(s) of item '{0}': {1}",
                item.Name, itemId);

            try
            {
                foreach (Attachment attachment in item.Attachments)
                {
                    if (_psi.StopSignaled)
                    {
                        break;
                    }
                    if (_psi.PausedSignaled)
                    {
                        // When a pause is signalled, WaitOne is called before the next attachment
                        // starts.
                        WaitOne();
                    }

                    string realFileName = Guid.NewGuid().ToString();
                    attachment.PhysicalPath = Path.Combine(destinationFolder, realFileName);
                    using (DownloadWebClient client = new DownloadWebClient())
                    {
                        string req = string.Empty;
                        // Increase timeout on WebClient to download big files : 5 minutes
                        client.Timeout = 300000;
                        string destPath = Path.Combine(destinationBasePath, destinationFolder);
                        destPath = Path.Combine(destPath, realFileName);
                        try
                        {
                            client.Headers.Add("OTCSTICKET", _tokenHelper.AuthenticatedToken);
                            client.Headers.Add("Content-Type", "application/octet-stream");
                            client.Headers.Add("id", attachment.Id);
                            client.Headers.Add("action", "download");
                            client.Headers.Add("version_number", "1");

                            // For a base URL of "X/" and attachment id 123, the request is
                            // "X/api/v1/nodes/123/versions/1/content".
                            req = _url.TrimEnd('/')
                                  + "/api/v1/nodes/" + attachment.Id + "/versions/1/content";
                            using (Stream stream = client.OpenRead(req))
                            {
                                using (FileStream fs = File.Create(destPath))
                                {
                                    byte[] buffer = new byte[WebClientDownloadBufferLength];
                                    int bytesRead;
                                    while ((bytesRead = stream.Read(buffer, 0, buffer.Length))
                                           != 0)
                                    {
                                        // Stop and pause are also checked between 16 KB chunks, so
                                        // a large download can stop part-way and leave a partial
                                        // file.
                                        if (_psi.StopSignaled)
                                        {
                                            break;
                                        }

                                        if (_psi.PausedSignaled)
                                        {
                                            WaitOne();
                                        }

                                        fs.Write(buffer, 0, bytesRead);
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Log.WriteLine(LogLevel.ERROR, LogName,
                                "Failed Downloading '" + attachment.Title + "' attachment of item: '" + item.Name +
                                "' with url : '" + req + "' to physical path: '" + attachment.PhysicalPath + "'", e);
                            ExecutionReport.AddEntry(ExecutionReportEntryType.WARNING,
                                "Failed Downloading '" + attachment.Title + "' attachment of item: '" + item.Name +
                                "' with url : '" + req + "'", e);
                            return false;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteLine(LogLevel.ERROR, LogName,
                    "Failed Downloading attachments of item: '" + item.Name + "'", e);
                ExecutionReport.AddEntry(ExecutionReportEntryType.WARNING,
                    "Failed Downloading attachments of item: '" + item.Name + "'", e);
                return false;
            }

            Log.WriteLine(LogLevel.TRACE, LogName, "Downloaded the attachment(s) of item '{0}': {1}",
                item.Name, itemId);
            return true;
        }

        /// <summary>
        /// Only Document items are handled. Any other item returns false with an empty
        /// errorMessage. PhysicalPath is set to the full destination path before any branch runs.
        /// </summary>
        public bool DownloadItem(Folder parent, Item item, string destinationPath, string filename,
            out string errorMessage)
        {
            errorMessage = string.Empty;

            Document document = item as Document;
            if (document == null)
            {
                return false;
            }

            string id = document.GetPropertyValue(ContentServerProperties.IdProperty).ToString();
            int itemType = int.Parse(document.GetPropertyValue(ContentServerProperties.ItemTypeProperty).ToString());

            string destPath = Path.Combine(destinationPath, filename);
            document.PhysicalPath = destPath;

            // Form items are rendered to PDF through the session cookie with the same retry
            // budget. The call blocks on the task and returns its result.
            if (itemType == (int)ContentServerSubType.Form)
            {
                Task<bool> task = FormUtilities.DownloadFormToPdf(item, destPath, _cookieParam, _executionReport, _apiRetryAttempts);
                task.Wait();
                return task.Result;
            }
            else if (document.PropertySet.Id.StartsWith(ContentServerPropertiesSets.CustomizedLinkPropertySet.Id)
                     || document.PropertySet.Id.StartsWith(
                         ContentServerPropertiesSets.CustomizedGenerationPropertySet.Id)
                     || document.PropertySet.Id.StartsWith(ContentServerPropertiesSets.CustomizedAliasPropertySet.Id))
            {
                Log.WriteLine(LogLevel.DEBUG, LogName, "Downloading the item '{0}': {1} as ASPX file",
                    item.Name, id);

                using (FileStream fs = File.Create(destPath))
                using (StreamWriter writer = new StreamWriter(fs))
                {
                    // The page is a SharePoint link page. It carries the item's URL in the mso:URL
                    // property and redirects through a UrlRedirector control.
                    writer.WriteLine(
                        "<%@ Assembly Name='Microsoft.SharePoint, Version=15.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c' %>");
                    writer.WriteLine(
                        "<%@ Register TagPrefix='SharePoint' Namespace='Microsoft.SharePoint.WebControls' Assembly='Microsoft.SharePoint' %>"
                        );
                    writer.WriteLine("<%@ Import Namespace='System.IO' %>");
                    writer.WriteLine("<%@ Import Namespace='Microsoft.SharePoint' %>");
                    writer.WriteLine("<%@ Import Namespace='Microsoft.SharePoint.Utilities' %>");
                    writer.WriteLine("<%@ Import Namespace='Microsoft.SharePoint.WebControls' %>");
                    writer.WriteLine(
                        "<html xmlns:mso=\"urn:schemas-microsoft-com:office:office\" xmlns:msdt=\"uuid:C2F41010-65B3-11d1-A29F-00AA00C14882\">"
                        );
                    writer.WriteLine("<head> <META Name='progid' Content='SharePoint.Link'>");
                    writer.WriteLine("<!--[if gte mso 9]><xml><mso:CustomDocumentProperties>");
                    writer.WriteLine("<mso:ContentType msdt:dt=\"string\">Link to a Document</mso:ContentType>");

                    // The URL is escaped for the XML. GetPropertyValue must return a value here, or
                    // ToString throws.
                    string url = document.GetPropertyValue(ContentServerProperties.UrlProperty).ToString();
                    writer.WriteLine("<mso:URL msdt:dt=\"string\">{0}</mso:URL>", System.Security.SecurityElement.Escape(url));
                    writer.WriteLine("</mso:CustomDocumentProperties></xml><![endif]-->");
                    writer.WriteLine("</head><body>");
                    writer.WriteLine("<form id='Form1' runat='server'>");
                    writer.WriteLine("<SharePoint:UrlRedirector id='Redirector1' runat='server' />");
                    writer.WriteLine("</form>");
                    writer.WriteLine("</body>");
                    writer.WriteLine("</html>");
                }

                Log.WriteLine(LogLevel.TRACE, LogName, "Downloaded the item '{0}': {1} as ASPX file",
                    item.Name, id);
                return true;
            }
            else
            {
                // All other documents are fetched through the REST content endpoint, starting with
                // the configured retry budget.
                return DownloadUsingApi(item.Name, destinationPath, filename, ref errorMessage, document, id, _apiRetryAttempts);
            }
        }

        /// <summary>
        /// Downloads the version named by the document's VersionNumber property, with a client
        /// timeout from GetDocumentTimeout. Returns true once the whole stream is written.
        /// Non-retryable failures are reported once as errors and return false with errorMessage
        /// set.
        /// </summary>
        private bool DownloadUsingApi(string itemName, string destinationPath, string filename,
            ref string errorMessage, Document doc, string id, int retryCount = 10)
        {
            // Each retryable failure recurses with retryCount one lower. When it reaches zero the
            // failure is reported and false is returned. A configured retry count of zero or less
            // returns false before any download is tried.
            if (retryCount <= 0)
            {
                Exception ex = new Exception("Max retry count exceeded.");
                _executionReport.AddEntry(ExecutionReportEntryType.ERROR,
                    "Failed Downloading item: '" + filename + "' using API.", ex);
                errorMessage = ex.Message;
                return false;
            }

            errorMessage = string.Empty;
            // With _apiRetryAttempts at 10, the first call passes 10 and logs attempt 1. After two
            // retryable failures retryCount is 8, which logs attempt 3.
            int attempt = _apiRetryAttempts - retryCount + 1;
            Log.WriteLine(LogLevel.DEBUG, LogName,
                "DownloadUsingApi(): Downloading the item '{0}': {1} at attempt: '{2}'", itemName, id, attempt);
            using (DownloadWebClient client = new DownloadWebClient(ExporterUtilities.GetDocumentTimeout(doc, _timeout)))
            {
                string req = string.Empty;
                try
                {
                    client.Headers.Add("OTCSTICKET", _tokenHelper.AuthenticatedToken);
                    client.Headers.Add("Content-Type", "application/octet-stream");
                    client.Headers.Add("id", id);
                    client.Headers.Add("action", "download");

                    string destPath = Path.Combine(destinationPath, filename);
                    doc.PhysicalPath = destPath;
                    string versionNumber = doc.GetPropertyValue(ContentServerProperties.VersionNumberProperty)
                        .ToString();
                    client.Headers.Add("version_number", versionNumber);

                    // For a base URL of "X" plus a slash, id 55 and version 3, the request is
                    // "X/api/v1/nodes/55/versions/3/content".
                    req = _url.TrimEnd('/')
                          + "/api/v1/nodes/" + id + "/versions/" + versionNumber + "/content";

                    // Timed only so that the success log can report how long the transfer took.
                    Stopwatch stopWatch = Stopwatch.StartNew();
                    using (Stream stream = client.OpenRead(req))
                    {
                        using (FileStream fs = File.Create(destPath))
                        {
                            byte[] buffer = new byte[WebClientDownloadBufferLength];
                            int bytesRead;
                            while ((bytesRead = stream.Read(buffer, 0, buffer.Length)) != 0)
                            {
                                fs.Write(buffer, 0, bytesRead);
                            }
                        }
                    }

                    stopWatch.Stop();
                    Log.WriteLine(LogLevel.DEBUG, LogName,
                        "DownloadUsingApi(): Download success for item: '{0}': {1} in {2} ms | retryCount: '{3}'",
                        itemName, id, stopWatch.ElapsedMilliseconds, retryCount);
                }
                catch (Exception e)
                {
                    errorMessage = e.Message;
                    // ExporterUtilities.CanRetry decides from the exception message alone whether
                    // another attempt is made.
                    if (ExporterUtilities.CanRetry(errorMessage))
                    {
                        retryCount = retryCount - 1;
                        Log.WriteLine(LogLevel.WARN, LogName,
                            $"DownloadUsingApi(): Failed Downloading item: '{filename}' with url : '{req}'. Retry attempts remaining: {retryCount}", e);
                        // The retry is immediate and recursive with no delay. A fresh client and a
                        // fresh ticket header are built on each attempt, and the partly written
                        // file is recreated by File.Create. Marking the ticket expired makes the
                        // next AuthenticatedToken read renew it.
                        _tokenHelper.TokenStatus = TokenStatusStates.Expired;
                        return DownloadUsingApi(itemName, destinationPath, filename, ref errorMessage, doc, id, retryCount);
                    }
                    Log.WriteLine(LogLevel.WARN, LogName,
                        "DownloadUsingApi(): Failed Downloading item: '" + filename + "' with url : '" + req +
                        "'.", e);
                    _executionReport.AddEntry(ExecutionReportEntryType.ERROR,
                        "Failed Downloading item: '" + filename + "' with url : '" + req + " using API.'", e);
                    return false;
                }
            }

            return true;
        }

        public bool DownloadItem(string uniqueId, string destinationPath, string filename)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Ids "-1", "-2" and "-3" map to fixed entities and are never cached; "-3" is also logged.
        /// Any other id must be numeric, because the parse runs outside the try and throws
        /// otherwise. A cache miss calls the API. When that throws, it is logged and reported and
        /// null is returned. A null result is not cached, so the next call tries the API again.
        /// </summary>
        public SecurityEntity GetEntityDetails(string id)
        {
            switch (id)
            {
                case "-1":
                    return WorldAccessUser;
                case "-2":
                    return SystemAccessUser;
                case "-3":
                    Log.WriteLine(LogLevel.DEBUG, LogName,
                        "Invalid security entity with ID: '{0}' encountered", id);
                    return NoOwner;
                default:
                    break;
            }

            int assignmentUserId = Int32.Parse(id);
            SecurityEntity securityEntity;
            if (_securityEntityCache.TryGetValue(assignmentUserId, out securityEntity))
            {
                return securityEntity;
            }

            // assignment not already cached, call API to add securityEntity to cache
            try
            {
                securityEntity = FetchGroupOrUserDetailsUsingApi(id);
                if (securityEntity != null)
                {
                    _securityEntityCache.TryAdd(assignmentUserId, securityEntity);
                }
            }
            catch (Exception e)
            {
                Log.WriteLine(LogLevel.ERROR, LogName,
                    "Could not get Entity details for id '" + id + "'.", e);
                _executionReport.AddEntry(ExecutionReportEntryType.WARNING,
                    "Could not get Entity details for id '" + id + "'.", e);
            }

            return securityEntity;
        }

        #endregion
    }
}
