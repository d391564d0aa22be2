/*
 * Builds the list of child containers for one folder in the export tree, either from children
 * already attached to the folder or by asking the Content Server. Special nodes such as direct
 * roots, the personal workspace, assignments and workflow maps or steps go to dedicated helpers.
 * Other nodes are read page by page from the REST nodes endpoint, filtered by container type and
 * the user's export options, and turned into Folder objects with mapped properties, categories,
 * classifications and RM attributes. Shared state links the calls: _treeNodes records exported
 * container ids so later sightings count as duplicates, _directRoots excludes containers already
 * exported as roots, and _psi lets a stop or pause request interrupt paging. During a partial
 * migration the result is narrowed to folders listed for re-export, and the children are returned
 * sorted by name.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using Talnelio.Common.EcmContentServerExporter.ContentServerProperty;
using System.Net;
using HtmlAgilityPack;
using Talnelio.Common.EcmContentServerExporter.CustomOptionsWizard;
using Talnelio.Common.EcmContentServerExporter.Utilities;
using Talnelio.Common.EcmExporter;
using RestSharp;
using System.Windows.Forms;
using Talnelio.Common.EcmExporter.Interfaces;
using Talnelio.Common.ExecutionReport;
using System.IO.Compression;
using TPP = Talnelio.Common.EcmContentServerExporter.ContentServerProperty.ContentServerProperties;
using System.Security.Policy;
using System.Web;
using Talnelio.Common.Logging;

namespace Talnelio.Common.EcmContentServerExporter
{
    public partial class ContentServerExporter : PauseAndResume, IEcmXmlStoreExporter, ISecurityExporter
    {
        /// <summary>
        /// Gets a Folder[] containing sub-Folders of the specified parent Folder
        /// </summary>
        private Folder[] GetSubFolders(Folder parent, bool getLite)
        {
            // Children already attached to the parent skip the server call. This early return,
            // like the ones for empty, direct-root and missing-attachment cases, bypasses both the
            // partial-migration filter and the name sort applied at the end.
            if (parent.HasChildFolders)
            {
                return parent.ChildFolders.ToArray();
            }

            // Id and item type are read as properties and parsed with int.Parse, so a missing or
            // non-numeric value throws out of the method here, before any of its logging or error
            // handling.
            var objId = int.Parse(parent.GetPropertyValue(ContentServerProperties.IdProperty).ToString());
            var itemType = int.Parse(parent.GetPropertyValue(ContentServerProperties.ItemTypeProperty).ToString());

            // Nodes that ExporterUtilities reports as having no sub-containers yield an empty
            // array without contacting the server.
            if (ExporterUtilities.HasNoSubContainer(objId))
            {
                return new Folder[0];
            }

            // Direct roots
            if (objId == (int)ContentServerSubType.DirectRoots)
            {
                // The direct-roots node is recognised by its id, not its item type, and its
                // children come entirely from GetDirectRoots.
                return GetDirectRoots(parent);
            }

            string logPrefix;
            // Workflow maps, steps and initiated maps yield attachments rather than sub-folders,
            // so only the log text differs. The same prefix is reused in page-level error entries
            // and in the closing Done message.
            if (itemType == (int)ContentServerSubType.WorkflowStep || itemType == (int)ContentServerSubType.WorkflowMap || itemType == (int)ContentServerSubType.InitiatedWorkflowMap)
            {
                logPrefix = $"Extracting attachment of '{parent.Name}': {objId}.";
            }
            else
            {
                logPrefix = $"Extracting sub-folder(s) of '{parent.Name}': {objId}.";
            }

            Log.WriteLine(LogLevel.INFO, LogName, logPrefix);

            // Collects children from whichever branch runs; the partial-migration filter below may
            // replace this list with a filtered copy.
            var extractedChildren = new List<Folder>();

            // Personal workspace and assignments are matched on the node id, while the workflow
            // branches are matched on the item type read above.
            if (objId == (int)ContentServerSubType.PersonalWorkSpace)
            {
                extractedChildren.AddRange(GetPersonalWorkSpace(parent, getLite));
              
            }
            else if (objId == (int)ContentServerSubType.MyAssignments)
            {
                extractedChildren.AddRange(GetAssignmentsFolders(parent));
              
            }
            else if (itemType == (int)ContentServerSubType.WorkflowMap)
            {
                extractedChildren.AddRange(GetWorkFlowMap(parent, getLite));

            }
            else if (itemType == (int)ContentServerSubType.WorkflowStep || itemType == (int)ContentServerSubType.InitiatedWorkflowMap)
            {
                // Initiated workflows need two lookups, first the attachment id and then that
                // attachment's root folder id. If either comes back null or empty, the method
                // returns an empty array at once, without the partial-migration filter.
                var attachmentId = GetInitiatedWorkFlowAttachmentId(parent, objId, getLite);

                if (string.IsNullOrEmpty(attachmentId))
                {
                    return extractedChildren.ToArray();
                }

                var initiatedProcessRootFolderId = GetInitiatedWorkFlowAttachmentRootFolderId(parent, objId, attachmentId, getLite);

                if (string.IsNullOrEmpty(initiatedProcessRootFolderId))
                {
                    return extractedChildren.ToArray();
                }


                // The root folder id string is parsed with int.Parse, so once it is non-empty it
                // must be numeric.
                var initiatedProcessAttachmentFolders = GetWorkFlowAttachmentFolder(parent, objId,int.Parse(initiatedProcessRootFolderId), getLite);

                extractedChildren.AddRange(initiatedProcessAttachmentFolders);

            }
            else
            {
                // Generic containers are listed through the REST path /api/v1/nodes/{id}/nodes,
                // authenticated by the OTCSTICKET header that carries the current token.
                var client = GetRestClient();

              
                var request = new RestRequest(
                    "/api/v1/nodes/" + objId.ToString() + "/nodes");

                request.AddHeader("Content-Type", "application/x-www-form-urlencoded");

                request.AddHeader("OTCSTICKET", _tokenHelper.AuthenticatedToken);
                // Each where_type parameter adds one node type to the set the listing asks for;
                // the same name is repeated once per type.
                request.AddParameter("where_type", (int)NodeType.AllContainers);
                request.AddParameter("where_type", (int)ContentServerSubType.Channel);
                request.AddParameter("where_type", (int)ContentServerSubType.Discussion);
                request.AddParameter("where_type", (int)ContentServerSubType.TaskList);
                request.AddParameter("where_type", (int)ContentServerSubType.Collection);

                // Workflow maps and workflow attachments are requested only when workflow
                // attachments are to be exported, so otherwise they never reach the switch below.
                if (_customOptions.ExportWorkFlowAttachments)
                {
                    request.AddParameter("where_type", (int)ContentServerSubType.WorkflowMap);
                    request.AddParameter("where_type", (int)ContentServerSubType.WorkflowAttachment);
                }

                // Results are paged with limit as the page size, and only the data and page_total
                // fields are requested, which are the two keys read from each response.
                request.AddParameter("limit", PageLimit);
                request.AddParameter("fields", "data");
                request.AddParameter("fields", "page_total");
                // pageTotal starts at -1 so the do-while body runs once and the first successful
                // page sets the real total. Example: page_total 3 fetches pages 1, 2 and 3. If the
                // first page throws, pageCount becomes 2, and 2 <= -1 ends the loop.
                int pageCount = 1;
                int pageTotal = -1;
                do
                {
                    // Stop and pause are checked before each page: a stop ends paging, while a
                    // pause blocks in WaitOne until it is released.
                    if (_psi.StopSignaled)
                    {
                        break;
                    }
                    if (_psi.PausedSignaled)
                    {
                        WaitOne();
                    }
                    // AddOrUpdateParameter replaces the page value on the reused request instead
                    // of appending another page parameter.
                    request.AddOrUpdateParameter("page", pageCount);
                    try
                    {
                        // The call goes through GetWithTokenRetry with the token helper and
                        // _apiRetryAttempts; any exception it raises is handled by the page-level
                        // catch below.
                        var response = client.GetWithTokenRetry(request, _tokenHelper, _apiRetryAttempts);

                        var status = response.StatusCode;
                        // A non-200 status logs the response body wrapped in an exception and
                        // stops paging. Children gathered from earlier pages are kept, and in this
                        // case the parent is not marked as failed.
                        if (!status.Equals(HttpStatusCode.OK))
                        {

                            Log.WriteLine(LogLevel.ERROR, LogName,
                                "Could not get sub-folder(s) of '" + parent.Name + "': " + objId.ToString() +
                                ", "
                                + response.StatusCode.ResponseStatusErrorCode() + ", " +
                                response.ErrorMessage, new Exception(response.Content));

                            break;
                        }


                        // The body is parsed with RestSharp's SimpleJson; a body without
                        // page_total or data throws into the page-level catch.
                        var ocsResults = SimpleJson.DeserializeObject<JsonObject>(response.Content);
                        // Each page overwrites pageTotal, so the loop bound follows the latest
                        // count the server reports.
                        pageTotal = int.Parse(ocsResults["page_total"].ToString());

                        var dataResults = (JsonArray)ocsResults["data"];

                        foreach (JsonObject data in dataResults)
                        {
                            // A stop here leaves only the loop over this page's items. The next
                            // pass of the page loop sees the same signal at its top check and ends
                            // paging.
                            if (_psi.StopSignaled)
                            {
                                break;
                            }
                            if (_psi.PausedSignaled)
                            {
                                WaitOne();
                            }
                            // id and name are read outside the per-item try. A missing or
                            // malformed id or name therefore goes to the page-level catch, skips
                            // the rest of that page and marks the parent as failed.
                            var id = int.Parse(data["id"].ToString());
                            var name = data["name"].ToString();
                            // child stays null until a Folder is built, which lets the item catch
                            // tell whether there is a partly filled folder to report as failed.
                            Folder child = null;

                            try
                            {
                                // The type is parsed inside the per-item try, so a bad type value
                                // fails only this item.
                                int type = int.Parse(data["type"].ToString());
                                ContentServerSubType subType = (ContentServerSubType)type;

                                // A physical item that has an 'order' entry is skipped. If reading
                                // 'order' throws, as with a missing key, the item is treated as a
                                // physical item acting as a container, and both subType and type
                                // switch to that value.
                                if (subType == ContentServerSubType.PhysicalItem)
                                {
                                    try
                                    {
                                        var order = data["order"];
                                        continue;
                                    }
                                    catch (Exception ex)
                                    {
                                        subType = ContentServerSubType.PhysicalItemAsContainer;
                                        type = (int)subType;
                                    }
                                }

                                // type_name is used only in the not-a-container log message, but a
                                // missing key still fails the item.
                                string typeName = data["type_name"].ToString();

                                // Types that ExporterUtilities does not classify as containers are
                                // logged as errors and skipped.
                                if (!ExporterUtilities.IsContainer(subType))
                                {
                                    Log.WriteLine(LogLevel.ERROR, LogName,
                                        "'{0}': {1} is not a container (type: {2}), type Name: '{3}', \nJson: {4}",
                                        name, id, subType, typeName, data);
                                    continue;
                                }

                                // Each optional container type is exported only when its option is
                                // set. If so, it jumps to the default branch that builds the
                                // folder; otherwise it is logged as ignored and break leaves it
                                // out.
                                switch (subType)
                                {
                                    case ContentServerSubType.EmailContainer:
                                        if (!_customOptions.ExportCompoundEmails)
                                        {
                                            Log.WriteLine(LogName,
                                                "'{0}': {1} is a container (type: {2}). It is ignored by User",
                                                name, id, subType);
                                        }
                                        else
                                        {
                                            goto default;
                                        }

                                        break;

                                    case ContentServerSubType.Discussion:
                                        if (!_customOptions.ExportDiscussions)
                                        {
                                            Log.WriteLine(LogName,
                                                "'{0}': {1} is a container (type: {2}). It is ignored by User",
                                                name, id, subType);
                                        }
                                        else
                                        {
                                            goto default;
                                        }

                                        break;


                                    case ContentServerSubType.BusinessWorkspace:

                                        if (!_customOptions.ExportBusinessWorkSpaces)
                                        {
                                            Log.WriteLine(LogName,
                                                "'{0}': {1} is a container (type: {2}). It is ignored by User",
                                                name, id, subType);
                                        }
                                        else
                                        {
                                            goto default;
                                        }

                                        break;

                                    case ContentServerSubType.RelatedBusinessWorkspace:

                                        if (!_customOptions.ExportRelatedBusinessWorkSpaces)
                                        {
                                            Log.WriteLine(LogName,
                                                "'{0}': {1} is a container (type: {2}). It is ignored by User",
                                                name, id, subType);
                                        }
                                        else
                                        {
                                            goto default;
                                        }

                                        break;

                                    case ContentServerSubType.VirtualFolder:

                                        if (!_customOptions.ExportVirtualFolders)
                                        {
                                            Log.WriteLine(LogName,
                                                "'{0}': {1} is a container (type: {2}). It is ignored by User",
                                                name, id, subType);
                                        }
                                        else
                                        {
                                            goto default;
                                        }

                                        break;

                                    case ContentServerSubType.CompoundDocument:

                                        if (!_customOptions.ExportCompoundDocuments)
                                        {
                                            Log.WriteLine(LogName,
                                                $"'{name}': {id} is a container (type: {subType}). It is ignored by User");
                                        }
                                        else
                                        {
                                            goto default;
                                        }

                                        break;

                                    case ContentServerSubType.Channel:

                                        if (!_customOptions.ExportChannelsAndNews)
                                        {
                                            Log.WriteLine(LogName,
                                                $"'{name}': {id} is a container (type: {subType}). It is ignored by User");
                                        }
                                        else
                                        {
                                            goto default;
                                        }

                                        break;
                                    case ContentServerSubType.TaskList:

                                        if (!_customOptions.ExportTasksAndMilestones)
                                        {
                                            Log.WriteLine(LogName,
                                                $"'{name}': {id} is a container (type: {subType}). It is ignored by User");
                                        }
                                        else
                                        {
                                            goto default;
                                        }

                                        break;
                                    case ContentServerSubType.Project:

                                        if (!_customOptions.ExportProjects)
                                        {
                                            Log.WriteLine(LogName,
                                                $"'{name}': {id} is a container (type: {subType}). It is ignored by User");
                                        }
                                        else
                                        {
                                            goto default;
                                        }

                                        break;
                                    case ContentServerSubType.ProjectProfile:

                                        if (!_customOptions.ExportProjectProfiles)
                                        {
                                            Log.WriteLine(LogName,
                                                $"'{name}': {id} is a container (type: {subType}). It is ignored by User");
                                        }
                                        else
                                        {
                                            goto default;
                                        }

                                        break;

                                    case ContentServerSubType.StorageCategory:

                                        if (!_customOptions.ExportProjectStorageCategories)
                                        {
                                            Log.WriteLine(LogName,
                                                $"'{name}': {id} is a container (type: {subType}). It is ignored by User");
                                        }
                                        else
                                        {
                                            goto default;
                                        }

                                        break;

                                    case ContentServerSubType.Storage:

                                        if (!_customOptions.ExportProjectStorages)
                                        {
                                            Log.WriteLine(LogName,
                                                $"'{name}': {id} is a container (type: {subType}). It is ignored by User");
                                        }
                                        else
                                        {
                                            goto default;
                                        }

                                        break;

                                    // The physical item cases use continue instead of break when
                                    // disabled; both leave this item without adding a child.
                                    case ContentServerSubType.PhysicalItemAsContainer:
                                    case ContentServerSubType.PhysicalItemBox:
                                    case ContentServerSubType.PhysicalItemContainer:
                                        if (!_customOptions.ExportPhysicalItems)
                                        {
                                            Log.WriteLine(LogName,
                                                $"'{name}': {id} is a container (type: {subType}). It is ignored by User");
                                            continue;
                                        }
                                        else
                                        {
                                            goto default;
                                        }


                                    default:
                                       
                                        // GetItemCustomPropertySetAndValues fills these two
                                        // collections. They are applied to the child only if the
                                        // category conditions further down hold.
                                        var categoryIds = new List<string>();
                                        var categoryValues =  new Dictionary<Property,object>();

                                        // An id already in _treeNodes is passed with the URL
                                        // subtype, otherwise with 0. The returned set's Id is
                                        // later compared with the base set for the type.
                                        var folderPropertySet = GetItemCustomPropertySetAndValues(id, name, _treeNodes.Contains(id) ? (int)ContentServerSubType.URL : 0, categoryIds, categoryValues, ContentServerProperties.CategoriesProperty);

                                        // GetNameUnusedAtAll gives the name to use under the
                                        // parent. If the result differs from the server name,
                                        // ignoring case, a rename warning goes to both the
                                        // execution report and the log.
                                        var subFldrName = parent.GetNameUnusedAtAll(name);

                                        if(!subFldrName.ToLower().Equals(name.ToLower()))

                                        {
                                            _executionReport.AddEntry(ExecutionReportEntryType.WARNING,"Due to duplicate items having the same name, the folder '"+ name + "' has been renamed to '" + subFldrName + "'");
                                            Log.WriteLine(LogLevel.WARN, LogName,
                                            "Due to duplicate items having the same name,the folder '{0}' has been renamed to '{1}'",
                                            name, subFldrName);

                                        }


                                        // Folders below a collection root skip the direct-root and
                                        // duplicate checks. Their URL is collection-scoped and
                                        // ends in 'collection' plus a random number from 0 to
                                        // 99998.
                                        if (IsFolderFromCollectionRoot(parent))
                                        {
                                            var rndmObj = new Random();
                                            child = new Folder(parent,
                                                subFldrName,
                                                 ExporterUtilities.GetObjectUrlCollection(_url, id.ToString(), 0,
                                                (ContentServerSubType)type, LiveLinkScope.Collection ,"collection" + rndmObj.Next(99999).ToString() ),
                                                folderPropertySet)
                                            {
                                                Id = id.ToString()
                                            };

                                        }

                                        else
                                        {
                                            // Containers already exported as direct roots are not
                                            // repeated under their parent.
                                            if (_directRoots.Contains(id))
                                            {
                                                Log.WriteLine(LogLevel.INFO, LogName,
                                                   "Ignoring folder '{0}': {1} - it was handled as a root",
                                                   name, id);
                                                continue;
                                            }

                                            // A container id seen earlier in this run never
                                            // becomes a child here. With the ExportAsLink option
                                            // it is written as a link named from the unused name
                                            // plus '.ASPX', so 'Reports' becomes 'Reports.ASPX';
                                            // under any other option it is only logged.
                                            if (_treeNodes.Contains(id))
                                            {
                                                Log.WriteLine(LogLevel.INFO, LogName,
                                                    "Duplicate container '{0}': {1} found", name, id);

                                                if(_customOptions.ContentServerDuplicateContainersExportOption == ContentServerDuplicateContainersExportOption.ExportAsLink)
                                                {
                                                    var linkName = $"{subFldrName}.ASPX";
                                                    Log.WriteLine(LogLevel.INFO, LogName,
                                                    "Creating duplicate container '{0}': {1} as link", name, id);

                                                    if (DuplicateContainerAsLink(parent, id, name, linkName,folderPropertySet, data, categoryIds,categoryValues))
                                                    {

                                                        Log.WriteLine(LogLevel.INFO, LogName,
                                                           "Duplicate container '{0}': {1}, created as a link of name: {2} inside the parent: {3}",
                                                           name, id, linkName, parent.Name);

                                                    }
                                                }
                                               

                                                continue;
                                            }
                                            // Ordinary containers get a URL with no scope and
                                            // carry the server id as their Id.
                                            child = new Folder(parent,
                                                subFldrName,
                                                ExporterUtilities.GetObjectUrl(_url, id.ToString(), 0,
                                                (ContentServerSubType)type, LiveLinkScope.None),
                                                folderPropertySet)
                                            {
                                                Id = id.ToString()
                                            };
                                        }

                                        
                                        // The stored type is the possibly remapped value, so
                                        // physical items without an order are recorded as
                                        // physical-item containers.
                                        child.SetItemPropertyValue(ContentServerProperties.ItemTypeProperty, type);

                                        child.SetItemPropertyValue(ContentServerProperties.ItemTypeTextProperty,
                                            subType.ConvertEnumToString());

                                        child.SetItemPropertyValue(ContentServerProperties.IdProperty, id);

                                        // Title holds the server name made valid for the file
                                        // system, while the Folder name is the de-duplicated
                                        // subFldrName.
                                        child.SetItemPropertyValue(ContentServerProperties.TitleProperty,
                                        FileUtil.GetValidFileSystemName(name));

                                        child.SetItemPropertyValueFromJsonObject(ContentServerProperties.CreatedProperty, data,
                                            "create_date");

                                        child.SetItemPropertyValueFromJsonObject(ContentServerProperties.ModifiedProperty, data,
                                            "modify_date");

                                        child.SetItemPropertyValueFromJsonObject(ContentServerProperties.DescriptionProperty, data,
                                            "description");

                                        // Owner
                                        if (data["wnd_owner"].ToString() == UnKnownFeature)
                                        {
                                            // When the server reports the owner as UnKnownFeature,
                                            // the parent's 'Owned By' value is written back into
                                            // the JSON, or null if the parent has none. The
                                            // mapping call below then reads the inherited value.
                                            var ownedBy = parent.Properties.FirstOrDefault(a => a.Property.Title == "Owned By")?.Value;
                                            data["wnd_owner"] = ownedBy;
                                        }
                                        child.SetItemPropertyValueFromJsonObject(ContentServerProperties.OwnedByProperty, data,
                                            "wnd_owner");

                                        // CreatedBy
                                        if (data["wnd_createdby"].ToString() == UnKnownFeature)
                                        {
                                            // Created By is inherited from the parent in the same
                                            // way when its value is UnKnownFeature.
                                            var createdBy = parent.Properties.FirstOrDefault(a => a.Property.Title == "Created By")?.Value;
                                            data["wnd_createdby"] = createdBy;
                                        }
                                        child.SetItemPropertyValueFromJsonObject(ContentServerProperties.CreatedByProperty, data,
                                            "wnd_createdby");

                                        // ModifiedBy
                                        if (data["wnd_modifiedby"].ToString() == UnKnownFeature)
                                        {
                                            // Modified By follows the same fallback to the
                                            // parent's 'Modified By' property.
                                            var modifiedBy = parent.Properties.FirstOrDefault(a => a.Property.Title == "Modified By")?.Value;
                                            data["wnd_modifiedby"] = modifiedBy;
                                        }
                                        child.SetItemPropertyValueFromJsonObject(ContentServerProperties.ModifiedByProperty, data,
                                            "wnd_modifiedby");

                                        child.SetItemPropertyValueFromJsonObject(ContentServerProperties.VolIdProperty, data,
                                        "volume_id");

                                        

                                        // ParentId is the node id this listing was requested for,
                                        // not a value taken from the item's JSON.
                                        child.SetItemPropertyValue(ContentServerProperties.ParentIdProperty, objId);
                                        

                                        child.SetItemPropertyValue(ContentServerProperties.FolderPathProperty, parent.Path);

                                        if (_customOptions.ExportAuditTrail)
                                        {
                                            // The audit trail is fetched for the child only after
                                            // its id, type and path are set, and the result is
                                            // stored as its AuditTrail property.
                                            var auditTrailJson = GetObjectAuditTrail(child);
                                            child.SetItemPropertyValue(ContentServerProperties.AuditTrailProperty, auditTrailJson);
                                        }


                                        // Get Custom Properties

                                        // Getting item type and base property value.
                                        var isCustomProperty = _categoryPropertySets.ContainsKey(
                                            folderPropertySet.Id);

                                        // The base set for the numeric item type is compared by Id
                                        // with the set returned earlier, to tell a
                                        // category-specific set from the plain one.
                                        var baseFolderPropertySet = ExporterUtilities.GetItemBasePropertySet(type);

                                        var isBaseType = folderPropertySet.Id == baseFolderPropertySet.Id;

                                        // Categories are applied only when export is enabled, the
                                        // set is registered in _categoryPropertySets and it is not
                                        // the base set. Category holds the ids joined with ':', so
                                        // ids 12 and 34 give '12:34', while Categories holds them
                                        // as an array.
                                        if (_customOptions.ExportCategoriesAndAttributes & isCustomProperty & !isBaseType)
                                        {
                                            child.SetItemPropertyValue(ContentServerProperties.CategoryProperty, string.Join(":", categoryIds));
                                            child.SetItemPropertyValue(ContentServerProperties.CategoriesProperty, categoryIds.ToArray());                                          
                                            foreach (var item in categoryValues)
                                            {
                                                child.SetItemPropertyValue(item.Key, item.Value);
                                            }

                                        }

                                        if (_customOptions.ExportClassifications)
                                        {
                                            // Classifications are fetched only when this option is
                                            // on. The property must be in the folder's set before
                                            // its value is stored on the child.
                                            var classifications = GetItemClassifications(child);
                                            // provide custom property for folder.
                                            folderPropertySet.AddProperty(ContentServerProperties.ClassificationsProperty);
                                            child.SetItemPropertyValue(ContentServerProperties.ClassificationsProperty, classifications);
                                        }

                                        // Add RM attributes if user wants
                                        
                                        if (_customOptions.ExportRmAttributes)
                                        {
                                            // GetObjectRmAttributes is called for its effect on
                                            // the child; nothing is returned here.
                                            GetObjectRmAttributes(child);                                            
                                        }

                                        // The child is added before its id goes into _treeNodes,
                                        // so a later listing that meets the same id treats it as a
                                        // duplicate.
                                        extractedChildren.Add(child);

                                        if (!_treeNodes.Contains(id))
                                        {
                                            _treeNodes.Add(id);
                                        }
                                        break;
                                }
                            }

                            catch (Exception folderEx)
                            {
                                // A failure while building one item is logged and reported. A
                                // child already constructed is still returned, flagged as not
                                // exported with the exception message; an item that failed before
                                // construction is dropped.
                                Log.WriteLine(LogLevel.ERROR, LogName, "Could not get folder '" + name + "': " + id.ToString(), folderEx);
                                _executionReport.AddEntry(ExecutionReportEntryType.FAILED_TO_PROCESS_ITEM, "Could not get folder '" + name + "': " + id.ToString(), folderEx);
                                if (child != null)
                                {
                                    child.IsSucessFullyExported = false;

                                    
                                    child.ErrorMessage = folderEx.Message;
                                    
                                    extractedChildren.Add(child);
                                }
                                continue;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A page-level failure is logged and reported. The exact message 'Max
                        // retry count exceeded.' ends paging, while any other error marks the
                        // parent as failed and moves on to the next page.
                        Log.WriteLine(LogLevel.ERROR, LogName, "Error in " + logPrefix, ex);
                        _executionReport.AddEntry(ExecutionReportEntryType.FAILED_TO_PROCESS_ITEM, "Error in " + logPrefix, ex);
                        if (ex.Message.Equals("Max retry count exceeded."))
                        {
                            Log.WriteLine(LogLevel.INFO, LogName, "Error in " + logPrefix + " " + ex.Message);
                            
                            break;
                        }

                        // Mark error message as error occured while working with this item.
                        parent.IsSucessFullyExported = false;
                        parent.ErrorMessage = ex.Message;
                    }

                    // The page number advances even after an error, so a failing page is not
                    // fetched again.
                    pageCount++;
                } while (pageCount <= pageTotal);
            }

            // OT-51023: Only re-export failed items, if done with parents.
            if (IsPartialMigration)
            {
                // The lock serializes reads of _itemsToReExport across concurrent calls.
                lock (_lockCurrentlyReExportingFolder)
                {
                    // During a partial migration, children are returned only if failed items exist
                    // and the parent's name is among the folders to re-export. Otherwise
                    // everything extracted above is discarded and an empty array is returned.
                    if (_itemsToReExport.FailedItemCount <= 0)
                    {
                        Log.WriteLine(LogLevel.ALL, LogName, "No failed folders found to re-export.");
                        return new Folder[0];
                    }

                    if (!_itemsToReExport.FoldersToReExport.Any(x => x.Name.Equals(parent.Name)))
                    {
                        return new Folder[0];
                    }

                    ReExportItem currentlyReExportingFolder = null;

                    currentlyReExportingFolder = _itemsToReExport.FoldersToReExport.FirstOrDefault(x => x.Name.Equals(parent.Name) && x.ExportWhole); // exact match to get folders to reexport whole

                    // The Any check above ensures an entry with this name exists, so one of the
                    // two lookups finds it. Matching uses the folder name only, preferring an
                    // entry marked for whole export.
                    if (currentlyReExportingFolder == null)
                    {
                        currentlyReExportingFolder = _itemsToReExport.FoldersToReExport.Where(x => x.Name.Equals(parent.Name) && !x.ExportWhole).FirstOrDefault();
                    }

                    // A folder exported whole keeps all its extracted children; only folders with
                    // some failed nested items are narrowed.
                    if (!currentlyReExportingFolder.ExportWhole) // folders that have some nested failed items which have to be reexported
                    {
                        // This matches every entry below the current folder at any depth, because
                        // the path only has to contain the folder's path plus "/".
                        var childFoldersToExport = _itemsToReExport.FoldersToReExport.Where(x => x.Path.Contains(currentlyReExportingFolder.Path + "/")).ToList(); // keep track of children that have to be reexported

                        if (childFoldersToExport.Count <= 0) // avoid extracting all unnecessary folders
                        {
                            return new Folder[0];
                        }

                        // A child is kept when an entry's path equals its path as is, or with an
                        // 'Enterprise/' or 'Direct Roots/' prefix. For example, child path
                        // 'Legal/Contracts' matches the entry 'Enterprise/Legal/Contracts'.
                        extractedChildren = extractedChildren.Where(x => childFoldersToExport.Any(y => y.Path.Equals(x.Path) || 
                                                                                                                                   y.Path.Equals("Enterprise/" + x.Path) ||
                                                                                                                                   y.Path.Equals("Direct Roots/" + x.Path) )).ToList(); // avoid extracting all unnecessary folders
                    }
                }
            }
            // Every path that reaches here returns the children ordered by name; the earlier
            // returns keep the order their helpers produced.
            Log.WriteLine(LogLevel.ALL, LogName, "Done " + logPrefix);
            return extractedChildren.OrderBy(i => i.Name).ToArray();
        }
    }
}
