/*
 * Lists the children of Content Server nodes through the REST API, one page at a time: replies
 * under a discussion topic, news under a channel, and tasks under a task list. Each method builds
 * one GET request filtered by `where_type` and asking for `data` and `page_total`. It then loops
 * over pages and checks the shared `_psi` stop and pause signals before each page and each entry.
 * Replies are turned into `DataItem`s inline, with recursion into replies that have children. News
 * and task entries are handed to `GetNewsDetails` and `GetTaskDetails`. A failing entry is logged
 * and skipped, a non-OK response ends paging, and whatever was collected is returned as an array.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using RestSharp;
using Talnelio.Common.EcmContentServerExporter.CustomOptionsWizard;
using Talnelio.Common.EcmContentServerExporter.Utilities;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmExporter.Interfaces;
using Talnelio.Common.ExecutionReport;
using System.Net.Http.Headers;
using System.Net.Http;
using Talnelio.Common.EcmContentServerExporter.ContentServerProperty;
using Talnelio.Common.Logging;

#endregion

namespace Talnelio.Common.EcmContentServerExporter;

public partial class ContentServerExporter : PauseAndResume, IEcmXmlStoreExporter, ISecurityExporter
{
    /// <summary>
    /// Collects the replies under `topicId` as items attached to the discussion folder `parent`.
    /// Replies that are containers with children are fetched by calling this method again with the
    /// reply's id, so nested replies end up in one flat list under the same folder.
    /// </summary>
    private IEnumerable<Item> GetReplyItems(Folder parent, string topicId, PropertyValuePair[] filters, bool useOrCondition, int numberOfItems)
    {
        var items = new List<Item>();
        var client = GetRestClient();
        int parentId;
        // Read outside any try block, so a missing or non-numeric id on the folder throws straight
        // to the caller before any request is made.
        parentId = int.Parse(parent.GetPropertyValue(ContentServerProperties.IdProperty).ToString());
        //Log

        Log.WriteLine(LogLevel.Debug, LogName, "Creating Reply of the Discussion '{0}': {1}", parent.Name, parentId);

        // The children listed are those of `topicId`, not of `parent`. On a recursive call this is
        // a reply's id, so the request lists that reply's sub-replies.
        var request = new RestRequest($"/api/v1/nodes/{topicId}/nodes");
        request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
        // The ticket captured here is the one current when the request is built.
        // `GetWithTokenRetry` is given `_tokenHelper` as well.
        request.AddHeader("OTCSTICKET", _tokenHelper.AuthenticatedToken);
        request.AddParameter("where_type", (int)ContentServerSubType.Reply);
        request.AddParameter("extra", "false");
        request.AddParameter("limit", PageLimit);
        request.AddParameter("fields", "data");
        // Both `fields` values are added so the response carries the entry array and the page
        // count that drives the loop below.
        request.AddParameter("fields", "page_total");
        request.AddParameter("id", topicId);
        var page = 1;
        // Starts at -1 so the do-while always fetches page 1. If that first call throws, `page`
        // becomes 2 and 2 <= -1 is false, so paging ends. With `page_total` 3, pages 1, 2 and 3
        // are fetched, then `page` 4 stops the loop.
        int? totalPages = -1;
        do
        {
            //Stop
            if (_psi.StopSignaled)
            {
                // Leaves paging at once and returns the items gathered so far.
                break;
            }
            //Pause
            if (_psi.PausedSignaled)
            {
                // `WaitOne` is called here so no request is sent while the pause signal is set.
                WaitOne();
            }
            // The same request object is reused for every page, so the page number is replaced
            // rather than added again.
            request.AddOrUpdateParameter("page", page);

            try
            {
                var response = client.GetWithTokenRetry(request, _tokenHelper, _apiRetryAttempts);
                if (response.StatusCode.Equals(HttpStatusCode.OK))
                {
                    var responseObject = SimpleJson.DeserializeObject<JsonObject>(response.Content);
                    // Re-read on every successful page, so the loop bound follows the latest page
                    // count the server reports.
                    totalPages = int.Parse(responseObject["page_total"].ToString());

                    foreach (JsonObject data in (JsonArray)responseObject["data"])
                    {
                        //Stop
                        if (_psi.StopSignaled)
                        {
                            // Only ends this page's entries. The outer loop then advances `page`
                            // and breaks on its own stop check if another page remains.
                            break;
                        }

                        //Pause
                        if (_psi.PausedSignaled)
                        {
                            WaitOne();
                        }

                        // Read before the inner try so the error messages below can name the
                        // reply.
                        var name = data["name"].ToString();
                        try
                        {
                            // A missing comment field becomes an empty string, so the content is
                            // never built from a null.
                            var comments = data["wnd_comments"] != null ? data["wnd_comments"].ToString() : string.Empty;
                            // Built from the raw name before it is made file-system safe. For
                            // example, a name "Re: plan" with comments "agreed" gives content "Re:
                            // plan agreed".
                            string content = name + " " + comments;

                            var id = int.Parse(data["id"].ToString());
                            // From here on the sanitised name is used for the item name and its
                            // title.
                            name = FileUtil.GetValidFileSystemName(name);
                            var itemType = int.Parse(data["type"].ToString());
                            var container = bool.Parse(data["container"].ToString());
                            var size = int.Parse(data["size"].ToString());
                            var parId = int.Parse(data["parent_id"].ToString());
                            // With no version in the entry, "0" is used, and it is parsed to an
                            // int for both the object URL and the download URL.
                            var version = data["wnd_version"] != null ? data["wnd_version"].ToString() : "0";
                            //Create the item
                            var newItem = new DataItem(parent, name, ExporterUtilities.GetObjectUrl(_url, id.ToString(),
                                    int.Parse(version), (ContentServerSubType)itemType, LiveLinkScope.None), ContentServerProperty.ContentServerPropertiesSets.CustomizedTopicPropertySet, id.ToString(), parId.ToString())
                            {
                                // The reply takes its permissions from its parent instead of
                                // having its own security exported.
                                InheritSecurity = true
                            };
                            //Attachments
                            ExporterUtilities.SetItemPropertyValue(newItem, ContentServerProperties.AttachmentsProperty, false);
                            //View properties
                            //View Regular properties
                            ExporterUtilities.SetItemPropertyValue(newItem, ContentServerProperties.IdProperty, id);
                            // Volume, dates, description and user fields are copied from the JSON
                            // entry by key.
                            ExporterUtilities.SetItemPropertyValueFromJsonObject(newItem, ContentServerProperty.ContentServerProperties.VolIdProperty, data, "volume_id");
                            ExporterUtilities.SetItemPropertyValue(newItem, ContentServerProperties.ItemTypeProperty, itemType);
                            ExporterUtilities.SetItemPropertyValue(newItem, ContentServerProperties.ItemTypeTextProperty,
                                ExporterUtilities.ConvertEnumToString((ContentServerSubType)itemType));

                            ExporterUtilities.SetItemPropertyValue(
                                newItem, ContentServerProperties.TitleProperty, name);
                            ExporterUtilities.SetItemPropertyValue(
                                newItem, ContentServerProperties.ContentProperty, ExporterUtilities.ConvertToHtmlString(content));
                            ExporterUtilities.SetItemPropertyValueFromJsonObject(
                                newItem, ContentServerProperties.CreatedProperty, data, "create_date");
                            ExporterUtilities.SetItemPropertyValueFromJsonObject(
                                newItem, ContentServerProperties.ModifiedProperty, data, "modify_date");
                            ExporterUtilities.SetItemPropertyValueFromJsonObject(
                                newItem, ContentServerProperties.DescriptionProperty, data, "description");
                            ExporterUtilities.SetItemPropertyValueFromJsonObject(
                                newItem, ContentServerProperties.OwnedByProperty, data, "wnd_owner");
                            ExporterUtilities.SetItemPropertyValueFromJsonObject(
                                newItem, ContentServerProperties.CreatedByProperty, data, "wnd_createdby");
                            ExporterUtilities.SetItemPropertyValueFromJsonObject(
                                newItem, ContentServerProperties.ModifiedByProperty, data, "wnd_modifiedby");
                            // This is the discussion's id, not `parId` from the JSON. Every reply,
                            // nested or not, therefore reports the discussion as its parent here.
                            ExporterUtilities.SetItemPropertyValue(
                                newItem, ContentServerProperties.ParentIdProperty, parentId);
                            ExporterUtilities.SetItemPropertyValue(
                                newItem, ContentServerProperties.ParentFolderNameProperty, parent.Name);
                            ExporterUtilities.SetItemPropertyValue(
                                newItem, ContentServerProperties.FolderPathProperty, parent.Path);

                            // Uses the same parsed version as the object URL above.
                            ExporterUtilities.SetItemPropertyValue(
                                newItem, ContentServerProperties.DownloadUrlProperty, ExporterUtilities.GetObjectDownloadUrl(_url, id, int.Parse(version)));

                            //Download the Audit Trail
                            if (_customOptions.ExportAuditTrail)
                            {
                                // Costs an extra lookup per reply, so it runs only when the audit
                                // trail option is on.
                                var docAuditTrail = GetObjectAuditTrail(newItem);
                                ExporterUtilities.SetItemPropertyValue(newItem, ContentServerProperties.AuditTrailProperty, docAuditTrail);
                            }
                            // Added before its sub-replies are fetched, so the list is in
                            // depth-first order: a reply, then all replies beneath it, then its
                            // next sibling.
                            items.Add(newItem);
                            if (container)
                            {
                                // The entry's `size` is treated as its child count, so a container
                                // with size 0 triggers no extra request.
                                if (size > 0)
                                {
                                    var subItems = GetReplyItems(parent, id.ToString(), filters, useOrCondition, size);
                                    items.AddRange(subItems);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Only this reply, and any sub-replies not yet fetched, are lost. The
                            // next entry on the page is still processed.
                            Log.WriteLine(LogLevel.Error, LogName, "Could not get Reply " + name + " of Discussion '" + parent.Name + "': " + topicId, ex);
                            _executionReport.AddEntry(ExecutionReportEntryType.Error, "Could not get Reply " + name + " of Discussion '" + parent.Name + "': " + topicId, ex);
                        }
                    }
                }
                else
                {
                    // A non-OK status is only logged, with the status text and body, and it stops
                    // paging with no execution report entry.
                    Log.WriteLine(LogLevel.Error, LogName, "Could not get Reply of Discussion '" + parent.Name + "': " + topicId + ", " + ExporterUtilities.ResponseStatusErrorCode(response.StatusCode) + ", " + response.ErrorMessage, new Exception(response.Content));
                    break;
                }
            }
            catch (Exception ex)
            {
                // A request or parse failure is logged and reported, then the loop moves to the
                // next page if the page count is already known. The discussion folder is not
                // marked as failed here.
                Log.WriteLine(LogLevel.Error, LogName, "Could not get Reply of Discussion '" + parent.Name + "': " + topicId, ex);
                _executionReport.AddEntry(ExecutionReportEntryType.Error, "Could not get Reply of Discussion '" + parent.Name + "': " + topicId, ex);
            }

            page++;
        } while (page <= totalPages);

        Log.WriteLine(LogLevel.Trace, LogName, "Created Reply of the Discussion '{0}': {1}", parent.Name, parentId);

        // The result is an array snapshot of the collected list.
        return items.ToArray();
    }
    //
    // Fetching the News Item
    //
    private IEnumerable<Item> GetNewsItems(Folder parent, PropertyValuePair[] filters, bool useOrCondition, int numberOfItems)
    {
        // Lists the News children of the channel's own id and hands each entry to
        // `GetNewsDetails`, which may return several items for one entry, or null.
        var items = new List<Item>();

        var client = GetRestClient();

        int parentId;
        parentId = int.Parse(parent.GetPropertyValue(ContentServerProperties.IdProperty).ToString());

        //Log

        Log.WriteLine(LogLevel.Debug, LogName, "Fetching News of the Channel '{0}': {1}", parent.Name, parentId);

        // Unlike replies, the children are listed under the parent folder's own id.
        var request = new RestRequest($"/api/v1/nodes/{parentId}/nodes");
        request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
        request.AddHeader("OTCSTICKET", _tokenHelper.AuthenticatedToken);
        request.AddParameter("where_type", (int)ContentServerSubType.News);
        request.AddParameter("extra", "false");
        request.AddParameter("limit", PageLimit);
        request.AddParameter("fields", "data");
        request.AddParameter("fields", "page_total");
        var page = 1;
        // The same paging bound as for replies: a failure on page 1 leaves -1 and ends the loop
        // after one attempt.
        int? totalPages = -1;
        do
        {
            //Stop
            if (_psi.StopSignaled)
            {
                break;
            }
            //Pause
            if (_psi.PausedSignaled)
            {
                WaitOne();
            }
            // Replaces the page number on the reused request so each pass asks for the next page.
            request.AddOrUpdateParameter("page", page);

            try
            {
                var response = client.GetWithTokenRetry(request, _tokenHelper, _apiRetryAttempts);
                if (response.StatusCode.Equals(HttpStatusCode.OK))
                {
                    var responseObject = SimpleJson.DeserializeObject<JsonObject>(response.Content);
                    // The count from the latest page sets how far paging goes.
                    totalPages = int.Parse(responseObject["page_total"].ToString());

                    foreach (JsonObject data in (JsonArray)responseObject["data"])
                    {
                        //Stop
                        if (_psi.StopSignaled)
                        {
                            break;
                        }

                        //Pause
                        if (_psi.PausedSignaled)
                        {
                            WaitOne();
                        }

                        // Read before the try so a failure can be reported with the news name.
                        var name = data["name"].ToString();
                        try
                        {
                            var id = int.Parse(data["id"].ToString());
                            // Everything beyond the id is fetched per entry by `GetNewsDetails`.
                            var newItems = GetNewsDetails(id, name, parent);
                            // A null result adds nothing and is not counted as an error.
                            if (newItems != null)
                            {
                                items.AddRange(newItems);
                            }
                        }
                        catch (Exception ex)
                        {
                            // One bad news entry is reported and skipped without ending the page.
                            Log.WriteLine(LogLevel.Error, LogName, "Could not get News " + name + " of Channel '" + parent.Name + "': " + parentId, ex);
                            _executionReport.AddEntry(ExecutionReportEntryType.Error, "Could not get News " + name + " of Channel '" + parent.Name + "': " + parentId, ex);
                        }
                    }
                }
                else
                {
                    // A non-OK status is only logged and ends paging, and the channel is not
                    // marked as failed.
                    Log.WriteLine(LogLevel.Error, LogName, "Could not get News of Channel '" + parent.Name + "': " + parentId + ", " + ExporterUtilities.ResponseStatusErrorCode(response.StatusCode) + ", " + response.ErrorMessage, new Exception(response.Content));
                    break;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, LogName, "Could not get News of Channel '" + parent.Name + "': " + parentId, ex);
                _executionReport.AddEntry(ExecutionReportEntryType.Error, "Could not get News of Channel '" + parent.Name + "': " + parentId, ex);
                // A request-level failure marks the channel as not fully exported. A later failing
                // page overwrites the stored message with its own.
                parent.IsSucessFullyExported = false;
                parent.ErrorMessage = ex.Message;
            }

            page++;
        } while (page <= totalPages);

        // Logged whether paging finished, stopped or broke on an error.
        Log.WriteLine(LogLevel.Trace, LogName, "Fetched News of the Channel '{0}': {1}", parent.Name, parentId);

        return items.ToArray();
    }
    //
    // Fetching the Task
    //
    private IEnumerable<Item> GetTaskListItems(Folder parent, PropertyValuePair[] filters, bool useOrCondition, int numberOfItems, PropertySet taskListPropertySet)
    {
        // Lists the Task children of the task list's id and builds one item per task through
        // `GetTaskDetails`, passing along the property set given by the caller.
        var items = new List<Item>();

        var client = GetRestClient();

        int parentId;
        parentId = int.Parse(parent.GetPropertyValue(ContentServerProperties.IdProperty).ToString());

        //Log

        Log.WriteLine(LogLevel.Debug, LogName, "Fetching Task of the TaskList '{0}': {1}", parent.Name, parentId);

        // Children are listed under the task list folder's own id.
        var request = new RestRequest($"/api/v1/nodes/{parentId}/nodes");
        request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
        request.AddHeader("OTCSTICKET", _tokenHelper.AuthenticatedToken);
        request.AddParameter("where_type", (int)ContentServerSubType.Task);
        request.AddParameter("extra", "false");
        request.AddParameter("limit", PageLimit);
        request.AddParameter("fields", "data");
        request.AddParameter("fields", "page_total");
        var page = 1;
        // A failed first page leaves -1, so only one attempt is made.
        int? totalPages = -1;
        do
        {
            //Stop
            if (_psi.StopSignaled)
            {
                break;
            }
            //Pause
            if (_psi.PausedSignaled)
            {
                WaitOne();
            }
            // Replaces the page number on the same request each pass.
            request.AddOrUpdateParameter("page", page);

            try
            {
                var response = client.GetWithTokenRetry(request, _tokenHelper, _apiRetryAttempts);
                if (response.StatusCode.Equals(HttpStatusCode.OK))
                {
                    var responseObject = SimpleJson.DeserializeObject<JsonObject>(response.Content);
                    // The page count from each successful response bounds the loop.
                    totalPages = int.Parse(responseObject["page_total"].ToString());

                    foreach (JsonObject data in (JsonArray)responseObject["data"])
                    {
                        //Stop
                        if (_psi.StopSignaled)
                        {
                            break;
                        }

                        //Pause
                        if (_psi.PausedSignaled)
                        {
                            WaitOne();
                        }

                        // Read before the try so errors can name the task.
                        var name = data["name"].ToString();
                        try
                        {
                            var id = int.Parse(data["id"].ToString());
                            // Each task is expanded into one item using `taskListPropertySet`. A
                            // null result is dropped silently.
                            var newItem = GetTaskDetails(id, name, parent, taskListPropertySet);
                            if (newItem != null)
                            {
                                items.Add(newItem);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failing task is reported and skipped, and the rest of the page
                            // continues.
                            Log.WriteLine(LogLevel.Error, LogName, "Could not get Task " + name + " of TaskList '" + parent.Name + "': " + parentId, ex);
                            _executionReport.AddEntry(ExecutionReportEntryType.Error, "Could not get Task " + name + " of TaskList '" + parent.Name + "': " + parentId, ex);
                        }
                    }
                }
                else
                {
                    // A non-OK status ends paging after logging, without marking the task list as
                    // failed.
                    Log.WriteLine(LogLevel.Error, LogName, "Could not get Task of TaskList '" + parent.Name + "': " + parentId + ", " + ExporterUtilities.ResponseStatusErrorCode(response.StatusCode) + ", " + response.ErrorMessage, new Exception(response.Content));
                    break;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, LogName, "Could not get Task of TaskList '" + parent.Name + "': " + parentId, ex);
                _executionReport.AddEntry(ExecutionReportEntryType.Error, "Could not get Task of TaskList '" + parent.Name + "': " + parentId, ex);
                // A request or parse failure marks the task list as not fully exported and keeps
                // the latest error message.
                parent.IsSucessFullyExported = false;
                parent.ErrorMessage = ex.Message;
            }

            page++;
        } while (page <= totalPages);

        Log.WriteLine(LogLevel.Trace, LogName, "Fetched Task of the TaskList '{0}': {1}", parent.Name, parentId);

        // Returns the tasks gathered, including a partial list if paging was stopped or broke
        // early.
        return items.ToArray();
    }
}
