/*
 * Pulls attachment lists, security entities and single items from the Content Server REST API,
 * writes the global ACL export, and handles pause, resume and stop for the exporter. Every REST
 * call carries the OTCSTICKET header from _tokenHelper and goes through GetWithTokenRetry with
 * _apiRetryAttempts. Paged endpoints are read page by page until the reported page_total is
 * reached. Failures inside the request loops are logged and added to _executionReport instead of
 * propagating, so callers can get partial, empty or null results. The _psi signal object is set by
 * Pause and Resume, and the long-running loops here read it to stop or wait.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using HtmlAgilityPack;
using PuppeteerSharp;
using RestSharp;
using RestSharp.Authenticators;
using Talnelio.Common.EcmContentServerExporter.ContentServerProperty;
using Talnelio.Common.EcmContentServerExporter.CustomOptionsWizard;
using Talnelio.Common.EcmContentServerExporter.Utilities;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmExporter.Interfaces;
using Talnelio.Common.ExecutionReport;
using File = System.IO.File;
using Group = Talnelio.Common.EcmExporter.Group;
using User = Talnelio.Common.EcmExporter.User;
using Talnelio.Common.Logging;

namespace Talnelio.Common.EcmContentServerExporter
{
    public partial class ContentServerExporter : PauseAndResume, IEcmXmlStoreExporter, ISecurityExporter
    {
        /// <summary>
        /// Lists the document, text document, XML DTD and email children of the item as Attachment
        /// objects, fetched page by page and returned ordered by Title. A child whose fields cannot
        /// be read is logged and skipped. A page that throws is logged and the next page is still
        /// tried.
        /// </summary>
        public IEnumerable<Attachment> GetDesktopAttachmentsOfItem(Item item)
        {
            var attachments = new List<Attachment>();

            // The item's Id property must parse as an int, and this parse sits outside any try, so
            // a missing or non-numeric id throws to the caller.
            var id = int.Parse(item.GetPropertyValue(ContentServerProperty.ContentServerProperties.IdProperty).ToString());
            Log.WriteLine(LogLevel.Debug, LogName, "Extracting Desktop Attachment(s) of the Item '{0}': {1}", item.Name, id);
            var restClient = GetRestClient();
            var restRequest = new RestRequest($"/api/v1/nodes/{id}/nodes");
            restRequest.AddHeader("Content-Type", "application/x-www-form-urlencoded");
            restRequest.AddHeader("OTCSTICKET", _tokenHelper.AuthenticatedToken);

            // Each where_type call adds its own value to the request, so all four subtypes are
            // sent.
            restRequest.AddParameter("where_type", (int)ContentServerSubType.Document);
            restRequest.AddParameter("where_type", (int)ContentServerSubType.TextDocument);
            restRequest.AddParameter("where_type", (int)ContentServerSubType.XMLDTD);
            restRequest.AddParameter("where_type", (int)ContentServerSubType.Email);
            restRequest.AddParameter("extra", "false");
            restRequest.AddParameter("limit", PageLimit);
            restRequest.AddParameter("fields", "data");
            // Only the data and page_total parts are asked for, and they are the only parts read
            // below.
            restRequest.AddParameter("fields", "page_total");

            int page = 1;
            // -1 means no page count is known yet. If page 1 throws, page becomes 2 and 2 <= -1 is
            // false, so the loop ends after one try. With page_total 3, pages 1, 2 and 3 are
            // requested and the loop stops when page reaches 4.
            var totalPages = -1;

            do
            {
                // AddOrUpdateParameter replaces the page value on the reused request instead of
                // adding a second page parameter.
                restRequest.AddOrUpdateParameter("page", page);
                try
                {
                    var response = restClient.GetWithTokenRetry(restRequest, _tokenHelper, _apiRetryAttempts);

                    if (!response.StatusCode.Equals(HttpStatusCode.OK))
                    {
                        Log.WriteLine(LogLevel.Error, LogName, "Could not get attachments of '" + item.Name + "': " + id + ", " + response.StatusCode.ResponseStatusErrorCode() + ", " + response.ErrorMessage, new Exception(response.Content));
                        // A non-OK status ends paging and keeps the attachments from earlier
                        // pages; this case is only logged, with no execution report entry.
                        break;
                    }

                    var jsonObj = SimpleJson.DeserializeObject<JsonObject>(response.Content);
                    totalPages = int.Parse(jsonObj["page_total"].ToString());
                    var data = (JsonArray)jsonObj["data"];

                    foreach (var jsonObjectPropertiesData in data.Cast<JsonObject>())
                    {
                        var fileName = jsonObjectPropertiesData["name"].ToString();
                        try
                        {
                            // All of these fields must be present, and the parsed ones must be
                            // numeric; any failure throws and the catch below skips this child
                            // without adding it.
                            var subId = int.Parse(jsonObjectPropertiesData["id"].ToString());
                            var type = int.Parse(jsonObjectPropertiesData["type"].ToString());
                            var volumeId = jsonObjectPropertiesData["volume_id"].ToString();
                            var description = jsonObjectPropertiesData["description"] == null ? string.Empty : jsonObjectPropertiesData["description"].ToString();
                            var createDate = jsonObjectPropertiesData["create_date"].ToString();
                            var modifyDate = jsonObjectPropertiesData["modify_date"].ToString();
                            var ownerId = int.Parse(jsonObjectPropertiesData["wnd_owner"].ToString());
                            var createdBy = int.Parse(jsonObjectPropertiesData["wnd_createdby"].ToString());
                            var modifiedBy = int.Parse(jsonObjectPropertiesData["wnd_modifiedby"].ToString());
                            var originalId = int.Parse(jsonObjectPropertiesData["original_id"].ToString());
                            // The name is passed through GetValidFileSystemName, and the child's
                            // node id, as a string, is the third argument.
                            var attachment = new Attachment(
                                FileUtil.GetValidFileSystemName(fileName),
                                "",
                                subId.ToString()
                            );

                            attachments.Add(attachment);
                        }
                        catch (Exception e)
                        {
                            Log.WriteLine(LogLevel.Error, LogName, "Could not get attachment '" + fileName + "' of '" + item.Name + "': " + id, e);
                            _executionReport.AddEntry(ExecutionReportEntryType.Error, "Could not get attachment '" + fileName + "' of '" + item.Name + "': " + id, e);
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.WriteLine(LogLevel.Error, LogName, "Could not get attachments of '" + item.Name + "': " + id, e);
                    _executionReport.AddEntry(ExecutionReportEntryType.Error, "Could not get attachments of '" + item.Name + "': " + id, e);
                }

                // page advances even after a caught exception, so a failed page is not retried
                // here.
                page++;
            } while (page <= totalPages);

            Log.WriteLine(LogLevel.Info, LogName, "Extracted Desktop Attachment(s) of the Item '{0}': {1}", item.Name, id);
            return attachments.OrderBy(i => i.Title).ToArray();
        }

        /// <summary>
        /// Builds an HTML fragment with one anchor per line for the item's alias and task children.
        /// A non-OK response or any exception on any page discards the links gathered so far and
        /// returns an empty string.
        /// </summary>
        public string GetCsAttachmentsOfItem(Item item)
        {
            var attachmentLinks = new StringBuilder();

            var id = int.Parse(item.GetPropertyValue(ContentServerProperty.ContentServerProperties.IdProperty).ToString());
            Log.WriteLine(LogLevel.Debug, LogName, "Extracting Content Server Attachment(s) of the Item '{0}': {1}", item.Name, id);
            var restClient = GetRestClient();
            var restRequest = new RestRequest($"/api/v1/nodes/{id}/nodes");
            restRequest.AddHeader("Content-Type", "application/x-www-form-urlencoded");
            restRequest.AddHeader("OTCSTICKET", _tokenHelper.AuthenticatedToken);
            restRequest.AddParameter("where_type", (int)ContentServerSubType.Alias);
            restRequest.AddParameter("where_type", (int)ContentServerSubType.Task);
            restRequest.AddParameter("extra", "false");
            restRequest.AddParameter("limit", PageLimit);
            restRequest.AddParameter("fields", "data");
            restRequest.AddParameter("fields", "page_total");
            // The links of every page are read; page 1 gives the page count.
            var totalPages = 1;

            try
            {
                // totalPages is reassigned from each response, so the loop bound follows the count
                // the server reports.
                for (var page = 1; page <= totalPages; page++)
                {
                    restRequest.AddOrUpdateParameter("page", page);
                    var response = restClient.GetWithTokenRetry(restRequest, _tokenHelper, _apiRetryAttempts);

                    if (!response.StatusCode.Equals(HttpStatusCode.OK))
                    {
                        Log.WriteLine(LogLevel.Error, LogName, "Could not get content server attachments of '" + item.Name + "': " + id + ", " + response.StatusCode.ResponseStatusErrorCode() + ", " + response.ErrorMessage, new Exception(response.Content));
                        return string.Empty;
                    }

                    var jsonObj = SimpleJson.DeserializeObject<JsonObject>(response.Content);
                    totalPages = int.Parse(jsonObj["page_total"].ToString());
                    var objData = (JsonArray)jsonObj["data"];

                    // An empty data array ends paging even if page_total reports more pages.
                    if (objData.Count == 0)
                    {
                        break;
                    }

                    foreach (var objDatum in objData)
                    {
                        var objDatumOriginalId = int.Parse(((JsonObject)objDatum)["original_id"].ToString());
                        var objDatumId = int.Parse(((JsonObject)objDatum)["id"].ToString());
                        var objDatumName = ((JsonObject)objDatum)["name"].ToString();
                        var objDatumType = int.Parse(((JsonObject)objDatum)["type"].ToString());
                        // The URL is built from original_id, not id, with the child's own subtype;
                        // for example, a row with original_id 42 and type Alias makes GetObjectUrl
                        // receive "42" and ContentServerSubType.Alias.
                        var generatedUrl = ExporterUtilities.GetObjectUrl(_url, objDatumOriginalId.ToString(), 0, (ContentServerSubType)objDatumType, LiveLinkScope.None);
                        // Only the name is HTML-encoded; the URL goes into the single-quoted href
                        // exactly as GetObjectUrl returns it.
                        var attachmentLink = "<a href = '" + generatedUrl + "'>" + WebUtility.HtmlEncode(objDatumName) + "</a>";

                        attachmentLinks.AppendLine(attachmentLink);
                    }
                }

                Log.WriteLine(LogLevel.Info, LogName, "Extracted Content Server Attachment(s) of the Item '{0}': {1}", item.Name, id);
                return attachmentLinks.ToString();
            }
            catch (Exception e)
            {
                Log.WriteLine(LogLevel.Error, LogName, "Could not get content server attachments of '" + item.Name + "': " + id, e);
                _executionReport.AddEntry(ExecutionReportEntryType.Error, "Could not get content server attachments of '" + item.Name + "': " + id, e);
            }

            return string.Empty;
        }

        /// <summary>
        /// Raised by PauseAndResumeDelegate.
        /// </summary>
        public event PauseAndResumeDelegate pauseAndResumeEvent;

        /// <summary>
        /// Writes indented UTF-16 XML: an exportData root with an exportSpec attribute, an ecm
        /// element with this exporter's name and the application version, then all roles, then all
        /// security entities. FileMode.Create replaces an existing file, and FileShare.ReadWrite
        /// lets other handles open it during writing.
        /// </summary>
        public void ExportGlobalAcl(string filename)
        {
            using (Stream stream = File.Open(filename, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
            {
                var xw = new XmlTextWriter(stream, Encoding.Unicode) { Formatting = Formatting.Indented };

                xw.WriteStartDocument();
                xw.WriteStartElement("exportData");
                xw.WriteAttributeString("exportSpec", ExportSpecData);
                xw.WriteStartElement("ecm");
                xw.WriteAttributeString("type", Name);
                xw.WriteAttributeString("version", Application.ProductVersion);
                xw.WriteEndElement();
                xw.WriteStartElement("roles");
                foreach (var role in GetAllRoles())
                {
                    role.WriteXml(xw);
                }
                xw.WriteEndElement();
                xw.WriteStartElement("entities");
                // Unless the CSV option is set, GetAllSecurityEntities makes paged REST calls
                // here, including one member lookup per group member.
                foreach (var entity in GetAllSecurityEntities())
                {
                    entity.WriteXml(xw);
                }
                xw.WriteEndElement();
                xw.WriteEndElement();
                xw.WriteEndDocument();
                // Close flushes the writer before the using block disposes the stream. If an
                // exception occurs earlier, the stream is still disposed but the writer is never
                // closed.
                xw.Close();
            }
        }


        /// <summary>
        /// Returns users and groups. With ExportSecuritiesUsingCsv set, it returns the values in
        /// _securityEntityCache without any REST call. Otherwise it pages through /api/v2/members,
        /// skips deleted and Unknown entries, and resolves group members. A stop signal ends the
        /// walk early with a partial list.
        /// </summary>
        public IEnumerable<SecurityEntity> GetAllSecurityEntities()
        {
            if (_customOptions.ExportSecuritiesUsingCsv)
            {
                return _securityEntityCache.Values;
            }

            Log.WriteLine(LogLevel.Debug, LogName, "Fetching Security Entities using REST API V2");

            var restClient = GetRestClient();
            var restRequest = new RestRequest("/api/v2/members");
            restRequest.AddHeader("Content-Type", "application/x-www-form-urlencoded");
            restRequest.AddHeader("OTCSTICKET", _tokenHelper.AuthenticatedToken);
            restRequest.AddParameter("limit", 20);

            var page = 1;
            // -1 means no page count is known yet, so a first page that throws ends the loop after
            // one try.
            var totalPages = -1;
            var entities = new List<SecurityEntity>();

            do
            {
                // Checked before each page. The TakeWhile below checks again before each row, so a
                // stop mid-page ends the row loop, page advances, and this check breaks on the
                // next pass.
                if (_psi.StopSignaled)
                {
                    break;
                }

                restRequest.AddOrUpdateParameter("page", page);
                try
                {
                    var response = restClient.GetWithTokenRetry(restRequest, _tokenHelper, _apiRetryAttempts);

                    if (!response.StatusCode.Equals(HttpStatusCode.OK))
                    {
                        Log.WriteLine(LogLevel.Error, LogName, "Unable to fetch Security Entities using REST API V2", ", " + response.StatusCode.ResponseStatusErrorCode() + ", " + response.ErrorMessage, new Exception(response.Content));
                        // A non-OK status returns the entities gathered from earlier pages; this
                        // case is only logged, not added to the execution report.
                        return entities;
                    }

                    var jsonObj = SimpleJson.DeserializeObject<JsonObject>(response.Content);
                    var data = (JsonArray)jsonObj["results"];
                    // In this v2 response the page count is nested under collection.paging, while
                    // the v1 node listings above read page_total at the top level.
                    totalPages = int.Parse(((JsonObject)((JsonObject)jsonObj["collection"])["paging"])["page_total"].ToString());

                    foreach (var jsonObjectPropertiesData in data.Cast<JsonObject>().TakeWhile(jsonObjectPropertiesData => !_psi.StopSignaled))
                    {
                        try
                        {
                            var jsonObjectProperties = (JsonObject)((JsonObject)jsonObjectPropertiesData["data"])["properties"];

                            // Deleted members are skipped without logging.
                            if (bool.Parse(jsonObjectProperties["deleted"].ToString()))
                            {
                                continue;
                            }

                            var id = jsonObjectProperties["id"].ToString();
                            var type = jsonObjectProperties["type_name"].ToString();
                            var name = jsonObjectProperties["name"].ToString();

                            var displayName = name;

                            string email = null;

                            // User and EXTERNAL_USER both become User objects. type_name is
                            // compared with the enum descriptions, so it must match those texts
                            // exactly.
                            if (type == ExporterUtilities.GetEnumDescription(EntityType.User) || type == ExporterUtilities.GetEnumDescription(EntityType.EXTERNAL_USER))
                            {
                                var fullName = ExporterUtilities.GetUserFullName(jsonObjectProperties["first_name"]?.ToString(),
                                    jsonObjectProperties["middle_name"]?.ToString(),
                                    jsonObjectProperties["last_name"]?.ToString());

                                // If GetUserFullName returns an empty string or "N/A", displayName
                                // stays the login name.
                                if (!string.IsNullOrEmpty(fullName) && fullName != "N/A")
                                {
                                    displayName = fullName;
                                }
                                try
                                {
                                    // A missing business_email gives an empty string; email stays
                                    // null only if this lookup throws.
                                    email = jsonObjectProperties["business_email"] != null ? jsonObjectProperties["business_email"].ToString() : string.Empty;
                                }
                                catch (Exception e)
                                {
                                    Log.WriteLine(LogLevel.Warning, LogName, "Unable to retrieve email of '{0}': {1} using REST API V1,", name, id, e);
                                }

                                var user = new User(id, name, displayName, email);

                                entities.Add(user);
                            }
                            else
                            {
                                if (type == ExporterUtilities.GetEnumDescription(EntityType.Unknown))
                                {
                                    Log.WriteLine(LogLevel.Warning, LogName,
                                        "'" + ExporterUtilities.GetEnumDescription(EntityType.Unknown) + "' type entity '{0}': '{1}' is not supported in exporter as now", name, id);
                                    continue;
                                }

                                // For groups, displayName is still the plain name, and the third
                                // argument is empty.
                                var group =
                                    new Group(id,
                                        displayName, "");

                                // External groups are added to the result without members.
                                if (type == ExporterUtilities.GetEnumDescription(EntityType.EXTERNAL_GROUP))
                                {
                                    //not supported 
                                    Log.WriteLine(LogLevel.Warning, LogName, "API doesn't support '" + ExporterUtilities.GetEnumDescription(EntityType.EXTERNAL_GROUP) + "' '{0}': '{1}' to get members",
                                        name, id);
                                    entities.Add(group);
                                    continue;
                                }

                                // Each member id is resolved by a separate GetEntityDetails call.
                                // A null result, or a member that ContainsMember already finds in
                                // the group, is not added.
                                var groupMemberIds = GetGroupMemberIds(group.Id);

                                foreach (var memberId in groupMemberIds)
                                {
                                    var member = GetEntityDetails(memberId);

                                    if (member != null && !group.ContainsMember(member, this, true))
                                    {
                                        group.AddMember(member);
                                    }
                                }
                                entities.Add(group);
                            }
                        }
                        catch (Exception e)
                        {
                            Log.WriteLine(LogLevel.Error, LogName,
                                "Unable to fetch Security Entity using REST API V2", e);
                            _executionReport.AddEntry(ExecutionReportEntryType.Error, "Unable to fetch Security Entity using REST API V2", e);
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.WriteLine(LogLevel.Error, LogName, "Unable to fetch Security Entities using REST API V2", e);
                    _executionReport.AddEntry(ExecutionReportEntryType.Error, "Unable to fetch Security Entities using REST API V2", e);
                }

                page++;
            } while (page <= totalPages);

            Log.WriteLine(LogLevel.Info, LogName, "Fetched Security Entities using REST API V2");

            return entities;
        }

        public IEnumerable<Role> GetAllRoles()
        {
            // Delegates to GetRoles.
            return GetRoles();
        }

        /// <summary>
        /// The pause flag is set while _psi is locked, and PauseAll runs after the lock is
        /// released. Loops such as GetItemUsingId read PausedSignaled and block in WaitOne.
        /// </summary>
        public void Pause()
        {
            lock (_psi)
            {
                _psi.SignalPause();
            }

            PauseAll();
        }

        /// <summary>
        /// Mirrors Pause: the resume flag is set under the lock on _psi, then ResumeAll runs
        /// outside it.
        /// </summary>
        public void Resume()
        {
            lock (_psi)
            {
                _psi.SignalResume();
            }

            ResumeAll();
        }

        /// <summary>
        /// The null-conditional makes this a no-op when the event has no subscribers.
        /// </summary>
        public void PauseAndResumeDelegate()
        {
            pauseAndResumeEvent?.Invoke();
        }

        /// <summary>
        /// Fetches one node by id and turns it into items under parent. It returns null when stop
        /// is signaled, when the subtype is neither Document nor Email, or on an exception. It
        /// returns an empty list on a non-OK response or a container node. Otherwise it returns the
        /// list filled by ExtractDocuments or ExtractEmail.
        /// </summary>
        private IEnumerable<Item> GetItemUsingId(int id, Folder parent)
        {
            var items = new List<Item>();

            var restClient = GetRestClient();
            Log.WriteLine(LogLevel.Debug, LogName, "Creating item using id '{0}'", id);
            // parentId comes from the parent folder's Id property, not from the node's parent_id,
            // and it is what the extract helpers receive.
            var parentId = int.Parse(parent.GetPropertyValue(ContentServerProperties.IdProperty).ToString());
            var restRequest = new RestRequest($"/api/v1/nodes/{id}");
            restRequest.AddHeader("Content-Type", "application/x-www-form-urlencoded");
            restRequest.AddHeader("OTCSTICKET", _tokenHelper.AuthenticatedToken);
            restRequest.AddParameter("extra", "false");
            restRequest.AddParameter("limit", PageLimit);
            restRequest.AddParameter("fields", "data");

            // Stop is checked before the request is sent; a pause blocks in WaitOne until resumed.
            if (_psi.StopSignaled)
            {
                return null;
            }
            if (_psi.PausedSignaled)
            {
                WaitOne();
            }
            try
            {
                var response = restClient.GetWithTokenRetry(restRequest, _tokenHelper, _apiRetryAttempts);

                if (!response.StatusCode.Equals(HttpStatusCode.OK))
                {
                    Log.WriteLine(LogLevel.Error, LogName, "Could not get item with Id: '" + id + ", " + response.StatusCode.ResponseStatusErrorCode() + ", " + response.ErrorMessage, new Exception(response.Content));
                    return items;
                }

                var jsonObj = SimpleJson.DeserializeObject<JsonObject>(response.Content);

                var data = (JsonObject)jsonObj["data"];

                // Checked again after the response, so a pause requested during the call blocks
                // before extraction.
                if (_psi.PausedSignaled)
                {
                    WaitOne();
                }

                var name = data["name"].ToString();

                var isContainer = bool.Parse(data["container"].ToString());

                if (isContainer)
                {
                    Log.WriteLine(LogLevel.Error, LogName, $@"Could not get item using ID {id}, it's a container");

                    return items;
                }

                try
                {
                    // parent_id must parse, or the inner catch logs the error and the method
                    // returns null.
                    var csParentId = int.Parse(data["parent_id"].ToString());

                    var csSubType = (ContentServerSubType)Convert.ToInt32(data["type"]);
                    switch (csSubType)
                    {
                        case ContentServerSubType.Document:
                            {
                                // Documents get an empty property array and false. name is passed
                                // by ref, so ExtractDocuments can change it.
                                var properties = new PropertyValuePair[0];
                                ExtractDocuments(csSubType, parent, properties, false, data, items, parentId, ref name);
                                return items;
                            }
                        case ContentServerSubType.Email:
                            {
                                // Email extraction receives the whole response object, not only
                                // its data part.
                                ExtractEmail(csSubType, parent, jsonObj, parentId, items);
                                return items;
                            }
                        // Any other subtype leaves the switch and reaches the final null return
                        // without a log entry.
                        default:
                            break;
                    }
                }
                catch (Exception e)
                {
                    Log.WriteLine(LogLevel.Error, LogName, "Could not get item using ID " + id, e);
                    _executionReport.AddEntry(ExecutionReportEntryType.Error, "Could not get item using ID " + id, e);
                }
            }
            catch (Exception e)
            {
                Log.WriteLine(LogLevel.Error, LogName, "Could not get item using ID " + id, e);
                _executionReport.AddEntry(ExecutionReportEntryType.Error, "Could not get item using ID " + id, e);
            }

            return null;
        }
    }
}
