/*
 * Lists the children of one Content Server folder through the REST nodes endpoint, page by page,
 * and turns each returned JSON node into a Document attached to that folder. The three private
 * methods follow the same pattern. Each builds one RestRequest for /api/v1/nodes/{id}/nodes that
 * carries the session ticket, then requests pages until page_total is reached, checking the shared
 * _psi pause and stop flags along the way. GetDocumentsAsLink handles link-like subtypes, GetForms
 * handles the one subtype the caller names, and GetDocuments hands each node to ExtractDocuments.
 * Item failures are logged and reported while paging goes on, and page failures also flag the
 * parent folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using RestSharp;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmExporter.Interfaces;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.EcmContentServerExporter.ContentServerProperty;
using Talnelio.Common.EcmContentServerExporter.Utilities;
using Talnelio.Common.Logging;

namespace Talnelio.Common.EcmContentServerExporter
{
    public partial class ContentServerExporter : PauseAndResume, IEcmXmlStoreExporter, ISecurityExporter
    {
        #region RetrieveItems

        /// <summary>
        /// Builds Documents for the alias, shortcut, saved-search and similar nodes of parent in
        /// one listing. Each created Document gets the Alias item type and the Alias URL form.
        /// documentType only feeds the log and report text here, and the array comes back sorted by
        /// Name.
        /// </summary>
        private IEnumerable<Item> GetDocumentsAsLink(ContentServerSubType documentType, Folder parent,
            PropertyValuePair[] filters, bool useOrCondition, int numberOfItems)
        {
            var result = new List<Item>();
            var restClient = GetRestClient();

            #region Set the request
            // The folder's node id is read from its IdProperty before any try block, so text that
            // int.Parse rejects throws straight to the caller.
            var folderId = int.Parse(parent.GetPropertyValue(ContentServerProperties.IdProperty).ToString());
            Log.WriteLine(LogLevel.Information, LogName, @"Extracting " + documentType.ConvertEnumToString() + @" of the folder '{0}': {1}", parent.Name, folderId);
            var request = new RestRequest("/api/v1/nodes/" + folderId + "/nodes");
            request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
            // The ticket is read once, when the request is built; GetWithTokenRetry later receives
            // _tokenHelper and the retry count for each page.
            request.AddHeader("OTCSTICKET", _tokenHelper.AuthenticatedToken);

            // where_type is added once per subtype, so the query carries that key six times and a
            // single listing covers all six subtypes.
            request.AddParameter("where_type", ((int)ContentServerSubType.Alias).ToString());
            request.AddParameter("where_type", ((int)ContentServerSubType.ShortCutEdoc).ToString());
            request.AddParameter("where_type", ((int)ContentServerSubType.ShortCutTaskToDo).ToString());
            request.AddParameter("where_type", ((int)ContentServerSubType.JobAssignmentOerequests).ToString());
            request.AddParameter("where_type", ((int)ContentServerSubType.SavedSearch).ToString());
            request.AddParameter("where_type", ((int)ContentServerSubType.VirtualChildren).ToString());


            // extra is "true" here, while the other two methods send "false".
            request.AddParameter("extra", "true");
            request.AddParameter("limit", PageLimit);
            // data and page_total are the only two keys read from each response below.
            request.AddParameter("fields", "data");
            request.AddParameter("fields", "page_total");
            #endregion

            #region Paginate through the resultset

            // pages starts at -1 so the do-while still runs once. Example: with page_total 3,
            // pages 1, 2 and 3 are requested, then 4 <= 3 ends the loop. If the first page throws
            // before page_total is read, pages stays -1 and the loop ends after that one attempt.
            var pageNumber = 1;
            int pages = -1;
            do
            {
                #region Pause & stop

                // A stop ends pagination at once, and the items gathered so far are still sorted
                // and returned.
                if (_psi.StopSignaled)
                {
                    break;
                }

                if (_psi.PausedSignaled)
                {
                    // After WaitOne returns, the request goes ahead without checking the stop flag
                    // again, so a stop raised during the pause is only seen at the next check.
                    WaitOne();
                }
                #endregion

                // The same request object is reused for every page; AddOrUpdateParameter replaces
                // the page value instead of adding a second one.
                request.AddOrUpdateParameter("page", pageNumber);
                // itemName is reset per page, so the page-level catch can only name an item
                // reached on the current page.
                string itemName = null;

                try
                {
                    var response = restClient.GetWithTokenRetry(request, _tokenHelper, _apiRetryAttempts);

                    // A non-OK status ends the whole listing, not just this page. It is only
                    // logged, so neither the execution report nor the parent's
                    // IsSucessFullyExported flag is touched, and the items already collected are
                    // returned.
                    if (!response.StatusCode.Equals(HttpStatusCode.OK))
                    {
                        Log.WriteLine(LogLevel.Error, LogName,
                            @"Could not get " + documentType.ConvertEnumToString() + " of folder '" + parent.Name + "': " +
                            folderId + ", " + ExporterUtilities.ResponseStatusErrorCode(response.StatusCode) + ", " + response.ErrorMessage,
                            new Exception(response.Content));

                        break;
                    }

                    var json = (JsonObject)SimpleJson.DeserializeObject(response.Content);
                    // page_total is re-read on every successful page, so the loop bound follows
                    // the latest server reply.
                    pages = int.Parse(json["page_total"].ToString());

                    // Each element of data is cast to JsonObject here, outside the per-item try,
                    // so a failed cast falls to the page-level catch.
                    foreach (JsonObject item in (List<object>)json["data"])
                    {
                        #region Pause & stop

                        if (_psi.StopSignaled)
                        {
                            // This break only leaves the item loop; pageNumber is still
                            // incremented, and if pages remain, the stop check at the top of the
                            // next pass ends pagination.
                            break;
                        }

                        if (_psi.PausedSignaled)
                        {
                            WaitOne();
                        }
                        #endregion

                        try
                        {
                            var nodeId = int.Parse(item["id"].ToString());
                            // The cleaned name is used for the object URL before the .ASPX suffix
                            // and the uniqueness check are applied to it.
                            itemName = FileUtil.GetValidFileSystemName(item["name"].ToString());
                            // container must parse as a bool; any other text throws, and this item
                            // is reported as failed.
                            var attachmentFlag = bool.Parse(item["container"].ToString());
                            var objectUrl = GetObjectUrl(nodeId, itemName);
                            // The name with .ASPX appended is checked against parent, with the
                            // execution report passed in, and the returned name becomes both the
                            // Document name and the name used for the custom property lookup.
                            itemName = ExporterUtilities.CheckDuplicateNameAndGetUnUsedName(parent, itemName + ".ASPX", _executionReport);
                            var volumeId = item["volume_id"].ToString();
                            // A null description becomes an empty string, because calling ToString
                            // on null would throw and drop the item.
                            var itemDescription = item["description"] != null ? item["description"].ToString() : @"";
                            var categories = new List<string>();
                            var extractedProperties = new Dictionary<Property, object>();
                            // The custom property lookup always uses the Alias subtype code,
                            // whatever subtype the node has; categories and extractedProperties
                            // are fresh for each item.
                            var propertySet = GetItemCustomPropertySetAndValues(nodeId, itemName, (int)ContentServerSubType.Alias, categories, extractedProperties, ContentServerProperties.CategoriesProperty);
                            // The view URL is built with the Alias report and Alias subtype for
                            // every node listed by this method.
                            var doc = new Document(parent, itemName, ExporterUtilities.GetObjectUrl(_url, nodeId.ToString(),
                                LiveReportPlus.Alias, ContentServerSubType.Alias, LiveLinkScope.None), propertySet, null, "1", string.Empty, false, false);

                            doc.SetItemPropertyValue(ContentServerProperties.AttachmentsProperty, attachmentFlag);
                            doc.SetItemPropertyValue(ContentServerProperties.ParentFolderNameProperty, parent.Name);
                            doc.SetItemPropertyValue(ContentServerProperties.IdProperty, nodeId);
                            doc.SetItemPropertyValue(ContentServerProperties.ItemTypeProperty, ((int)ContentServerSubType.Alias));
                            // FileSizeProperty gets a fixed 1024 here rather than a size taken
                            // from the JSON item.
                            doc.SetItemPropertyValue(ContentServerProperties.FileSizeProperty, 1024);
                            doc.SetItemPropertyValue(ContentServerProperties.VolIdProperty, volumeId);
                            doc.SetItemPropertyValue(ContentServerProperties.DescriptionProperty, itemDescription);
                            // Title keeps the cleaned server name, without the .ASPX suffix or any
                            // change made by the duplicate-name check.
                            doc.SetItemPropertyValue(ContentServerProperties.TitleProperty, FileUtil.GetValidFileSystemName(item["name"].ToString()));
                            doc.SetItemPropertyValueFromJsonObject(ContentServerProperties.CreatedProperty, item, "create_date");
                            doc.SetItemPropertyValueFromJsonObject(ContentServerProperties.ModifiedProperty, item, "modify_date");

                            if (_customOptions.ExportReservationRelatedMetaData)
                            {
                                // Reservation fields are read only when this option is on;
                                // reserved must then parse as a bool, or the item fails.
                                var reserveFlag = bool.Parse(item["reserved"].ToString());
                                doc.SetItemPropertyValue(ContentServerProperties.ReservedProperty, reserveFlag);
                                if (reserveFlag)
                                {
                                    // reserved_user_id is read only for reserved items and stored
                                    // as text; if it is null, ToString throws and the item is
                                    // reported as failed.
                                    var reservedByValue = item["reserved_user_id"].ToString();
                                    var reservedDateValue = item["reserved_date"] != null ? item["reserved_date"].ToString() : @"";
                                    doc.SetItemPropertyValue(ContentServerProperties.ReservedByProperty, reservedByValue);
                                    doc.SetItemPropertyValue(ContentServerProperties.ReservedDateProperty, reservedDateValue);
                                }
                            }

                            // DescriptionProperty, and VolIdProperty further down, are set a
                            // second time here from the raw JSON fields, after the explicit
                            // assignments above.
                            doc.SetItemPropertyValueFromJsonObject(ContentServerProperties.DescriptionProperty, item, "description");
                            doc.SetItemPropertyValueFromJsonObject(ContentServerProperties.OwnedByProperty, item, "wnd_owner");
                            doc.SetItemPropertyValueFromJsonObject(ContentServerProperties.CreatedByProperty, item, "wnd_createdby");
                            doc.SetItemPropertyValueFromJsonObject(ContentServerProperties.ModifiedByProperty, item, "wnd_modifiedby");
                            doc.SetItemPropertyValue(ContentServerProperties.ParentIdProperty, folderId);
                            doc.SetItemPropertyValue(ContentServerProperties.UrlProperty, objectUrl);
                            doc.SetItemPropertyValue(ContentServerProperties.DownloadUrlProperty, ExporterUtilities.GetObjectDownloadUrl(_url, nodeId, 0));
                            doc.SetItemPropertyValue(ContentServerProperties.FolderPathProperty, parent.Path);
                            doc.SetItemPropertyValue(ContentServerProperties.ItemTypeTextProperty, ExporterUtilities.ConvertEnumToString(ContentServerSubType.Alias));
                            doc.SetItemPropertyValueFromJsonObject(ContentServerProperties.VolIdProperty, item, "volume_id");

                            // Only when ExportAuditTrail is set is GetObjectAuditTrail called,
                            // with the populated doc, and its result is stored on that same doc.
                            if (_customOptions.ExportAuditTrail)
                            {
                                var auditTrailValue = GetObjectAuditTrail(doc);
                                doc.SetItemPropertyValue(ContentServerProperties.AuditTrailProperty, auditTrailValue);
                            }

                            // The doc joins result only when every step above succeeded; any
                            // exception leaves it out.
                            result.Add(doc);
                        }
                        catch (Exception ex)
                        {
                            // An item failure is logged and added to the execution report as
                            // Failed, but the parent keeps its exported status and the loop moves
                            // to the next item.
                            Log.WriteLine(LogLevel.Error, LogName,
                                @"Could not get " + documentType.ConvertEnumToString() + " " + itemName + @" of folder '" +
                                parent.Name + @"': " + folderId, ex);
                            _executionReport.AddEntry(ExecutionReportEntryType.Failed,
                                @"Could not get " + documentType.ConvertEnumToString() + " " + itemName + @" of folder '" +
                                parent.Name + @"': " + folderId, ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // itemName holds the last item reached on this page, or stays null if the
                    // request or parsing failed, in which case no name is inserted into the
                    // message.
                    if (!string.IsNullOrEmpty(itemName)) itemName = @" (" + itemName + @") ";
                    Log.WriteLine(LogLevel.Error, LogName,
                        @"Could not get " + documentType.ConvertEnumToString() + itemName + @"of folder '" +
                        parent.Name + @"': " + folderId, ex);
                    _executionReport.AddEntry(ExecutionReportEntryType.Failed,
                        @"Could not get " + documentType.ConvertEnumToString() + itemName + @"of folder '" +
                        parent.Name + @"': " + folderId, ex);
                    // A page-level failure marks the whole parent folder as not fully exported,
                    // while per-item failures above only reach the log and the report.
                    parent.IsSucessFullyExported = false;
                    parent.ErrorMessage = ex.Message;
                }

                // pageNumber advances even after a caught page failure, so once page_total is
                // known, one bad page does not stop the later pages.
                pageNumber++;
            } while (pageNumber <= pages);
            #endregion

            Log.WriteLine(LogLevel.Debug, LogName, @"Extracted " + documentType.ConvertEnumToString() + @" of the folder '{0}': {1}", parent.Name, folderId);
            // Sorting by Name and turning the result into an array gives callers an order that
            // does not depend on server paging.
            return result.OrderBy(i => i.Name).ToArray();
        }

        /// <summary>
        /// Builds Documents for nodes of the single subtype documentType. Unlike
        /// GetDocumentsAsLink, each node's own type is read from its JSON and used for the URL, the
        /// item type and the property lookup. The list is returned in server order, without
        /// sorting.
        /// </summary>
        private IEnumerable<Item> GetForms(ContentServerSubType documentType, Folder parent,
           PropertyValuePair[] filters, bool useOrCondition, int numberOfItems)
        {
            var result = new List<Item>();
            var restClient = GetRestClient();

            #region Set the request

            var folderId = int.Parse(parent.GetPropertyValue(ContentServerProperties.IdProperty).ToString());
            Log.WriteLine(LogLevel.Information, LogName, @"Extracting " + documentType.ConvertEnumToString() +
                                                    @" of the folder '{0}': {1}", parent.Name, folderId);
            var request = new RestRequest("/api/v1/nodes/" + folderId + "/nodes");
            request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
            request.AddHeader("OTCSTICKET", _tokenHelper.AuthenticatedToken);

            // Only the caller's subtype is requested, with extra set to "false".
            request.AddParameter("where_type", ((int)documentType).ToString());
            request.AddParameter("extra", "false");
            request.AddParameter("limit", PageLimit);
            request.AddParameter("fields", "data");
            request.AddParameter("fields", "page_total");
            #endregion

            #region Paginate through the resultset

            var pageNumber = 1;
            int pages = -1;
            do
            {
                #region Pause & stop

                if (_psi.StopSignaled)
                {
                    break;
                }


                if (_psi.PausedSignaled)
                {
                    WaitOne();
                }

                #endregion

                request.AddOrUpdateParameter("page", pageNumber);
                string itemName = null;

                try
                {
                    var response = restClient.GetWithTokenRetry(request, _tokenHelper, _apiRetryAttempts);

                    if (!response.StatusCode.Equals(HttpStatusCode.OK))
                    {
                        Log.WriteLine(LogLevel.Error, LogName,
                            @"Could not get " + documentType.ConvertEnumToString() + " " + @"of folder '" +
                            parent.Name + @"': " + folderId + ", " + ExporterUtilities.ResponseStatusErrorCode(response.StatusCode) + ", " +
                            response.ErrorMessage, new Exception(response.Content));

                        break;
                    }

                    var json = (JsonObject)SimpleJson.DeserializeObject(response.Content);
                    pages = int.Parse(json["page_total"].ToString());

                    foreach (JsonObject item in (List<object>)json["data"])
                    {
                        #region Pause & stop

                        if (_psi.StopSignaled)
                        {
                            break;
                        }

                        if (_psi.PausedSignaled)
                        {
                            WaitOne();
                        }

                        #endregion

                        // This line sits outside the per-item try block, so a failure while
                        // reading the name goes to the page-level catch. The raw name gets .pdf
                        // appended, and formName is its cleaned form, used as the title.
                        itemName = item["name"] + ".pdf";
                        var formName = FileUtil.GetValidFileSystemName(itemName);

                        try
                        {
                            var nodeId = int.Parse(item["id"].ToString());
                            // The type is parsed from each node and cast to ContentServerSubType;
                            // the cast does not check that the value is a defined member.
                            var nodeType = int.Parse(item["type"].ToString());


                            var categories = new List<string>();
                            var extractedProperties = new Dictionary<Property, object>();
                            // The raw name with .pdf, not the cleaned formName, is passed to the
                            // custom property lookup.
                            var propertySet = GetItemCustomPropertySetAndValues(nodeId, itemName, nodeType, categories, extractedProperties, ContentServerProperties.CategoriesProperty);
                            var doc = new Document(parent,  FileUtil.GetValidFileSystemName(itemName), ExporterUtilities.GetObjectUrl(_url, nodeId.ToString(),
                                LiveReportPlus.Alias, (ContentServerSubType)nodeType, LiveLinkScope.None), propertySet, null, "1", string.Empty, false, false);

                            // The id property is copied from the JSON field rather than from the
                            // parsed nodeId.
                            doc.SetItemPropertyValueFromJsonObject(ContentServerProperties.IdProperty, item, "id");
                            doc.SetItemPropertyValue(ContentServerProperties.TitleProperty, formName);
                            doc.SetItemPropertyValue(ContentServerProperties.ItemTypeProperty, nodeType);
                            doc.SetItemPropertyValue(ContentServerProperties.ItemTypeTextProperty, ExporterUtilities.ConvertEnumToString((ContentServerSubType)nodeType));
                            doc.SetItemPropertyValueFromJsonObject(ContentServerProperties.CreatedProperty, item, "create_date");
                            doc.SetItemPropertyValueFromJsonObject(ContentServerProperties.CreatedByProperty, item, "wnd_createdby");
                            doc.SetItemPropertyValueFromJsonObject(ContentServerProperties.DescriptionProperty, item, "description");
                            doc.SetItemPropertyValueFromJsonObject(ContentServerProperties.ModifiedProperty, item, "modify_date");
                            doc.SetItemPropertyValueFromJsonObject(ContentServerProperties.OwnedByProperty, item, "wnd_owner");
                            doc.SetItemPropertyValueFromJsonObject(ContentServerProperties.ModifiedByProperty, item, "wnd_modifiedby");
                            doc.SetItemPropertyValue(ContentServerProperties.ParentIdProperty, folderId);
                            doc.SetItemPropertyValue(ContentServerProperties.ParentFolderNameProperty, parent.Name);
                            doc.SetItemPropertyValue(ContentServerProperties.FolderPathProperty, parent.Path);
                            doc.SetItemPropertyValueFromJsonObject(ContentServerProperties.VolIdProperty, item, "volume_id");
                            if (_customOptions.ExportAuditTrail)
                            {
                                var auditTrailValue = GetObjectAuditTrail(doc);
                                doc.SetItemPropertyValue(ContentServerProperties.AuditTrailProperty, auditTrailValue);
                            }
                            
                            result.Add(doc);
                        }
                        catch (Exception ex)
                        {
                            // The item failure text says Form whatever documentType is, and like
                            // the other item catches it leaves the parent's status alone.
                            Log.WriteLine(LogLevel.Error, LogName,
                                @"Could not get Form " + itemName + @" of '" + parent.Name + @"': " + folderId, ex);
                            _executionReport.AddEntry(ExecutionReportEntryType.Failed,
                                @"Could not get Form " + itemName + @" of '" + parent.Name + @"': " + folderId, ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // itemName names the last form reached on this page, or stays null when the
                    // page itself failed. Like the other two methods, this marks the parent folder
                    // as failed.
                    if (!string.IsNullOrEmpty(itemName)) itemName = @" (" + itemName + @") ";
                    Log.WriteLine(LogLevel.Error, LogName,
                        @"Could not get " + documentType.ConvertEnumToString() + itemName + @"of folder '" +
                        parent.Name + @"': " + folderId, ex);
                    _executionReport.AddEntry(ExecutionReportEntryType.Failed,
                        @"Could not get " + documentType.ConvertEnumToString() + itemName + @"of folder '" +
                        parent.Name + @"': " + folderId, ex);
                    parent.IsSucessFullyExported = false;
                    parent.ErrorMessage = ex.Message;
                }

                pageNumber++;
            } while (pageNumber <= pages);
            #endregion

            Log.WriteLine(LogLevel.Debug, LogName,
                @"Extracted " + documentType.ConvertEnumToString() + @" of the folder '{0}': {1}", parent.Name, folderId);
            // The list is returned as built, in the order the server paged it.
            return result;
        }

        /// <summary>
        /// Lists nodes of subtype documentType and delegates building each one to ExtractDocuments.
        /// That method receives filters, useOrCondition, the shared result list and folderId. The
        /// collected items are returned sorted by Name.
        /// </summary>
        private IEnumerable<Item> GetDocuments(ContentServerSubType documentType, Folder parent,
            PropertyValuePair[] filters, bool useOrCondition, int numberOfItems)
        {
            var result = new List<Item>();
            var restClient = GetRestClient();

            #region Set the request

            var folderId = int.Parse(parent.GetPropertyValue(ContentServerProperties.IdProperty).ToString());
            Log.WriteLine(LogLevel.Information, LogName, @"Extracting " + documentType.ConvertEnumToString() +
                                                    @" of the folder '{0}': {1}", parent.Name, folderId);
            var request = new RestRequest("/api/v1/nodes/" + folderId + "/nodes");
            request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
            request.AddHeader("OTCSTICKET", _tokenHelper.AuthenticatedToken);

            request.AddParameter("where_type", ((int)documentType).ToString());
            // The query matches GetForms: one where_type, extra set to "false", the page size and
            // the two fields.
            request.AddParameter("extra", "false");
            request.AddParameter("limit", PageLimit);
            request.AddParameter("fields", "data");
            request.AddParameter("fields", "page_total");
            #endregion

            #region Paginate through the resultset

            var pageNumber = 1;
            int pages = -1;
            do
            {
                #region Pause & stop

                if (_psi.StopSignaled)
                {
                    break;
                }


                if (_psi.PausedSignaled)
                {
                    WaitOne();
                }

                #endregion

                request.AddOrUpdateParameter("page", pageNumber);
                string itemName = null;

                try
                {
                    var response = restClient.GetWithTokenRetry(request, _tokenHelper, _apiRetryAttempts);

                    // As in GetDocumentsAsLink, a non-OK reply ends all paging and is only logged.
                    if (!response.StatusCode.Equals(HttpStatusCode.OK))
                    {
                        Log.WriteLine(LogLevel.Error, LogName,
                            @"Could not get " + documentType.ConvertEnumToString() + " " + @"of folder '" +
                            parent.Name + @"': " + folderId + ", " + ExporterUtilities.ResponseStatusErrorCode(response.StatusCode) + ", " +
                            response.ErrorMessage, new Exception(response.Content));

                        break;
                    }

                    var json = (JsonObject)SimpleJson.DeserializeObject(response.Content);
                    pages = int.Parse(json["page_total"].ToString());

                    // This loop has no pause or stop check of its own; the per-page check above
                    // still applies.
                    foreach (JsonObject item in (List<object>)json["data"])
                    {
                        // ExtractDocuments adds to result and sets itemName through ref, so the
                        // catch below can name the last item reached. A true return ends this
                        // page's item loop, and paging then goes on unless a stop is signaled.
                        if (ExtractDocuments(documentType, parent, filters, useOrCondition, item, result, folderId, ref itemName))
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions that escape ExtractDocuments land here; they mark the parent as
                    // failed, and paging continues.
                    if (!string.IsNullOrEmpty(itemName)) itemName = @" (" + itemName + @") ";
                    Log.WriteLine(LogLevel.Error, LogName,
                        @"Could not get " + documentType.ConvertEnumToString() + itemName + @"of folder '" +
                        parent.Name + @"': " + folderId, ex);
                    _executionReport.AddEntry(ExecutionReportEntryType.Failed,
                        @"Could not get " + documentType.ConvertEnumToString() + itemName + @"of folder '" +
                        parent.Name + @"': " + folderId, ex);
                    parent.IsSucessFullyExported = false;
                    parent.ErrorMessage = ex.Message;
                }

                pageNumber++;
            } while (pageNumber <= pages);
            #endregion

            Log.WriteLine(LogLevel.Debug, LogName,
                @"Extracted " + documentType.ConvertEnumToString() + @" of the folder '{0}': {1}", parent.Name, folderId);
            return result.OrderBy(i => i.Name).ToArray();
        }
        #endregion
    }
}
