/*
 * Builds export folder items for workflow attachments and for the root of the document template
 * volume from the server's REST API. Each request carries the authenticated ticket header, goes
 * through GetWithTokenRetry with _apiRetryAttempts, and has its JSON read with SimpleJson.
 * GetWorkFlowMap reads a map's process definition to find its attachment folder id, then passes it
 * to GetWorkFlowAttachmentFolder, which fetches that node and turns it into a Folder.
 * GetInitiatedWorkFlowAttachmentId finds a node id in a process's activities, and
 * GetInitiatedWorkFlowAttachmentRootFolderId climbs parent links from a node until it reaches a
 * workflow attachment node. Failures are logged and, when an exception is caught, added to
 * _executionReport; callers get an empty list or null rather than an exception.
 */
using RestSharp;
using Talnelio.Common;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.WebAuth;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Talnelio.Common.EcmContentServerExporter.ContentServerProperty;
using Talnelio.Common.EcmContentServerExporter.CustomOptionsWizard;
using Talnelio.Common.EcmContentServerExporter.Utilities;
using System.IO;
using Talnelio.Common.EcmExporter.Interfaces;
using Talnelio.Common.Logging;

namespace Talnelio.Common.EcmContentServerExporter
{
    public partial class ContentServerExporter : PauseAndResume, IEcmXmlStoreExporter, ISecurityExporter
    {
        /// <summary>
        /// Returns at most one Folder, the map's attachment folder. It reads the process
        /// definition, takes the attachment folder id from its data packages and hands the work to
        /// GetWorkFlowAttachmentFolder. It returns an empty list on a non-OK status, when no id is
        /// found, or after any exception. Only the exception path marks parent as failed and adds a
        /// report entry.
        /// </summary>
        private IEnumerable<Folder> GetWorkFlowMap(Folder parent, bool getLite)
        {
            var folders = new List<Folder>();

            // This runs before the try block. A missing id property throws here, and so does a
            // non-numeric one, and the exception goes to the caller instead of the catch below.
            var id = int.Parse(parent.GetPropertyValue(ContentServerProperties.IdProperty).ToString());

            Log.WriteLine(LogLevel.Information, LogName, "Extracting attachment folder ID of the WorkFlow Map '{0}': {1}", parent.Name, id);

            var client = GetRestClient();
            // The v2 definition endpoint is built from the map id; for example, id 1234 gives
            // /api/v2/processes/1234/definition.
            var request = new RestRequest($"/api/v2/processes/{id}/definition");
            request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
            request.AddHeader("OTCSTICKET", _tokenHelper.AuthenticatedToken);

            try
            {
                var response = client.GetWithTokenRetry(request, _tokenHelper, _apiRetryAttempts);

                // A non-OK status is logged with the response body wrapped as an exception. It
                // does not flag parent or write a report entry, and the caller just gets an empty
                // list.
                if (!response.StatusCode.Equals(HttpStatusCode.OK))
                {
                    Log.WriteLine(LogLevel.Error, LogName, "Could not read WorkFlow Map  '" + parent.Name + "': " + id + ", " + response.StatusCode.ResponseStatusErrorCode() + ", " + response.ErrorMessage,
                        exception: new Exception(response.Content));
                    return folders;
                }

                // The body must hold results.definition.data_packages as an array. Any other shape
                // fails a cast or key lookup and ends in the catch below.
                var dataPackages = (JsonArray)((JsonObject)((JsonObject)SimpleJson.DeserializeObject<JsonObject>(response.Content)["results"])["definition"])["data_packages"];
                // Zero doubles as "not found", so a package whose id parses to 0 is treated the
                // same as having no id.
                var attachmentFolderId = 0;
                // The first data package with a parseable attachment_folder_id wins. Packages
                // without one throw and are skipped silently. If none has one, the map has no
                // attachment folder.
                foreach (var dataPackage in from JsonObject package in dataPackages
                                            let data = (JsonObject)package["data"]
                                            select data)
                { try { attachmentFolderId = int.Parse(dataPackage["attachment_folder_id"].ToString()); break; } catch (Exception) { } }
                // A map without an attachment folder yields an empty list and is not marked as
                // failed.
                if (attachmentFolderId == 0) return folders;

                Log.WriteLine(LogLevel.Trace, LogName, "Extracted attachment folder ID of the WorkFlow Map '{0}': {1}", parent.Name, id);

                // The map's own id is passed along, so the attachment folder's ParentIdProperty
                // points at the map rather than at the node's parent on the server.
                var workFlowAttachment = GetWorkFlowAttachmentFolder(parent, id, attachmentFolderId, getLite);
                folders.AddRange(workFlowAttachment);

                return folders;
            }
            catch (Exception e)
            {
                // Parse, cast and request failures all land here. The error is recorded on parent
                // itself, through IsSucessFullyExported and ErrorMessage, as well as in the
                // report.
                Log.WriteLine(LogLevel.Error, LogName, "Could not extract attachment folder ID of WorkFlow Map", exception: e);
                _executionReport.AddEntry(ExecutionReportEntryType.Error, "Could not extract attachment folder ID of WorkFlow Map", e);
                parent.IsSucessFullyExported = false;
                parent.ErrorMessage = e.Message;
            }

            // This line is reached only after the catch, because every path inside the try block
            // returns.
            return folders;
        }

