/*
 * Lists the child nodes of a Content Server folder through its REST API, one page at a time, and
 * turns them into exporter items. GetItemToExportAspxOrDataItem pages the v1 nodes endpoint for
 * one subtype. It builds a Document with an .ASPX name or a DataItem per node, then fills its
 * properties from the node JSON, category attributes and, if enabled, an audit trail.
 * GetEmailItems pages the v2 endpoint and hands each result to ExtractEmail. ExtractDocuments
 * handles one document object, giving its name an extension and adding the versions
 * GetDocumentVersions returns. Each method checks the stop and pause signals in _psi, and logs
 * caught exceptions and adds them to the execution report instead of rethrowing.
 */
using HtmlAgilityPack;
using PuppeteerSharp;
using PuppeteerSharp.Media;
using RestSharp;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Talnelio.Common.ExecutionReport;
using System.Net;
using RestSharp.Authenticators;
using System.Windows.Forms;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmExporter.Interfaces;
using Talnelio.Common.EcmContentServerExporter.CustomOptionsWizard;
using Talnelio.Common.EcmContentServerExporter.ContentServerProperty;
using ContentServerProperties = Talnelio.Common.EcmContentServerExporter.ContentServerProperty.ContentServerProperties;
using Talnelio.Common.EcmContentServerExporter.Utilities;
using Talnelio.Common.Logging;

namespace Talnelio.Common.EcmContentServerExporter
{
    public partial class ContentServerExporter : PauseAndResume, IEcmXmlStoreExporter, ISecurityExporter {

