/*
 * Lists the child nodes of one subtype under a Content Server folder through the REST API, page by
 * page, and turns each child into one Document per exported version. GetMessages pages through the
 * folder's children and loads each child's property set and category attributes. It then hands
 * them to GetMessageVersions, which reads that child's version list and builds the documents. Both
 * methods check the shared stop and pause signals in _psi. They log failures and add them to the
 * execution report instead of throwing, so one bad page or child does not end the export of the
 * folder.
 */
using PuppeteerSharp;
using RestSharp;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Talnelio.Common.EcmContentServerExporter.ContentServerProperty;
using Talnelio.Common.EcmContentServerExporter.CustomOptionsWizard;
using Talnelio.Common.EcmContentServerExporter.Utilities;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmExporter.Interfaces;
using Talnelio.Common.ExecutionReport;
using ContentServerExtensions = Talnelio.Common.EcmContentServerExporter.Utilities.ContentServerExtensions;
using Talnelio.Common.Logging;

namespace Talnelio.Common.EcmContentServerExporter
{
    public partial class ContentServerExporter : PauseAndResume, IEcmXmlStoreExporter, ISecurityExporter
    {
        /// <summary>
        /// Returns the children of parent whose type equals docContentServerSubType, with each
        /// child expanded into its version documents and the whole result sorted by Name.
        /// </summary>
        IEnumerable<Item> GetMessages(ContentServerSubType docContentServerSubType, Folder parent, PropertyValuePair[] filters, bool useOrCondition, int numberOfItems)
        {
            var items = new List<Item>();
            var client = GetRestClient();
            // This runs outside the try blocks, so a parent without a numeric id property throws
            // to the caller before any request is sent.
            var parentOtId = int.Parse(parent.GetPropertyValue(ContentServerProperties.IdProperty).ToString());
            Log.WriteLine(LogLevel.Debug, LogName, "Extracting " + docContentServerSubType.ConvertEnumToString() + " of the folder '{0}': {1}", parent.Name, parentOtId);
            var request = new RestRequest("/api/v1/nodes/" + parentOtId + "/nodes");
            request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
            request.AddHeader("OTCSTICKET", _tokenHelper.AuthenticatedToken);
            // The subtype's numeric enum value is sent as the type filter, so the server returns
            // only children of that subtype.
            request.AddParameter("where_type", ((int)docContentServerSubType).ToString());
            request.AddParameter("extra", "false");
            request.AddParameter("limit", PageLimit);
            // Both "fields" values are sent; the loop reads only "data" and "page_total" from each
            // response.
            request.AddParameter("fields", "data");
            request.AddParameter("fields", "page_total");
            var page = 1;
            // With -1 the do-while still runs once. If the first page fails before page_total is
            // read, page becomes 2, 2 <= -1 is false, and the loop ends; with page_total 3 it
            // requests pages 1, 2 and 3.
            var totalPages = -1;
            do
            {
                // Stop is checked before each page; a pause blocks in WaitOne until the exporter
                // resumes.
                if (_psi.StopSignaled) break;
                if (_psi.PausedSignaled) WaitOne();

                // The same request is reused for every page, so the page value is replaced rather
                // than added a second time.
                request.AddOrUpdateParameter("page", page);
                try
                {
                    var response = client.GetWithTokenRetry(request, _tokenHelper, _apiRetryAttempts);
                    // A non-OK status ends the paging for the whole folder, but children already
                    // collected from earlier pages are still returned.
                    if (!response.StatusCode.Equals(HttpStatusCode.OK))
                    {
                        Log.WriteLine(LogLevel.Error, LogName, "Could not get "
                                                              + docContentServerSubType.ConvertEnumToString()
                                                                  .ToString()
                                                              + " of folder '" + parent.Name
                                                              + "': " + parentOtId + ", "
                                                              + response.StatusCode.ResponseStatusErrorCode()
                                                              + ", " + response.ErrorMessage, new Exception(response.Content));
                        break;
                    }
                    var folderResult = SimpleJson.DeserializeObject<JsonObject>(response.Content);
                    // The total is read again from every page, so the loop bound follows the
                    // latest server answer.
                    totalPages = int.Parse(folderResult["page_total"].ToString());
                    foreach (JsonObject item in (JsonArray)folderResult["data"])
                    {
                        // This break leaves only the loop over children; the outer loop then
                        // advances the page and checks stop again at the top of its next pass.
                        if (_psi.StopSignaled) break;
                        if (_psi.PausedSignaled) WaitOne();
                        // The name is read before the inner try so the failure message can use it;
                        // if it is missing, the exception goes to the page-level catch and the
                        // rest of that page is skipped.
                        var itemName = item["name"].ToString();
                        try
                        {
                            var otId = int.Parse(item["id"].ToString());
                            var itemType = int.Parse(item["type"].ToString());
                            var volumeId = item["volume_id"].ToString();
                            var categories = new List<string>();
                            var attributePropertyValuePairForCurrentItem = new Dictionary<Property, object>();
                            // The categories list and attribute dictionary start empty for each
                            // child and go, with the returned property set, to GetMessageVersions,
                            // which copies them onto each version document.
                            var propertySet = GetItemCustomPropertySetAndValues(otId, itemName, itemType, categories, attributePropertyValuePairForCurrentItem, ContentServerProperties.CategoriesProperty);

                            var messageVersions = GetMessageVersions(parent, otId, itemName, itemType, volumeId, propertySet, filters, useOrCondition, categories, attributePropertyValuePairForCurrentItem);
                            items.AddRange(messageVersions);
                        }
                        catch (Exception exception)
                        {
                            // A failure on one child is logged and reported, and the loop moves on
                            // to the next child on the same page.
                            Log.WriteLine(LogLevel.Error, LogName, "Could not get "
                                                                   + docContentServerSubType.ConvertEnumToString().ToString()
                                                                   + " " + itemName + " of folder '" + parent.Name
                                                                   + "': " + parentOtId, exception);
                            _executionReport.AddEntry(ExecutionReportEntryType.Failure, "Could not get "
                                                                                        + docContentServerSubType.ConvertEnumToString().ToString()
                                                                                        + " " + itemName + " of folder '" + parent.Name
                                                                                        + "': " + parentOtId, exception);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure that reaches this catch covers the whole page; paging goes on if
                    // page_total was already known and larger than the current page.
                    Log.WriteLine(LogLevel.Error, LogName, "Could not get "
                                                           + docContentServerSubType.ConvertEnumToString().ToString()
                                                               + " of folder '" + parent.Name + "': " + parentOtId, ex);
                    _executionReport.AddEntry(ExecutionReportEntryType.Failure, "Could not get "
                                                                                + docContentServerSubType.ConvertEnumToString().ToString()
                                                                                + " of folder '" + parent.Name + "': " + parentOtId, ex);
                }
                page++;
            } while (page <= totalPages);
            Log.WriteLine(LogLevel.Information, LogName, "Extracted " + docContentServerSubType.ConvertEnumToString().ToString() + " of the folder '{0}': {1}", parent.Name, parentOtId);
            // Sorting here makes the result order independent of the server's paging order.
            return items.OrderBy(i => i.Name).ToArray();
        }

        /// <summary>
        /// Appends the extension that MimeTypeMap gives for mimeType, joined with a dot; when the
        /// lookup yields null or empty, the name is returned unchanged.
        /// </summary>
        private static string GetFileNameWithExtension(string name, string mimeType)
        {
            var ext = MimeTypeMap.GetExtensionFromMimeType(mimeType);
            return !string.IsNullOrEmpty(ext) ? name + "." + ext : name;
        }

        /// <summary>
        /// Builds one Document per exported version of a child, beginning with the entry at the end
        /// of the server's version array and walking back toward index 0.
        /// </summary>
        IEnumerable<Item> GetMessageVersions(Folder parent, int itemId, string name, int itemType, string volumeId, PropertySet propertySet, PropertyValuePair[] filters, bool useOrCondition, List<string> categories, Dictionary<Property, object> attributePropertyValuePairForCurrentItem)
        {
            Log.WriteLine(LogLevel.Debug, LogName, "Getting the versions of " + ((ContentServerSubType)itemType).ConvertEnumToString().ToString() + " '{0}': {1}", name, itemId);
            // Category values are copied onto documents only if this property set id is registered
            // in _categoryPropertySets.
            var isCategoriesPropertiesExists = _categoryPropertySets.ContainsKey(propertySet.Id);
            // Get the versions
            var versions = new List<Item>();
            var parentOtId = int.Parse(parent.GetPropertyValue(ContentServerProperties.IdProperty).ToString());
            var client = GetRestClient();
            var request = new RestRequest("/api/v1/nodes/" + itemId + "/versions");
            request.AddHeader("OTCSTICKET", _tokenHelper.AuthenticatedToken);
            request.AddParameter("id", itemId);
            try
            {
                var response = client.GetWithTokenRetry(request, _tokenHelper, _apiRetryAttempts);
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    Log.WriteLine(LogLevel.Error, LogName, "Could not get Versions of " + ((ContentServerSubType)itemType).ConvertEnumToString().ToString()
                                                                                       + " '" + name + "': " + itemId + ", "
                                                                                       + response.StatusCode.ResponseStatusErrorCode()
                                                                                       + ", " + response.ErrorMessage, new Exception(response.Content));
                    // A non-OK status is only logged here, not added to the execution report, and
                    // the child yields no documents.
                    return versions;
                }
                var itemVersions = (JsonArray)SimpleJson.DeserializeObject<JsonObject>(response.Content)["data"];
                // If the version array is empty, last is -1 and the index below throws; the catch
                // reports that as a failure and returns no documents.
                var last = itemVersions.Count - 1;
                var newName = FileUtil.GetValidFileSystemName(name);
                var fileType = ((JsonObject)itemVersions[last])["file_type"].ToString();
                // The file type of the last entry names every version. With name "Minutes" and
                // file_type "msg" the name becomes "Minutes.msg", and "Minutes.msg" stays as it
                // is. EndsWith is case-sensitive, so "Minutes.MSG" still gets ".msg" appended.
                if (!newName.EndsWith("." + fileType))
                    newName = newName + "." + fileType;

                for (var i = last; i >= 0; i--)
                {
                    var itemVersion = itemVersions[i] as JsonObject;

                    // When version export is off, the loop stops after the first pass, so only the
                    // last array entry is exported.
                    if (!_customOptions.ExportVersions && i < last) break;
                    // The name returned here carries into the next pass, so each later version is
                    // checked against the name given to the one before it.
                    newName = ExporterUtilities.CheckDuplicateNameAndGetUnUsedName(parent, newName, _executionReport);

                    var isLocked = bool.Parse(itemVersion["locked"].ToString());
                    var versionNumber = int.Parse(itemVersion["version_number"].ToString());
                    var versionNumberName = itemVersion["version_number_name"].ToString();
                    // Each document's URL is built from this entry's version number, so every
                    // version points to its own object.
                    var document = new Document(parent,
                        newName,
                        ExporterUtilities.GetObjectUrl(_url, itemId.ToString(), versionNumber, (ContentServerSubType)itemType, LiveLinkScope.None),
                        propertySet, null, versionNumberName, "", false, false);
                    document.SetItemPropertyValue(ContentServerProperties.ItemTypeProperty, itemType);
                    document.SetItemPropertyValue(ContentServerProperties.ItemTypeTextProperty, ((ContentServerSubType)itemType).ConvertEnumToString());
                    document.SetItemPropertyValue(ContentServerProperties.IdProperty, itemId);
                    document.SetItemPropertyValue(ContentServerProperties.DownloadUrlProperty, _url.GetObjectDownloadUrl(itemId, versionNumber));

                    document.SetItemPropertyValueFromJsonObject(ContentServerProperties.FileSizeProperty, itemVersion, "file_size");
                    document.SetItemPropertyValue(ContentServerProperties.FileName, FileUtil.GetValidFileSystemName(itemVersion["file_name"].ToString()));
                    document.SetItemPropertyValueFromJsonObject(ContentServerProperties.FileType, itemVersion, "file_type");
                    document.SetItemPropertyValue(ContentServerProperties.TitleProperty, newName);
                    // Creation date, creator, description and owner are read from entry 0 and are
                    // the same on every version; size, modify date, lock and MIME data come from
                    // the current entry.
                    document.SetItemPropertyValueFromJsonObject(ContentServerProperties.CreatedProperty, (JsonObject)itemVersions[0], "create_date");
                    document.SetItemPropertyValueFromJsonObject(ContentServerProperties.ModifiedProperty, itemVersion, "modify_date");
                    document.SetItemPropertyValueFromJsonObject(ContentServerProperties.CreatedByProperty, (JsonObject)itemVersions[0], "owner_id");
                    document.SetItemPropertyValueFromJsonObject(ContentServerProperties.DescriptionProperty, (JsonObject)itemVersions[0], "description");
                    document.SetItemPropertyValueFromJsonObject(ContentServerProperties.OwnedByProperty, (JsonObject)itemVersions[0], "owner_id");
                    document.SetItemPropertyValueFromJsonObject(ContentServerProperties.OwnerIdProperty, (JsonObject)itemVersions[0], "owner_id");
                    document.SetItemPropertyValue(ContentServerProperties.ParentIdProperty, parentOtId);
                    document.SetItemPropertyValue(ContentServerProperties.FolderPathProperty, parent.Path);
                    document.SetItemPropertyValue(ContentServerProperties.ParentFolderNameProperty, parent.Name);
                    document.SetItemPropertyValue(ContentServerProperties.LockedProperty, isLocked);
                    // Lock date and lock user are set only for locked versions.
                    if (isLocked)
                    {
                        document.SetItemPropertyValueFromJsonObject(ContentServerProperties.LockedDateProperty, itemVersion, "locked_date");
                        document.SetItemPropertyValueFromJsonObject(ContentServerProperties.LockedUserIdProperty, itemVersion, "locked_user_id");
                    }
                    document.SetItemPropertyValueFromJsonObject(ContentServerProperties.MimeTypeProperty, itemVersion, "mime_type");
                    document.SetItemPropertyValueFromJsonObject(ContentServerProperties.ProviderIdProperty, itemVersion, "provider_id");
                    document.SetItemPropertyValueFromJsonObject(ContentServerProperties.ProviderNameProperty, itemVersion, "provider_name");
                    document.SetItemPropertyValueFromJsonObject(ContentServerProperties.VersionIdProperty, itemVersion, "version_id");
                    document.SetItemPropertyValue(ContentServerProperties.VersionNumberProperty, versionNumber);
                    document.SetItemPropertyValueFromJsonObject(ContentServerProperties.VersionMajorNumberProperty, itemVersion, "version_number_major");
                    document.SetItemPropertyValueFromJsonObject(ContentServerProperties.VersionMinorNumberProperty, itemVersion, "version_number_minor");
                    // The audit trail is fetched once per version document, which adds a call for
                    // each document.
                    if (_customOptions.ExportAuditTrail)
                    {
                        var auditTrail = GetObjectAuditTrail(document);
                        document.SetItemPropertyValue(ContentServerProperties.AuditTrailProperty, auditTrail);
                    }
                    document.SetItemPropertyValue(ContentServerProperties.VolIdProperty, volumeId);
                    var basePropertySet = itemType.GetItemBasePropertySet();
                    // This is true only when the child's property set differs from the base set
                    // for its type.
                    var hasOwnPropertySet = propertySet.Id != basePropertySet.Id;
                    if (_customOptions.ExportCategoriesAndAttributes && isCategoriesPropertiesExists && hasOwnPropertySet)
                    {
                        // Categories are stored both joined by ':' and as an array, so ["A", "B"]
                        // becomes "A:B" as well as the two-element array.
                        document.SetItemPropertyValue(ContentServerProperties.CategoryProperty, string.Join(":", categories));
                        document.SetItemPropertyValue(ContentServerProperties.CategoriesProperty, categories.ToArray());
                        foreach (var kvp in attributePropertyValuePairForCurrentItem)
                        {
                            document.SetItemPropertyValue(kvp.Key, kvp.Value);
                        }
                    }

                    if (_customOptions.ExportClassifications)
                    {
                        var classificationNames = GetItemClassifications(document);
                        // The classifications property is added to the property set that all
                        // versions of this child share, once for each version.
                        propertySet.AddProperty(ContentServerProperties.ClassificationsProperty);
                        document.SetItemPropertyValue(ContentServerProperties.ClassificationsProperty, classificationNames);
                    }
                    if (_customOptions.ExportRmAttributes)
                    {
                        // The RM attributes are written onto the document by the called method.
                        GetObjectRmAttributes(document);
                    }
                    // Each document is added only after all its properties are set, so a failure
                    // partway through a version leaves it out.
                    versions.Add(document);
                }
            }
            catch (Exception ex)
            {
                // Versions finished before the exception are still returned; only the failing
                // version and any versions after it are lost.
                Log.WriteLine(LogLevel.Error, LogName, "Could not get Versions of " + ((ContentServerSubType)itemType).ConvertEnumToString() + " '" + name + "': " + itemId, ex);
                _executionReport.AddEntry(ExecutionReportEntryType.Failure, "Could not get Versions of " + ((ContentServerSubType)itemType).ConvertEnumToString() + " '" + name + "': " + itemId, ex);
            }

            Log.WriteLine(LogLevel.Information, LogName, "Got the versions of " + ((ContentServerSubType)itemType).ConvertEnumToString() + " '{0}': {1}", name, itemId);
            // Versions are returned sorted by Name, not in the order they were read.
            return versions.OrderBy(i => i.Name).ToArray();
        }
    }
}