        /// <param name="attachmentId">Attachment id was extracted from dataPackage by <code>GetWorkFlowMap</code></param>
        private IEnumerable<Folder> GetWorkFlowAttachmentFolder(Folder parent, int parentId, int attachmentId, bool getLite)
        {
            // Builds one Folder for node attachmentId, with its metadata, audit trail and, when
            // enabled, its category values. The list stays empty when the request fails, when the
            // node is not a container, or when an exception is thrown. Only the exception marks
            // parent as failed.
            var folders = new List<Folder>();

            Log.WriteLine(LogLevel.Information, LogName, "Extracting attachments folder of the WorkFlow Map '{0}': {1}", parent.Name, parentId);

            var client = GetRestClient();
            var request = new RestRequest("/api/v1/nodes/" + attachmentId);

            request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
            request.AddHeader("OTCSTICKET", _tokenHelper.AuthenticatedToken);
            request.AddParameter("fields", "data");

            try
            {
                var response = client.GetWithTokenRetry(request, _tokenHelper, _apiRetryAttempts);
                if (!response.StatusCode.Equals(HttpStatusCode.OK))
                {
                    Log.WriteLine(LogLevel.Error, LogName, "Could not extract attachments folder '" + attachmentId + "', " + response.StatusCode.ResponseStatusErrorCode() + ", " + response.ErrorMessage, exception: new Exception(response.Content));
                    return folders;
                }

                // With SimpleJson, node[0] is the value of the first member of the response
                // object. The code expects that value to hold the node's fields.
                var node = SimpleJson.DeserializeObject<JsonObject>(response.Content);

                var id = int.Parse(((JsonObject)node[0])["id"].ToString());
                var name = ((JsonObject)node[0])["name"].ToString();
                var type = int.Parse(((JsonObject)node[0])["type"].ToString());
                // The numeric type is cast straight to ContentServerSubType. A number with no
                // named member still casts, and IsContainer then decides whether to go on.
                var subType = (ContentServerSubType)type;

                // A non-container node gives an empty list without flagging parent.
                if (!ExporterUtilities.IsContainer(subType))
                {
                    Log.WriteLine(LogLevel.Information, LogName, "'{0}': {1} is not a container (type: {2})", name, id, subType);
                    return folders;
                }

                var categoriesNames = new List<string>();
                var itemAttributes = new Dictionary<Property, object>();
                // This call fills categoriesNames and itemAttributes and returns the property set
                // used to build the folder. Those two collections reach the folder further down
                // only when category export is on and the set is registered.
                var set = GetItemCustomPropertySetAndValues(id, name, 0, categoriesNames, itemAttributes, ContentServerProperties.CategoriesProperty);
                
                // When parent is a workflow map, the folder is named "Attachments" instead of the
                // node's own name. The new name also feeds TitleProperty further down.
                if (int.Parse(parent.GetPropertyValue(ContentServerProperties.ItemTypeProperty).ToString()) == (int)ContentServerSubType.WorkflowMap)
                    name = "Attachments";
                var folder = new Folder(parent, FileUtil.GetValidFileSystemName(name), ExporterUtilities.GetObjectUrl(_url, id.ToString(), 0, (ContentServerSubType)type),
                                set)
                {
                    Id = id.ToString()
                };

                ExporterUtilities.SetItemPropertyValue(folder, ContentServerProperties.ItemTypeProperty, type);
                // FolderPathProperty is set to parent's path, not to a path that includes the new
                // folder.
                ExporterUtilities.SetItemPropertyValue(folder, ContentServerProperties.FolderPathProperty, parent.Path);
                ExporterUtilities.SetItemPropertyValue(folder, ContentServerProperties.ParentIdProperty, parentId);
                ExporterUtilities.SetItemPropertyValue(folder, ContentServerProperties.ItemTypeTextProperty, ExporterUtilities.ConvertEnumToString((ContentServerSubType)type));
                ExporterUtilities.SetItemPropertyValue(folder, ContentServerProperties.IdProperty, id);
                ExporterUtilities.SetItemPropertyValue(folder, ContentServerProperties.TitleProperty, FileUtil.GetValidFileSystemName(name));
                ExporterUtilities.SetItemPropertyValueFromJsonObject(folder, ContentServerProperties.CreatedProperty, (JsonObject)node[0], "create_date");
                ExporterUtilities.SetItemPropertyValueFromJsonObject(folder, ContentServerProperties.ModifiedProperty, (JsonObject)node[0], "modify_date");
                ExporterUtilities.SetItemPropertyValueFromJsonObject(folder, ContentServerProperties.DescriptionProperty, (JsonObject)node[0], "description");
                ExporterUtilities.SetItemPropertyValueFromJsonObject(folder, ContentServerProperties.OwnedByProperty, (JsonObject)node[0], "owner_user_id");
                ExporterUtilities.SetItemPropertyValueFromJsonObject(folder, ContentServerProperties.CreatedByProperty, (JsonObject)node[0], "create_user_id");
                ExporterUtilities.SetItemPropertyValueFromJsonObject(folder, ContentServerProperties.ModifiedByProperty, (JsonObject)node[0], "modify_user_id");
                ExporterUtilities.SetItemPropertyValueFromJsonObject(folder, ContentServerProperties.VolIdProperty, (JsonObject)node[0], "volume_id");

                if (_customOptions.ExportAuditTrail)
                {
                    // The audit trail is fetched only after the id, type and date properties above
                    // have been set on folder.
                    var auditTrail = GetObjectAuditTrail(folder);
                    ExporterUtilities.SetItemPropertyValue(folder, ContentServerProperties.AuditTrailProperty, auditTrail);
                }

                // _categoryPropertySets is keyed by property set id. A set that is not registered
                // there gets no category properties.
                var categoriesPropertySetExists = _categoryPropertySets.ContainsKey(set.Id);

                // If either check fails, the folder is returned with its base properties only. The
                // collected category names and attribute values are then dropped.
                if (!_customOptions.ExportCategoriesAndAttributes || !categoriesPropertySetExists)
                {
                    folders.Add(folder);
                    return folders;
                }

                // Category names are joined with colons for CategoryProperty, so ["A","B"] gives
                // "A:B". CategoriesProperty keeps them as an array.
                ExporterUtilities.SetItemPropertyValue(folder, ContentServerProperties.CategoryProperty, string.Join(":", categoriesNames));
                ExporterUtilities.SetItemPropertyValue(folder, ContentServerProperties.CategoriesProperty, categoriesNames.ToArray());
                foreach (var pair in itemAttributes)
                {
                    // Each attribute collected by GetItemCustomPropertySetAndValues is written
                    // under its own Property key.
                    ExporterUtilities.SetItemPropertyValue(folder, pair.Key, pair.Value);
                }

                folders.Add(folder);
                return folders;
            }
            catch (Exception e)
            {
                Log.WriteLine(LogLevel.Error, LogName, "Failed to create attachments folder of the WorkFlow Map '{0}': {1}", parent.Name, parentId, e);
                _executionReport.AddEntry(ExecutionReportEntryType.Error, $"Failed to create attachments folder of the WorkFlow Map '{parent.Name}': {parentId}", e);
                // Failing to build the folder marks the map itself as not exported, with the
                // exception message.
                parent.IsSucessFullyExported = false;
                parent.ErrorMessage = e.Message;
            }

            // This line runs only when the try block threw, since every path inside that block
            // returns.
            Log.WriteLine(LogLevel.Trace, LogName, "Extracted attachments folder of the WorkFlow Map '{0}': {1}", parent.Name, parentId);

            return folders;
        }