        /// <summary>
        /// Builds items for every node of the given subtype directly under parent and returns them
        /// ordered by name. The do/while always sends at least one request, and each response
        /// updates pageTotal. With pageTotal 3, pages 1, 2 and 3 are fetched and the loop ends when
        /// pageNumber reaches 4.
        /// </summary>
        private IEnumerable<Item> GetItemToExportAspxOrDataItem(ContentServerSubType docContentServerSubType, Folder parent, PropertyValuePair[] filters, bool useOrCondition, int numberOfItems) {
            var items = new List<Item>();
            var client = GetRestClient();
            // The folder id is parsed outside any try, so a missing or non-numeric id throws to
            // the caller before any request is made.
            var parentId = int.Parse(parent.GetPropertyValue(ContentServerProperties.IdProperty).ToString());
            Log.WriteLine(LogLevel.Verbose, LogName,
                "Creating " + ExporterUtilities.ConvertEnumToString(docContentServerSubType) +
                " of the folder '{0}': {1}", parent.Name, parentId);
            var request = new RestRequest("/api/v1/nodes/" + parentId + "/nodes");
            request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
            request.AddHeader("OTCSTICKET", _tokenHelper.AuthenticatedToken);
            request.AddParameter("where_type", ((int)docContentServerSubType).ToString());
            request.AddParameter("limit", PageLimit);
            // Two separate "fields" parameters ask for both the node data and the page_total value
            // in one response.
            request.AddParameter("fields", "data");
            request.AddParameter("fields", "page_total");
            var pageNumber = 1;
            // If the first page fails before page_total is read, the loop condition 2 <= -1 is
            // false, so paging stops after that one attempt.
            var pageTotal = -1;
            do
            {
                // A stop ends paging early, and the items gathered so far are still sorted and
                // returned.
                if (_psi.StopSignaled)
                {
                    break;
                }
                if (_psi.PausedSignaled)
                {
                    WaitOne();
                }

                // The same request object is reused for every page, so the page number is replaced
                // rather than added again.
                request.AddOrUpdateParameter("page", pageNumber);
                try {
                    var response = client.GetWithTokenRetry(request, _tokenHelper, _apiRetryAttempts); 
                    // A non-OK status only logs and ends paging; unlike the exception path below,
                    // it does not mark the parent as failed or add a report entry.
                    if (!response.StatusCode.Equals(HttpStatusCode.OK)) {
                        Log.WriteLine(LogLevel.Error, LogName,
                            "Could not get " + ExporterUtilities.ConvertEnumToString(docContentServerSubType) +
                            " of folder '" + parent.Name + "': " + parentId + ", " +
                            ExporterUtilities.ResponseStatusErrorCode(response.StatusCode) + ", " + response.ErrorMessage,
                            new Exception(response.Content)
                        );
                        break;
                    }
                    var json = SimpleJson.DeserializeObject<JsonObject>(response.Content);
                    // page_total is re-read on every page, so the loop bound follows the latest
                    // response.
                    pageTotal = int.Parse(json["page_total"].ToString());
                    var nodes = (JsonArray)json["data"];
                    foreach (JsonObject node in nodes) {
                        // This break leaves only the node loop. The outer loop then increments the
                        // page and checks the stop signal again at its top before sending another
                        // request.
                        if (_psi.StopSignaled) {
                            break;
                        }
                        if (_psi.PausedSignaled) {
                            WaitOne();
                        }
                        // The name is read before the inner try so the error messages in its catch
                        // can include it.
                        var name = node["name"].ToString();
                        try {
                            var nodeId = int.Parse(node["id"].ToString());
                            var isContainer = bool.Parse(node["container"].ToString());
                            // An empty size_formatted counts as 0. Any other value must parse as
                            // an int, or the node is skipped through the inner catch.
                            var size = string.IsNullOrEmpty(node["size_formatted"].ToString()) ? 0 : int.Parse(node["size_formatted"].ToString());
                            var type = int.Parse(node["type"].ToString());
                            var categories = new List<string>();
                            var attributeProperties = new Dictionary<Common.EcmExporter.Property, object>();
                            // The empty categories list and attribute dictionary are passed in
                            // here and read back at the category step below. The lookup gets the
                            // raw name, before it is made file-system safe.
                            var itemPropertySet = GetItemCustomPropertySetAndValues(nodeId, name, type, categories, attributeProperties,
                                ContentServerProperties.CategoriesProperty);
                            name = FileUtil.GetValidFileSystemName(name);

                            Item item;
                            // A Generation node becomes a Document when ExportGenerationAsFiles is
                            // set. An Alias or URL node becomes a Document when
                            // ExportLinksAndAliasesAsFiles is set. Every other case yields a
                            // DataItem that inherits security. For example, an alias named
                            // "Report" with the option on becomes "Report.ASPX", adjusted if that
                            // name is already used in parent.
                            if ((_customOptions.ExportGenerationAsFiles && docContentServerSubType == ContentServerSubType.Generation) ||
                                ((_customOptions.ExportLinksAndAliasesAsFiles && (docContentServerSubType == ContentServerSubType.Alias || docContentServerSubType == ContentServerSubType.URL))))
                            {
                                name = ExporterUtilities.CheckDuplicateNameAndGetUnUsedName(parent, name + ".ASPX", _executionReport);
                                item = new Document(parent, name,
                                    ExporterUtilities.GetObjectUrl(_url, nodeId.ToString(), LiveReportPlus.Alias, (ContentServerSubType)type, LiveLinkScope.None),
                                    itemPropertySet,
                                    null, "1", string.Empty, false, false
                                    );
                            } else {
                                item = new DataItem(parent, name,
                                    ExporterUtilities.GetObjectUrl(_url, nodeId.ToString(), 0, (ContentServerSubType)type, LiveLinkScope.None),
                                    itemPropertySet,
                                    nodeId.ToString(), parentId.ToString()
                                );
                                item.InheritSecurity = true;
                            }

                            // Attachments is true only for a container node whose parsed size is
                            // above zero; every other node gets false.
                            if (isContainer && size > 0)
                                ExporterUtilities.SetItemPropertyValue(item, ContentServerProperties.AttachmentsProperty, true);
                            else
                                ExporterUtilities.SetItemPropertyValue(item, ContentServerProperties.AttachmentsProperty, false);

                            ExporterUtilities.SetItemPropertyValue(item, ContentServerProperties.ParentFolderNameProperty, parent.Name);
                            ExporterUtilities.SetItemPropertyValue(item, ContentServerProperties.IdProperty, nodeId);
                            ExporterUtilities.SetItemPropertyValue(item, ContentServerProperties.ItemTypeProperty, type);
                            // FileSize is set to 1024 for every item, independent of the size
                            // parsed above.
                            ExporterUtilities.SetItemPropertyValue(item, ContentServerProperties.FileSizeProperty, 1024);
                            // Title is built from the node name again, so it carries neither the
                            // .ASPX suffix nor any duplicate-name adjustment applied to the item
                            // name.
                            ExporterUtilities.SetItemPropertyValue(item, ContentServerProperties.TitleProperty, FileUtil.GetValidFileSystemName(node["name"].ToString()));
                            ExporterUtilities.SetItemPropertyValueFromJsonObject(item, ContentServerProperties.CreatedProperty, node, "create_date");
                            ExporterUtilities.SetItemPropertyValueFromJsonObject(item, ContentServerProperties.ModifiedProperty, node, "modify_date");
                            ExporterUtilities.SetItemPropertyValueFromJsonObject(item, ContentServerProperties.DescriptionProperty, node, "description");
                            ExporterUtilities.SetItemPropertyValueFromJsonObject(item, ContentServerProperties.OwnedByProperty, node, "wnd_owner");
                            ExporterUtilities.SetItemPropertyValueFromJsonObject(item, ContentServerProperties.CreatedByProperty, node, "wnd_createdby");
                            ExporterUtilities.SetItemPropertyValueFromJsonObject(item, ContentServerProperties.ModifiedByProperty, node, "wnd_modifiedby");
                            ExporterUtilities.SetItemPropertyValue(item, ContentServerProperties.ParentIdProperty, parentId);

                            var url = string.Empty;
                            // For a Generation, the version number is the text between "&version="
                            // and "&nexturl=" in the URL of the Categories child of the Properties
                            // action. A URL containing "&version=3&nexturl=" gives 3. A missing
                            // action or marker throws, and the whole node is skipped through the
                            // inner catch.
                            if(type == (int)ContentServerSubType.Generation)
                            {
                                var origId = node["original_id"].ToString();
                                var verNum = int.Parse(((JsonObject)((JsonArray)((JsonObject)((JsonArray)node["actions"])
                                    .First(d => ((JsonObject)d)["name"].ToString() == "Properties"))["children"])
                                    .First(d => ((JsonObject)d)["name"].ToString() == "Categories"))["url"].ToString().Split(new string[] { "&version=" }, StringSplitOptions.None)[1].Split(new string[] { "&nexturl=" }, StringSplitOptions.None)[0]);
                                url = ExporterUtilities.GetObjectUrl(_url, origId, verNum, ContentServerSubType.Document, LiveLinkScope.None);
                            } else
                            {
                                // For other types, a failure here only logs a warning and the item
                                // is still exported. url keeps whatever was assigned before the
                                // throw, which starts as empty.
                                try
                                {
                                    var origId = int.Parse(node["original_id"].ToString());
                                    var cellMetadata = (JsonObject)((JsonObject)node["cell_metadata"])["data"];
                                    // The display name from cell_metadata.data, or an empty string
                                    // if it has none, is passed with original_id to build the Url
                                    // value.
                                    url = cellMetadata.Keys.Contains("name") ? cellMetadata["name"]?.ToString() : "";
                                    url = GetObjectUrl(origId, url);
                                } catch (Exception ex) {
                                    Log.WriteLine(LogLevel.Warning, LogName, "Unable to create Url property. Item Name: '" + name + "'", ex);
                                }
                            }
                            ExporterUtilities.SetItemPropertyValue(item, ContentServerProperties.UrlProperty, url);
                            // The download URL uses the node's own id, not original_id.
                            ExporterUtilities.SetItemPropertyValue(item, ContentServerProperties.DownloadUrlProperty, ExporterUtilities.GetObjectDownloadUrl(_url, nodeId, 0));
                            ExporterUtilities.SetItemPropertyValue(item, ContentServerProperties.FolderPathProperty, parent.Path);
                            ExporterUtilities.SetItemPropertyValue(item, ContentServerProperties.ItemTypeTextProperty, ExporterUtilities.ConvertEnumToString((ContentServerSubType)type));
                            ExporterUtilities.SetItemPropertyValueFromJsonObject(item, ContentServerProperties.VolIdProperty, node, "volume_id");

                            if (_customOptions.ExportAuditTrail)
                            {
                                // The audit trail is fetched per item after the other properties
                                // are set, so it adds one more server round trip for each exported
                                // node.
                                var auditTrail = GetObjectAuditTrail(item);
                                ExporterUtilities.SetItemPropertyValue(item, ContentServerProperties.AuditTrailProperty, auditTrail);
                            }

                            // Category values are copied only when the option is on, the property
                            // set is registered in _categoryPropertySets, and it differs from the
                            // base set for this type. Categories ["A", "B"] give a Category value
                            // of "A:B".
                            var hasCategories = _categoryPropertySets.ContainsKey(itemPropertySet.Id);
                            var basePropertySet = ExporterUtilities.GetItemBasePropertySet(type);
                            var hasOwnPropertySet = (itemPropertySet.Id != basePropertySet.Id);
                            if (_customOptions.ExportCategoriesAndAttributes && hasCategories && hasOwnPropertySet) {
                                ExporterUtilities.SetItemPropertyValue(item, ContentServerProperties.CategoryProperty, String.Join(":", categories));
                                ExporterUtilities.SetItemPropertyValue(item, ContentServerProperties.CategoriesProperty, categories.ToArray());
                                foreach (var attribute in attributeProperties) {
                                    ExporterUtilities.SetItemPropertyValue(item, attribute.Key, attribute.Value);
                                }
                            }

                            items.Add(item);
                        } catch(Exception ex) {
                            // A failure on one node skips only that node; the parent is not marked
                            // as failed and the remaining nodes are still processed.
                            Log.WriteLine(LogLevel.Error, LogName,
                                "Could not get " + ExporterUtilities.ConvertEnumToString(docContentServerSubType) +" "+ name +
                                " of folder '" + parent.Name + "': " + parentId, ex);
                            _executionReport.AddEntry(ExecutionReportEntryType.Error, "Could not get " + ExporterUtilities.ConvertEnumToString(docContentServerSubType) + " " + name +
                                " of folder '" + parent.Name + "': " + parentId, ex);
                        }
                    }
                } catch (Exception ex) {
                    Log.WriteLine(LogLevel.Error, LogName,
                        "Could not get " + ExporterUtilities.ConvertEnumToString(docContentServerSubType) +
                        " of folder '" + parent.Name + "': " + parentId, ex);
                    _executionReport.AddEntry(ExecutionReportEntryType.Error, "Could not get " + ExporterUtilities.ConvertEnumToString(docContentServerSubType) + " of folder '" + parent.Name + "': " + parentId, ex);
                    // A failure on a whole page marks the parent as not exported. Paging still
                    // continues if the last known page_total allows another page.
                    parent.IsSucessFullyExported = false;
                    parent.ErrorMessage = ex.Message;
                }
                pageNumber++;
            } while (pageNumber <= pageTotal);
            Log.WriteLine(LogLevel.Info, LogName,
               "Created " + ExporterUtilities.ConvertEnumToString(docContentServerSubType) +
              " of the folder '{0}': {1}", parent.Name, parentId);
            // Sorting happens only here, after all pages, so the order returned does not depend on
            // the server's paging order.
            return items.OrderBy(i => i.Name).ToArray();
        }
        
