/*
 * Builds exporter items for the versions of a Content Server document from the server's REST API.
 * GetDocumentVersions fetches a node's version list and works out a file extension from the newest
 * entry. It then picks a name that is not yet used in the parent folder and walks the versions
 * from newest to oldest within a configured limit. For each version it creates a Document and
 * fills its properties from the version JSON, the main document JSON and the caller's arguments.
 * GetObjectUrl looks up a node's type to build its object URL. Both methods use the same REST
 * client, ticket header, token helper and retry count.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using HtmlAgilityPack;
using PuppeteerSharp;
using RestSharp;
using RestSharp.Authenticators;
using Talnelio.Common.Branding;
using Talnelio.Common.EcmContentServerExporter.CustomOptionsWizard;
using Talnelio.Common.EcmContentServerExporter.Utilities;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmExporter.Interfaces;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.Logging;

namespace Talnelio.Common.EcmContentServerExporter
{
    public partial class ContentServerExporter : PauseAndResume, IEcmXmlStoreExporter, ISecurityExporter
    {
        /// <summary>
        /// Gets the object url.
        /// </summary>
        private string GetObjectUrl(int itemId, string defaultUrl)
        {
            // An id of 0 returns the given default at once, with no request sent.
            if (itemId == 0)
            {
                return defaultUrl;
            }

            Log.WriteLine(LogLevel.Debug, LogName, "Fetching object url of the item '{0}': {1}", defaultUrl, itemId);
            var restClient = GetRestClient();
            var request = new RestRequest($"/api/v1/nodes/{itemId.ToString()}");
            // The authenticated ticket is sent as a header. The same token helper and retry count
            // are handed to GetWithTokenRetry.
            request.AddHeader("OTCSTICKET", _tokenHelper.AuthenticatedToken);
            // Only the "data" object of the reply is read below, and from it only "type".
            request.AddParameter("fields", "data");

            var response = restClient.GetWithTokenRetry(request, _tokenHelper, _apiRetryAttempts);
            // Any status other than OK logs the reply body as an error and falls back to the
            // caller's default URL rather than throwing.
            if (!response.StatusCode.Equals(HttpStatusCode.OK))
            {
                Log.WriteLine(LogLevel.Error, LogName, "Unable to get item URL", new Exception(response.Content));
                return defaultUrl;
            }

            var resultJson = SimpleJson.DeserializeObject<JsonObject>(response.Content);
            var dataJson = (JsonObject)resultJson["data"];
            // A missing or non-numeric "type" throws here, and this method does not catch it, so
            // the exception reaches the caller.
            var nodeType = int.Parse(dataJson["type"].ToString());
            // The node type is cast to ContentServerSubType to choose the URL form. Version 0 and
            // scope None are passed because this is the node's own URL, not a version's.
            var objectUrl = ExporterUtilities.GetObjectUrl(_url, itemId.ToString(), 0, (ContentServerSubType)nodeType, LiveLinkScope.None);
            Log.WriteLine(LogLevel.Debug, LogName, "Fetched object url of the item '{0}': {1}", defaultUrl, itemId);

            return objectUrl;
        }

        /// <summary>
        /// Gets all the document versions of specified item.
        /// </summary>
        private IEnumerable<Item> GetDocumentVersions(Folder parent, JsonObject mainDocument, int itemId, string name, int itemType, string descriptionGeneral, string volumeId, PropertySet propertySet, PropertyValuePair[] filters, bool useOrCondition, List<string> categories, Dictionary<Property, object> attributePropertyValuePairForCurrentItem
        , bool reserved, string reservedUserId, string reservedDate
        )
        {
            // The cast subtype is used in log text, in each version's object URL and in the
            // item-type text property.
            var subType = (ContentServerSubType)itemType;
            Log.WriteLine(LogLevel.Info, LogName, "Extracting Versions of the " + ExporterUtilities.ConvertEnumToString(subType) + " '{0}': {1}", name, itemId);
            // True when this property set is registered as a category set. It is one of the three
            // conditions checked before categories are written.
            var categorized = _categoryPropertySets.ContainsKey(propertySet.Id);
            var list = new List<Item>();

            // This line runs outside the try, so a missing or non-numeric parent id throws to the
            // caller instead of being logged and reported.
            var parentId = int.Parse(parent.GetPropertyValue(ContentServerProperty.ContentServerProperties.IdProperty).ToString());
            var restClient = GetRestClient();
            var request = new RestRequest($"/api/v1/nodes/{itemId.ToString()}/versions");
            request.AddHeader("OTCSTICKET", _tokenHelper.AuthenticatedToken);
            try
            {
                // A non-OK reply returns the empty list. It only logs a warning, with no execution
                // report entry.
                var response = restClient.GetWithTokenRetry(request, _tokenHelper, _apiRetryAttempts);
                if (!response.StatusCode.Equals(HttpStatusCode.OK))
                {
                    Log.WriteLine(LogLevel.Warning, LogName, $"Could not get Versions of {ExporterUtilities.ConvertEnumToString(subType).ToString()} '{name}': {itemId}, {ExporterUtilities.ResponseStatusErrorCode(response.StatusCode)}, {response.ErrorMessage}", new Exception(response.Content));
                    return list;
                }

                // With an empty "data" array, lastVersionIndex is -1. Reading versions[-1] below
                // throws into the extension fallback, and the loop never runs, so an empty list is
                // returned.
                var versions = (JsonArray)SimpleJson.DeserializeObject<JsonObject>(response.Content)["data"];
                var lastVersionIndex = versions.Count - 1;
                // The sanitized name is the one used for the extension fallback, the unique name
                // and every later log message.
                name = FileUtil.GetValidFileSystemName(name);
                string extension;
                try
                {
                    // The extension comes from the newest version's file_type, which is the last
                    // array entry.
                    extension = ((JsonObject)versions[lastVersionIndex])["file_type"]?.ToString();
                    if (string.IsNullOrEmpty(extension))
                    {
                        try
                        {
                            // An unknown MIME type gives null, which is sent to the catch below.
                            extension = MimeTypeMap.GetExtensionFromMimeType(((JsonObject)versions[lastVersionIndex])["mime_type"].ToString()) ?? throw new ArgumentException("Unknown MIME type");
                        }
                        catch
                        {
                            // This is reached when the MIME type is missing or unknown. If the
                            // parent folder is an email folder, the extension becomes "msg", since
                            // appending to a null or empty string gives just "msg". Otherwise it
                            // stays empty or null.
                            if (int.Parse(parent.GetPropertyValue(ContentServerProperty.ContentServerProperties.ItemTypeProperty).ToString()) == (int)ContentServerSubType.EmailFolder) { extension += "msg"; }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure above, such as an empty version array or an unreadable parent
                    // item type, takes the extension from the name. For example, "report.pdf"
                    // gives ".pdf", which becomes "pdf", and a name without a dot gives an empty
                    // string.
                    extension = Path.GetExtension(name).TrimStart('.');
                    Log.WriteLine(LogLevel.Error, LogName, "Could not get extension from last version of item: '{0}': {1}. Using extension: '{2}' from name.", new object[]
                    {
            itemId,
            name,
            extension,
            ex
        });
                }
                string uniqueName;
                // The check ignores case. For example, the name "Report" with extension "pdf"
                // takes this branch and asks for "Report.pdf", with "Report {0}.pdf" as the
                // pattern for when that name is taken.
                if (!name.EndsWith("." + extension, StringComparison.InvariantCultureIgnoreCase))
                {
                    // Without an extension the name is kept as it is, with no trailing dot.
                    var dotExtension = string.IsNullOrEmpty(extension) ? string.Empty : "." + extension;
                    var fileName = name + dotExtension;
                    uniqueName = parent.GetUnusedName(name + dotExtension, name + " {0}" + dotExtension, false);
                    // The ToLower comparison means a change of case alone is not reported. Only a
                    // real rename adds a warning to the execution report and the log.
                    if (!uniqueName.ToLower().Equals(fileName.ToLower()))
                    {
                        _executionReport.AddEntry(ExecutionReportEntryType.Warning, "Due to duplicate items having the same name, the item '" + fileName + "' has been renamed to '" + uniqueName + "'");
                        Log.WriteLine(LogLevel.Error, LogName, "Due to duplicate items having the same name,the item '{0}' has been renamed to '{1}'", fileName, uniqueName);
                    }
                }
                else
                {
                    // The name already ends with the extension, so it is split and rebuilt with
                    // the extension as the server gave it. For example, "Report.PDF" with "pdf"
                    // asks for "Report.pdf".
                    var baseName = Path.GetFileNameWithoutExtension(name);
                    uniqueName = parent.GetUnusedName(baseName + "." + extension, baseName + " {0}." + extension, false);
                    // The comparison ignores case, so rebuilding "Report.PDF" as "Report.pdf"
                    // alone does not count as a rename.
                    if (!uniqueName.ToLower().Equals(name.ToLower()))
                    {
                        _executionReport.AddEntry(ExecutionReportEntryType.Warning, "Due to duplicate items having the same name, the item '" + name + "' has been renamed to '" + uniqueName + "'");
                        Log.WriteLine(LogLevel.Error, LogName, "Due to duplicate items having the same name,the item '{0}' has been renamed to '{1}'", name, uniqueName);
                    }
                }
                // Read from the options on every call. An empty or non-numeric value gives 0.
                int.TryParse(_customOptions.MaxVersionNumber, out var maxVersionToExtract);
                var firstElementIndex = 0;
                if (maxVersionToExtract > 0)
                {
                    // The window keeps the newest versions. With 10 versions and a limit of 3 it
                    // starts at index 7, so indices 9, 8 and 7 are exported. A limit of 0 or less
                    // exports all versions, and a limit at or above the count clamps to 0. An
                    // empty or non-numeric limit counts as 0, so all versions are exported.
                    firstElementIndex = versions.Count - maxVersionToExtract > 0 ? versions.Count - maxVersionToExtract : 0;
                }
                // The loop walks from the newest version down to the window start. Every version
                // built here shares uniqueName.
                for (var j = lastVersionIndex; j >= firstElementIndex; j--)
                {
                    // A stop leaves the loop and keeps the versions already built. A pause blocks
                    // in WaitOne until it is resumed, then this version is processed.
                    if (_psi.StopSignaled) { break; }
                    if (_psi.PausedSignaled) { WaitOne(); }
                    try
                    {
                        var version = versions[j] as JsonObject;
                        // When version export is off, only the newest version is processed. The
                        // loop breaks on reaching the next older one.
                        if (!_customOptions.ExportVersions)
                        {
                            if (j < lastVersionIndex) { break; }
                        }
                        // A missing or malformed locked flag or version number throws. The catch
                        // at the end of this iteration handles it, so only this version is skipped
                        // and the loop moves on to older ones.
                        var locked = bool.Parse(version["locked"].ToString());
                        var versionNumber = int.Parse(version["version_number"].ToString());
                        var versionNumberName = version["version_number_name"].ToString();
                        // Every version gets the same file name. They differ by the version number
                        // name and by an object URL built with that version's number.
                        var document = new Document(parent, FileUtil.GetValidFileSystemName(uniqueName), ExporterUtilities.GetObjectUrl(_url, itemId.ToString(), versionNumber, subType, LiveLinkScope.None), propertySet, null, versionNumberName, string.Empty, false, false);

                        ExporterUtilities.SetItemPropertyValue(document, ContentServerProperty.ContentServerProperties.ItemTypeProperty, itemType);
                        ExporterUtilities.SetItemPropertyValue(document, ContentServerProperty.ContentServerProperties.ItemTypeTextProperty, ExporterUtilities.ConvertEnumToString(subType));
                        ExporterUtilities.SetItemPropertyValue(document, ContentServerProperty.ContentServerProperties.IdProperty, itemId);
                        ExporterUtilities.SetItemPropertyValueFromJsonObject(document, ContentServerProperty.ContentServerProperties.FileSizeProperty, version, "file_size");
                        ExporterUtilities.SetItemPropertyValue(document, ContentServerProperty.ContentServerProperties.FileName, FileUtil.GetValidFileSystemName(version["file_name"].ToString()));
                        ExporterUtilities.SetItemPropertyValueFromJsonObject(document, ContentServerProperty.ContentServerProperties.FileType, version, "file_type");
                        ExporterUtilities.SetItemPropertyValue(document, ContentServerProperty.ContentServerProperties.TitleProperty, FileUtil.GetValidFileSystemName(name));
                        // The created date is always read from versions[0], the first array entry,
                        // whichever version is being built, while the newest version is the last
                        // entry.
                        ExporterUtilities.SetItemPropertyValueFromJsonObject(document, ContentServerProperty.ContentServerProperties.CreatedProperty, (JsonObject)versions[0], "create_date");
                        var versionModified = DateTime.Parse(version["modify_date"].ToString());
                        // Only the newest version uses the main document's modify date. If the
                        // document's metadata changed after its last version was added, the later
                        // document date is used.
                        if (j == lastVersionIndex)
                        {
                            var documentModified = DateTime.Parse(mainDocument["modify_date"].ToString());
                            ExporterUtilities.SetItemPropertyValue(document, ContentServerProperty.ContentServerProperties.ModifiedProperty, documentModified > versionModified ? documentModified : versionModified);
                            // Reservation data is set only on the newest version and only when the
                            // option is on. The reserving user and date are added only when the
                            // item is reserved.
                            if (_customOptions.ExportReservationRelatedMetaData)
                            {
                                ExporterUtilities.SetItemPropertyValue(document, ContentServerProperty.ContentServerProperties.ReservedProperty, reserved);
                                if (reserved)
                                {
                                    ExporterUtilities.SetItemPropertyValue(document, ContentServerProperty.ContentServerProperties.ReservedByProperty, reservedUserId);
                                    ExporterUtilities.SetItemPropertyValue(document, ContentServerProperty.ContentServerProperties.ReservedDateProperty, reservedDate);
                                }
                            }
                        }
                        else
                        {
                            // Older versions keep their own modify date.
                            ExporterUtilities.SetItemPropertyValue(document, ContentServerProperty.ContentServerProperties.ModifiedProperty, versionModified);
                        }
                        // Created-by also comes from the first array entry. Modified-by, owner id
                        // and owned-by below all come from this version's owner_id.
                        ExporterUtilities.SetItemPropertyValueFromJsonObject(document, ContentServerProperty.ContentServerProperties.CreatedByProperty, (JsonObject)versions[0], "owner_id");
                        ExporterUtilities.SetItemPropertyValueFromJsonObject(document, ContentServerProperty.ContentServerProperties.ModifiedByProperty, version, "owner_id");
                        ExporterUtilities.SetItemPropertyValueFromJsonObject(document, ContentServerProperty.ContentServerProperties.OwnerIdProperty, version, "owner_id");
                        ExporterUtilities.SetItemPropertyValue(document, ContentServerProperty.ContentServerProperties.DescriptionProperty, descriptionGeneral);
                        ExporterUtilities.SetItemPropertyValueFromJsonObject(document, ContentServerProperty.ContentServerProperties.VersionDescriptionProperty, version, "description");
                        ExporterUtilities.SetItemPropertyValueFromJsonObject(document, ContentServerProperty.ContentServerProperties.OwnedByProperty, version, "owner_id");
                        ExporterUtilities.SetItemPropertyValue(document, ContentServerProperty.ContentServerProperties.ParentIdProperty, parentId);
                        ExporterUtilities.SetItemPropertyValue(document, ContentServerProperty.ContentServerProperties.ParentFolderNameProperty, parent.Name);
                        ExporterUtilities.SetItemPropertyValue(document, ContentServerProperty.ContentServerProperties.FolderPathProperty, parent.Path);
                        ExporterUtilities.SetItemPropertyValue(document, ContentServerProperty.ContentServerProperties.DownloadUrlProperty, ExporterUtilities.GetObjectDownloadUrl(_url, itemId, versionNumber));
                        // Lock date and user are read only for versions flagged as locked.
                        if (locked)
                        {
                            ExporterUtilities.SetItemPropertyValueFromJsonObject(document, ContentServerProperty.ContentServerProperties.LockedDateProperty, version, "locked_date");
                            ExporterUtilities.SetItemPropertyValueFromJsonObject(document, ContentServerProperty.ContentServerProperties.LockedUserIdProperty, version, "locked_user_id");
                        }
                        ExporterUtilities.SetItemPropertyValueFromJsonObject(document, ContentServerProperty.ContentServerProperties.MimeTypeProperty, version, "mime_type");
                        ExporterUtilities.SetItemPropertyValueFromJsonObject(document, ContentServerProperty.ContentServerProperties.ProviderIdProperty, version, "provider_id");
                        ExporterUtilities.SetItemPropertyValueFromJsonObject(document, ContentServerProperty.ContentServerProperties.ProviderNameProperty, version, "provider_name");

                        ExporterUtilities.SetItemPropertyValueFromJsonObject(document, ContentServerProperty.ContentServerProperties.VersionIdProperty, version, "version_id");
                        ExporterUtilities.SetItemPropertyValue(document, ContentServerProperty.ContentServerProperties.VersionNumberProperty, versionNumber);
                        ExporterUtilities.SetItemPropertyValueFromJsonObject(document, ContentServerProperty.ContentServerProperties.VersionMajorNumberProperty, version, "version_number_major");
                        ExporterUtilities.SetItemPropertyValueFromJsonObject(document, ContentServerProperty.ContentServerProperties.VersionMinorNumberProperty, version, "version_number_minor");
                        ExporterUtilities.SetItemPropertyValue(document, ContentServerProperty.ContentServerProperties.VolIdProperty, volumeId);
                        // The audit trail is fetched separately for each version document.
                        if (_customOptions.ExportAuditTrail)
                        {
                            var auditTrail = GetObjectAuditTrail(document);
                            ExporterUtilities.SetItemPropertyValue(document, ContentServerProperty.ContentServerProperties.AuditTrailProperty, auditTrail);
                        }
                        if (_customOptions.ExportRmAttributes)
                        {
                            GetObjectRmAttributes(document);
                        }

                        // Categories need the option turned on, a registered category set, and a
                        // property set different from the item type's base set.
                        var itemBasePropertySet = ExporterUtilities.GetItemBasePropertySet(itemType);
                        var hasOwnPropertySet = propertySet.Id != itemBasePropertySet.Id;

                        if (_customOptions.ExportCategoriesAndAttributes && categorized && hasOwnPropertySet)
                        {
                            // Each version gets the same caller-supplied categories and attribute
                            // values. The Category property joins the names with ":".
                            ExporterUtilities.SetItemPropertyValue(document, ContentServerProperty.ContentServerProperties.CategoryProperty, string.Join(":", categories));
                            ExporterUtilities.SetItemPropertyValue(document, ContentServerProperty.ContentServerProperties.CategoriesProperty, categories.ToArray());

                            foreach (var item in attributePropertyValuePairForCurrentItem)
                            {
                                ExporterUtilities.SetItemPropertyValue(document, item.Key, item.Value);
                            }
                        }
                        if (_customOptions.ExportClassifications)
                        {
                            var itemClassifications = GetItemClassifications(document);
                            // The classifications property is added to the property set that all
                            // versions share, once for each version exported while the option is
                            // on.
                            propertySet.AddProperty(ContentServerProperty.ContentServerProperties.ClassificationsProperty);
                            ExporterUtilities.SetItemPropertyValue(document, ContentServerProperty.ContentServerProperties.ClassificationsProperty, itemClassifications);
                        }
                        // The document is added before its comments, but the final sort decides
                        // the order that is returned.
                        list.Add(document);

                        // Comments are fetched only for the newest version, so each document's
                        // comments are exported once.
                        if (_customOptions.ExportComments && j == lastVersionIndex)
                        {
                            var commentItems = PulseModuleCommentUtilities.CallUrlForComments(_url, _cookieContainer, document, _duplicateItemsId, _executionReport);
                            list.AddRange(commentItems);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure in one version is logged as a warning and reported as an
                        // error, and the loop continues with the next older version.
                        Log.WriteLine(LogLevel.Warning, LogName, $"Could not get Versions of {ExporterUtilities.ConvertEnumToString(subType).ToString()} '{name}': {itemId}", ex);
                        _executionReport.AddEntry(ExecutionReportEntryType.Error, $"Could not get Versions of {ExporterUtilities.ConvertEnumToString(subType).ToString()} '{name}': {itemId}", ex);
                    }
                }
            }
            catch (Exception ex)
            {
                // This catches failures before the loop, such as the request, the JSON parse or
                // naming. The list is still empty at that point, and it is returned as it stands.
                Log.WriteLine(LogLevel.Warning, LogName, $"Could not get Versions of {ExporterUtilities.ConvertEnumToString(subType).ToString()} '{name}': {itemId}", ex);
                _executionReport.AddEntry(ExecutionReportEntryType.Error, $"Could not get Versions of {ExporterUtilities.ConvertEnumToString(subType).ToString()} '{name}': {itemId}", ex);
            }
            Log.WriteLine(LogLevel.Debug, LogName, "Extracted Versions of the " + ExporterUtilities.ConvertEnumToString(subType).ToString() + " '{0}': {1}", name, itemId);
            // The result is sorted by name. LINQ's OrderBy is stable, so versions that share the
            // same name keep their newest-first order.
            return list.OrderBy(i => i.Name).ToArray();
        }
    }
}