        /// <summary>
        /// Request process and attachment sub-folder:https://support.opentext.com/csm?id=kb_article_view&sysparm_article=KB0715392
        /// </summary>
        private string GetInitiatedWorkFlowAttachmentId(Item parent, int parentId, bool getLite)
        {
            // Returns the id of the first node named in an activity's action_properties for this
            // process. It returns null on a non-OK status, when there are fewer than two
            // activities, or after an exception. Nothing here flags parent, and a non-OK status is
            // logged only as a warning.
            Log.WriteLine(LogLevel.Trace, LogName, "Extracting attachments folder ID of the WorkFlow Map '{0}': {1}", parent.Name, parentId);

            var client = GetRestClient();
            // The same id is used for both the process and the subprocess; for example, 55 gives
            // /api/v2/processes/55/subprocesses/55/activities.
            var request = new RestRequest("/api/v2/processes/" + parentId + "/subprocesses/" + parentId + "/activities");
            request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
            request.AddHeader("OTCSTICKET", _tokenHelper.AuthenticatedToken);
            request.AddParameter("fields", "data");

            try
            {
                var response = client.GetWithTokenRetry(request, _tokenHelper, _apiRetryAttempts);

                if (!response.StatusCode.Equals(HttpStatusCode.OK))
                {
                    Log.WriteLine(LogLevel.Warning, LogName, "Could not extract attachments folder '" + parentId + "', " + response.StatusCode.ResponseStatusErrorCode() + ", " + response.ErrorMessage,
                        exception: new Exception(response.Content));
                    return null;
                }

                var data = (JsonArray)((JsonObject)SimpleJson.DeserializeObject<JsonObject>(response.Content)["results"])["data"];
                // Fewer than two activities counts as having no attachment. A count of 1 gives -1
                // and returns null, while a count of 2 gives 0 and goes on.
                if (data.Count - 2 < 0)
                {
                    Log.WriteLine(LogLevel.Trace, LogName, "'" + parent.Name + "(" + parentId + ")' has not any attachment.");
                    return null;
                }

                var attachmentId = default(string);
                // Activities with no action_properties, or whose action_properties has no node
                // key, are skipped. Every element of data must be a JsonObject or null, or the
                // cast throws into the catch.
                foreach (var actionProperties in data.Cast<JsonObject>().Select(activity => activity?["action_properties"])
                    .Where(actionProperties => actionProperties != null && ((JsonObject)actionProperties).ContainsKey("node")))
                {
                    // The first non-empty node id ends the loop; an empty id lets the search go
                    // on.
                    attachmentId = ((JsonObject)((JsonObject)actionProperties)["node"])?["id"].ToString();
                    if (!string.IsNullOrEmpty(attachmentId))
                        break;
                }

                if (!string.IsNullOrEmpty(attachmentId))
                {
                    Log.WriteLine(LogLevel.Trace, LogName, "Extracted attachments folder ID of the WorkFlow Map '{0}': {1}", parent.Name, parentId);
                    return attachmentId;
                }

                Log.WriteLine(LogLevel.Trace, LogName, "Doesn't exist attachment node of the WorkFlow Map '{0}': {1}", parent.Name, parentId);
                // At this point attachmentId is either null (no node found) or an empty string
                // (only empty ids found). Either way the result fails an IsNullOrEmpty test.
                return attachmentId;
            }
            catch (Exception e)
            {
                Log.WriteLine(LogLevel.Error, LogName, "Failed to extract attachments folder ID of the WorkFlow Map '{0}': {1}", parent.Name, parentId, e);
                _executionReport.AddEntry(ExecutionReportEntryType.Error, $"Failed to extract attachments folder ID of the WorkFlow Map '{parent.Name}': {parentId}", e);
            }
            return null;
        }