        /// <summary>
        /// Collects the email nodes of the given subtype from the v2 endpoint, asking for email
        /// properties, general properties and page_total. Items are returned in the order
        /// ExtractEmail added them, without sorting.
        /// </summary>
        private IEnumerable<Item> GetEmailItems(ContentServerSubType docContentServerSubType, Folder parent, PropertyValuePair[] filters, bool useOrCondition, int numberOfItems) {
            var items = new List<Item>();
            var client = GetRestClient();
            var parentId = int.Parse(parent.GetPropertyValue(ContentServerProperties.IdProperty).ToString());
            Log.WriteLine(LogLevel.Verbose, LogName, "Extracting " + ExporterUtilities.ConvertEnumToString(docContentServerSubType) + " of the folder '{0}': {1}", parent.Name, parentId);
            var request = new RestRequest("/api/v2/nodes/" + parentId + "/nodes");
            request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
            request.AddHeader("OTCSTICKET", _tokenHelper.AuthenticatedToken);
            request.AddParameter("where_type", ((int)docContentServerSubType).ToString());
            request.AddParameter("limit", PageLimit);
            request.AddParameter("fields", "emailproperties");
            request.AddParameter("fields", "properties");
            request.AddParameter("fields", "page_total");
            var pageNumber = 1;
            var pageTotal = -1;
            do
            {
                if (_psi.StopSignaled)
                {
                    break;
                }
                if (_psi.PausedSignaled)
                {
                    WaitOne();
                }

                // As in the v1 method, one request object is reused and only its page parameter
                // changes between iterations.
                request.AddOrUpdateParameter("page", pageNumber);
                try {
                    var response = client.GetWithTokenRetry(request, _tokenHelper, _apiRetryAttempts); 
                    // A non-OK status ends paging and only logs; the parent keeps its export
                    // state.
                    if (!response.StatusCode.Equals(HttpStatusCode.OK)) {
                        Log.WriteLine(LogLevel.Error, LogName, "Could not get " + ExporterUtilities.ConvertEnumToString(docContentServerSubType) + " of folder '" + parent.Name + "': " + parentId + " using REST API V2, " + ExporterUtilities.ResponseStatusErrorCode(response.StatusCode) + ", " + response.ErrorMessage, new Exception(response.Content));
                        break;
                    }
                    var json = SimpleJson.DeserializeObject<JsonObject>(response.Content);
                    try {
                        // In v2, page_total sits under collection.paging. A parse failure is
                        // swallowed and leaves pageTotal at its previous value, so on the first
                        // page it stays -1 and paging ends after that page.
                        pageTotal = int.Parse(((JsonObject)((JsonObject)json["collection"])["paging"])["page_total"].ToString());
                    } catch (Exception) {}
                    var results = (JsonArray)json["results"];
                    foreach (JsonObject node in results) {
                        // ExtractEmail appends to the shared items list and returns true when a
                        // stop was signaled. The break leaves only this page's results, and the
                        // outer loop checks the stop signal again before the next request.
                        var stopSignaled = ExtractEmail(docContentServerSubType, parent, node, parentId, items);
                        if (stopSignaled) { break; }
                    }
                } catch (Exception ex) {
                    Log.WriteLine(LogLevel.Error, LogName, "Could not get " + ExporterUtilities.ConvertEnumToString(docContentServerSubType) + " of folder '" + parent.Name + "': " + parentId + " using REST API V2", ex);
                    _executionReport.AddEntry(ExecutionReportEntryType.Error, "Could not get " + ExporterUtilities.ConvertEnumToString(docContentServerSubType) + " of folder '" + parent.Name + "': " + parentId + " using REST API V2", ex);
                    // A page-level exception marks the parent folder as failed but does not stop
                    // the paging loop.
                    parent.IsSucessFullyExported = false;
                    parent.ErrorMessage = ex.Message;
                }
                pageNumber++;
            } while (pageNumber <= pageTotal);
            Log.WriteLine(LogLevel.Info, LogName,
               "Extracted " + ExporterUtilities.ConvertEnumToString(docContentServerSubType) +
              " of the folder '{0}': {1}", parent.Name, parentId);
            return items.ToArray();
        }

