/*
 * Builds export folders and items from a Content Server personal workspace, the current user's
 * workflow assignments, and a file listing initiated workflow maps. The three REST methods each
 * build a request with an OTCSTICKET header from _tokenHelper and send it through
 * GetWithTokenRetry with _apiRetryAttempts. On a non-OK status they log and return an empty list.
 * Parsed JSON fields are copied onto Folder property sets through ExporterUtilities, and errors
 * are logged and added to _executionReport. GetAssignmentsFolders and GetAssignmentsItems read the
 * same assignments endpoint and split its entries with IsContainer: containers become folders and
 * the rest become AssignmentItem objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using RestSharp;
using Talnelio.Common.EcmContentServerExporter.Utilities;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.EcmExporter.Interfaces;
using Talnelio.Common.EcmContentServerExporter.ContentServerProperty;
using Talnelio.Common.Logging;

namespace Talnelio.Common.EcmContentServerExporter
{
    public partial class ContentServerExporter : PauseAndResume, IEcmXmlStoreExporter, Talnelio.Common.EcmExporter.Interfaces.ISecurityExporter
    {
        /// <summary>
        /// Returns a list holding the single workspace folder on success, or an empty list on a
        /// non-OK response or any caught failure. The parent must carry an IdProperty value that
        /// parses as an int.
        /// </summary>
        public List<Folder> GetPersonalWorkSpace(Folder parent, bool getLite)
        {
            // This runs before the try, so a null or non-numeric id on the parent propagates to
            // the caller instead of being caught and reported below.
            var parentId = int.Parse(parent.GetPropertyValue(ContentServerProperties.IdProperty).ToString());
            Log.WriteLine(LogLevel.Debug, LogName, "Extracting Personal WorkSpace of the folder '{0}': {1}",
                parent.Name, parentId);
            var client = GetRestClient();
            // The volume segment of the path is the integer value of
            // ContentServerSubType.MyWorkspace, so the URL is built from the enum rather than from
            // the parent.
            var request = new RestRequest($"/api/v1/volumes/{(int)ContentServerSubType.MyWorkspace}");
            request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
            request.AddHeader("OTCSTICKET", _tokenHelper.AuthenticatedToken);

            request.AddParameter("fields", "data");
            var results = new List<Folder>();
            try
            {
                // Success and non-OK paths both return inside the try, so the Verbose log at the
                // end of the method runs only after the catch block.
                var response = client.GetWithTokenRetry(request, this._tokenHelper, this._apiRetryAttempts);
             
                if (!response.StatusCode.Equals(HttpStatusCode.OK))
                {

                    Log.WriteLine(LogLevel.Error, LogName,
                        "Could not read Personal WorkSpaces of '" + parent.Name + "': " + parentId.ToString() +
                        ", " + ExporterUtilities.ResponseStatusErrorCode(response.StatusCode) + ", " +
                        response.ErrorMessage,
                        new Exception(response.Content));
                    return results;
                }


                // Id, name and type are all read from the value at position 0 of the top-level
                // object. A missing key or a non-numeric id or type throws, and the catch below
                // marks the parent as failed.
                var jsonObject = SimpleJson.DeserializeObject<JsonObject>(response.Content);
                var id = int.Parse(((JsonObject)(jsonObject)[0])["id"].ToString());
                var name = ((JsonObject)(jsonObject)[0])["name"].ToString();
                var type = int.Parse(((JsonObject)(jsonObject)[0])["type"].ToString());
                var categories = new List<string>();
                Dictionary<Talnelio.Common.EcmExporter.Property, object> propertySetValuesDictionary = new Dictionary<Talnelio.Common.EcmExporter.Property, object>();
                // categories and propertySetValuesDictionary start empty and are read again only
                // in the category block below, so whatever this call puts into them is what ends
                // up on the folder. The returned property set is also the one the folder is built
                // with.
                var categoryMapPropertySet = GetItemCustomPropertySetAndValues(id, name, 0, categories, propertySetValuesDictionary, ContentServerProperties.CategoriesProperty);
                // The folder name is made file-system valid, while the URL is built from the
                // numeric id with version 0 and LiveLinkScope.None. Id is set to the same number
                // as a string.
                var personalWorkSpaceFolder = new Folder(parent,
                    FileUtil.GetValidFileSystemName(name),
                    ExporterUtilities.GetObjectUrl(_url, id.ToString(), 0,
                        (ContentServerSubType)type, LiveLinkScope.None),
                    categoryMapPropertySet)
                { Id = id.ToString() };

                //// Object property extraction starts here
                ExporterUtilities.SetItemPropertyValueFromJsonObject(personalWorkSpaceFolder, ContentServerProperties.ItemTypeProperty,
                    (JsonObject)jsonObject[0], "type");
                ExporterUtilities.SetItemPropertyValueFromJsonObject(personalWorkSpaceFolder, ContentServerProperties.IdProperty,
                    (JsonObject)jsonObject[0], "id");
                ExporterUtilities.SetItemPropertyValueFromJsonObject(personalWorkSpaceFolder, ContentServerProperties.TitleProperty,
                    (JsonObject)jsonObject[0], "name");
                ExporterUtilities.SetItemPropertyValueFromJsonObject(personalWorkSpaceFolder, ContentServerProperties.CreatedProperty,
                    (JsonObject)jsonObject[0], "create_date");
                ExporterUtilities.SetItemPropertyValueFromJsonObject(personalWorkSpaceFolder, ContentServerProperties.ModifiedProperty,
                    (JsonObject)jsonObject[0], "modify_date");
                ExporterUtilities.SetItemPropertyValueFromJsonObject(personalWorkSpaceFolder, ContentServerProperties.DescriptionProperty,
                    (JsonObject)jsonObject[0], "description");
                ExporterUtilities.SetItemPropertyValueFromJsonObject(personalWorkSpaceFolder, ContentServerProperties.OwnedByProperty,
                    (JsonObject)jsonObject[0],"owner_user_id");
                ExporterUtilities.SetItemPropertyValueFromJsonObject(personalWorkSpaceFolder, ContentServerProperties.CreatedByProperty,
                    (JsonObject)jsonObject[0],"create_user_id");
                ExporterUtilities.SetItemPropertyValueFromJsonObject(personalWorkSpaceFolder, ContentServerProperties.ModifiedByProperty,
                    (JsonObject)jsonObject[0],"modify_user_id");
                // ParentId comes from the parent folder's parsed id rather than from the JSON.
                ExporterUtilities.SetItemPropertyValue(personalWorkSpaceFolder, ContentServerProperties.ParentIdProperty,
                    parentId);
                ExporterUtilities.SetItemPropertyValueFromJsonObject(personalWorkSpaceFolder, ContentServerProperties.VolIdProperty,
                    (JsonObject)jsonObject[0], "volume_id");

                // The audit trail is one more server call per workspace, made only when the option
                // is enabled.
                if (_customOptions.ExportAuditTrail)
                {
                    var auditTrail = this.GetObjectAuditTrail(personalWorkSpaceFolder);
                    ExporterUtilities.SetItemPropertyValue(personalWorkSpaceFolder, ContentServerProperties.AuditTrailProperty,
                        auditTrail);
                }

                // Category values are copied only when three conditions hold: the option is on,
                // the returned set's id is registered in _categoryPropertySets, and that set
                // differs from the base set for this item type. For example, when the call above
                // hands back the base set, isCustomPropertySet is false and no category values are
                // written.
                var categoryMapValueExists = _categoryPropertySets.ContainsKey(categoryMapPropertySet.Id);
                var basePropertySet = ExporterUtilities.GetItemBasePropertySet(type);
                var isCustomPropertySet = categoryMapPropertySet.Id != basePropertySet.Id;

                if (_customOptions.ExportCategoriesAndAttributes && categoryMapValueExists && isCustomPropertySet)
                {
                    // CategoryProperty stores the names joined by colons, so ["A","B"] becomes
                    // "A:B", while CategoriesProperty keeps them as an array.
                    ExporterUtilities.SetItemPropertyValue(personalWorkSpaceFolder, ContentServerProperties.CategoryProperty,
                        string.Join(":", categories));
                    ExporterUtilities.SetItemPropertyValue(personalWorkSpaceFolder, ContentServerProperties.CategoriesProperty,
                        categories.ToArray());
                    foreach (var pair in propertySetValuesDictionary)
                    {
                        ExporterUtilities.SetItemPropertyValue(personalWorkSpaceFolder, pair.Key, pair.Value);
                    }
                }

                results.Add(personalWorkSpaceFolder);
                return results;
            }
            catch (Exception ex)
            {
                // The folder is added just before the return, so any failure before that point
                // leaves results empty. It also marks the parent as not exported, with the
                // exception message.
                Log.WriteLine(LogLevel.Error, LogName, "Could not read Personal Workspace", ex);
                _executionReport.AddEntry(ExecutionReportEntryType.Error, "Could not read Personal Workspace", ex);
                parent.IsSucessFullyExported = false;
                parent.ErrorMessage = ex.Message;
            }

            Log.WriteLine(LogLevel.Verbose, LogName, "Extracted Personal WorkSpace of the folder '{0}': {1}",
                parent.Name, parentId);

            return results;
        }

        /// <summary>
        /// Creates one folder under the parent for each assignment whose type is a container and
        /// skips the others. Every folder it builds is given a name that is unique under the
        /// parent.
        /// </summary>
        private IEnumerable<Folder> GetAssignmentsFolders(Folder parent)
        {
            // As in GetPersonalWorkSpace, this parse is outside the try, so a bad parent id
            // reaches the caller.
            var parentId = int.Parse(parent.GetPropertyValue(ContentServerProperties.IdProperty).ToString());
            Log.WriteLine(LogLevel.Debug, LogName, "Fetching initiated WorkFlow from assignments '{0}': {1}",
                parent.Name, parentId);
            var client = GetRestClient();
            var request = new RestRequest("/api/v2/members/assignments");
            request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
            request.AddHeader("OTCSTICKET", _tokenHelper.AuthenticatedToken);

            var results = new List<Folder>();
            try
            {
                
                var response = client.GetWithTokenRetry(request, this._tokenHelper, this._apiRetryAttempts);
                var httpStatusCode = response.StatusCode;
                if (!httpStatusCode.Equals(HttpStatusCode.OK))
                {

                    Log.WriteLine(LogLevel.Error, LogName,
                        "Could not read WorkFlow Map  '': , " + ExporterUtilities.ResponseStatusErrorCode(response.StatusCode) + ", " +
                        response.ErrorMessage,
                        new Exception(response.Content));
                    return results;
                }

                // The response must hold a results array whose elements each have a data object.
                // That object's assignments object holds the fields read below.
                var resultsObject = SimpleJson.DeserializeObject<JsonObject>(response.Content);

                // The casts in this query run as the loop enumerates, outside the inner try. A
                // malformed results entry therefore ends the loop in the outer catch, which keeps
                // the folders already collected.
                foreach (var assignment in from JsonObject dataPackage in (JsonArray)resultsObject["results"]
                                            select (JsonObject)dataPackage["data"])
                {
                    // A failure on one assignment skips only that assignment, logged and
                    // reported; the loop continues with the next one.
                    try
                    {
                        var json = (JsonObject)assignment["assignments"];

                        var type = int.Parse(json["type"].ToString());
                        // The workflow id is preferred when it holds a non-null value, otherwise
                        // the assignment's own id is used. For example, workflow_id 500 with id 42
                        // yields 500.
                        var id = json["workflow_id"] != null ? int.Parse(json["workflow_id"].ToString()) : int.Parse(json["id"].ToString());

                        var originalName = json["name"].ToString();
                        var itemName = FileUtil.GetValidFileSystemName(originalName);
                        // Non-container assignments are left to GetAssignmentsItems, which keeps
                        // exactly the entries skipped here.
                        if (!ExporterUtilities.IsContainer((ContentServerSubType)type))
                        {
                            Log.WriteLine(LogLevel.Debug, LogName, "'{0}': {1} is not a container (type: {2})", itemName,
                                id, type);
                            continue;
                        }

                        // The comparison ignores case, so a name changed only in letter case is
                        // not reported as a rename.
                        var unduplicatedName = parent.GetNameUnusedAtAll(itemName);
                        if (unduplicatedName.ToLower().Equals(itemName.ToLower()) == false)
                        {
                            Log.WriteLine(LogLevel.Warning, LogName,
                                "Due to duplicate items having the same name,the folder '{0}' has been renamed to '{1}'",
                                itemName, unduplicatedName);
                        }

                        // Every assignment folder uses the same workflow step property set,
                        // whatever its type, so no category lookup is done here.
                        var propertySet = ContentServerPropertiesSets.CustomizedWorkFlowStepPropertySet;
                        var workFlowStepFolder = new Folder(parent,
                            FileUtil.GetValidFileSystemName(unduplicatedName),
                            ExporterUtilities.GetObjectUrl(_url, id.ToString(), 0,
                                (ContentServerSubType)type, LiveLinkScope.None),
                            propertySet)
                        { Id = id.ToString() };

                        // container_size must be present and numeric, or this assignment is
                        // skipped by the inner catch. It drives AttachmentsProperty below, where 3
                        // gives true and 0 gives false.
                        var containerSize = int.Parse(json["container_size"].ToString());

                        //// Object property extraction starts here
                        // properties
                        ExporterUtilities.SetItemPropertyValueFromJsonObject(workFlowStepFolder, ContentServerProperties.ContainerProperty,
                            json, "container");
                        ExporterUtilities.SetItemPropertyValueFromJsonObject(workFlowStepFolder, ContentServerProperties.ContainerSizeProperty,
                            json, "container_size");
                        ExporterUtilities.SetItemPropertyValueFromJsonObject(workFlowStepFolder, ContentServerProperties.DateDue,
                            json, "date_due");
                        ExporterUtilities.SetItemPropertyValueFromJsonObject(workFlowStepFolder, ContentServerProperties.DescriptionProperty,
                            json, "description");
                        ExporterUtilities.SetItemPropertyValueFromJsonObject(workFlowStepFolder, ContentServerProperties.FavoriteProperty,
                            json, "favorite");
                        ExporterUtilities.SetItemPropertyValueFromJsonObject(workFlowStepFolder, ContentServerProperties.FollowupIdProperty,
                            json, "followup_id");
                        ExporterUtilities.SetItemPropertyValueFromJsonObject(workFlowStepFolder, ContentServerProperties.FromUserIdProperty,
                            json, "from_user_id");
                        ExporterUtilities.SetItemPropertyValueFromJsonObject(workFlowStepFolder, ContentServerProperties.InstructionsProperty,
                            json, "instructions");
                        ExporterUtilities.SetItemPropertyValueFromJsonObject(workFlowStepFolder, ContentServerProperties.LocationIdProperty,
                            json, "location_id");
                        ExporterUtilities.SetItemPropertyValueFromJsonObject(workFlowStepFolder, ContentServerProperties.LocationNameProperty,
                            json, "location_name");
                        ExporterUtilities.SetItemPropertyValueFromJsonObject(workFlowStepFolder, ContentServerProperties.MapTaskSubtypeProperty,
                            json, "maptask_subtype");
                        // Name and Title both take the deduplicated name rather than the original
                        // JSON name, so they match the folder's own name.
                        ExporterUtilities.SetItemPropertyValue(workFlowStepFolder, ContentServerProperties.NameProperty,
                             FileUtil.GetValidFileSystemName(unduplicatedName));
                        ExporterUtilities.SetItemPropertyValue(workFlowStepFolder, ContentServerProperties.TitleProperty,
                           FileUtil.GetValidFileSystemName(unduplicatedName));
                        ExporterUtilities.SetItemPropertyValueFromJsonObject(workFlowStepFolder, ContentServerProperties.PriorityValueProperty,
                            json, "priority");
                        ExporterUtilities.SetItemPropertyValueFromJsonObject(workFlowStepFolder, ContentServerProperties.PriorityNameProperty,
                            json, "priority_name");
                        ExporterUtilities.SetItemPropertyValueFromJsonObject(workFlowStepFolder, ContentServerProperties.StatusValueProperty,
                            json, "status");
                        ExporterUtilities.SetItemPropertyValueFromJsonObject(workFlowStepFolder, ContentServerProperties.StatusNameProperty,
                            json, "status_name");
                        ExporterUtilities.SetItemPropertyValue(workFlowStepFolder, ContentServerProperties.ItemTypeProperty,
                            type);
                        ExporterUtilities.SetItemPropertyValue(workFlowStepFolder, ContentServerProperties.AttachmentsProperty,
                            containerSize > 0);
                        ExporterUtilities.SetItemPropertyValue(workFlowStepFolder, ContentServerProperties.ItemTypeTextProperty,
                            ExporterUtilities.ConvertEnumToString((ContentServerSubType)type));
                        // FolderPath and ParentFolderName are taken from the parent folder as it
                        // stands when this runs.
                        ExporterUtilities.SetItemPropertyValue(workFlowStepFolder, ContentServerProperties.FolderPathProperty,
                            parent.Path);
                        ExporterUtilities.SetItemPropertyValue(workFlowStepFolder, ContentServerProperties.ParentFolderNameProperty,
                            parent.Name);
                        ExporterUtilities.SetItemPropertyValue(workFlowStepFolder, ContentServerProperties.ParentIdProperty,
                            parentId);
                        // This is the resolved id, which may be the workflow id rather than the
                        // assignment's own id.
                        ExporterUtilities.SetItemPropertyValue(workFlowStepFolder, ContentServerProperties.IdProperty,
                            id);

                        ExporterUtilities.SetItemPropertyValueFromJsonObject(workFlowStepFolder, ContentServerProperties.WorkFlowOpenInSmartUiProperty,
                            json, "workflow_open_in_smart_ui");
                        ExporterUtilities.SetItemPropertyValueFromJsonObject(workFlowStepFolder, ContentServerProperties.WorkFlowSubWorkFlowIdProperty,
                            json, "workflow_subworkflow_id");
                        ExporterUtilities.SetItemPropertyValueFromJsonObject(workFlowStepFolder, ContentServerProperties.WorkFlowIdProperty,
                            json, "workflow_id");
                        ExporterUtilities.SetItemPropertyValueFromJsonObject(workFlowStepFolder, ContentServerProperties.WorkFlowSubWorkFlowTaskIdProperty,
                            json, "workflow_subworkflow_task_id");

                        // The folder is added only after every property is set, so a failure
                        // partway through leaves no half-filled folder in results.
                        results.Add(workFlowStepFolder);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLine(LogLevel.Error, LogName, "Could not read an assignment.", ex);
                        _executionReport.AddEntry(ExecutionReportEntryType.Error, "Could not read an assignment.", ex);
                    }
                }

                return results;
            }
            catch (Exception ex)
            {
                // This is reached for request failures, top-level parse errors or a malformed
                // results entry. It marks the parent as failed but then returns any folders
                // collected before the error.
                Log.WriteLine(LogLevel.Error, LogName, "Could not extract attachment folder ID of WorkFlow Map", ex);
                _executionReport.AddEntry(ExecutionReportEntryType.Error,
                    "Could not extract attachment folder ID of WorkFlow Map", ex);
                parent.IsSucessFullyExported = false;
                parent.ErrorMessage = ex.Message;
            }

            // The success and non-OK paths both return earlier, so this log runs only after the
            // outer catch.
            Log.WriteLine(LogLevel.Verbose, LogName, "Fetched initiated WorkFlow from assignments '{0}': {1}",
                parent.Name, parentId);

            return results;
        }
        /// <summary>
        /// This is the complement of GetAssignmentsFolders on the same endpoint: it keeps only
        /// non-container assignments, as AssignmentItem objects with id, name and subtype. These
        /// are not attached to the parent, and their names are not deduplicated.
        /// </summary>
        private List<AssignmentItem> GetAssignmentsItems(Folder parent)
        {
            
            Log.WriteLine(LogLevel.Debug, LogName, "Fetching assignment items");
            var client = GetRestClient();
            var request = new RestRequest("/api/v2/members/assignments");
            request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
            request.AddHeader("OTCSTICKET", _tokenHelper.AuthenticatedToken);

            var results = new List<AssignmentItem>();
            try
            {
                // The request, status check and parsing match GetAssignmentsFolders, so the two
                // methods see the same assignment list, fetched twice.
                var response = client.GetWithTokenRetry(request, this._tokenHelper, this._apiRetryAttempts);
                var httpStatusCode = response.StatusCode;
                if (!httpStatusCode.Equals(HttpStatusCode.OK))
                {

                    Log.WriteLine(LogLevel.Error, LogName,
                        "Could not read WorkFlow Map  '': , " + ExporterUtilities.ResponseStatusErrorCode(response.StatusCode) + ", " +
                        response.ErrorMessage,
                        new Exception(response.Content));
                    return results;
                }

                var resultsObject = SimpleJson.DeserializeObject<JsonObject>(response.Content);

                foreach (var assignment in from JsonObject dataPackage in (JsonArray)resultsObject["results"]
                                            select (JsonObject)dataPackage["data"])
                {
                    // A failure on one assignment skips only that assignment, logged and
                    // reported; the loop continues with the next one.
                    try
                    {
                        var json = (JsonObject)assignment["assignments"];
                        var subType = int.Parse(json["type"].ToString());
                        // The id follows the same rule as in GetAssignmentsFolders, with a
                        // non-null workflow_id winning over id.
                        var id = json["workflow_id"] != null ? int.Parse(json["workflow_id"].ToString()) : int.Parse(json["id"].ToString());
                        var name = json["name"].ToString();
                        ContentServerSubType contentServerSubType = (ContentServerSubType)subType;

                        // This is the inverse of the filter in GetAssignmentsFolders: here
                        // containers are skipped and everything else is kept.
                        if (ExporterUtilities.IsContainer(contentServerSubType))
                        {
                            Log.WriteLine(LogLevel.Debug, LogName, "'{0}': {1} is a container (type: {2})", name,
                                id, subType);
                            continue;
                        }
                        // The name is passed as read from the JSON, without the file-system
                        // cleanup that folder names get.
                        AssignmentItem assignmentItem = new AssignmentItem(id.ToString(),name , contentServerSubType);
                        results.Add(assignmentItem);
                        

                    }
                    catch (Exception ex)
                    {
                        Log.WriteLine(LogLevel.Error, LogName, "Could not read an assignment.", ex);
                        _executionReport.AddEntry(ExecutionReportEntryType.Error, "Could not read an assignment.", ex);
                    }
                }

                return results;
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, LogName, "Could not extract attachment folder ID of WorkFlow Map", ex);
                _executionReport.AddEntry(ExecutionReportEntryType.Error,
                    "Could not extract attachment folder ID of WorkFlow Map", ex);
                // The parent is marked as not exported even though no folders are created under it
                // here. Items gathered before the failure are still returned.
                parent.IsSucessFullyExported = false;
                parent.ErrorMessage = ex.Message;
            }

            Log.WriteLine(LogLevel.Verbose, LogName, "Fetched assignment items");

            return results;
        }

        /// <summary>
        /// Builds parentless folders of type InitiatedWorkflowMap from key and value pairs read
        /// from the configured file, using each key as the id and each value as the name. If the
        /// path option is null or empty it returns an empty list without touching the file.
        /// </summary>
        private IEnumerable<Folder> ReadInitiatedWorkFlowFromCsvFile()
        {
            var initiatedWorkflowSteps = new List<Folder>();
            if (string.IsNullOrEmpty(_customOptions.InitiatedWorkFlowFilePath))
            {
                return initiatedWorkflowSteps;
            }

            // This call is outside the try, so an exception it raises reaches the caller. It also
            // receives the execution report and a label for the items.
            var list = ReadFileUtilities.ReadItemsFromFile(_executionReport, _customOptions.InitiatedWorkFlowFilePath,
                "INITIATED WorkflowStep");
            try
            {
                // Every entry shares CustomizedFolderPropertySet and is typed
                // InitiatedWorkflowMap, whatever the file contains.
                var propertySet = ContentServerPropertiesSets.CustomizedFolderPropertySet;
                foreach (var pair in list)
                {
                    try
                    {
                        var initiatedWorkFlow = FileUtil.GetValidFileSystemName(pair.Value);
                        // The parent is null, so these folders are roots, and names repeated in
                        // the file are not made unique.
                        var initiatedWorkflowStep = new Folder(null, initiatedWorkFlow,
                            ExporterUtilities.GetObjectUrl(_url, pair.Key.ToString(), 0,
                                ContentServerSubType.InitiatedWorkflowMap, LiveLinkScope.None), propertySet)
                        { Id = pair.Key.ToString() };
                        ExporterUtilities.SetItemPropertyValue(initiatedWorkflowStep, ContentServerProperties.ItemTypeProperty,
                            (int)ContentServerSubType.InitiatedWorkflowMap);
                        ExporterUtilities.SetItemPropertyValue(initiatedWorkflowStep, ContentServerProperties.ItemTypeTextProperty,
                            ExporterUtilities.ConvertEnumToString(ContentServerSubType.InitiatedWorkflowMap));
                        // IdProperty keeps the key in the type the file reader returned, while Id
                        // and the URL use its string form.
                        ExporterUtilities.SetItemPropertyValue(initiatedWorkflowStep, ContentServerProperties.IdProperty, pair.Key);
                        ExporterUtilities.SetItemPropertyValue(initiatedWorkflowStep, ContentServerProperties.TitleProperty,
                            initiatedWorkFlow);
                        initiatedWorkflowSteps.Add(initiatedWorkflowStep);
                    }
                    catch (Exception ex)
                    {
                        // A failure on one entry skips only that entry, logged and reported; the
                        // loop continues with the next one.
                        Log.WriteLine(LogLevel.Error, LogName, "Could not create INITIATED WorkflowStep.", ex);
                        _executionReport.AddEntry(ExecutionReportEntryType.Error,
                            "Could not create INITIATED WorkflowStep.", ex);
                    }
                }

                return initiatedWorkflowSteps;
            }
            catch (Exception ex)
            {
                // This catches failures while enumerating the list and returns the folders built
                // so far. There is no parent folder to mark as failed here.
                Log.WriteLine(LogLevel.Error, LogName, "Could not extract INITIATED WorkflowStep", ex);
                _executionReport.AddEntry(ExecutionReportEntryType.Error,
                    "Could not extract INITIATED WorkflowStep", ex);
            }

            return initiatedWorkflowSteps;
        }

    }
}