        private string GetInitiatedWorkFlowAttachmentRootFolderId(Item parent, int parentId, string attachmentRootId, bool getLite)
        {
            // Starts at node attachmentRootId and follows parent_id links until it reaches a node
            // of type WorkflowAttachment, then returns that node's id as a string. Each step is a
            // separate request made by a recursive call. A null from any level, caused by a non-OK
            // status or an exception, is passed back up unchanged.
            Log.WriteLine(LogLevel.Information, LogName, "Extracting attachments folder of the WorkFlow Map '{0}': {1}", parent.Name, parentId);

            var client = GetRestClient();
            var request = new RestRequest("/api/v1/nodes/" + attachmentRootId);
            request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
            request.AddHeader("OTCSTICKET", _tokenHelper.AuthenticatedToken);
            request.AddParameter("fields", "data");

            try
            {
                var response = client.GetWithTokenRetry(request, _tokenHelper, _apiRetryAttempts);

                if (!response.StatusCode.Equals(HttpStatusCode.OK))
                {
                    Log.WriteLine(LogLevel.Error, LogName, "Could not extract attachments folder '" + parentId + "', " + response.StatusCode.ResponseStatusErrorCode() + ", " + response.ErrorMessage, exception: new Exception(response.Content));
                    return null;
                }

                var attachmentNode = ((JsonObject)SimpleJson.DeserializeObject<JsonObject>(response.Content)["data"]);

                // parent_id and id stay strings because they are only used in request paths and
                // the return value. The type is parsed so it can be compared with the enum.
                var rootparentId = attachmentNode["parent_id"].ToString();
                var rootNodeType = int.Parse(attachmentNode["type"].ToString());
                var rootId = attachmentNode["id"].ToString();

                // The loop body returns at once, so it acts as a single test: a node of any other
                // type hands its parent_id to a new call. For example, document 300 in folder 200
                // under attachment 100 leads to requests for 300, 200 and 100, and the result is
                // "100".
                while (!rootNodeType.Equals((int)ContentServerSubType.WorkflowAttachment))
                {
                    return GetInitiatedWorkFlowAttachmentRootFolderId(parent, parentId, rootparentId, getLite);
                }

                Log.WriteLine(LogLevel.Trace, LogName, "Extracted attachments folder of the WorkFlow Map '{0}': {1}", parent.Name, parentId);

                return rootId;
            }
            catch (Exception e)
            {
                Log.WriteLine(LogLevel.Error, LogName, "Failed to create attachments folder of the WorkFlow Map '{0}': {1}", parent.Name, parentId, e);
                _executionReport.AddEntry(ExecutionReportEntryType.Error, $"Failed to create attachments folder of the WorkFlow Map '{parent.Name}': {parentId}", e);

            }

            return null;
        }

