/*
 * Pulls task-list milestones, category attributes, classifications and access control lists for
 * Content Server nodes through its REST API and turns them into exporter items, property sets and
 * ACL entries. Each REST call takes a client from GetRestClient, sends the current ticket from
 * _tokenHelper in the OTCSTICKET header, and goes through GetWithTokenRetry with
 * _apiRetryAttempts. Failures are logged, most are also written to _executionReport, and the
 * methods then return what they had built so far instead of throwing. Category work shares state
 * across calls: _attributeIdToProperty caches one Property per attribute key, and
 * _categoryPropertySets holds property sets keyed by an item's combined category signature. ACLs
 * come either from the preloaded _permissionsCache or from AccessControlListItems, as the custom
 * options choose.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using Talnelio.Common.EcmContentServerExporter.AccessControl;
using Talnelio.Common.EcmContentServerExporter.CustomOptionsWizard;
using Talnelio.Common.EcmContentServerExporter.Utilities;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmExporter.Interfaces;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.Logging;
using RestSharp;
using Exception = System.Exception;
using Property = Talnelio.Common.EcmExporter.Property;
using Talnelio.Common.EcmContentServerExporter.ContentServerProperty;
using static Talnelio.Common.EcmContentServerExporter.Utilities.ExporterUtilities;
using static Talnelio.Common.Logging.Log;

namespace Talnelio.Common.EcmContentServerExporter
{
    /// <inheritdoc cref="IEcmXmlStoreExporter" />
    /// <summary>
    /// A content exporter for storing OpenText Content Server items and properties in Talnelio's XML Storage format
    /// </summary>
    public partial class ContentServerExporter : PauseAndResume, IEcmXmlStoreExporter, ISecurityExporter
    {
        /// <summary>
        /// Gets the task milestone items.
        /// </summary>
        /// <param name="parent">The parent folder.</param>
        /// <param name="filters">The filters.</param>
        /// <param name="useOrCondition"></param>
        /// <param name="numberOfItems">The number of items.</param>
        /// <param name="taskListPropertySet"></param>
        /// <returns></returns>
        private IEnumerable<Item> GetTaskMilestoneItems(Folder parent, PropertyValuePair[] filters,
            bool useOrCondition,
            int numberOfItems, PropertySet taskListPropertySet)
        {
            // Milestones gathered from every page read; they are returned as an array, so the
            // caller gets a materialized result.
            var items = new List<Item>();
            var restClient = GetRestClient();
            // The parent's Id property must parse as an integer; this runs outside any try, so a
            // bad value reaches the caller.
            var nodeId = int.Parse(parent.GetPropertyValue(ContentServerProperties.IdProperty).ToString());
            Log.WriteLine(LogLevel.Detailed, LogName, "Creating Milestone of the TaskList '{0}': {1}", parent.Name,
                nodeId);
            // Lists the task list's child nodes, filtered on the server by where_type to the
            // milestone subtype, PageLimit per page. The fields parameter is added twice so both
            // the data and the page_total sections come back.
            var request = new RestRequest($"/api/v1/nodes/{nodeId}/nodes");
            request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
            request.AddHeader("OTCSTICKET", _tokenHelper.AuthenticatedToken);
            request.AddParameter("where_type", (int)ContentServerSubType.TaskMilestone);
            request.AddParameter("extra", "false");
            request.AddParameter("limit", PageLimit.ToString());
            request.AddParameter("fields", "data");
            request.AddParameter("fields", "page_total");

            // Pages are 1-based. totalPageNumber starts at -1, so page 1 is always tried and the
            // loop only continues once a response has set page_total; if page 1 fails before that,
            // the test 2 <= -1 ends the loop.
            var pageNumber = 1;
            var totalPageNumber = -1;

            do
            {
                // A stop ends paging before the next request; a pause blocks in WaitOne until
                // resumed, and then the page is fetched.
                if (_psi.StopSignaled) break;

                if (_psi.PausedSignaled)
                {
                    WaitOne();
                }

                // AddOrUpdateParameter replaces the page value on the same request, so one request
                // object serves every page.
                request.AddOrUpdateParameter("page", pageNumber);

                try
                {
                    var folderResponse = restClient.GetWithTokenRetry(request, _tokenHelper, _apiRetryAttempts);

                    // Any status other than 200 stops paging entirely; milestones from earlier
                    // pages are still returned.
                    if (!folderResponse.StatusCode.Equals(HttpStatusCode.OK))
                    {
                        Log.WriteLine(LogLevel.Error,
                            LogName,
                            $@"Could not get Milestone of TaskList '{
                                    parent.Name
                                }': {nodeId}, {ExporterUtilities.ResponseStatusErrorCode(folderResponse.StatusCode)}, {
                                    folderResponse.ErrorMessage
                                }",
                            new Exception(folderResponse.Content));
                        break;
                    }

                    var tlmFolderResponseJsonObject = SimpleJson.DeserializeObject<JsonObject>(folderResponse.Content);
                    // page_total is read again from each response, so the loop bound follows the
                    // latest page.
                    totalPageNumber = int.Parse(tlmFolderResponseJsonObject["page_total"].ToString());

                    var tlmDataJsonArray = (JsonArray) tlmFolderResponseJsonObject["data"];
                    foreach (JsonObject tlmDataObject in tlmDataJsonArray)
                    {
                        // A stop here only leaves this page's loop; the outer do loop sees the
                        // flag at its next pass and breaks.
                        if (_psi.StopSignaled) break;

                        if (_psi.PausedSignaled)
                        {
                            WaitOne();
                        }

                        // Read before the try so the error messages can name the milestone; this
                        // is the raw name, not the file-system-safe form.
                        var tlmName = tlmDataObject["name"].ToString();
                        try
                        {
                            var tlmNodeId = int.Parse(tlmDataObject["id"].ToString());
                            // The safe form of the name is used both as the item name and as its
                            // Title property.
                            tlmName = FileUtil.GetValidFileSystemName(tlmName);
                            var tlmItemType = int.Parse(tlmDataObject["type"].ToString());
                            var tlmContainer = bool.Parse(tlmDataObject["container"].ToString());
                            var tlmSize = int.Parse(tlmDataObject["size"].ToString());
                            var nodeWndVersion = "0";
                            // Indexing a missing key throws, so the catch, not the null test,
                            // covers nodes without wnd_version; either way the version falls back
                            // to "0". A non-numeric version makes int.Parse below throw, and the
                            // per-milestone catch then skips that milestone.
                            try
                            {
                                nodeWndVersion = tlmDataObject["wnd_version"] != null ? tlmDataObject["wnd_version"].ToString() : "0";
                            }
                            catch(Exception ex)
                            {
                                nodeWndVersion = "0";
                            }
                            

                            // The URL is built from the base URL, node id, version and subtype;
                            // the parent's node id is stored as the parent id, and the milestone
                            // inherits security rather than carrying its own ACL.
                            var milestoneItem = new DataItem(parent, tlmName,
                                ExporterUtilities.GetObjectUrl(_url, tlmNodeId.ToString(), int.Parse(nodeWndVersion),
                                    (ContentServerSubType)tlmItemType),
                                taskListPropertySet, tlmNodeId.ToString(),
                                nodeId.ToString())
                            {
                                InheritSecurity = true
                            };

                            // Attachments is true only for a container with a positive size:
                            // container=true, size=3 gives true, while container=true, size=0 or
                            // container=false, size=5 gives false.
                            if ((tlmContainer) && (tlmSize > 0))
                            {
                                milestoneItem.SetItemPropertyValue(ContentServerProperties.AttachmentsProperty,
                                    true);
                            }
                            else
                            {
                                milestoneItem.SetItemPropertyValue(ContentServerProperties.AttachmentsProperty,
                                    false);
                            }

                            milestoneItem.SetItemPropertyValue(ContentServerProperties.IdProperty, tlmNodeId);
                            // Fields taken straight from the JSON go through
                            // SetItemPropertyValueFromJsonObject, while id, type, name and parent
                            // data use values already parsed or known here.
                            milestoneItem.SetItemPropertyValueFromJsonObject(ContentServerProperties.VolIdProperty,
                                tlmDataObject, "volume_id");
                            milestoneItem.SetItemPropertyValue(ContentServerProperties.ItemTypeProperty, tlmItemType);
                            milestoneItem.SetItemPropertyValue(ContentServerProperties.ItemTypeTextProperty,
                                ExporterUtilities.ConvertEnumToString((ContentServerSubType) tlmItemType));
                            milestoneItem.SetItemPropertyValue(ContentServerProperties.TitleProperty, tlmName);
                            milestoneItem.SetItemPropertyValueFromJsonObject(ContentServerProperties.CreatedProperty,
                                tlmDataObject, "create_date");
                            milestoneItem.SetItemPropertyValueFromJsonObject(ContentServerProperties.ModifiedProperty,
                                tlmDataObject, "modify_date");
                            milestoneItem.SetItemPropertyValueFromJsonObject(
                                ContentServerProperties.DescriptionProperty, tlmDataObject, "description");
                            milestoneItem.SetItemPropertyValueFromJsonObject(ContentServerProperties.OwnedByProperty,
                                tlmDataObject, "wnd_owner");
                            milestoneItem.SetItemPropertyValueFromJsonObject(ContentServerProperties.CreatedByProperty,
                                tlmDataObject, "wnd_createdby");
                            milestoneItem.SetItemPropertyValue(ContentServerProperties.ParentIdProperty, nodeId);
                            milestoneItem.SetItemPropertyValue(ContentServerProperties.ParentFolderNameProperty,
                                parent.Name);
                            milestoneItem.SetItemPropertyValue(ContentServerProperties.FolderPathProperty, parent.Path);
                            milestoneItem.SetItemPropertyValue(ContentServerProperties.IsMilestoneProperty, true);

                            // The audit trail costs one more lookup per milestone and is fetched
                            // only when ExportAuditTrail is on.
                            if (_customOptions.ExportAuditTrail)
                            {
                                var auditTrail = GetObjectAuditTrail(milestoneItem);
                                milestoneItem.SetItemPropertyValue(ContentServerProperties.AuditTrailProperty,
                                    auditTrail);
                            }

                            items.Add(milestoneItem);
                        }
                        catch (Exception ex)
                        {
                            // A failure on one milestone is logged and reported, and the loop
                            // moves on to the next one; the parent folder is not marked as failed.
                            Log.WriteLine(LogLevel.Error,
                                LogName,
                                $"Could not get Milestone '{tlmName}' of TaskList '{parent.Name}': {nodeId}", ex);
                            _executionReport.AddEntry(ExecutionReportEntryType.Error,
                                $@"Could not get Milestone '{tlmName}' of TaskList '{
                                        parent.Name
                                    }': {
                                        nodeId
                                    }", ex);
                        }
                    }
                }
                catch (Exception er)
                {
                    // A failure for a whole page (request, parsing or page structure) marks the
                    // parent as not exported and keeps the exception message, but paging still
                    // moves on when page_total is already known.
                    Log.WriteLine(LogLevel.Error, LogName, $@"Could not get Milestone of TaskList '{parent.Name}': {nodeId}", er);
                    _executionReport.AddEntry(ExecutionReportEntryType.Error,
                        $@"Could not get Milestone of TaskList '{
                                parent.Name
                            }': {
                                nodeId
                            }", er);
                    parent.IsSucessFullyExported = false;
                    parent.ErrorMessage = er.Message;
                }

                pageNumber++;
            } while (pageNumber <= totalPageNumber);

            Log.WriteLine(LogLevel.Debug, LogName, "Created Milestone of the TaskList '{0}': {1}", parent.Name,
                nodeId);
            return items.ToArray();
        }

        /// <summary>
        /// Gets the item's custom <see cref="PropertySet"/> (and it values).
        /// </summary>
        /// <param name="id">The ID of the item.</param>
        /// <param name="name">The name of the item.</param>
        /// <param name="itemType">The type of the item.</param>
        /// <param name="categories">A <see cref="List{T}"/> of fetched category names.</param>
        /// <param name="attributePropertyValuePairForCurrentItem"></param>
        /// <param name="categoriesProperty"></param>
        /// <returns></returns>
        private PropertySet GetItemCustomPropertySetAndValues(int id, string name, int itemType, ICollection<string> categories,
            Dictionary<Property, object> attributePropertyValuePairForCurrentItem, Property categoriesProperty)
        {
            // Starts from the base property set for the item type; this set is returned unchanged
            // when category export is off, the categories request fails, or the node has no
            // categories.
            var propertySet = ExporterUtilities.GetItemBasePropertySet(itemType);

            if (!_customOptions.ExportCategoriesAndAttributes) return propertySet;

            var restClient = GetRestClient();
            // Lists only the categories applied to this node; their attributes are fetched per
            // category below.
            var request = new RestRequest($"/api/v1/nodes/{id}/categories");
            request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
            request.AddHeader("OTCSTICKET", _tokenHelper.AuthenticatedToken);
            request.AddParameter("id", id);
            request.AddParameter("fields", "data");

            try
            {
                var getCategoriesResponse = restClient.GetWithTokenRetry(request, _tokenHelper, _apiRetryAttempts);

                if (!getCategoriesResponse.StatusCode.Equals(HttpStatusCode.OK))
                {
                    Log.WriteLine(LogLevel.Error,
                        LogName,
                        $@"Could not get Categories of item '{
                                name
                            }': {
                                    id.ToString()
                                }, {ExporterUtilities.ResponseStatusErrorCode(getCategoriesResponse.StatusCode)}, {
                                    getCategoriesResponse.ErrorMessage
                                }",
                        new Exception(getCategoriesResponse.Content));
                    return propertySet;
                }

                // data is an array of category entries, each read for its id and name.
                var categoryDataObject = (JsonArray) SimpleJson.DeserializeObject<JsonObject>(getCategoriesResponse.Content)["data"];

                // Signature example: base Id "document" with categories 7 and 3 sorts to 3, 7 and
                // gives "document3_7"; nothing separates the Id from the first category id. This
                // key indexes _categoryPropertySets, so items of the same type with the same
                // categories share one property set.
                var definitionCategoryIds = propertySet.Id + string.Join("_",
                    categoryDataObject.Select(x =>
                        ((JsonObject) x)["id"]).OrderBy(x => x));

                // With no categories the joined part is empty, the signature equals the base Id,
                // and the base set is returned.
                if (definitionCategoryIds.Equals(propertySet.Id)) return propertySet;

                foreach (JsonObject category in categoryDataObject)
                {
                    var categoryId = category["id"].ToString();
                    var categoryName = category["name"].ToString();

                    // The caller's categories list gets every name, repeats included, while
                    // categoriesProperty.Choices gets each name once and so grows across items.
                    categories.Add(categoryName);

                    if (!categoriesProperty.Choices.Contains(categoryName))
                    {
                        categoriesProperty.Choices.Add(categoryName);
                    }

                    // One detail request per category, asking for both the attribute values (data)
                    // and their definitions.
                    var detailsRestClient = GetRestClient();
                    var detailsRequest = new RestRequest($"/api/v1/nodes/{id}/categories/{categoryId}");
                    detailsRequest.AddHeader("Content-Type", "application/x-www-form-urlencoded");
                    detailsRequest.AddHeader("OTCSTICKET", _tokenHelper.AuthenticatedToken);
                    detailsRequest.AddParameter("id", id);
                    detailsRequest.AddParameter("category_id", categoryId);
                    detailsRequest.AddParameter("fields", "data");
                    detailsRequest.AddParameter("fields", "definitions");

                    // True when no property set is stored yet under this item's signature; it is
                    // checked again for each category of the item.
                    var requiresPropertyCreation = !_categoryPropertySets.ContainsKey(definitionCategoryIds);

                    try
                    {
                        var categoryAttributesResponse =
                            detailsRestClient.GetWithTokenRetry(detailsRequest, _tokenHelper, _apiRetryAttempts);

                        // A non-200 status for one category's details breaks out of the category
                        // loop, so later categories of this item are not read, yet the method
                        // still builds the property set from what was gathered.
                        if (!categoryAttributesResponse.StatusCode.Equals(HttpStatusCode.OK))
                        {
                            Log.WriteLine(LogLevel.Error,
                                LogName,
                                $@"Could not get Attributes of category '{
                                        categoryName
                                    }': {
                                            categoryId
                                        }, {
                                            ExporterUtilities.ResponseStatusErrorCode(categoryAttributesResponse.StatusCode)
                                        }, {categoryAttributesResponse.ErrorMessage}");
                            break;
                        }

                        var attributesResponseJsonObject =
                            SimpleJson.DeserializeObject<JsonObject>(categoryAttributesResponse.Content);

                        // data maps attribute keys to this item's values; definitions describes
                        // those attributes and is passed to GetAttributeProperty to build each
                        // Property.
                        var data = (JsonObject) attributesResponseJsonObject["data"];
                        var definitions = (JsonObject) attributesResponseJsonObject["definitions"];

                        var dataPropertyValuePair = new Dictionary<Property, object>();
                        // Taken from the first entry of definitions through JsonObject's
                        // positional indexer; it later becomes part of the per-category property
                        // set id.
                        var categoryVersion = ((JsonObject) definitions[0])["version_number"].ToString();
                        // For a new signature every attribute gets a Property built from its
                        // definition; TryAdd seeds the shared cache but leaves an entry already
                        // stored under the key untouched.
                        if (requiresPropertyCreation)
                        {
                            foreach (KeyValuePair<string, object> attribute in data)
                            {
                                try
                                {
                                    var attributeProperty =
                                        GetAttributeProperty(definitions, attribute);

                                    _attributeIdToProperty.TryAdd(attribute.Key, attributeProperty);

                                    var propertyValue = GetPropertyValueAsProperty(attributeProperty,
                                        attribute.Value, true);

                                    // Add throws on a Property already present for this item; here
                                    // it sits inside the try, so that only logs a warning and
                                    // skips the attribute.
                                    attributePropertyValuePairForCurrentItem.Add(attributeProperty,
                                        propertyValue);

                                    // Values are gathered per category only when categories are
                                    // also exported as their own property sets.
                                    if (_customOptions.ExportCategoriesAsPropertySets &&
                                        !dataPropertyValuePair.ContainsKey(attributeProperty))
                                    {
                                        dataPropertyValuePair.Add(attributeProperty, propertyValue);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Log.WriteLine(LogLevel.Warning, LogName,
                                        "Failed creating property for attribute: 'Key: {0}, Value: {1}' for category ID: '{2}' - {3} for the '{4}': {5}",
                                        attribute.Key, attribute.Value, categoryName, categoryId, name,
                                        id, ex);
                                }
                            }
                        }
                        else
                        {
                            // For a known signature, cached Properties are reused by attribute
                            // key, and only keys missing from the cache are built from
                            // definitions. The Add in the cache-hit branch has no try of its own,
                            // so a duplicate there ends this category through the outer catch.
                            foreach (KeyValuePair<string, object> attribute in data)
                            {
                                if (_attributeIdToProperty.TryGetValue(attribute.Key,
                                        out Property attributeProperty))
                                {
                                    var propertyValue = GetPropertyValueAsProperty(attributeProperty,
                                        attribute.Value, true);
                                    attributePropertyValuePairForCurrentItem.Add(attributeProperty,
                                        propertyValue);
                                }
                                else
                                {
                                    try
                                    {
                                        attributeProperty = GetAttributeProperty(definitions, attribute);

                                        _attributeIdToProperty.TryAdd(attribute.Key, attributeProperty);

                                        var propertyValue =
                                            GetPropertyValueAsProperty(attributeProperty, attribute.Value, true);
                                        attributePropertyValuePairForCurrentItem.Add(attributeProperty,
                                            propertyValue);
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.WriteLine(LogLevel.Warning, LogName,
                                            "Failed re-creating property for attribute: 'Key: {0}, Value: {1}' for category ID: '{2}' - {3} for the '{4}': {5}",
                                            attribute.Key, attribute.Value, categoryName, categoryId,
                                            name, id, ex);
                                    }
                                }
                            }
                        }

                        //Creating CustomPropertySet from each category of item
                        var customPropertySetId = categoryName.Replace(" ", string.Empty) + "(Ver " +
                                                  categoryVersion + ")";
                        // Example: category "Contract Details" at version 2 gives
                        // "ContractDetails(Ver 2)", then the first letter is lowered to
                        // "contractDetails(Ver 2)". The "(Ver " part guarantees index 0 exists
                        // even for an empty name.
                        customPropertySetId = char.ToLowerInvariant(customPropertySetId[0]) +
                                              customPropertySetId.Remove(0, 1);

                        if (_customOptions.ExportCategoriesAsPropertySets)
                        {
                            // Only this category's attribute properties are passed, along with the
                            // shared _categoryPropertySets dictionary.
                            CreateCategoryAsPropertySet(customPropertySetId, customPropertySetId,
                                dataPropertyValuePair.Keys, _categoryPropertySets);
                        }
                    }
                    catch (Exception er)
                    {
                        // A failure for one category is only a warning; the loop goes on to the
                        // next category.
                        Log.WriteLine(LogLevel.Detailed,
                            LogName,
                            $"Could not get attributes of category '{categoryName}': {categoryId}", er);
                        _executionReport.AddEntry(ExecutionReportEntryType.Warning,
                            $"Could not get attributes of category '{categoryName}': {categoryId}", er);
                    }
                }

                Log.WriteLine(LogLevel.Info, LogName, "Successfully got the categories of item '{0}': {1}", name, id);

                //Creating PropertySet
                var propertySetDescription =
                    $"{propertySet.Description};{string.Join(";", categories)}";

                // Passes the signature, the base set and every attribute property collected for
                // this item, together with the shared dictionary, so a set already stored under
                // the signature can be used instead of building another.
                return GetOrCreateCategoryPropertySet(propertySet,
                    definitionCategoryIds,
                    propertySetDescription, attributePropertyValuePairForCurrentItem.Keys,
                    _categoryPropertySets);
            }
            catch (Exception ex)
            {
                // Any other failure falls back to the base set; values already added to
                // attributePropertyValuePairForCurrentItem stay there.
                Log.WriteLine(LogLevel.Detailed, LogName, $"Could not get categories of item '{name}': {id.ToString()}", ex);
                _executionReport.AddEntry(ExecutionReportEntryType.Warning,
                    $"Could not get categories of item '{name}': {id.ToString()}", ex);
                return propertySet;
            }
        }

        /// <summary>
        /// Gets the item classifications.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns></returns>
        private ArrayList GetItemClassifications(Item item)
        {
            // Both values are read outside the try, so a failure here reaches the caller instead
            // of being reported.
            var nodeId = item.GetPropertyValue(ContentServerProperties.IdProperty).ToString();
            var nodeName = item.GetPropertyValue(ContentServerProperties.TitleProperty).ToString();

            Log.WriteLine(LogLevel.Detailed, LogName, "Fetching classifications of the item '{0}': {1}", nodeName, nodeId);

            // Holds classification names; it stays empty when the request fails or returns no
            // entries.
            ArrayList classifications = new ArrayList();
            var restClient = GetRestClient();
            var request = new RestRequest($"/api/v1/nodes/{nodeId}/classifications");
            request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
            request.AddHeader("OTCSTICKET", _tokenHelper.AuthenticatedToken);
            request.AddParameter("id", nodeId);
            request.AddParameter("fields", "data");
            
            try
            {
                var response = restClient.GetWithTokenRetry(request, _tokenHelper, _apiRetryAttempts);

                if (!response.StatusCode.Equals(HttpStatusCode.OK))
                {
                    Log.WriteLine(LogLevel.Error,
                        LogName,
                        $@"Could not get classifications of item '{
                                nodeName
                            }': {
                                    nodeId
                                }, {ExporterUtilities.ResponseStatusErrorCode(response.StatusCode)}, {
                                    response.ErrorMessage
                                }");
                    return classifications;
                }

                var jsonDataObject = (JsonArray) SimpleJson.DeserializeObject<JsonObject>(response.Content)["data"];

                // The Where runs lazily while the foreach adds, so each name is checked against
                // the names added so far: a response of A, B, A yields A, B, in response order.
                foreach (var classificationName in (jsonDataObject.Cast<JsonObject>().Select(
                    classificationsDataObject =>
                        classificationsDataObject["name"].ToString())).Where(classificationName =>
                    !classifications.Contains(classificationName)))
                {
                    classifications.Add(classificationName);
                }

                Log.WriteLine(LogLevel.Debug, LogName, "Fetched classifications of the item '{0}': {1}", nodeName, nodeId);

                return classifications;
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Warning, LogName,
                    $"Could not get classifications of item '{nodeName}': {nodeId}", ex);
                _executionReport.AddEntry(ExecutionReportEntryType.Warning,
                    $"Could not get classifications of item '{nodeName}': {nodeId}", ex);
                return classifications;
            }
        }

        /// <summary>
        /// The item's ItemType property is parsed as an integer subtype and mapped to an image-list
        /// index by ContentServerImages.
        /// </summary>
        public int GetImageListIconIndex(Item item)
        {
            return ContentServerImages.GetImageListIconIndex(
                int.Parse(item.GetPropertyValue(ContentServerProperties.ItemTypeProperty).ToString()));
        }

        /// <summary>
        /// Same mapping as the Item overload, for a subtype already known as an integer.
        /// </summary>
        public int GetImageListIconIndex(int itemType)
        {
            return ContentServerImages.GetImageListIconIndex(itemType);
        }

        /// <inheritdoc cref="GetItemACL" />
        /// <summary>
        /// Gets the folder access control list
        /// </summary>
        /// <param name="folder">The folder to get the ACL for</param>
        /// <returns><see cref="AccessControlList" /> for the folder</returns>
        public AccessControlList GetFolderACL(Folder folder)
        {
            // Returned as-is on every early exit, meaning the folder carries no explicit entries.
            var objectAcl = new AccessControlList();
            var subType = (ContentServerSubType)int.Parse(folder.GetPropertyValue(ContentServerProperties.ItemTypeProperty).ToString());
            var nodeId = folder.GetPropertyValue(ContentServerProperties.IdProperty).ToString();

            // Negative node ids get an empty ACL before any other check, including the task-group
            // case.
            if (int.Parse(nodeId) < 0) return objectAcl;
            
            // Task groups export no entries of their own; the folder is flagged to inherit and an
            // empty list is returned before the security options are consulted.
            if (subType == ContentServerSubType.TaskGroup)
            {
                Log.WriteLine(LogLevel.Information, LogName,
                    ExporterUtilities.GetEnumDescription(ContentServerSubType.TaskGroup) + " item '{0}': {1} inherits parent ACL.",
                    folder.Name, nodeId);
                folder.InheritSecurity = true;
                return objectAcl;
            }

            // Nothing is exported when security export is off or CanExportPermission rejects the
            // subtype.
            if (!_customOptions.ExportSecuritySettings || !CanExportPermission(subType)) return objectAcl;

            if (_customOptions.ExportSecuritiesUsingCsv)
            {
                Log.WriteLine(LogLevel.Detailed, LogName, "Fetching the ACL of the folder '{0}': {1}", folder.Name, nodeId);

                // CSV mode needs _permissionsCache to be loaded beforehand; when it is null a
                // warning is logged and reported and the ACL is empty.
                if (_permissionsCache == null)
                {
                    Log.WriteLine(LogLevel.Warning, LogName,
                        "Unable to fetch the ACL of the folder '{0}': {1}, Not found permission file.",
                        folder.Name, nodeId);
                    _executionReport.AddEntry(ExecutionReportEntryType.Warning,
                        "Unable to fetch the ACL of the folder '{0}': {1}, Not found permission file.",
                        folder.Name, nodeId);
                    return objectAcl;
                }

                // Every cache row is scanned and compared by string node id, so the work grows
                // with the cache size for each folder. Each matching row adds one entry: its
                // permissions as a 64-bit mask, its right id, and whether GetEntityDetails
                // resolves that id to a Group.
                foreach (var entityPermission in _permissionsCache)
                {
                    var dataId = entityPermission.DataId;
                    var rightId = entityPermission.RightId;
                    var permissions = entityPermission.Permissions;

                    if (nodeId != dataId) continue;

                    var entity = GetEntityDetails(rightId);
                    objectAcl.AddEntry(new AccessControlEntry(Convert.ToUInt64(permissions), rightId,
                        entity is Group));
                }
            }
            else
            {
                // The asynchronous AccessControlListItems is waited on synchronously, blocking
                // this thread until it completes.
                objectAcl = AccessControlListItems(folder).GetAwaiter().GetResult();
            }

            return objectAcl;
        }

        /// <inheritdoc cref="GetFolderACL" />
        /// <summary>
        /// Gets the item access control list
        /// </summary>
        /// <param name="item">The item to get the ACL for</param>
        /// <returns><see cref="AccessControlList" /> for the item</returns>
        public AccessControlList GetItemACL(Item item)
        {
            // Unlike GetFolderACL there is no negative id check and no task-group case; the
            // subtype goes straight to the option checks.
            var subType =
                (ContentServerSubType)int.Parse(item.GetPropertyValue(ContentServerProperties.ItemTypeProperty).ToString());
            var nodeId = item.GetPropertyValue(ContentServerProperties.IdProperty).ToString();

            var objectAcl = new AccessControlList();

            if (!_customOptions.ExportSecuritySettings || !CanExportPermission(subType)) return objectAcl;

            // Same CSV lookup as for folders: rows whose DataId equals this item's id, each
            // becoming one entry flagged as group or not.
            if (_customOptions.ExportSecuritiesUsingCsv)
            {
                Log.WriteLine(LogLevel.Detailed, LogName, "Fetching the ACL of the item '{0}': {1}", item.Name, nodeId);

                if (_permissionsCache == null)
                {
                    Log.WriteLine(LogLevel.Warning, LogName,
                        "Unable to fetch the ACL of the item '{0}': {1}, Not found permission file.",
                        item.Name, nodeId);
                    _executionReport.AddEntry(ExecutionReportEntryType.Warning,
                        "Unable to fetch the ACL of the item '{0}': {1}, Not found permission file.",
                        item.Name, nodeId);
                    return objectAcl;
                }

                foreach (var entityPermission in _permissionsCache)
                {
                    var dataId = entityPermission.DataId;
                    var rightId = entityPermission.RightId;
                    var permissions = entityPermission.Permissions;

                    if (nodeId != dataId) continue;

                    var entity = GetEntityDetails(rightId);
                    objectAcl.AddEntry(new AccessControlEntry(Convert.ToUInt64(permissions), rightId,
                        entity is Group));
                }
            }
            else
            {
                // The asynchronous AccessControlListItems is waited on synchronously, as for
                // folders.
                objectAcl = AccessControlListItems(item).GetAwaiter().GetResult();
            }


            return objectAcl;
        }
    }
}
