/*
 * Builds export items for task and news nodes from the Content Server REST API, and resolves a
 * fetch URL for a node's attachment such as a news image. GetTaskDetails and GetNewsDetails both
 * fetch /api/v1/nodes/{id} with the authenticated ticket, read the response's "data" object, and
 * create a DataItem under the given parent folder with properties copied from the JSON.
 * Attachments, audit trail, categories and classifications are added only when the matching
 * _customOptions flags allow it. GetNewsDetails calls GetAttachmentUrl for the image, after the
 * item's Id and ItemType properties are set, because GetAttachmentUrl reads both. Failures are
 * logged, and exceptions are also added to the execution report as errors.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Talnelio.Common.Branding;
using Talnelio.Common.EcmContentServerExporter.CustomOptionsWizard;
using Talnelio.Common.EcmContentServerExporter.ContentServerProperty;
using Talnelio.Common.EcmContentServerExporter.Utilities;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmExporter.Interfaces;
using Talnelio.Common.ExecutionReport;
using RestSharp;
using Talnelio.Common.Logging;

namespace Talnelio.Common.EcmContentServerExporter
{
    public partial class ContentServerExporter : PauseAndResume, IEcmXmlStoreExporter, ISecurityExporter
    {
        /// <summary>
        /// Returns the task item, or null when the node request is not OK or any step throws. The
        /// caller receives no item in either case, but only the exception path writes an execution
        /// report entry.
        /// </summary>
        private Item GetTaskDetails(int id,
            string name,
            Folder parent,
            PropertySet taskListPropertySet)
        {
            var client = GetRestClient();
            DataItem dataItem = null;

            // This runs before the try block, so a missing or non-numeric parent id throws to the
            // caller instead of being reported here.
            var parentId = int.Parse(parent.GetPropertyValue(ContentServerProperties.IdProperty).ToString());

            Log.WriteLine(LogLevel.DEBUG, LogName, "Creating Task '{0}': {1}", name, id);

            // The same node endpoint serves every subtype, and the ticket header carries the
            // session. GetWithTokenRetry receives _tokenHelper and the retry count so it can retry
            // the request.
            var request = new RestRequest("/api/v1/nodes/" + id);
            request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
            request.AddHeader("OTCSTICKET", _tokenHelper.AuthenticatedToken);
            try
            {
                var response = client.GetWithTokenRetry(request, _tokenHelper, _apiRetryAttempts);
                if (!response.StatusCode.Equals(HttpStatusCode.OK))
                {
                    // A non-OK reply is only logged at DEBUG. It is not added to the execution
                    // report, so the task is dropped without a report error.
                    Log.WriteLine(LogLevel.DEBUG,
                        LogName,
                        "Could not get properties of Task '" + name + "': " + id + ", " + response.StatusCode.ResponseStatusErrorCode() + ", " + response.ErrorMessage,
                        new Exception(response.Content));
                    return dataItem;
                }

                // A missing "data" key, or one that is not an object, throws here and falls into
                // the catch below.
                var data = (JsonObject)SimpleJson.DeserializeObject<JsonObject>(response.Content)["data"];

                var comments = data["comments"].ToString();
                // Each of these parses throws when its field is missing, null or non-numeric. The
                // task is then skipped with an error entry instead of being exported with partial
                // values.
                var milestoneId = int.Parse(data["milestone_id"].ToString());
                var priority = int.Parse(data["priority"].ToString());
                var status = int.Parse(data["status"].ToString());
                var itemType = int.Parse(data["type"].ToString());
                bool.Parse(data["container"].ToString());
                var containerSize = int.Parse(data["container_size"].ToString());

                // The name is made safe for the file system, and the URL is built from the node's
                // own subtype value. The id and the parent id are passed as strings.
                dataItem = new DataItem(parent,
                    FileUtil.GetValidFileSystemName(name),
                    ExporterUtilities.GetObjectUrl(_url, id.ToString(), 0, (ContentServerSubType)itemType, LiveLinkScope.None),
                    taskListPropertySet,
                    id.ToString(),
                    parentId.ToString())
                {
                    InheritSecurity = true
                };

                // Tasks whose parent folder id equals the MyAssignments subtype value get their
                // own security rather than the parent's.
                if (parentId == (int)ContentServerSubType.MyAssignments)
                {
                    dataItem.InheritSecurity = false;
                }

                dataItem.SetItemPropertyValue(ContentServerProperties.AttachmentsProperty, containerSize > 0);
                dataItem.SetItemPropertyValue(ContentServerProperties.IdProperty, id);
                dataItem.SetItemPropertyValueFromJsonObject(ContentServerProperties.VolIdProperty, data, "volume_id");
                dataItem.SetItemPropertyValue(ContentServerProperties.ItemTypeProperty, itemType);
                dataItem.SetItemPropertyValue(ContentServerProperties.ItemTypeTextProperty, ((ContentServerSubType)itemType).ConvertEnumToString());
                dataItem.SetItemPropertyValue(ContentServerProperties.TitleProperty, FileUtil.GetValidFileSystemName(name));

                dataItem.SetItemPropertyValueFromJsonObject(ContentServerProperties.CreatedProperty, data, "create_date");
                dataItem.SetItemPropertyValueFromJsonObject(ContentServerProperties.ModifiedProperty, data, "modify_date");
                dataItem.SetItemPropertyValueFromJsonObject(ContentServerProperties.DescriptionProperty, data, "description");
                dataItem.SetItemPropertyValueFromJsonObject(ContentServerProperties.OwnedByProperty, data, "owner_user_id");
                dataItem.SetItemPropertyValueFromJsonObject(ContentServerProperties.CreatedByProperty, data, "create_user_id");

                // In the MyAssignments case, the parent id comes from the node's own "parent_id"
                // field and the folder name is fixed. Other tasks take both from the parent folder
                // object.
                if (parentId == (int)ContentServerSubType.MyAssignments)
                {
                    dataItem.SetItemPropertyValueFromJsonObject(ContentServerProperties.ParentIdProperty, data, "parent_id");
                    dataItem.SetItemPropertyValue(ContentServerProperties.ParentFolderNameProperty, "My Assignments");
                }
                else
                {
                    dataItem.SetItemPropertyValue(ContentServerProperties.ParentIdProperty, parentId);
                    dataItem.SetItemPropertyValue(ContentServerProperties.ParentFolderNameProperty, parent.Name);
                }

                dataItem.SetItemPropertyValue(ContentServerProperties.FolderPathProperty, parent.Path);
                dataItem.SetItemPropertyValueFromJsonObject(ContentServerProperties.AssignedToProperty, data, "assigned_member_id");

                // GetPriority and GetStatus turn the numeric codes into values for export. The
                // status text also chooses the completion date branch below.
                dataItem.SetItemPropertyValue(ContentServerProperties.PriorityProperty, priority.GetPriority());
                dataItem.SetItemPropertyValue(ContentServerProperties.StatusProperty, status.GetStatus());
                dataItem.SetItemPropertyValue(ContentServerProperties.CommentsProperty, comments);

                dataItem.SetItemPropertyValueFromJsonObject(ContentServerProperties.CommentsProperty, data, "comments");
                dataItem.SetItemPropertyValueFromJsonObject(ContentServerProperties.InstructionsProperty, data, "instructions");
                dataItem.SetItemPropertyValueFromJsonObject(ContentServerProperties.DateDueProperty, data, "due_date");
                dataItem.SetItemPropertyValueFromJsonObject(ContentServerProperties.DateStartProperty, data, "start_date");
                dataItem.SetItemPropertyValue(ContentServerProperties.IsMilestoneProperty, milestoneId != 0);
                // The modify date stands in for the completion date only when the status text is
                // "Completed" or "Cancelled". Any other status stores null explicitly, so the
                // property is set on every task.
                if (status.GetStatus() == "Completed" || status.GetStatus() == "Cancelled")
                {
                    dataItem.SetItemPropertyValueFromJsonObject(ContentServerProperties.DateCompleteProperty, data, "modify_date");
                }
                else
                {
                    dataItem.SetItemPropertyValue(ContentServerProperties.DateCompleteProperty, null);
                }

                // Desktop attachments are downloaded only when the option is on and the node
                // reports a container_size above zero. For example, a task with container_size 0
                // skips this even with ExportAttachments enabled.
                if (_customOptions.ExportAttachments && containerSize > 0)
                {
                    foreach (var myAttachment in GetDesktopAttachmentsOfItem(dataItem))
                    {
                        dataItem.AddAttachment(myAttachment.Title, myAttachment.PhysicalPath, myAttachment.Id);
                    }
                }

                // Content Server attachment titles are looked up for every task, whatever the
                // options. The property is written only when the joined titles are not empty.
                var attachmentTitles = GetCsAttachmentsOfItem(dataItem);
                if (!string.IsNullOrEmpty(attachmentTitles))
                {
                    dataItem.SetItemPropertyValue(ContentServerProperties.ContentServerAttachmentProperty, attachmentTitles);
                }

                // When audit trail export is off, the task is returned here. Neither the audit
                // trail nor the INFO log line below is produced.
                if (!_customOptions.ExportAuditTrail) return dataItem;

                var auditDetails = GetObjectAuditTrail(dataItem);
                dataItem.SetItemPropertyValue(ContentServerProperties.AuditTrailProperty, auditDetails);

                Log.WriteLine(LogLevel.INFO, LogName, "Created Task '{0}': {1}", name, id);
                return dataItem;
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.DEBUG, LogName, "Could not get properties of Task '" + name + "': " + id, ex);
                _executionReport.AddEntry(ExecutionReportEntryType.ERROR, "Could not get properties of Task '" + name + "': " + id, ex);
                return null;
            }
        }
        
        /// <summary>
        /// Returns a list that is empty when the request is not OK or anything throws, and
        /// otherwise holds exactly one news item.
        /// </summary>
        private List<Item> GetNewsDetails(int id,
            string name,
            Folder parent)
        {
            var client = GetRestClient();
            var items = new List<Item>();

            // As in GetTaskDetails, this parse sits outside the try block, so a bad parent id
            // throws to the caller.
            var parentId = int.Parse(parent.GetPropertyValue(ContentServerProperties.IdProperty).ToString());

            Log.WriteLine(LogLevel.DEBUG, LogName, "Creating News '{0}': {1}", name, id);

            var request = new RestRequest("/api/v1/nodes/" + id);
            request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
            request.AddHeader("OTCSTICKET", _tokenHelper.AuthenticatedToken);
            try
            {
                var response = client.GetWithTokenRetry(request, _tokenHelper, _apiRetryAttempts);
                if (!response.StatusCode.Equals(HttpStatusCode.OK))
                {
                    Log.WriteLine(LogLevel.DEBUG,
                        LogName,
                        "Could not get properties of News '" + name + "': " + id + ", " + response.StatusCode.ResponseStatusErrorCode() + ", " + response.ErrorMessage,
                        new Exception(response.Content));
                    return items;
                }

                var data = (JsonObject)SimpleJson.DeserializeObject<JsonObject>(response.Content)["data"];

                // A null image_id becomes an empty string, and GetAttachmentUrl then returns an
                // empty string without a request. The node's own name is passed along as the label
                // used in GetAttachmentUrl's fallback URL.
                var imageId = data["image_id"] != null ? data["image_id"].ToString() : string.Empty;
                var imageName = data["name"] != null ? data["name"].ToString() : string.Empty;
                var volId = int.Parse(data["volume_id"].ToString());
                var itemType = int.Parse(data["type"].ToString());
                bool.Parse(data["container"].ToString());
                var containerSize = int.Parse(data["container_size"].ToString());

                var categoryNames = new List<string>();
                var categoryProperties = new Dictionary<Property, object>();

                // The two empty collections are passed into this call and read again only in the
                // categories block below. The returned set becomes the item's property set instead
                // of a fixed one.
                var customPropertySet = GetItemCustomPropertySetAndValues(id, name, itemType, categoryNames, categoryProperties, ContentServerProperties.CategoriesProperty);

                var dataItem = new DataItem(parent,
                    FileUtil.GetValidFileSystemName(name),
                    ExporterUtilities.GetObjectUrl(_url, id.ToString(), 0, (ContentServerSubType)itemType, LiveLinkScope.None),
                    customPropertySet,
                    id.ToString(),
                    parentId.ToString())
                {
                    InheritSecurity = true
                };

                dataItem.SetItemPropertyValue(ContentServerProperties.VolIdProperty, volId);
                dataItem.SetItemPropertyValue(ContentServerProperties.AttachmentsProperty, containerSize > 0);
                dataItem.SetItemPropertyValue(ContentServerProperties.IdProperty, id);
                dataItem.SetItemPropertyValueFromJsonObject(ContentServerProperties.VolIdProperty, data, "volume_id");
                dataItem.SetItemPropertyValue(ContentServerProperties.ItemTypeProperty, itemType);
                dataItem.SetItemPropertyValue(ContentServerProperties.TitleProperty, name);
                dataItem.SetItemPropertyValueFromJsonObject(ContentServerProperties.CreatedProperty, data, "create_date");
                dataItem.SetItemPropertyValueFromJsonObject(ContentServerProperties.ModifiedProperty, data, "modify_date");
                dataItem.SetItemPropertyValueFromJsonObject(ContentServerProperties.DescriptionProperty, data, "description");
                dataItem.SetItemPropertyValueFromJsonObject(ContentServerProperties.OwnedByProperty, data, "owner_user_id");
                dataItem.SetItemPropertyValueFromJsonObject(ContentServerProperties.CreatedByProperty, data, "create_user_id");
                dataItem.SetItemPropertyValueFromJsonObject(ContentServerProperties.ModifiedByProperty, data, "modify_user_id");
                dataItem.SetItemPropertyValue(ContentServerProperties.ParentIdProperty, parentId);
                dataItem.SetItemPropertyValue(ContentServerProperties.ParentFolderNameProperty, parent.Name);
                dataItem.SetItemPropertyValue(ContentServerProperties.FolderPathProperty, parent.Path);

                dataItem.SetItemPropertyValueFromJsonObject(ContentServerProperties.DateExpirationProperty, data, "expiration_date");
                dataItem.SetItemPropertyValueFromJsonObject(ContentServerProperties.DateEffectiveProperty, data, "effective_date");
                dataItem.SetItemPropertyValueFromJsonObject(ContentServerProperties.HeadlineProperty, data, "headline");
                dataItem.SetItemPropertyValueFromJsonObject(ContentServerProperties.StoryProperty, data, "story");

                // GetAttachmentUrl reads the Id and ItemType properties set just above, so this
                // call must stay after them.
                dataItem.SetItemPropertyValue(ContentServerProperties.ImageProperty, GetAttachmentUrl(dataItem, imageId, "image", imageName));
                dataItem.SetItemPropertyValue(ContentServerProperties.ItemTypeTextProperty, ((ContentServerSubType)itemType).ConvertEnumToString());

                // Unlike GetTaskDetails, a disabled audit trail does not end processing here;
                // categories, attachments and classifications still follow.
                if (_customOptions.ExportAuditTrail)
                {
                    var auditDetails = GetObjectAuditTrail(dataItem);
                    dataItem.SetItemPropertyValue(ContentServerProperties.AuditTrailProperty, auditDetails);
                }

                // Categories are written only when three things hold: the option is on, the set's
                // id is registered in _categoryPropertySets, and the set differs from the base set
                // for this item type. An item that got only the base set therefore stores no
                // category values.
                var hasCategoriesAndAttributes = _categoryPropertySets.ContainsKey(customPropertySet.Id);
                var baseItemPropertySet = ExporterUtilities.GetItemBasePropertySet(itemType);
                var hasCustomPropertySet = customPropertySet.Id != baseItemPropertySet.Id;

                if (_customOptions.ExportCategoriesAndAttributes && hasCategoriesAndAttributes && hasCustomPropertySet)
                {
                    // CategoryProperty holds the names joined with ":" and CategoriesProperty
                    // holds them as an array. For example, names "A" and "B" give "A:B" and
                    // ["A","B"].
                    dataItem.SetItemPropertyValue(ContentServerProperties.CategoryProperty, string.Join(":", categoryNames));
                    dataItem.SetItemPropertyValue(ContentServerProperties.CategoriesProperty, categoryNames.ToArray());
                    // Each attribute value collected by GetItemCustomPropertySetAndValues is
                    // stored under its own property key.
                    foreach (var kvp in categoryProperties)
                    {
                        dataItem.SetItemPropertyValue(kvp.Key, kvp.Value);
                    }
                }

                if (_customOptions.ExportAttachments && containerSize > 0)
                {
                    foreach (var myAttachment in GetDesktopAttachmentsOfItem(dataItem))
                    {
                        dataItem.AddAttachment(myAttachment.Title, myAttachment.PhysicalPath, myAttachment.Id);
                    }
                }

                var attachmentTitles = GetCsAttachmentsOfItem(dataItem);
                if (!string.IsNullOrEmpty(attachmentTitles))
                {
                    dataItem.SetItemPropertyValue(ContentServerProperties.ContentServerAttachmentProperty, attachmentTitles);
                }

                // Only news items read classifications. The property is added to the custom
                // property set before its value is stored on the item.
                if (_customOptions.ExportClassifications)
                {
                    var classifications = GetItemClassifications(dataItem);
                    customPropertySet.AddProperty(ContentServerProperties.ClassificationsProperty);
                    dataItem.SetItemPropertyValue(ContentServerProperties.ClassificationsProperty, classifications);
                }

                // The item joins the list only after every optional step has succeeded. An
                // exception in any of them leaves the list empty.
                items.Add(dataItem);

                Log.WriteLine(LogLevel.INFO, LogName, "Created News '{0}': {1}", name, id);
                return items;
            }
            catch (Exception ex)
            {
                // Because the Add above is the last step that can fail before logging, the list
                // returned here is empty in practice.
                Log.WriteLine(LogLevel.DEBUG, LogName, "Could not get properties of News '" + name + "': " + id, ex);
                _executionReport.AddEntry(ExecutionReportEntryType.ERROR, "Could not get properties of News '" + name + "': " + id, ex);
                return items;
            }
        }

        /// <summary>
        /// Returns "url, label" for the attachment's fetch link, an empty string when attachmentId
        /// is empty or an exception occurs, or a folder-style object URL with attachmentName when
        /// the versions request is not OK. The item must already carry numeric Id and ItemType
        /// properties.
        /// </summary>
        public string GetAttachmentUrl(Item item, string attachmentId, string attachmentType, string attachmentName)
        {
            if (string.IsNullOrEmpty(attachmentId)) return string.Empty;

            // These parses are outside the try block, so a missing or non-numeric property throws
            // to the caller. In GetNewsDetails that caller's own catch handles it.
            var itemId = int.Parse(item.GetPropertyValue(ContentServerProperties.IdProperty).ToString());
            var itemType = int.Parse(item.GetPropertyValue(ContentServerProperties.ItemTypeProperty).ToString());
            Log.WriteLine(LogLevel.DEBUG, LogName, "Fetching {0} URL of the Item '{1}': {2}", attachmentType, item.Name, itemId);
            
            var csSubType = (ContentServerSubType)itemType;

            var client = GetRestClient();

            // The versions list of the attachment node is requested rather than the node itself,
            // so a version number is available for the fetch link.
            var request = new RestRequest("/api/v1/nodes/" + attachmentId + "/versions");
            request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
            request.AddHeader("OTCSTICKET", _tokenHelper.AuthenticatedToken);

            var attachmentUrl = string.Empty;
            try
            {
                var response = client.GetWithTokenRetry(request, _tokenHelper, _apiRetryAttempts);
                if (!response.StatusCode.Equals(HttpStatusCode.OK))
                {
                    return ExporterUtilities.GetObjectUrl(_url, attachmentId, 0, ContentServerSubType.Folder, LiveLinkScope.None) + ", " + attachmentName;
                }

                // The versions endpoint returns "data" as an array, unlike the object returned by
                // the node endpoint above.
                var data = (JsonArray)SimpleJson.DeserializeObject<JsonObject>(response.Content)["data"];

                string nodeName = null;
                string verNum = null;
                // nodeName and verNum are overwritten on each pass. They end as the first version
                // whose name equals attachmentId, or as the last version when none matches.
                foreach (JsonObject version in data)
                {
                    nodeName = version["name"].ToString();
                    verNum = version["version_number"].ToString();

                    if (version["name"].ToString() == attachmentId) break;
                }

                // Spaces in the name become underscores before the path segment is encoded, and
                // the raw name follows after ", ". For example, name "Team photo.jpg", id "123"
                // and version "2" give _url + "/" + the encoded "Team_photo.jpg" +
                // "?func=doc.fetch&nodeId=123&vernum=2, Team photo.jpg".
                attachmentUrl = _url + "/" + (nodeName?.Replace(' ', '_')).UrlEncode() + "?func=doc.fetch&nodeId=" + attachmentId + "&vernum=" + verNum + ", " + nodeName;
            }
            catch (Exception ex)
            {
                // attachmentUrl keeps its empty default when something throws, so the caller
                // stores an empty value.
                Log.WriteLine(LogLevel.DEBUG, LogName, "Could not get " + attachmentType + " url of " + csSubType.ToString() + " '" + item.Name + "': " + itemId, ex);
                _executionReport.AddEntry(ExecutionReportEntryType.ERROR, "Could not get " + attachmentType + " url of " + csSubType.ToString() + " '" + item.Name + "': " + itemId, ex);
            }

            // This INFO line is written on the exception path too, because the catch does not
            // return.
            Log.WriteLine(LogLevel.INFO, LogName, "Fetched {0} URL of the Item '{1}': {2}", attachmentType, item.Name, itemId);
            return attachmentUrl;
        }
    }
}
