/*
 * Builds access-control lists for exported items from the server's REST API V2 permissions,
 * expands group membership, and assembles the root folders an export starts from. GetPermissions
 * fetches the raw permission names on a worker task and resolves each right id through
 * GetEntityDetails; AccessControlListItems then turns each entity's names into one role.
 * GetGroupMemberIds pages through a group's members and honours the stop and pause signals in _psi
 * between pages. GetRootFolders either adds the enterprise workspace and the virtual volumes
 * enabled in the custom options, or, in partial migration, reads earlier HTML reports to fill
 * _itemsToReExport. Every REST call carries the OTCSTICKET header from _tokenHelper and goes
 * through GetWithTokenRetry with _apiRetryAttempts.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows;
using HtmlAgilityPack;
using RestSharp;
using RestSharp.Extensions;
using Talnelio.Common.EcmContentServerExporter.CustomOptionsWizard;
using Talnelio.Common.EcmContentServerExporter.AccessControl;
using Talnelio.Common.EcmContentServerExporter.ContentServerProperty;
using Talnelio.Common.EcmContentServerExporter.ContentServerRolePermission;
using Talnelio.Common.EcmContentServerExporter.Utilities;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.ExecutionReport;
using System.Collections;
using Talnelio.Common.Logging;

namespace Talnelio.Common.EcmContentServerExporter
{
    public partial class ContentServerExporter : PauseAndResume, Talnelio.Common.EcmExporter.IEcmXmlStoreExporter, Common.EcmExporter.Interfaces.ISecurityExporter
    {
        /// <summary>
        /// Maps each entity returned by GetPermissions to one role and adds one entry per entity
        /// with that role's mask. When the permissions are null it logs a warning, adds a report
        /// entry and returns an empty list. The id and subtype parsed here are used only in the
        /// messages.
        /// </summary>
        private async Task<AccessControlList> AccessControlListItems(Item item)
        { 
            var entityDetailsPermissions = await GetPermissions(item);
            var id = item.GetPropertyValue(ContentServerProperties.IdProperty).ToString();
            var subType = (ContentServerSubType) int.Parse(item.GetPropertyValue(ContentServerProperties.ItemTypeProperty).ToString());
            var acl = new AccessControlList();

            if (entityDetailsPermissions == null)
            {
                Log.WriteLine(LogLevel.WARN, LogName, "ACL is null of the " + subType.ConvertEnumToString().ToString() + " '{0}': {1},", item.Name, id);
                _executionReport.AddEntry(ExecutionReportEntryType.Warning, "ACL is null of the " + subType.ConvertEnumToString().ToString() + " '{0}': {1},", item.Name, id);
                return acl;
            }

            foreach (var contentServerSecurityEntityPermission in entityDetailsPermissions)
            {
                // The branches are tried in order and the first match wins, so each condition is
                // reached only after every earlier one failed. An entity matching none keeps
                // NoneRole and still gets an entry. Example: {see, see_contents, modify,
                // add_items} skips Viewer (it has see_contents) and Reader (it has modify), then
                // lands on Contributor because delete is absent.
                var role = ContentServerRoles.NoneRole;
                if (contentServerSecurityEntityPermission.Permissions.HasPermission("see") && !contentServerSecurityEntityPermission.Permissions.HasPermission("see_contents"))
                {
                    role = ContentServerRoles.ViewerRole;
                }
                else if (contentServerSecurityEntityPermission.Permissions.HasPermission("see_contents") && !contentServerSecurityEntityPermission.Permissions.HasPermission("modify"))
                {
                    role = ContentServerRoles.ReaderRole;
                }
                else if (contentServerSecurityEntityPermission.Permissions.HasPermission("add_items") && !contentServerSecurityEntityPermission.Permissions.HasPermission("delete"))
                {
                    role = ContentServerRoles.ContributorRole;
                }
                else if (contentServerSecurityEntityPermission.Permissions.HasPermission("reserve") &&
                         !contentServerSecurityEntityPermission.Permissions.HasPermission("edit_permissions"))
                {
                    role = ContentServerRoles.WebDesignerRole;
                }
                else if (contentServerSecurityEntityPermission.Permissions.HasPermission("delete_versions") &&
                         !contentServerSecurityEntityPermission.Permissions.HasPermission("reserve"))
                {
                    role = ContentServerRoles.PublisherRole;
                }
                else if (contentServerSecurityEntityPermission.Permissions.HasPermission("edit_permissions"))
                {
                    role = ContentServerRoles.AdministratorRole;
                }
                acl.AddEntry(new AccessControlEntry(role.Mask, contentServerSecurityEntityPermission.SecurityEntity));
            }

            return acl;
        }

        /// <summary>
        /// Fetches the node's permissions over REST API V2 on a worker task and returns one entry
        /// per right that resolves to a known entity. The list is filled inside the closure and
        /// returned from here, so the lambda's own return value is unused. On any failure the
        /// caller gets whatever was collected so far, possibly an empty list, but never null.
        /// </summary>
        private async Task<List<EntityDetailsPermissions>> GetPermissions(Item item)
        {
            var contentServerEntityDetailsPermissionsList = new List<EntityDetailsPermissions>();

            await Task.Run(() =>
            {
                var restClient = GetRestClient();
                // This int.Parse sits outside the try below, so a non-numeric id faults the task
                // and the await rethrows the exception to the caller.
                var id = int.Parse(item.GetPropertyValue(ContentServerProperties.IdProperty).ToString());
                var subType = (ContentServerSubType) int.Parse(item.GetPropertyValue(ContentServerProperties.ItemTypeProperty).ToString());
                Log.WriteLine(LogLevel.DEBUG, LogName, "Fetching the ACL of the " + subType.ConvertEnumToString().ToString() + " '{0}': {1} using REST API V2", item.Name, id);

                var request = new RestRequest("/api/v2/nodes/" + id + "/permissions");
                request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
                request.AddHeader("OTCSTICKET", _tokenHelper.AuthenticatedToken);
                try
                {
                    var response = restClient.GetWithTokenRetry(request, _tokenHelper, _apiRetryAttempts);
                    if (!response.StatusCode.Equals(System.Net.HttpStatusCode.OK))
                    {
                        Log.WriteLine(LogLevel.ERROR, LogName, "Unable to fetch the ACL of the " + subType.GetEnumDescription() + " '{0}': {1} using REST API V2", item.Name,
                            id, ", " + response.StatusCode.ResponseStatusErrorCode() + ", " + response.ErrorMessage, new Exception(response.Content));
                        // A non-OK status marks the item to inherit its security and yields an
                        // empty list, so no explicit entries are exported for it.
                        item.InheritSecurity = true;
                        return contentServerEntityDetailsPermissionsList;
                    }

                    // Expects a "results" array whose entries hold data.permissions with a
                    // right_id and a permissions array of names. A response without "results"
                    // throws and lands in the outer catch.
                    var permissionsContentServerJsonObject = SimpleJson.DeserializeObject<JsonObject>(response.Content);
                    foreach (var contentServerJsonContents in (JsonArray) permissionsContentServerJsonObject["results"])
                    {
                        // Errors are caught per entry, so one malformed right is logged as a
                        // warning and skipped while the remaining entries are still read.
                        try
                        {
                            var data = (JsonObject) ((JsonObject) contentServerJsonContents)["data"];
                            var permission = (JsonObject)data["permissions"];
                            var permissionNames = (JsonArray) permission["permissions"];
                            var rightId = permission["right_id"]?.ToString();
                            // Entries without a right id, or whose id GetEntityDetails cannot
                            // resolve, are dropped without a log line.
                            if (string.IsNullOrEmpty(rightId))
                            {
                                continue;
                            }

                            var entityDetails = GetEntityDetails(rightId);

                            if (entityDetails == null)
                            {
                                continue;
                            }

                            var contentServerPermissions = new EntityDetailsPermissions { SecurityEntity = entityDetails};
                            foreach (var permissionObject in permissionNames)
                            {
                                // The names are stored as plain strings, the same strings
                                // AccessControlListItems tests with HasPermission.
                                contentServerPermissions.Permissions.Add(permissionObject.ToString());
                            }
                            contentServerEntityDetailsPermissionsList.Add(contentServerPermissions);
                        }
                        catch (Exception ex1)
                        {
                            Log.WriteLine(LogLevel.WARN, LogName, string.Format("Could not get one of the ACL of item {0}: {1}", item.Name, id), ex1);
                        } 
                    }
                    Log.WriteLine(LogLevel.SUCCESS, LogName, "Fetched the ACL of the " + subType.ConvertEnumToString().ToString() + " '{0}': {1} using REST API V2", item.Name, id);

                }
                catch (Exception ex)
                {
                    // Transport or parsing failures are logged and also written to the execution
                    // report as errors. Entries added before the failure stay in the list.
                    Log.WriteLine(LogLevel.ERROR, LogName, "Unable to fetch the ACL of the " + subType.GetEnumDescription() + " '{0}': {1} using REST API V2, ", item.Name, id,
                        ex);
                    _executionReport.AddEntry(ExecutionReportEntryType.Error, $"Unable to fetch the ACL of the {subType.GetEnumDescription()} '{item.Name}': {id} using REST API V2, ", ex);
                }
                return contentServerEntityDetailsPermissionsList;
            });
            return contentServerEntityDetailsPermissionsList;
        }

        /// <summary>
        /// Collects a group's member ids over REST API V2, 20 per page, walking pages until
        /// page_total is reached. The walk stops early on a stop signal, a non-OK response or an
        /// empty results object, and it blocks in WaitOne while the export is paused.
        /// </summary>
        private IEnumerable<string> GetGroupMemberIds(string id)
        {
            Log.WriteLine(LogLevel.DEBUG, LogName, "Fetching members of group '" + id + "' using REST API V2");

            var ids = new List<string>();
            var restClient = GetRestClient();
            var request = new RestRequest("/api/v2/members/" + id + "/members");
            request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
            request.AddHeader("OTCSTICKET", _tokenHelper.AuthenticatedToken);
            request.AddParameter("fields", "properties{id, type}");
            request.AddParameter("limit", 20);

            var pageNumber = 1;
            // Starts at -1 so that, if page_total is never read, the loop condition fails after
            // page 1 (2 <= -1 is false) and only one page is fetched.
            var totalAmountPage = -1;
            do
            {
                // Checked before each page. A stop request ends the walk with the ids gathered so
                // far, and a pause holds the next request until the export resumes.
                if (_psi.StopSignaled) { break; }
                if (_psi.PausedSignaled) WaitOne();

                // AddOrUpdateParameter replaces the page value on the reused request instead of
                // appending a second one.
                request.AddOrUpdateParameter("page", pageNumber);
                try
                {
                    var response = restClient.GetWithTokenRetry(request, _tokenHelper, _apiRetryAttempts);

                    if (!response.StatusCode.Equals(System.Net.HttpStatusCode.OK))
                    {
                        Log.WriteLine(LogLevel.ERROR, LogName, "Unable to fetch member of group {0} using REST API V2", id,
                            ", " + response.StatusCode.ResponseStatusErrorCode() + ", " + response.ErrorMessage, new Exception(response.Content));
                        break;
                    }

                    var groupSecurityEntityMemberJsonObject = SimpleJson.DeserializeObject<JsonObject>(response.Content);

                    try
                    {
                        // page_total is read from collection.paging. If it is absent or
                        // unparsable, the error is swallowed and the previous value stays.
                        // Example: page_total 3 fetches pages 1, 2 and 3, then pageNumber 4 ends
                        // the loop.
                        totalAmountPage = int.Parse(((JsonObject)((JsonObject)groupSecurityEntityMemberJsonObject["collection"])["paging"])["page_total"].ToString());
                    }
                    catch (Exception)
                    {
                    }

                    JsonArray securityEntityMemberJsonArray;
                    // An empty results object serialises as "{}". That is taken to mean there are
                    // no more members and ends the walk.
                    if (groupSecurityEntityMemberJsonObject["results"]?.ToString() != "{}")
                    {
                        securityEntityMemberJsonArray = (JsonArray)groupSecurityEntityMemberJsonObject["results"];
                    }
                    else
                    {
                        Log.WriteLine(LogLevel.DEBUG, LogName, "There is no members of group ID: '{0}'", id);
                        break;
                    }

                    foreach (var member in securityEntityMemberJsonArray)
                    {
                        try
                        {
                            var data = (JsonObject) ((JsonObject) member)["data"];
                            var properties = (JsonObject)data["properties"];
                            var memberId = properties["id"]?.ToString();
                            var memberType = properties["type"]?.ToString();



                            if (string.IsNullOrEmpty(memberId))
                            {
                                continue;
                            }
                            // Without nested-group export, members of type 1 or 9 are skipped. In
                            // that mode a member whose type is missing makes int.Parse throw, so
                            // it is logged and skipped as well.
                            if (!_exportNestedGroups)
                            {
                                if (int.Parse(memberType) == 1 || int.Parse(memberType) == 9)
                                {
                                    continue;
                                }
                            }

                            ids.Add(memberId);
                        }
                        catch (Exception ex1)
                        {
                            Log.WriteLine(LogLevel.ERROR, LogName, "Could not fetch group member", ex1);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure on one page is logged and reported, and the walk moves on to the
                    // next page if page_total was already read. A failure before the total was
                    // read from page 1 ends the walk.
                    Log.WriteLine(LogLevel.ERROR, LogName, "Unable to fetch members of group {0} using REST API V2", id, ex);
                    _executionReport.AddEntry(ExecutionReportEntryType.Error, "Unable to fetch members of group " + id  + " using REST API V2", ex);
                }

                pageNumber++;

            } while (pageNumber <= totalAmountPage);
            // Logged as a success even when the walk ended early through a stop, an error status
            // or an empty page.
            Log.WriteLine(LogLevel.SUCCESS, LogName, "Fetched members of group '" + id + "' using REST API V2");
            
            return ids;
        }

        public Permission[] GetPermissions()
        {
            return ContentServerPermissions.AllPermissions;
        }

        /// <summary>
        /// Builds a fresh array on each call: the customized property sets first, then the category
        /// property sets held in _categoryPropertySets at the moment of the call.
        /// </summary>
        public PropertySet[] GetPropertiesSets()
        {
            var propertySets = new List<PropertySet>(ContentServerPropertiesSets.CustomizedContentServerPropertySets);
            propertySets.AddRange(_categoryPropertySets.Values);
            return propertySets.ToArray();
        }

        public Role[] GetRoles()
        {
            return ContentServerRoles.AllRoles;
        }

        /// <summary>
        /// Builds the root folder list, with the direct root always first. In full migration the
        /// enterprise workspace and the virtual volumes chosen in the custom options follow it. In
        /// partial migration only the direct root is returned, and the previous reports fill
        /// _itemsToReExport instead.
        /// </summary>
        public Folder[] GetRootFolders()
        {
            // Runs before any folder in this method is built with CustomizedFolderPropertySet. It
            // passes the RM attribute, reservation metadata and comment options.
            ContentServerPropertiesSets.InitializeCustomPropertySets(_customOptions.ExportRmAttributes, _customOptions.ExportReservationRelatedMetaData, _customOptions.ExportComments);
            var rootFolders = new List<Folder> {GetDirectRootFolder()};
            if (!IsPartialMigration)
            {
                var restClient = GetRestClient();
                Log.WriteLine(LogLevel.DEBUG, LogName, "Fetching roots of the server");
                // The volume id is the numeric value of the EnterpriseWorkspace subtype, and only
                // the data fields are requested.
                var request = new RestRequest("/api/v1/volumes/" + ((int)ContentServerSubType.EnterpriseWorkspace).ToString());
                request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
                request.AddHeader("OTCSTICKET", _tokenHelper.AuthenticatedToken);
                request.AddParameter("fields", "data");


                try
                {
                    var response = restClient.GetWithTokenRetry(request, _tokenHelper, _apiRetryAttempts);

                    if (!response.StatusCode.Equals(System.Net.HttpStatusCode.OK))
                    {
                        Log.WriteLine(LogLevel.ERROR, LogName, "Could not read Enterprise Workspace, " + response.StatusCode.ResponseStatusErrorCode() + ", " + response.ErrorMessage,
                            new Exception(response.Content));
                        // Returning here also skips the workflow, personal workspace, assignments,
                        // template and CSV item roots below, so the result holds just the direct
                        // root.
                        return rootFolders.ToArray();
                    }

                    var jsonObject = SimpleJson.DeserializeObject<JsonObject>(response.Content);
                    // The id, name and type are read from the first entry of the response. The
                    // type is cast back to ContentServerSubType to build the folder's url.
                    var id = int.Parse(((JsonObject) jsonObject[0])["id"].ToString());
                    var jsonObjectName = ((JsonObject) jsonObject[0])["name"].ToString();
                    var type = int.Parse(((JsonObject) jsonObject[0])["type"].ToString());


                    var topLevelFolder = new Folder(null, jsonObjectName, ExporterUtilities.GetObjectUrl(_url, id.ToString(), 0, (ContentServerSubType) type, LiveLinkScope.None),
                        ContentServerPropertiesSets.CustomizedFolderPropertySet) {Id = id.ToString()};

                    // Type and id are also stored as item properties, because GetPermissions and
                    // AccessControlListItems read them back through GetPropertyValue.
                    topLevelFolder.SetItemPropertyValue(ContentServerProperties.ItemTypeProperty, type);
                    topLevelFolder.SetItemPropertyValue(ContentServerProperties.IdProperty, id);

                    rootFolders.Add(topLevelFolder);
                }
                catch (Exception ex)
                {
                    // A failure here is only logged and reported; the optional roots below are
                    // still attempted.
                    Log.WriteLine(LogLevel.ERROR, LogName, "Could not read Enterprise Workspace", ex);
                    _executionReport.AddEntry(ExecutionReportEntryType.Error, "Could not read Enterprise Workspace", ex);
                }

                try
                {
                    if (!string.IsNullOrEmpty(_customOptions.InitiatedWorkFlowFilePath))
                    {
                        // Each optional root below is added only when its option is set. They
                        // share one try, so the first failure skips the rest, while roots already
                        // added stay.
                        rootFolders.AddRange(ReadInitiatedWorkFlowFromCsvFile());
                    }

                    if (_customOptions.ExportPersonalWorkSpaces)
                    {
                        var type = ((int)ContentServerSubType.PersonalWorkSpace).ToString();
                        var name = ContentServerSubType.PersonalWorkSpace.GetEnumDescription();
                        // A virtual volume with no server node of its own. Its Id, url argument,
                        // id and volume id all hold the numeric PersonalWorkSpace subtype as a
                        // string, and its title is the enum's description.
                        var personalWorkSpacesVolume = new Folder(null, name, type, ContentServerPropertiesSets.CustomizedFolderPropertySet) { Id = type };
                        personalWorkSpacesVolume.SetItemPropertyValue(ContentServerProperties.TitleProperty, name);
                        personalWorkSpacesVolume.SetItemPropertyValue(ContentServerProperties.ItemTypeProperty, type);
                        personalWorkSpacesVolume.SetItemPropertyValue(ContentServerProperties.ItemTypeTextProperty, ContentServerSubType.PersonalWorkSpace.ConvertEnumToString());
                        personalWorkSpacesVolume.SetItemPropertyValue(ContentServerProperties.IdProperty, type);
                        personalWorkSpacesVolume.SetItemPropertyValue(ContentServerProperties.VolIdProperty, type);
                        rootFolders.Add(personalWorkSpacesVolume);
                    }

                    if (_customOptions.ExportMyAssignments)
                    {
                        var subType = ContentServerSubType.MyAssignments;
                        var myAssignmentsType = ((int) subType).ToString();
                        var myAssignmentsName = subType.GetEnumDescription();
                        // Built the same way as the personal workspace volume, but keyed by the
                        // MyAssignments subtype value.
                        var myAssignmentsVolume = new Folder(null, myAssignmentsName, myAssignmentsType, ContentServerPropertiesSets.CustomizedFolderPropertySet) {Id = myAssignmentsType};
                        myAssignmentsVolume.SetItemPropertyValue(ContentServerProperties.TitleProperty, myAssignmentsName);
                        myAssignmentsVolume.SetItemPropertyValue(ContentServerProperties.ItemTypeProperty, myAssignmentsType);
                        myAssignmentsVolume.SetItemPropertyValue(ContentServerProperties.ItemTypeTextProperty, subType.ConvertEnumToString());
                        myAssignmentsVolume.SetItemPropertyValue(ContentServerProperties.IdProperty, myAssignmentsType);
                        myAssignmentsVolume.SetItemPropertyValue(ContentServerProperties.VolIdProperty, myAssignmentsType);
                        rootFolders.Add(myAssignmentsVolume);
                    }

                    if (_customOptions.ExportDocumentTemplates)
                    {
                        // GetDocumentTemplate may return null, in which case no template roots are
                        // added.
                        var templateEditionFolders = GetDocumentTemplate();
                        if (templateEditionFolders != null)
                        {
                            rootFolders.AddRange(templateEditionFolders);
                        }
                    }

                    // Requires both a non-blank path and an existing file; if either is missing,
                    // the option is ignored without a log line.
                    if (!string.IsNullOrWhiteSpace(_customOptions.ItemIdFilePath) && File.Exists(_customOptions.ItemIdFilePath))
                    {
                        var type = ((int)ContentServerSubType.ITEM_FROM_CSV_FILE).ToString();
                        var name = Path.GetFileNameWithoutExtension(_customOptions.ItemIdFilePath);
                        // The folder is named after the file without its extension, so "ids.csv"
                        // becomes "ids". It is keyed by the ITEM_FROM_CSV_FILE subtype value but
                        // presents itself as a plain folder with item type 0.
                        var clusteredItemsFolder = new Folder(null, name, type, ContentServerPropertiesSets.CustomizedFolderPropertySet) { Id = type };
                        clusteredItemsFolder.SetItemPropertyValue(ContentServerProperties.TitleProperty, name);
                        clusteredItemsFolder.SetItemPropertyValue(ContentServerProperties.ItemTypeProperty, 0);
                        clusteredItemsFolder.SetItemPropertyValue(ContentServerProperties.ItemTypeTextProperty, ContentServerSubType.Folder.ConvertEnumToString());
                        clusteredItemsFolder.SetItemPropertyValue(ContentServerProperties.IdProperty, type);
                        clusteredItemsFolder.SetItemPropertyValue(ContentServerProperties.VolIdProperty, type);
                        rootFolders.Add(clusteredItemsFolder);
                    }
                }
                catch (StopExportException)
                {
                    // A stop request is rethrown so it ends the export instead of being logged as
                    // a read error.
                    throw;
                }
                catch (Exception ex)
                {
                    // Any other failure among the optional roots is logged and reported under this
                    // one message, and the roots gathered so far are still returned.
                    Log.WriteLine(LogLevel.ERROR, LogName, "Could not read Personal WorkSpace", ex);
                    _executionReport.AddEntry(ExecutionReportEntryType.Error, "Could not read Personal WorkSpace", ex);
                }
            }

            else
            {
                try
                {
                    // Each call starts from an empty re-export set, so items queued by an earlier
                    // call are not carried over. The assignment is made under
                    // _lockCurrentlyReExportingFolder.
                    lock (_lockCurrentlyReExportingFolder)
                    {
                        _itemsToReExport = new ItemsToReExport();
                    }

                    // Reads every per-run report at the top level of PreviousRePortLoacation,
                    // leaving out the summary reports that share the same prefix.
                    IEnumerable<string> reports =  Directory.GetFiles(PreviousRePortLoacation, "Exporter_Report_*.html", SearchOption.TopDirectoryOnly).Where(x => !x.Contains("Exporter_Report_Summary_"));

                    foreach(string report in reports)
                    {
                        HtmlDocument htmlDoc = new HtmlDocument();
                        htmlDoc.Load(report);
                        // Selects cells whose evc attribute is above zero. SelectNodes gives null
                        // when nothing matches, and the fallback turns that into an empty loop.
                        // Each matching cell's parent row is then read column by column.
                        foreach (HtmlNode row in htmlDoc.DocumentNode.SelectNodes("//td[(@evc > '0')]") ?? Enumerable.Empty<HtmlNode>())
                        {
                            HtmlNodeCollection childRows = row.ParentNode.SelectNodes(".//td");

                            // Column 0 holds the name, column 1 the slash-separated path used as
                            // both Id and Path, and column 3 the item type. A row with fewer than
                            // four cells throws, which ends the whole scan in the catch below.
                            var reportType = childRows[3].InnerText;
                            var rowName = childRows[0].InnerText;
                            var rowID = childRows[1].InnerText;

                            string[] rowPath = rowID.Split('/');

                            // A listed folder is queued to be exported whole, and each of its
                            // ancestors is queued with ExportWhole false.
                            if (reportType.Equals("Folder", StringComparison.OrdinalIgnoreCase))
                            {
                                _itemsToReExport.FoldersToReExport.Add(new ReExportItem
                                {
                                    Name = rowName,
                                    Id = rowID,
                                    Path = rowID,
                                    ExportWhole = true,
                                });
                                if (rowPath.Length > 1)
                                {
                                    // Builds each ancestor's path from the leading segments.
                                    // Example: rowID "A/B/C" gives ancestor "A" named A and
                                    // ancestor "A/B" named B; the row itself, C, is not queued
                                    // again.
                                    for (int i = 0; i < rowPath.Length-1; i++)
                                    {
                                        var path = string.Join("/", rowPath.Take(i + 1).ToArray());
                                        var ancestorName = "";
                                        if(i == 0 && rowPath[i].Contains("Enterprise/") )
                                        {
                                            ancestorName = rowPath[i].Replace("Enterprise/", "");
                                        }
                                        else if(i == 0 && rowPath[i].Contains("Direct Roots/"))
                                        {
                                            ancestorName = rowPath[i].Replace("Direct Roots/", "");
                                        }
                                        else
                                        {
                                            ancestorName = rowPath[i];
                                        }
                                        _itemsToReExport.FoldersToReExport.Add(
                                        new ReExportItem
                                        {
                                            Name = ancestorName,
                                            Path = path,
                                            ExportWhole = false,
                                        });
                                    }
                                }
                            }
                            else
                            {
                                // Any other type is queued as a file to be exported whole, and its
                                // ancestors go into FoldersToReExport just as a folder's do. No
                                // length check is needed, since a single-segment path gives no
                                // loop iterations.
                                _itemsToReExport.FilesToReExport.Add(new ReExportItem
                                {
                                    Name = rowName,
                                    Id = rowID,
                                    Path = rowID,
                                    ExportWhole = true,
                                });
                                for(int i = 0; i < rowPath.Length - 1; i++)
                                {
                                    var path = string.Join("/", rowPath.Take(i + 1).ToArray());
                                    var ancestorName = "";
                                    if (i == 0 && rowPath[i].Contains("Enterprise/"))
                                    {
                                        ancestorName = rowPath[i].Replace("Enterprise/", "");
                                    }
                                    else if (i == 0 && rowPath[i].Contains("Direct Roots/"))
                                    {
                                        ancestorName = rowPath[i].Replace("Direct Roots/", "");
                                    }
                                    else
                                    {
                                        ancestorName = rowPath[i];
                                    }
                                    _itemsToReExport.FoldersToReExport.Add(new ReExportItem
                                    {
                                        Name = ancestorName,
                                        Path = path,
                                        ExportWhole = false,
                                    });
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while reading the reports is logged and reported. The result then
                    // holds just the direct root, plus whatever items were queued before the failure.
                    Log.WriteLine(LogLevel.Error, LogName, "Failed to get root folder for re-export.", ex);
                    _executionReport.AddEntry(ExecutionReportEntryType.Error, "Failed to get root folder for re-export.", ex);
                }
            }
            // Reached in both modes, including after logged failures.
            Log.WriteLine(LogLevel.SUCCESS, LogName, "Fetched roots of the server");

            return rootFolders.ToArray();
        }
    }
}
