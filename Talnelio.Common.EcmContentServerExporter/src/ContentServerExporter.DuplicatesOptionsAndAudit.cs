/*
 * Builds an alias-type document item that stands in for a duplicate Content Server container, and
 * exposes the exporter's interface members for views, init, stop, connection testing and custom
 * options. The document item is filled from the node's JSON, and missing user fields are taken
 * from the parent folder. Depending on the custom options it also gets an audit-trail text and
 * category attributes. Two helpers call per-node REST endpoints, one for paged audit entries and
 * one for records management classifications. Both share the _tokenHelper ticket, the
 * _apiRetryAttempts count and the _psi pause/stop signals, and they log REST failures and record
 * them in _executionReport instead of throwing them.
 */
namespace Talnelio.Common.EcmContentServerExporter
{
    using global::Talnelio.Common.EcmContentServerExporter.CustomOptionsWizard;
    using global::Talnelio.Common.EcmContentServerExporter.Utilities;
    using global::Talnelio.Common.EcmExporter;
    using global::Talnelio.Common.EcmExporter.Interfaces;
    using global::Talnelio.Common.EcmExporterWizard;
    using PuppeteerSharp;
    using RestSharp;
    using System;
    using System.Collections;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using Talnelio.Common.ExecutionReport;

    public partial class ContentServerExporter : PauseAndResume, IEcmXmlStoreExporter, ISecurityExporter
    {
        /// <summary>
        /// Creates a Document under parent that represents the duplicate container as a link and
        /// marks it as an Alias. Returns true once every property is set. Any exception, including
        /// a missing JSON key or an unparsable type, is logged as a warning and makes the method
        /// return false. The jsonObject passed in is changed in place when user fields are replaced
        /// with the parent's values.
        /// </summary>
        bool DuplicateContainerAsLink(Folder parent, int id, string originalFolderName, string uniqueFolderName, PropertySet propertySet, RestSharp.JsonObject jsonObject, List<string> categories, Dictionary<Property, object> attributePropertyValuePairForCurrentItem)
        {
            Talnelio.Common.Logging.Log.WriteLine(Talnelio.Common.Logging.LogLevel.Debug, LogName, "DuplicateContainerAsLink(): propertySet id: {0} and property name: {1}", propertySet.Id, propertySet.DisplayNameProperty);

            try
            {
                // The numeric node type picks the URL form and the base property set further down;
                // a non-numeric value throws into the catch and gives false.
                var type = int.Parse(jsonObject["type"].ToString());
                // The item URL is built from this derived id, while the printed URL, the download
                // URL and IdProperty keep the raw id.
                var uniqueId = ExporterUtilities.GetUniqueIdForDuplicateItem(id.ToString(), _duplicateItemsId);

                var itemUrl = ExporterUtilities.GetObjectUrl(_url, uniqueId, 1, (ContentServerSubType)type);
                var printUrl = ExporterUtilities.GetObjectUrl(_url, id.ToString(), 0, (ContentServerSubType)type);

                // A Document is used even for a container source; the item type properties below
                // give it the Alias subtype.
                var item = new Document(parent, uniqueFolderName, itemUrl, propertySet);
                ExporterUtilities.SetItemPropertyValue(item, ContentServerProperty.ContentServerProperties.ItemTypeProperty, (int)ContentServerSubType.Alias);
                // Links get a fixed size of 1024 rather than a size read from the JSON.
                ExporterUtilities.SetItemPropertyValue(item, ContentServerProperty.ContentServerProperties.FileSizeProperty, 1024);
                ExporterUtilities.SetItemPropertyValue(item, ContentServerProperty.ContentServerProperties.ItemTypeTextProperty, ExporterUtilities.ConvertEnumToString(ContentServerSubType.Alias));
                ExporterUtilities.SetItemPropertyValue(item, ContentServerProperty.ContentServerProperties.IdProperty, id);
                ExporterUtilities.SetItemPropertyValue(item, ContentServerProperty.ContentServerProperties.TitleProperty, uniqueFolderName);
                ExporterUtilities.SetItemPropertyValueFromJsonObject(item, ContentServerProperty.ContentServerProperties.CreatedProperty, jsonObject, "create_date");
                ExporterUtilities.SetItemPropertyValueFromJsonObject(item, ContentServerProperty.ContentServerProperties.ModifiedProperty, jsonObject, "modify_date");
                ExporterUtilities.SetItemPropertyValueFromJsonObject(item, ContentServerProperty.ContentServerProperties.DescriptionProperty, jsonObject, "description");
                // When the owner equals the UnKnownFeature sentinel, the parent's "Owned By" value
                // is used instead; if the parent has no such property, null is written into the
                // JSON.
                if (jsonObject["wnd_owner"].ToString() == UnKnownFeature)
                {
                    var parentFolderOwner = parent.Properties.FirstOrDefault(a => a.Property.Title == "Owned By")?.Value;
                    jsonObject["wnd_owner"] = parentFolderOwner;
                }
                ExporterUtilities.SetItemPropertyValueFromJsonObject(item, ContentServerProperty.ContentServerProperties.OwnedByProperty, jsonObject, "wnd_owner");
                // Created-by uses the same sentinel fallback, here to the parent's "Created By"
                // property.
                if (jsonObject["wnd_createdby"].ToString() == UnKnownFeature)
                {
                    var parentFolderCreatedBy = parent.Properties.FirstOrDefault(a => a.Property.Title == "Created By")?.Value;
                    jsonObject["wnd_createdby"] = parentFolderCreatedBy;
                }
                ExporterUtilities.SetItemPropertyValueFromJsonObject(item, ContentServerProperty.ContentServerProperties.CreatedByProperty, jsonObject, "wnd_createdby");
                // Modified-by uses the same sentinel fallback, here to the parent's "Modified By"
                // property.
                if (jsonObject["wnd_modifiedby"].ToString() == UnKnownFeature)
                {
                    var parentFolderModifiedBy = parent.Properties.FirstOrDefault(a => a.Property.Title == "Modified By")?.Value;
                    jsonObject["wnd_modifiedby"] = parentFolderModifiedBy;
                }
                ExporterUtilities.SetItemPropertyValueFromJsonObject(item, ContentServerProperty.ContentServerProperties.ModifiedByProperty, jsonObject, "wnd_modifiedby");
                ExporterUtilities.SetItemPropertyValueFromJsonObject(item, ContentServerProperty.ContentServerProperties.VolIdProperty, jsonObject, "volume_id");
                ExporterUtilities.SetItemPropertyValue(item, ContentServerProperty.ContentServerProperties.ParentIdProperty, parent.Id);
                ExporterUtilities.SetItemPropertyValue(item, ContentServerProperty.ContentServerProperties.ParentFolderNameProperty, parent.Name);
                ExporterUtilities.SetItemPropertyValue(item, ContentServerProperty.ContentServerProperties.FolderPathProperty, parent.Path);
                ExporterUtilities.SetItemPropertyValue(item, ContentServerProperty.ContentServerProperties.UrlProperty, printUrl);
                ExporterUtilities.SetItemPropertyValue(item, ContentServerProperty.ContentServerProperties.DownloadUrlProperty, ExporterUtilities.GetObjectDownloadUrl(_url, id));
                ExporterUtilities.SetItemPropertyValue(item, ContentServerProperty.ContentServerProperties.AttachmentsProperty, false);

                // Audit trails cost one or more paged REST calls per item, so they are fetched
                // only when the option is on.
                if (_customOptions.ExportAuditTrail == true)
                {
                    var auditTrail = GetObjectAuditTrail(item);
                    ExporterUtilities.SetItemPropertyValue(item, ContentServerProperty.ContentServerProperties.AuditTrailProperty, auditTrail);
                }

                // Category data is written only when the option is on, the property set is
                // registered in _categoryPropertySets, and the set differs from the base set for
                // this node type.
                var containsCategory = _categoryPropertySets.ContainsKey(propertySet.Id);
                var itemBasePropertySet = ExporterUtilities.GetItemBasePropertySet(type);
                var hasOwnPropertySet = propertySet.Id != itemBasePropertySet.Id;
                if (_customOptions.ExportCategoriesAndAttributes == true && containsCategory && hasOwnPropertySet)
                {
                    // Categories are stored twice: joined with colons (for example ["A","B"] gives
                    // "A:B") and as an array.
                    ExporterUtilities.SetItemPropertyValue(item, ContentServerProperty.ContentServerProperties.CategoryProperty, string.Join(":", categories));
                    ExporterUtilities.SetItemPropertyValue(item, ContentServerProperty.ContentServerProperties.CategoriesProperty, categories.ToArray());
                    foreach (var pair in attributePropertyValuePairForCurrentItem)
                    {
                        ExporterUtilities.SetItemPropertyValue(item, pair.Key, pair.Value);
                    }
                }
                // Marks the item as produced while crawling folders, not in a later item pass.
                item.IsCreatedDuringFolderCrawl = true;
            }
            catch (Exception ex)
            {
                Talnelio.Common.Logging.Log.WriteLine(Talnelio.Common.Logging.LogLevel.Warning, LogName, $"Duplicate container '{originalFolderName}': {id}, failed to create as a link", ex);
                return false;
            }

            return true;
        }
        /// <summary>
        /// No views are offered, so callers get null rather than an empty array.
        /// </summary>
        public EcmView[] GetViews()
        {
            return null;
        }

