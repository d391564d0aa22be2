/*
 * Builds the "Direct Roots" branch of the export tree. GetDirectRootFolder creates a parentless
 * placeholder folder whose id comes from the DirectRoots enum value. GetDirectRoots turns
 * configured root entries into node ids. The entries are URLs or plain numbers, taken from the
 * options plus an id file, or from FoldersToExport in a partial migration. It fetches each id over
 * the REST API, skips anything that is not a container, and fills a Folder with its standard,
 * category, audit, classification and RM properties. A failure on one root is logged and skipped;
 * StopExportException always propagates and ends the export.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Web;
using RestSharp;
using Talnelio.Common.EcmContentServerExporter.CustomOptionsWizard;
using Talnelio.Common.EcmContentServerExporter.Utilities;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.EcmExporter.Interfaces;
using Talnelio.Common.Logging;

namespace Talnelio.Common.EcmContentServerExporter
{
    public partial class ContentServerExporter : PauseAndResume, IEcmXmlStoreExporter, ISecurityExporter
    {
        /// <summary>
        /// The early exit checks only AdditionalRootFolders and the id file, even in a partial
        /// migration. The ids collected here are kept in _directRoots, and only nodes that load and
        /// turn out to be containers end up in the returned array.
        /// </summary>
        private Folder[] GetDirectRoots(Folder parent)
        {
            var folders = new List<Folder>(1);
            var itemIdsFromFile =
                ReadFileUtilities.ReadItemIdFromFile(_executionReport, _customOptions.ContainerIdFilePath);
            Log.WriteLine(LogLevel.Info, LogName,"Extracting Directory node(s)");
            if (_customOptions.AdditionalRootFolders.Count == 0 && itemIdsFromFile.Count == 0)
            {
                return folders.ToArray();
            }

            // Replaced on each call that gets past the early exit, so it holds only the ids
            // resolved in this call.
            _directRoots = new List<int>();
            // In a partial migration this is a new list copied from FoldersToExport; otherwise it
            // is the options list itself, so the AddRange below changes the options.
            var additionalRootFolders = IsPartialMigration
                ? FoldersToExport.ToList()
                : _customOptions.AdditionalRootFolders;

            if (!IsPartialMigration)
            {
                // Except compares strings and also removes duplicates within the file. Because the
                // file ids stay appended to the options list, a later call does not add them
                // again. Numerically equal forms such as "042" and "42" both pass here and are
                // merged by the Contains check below.
                var additionalRoots = itemIdsFromFile.Select(i => i.ToString()).Except(additionalRootFolders);
                additionalRootFolders.AddRange(additionalRoots);
            }

            foreach (var root in additionalRootFolders)
            {

                var rootNodeId = 0;
                var isId = false;
                // An absolute URL yields its nodeId query value, or objId if nodeId is absent; for
                // example a query "objId=1234" gives 1234. A URL with neither key, or with a
                // non-numeric value, leaves isId false and the entry is ignored.
                if (Uri.TryCreate(root, UriKind.Absolute, out var url))
                {
                    var qs = HttpUtility.ParseQueryString(url.Query);
                    if (qs["nodeId"] != null)
                    {
                        isId = int.TryParse(qs["nodeId"], out rootNodeId);
                    }
                    else if (qs["objId"] != null)
                    {
                        isId = int.TryParse(qs["objId"], out rootNodeId);
                    }
                }
                else
                {
                    isId = int.TryParse(root, out rootNodeId);
                }

                // Zero, unparsable and repeated ids are dropped, so each node is fetched once.
                if (isId && rootNodeId != 0 && !_directRoots.Contains(rootNodeId))
                {
                    _directRoots.Add(rootNodeId);
                }
            }

            foreach (var directRoot in _directRoots)
            {
                // The outer try also covers client and request creation; the inner try covers the
                // call and the parsing of its result.
                try
                {
                    var client = GetRestClient();
                    var request = new RestRequest($"/api/v1/nodes/{directRoot}");
                    request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
                    request.AddHeader("OTCSTICKET", _tokenHelper.AuthenticatedToken);
                    request.AddParameter("fields", "data");
                    try
                    {
                        var response = client.GetWithTokenRetry(request, _tokenHelper, _apiRetryAttempts);

                        // A non-OK status is logged together with the response body, and the root
                        // is skipped without adding a folder.
                        if (!response.StatusCode.Equals(HttpStatusCode.OK))
                        {
                            Log.WriteLine(LogLevel.Error, LogName, $"Could not read root folder '{directRoot}', {ExporterUtilities.ResponseStatusErrorCode(response.StatusCode)}, {response.ErrorMessage}", new Exception(response.Content));
                            continue;
                        }
                        // The node's fields are read from the first value of the top-level JSON
                        // object. A missing or non-numeric "id" or "type" throws, and the inner
                        // catch logs it as a warning.
                        var data = SimpleJson.DeserializeObject<JsonObject>(response.Content);

                        var id = int.Parse(((JsonObject)data[0])["id"].ToString());
                        var title = ((JsonObject)data[0])["name"].ToString();
                        // The title is replaced by a name not yet used under parent. The
                        // case-insensitive comparison means a change only in letter case is not
                        // reported.
                        var newTitle = parent.GetNameUnusedAtAll(title);
                        if (!newTitle.ToLower().Equals(title.ToLower()))
                        {
                            _executionReport.AddEntry(ExecutionReportEntryType.Warning,
                                "Due to duplicate items having the same name, the folder '" + title +
                                "' has been renamed to '" + newTitle + "'");
                            Log.WriteLine(LogLevel.Warning, LogName,
                                "Due to duplicate items having the same name,the folder '{0}' has been renamed to '{1}'",
                                title, newTitle);
                        }

                        var type = int.Parse(((JsonObject)data[0])["type"].ToString());
                        var subType = (ContentServerSubType)type;
                        // A physical item that has an "order" field is a plain physical item and
                        // is skipped. When the lookup throws because the field is absent, the item
                        // is treated as a physical item used as a container.
                        if (subType == ContentServerSubType.PhysicalItem)
                        {
                            try
                            {
                                var order = ((JsonObject)data[0])["order"];
                                // This is Physical Item
                                continue;
                            }
                            catch (Exception)
                            {
                                // This is Physical Item As Container
                                subType = ContentServerSubType.PhysicalItemAsContainer;
                                // Keeping type in step makes the item type properties and the base
                                // property set below use the container subtype.
                                type = (int)subType;
                            }
                        }

                        if (!ExporterUtilities.IsContainer(subType))
                        {
                            Log.WriteLine(LogName, "'{0}': {1} is not a container (type: {2})", title, id, subType);
                            continue;
                        }

                        var categories = new List<string>();
                        var customAttributes = new Dictionary<Property, object>();

                        // Fills categories and customAttributes as a side effect; they are written
                        // to the folder further down only when the category conditions hold.
                        var propertySet = GetItemCustomPropertySetAndValues(id, title, 0, categories, customAttributes,
                            ContentServerProperty.ContentServerProperties.CategoriesProperty);
                        // The folder name uses the deduplicated, file-system-safe title, and the
                        // object URL is built from the numeric id and subtype.
                        var folder = new Folder(parent, FileUtil.GetValidFileSystemName(newTitle),
                            ExporterUtilities.GetObjectUrl(_url, id.ToString(), 0, subType, LiveLinkScope.None),
                            propertySet) { Id = id.ToString() };


                        ExporterUtilities.SetItemPropertyValue(folder,
                            ContentServerProperty.ContentServerProperties.ItemTypeProperty, type);
                        ExporterUtilities.SetItemPropertyValue(folder,
                            ContentServerProperty.ContentServerProperties.ItemTypeTextProperty,
                            ExporterUtilities.ConvertEnumToString((ContentServerSubType)type));
                        ExporterUtilities.SetItemPropertyValue(folder,
                            ContentServerProperty.ContentServerProperties.IdProperty, id);
                        // The Title property keeps the node's own name, not the renamed one used
                        // for the folder.
                        ExporterUtilities.SetItemPropertyValue(folder,
                            ContentServerProperty.ContentServerProperties.TitleProperty,
                            FileUtil.GetValidFileSystemName(title));

                        ExporterUtilities.SetItemPropertyValueFromJsonObject(folder,
                            ContentServerProperty.ContentServerProperties.CreatedProperty,
                            (JsonObject)data[0], "create_date");
                        ExporterUtilities.SetItemPropertyValueFromJsonObject(folder,
                            ContentServerProperty.ContentServerProperties.ModifiedProperty,
                            (JsonObject)data[0], "modify_date");

                        ExporterUtilities.SetItemPropertyValueFromJsonObject(folder,
                            ContentServerProperty.ContentServerProperties.DescriptionProperty,
                            (JsonObject)data[0], "description");

                        ExporterUtilities.SetItemPropertyValueFromJsonObject(folder,
                            ContentServerProperty.ContentServerProperties.OwnedByProperty,
                            (JsonObject)data[0], "owner_user_id");
                        ExporterUtilities.SetItemPropertyValueFromJsonObject(folder,
                            ContentServerProperty.ContentServerProperties.CreatedByProperty,
                            (JsonObject)data[0], "create_user_id");
                        ExporterUtilities.SetItemPropertyValueFromJsonObject(folder,
                            ContentServerProperty.ContentServerProperties.ModifiedByProperty,
                            (JsonObject)data[0], "modify_user_id");
                        ExporterUtilities.SetItemPropertyValueFromJsonObject(folder,
                            ContentServerProperty.ContentServerProperties.VolIdProperty,
                            (JsonObject)data[0], "volume_id");

                        // Location metadata comes from the parent, so the parent's Path and Id
                        // must be set before this call.
                        ExporterUtilities.SetItemPropertyValue(folder,
                            ContentServerProperty.ContentServerProperties.FolderPathProperty, parent.Path);
                        ExporterUtilities.SetItemPropertyValue(folder,
                            ContentServerProperty.ContentServerProperties.ParentIdProperty,
                                parent.Id);

                        if (_customOptions.ExportAuditTrail)
                        {
                            var auditTrail = GetObjectAuditTrail(folder);
                            ExporterUtilities.SetItemPropertyValue(folder,
                                ContentServerProperty.ContentServerProperties.AuditTrailProperty, auditTrail);
                        }

                        var isCategoryPropertySet = _categoryPropertySets.ContainsKey(propertySet.Id);
                        var basePropertySet = ExporterUtilities.GetItemBasePropertySet(type);
                        var isNotBaseCategorySet = propertySet.Id != basePropertySet.Id;

                        // Categories are written only when the option is on, the property set is
                        // one of the known category sets, and it is not the plain base set for
                        // this item type.
                        if (_customOptions.ExportCategoriesAndAttributes & isCategoryPropertySet && isNotBaseCategorySet)
                        {
                            // Category names are joined with colons, so ["Legal", "HR"] becomes
                            // "Legal:HR".
                            ExporterUtilities.SetItemPropertyValue(folder,
                                ContentServerProperty.ContentServerProperties.CategoryProperty,
                                 string.Join(":", categories));

                            ExporterUtilities.SetItemPropertyValue(folder,
                                ContentServerProperty.ContentServerProperties.CategoriesProperty,
                                categories.ToArray());

                            foreach (var customAttribute in customAttributes)
                            {
                                ExporterUtilities.SetItemPropertyValue(folder,
                                    customAttribute.Key,
                                    customAttribute.Value);
                            }
                        }

                        if (_customOptions.ExportClassifications)
                        {
                            var classifications = GetItemClassifications(folder);
                            
                            // The classifications property is added to the set before its value is
                            // assigned to the folder.
                            propertySet.AddProperty(ContentServerProperty.ContentServerProperties.ClassificationsProperty);
                            ExporterUtilities.SetItemPropertyValue(folder,
                                ContentServerProperty.ContentServerProperties.ClassificationsProperty,
                                classifications);
                        }

                        if (_customOptions.ExportRmAttributes)
                        {
                            GetObjectRmAttributes(folder);
                        }
                        // Only roots that got through every step above are returned.
                        folders.Add(folder);
                    }
                    catch (StopExportException)
                    {
                        // Rethrown so that stopping the export is not turned into a per-root
                        // warning by the catch below.
                        throw;
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLine(LogLevel.Warning, LogName,
                            "Failed to create a folder '{0}' in the Direct Roots", directRoot, ex);
                    }
                }
                catch (StopExportException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    // Reached only for failures outside the inner try, such as building the REST
                    // client or the request.
                    Log.WriteLine(LogLevel.Warning, LogName,
                        "Failed to create folder '{0}' in the Direct Roots", directRoot, ex);
                }
            }

            Log.WriteLine(LogLevel.Debug, LogName, "Extracted Direct Roots node(s)");
            return folders.ToArray();
        }

        /// <summary>
        /// The placeholder folder has no parent. Its id, URL and volume id are all the numeric
        /// DirectRoots enum value, its title is that enum's description, and it is typed as a plain
        /// Folder with item type 0.
        /// </summary>
        private static Folder GetDirectRootFolder()
        {
            string id = ((int)ContentServerSubType.DirectRoots).ToString();
            string title = ExporterUtilities.GetEnumDescription(ContentServerSubType.DirectRoots);

            var folder = new Folder(null, title, id, ContentServerProperty.ContentServerPropertiesSets.CustomizedFolderPropertySet)
                { Id = id };

            ExporterUtilities.SetItemPropertyValue(folder,
                ContentServerProperty.ContentServerProperties.TitleProperty, title);
            ExporterUtilities.SetItemPropertyValue(folder,
                ContentServerProperty.ContentServerProperties.ItemTypeProperty, 0);
            ExporterUtilities.SetItemPropertyValue(folder,
                ContentServerProperty.ContentServerProperties.ItemTypeTextProperty,
                ExporterUtilities.ConvertEnumToString(ContentServerSubType.Folder));
            ExporterUtilities.SetItemPropertyValue(folder,
                ContentServerProperty.ContentServerProperties.IdProperty, id);
            ExporterUtilities.SetItemPropertyValue(folder,
                ContentServerProperty.ContentServerProperties.VolIdProperty, id);

            return folder;
        }

        /// <summary>
        /// Both public variants forward to the same overload and differ only in the boolean passed
        /// to it; this one passes false.
        /// </summary>
        public Folder[] GetSubFolders(Folder parent)
        {
            return GetSubFolders(parent, false);
        }
        
        /// <summary>
        /// Same as GetSubFolders except that it passes true to the shared overload.
        /// </summary>
        public Folder[] GetSubFoldersLite(Folder parent)
        {
            return GetSubFolders(parent, true);
        }
    }
}