        /// <summary>
        /// Adds all versions of one document object to items. It returns true only when a stop is
        /// signaled before any work starts; failures are logged and still return false. name is
        /// passed by ref and set early, so the caller sees the cleaned name even if a later step
        /// throws.
        /// </summary>
        private bool ExtractDocuments(ContentServerSubType documentType, Folder parent, PropertyValuePair[] filters, bool useOrCondition, JsonObject documentObject, List<Item> items, int parentId, ref string name)
        {
            if (_psi.StopSignaled)
            {
                return true;
            }
            if (_psi.PausedSignaled)
            {
                WaitOne();
            }
            try
            {
                var id = int.Parse(documentObject["id"].ToString());
                name = FileUtil.GetValidFileSystemName(documentObject["name"].ToString());
                // A name without an extension gets one from the MIME type. If that lookup throws or
                // the MIME type is unknown, ".msg" is used only when the parent's item type is 751;
                // otherwise no extension is added.
                if (string.IsNullOrEmpty(Path.GetExtension(name)))
                {
                    var extension = string.Empty;
                    try
                    {
                        var mimeType = documentObject["mime_type"].ToString();
                        // The null-coalescing throw makes an unknown MIME type take the same catch
                        // path as a failed lookup. If the map returns "pdf" for a name "report",
                        // the name becomes "report.pdf".
                        extension = "." + (MimeTypeMap.GetExtensionFromMimeType(mimeType) ?? throw new ArgumentException("Unknown MIME type " + mimeType));
                    }
                    catch
                    {
                        // Parsing the parent's item type can itself throw inside this catch; that
                        // exception reaches the outer catch and the document is reported as
                        // failed.
                        if (int.Parse(parent.GetPropertyValue(ContentServerProperties.ItemTypeProperty).ToString()) == (int)ContentServerSubType.EmailFolder)
                        {
                            extension = ".msg";
                        }
                    }

                    name += extension;
                }
                var type = int.Parse(documentObject["type"].ToString());
                var volId = documentObject["volume_id"].ToString();
                var reserved = bool.Parse(documentObject["reserved"].ToString());
                var reservedUserId = documentObject["reserved_user_id"].ToString();
                // Only reserved_date and description tolerate a null entry. The other fields are
                // dereferenced directly, so a null there sends the document to the catch below.
                var reservedDate = documentObject["reserved_date"] != null ? documentObject["reserved_date"].ToString() : string.Empty;
                var description = documentObject["description"] != null ? documentObject["description"].ToString() : string.Empty;

                var categories = new List<string>();
                var attributeProperties = new Dictionary<Common.EcmExporter.Property, object>();
                var itemPropertySet = GetItemCustomPropertySetAndValues(id, name, type, categories, attributeProperties, 
                    ContentServerProperties.CategoriesProperty);

                // GetDocumentVersions receives all gathered metadata plus the filters, and every
                // item it returns is appended, so one document can add several items.
                var versions = GetDocumentVersions(parent, documentObject, id, name, type, description, volId, itemPropertySet,
                    filters, useOrCondition, categories, attributeProperties, reserved, reservedUserId, reservedDate);
                items.AddRange(versions);
            }
            catch (Exception ex)
            {
                // A failure here is logged and reported for this document only. The false return
                // lets the caller go on to the next document.
                Log.WriteLine(LogLevel.Error, LogName,
                    "Could not get " + ExporterUtilities.ConvertEnumToString(documentType) +" "+ name+" of folder '" + parent.Name + "': " + parentId, ex);
                _executionReport.AddEntry(ExecutionReportEntryType.Error, "Could not get " + ExporterUtilities.ConvertEnumToString(documentType) + " "+name+" of folder '" + parent.Name + "': " + parentId, ex);
            }
            return false;
        }

    }
}