        /// <summary>
        /// Needs no setup and always reports success.
        /// </summary>
        public bool Init()
        {
            return true;
        }

        /// <summary>
        /// A paused export is resumed first, so workers waiting in WaitOne can continue and reach
        /// their StopSignaled checks.
        /// </summary>
        public IExecutionReport Stop()
        {
            if (_psi.PausedSignaled)
            {
                Resume();
            }

            // SignalStop runs under a lock on _psi, which serialises it with any other code that
            // locks the same object.
            lock (_psi)
            {
                _psi.SignalStop();
            }

            // The stop note is added to the shared report, and that same report instance is
            // returned.
            _executionReport.AddEntry(ExecutionReportEntryType.Information, "Execution stopped by user");

            return _executionReport;
        }

        /// <summary>
        /// Reports the stored connection state and makes no new request. When disconnected it
        /// returns false with the saved _errorMessage, or a default text if none was saved.
        /// </summary>
        public bool TestConnection(out string errorMessage)
        {
            if (IsConnected == false)
            {
                errorMessage = string.IsNullOrEmpty(_errorMessage) == false
                    ? _errorMessage
                    : "Could not connect to Content Server.";

                return false;
            }

            errorMessage = string.Empty;
            // IsConnected is true at this point, so this returns true.
            return IsConnected;
        }