        /// <summary>
        /// Builds the root folder of the document template volume as a one-item list. The folder
        /// has no parent, so it is a root. The list is empty on a non-OK status or after an
        /// exception, and failures here have no item to flag.
        /// </summary>
        public List<Folder> GetDocumentTemplate()
        {
            Log.WriteLine(LogLevel.Information, LogName, "Extracting Root of Document Template of the Content Server");

            var client = GetRestClient();
            // The enum value of DocumentTemplateVolume is used directly as the volume number in
            // the path.
            var request = new RestRequest("/api/v1/volumes/" + (int)ContentServerSubType.DocumentTemplateVolume);

            request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
            request.AddHeader("OTCSTICKET", _tokenHelper.AuthenticatedToken);
            request.AddParameter("fields", "data");

            var folders = new List<Folder>();
            try
            {
                var response = client.GetWithTokenRetry(request, _tokenHelper, _apiRetryAttempts);
                if (!response.StatusCode.Equals(HttpStatusCode.OK))
                {
                    // A 400 response is logged as an error with the response body. Any other
                    // non-OK status only logs a warning with its code. Both return an empty list.
                    if (response.StatusCode.Equals(HttpStatusCode.BadRequest))
                    {
                        Log.WriteLine(LogLevel.Error, LogName, "Could not read Root of Document Template of the Content Server, " + response.StatusCode.ResponseStatusErrorCode() + ", " + response.ErrorMessage, exception: new Exception(response.Content));
                    }
                    else
                    {
                        Log.WriteLine(LogLevel.Warning, LogName, "Could not get Root of Document Template of the Content Server, " + response.StatusCode.ResponseStatusErrorCode());
                    }
                    return folders;
                }

                var docTemplateFolders = SimpleJson.DeserializeObject<JsonObject>(response.Content);

                // As with the attachment node, the fields are read from the first member of the
                // response object.
                var id = int.Parse(((JsonObject)docTemplateFolders[0])["id"].ToString());
                var name = ((JsonObject)docTemplateFolders[0])["name"].ToString();
                var type = int.Parse(((JsonObject)docTemplateFolders[0])["type"].ToString());
                var categoriesNames = new List<string>();
                var itemAttributes = new Dictionary<Property, object>();
                var set = GetItemCustomPropertySetAndValues(id, name, 0, categoriesNames, itemAttributes, ContentServerProperties.CategoriesProperty);

                var rootFolder = new Folder(null, FileUtil.GetValidFileSystemName(name),
                    ExporterUtilities.GetObjectUrl(_url, id.ToString(), 0, (ContentServerSubType)type), set)
                {
                    Id = id.ToString()
                };

                ExporterUtilities.SetItemPropertyValue(rootFolder, ContentServerProperties.ItemTypeTextProperty, ExporterUtilities.ConvertEnumToString((ContentServerSubType)type));
                // Type, id, title and parent id are copied from the JSON values, not from the
                // parsed variables. TitleProperty therefore keeps the raw name, while the folder
                // name is the version made safe for the file system.
                ExporterUtilities.SetItemPropertyValueFromJsonObject(rootFolder, ContentServerProperties.ItemTypeProperty, (JsonObject)docTemplateFolders[0], "type");
                ExporterUtilities.SetItemPropertyValueFromJsonObject(rootFolder, ContentServerProperties.IdProperty, (JsonObject)docTemplateFolders[0], "id");
                ExporterUtilities.SetItemPropertyValueFromJsonObject(rootFolder, ContentServerProperties.TitleProperty, (JsonObject)docTemplateFolders[0], "name");
                ExporterUtilities.SetItemPropertyValueFromJsonObject(rootFolder, ContentServerProperties.CreatedProperty, (JsonObject)docTemplateFolders[0], "create_date");
                ExporterUtilities.SetItemPropertyValueFromJsonObject(rootFolder, ContentServerProperties.ModifiedProperty, (JsonObject)docTemplateFolders[0], "modify_date");
                ExporterUtilities.SetItemPropertyValueFromJsonObject(rootFolder, ContentServerProperties.DescriptionProperty, (JsonObject)docTemplateFolders[0], "description");
                ExporterUtilities.SetItemPropertyValueFromJsonObject(rootFolder, ContentServerProperties.OwnedByProperty, (JsonObject)docTemplateFolders[0], "owner_user_id");
                ExporterUtilities.SetItemPropertyValueFromJsonObject(rootFolder, ContentServerProperties.CreatedByProperty, (JsonObject)docTemplateFolders[0], "create_user_id");
                ExporterUtilities.SetItemPropertyValueFromJsonObject(rootFolder, ContentServerProperties.ModifiedByProperty, (JsonObject)docTemplateFolders[0], "modify_user_id");
                ExporterUtilities.SetItemPropertyValueFromJsonObject(rootFolder, ContentServerProperties.ParentIdProperty, (JsonObject)docTemplateFolders[0], "parent_id");
                ExporterUtilities.SetItemPropertyValueFromJsonObject(rootFolder, ContentServerProperties.VolIdProperty, (JsonObject)docTemplateFolders[0], "volume_id");

                if (_customOptions.ExportAuditTrail)
                {
                    var auditTrail = GetObjectAuditTrail(rootFolder);
                    ExporterUtilities.SetItemPropertyValue(rootFolder, ContentServerProperties.AuditTrailProperty, auditTrail);
                }

                var categoriesPropertySetExists = _categoryPropertySets.ContainsKey(set.Id);
                var basePropertySet = ExporterUtilities.GetItemBasePropertySet(type);
                // Category properties are applied only when the set differs from the base property
                // set for this item type. The attachment folder path does not make this extra
                // check.
                var categoryAttributeExists = set.Id != basePropertySet.Id;

                if (_customOptions.ExportCategoriesAndAttributes && categoriesPropertySetExists && categoryAttributeExists)
                {
                    ExporterUtilities.SetItemPropertyValue(rootFolder, ContentServerProperties.CategoryProperty, string.Join(":", categoriesNames));
                    ExporterUtilities.SetItemPropertyValue(rootFolder, ContentServerProperties.CategoriesProperty, categoriesNames.ToArray());
                    foreach (var pair in itemAttributes)
                    {
                        ExporterUtilities.SetItemPropertyValue(rootFolder, pair.Key, pair.Value);
                    }
                }

                folders.Add(rootFolder);
                Log.WriteLine(LogLevel.Trace, LogName, "Extracted Root of Document Template of the Content Server");

                return folders;
            }
            catch (Exception e)
            {
                Log.WriteLine(LogLevel.Error, LogName, "Could not read Root of Document Template of the Content Server", exception: e);
                _executionReport.AddEntry(ExecutionReportEntryType.Error, "Could not read Root of Document Template of the Content Server", e);
            }

            // This line is reached only after the catch has logged and reported the error; the
            // list is still empty at that point.
            return folders;
        }
    }
}
