/*
 * Fetches the Physical Item children of one Content Server container through the REST nodes
 * endpoint, page by page, and turns each JSON entry into a DataItem. Each item carries id, type,
 * volume, date, owner and parent properties, plus category values and an audit trail when the
 * custom options ask for them. The paging loop checks the shared stop and pause signals before
 * each page and each item, so a stop returns whatever items were built so far. A failure on one
 * item is logged and added to the execution report, and the loop moves on to the next entry, while
 * a non-OK page response ends paging. Static placeholder users and an explicit SetMRE forwarder
 * complete this part of the class.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using RestSharp;
using Talnelio.Common.EcmContentServerExporter.AccessControl;
using Talnelio.Common.EcmContentServerExporter.ContentServerProperty;
using Talnelio.Common.EcmContentServerExporter.CustomOptionsWizard;
using Talnelio.Common.EcmContentServerExporter.Utilities;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmExporter.Interfaces;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.Logging;

namespace Talnelio.Common.EcmContentServerExporter
{
    /// <summary>
    /// The OpenText Content Server implementation for the IEcmXmlStoreExporter interface
    /// </summary>
    public partial class ContentServerExporter : PauseAndResume, IEcmXmlStoreExporter, ISecurityExporter
    {
        /// <summary>
        /// Return all the 'PhysicalItem's within a container based on parent id
        /// </summary>
        /// <param name="parent"></param>
        /// <returns></returns>
        private IEnumerable<Item> GetPhysicalItems(Folder parent)
        {
            var physicalItems = new List<Item>();
            // The parent's Id property is parsed as an integer; this line is outside the try
            // blocks, so a missing or non-numeric value throws before any request is sent.
            var parentId = int.Parse(parent.GetPropertyValue(ContentServerProperties.IdProperty).ToString());
            Log.WriteLine(LogLevel.Information, LogName,
                @"Fetching 'Physical Items' of the container '{0}': {1}", parent.Name, parentId);
            var restClient = GetRestClient();
            // One request object is reused for every page; only the page parameter is updated
            // between iterations.
            var restRequest = new RestRequest($"/api/v1/nodes/{parentId}/nodes");
            restRequest.AddParameter("extra", "false");
            // where_type asks the server to list only children of the Physical Item subtype.
            restRequest.AddParameter("where_type", ((int)ContentServerSubType.PhysicalItem).ToString());
            restRequest.AddOrUpdateParameter("limit", PageLimit);
            // The fields parameter is added twice so that both the data array and page_total come
            // back; page_total drives the loop's end condition.
            restRequest.AddParameter("fields", "data");
            restRequest.AddParameter("fields", "page_total");

            // page starts at 1 and pageTotal at -1, so the do-while always sends the first
            // request. If that page throws before page_total is read, the check 2 <= -1 fails and
            // the loop ends after one try.
            int page = 1;
            int pageTotal = -1;
            do
            {
                // Stop ends paging before the next request; pause calls WaitOne and then carries
                // on with the same page.
                if (_psi.StopSignaled) break;
                if (_psi.PausedSignaled) WaitOne();
                restRequest.AddOrUpdateParameter("page", page);
                // Reset on each page and declared outside the item try, so the page-level catch
                // can name the last item it reached.
                string subItemName = null;
                try
                {
                    // The request goes through the token helper with the configured number of
                    // retry attempts.
                    IRestResponse response = restClient.GetWithTokenRetry(restRequest, _tokenHelper, _apiRetryAttempts);
                    // Any status other than 200 logs the response body as an exception and stops
                    // paging; items collected from earlier pages are still returned.
                    if (!response.StatusCode.Equals(HttpStatusCode.OK))
                    {
                        Log.WriteLine(LogLevel.Error, LogName,
                            "Could not get " + ExporterUtilities.ConvertEnumToString(ContentServerSubType.PhysicalItem) + " of container '" + parent.Name + "': " + parentId + ", " + ExporterUtilities.ResponseStatusErrorCode(response.StatusCode) + ", " + response.ErrorMessage, new Exception(response.Content));
                        break;
                    }

                    var jsonObject = SimpleJson.DeserializeObject<JsonObject>(response.Content);
                    // Updated on every successful page. With page_total 3 the loop fetches pages
                    // 1, 2 and 3, then exits when page becomes 4.
                    pageTotal = int.Parse(jsonObject["page_total"].ToString());

                    var dataArray = (JsonArray)jsonObject["data"];

                    foreach (JsonObject item in dataArray)
                    {
                        // A stop here leaves only the foreach; the check at the top of the do loop
                        // then ends paging.
                        if (_psi.StopSignaled) break;
                        if (_psi.PausedSignaled) WaitOne();
                        try
                        {
                            var subItemId = int.Parse(item["id"].ToString());
                            subItemName = FileUtil.GetValidFileSystemName(item["name"].ToString());
                            try
                            {
                                // Reading a key that is absent from a SimpleJson JsonObject
                                // throws, so entries without an order field are skipped with no
                                // log or report entry.
                                _ = item["order"];
                            }
                            catch (Exception)
                            {
                                continue;
                            }

                            // The URL is built from the sanitized server name before duplicate
                            // handling, so an item renamed on the next line keeps the URL of its
                            // server name.
                            string subItemUrl = GetObjectUrl(subItemId, subItemName);

                            // May return a different name when the parent already holds this one;
                            // the execution report is passed along to the check.
                            subItemName = ExporterUtilities.CheckDuplicateNameAndGetUnUsedName(parent, subItemName, _executionReport);

                            var subItemVolumeId = item["volume_id"].ToString();
                            //Get the description of the item
                            var itemDescription = item["description"] != null ? item["description"].ToString() : string.Empty;

                            var subItemLevelCategoryNames = new List<string>();
                            var subItemLevelCategoryValues = new Dictionary<Property, object>();
                            // The two empty collections are handed in here and read afterwards,
                            // but only when category export applies below.
                            var subItemLevelPropertySet = GetItemCustomPropertySetAndValues(subItemId, subItemName,
                                (int)ContentServerSubType.PhysicalItem, subItemLevelCategoryNames, subItemLevelCategoryValues, ContentServerProperties.CategoriesProperty);
                            //Initialize Item
                            Item subItem = new DataItem(parent, subItemName, subItemUrl, subItemLevelPropertySet, subItemId.ToString(), parentId.ToString());

                            //Add default props
                            ExporterUtilities.SetItemPropertyValue(subItem, ContentServerProperties.IdProperty, subItemId);
                            ExporterUtilities.SetItemPropertyValue(subItem, ContentServerProperties.ItemTypeTextProperty, ExporterUtilities.GetEnumDescription(ContentServerSubType.PhysicalItem));
                            ExporterUtilities.SetItemPropertyValue(subItem, ContentServerProperties.ItemTypeProperty, (int)ContentServerSubType.PhysicalItem);
                            ExporterUtilities.SetItemPropertyValue(subItem, ContentServerProperties.VolIdProperty, subItemVolumeId);

                            ExporterUtilities.SetItemPropertyValue(subItem, ContentServerProperties.DescriptionProperty, itemDescription);
                            ExporterUtilities.SetItemPropertyValue(subItem, ContentServerProperties.TitleProperty, FileUtil.GetValidFileSystemName(item["name"].ToString()));
                            ExporterUtilities.SetItemPropertyValueFromJsonObject(subItem, ContentServerProperties.CreatedProperty, item, "create_date");
                            ExporterUtilities.SetItemPropertyValueFromJsonObject(subItem, ContentServerProperties.ModifiedProperty, item, "modify_date");
                            ExporterUtilities.SetItemPropertyValueFromJsonObject(subItem, ContentServerProperties.DescriptionProperty, item, "description");
                            ExporterUtilities.SetItemPropertyValueFromJsonObject(subItem, ContentServerProperties.OwnedByProperty, item, "wnd_owner");
                            ExporterUtilities.SetItemPropertyValueFromJsonObject(subItem, ContentServerProperties.CreatedByProperty, item, "wnd_createdby");
                            ExporterUtilities.SetItemPropertyValueFromJsonObject(subItem, ContentServerProperties.ModifiedByProperty, item, "wnd_modifiedby");
                            //Set parent id
                            ExporterUtilities.SetItemPropertyValue(subItem, ContentServerProperties.ParentIdProperty, parentId);
                            ExporterUtilities.SetItemPropertyValue(subItem, ContentServerProperties.FolderPathProperty, parent.Path);
                            //Set node type name
                            ExporterUtilities.SetItemPropertyValue(subItem, ContentServerProperties.ItemTypeTextProperty, ExporterUtilities.ConvertEnumToString(ContentServerSubType.PhysicalItem));
                            ExporterUtilities.SetItemPropertyValueFromJsonObject(subItem, ContentServerProperties.VolIdProperty, item, "volume_id");
                            var basePropertySet = ExporterUtilities.GetItemBasePropertySet((int)ContentServerSubType.PhysicalItem);
                            // A property set that differs from the subtype's base set means the
                            // item carries categories.
                            var hasCategories = subItemLevelPropertySet.Id != basePropertySet.Id;
                            bool isCategoryPropSetReadInBegin = _categoryPropertySets.ContainsKey(subItemLevelPropertySet.Id);
                            // Category values are written only when category export is on, the
                            // item has categories, and its set was loaded into
                            // _categoryPropertySets beforehand. An item whose set is not found
                            // there gets none of these properties.
                            if (_customOptions.ExportCategoriesAndAttributes && isCategoryPropSetReadInBegin && hasCategories)
                            {
                                // Names are joined with colons, so categories Finance and Legal
                                // give "Finance:Legal"; the Categories property keeps them as an
                                // array.
                                ExporterUtilities.SetItemPropertyValue(subItem, ContentServerProperties.CategoryProperty, string.Join(":", subItemLevelCategoryNames));
                                ExporterUtilities.SetItemPropertyValue(subItem, ContentServerProperties.CategoriesProperty, subItemLevelCategoryNames.ToArray());
                                foreach (var keyValuePair in subItemLevelCategoryValues)
                                {
                                    ExporterUtilities.SetItemPropertyValue(subItem, keyValuePair.Key, keyValuePair.Value);
                                }
                            }

                            //Set Audit-Trail
                            if (_customOptions.ExportAuditTrail)
                            {
                                //Get the Audit Trail for this document.
                                var auditTrail = GetObjectAuditTrail(subItem);
                                //Set the Audit-Trail
                                ExporterUtilities.SetItemPropertyValue(subItem, ContentServerProperties.AuditTrailProperty, auditTrail);
                            }

                            //Add to the collection
                            physicalItems.Add(subItem);
                        }
                        catch (Exception e)
                        {
                            // The failing item is left out of the result, and the loop moves on to
                            // the next entry.
                            Log.WriteLine(LogLevel.Error, LogName,
                                "Could not get " + ExporterUtilities.ConvertEnumToString(ContentServerSubType.PhysicalItem) + " " + subItemName + " of container '" + parent.Name + "': " + parentId, e);
                            _executionReport.AddEntry(ExecutionReportEntryType.Error,
                                "Could not get " + ExporterUtilities.ConvertEnumToString(ContentServerSubType.PhysicalItem) + " " + subItemName + " of container '" + parent.Name + "': " + parentId, e);
                        }
                    }

                }
                catch (Exception e)
                {
                    // Failures outside the item loop land here, for example an unparsable response
                    // or page_total. That page is not retried, and the item name is wrapped as "
                    // (name) " when one was reached.
                    if (!string.IsNullOrEmpty(subItemName))
                    {
                        subItemName = " (" + subItemName + ") ";
                    }
                    Log.WriteLine(LogLevel.Error, LogName, "Could not get " + ExporterUtilities.ConvertEnumToString(ContentServerSubType.PhysicalItem) + subItemName + "of container '" + parent.Name + "': " + parentId, e);
                    _executionReport.AddEntry(ExecutionReportEntryType.Error,
                        "Could not get " + ExporterUtilities.ConvertEnumToString(ContentServerSubType.PhysicalItem) + subItemName + "of container '" + parent.Name + "': " + parentId, e);
                }
                // The increment runs after both a successful page and a caught failure, so a
                // failing page is not requested again.
                page++;
            } while (page <= pageTotal);

            Log.WriteLine(LogLevel.Verbose, LogName,
                    @"Extracted " + ExporterUtilities.ConvertEnumToString(ContentServerSubType.PhysicalItem) + " of the container '{0}': {1}", parent.Name, parentId);

            // The list may be empty. It holds only the items built before a stop, a non-OK
            // response or the last page.
            return physicalItems;
        }

        /// <summary>
        /// What an User object will look like for "Public/World" user in Content Server
        /// </summary>
        private static readonly User WorldAccessUser = new User("-1", "WorldAccessUser", "World Access", string.Empty);

        /// <summary>
        /// What an User object will look like for "System" user in Content Server
        /// </summary>
        private static readonly User SystemAccessUser = new User("-2", "SystemAccessUser", "System Access", string.Empty);

        /// <summary>
        /// What an User object will look like for node when the Owner User is not set in Content Server
        /// </summary>
        private static readonly User NoOwner = new User("-3", "NoOwner", "No Owner", string.Empty);

        /// <summary>
        /// This explicit interface implementation is reachable only through an IEcmXmlStoreExporter
        /// reference; it forwards the event to the class's own SetMRE.
        /// </summary>
        void IEcmXmlStoreExporter.SetMRE(ManualResetEvent mre)
        {
            SetMRE(mre);
        }
    }
}