        public CustomOptionsWizardPanel[] GetCustomOptionsPanels(object options)
        {
            // Each call makes a new panel and keeps it in _customOptionsPanel, replacing any
            // earlier one.
            _customOptionsPanel = new WizardPanelCustomOptions(options);

            return new CustomOptionsWizardPanel[]
            {
                _customOptionsPanel
            };
        }

        public bool SupportsCustomOptions
        {
            get { return true; }
        }

        public object CustomOptions
        {
            get
            {
                return _customOptions;
            }
            set
            {
                // The as cast gives null for null or for any other type, so the field is cleared
                // before the ArgumentException is thrown.
                _customOptions = value as CustomOptions;

                if (_customOptions == null)
                {
                    throw new ArgumentException("Value is not of type CustomOptions", "value");
                }
            }
        }

        /// <summary>
        /// The getter requires _customOptions to be set already. The setter ignores null and keeps
        /// the current options; any other string replaces them with the deserialized result.
        /// </summary>
        public string CustomOptionsData
        {
            get
            {
                return _customOptions.Serialize();
            }

            set
            {
                if (value == null)
                {
                    return;
                }

                _customOptions = CustomOptionsWizard.CustomOptions.Deserialize(value);
            }
        }

        public string ExportSpecData { get; set; }

        public bool SupportsPauseResume
        {
            get { return true; }
        }

