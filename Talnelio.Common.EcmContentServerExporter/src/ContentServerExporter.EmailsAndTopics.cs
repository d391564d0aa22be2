/*
 * Turns Content Server REST data for emails and discussion topics into exporter items.
 * ExtractEmail gets one node's JSON from its caller and reads the email header fields from one of
 * three JSON layouts. It then builds a Document with a file-safe, unique name and sets its base
 * and email properties, plus audit, category, classification and RM properties as the custom
 * options ask, before adding it to the caller's list. GetTopicItems makes its own requests, paging
 * through the Topic children of a discussion node with the authenticated ticket and building one
 * DataItem per topic. Both check the shared stop and pause signals, and both log item failures as
 * warnings, add them to the execution report and carry on.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using RestSharp;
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
        #region Private Sub-Routines (Functions)

        /// <summary>
        /// Builds one email Document from a node's JSON and appends it to emails. The return value
        /// is true only when a stop was signalled on entry; success and skipped emails both return
        /// false, so callers can read true as "stop enumerating". docContentServerSubType is used
        /// only in warning text.
        /// </summary>
        private bool ExtractEmail(ContentServerSubType docContentServerSubType, Folder parent, JsonObject documentObjectResult, int parentId, List<Item> emails)
        {
            // Checked before any parsing, so a stop costs nothing; a pause blocks in WaitOne until
            // resumed.
            if (_psi.StopSignaled) return true;
            if (_psi.PausedSignaled) WaitOne();

            // This line sits outside every try, so an exception here reaches the caller instead of
            // becoming a warning.
            var data = (JsonObject)documentObjectResult["data"];

            string cc;
            string to;
            string subject;
            string from;
            DateTime sentDateTime;
            DateTime receivedDateTime;
            // prop and objectName are read in the catch blocks below, so C# definite assignment
            // needs them set up front; hasAttachments stays false in the flat layout, which has no
            // attachment field.
            var hasAttachments = false;
            JsonObject prop = null;
            string objectName = null;
            try
            {
                // The flat email_* layout is used only when data has neither key; if either key is
                // present the nested layout is assumed, and an emailproperties object that is
                // absent or null makes that branch throw into the fallback.
                if (!data.ContainsKey("emailproperties") && !data.ContainsKey("hasattachments"))
                {
                    prop = data;
                    // The flat layout has no cc field, so cc is always empty here.
                    cc = string.Empty;
                    to = prop["email_to"] != null ? prop["email_to"].ToString() : string.Empty;
                    subject = prop["email_subject"] != null ? prop["email_subject"].ToString() : string.Empty;
                    from = prop["email_from"] != null ? prop["email_from"].ToString() : string.Empty;
                    // ParseExact needs exactly this shape, with T taken literally:
                    // "2021-03-04T09:15:00" parses, while fractional seconds or an offset such as
                    // "Z" throw. A null value becomes DateTime.MinValue.
                    sentDateTime =  prop["email_sent_date"] != null ? DateTime.ParseExact(prop["email_sent_date"].ToString(), "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture) : DateTime.MinValue;
                    receivedDateTime = prop["email_received_date"] != null ? DateTime.ParseExact(prop["email_received_date"].ToString(), "yyyy-MM-ddTHH:mm:ss",CultureInfo.InvariantCulture) : DateTime.MinValue;
                }
                else
                {
                    prop = (JsonObject)data["properties"];
                    var emailProps = (JsonObject)data["emailproperties"];
                    hasAttachments = bool.Parse(emailProps["hasattachments"].ToString());
                    cc = emailProps["cc"] != null ? emailProps["cc"].ToString() : string.Empty;
                    to = emailProps["to"] != null ? emailProps["to"].ToString() : string.Empty;
                    subject = emailProps["subject"] != null ? emailProps["subject"].ToString() : string.Empty;
                    from = emailProps["from"] != null ? emailProps["from"].ToString() : string.Empty;
                    sentDateTime =  emailProps["sentdate"] != null ? DateTime.ParseExact(emailProps["sentdate"].ToString(), "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture) : DateTime.MinValue;
                    receivedDateTime = emailProps["receiveddate"] != null ? DateTime.ParseExact(emailProps["receiveddate"].ToString(), "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture) : DateTime.MinValue;
                }
            }
            catch (Exception)
            {
                // This fallback runs when either branch above throws, for example when a date has
                // a time-zone suffix or hasattachments is not "true" or "false". It expects
                // emailproperties to be a JSON string holding a "Properties" object with
                // capitalised keys. prop is whatever object was assigned before the failure. When
                // this block throws too, the email is skipped with a warning.
                try
                {
                    var jObj = SimpleJson.DeserializeObject<JsonObject>(prop["emailproperties"].ToString());
                    var emailProp = (JsonObject)jObj["Properties"];
                    // HasAttachments is a number in this layout: "0" gives false and any positive
                    // count such as "3" gives true.
                    hasAttachments = int.Parse(emailProp["HasAttachments"].ToString()) > 0;
                    cc = emailProp["CC"] != null ? emailProp["CC"].ToString() : string.Empty;
                    to = emailProp["To"] != null ? emailProp["To"].ToString() : string.Empty;
                    subject = emailProp["Subject"] != null ? emailProp["Subject"].ToString() : string.Empty;
                    from = emailProp["From"] != null ? emailProp["From"].ToString() : string.Empty;
                    sentDateTime = emailProp["SentDate"] != null ? DateTime.ParseExact(emailProp["SentDate"].ToString(), "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture) : DateTime.MinValue;
                    receivedDateTime = emailProp["ReceivedDate"] != null ? DateTime.ParseExact(emailProp["ReceivedDate"].ToString(), "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture) : DateTime.MinValue;
                }
                catch (Exception e)
                {
                    // The message names the folder rather than the email, because objectName has
                    // not been read yet.
                    Log.WriteLine(LogLevel.Warning, LogName, "Could not get " + ExporterUtilities.ConvertEnumToString(docContentServerSubType) + " of folder '" + parent.Name + "': " + parentId + " using REST API V2", e);
                    _executionReport.AddEntry(ExecutionReportEntryType.ItemWarning, "Could not get " + ExporterUtilities.ConvertEnumToString(docContentServerSubType) + " of folder '" + parent.Name + "': " + parentId + " using REST API V2", e);
                    // false here means "skip this email and keep going", not "stop".
                    return false;
                }
            }

            
            // Everything below is in one try: any failure leaves the email out of emails and only
            // adds a warning. When the failure comes before the name is read, objectName is null
            // and adds nothing to the warning text.
            try
            {
                #region Get Item identifiers
                var id = int.Parse(prop["id"].ToString());
                // The name is made file-system safe before its extension is checked, so the
                // comparison below sees the cleaned name.
                objectName = FileUtil.GetValidFileSystemName(prop["name"].ToString());
                var extensionString = Path.GetExtension(objectName);
                var calculatedExtension = string.Empty;
                try
                {
                    var mimeType = prop["mime_type"].ToString();
                    // An unknown MIME type gives null and goes to the catch, like a missing one.
                    calculatedExtension = "." + (MimeTypeMap.GetExtensionFromMimeType(mimeType) ?? throw new ArgumentException("Unknown MIME type " + mimeType));
                }
                catch
                {
                    // When the MIME type gives no extension, .msg is used only if the parent is an
                    // email folder; otherwise calculatedExtension stays empty. A parent type that
                    // does not parse throws out of this catch into the outer one, and the email is
                    // skipped.
                    if (int.Parse(parent.GetPropertyValue(ContentServerProperty.ContentServerProperties.ItemTypeProperty).ToString()) == (int)ContentServerSubType.EmailFolder)
                    {
                        calculatedExtension = ".msg";
                    }
                }

                // Example: "Weekly sync" with ".msg" calculated becomes "Weekly sync.msg", and
                // "Weekly sync.msg" is left as is. The comparison is case-sensitive, so
                // "Notes.MSG" becomes "Notes.MSG.msg". An empty calculated extension appends
                // nothing.
                if (extensionString != calculatedExtension)
                {
                    objectName += calculatedExtension;
                }
                var type = int.Parse(prop["type"].ToString());
                string versionNumber;
                try
                {
                    // A null or unreadable wnd_version falls back to "0"; it is kept as text and
                    // not parsed for emails.
                    versionNumber = prop["wnd_version"] != null ? prop["wnd_version"].ToString() : "0";
                }
                catch (Exception)
                {
                    versionNumber = "0";
                }

                #endregion

                #region Get property set and custom properties

                // These start empty and are passed to GetItemCustomPropertySetAndValues; only the
                // Categories block below reads them.
                var categories = new List<string>();
                var customProperties = new Dictionary<Property, object>();
                // The duplicate check that follows runs on the name with its final extension. The
                // Title set below therefore gets the unique name, while FileName copies the raw
                // JSON name.
                var itemPropertySet = GetItemCustomPropertySetAndValues(id, objectName, type, categories, customProperties, ContentServerProperty.ContentServerProperties.CategoriesProperty);

                //get valid name if any duplicate
                objectName = ExporterUtilities.CheckDuplicateNameAndGetUnUsedName(parent, objectName, _executionReport);
                #endregion

                #region create the PES item
                // The object URL is built with version 0, whereas topics pass their parsed version
                // number.
                var documentItem = new Document(parent, objectName, ExporterUtilities.GetObjectUrl(_url, id.ToString(), 0, (ContentServerSubType) type, LiveLinkScope.None), itemPropertySet, null, versionNumber, string.Empty, false, false);
                Log.WriteLine(LogLevel.Trace, LogName, "GetEmailItems(): propertySet id: {0} and property name: {1}",
                    itemPropertySet.Id, itemPropertySet.DisplayNameProperty);
                #region Base Properties
                ExporterUtilities.SetItemPropertyValueFromJsonObject(documentItem, ContentServerProperty.ContentServerProperties.FileName, prop, "name");
                ExporterUtilities.SetItemPropertyValue(documentItem, ContentServerProperty.ContentServerProperties.ParentFolderNameProperty, parent.Name);
                ExporterUtilities.SetItemPropertyValue(documentItem, ContentServerProperty.ContentServerProperties.AttachmentsProperty, hasAttachments);
                ExporterUtilities.SetItemPropertyValue(documentItem, ContentServerProperty.ContentServerProperties.FolderPathProperty, parent.Path);
                ExporterUtilities.SetItemPropertyValue(documentItem, ContentServerProperty.ContentServerProperties.IdProperty, id);
                ExporterUtilities.SetItemPropertyValue(documentItem, ContentServerProperty.ContentServerProperties.ItemTypeProperty, type);
                ExporterUtilities.SetItemPropertyValue(documentItem, ContentServerProperty.ContentServerProperties.ItemTypeTextProperty, ExporterUtilities.ConvertEnumToString((ContentServerSubType)type));
                try
                {
                    // If reading size throws, 1024 is stored instead so the item still has a size.
                    ExporterUtilities.SetItemPropertyValueFromJsonObject(documentItem, ContentServerProperty.ContentServerProperties.FileSizeProperty, prop, "size");
                }
                catch (Exception)
                {
                    ExporterUtilities.SetItemPropertyValue(documentItem, ContentServerProperty.ContentServerProperties.FileSizeProperty, 1024);
                }
                ExporterUtilities.SetItemPropertyValue(documentItem, ContentServerProperty.ContentServerProperties.VersionNumberProperty, versionNumber);
                ExporterUtilities.SetItemPropertyValue(documentItem, ContentServerProperty.ContentServerProperties.TitleProperty, objectName);
                ExporterUtilities.SetItemPropertyValueFromJsonObject(documentItem, ContentServerProperty.ContentServerProperties.CreatedProperty, prop, "create_date");
                ExporterUtilities.SetItemPropertyValueFromJsonObject(documentItem, ContentServerProperty.ContentServerProperties.ModifiedProperty, prop, "modify_date");
                ExporterUtilities.SetItemPropertyValueFromJsonObject(documentItem, ContentServerProperty.ContentServerProperties.DescriptionProperty, prop, "description");
                // Emails take owner and user fields from the *_user_id keys; topics below read
                // wnd_owner, wnd_createdby and wnd_modifiedby instead.
                ExporterUtilities.SetItemPropertyValueFromJsonObject(documentItem, ContentServerProperty.ContentServerProperties.OwnedByProperty, prop, "owner_user_id");
                ExporterUtilities.SetItemPropertyValueFromJsonObject(documentItem, ContentServerProperty.ContentServerProperties.CreatedByProperty, prop, "create_user_id");
                ExporterUtilities.SetItemPropertyValueFromJsonObject(documentItem, ContentServerProperty.ContentServerProperties.ModifiedByProperty, prop, "modify_user_id");
                ExporterUtilities.SetItemPropertyValue(documentItem, ContentServerProperty.ContentServerProperties.ParentIdProperty, parentId);
                ExporterUtilities.SetItemPropertyValueFromJsonObject(documentItem, ContentServerProperty.ContentServerProperties.VolIdProperty, prop, "volume_id");
                #endregion
                #region EMail Properties
                // These come from whichever layout parsed above; absent values are empty strings
                // and DateTime.MinValue.
                ExporterUtilities.SetItemPropertyValue(documentItem, ContentServerProperty.ContentServerProperties.ToProperty, to);
                ExporterUtilities.SetItemPropertyValue(documentItem, ContentServerProperty.ContentServerProperties.SubjectProperty, subject);
                ExporterUtilities.SetItemPropertyValue(documentItem, ContentServerProperty.ContentServerProperties.CcProperty, cc);
                ExporterUtilities.SetItemPropertyValue(documentItem, ContentServerProperty.ContentServerProperties.FromProperty, from);
                ExporterUtilities.SetItemPropertyValue(documentItem, ContentServerProperty.ContentServerProperties.SentProperty, sentDateTime);
                ExporterUtilities.SetItemPropertyValue(documentItem, ContentServerProperty.ContentServerProperties.ReceivedProperty, receivedDateTime);
                #endregion
                #region AuditTrail Properties
                // The audit trail is fetched only when the option is on, and GetObjectAuditTrail
                // receives the partly built item.
                if (_customOptions.ExportAuditTrail)
                {
                    var auditTrail = GetObjectAuditTrail(documentItem);
                    ExporterUtilities.SetItemPropertyValue(documentItem, ContentServerProperty.ContentServerProperties.AuditTrailProperty, auditTrail);
                }
                #endregion

                #region Categories

                // Categories are written only when all three hold: the option is on, the item's
                // property set id is in _categoryPropertySets, and that set is not the base set
                // for the item type. An email on the base set gets no category values even with
                // the option on.
                var hasCategory = _categoryPropertySets.ContainsKey(itemPropertySet.Id);
                var basePropertySet = ExporterUtilities.GetItemBasePropertySet(type);
                var hasCustomPropertySet = itemPropertySet.Id != basePropertySet.Id;
                if (_customOptions.ExportCategoriesAndAttributes && hasCategory && hasCustomPropertySet)
                {
                    // CategoryProperty gets one colon-joined string, for example ["A","B"] gives
                    // "A:B", while CategoriesProperty gets the same names as an array.
                    ExporterUtilities.SetItemPropertyValue(documentItem, ContentServerProperty.ContentServerProperties.CategoryProperty,
                        string.Join(":", categories));

                    ExporterUtilities.SetItemPropertyValue(documentItem, ContentServerProperty.ContentServerProperties.CategoriesProperty,
                        categories.ToArray());
                    foreach (var customProperty in customProperties)
                    {
                        ExporterUtilities.SetItemPropertyValue(documentItem, customProperty.Key, customProperty.Value);
                    }

                }
                #endregion

                #region classifications

                if (_customOptions.ExportClassifications)
                {
                    var itemClassifications = GetItemClassifications(documentItem);
                    // The classifications property is added to this item's property set before its
                    // value is set on the item.
                    itemPropertySet.AddProperty(ContentServerProperty.ContentServerProperties.ClassificationsProperty);
                    ExporterUtilities.SetItemPropertyValue(documentItem,
                        ContentServerProperty.ContentServerProperties.ClassificationsProperty,
                        itemClassifications);
                }

                #endregion

                #region RM Attributes
                if (_customOptions.ExportRmAttributes)
                {
                    GetObjectRmAttributes(documentItem);
                }
                #endregion
                // The item is added only after every step above has succeeded.
                emails.Add(documentItem);
                #endregion
            }
            catch (Exception e)
            {
                Log.WriteLine(LogLevel.Warning, LogName, "Could not get " + ExporterUtilities.ConvertEnumToString(docContentServerSubType) + " " + objectName + " of folder '" + parent.Name + "': " + parentId + " using REST API V2", e);
                _executionReport.AddEntry(ExecutionReportEntryType.ItemWarning, "Could not get " + ExporterUtilities.ConvertEnumToString(docContentServerSubType) + " " + objectName + " of folder '" + parent.Name + "': " + parentId + " using REST API V2", e);
            }

            // Reached both after success and after a caught failure.
            return false;
        }

        /// <summary>
        /// Lists the Topic children of a discussion folder page by page through REST API v1 and
        /// returns them as DataItems. The array is empty when nothing could be read, and exceptions
        /// while reading a page are also recorded on parent.
        /// </summary>
        private IEnumerable<Item> GetTopicItems(Folder parent, PropertyValuePair[] filters, bool useOrCondition, int numberOfItems)
        {
            var items = new List<Item>();
            var client = GetRestClient();
            // The parent's Id property must hold an integer; otherwise this throws before any
            // request and outside every try.
            var parentId = int.Parse(parent.GetPropertyValue(ContentServerProperty.ContentServerProperties.IdProperty).ToString());
            Log.WriteLine(LogLevel.Information, LogName, "Creating Topic of the Discussion '{0}': {1}", parent.Name, parentId);
            // One request object is reused for all pages; only the page parameter changes between
            // calls.
            var req = new RestRequest("/api/v1/nodes/" + parentId + "/nodes");
            req.AddHeader("Content-Type", "application/x-www-form-urlencoded");
            req.AddHeader("OTCSTICKET", _tokenHelper.AuthenticatedToken);
            // where_type limits the children to the Topic subtype, and fields is sent twice so the
            // response carries both data and page_total.
            req.AddParameter("where_type", (int) ContentServerSubType.Topic);
            req.AddParameter("extra", "false");
            req.AddParameter("limit", PageLimit);
            req.AddParameter("fields", "data");
            req.AddParameter("fields", "page_total");
            int currentPage = 1;
            // Starting at -1 means that if the first page fails before page_total is read, the
            // check 2 <= -1 ends paging after one attempt.
            int maxPages = -1;
            do
            {
                // A stop inside the topic loop below only leaves that loop; this check then ends
                // paging on the next pass.
                if (_psi.StopSignaled) break;
                if (_psi.PausedSignaled) WaitOne();

                // AddOrUpdateParameter replaces the previous page value instead of adding a second
                // one.
                req.AddOrUpdateParameter("page", currentPage);
                try
                {
                    IRestResponse res = client.GetWithTokenRetry(req, _tokenHelper, _apiRetryAttempts);
                    // A non-OK status ends paging. It is logged with the response body but, unlike
                    // an exception, it is not added to the execution report and does not mark
                    // parent as failed.
                    if (!res.StatusCode.Equals(HttpStatusCode.OK))
                    {
                        Log.WriteLine(LogLevel.Warning, LogName,
                            "Could not get Topic of Discussion '" + parent.Name + "': " + parentId + ", " + ExporterUtilities.ResponseStatusErrorCode(res.StatusCode) + ", " + res.ErrorMessage, new Exception(res.Content));
                        break;
                    }
                    var jsonResponse = SimpleJson.DeserializeObject<JsonObject>(res.Content);
                    // page_total is re-read from every page. Example: page_total 3 gives requests
                    // for pages 1, 2 and 3, after which currentPage is 4 and the loop ends;
                    // page_total 0 stops after page 1.
                    maxPages = int.Parse(jsonResponse["page_total"].ToString());
                    foreach (JsonObject jsonDocObject in (JsonArray)jsonResponse["data"])
                    {
                        if (_psi.StopSignaled) break;
                        if (_psi.PausedSignaled) WaitOne();

                        // The name is read before the per-topic try so the warning can include it;
                        // if this read throws, the page-level catch handles it and the rest of
                        // that page is skipped.
                        var name = jsonDocObject["name"].ToString();
                        try
                        {
                            var id = int.Parse(jsonDocObject["id"].ToString());
                            var type = int.Parse(jsonDocObject["type"].ToString());
                            var hasChildren = bool.Parse(jsonDocObject["container"].ToString());
                            var size = int.Parse(jsonDocObject["size"].ToString());
                            var versionNumber = jsonDocObject["wnd_version"] != null ? jsonDocObject["wnd_version"].ToString() : "0";
                            // versionNumber must be an integer string here, since it is parsed for
                            // the object and download URLs; a value that does not parse skips this
                            // topic with a warning.
                            var dataItem = new DataItem(parent, FileUtil.GetValidFileSystemName(name), ExporterUtilities.GetObjectUrl(_url, id.ToString(), int.Parse(versionNumber), (ContentServerSubType) type, LiveLinkScope.None),
                                ContentServerProperty.ContentServerPropertiesSets.CustomizedTopicPropertySet, id.ToString(), parentId.ToString());

                            dataItem.InheritSecurity = true;

                            // A topic counts as having attachments only when it is a container
                            // with size above zero: container true with size 0 gives false.
                            if (hasChildren && size > 0)
                            {
                                ExporterUtilities.SetItemPropertyValue(dataItem, ContentServerProperty.ContentServerProperties.AttachmentsProperty, true);
                            }
                            else
                            {
                                ExporterUtilities.SetItemPropertyValue(dataItem, ContentServerProperty.ContentServerProperties.AttachmentsProperty, false);
                            }
                            ExporterUtilities.SetItemPropertyValueFromJsonObject(dataItem, ContentServerProperty.ContentServerProperties.IdProperty, jsonDocObject, "id");
                            ExporterUtilities.SetItemPropertyValueFromJsonObject(dataItem, ContentServerProperty.ContentServerProperties.VolIdProperty, jsonDocObject, "volume_id");
                            ExporterUtilities.SetItemPropertyValue(dataItem, ContentServerProperty.ContentServerProperties.ItemTypeProperty, type);
                            // Title uses the same cleaned name as the DataItem, while Id and VolId
                            // are copied from the JSON.
                            ExporterUtilities.SetItemPropertyValue(dataItem, ContentServerProperty.ContentServerProperties.TitleProperty, FileUtil.GetValidFileSystemName(jsonDocObject["name"].ToString()));
                            ExporterUtilities.SetItemPropertyValueFromJsonObject(dataItem, ContentServerProperty.ContentServerProperties.CreatedProperty, jsonDocObject, "create_date");
                            ExporterUtilities.SetItemPropertyValueFromJsonObject(dataItem, ContentServerProperty.ContentServerProperties.ModifiedProperty, jsonDocObject, "modify_date");
                            ExporterUtilities.SetItemPropertyValueFromJsonObject(dataItem, ContentServerProperty.ContentServerProperties.DescriptionProperty, jsonDocObject, "description");
                            ExporterUtilities.SetItemPropertyValueFromJsonObject(dataItem, ContentServerProperty.ContentServerProperties.OwnedByProperty, jsonDocObject, "wnd_owner");
                            ExporterUtilities.SetItemPropertyValueFromJsonObject(dataItem, ContentServerProperty.ContentServerProperties.CreatedByProperty, jsonDocObject, "wnd_createdby");
                            ExporterUtilities.SetItemPropertyValueFromJsonObject(dataItem, ContentServerProperty.ContentServerProperties.ModifiedByProperty, jsonDocObject, "wnd_modifiedby");
                            ExporterUtilities.SetItemPropertyValue(dataItem, ContentServerProperty.ContentServerProperties.ParentIdProperty, parentId);
                            ExporterUtilities.SetItemPropertyValue(dataItem, ContentServerProperty.ContentServerProperties.ParentFolderNameProperty, parent.Name);
                            ExporterUtilities.SetItemPropertyValue(dataItem, ContentServerProperty.ContentServerProperties.FolderPathProperty, parent.Path);
                            ExporterUtilities.SetItemPropertyValue(dataItem, ContentServerProperty.ContentServerProperties.ItemTypeTextProperty, ExporterUtilities.ConvertEnumToString((ContentServerSubType)type));
                            ExporterUtilities.SetItemPropertyValue(dataItem, ContentServerProperty.ContentServerProperties.DownloadUrlProperty,
                                ExporterUtilities.GetObjectDownloadUrl(_url, id, int.Parse(versionNumber)));

                            #region AuditTrail Properties
                            // As for emails, the audit trail is fetched only when the option is
                            // on, using the partly built item.
                            if (_customOptions.ExportAuditTrail)
                            {
                                var auditTrail = GetObjectAuditTrail(dataItem);
                                ExporterUtilities.SetItemPropertyValue(dataItem, ContentServerProperty.ContentServerProperties.AuditTrailProperty, auditTrail);
                            }
                            #endregion

                            items.Add(dataItem);
                        }
                        catch (Exception e)
                        {
                            // A failing topic is reported and skipped; the other topics on the
                            // page are still processed.
                            Log.WriteLine(LogLevel.Warning, LogName, "Could not get Topic " + name + " of Discussion '" + parent.Name + "': " + parentId, e);
                            _executionReport.AddEntry(ExecutionReportEntryType.ItemWarning, "Could not get Topic " + name + " of Discussion '" + parent.Name + "': " + parentId, e);
                        }
                    }
                }
                catch (Exception e)
                {
                    // A page-level failure marks parent as not fully exported and keeps the
                    // message, but paging continues with the next page if page_total was already
                    // read.
                    Log.WriteLine(LogLevel.Warning, LogName, "Could not get Topic of Discussion '" + parent.Name + "': " + parentId, e);
                    _executionReport.AddEntry(ExecutionReportEntryType.ItemWarning, "Could not get Topic of Discussion '" + parent.Name + "': " + parentId, e);
                    parent.IsSucessFullyExported = false;
                    parent.ErrorMessage = e.Message;
                }
                currentPage += 1;
            } while (currentPage <= maxPages);
            Log.WriteLine(LogLevel.Trace, LogName, "Created Topic of the Discussion '{0}': {1}", parent.Name, parentId);

            // Topics gathered before a stop or a failure are still returned.
            return items.ToArray();
        }
        #endregion
    }
}
