/*
 * Resolves one node id from the item id file against the Content Server REST API and turns it into
 * export items under a given parent folder. The node is fetched from /api/v1/nodes/{id} with the
 * authenticated ticket, and its "container" flag picks the path: non-containers go to
 * GetItemUsingId, while containers are built here into a Folder. That Folder gets a name made
 * unique under the parent, a property set from GetItemCustomPropertySetAndValues, and standard
 * properties copied from the node's JSON data. Shared state read here includes _tokenHelper,
 * _customOptions, _categoryPropertySets, _url and _executionReport.
 */
using System;
using System.Collections.Generic;
using System.Net;
using RestSharp;
using Talnelio.Common.EcmContentServerExporter.ContentServerProperty;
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
        /// Gives what one id of the item id file adds under the Enterprise Workspace root. A
        /// container becomes a folder under the root, built as a direct root is; any other node is
        /// read as in delta mode (documents and emails). A failure is logged and reported, and
        /// gives an empty list.
        /// </summary>
        private IEnumerable<Item> GetEnterpriseFolderOrFiles(int id, Folder parent)
        {
            // Returned on every path, so callers get an empty list rather than null when the node
            // cannot be read.
            var items = new List<Item>();
            Log.WriteLine(LogLevel.Debug, LogName, "Exporting the item id '{0}' of the item id file under '{1}'", id, parent.Name);
            try
            {
                var client = GetRestClient();
                var request = new RestRequest($"/api/v1/nodes/{id}");
                request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
                request.AddHeader("OTCSTICKET", _tokenHelper.AuthenticatedToken);
                // Only the node's data block is asked for, which is all the parsing below reads.
                request.AddParameter("fields", "data");

                var response = client.GetWithTokenRetry(request, _tokenHelper, _apiRetryAttempts);
                // A status other than 200 is not thrown. The response body is logged as the
                // exception text, an error row is reported and the empty list is returned.
                if (!response.StatusCode.Equals(HttpStatusCode.OK))
                {
                    Log.WriteLine(LogLevel.Error, LogName, "Could not get item with Id: '" + id + "', " + response.StatusCode.ResponseStatusErrorCode() + ", " + response.ErrorMessage, new Exception(response.Content));
                    _executionReport.AddEntry(ExecutionReportEntryType.Error, "Could not get item with Id: '" + id + "', " + response.StatusCode.ResponseStatusErrorCode());
                    return items;
                }

                // A body that does not parse or lacks the expected keys may fail here or below;
                // that falls to the general catch, which reports it for this id.
                var data = (JsonObject)SimpleJson.DeserializeObject<JsonObject>(response.Content)["data"];
                if (!bool.Parse(data["container"].ToString()))
                {
                    var files = GetItemUsingId(id, parent);
                    if (files != null)
                    {
                        items.AddRange(files);
                    }
                    return items;
                }

                var title = data["name"].ToString();
                var type = int.Parse(data["type"].ToString());
                var newTitle = parent.GetNameUnusedAtAll(title);
                // The check ignores letter case, so a name that only changes case, such as
                // "Reports" to "reports", is not reported as a rename.
                if (!newTitle.ToLower().Equals(title.ToLower()))
                {
                    _executionReport.AddEntry(ExecutionReportEntryType.Warning,
                        "Due to duplicate items having the same name, the folder '" + title + "' has been renamed to '" + newTitle + "'");
                    Log.WriteLine(LogLevel.Warning, LogName,
                        "Due to duplicate items having the same name, the folder '{0}' has been renamed to '{1}'", title, newTitle);
                }

                var categories = new List<string>();
                var customAttributes = new Dictionary<Property, object>();
                // The categories list and the attribute dictionary start empty and are read after
                // this call, only when category export applies.
                var propertySet = GetItemCustomPropertySetAndValues(id, title, 0, categories, customAttributes,
                    ContentServerProperties.CategoriesProperty);
                // The folder's own name is the sanitised unique name, while its URL is built from
                // the id and the node type cast to ContentServerSubType.
                var folder = new Folder(parent, FileUtil.GetValidFileSystemName(newTitle),
                    ExporterUtilities.GetObjectUrl(_url, id.ToString(), 0, (ContentServerSubType)type), propertySet) { Id = id.ToString() };

                folder.SetItemPropertyValue(ContentServerProperties.ItemTypeProperty, type);
                folder.SetItemPropertyValue(ContentServerProperties.ItemTypeTextProperty, ((ContentServerSubType)type).ConvertEnumToString().ToString());
                folder.SetItemPropertyValue(ContentServerProperties.IdProperty, id);
                folder.SetItemPropertyValue(ContentServerProperties.TitleProperty, FileUtil.GetValidFileSystemName(title));
                folder.SetItemPropertyValueFromJsonObject(ContentServerProperties.CreatedProperty, data, "create_date");
                folder.SetItemPropertyValueFromJsonObject(ContentServerProperties.ModifiedProperty, data, "modify_date");
                folder.SetItemPropertyValueFromJsonObject(ContentServerProperties.DescriptionProperty, data, "description");
                folder.SetItemPropertyValueFromJsonObject(ContentServerProperties.OwnedByProperty, data, "owner_user_id");
                folder.SetItemPropertyValueFromJsonObject(ContentServerProperties.CreatedByProperty, data, "create_user_id");
                folder.SetItemPropertyValueFromJsonObject(ContentServerProperties.ModifiedByProperty, data, "modify_user_id");
                folder.SetItemPropertyValueFromJsonObject(ContentServerProperties.VolIdProperty, data, "volume_id");
                // The path and parent id are read from the parent object as it stands, not from
                // the node's data.
                folder.SetItemPropertyValue(ContentServerProperties.FolderPathProperty, parent.Path);
                folder.SetItemPropertyValue(ContentServerProperties.ParentIdProperty, parent.Id);

                // Category values are written as for a direct root: only when the node has its own
                // category property set.
                if (_customOptions.ExportCategoriesAndAttributes && _categoryPropertySets.ContainsKey(propertySet.Id)
                    && propertySet.Id != ExporterUtilities.GetItemBasePropertySet(type).Id)
                {
                    // Categories are stored twice: joined with colons, so ["A", "B"] becomes
                    // "A:B", and as the array itself.
                    folder.SetItemPropertyValue(ContentServerProperties.CategoryProperty, string.Join(":", categories));
                    folder.SetItemPropertyValue(ContentServerProperties.CategoriesProperty, categories.ToArray());
                    foreach (var customAttribute in customAttributes)
                    {
                        folder.SetItemPropertyValue(customAttribute.Key, customAttribute.Value);
                    }
                }

                items.Add(folder);
            }
            catch (StopExportException)
            {
                // A stop request is rethrown so it ends the export instead of being reported as a
                // failure of this id.
                throw;
            }
            catch (Exception e)
            {
                // Because the folder is only added as the last step, any exception here leaves the
                // list empty.
                Log.WriteLine(LogLevel.Error, LogName, "Could not get item using ID " + id, e);
                _executionReport.AddEntry(ExecutionReportEntryType.Error, "Could not get item using ID " + id, e);
            }

            return items;
        }
    }
}