        public bool SuportsPartialMigration
        {
            get { return true; }
        }

        /// <summary>
        /// These partial-migration settings are plain stored values with no checks in this class.
        /// </summary>
        public string[] FoldersToExport { get; set; }

        public string PreviousRePortLoacation { get; set; }

        public bool IsPartialMigration { get; set; }

        /// <summary>
        /// Pages through /api/v1/nodes/{id}/audit and returns one line per entry in the form "name
        /// on UTC date by login". On a non-OK status it returns an empty string, and lines already
        /// gathered from earlier pages are not returned.
        /// </summary>
        private string GetObjectAuditTrail(Item item)
        {
            var sb = new StringBuilder();
            var restClient = GetRestClient();
            // The id is parsed outside any try, so a non-numeric IdProperty throws to the caller.
            var id = int.Parse(item.GetPropertyValue(ContentServerProperty.ContentServerProperties.IdProperty).ToString());
            Talnelio.Common.Logging.Log.WriteLine(Talnelio.Common.Logging.LogLevel.Verbose, LogName, "Fetching Audit Trial of the item '{0}': {1}", item.Name, id);

            var restResourceLink = string.Concat("/api/v1/nodes/", id.ToString(), "/audit");
            var request = new RestRequest(restResourceLink);
            request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
            // The ticket header is taken from _tokenHelper; the same helper is passed to
            // GetWithTokenRetry along with the retry count.
            request.AddHeader("OTCSTICKET", _tokenHelper.AuthenticatedToken);
            request.AddParameter("id", id);
            request.AddParameter("fields", "data");
            request.AddParameter("limit", PageLimit);
            // AddParameter adds a second fields entry rather than replacing the first, so the
            // request asks for both data and page_total.
            request.AddParameter("fields", "page_total");

            // API usues pagination to get all the data
            var nextPage = 1;
            // Starting at -1 ends the loop after page 1 if that request throws before page_total
            // is read. With page_total 3, pages 1, 2 and 3 are fetched, and nextPage 4 then stops
            // the loop.
            var totalPages = -1;

            do
            {
                // adding page parameter to get the next page, increment it in every iteration since we don't want to get the first page again
                request.AddOrUpdateParameter("page", nextPage);

                try
                {
                    // The request object is reused for every page; only the page parameter
                    // changes.
                    var response = restClient.GetWithTokenRetry(request, _tokenHelper, _apiRetryAttempts);

                    if (response.StatusCode.Equals(HttpStatusCode.OK) == false)
                    {
                        Talnelio.Common.Logging.Log.WriteLine(Talnelio.Common.Logging.LogLevel.Warning, LogName, $"Could not get AuditTrial of item '{item.Name}': {id}, {ExporterUtilities.ResponseStatusErrorCode(response.StatusCode)}, {response.ErrorMessage}", new Exception(response.Content));
                        return string.Empty;
                    }

                    var responseObject = (JsonObject)SimpleJson.DeserializeObject(response.Content, typeof(JsonObject));
                    // page_total is read again from each response, so the last successful page
                    // decides how far the loop runs.
                    totalPages = int.Parse(responseObject["page_total"].ToString());
                    var auditObjects = (JsonArray)responseObject["data"];

                    string previousUserId = null;
                    SecurityEntity securityEntity = null;
                    // TakeWhile stops taking entries as soon as a stop is signalled; a pause
                    // blocks in WaitOne before the next entry.
                    foreach (var auditObject in auditObjects.Cast<JsonObject>().TakeWhile(x => _psi.StopSignaled == false))
                    {
                        if (_psi.PausedSignaled)
                        {
                            WaitOne();
                        }

                        try
                        {
                            var auditName = auditObject["audit_name"].ToString();
                            var auditDate = DateTime.Parse(auditObject["audit_date"].ToString());
                            var userId = auditObject["user_id"].ToString();

                            // The user lookup is cached only across consecutive entries. For user
                            // ids A, A, B, A this makes three lookups.
                            if (previousUserId != userId)
                            {
                                securityEntity = GetEntityDetails(userId);
                                previousUserId = userId;
                            }

                            // Entries whose user lookup returns null are skipped without a log
                            // entry; an entity that is not a User makes the cast throw into the
                            // catch below.
                            if (securityEntity != null)
                            {
                                // The audit date is converted with TimeZoneConverter.ConvertToUtc,
                                // and each line ends with "\n".
                                sb.AppendFormat("{0} on {1} by {2}\n", auditName, TimeZoneConverter.ConvertToUtc(auditDate), ((User)securityEntity).LoginName);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A bad entry is logged and reported, and the loop goes on with the
                            // next entry on the same page.
                            Talnelio.Common.Logging.Log.WriteLine(Talnelio.Common.Logging.LogLevel.Verbose, LogName, $"Could not get AuditTrial of item '{item.Name}': {id}", ex);
                            _executionReport.AddEntry(ExecutionReportEntryType.Warning, $"Could not get AuditTrial of item '{item.Name}': {id}", ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failed page is logged and reported, but nextPage still advances, so later
                    // pages are still tried while totalPages allows.
                    Talnelio.Common.Logging.Log.WriteLine(Talnelio.Common.Logging.LogLevel.Verbose, LogName, $"Could not get AuditTrial of item '{item.Name}': {id}", ex);
                    _executionReport.AddEntry(ExecutionReportEntryType.Warning, $"Could not get AuditTrial of item '{item.Name}': {id}", ex);
                }

                nextPage++;

            } while (nextPage <= totalPages);

            Talnelio.Common.Logging.Log.WriteLine(Talnelio.Common.Logging.LogLevel.Debug, LogName, "Fetched Audit Trial of the item '{0}': {1}", item.Name, id);
            return sb.ToString();
        }

        /// <summary>
        /// Sets the records management properties directly on item and returns nothing. Item types
        /// that CanGetRmAttributes rejects are left unchanged without any request.
        /// </summary>
        private void GetObjectRmAttributes(Item item)
        {
            // Both this parse and the id parse below are outside the try, so bad values throw to
            // the caller.
            var itemType = int.Parse(item.GetPropertyValue(ContentServerProperty.ContentServerProperties.ItemTypeProperty).ToString());
            var canGetRmClassifications = ExporterUtilities.CanGetRmAttributes((ContentServerSubType)itemType);
            if (!canGetRmClassifications)
            {
                return;
            }

            var id = int.Parse(item.GetPropertyValue(ContentServerProperty.ContentServerProperties.IdProperty).ToString());

            var restClient = GetRestClient();
            Talnelio.Common.Logging.Log.WriteLine(Talnelio.Common.Logging.LogLevel.Verbose, LogName, "Fetching Record Management Classifications of the item '{0}': {1}", item.Name, id);

            var restResourceLink = string.Concat("/api/v1/nodes/", id.ToString(), "/rmclassifications");
            var request = new RestRequest(restResourceLink);
            request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
            request.AddHeader("OTCSTICKET", _tokenHelper.AuthenticatedToken);
            request.AddParameter("fields", "data");

            try
            {
                var response = restClient.GetWithTokenRetry(request, _tokenHelper, _apiRetryAttempts);

                if (response.StatusCode.Equals(HttpStatusCode.OK) == false)
                {
                    // a "Bad Request" HTTP status indicates that the node was not under records management control
                    if (response.StatusCode.Equals(HttpStatusCode.BadRequest))
                    {
                        return;
                    }

                    // Other non-OK statuses are only logged and do not add an entry to the
                    // execution report.
                    Talnelio.Common.Logging.Log.WriteLine(Talnelio.Common.Logging.LogLevel.Warning, LogName, $"Could not get RM Classifications of item '{item.Name}': {id}, {ExporterUtilities.ResponseStatusErrorCode(response.StatusCode)}, {response.ErrorMessage}", new Exception(response.Content));
                    return;
                }

                var responseObject = (JsonObject)SimpleJson.DeserializeObject(response.Content, typeof(JsonObject));
                var rmClassifications = (JsonArray)responseObject["data"];

                // API returns the array in ascending order so last element of the array is the RM data we are looking for
                var lastElementIndex = rmClassifications.Count - 1;
                // An empty data array gives lastElementIndex -1, so only a verbose log is written.
                if (lastElementIndex >= 0)
                {
                    // The scalar fields come from the last element, while names are gathered from
                    // every element. With three classifications, RmName holds three names and the
                    // file number comes from the third one.
                    var rmClassification = (JsonObject)rmClassifications[lastElementIndex];
                    var rmClassificationNames = new ArrayList();
                    // A stop signal cuts the name list short but still lets the scalar fields be
                    // written.
                    foreach (var rmAttribute in rmClassifications.Cast<JsonObject>().TakeWhile(x => _psi.StopSignaled == false))
                    {
                        rmClassificationNames.Add(rmAttribute["name"]);
                    }

                    try
                    {
                        // Names are stored as an ArrayList of the raw JSON values, in the order
                        // the API returned them.
                        ExporterUtilities.SetItemPropertyValue(item, ContentServerProperty.ContentServerProperties.RmName, rmClassificationNames);
                        ExporterUtilities.SetItemPropertyValue(item, ContentServerProperty.ContentServerProperties.RmFileNumber, rmClassification["file_number"]);
                        ExporterUtilities.SetItemPropertyValue(item, ContentServerProperty.ContentServerProperties.RmRsi, rmClassification["rsi"]);
                        ExporterUtilities.SetItemPropertyValue(item, ContentServerProperty.ContentServerProperties.RmStatus, rmClassification["status"]);
                        ExporterUtilities.SetItemPropertyValue(item, ContentServerProperty.ContentServerProperties.RmStatusDate, rmClassification["status_date"]);
                        ExporterUtilities.SetItemPropertyValue(item, ContentServerProperty.ContentServerProperties.RmEssential, rmClassification["essential"]);
                        ExporterUtilities.SetItemPropertyValue(item, ContentServerProperty.ContentServerProperties.RmOfficial, rmClassification["official"]);
                        Talnelio.Common.Logging.Log.WriteLine(Talnelio.Common.Logging.LogLevel.Debug, LogName, "Fetched Record Management Classifications of the item '{0}': {1}", item.Name, id);
                    }
                    catch (Exception ex)
                    {
                        Talnelio.Common.Logging.Log.WriteLine(Talnelio.Common.Logging.LogLevel.Verbose, LogName, $"Could not get RM Classifications of item '{item.Name}': {id}", ex);
                        _executionReport.AddEntry(ExecutionReportEntryType.Warning, $"Could not get RM Classifications of item '{item.Name}': {id}", ex);
                    }
                }
                else
                {
                    Talnelio.Common.Logging.Log.WriteLine(Talnelio.Common.Logging.LogLevel.Verbose, LogName, $"'{item.Name}': {id} has no RM Classifications");
                }

            }
            catch (Exception ex)
            {
                // Request or parsing failures are logged and reported as warnings, and the item
                // keeps whatever RM properties were already set.
                Talnelio.Common.Logging.Log.WriteLine(Talnelio.Common.Logging.LogLevel.Verbose, LogName, $"Could not get RM Classifications of item '{item.Name}': {id}", ex);
                _executionReport.AddEntry(ExecutionReportEntryType.Warning, $"Could not get RM Classifications of item '{item.Name}': {id}", ex);
            }
        }
    }
}
