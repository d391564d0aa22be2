/*
 * Static helpers for the Content Server export. They turn JSON attribute definitions and subtype
 * codes into the exporter's properties and property sets, and decide which subtypes count as
 * containers, get exported or carry permissions. They also build browse, download and host URLs,
 * and convert values before storing them on items. The public GetObjectUrl and
 * GetObjectUrlCollection methods only choose a LiveLinkAction, then hand off to private builders
 * that assemble the query string. The two public SetItemPropertyValue entry points wrap one
 * private converter and log any failure instead of rethrowing. The class keeps no mutable state of
 * its own: category property sets and used duplicate ids live in dictionaries the caller passes in
 * and keeps between calls.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using RestSharp;
using Talnelio.Common.EcmContentServerExporter.CustomOptionsWizard;
using Talnelio.Common.EcmContentServerExporter.ContentServerProperty;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.Logging;

namespace Talnelio.Common.EcmContentServerExporter.Utilities
{
    internal static class ExporterUtilities
    {
        /// <summary>
        /// Source name passed to every Log.WriteLine call in this class, so all of its log lines
        /// can be filtered together.
        /// </summary>
        const string LogName = "OpenText Content Server Exporter";

        /// <summary>
        /// Walks up the Parent chain and returns the first ancestor whose Parent is null. The loop
        /// always takes at least one step before testing, so the argument must itself have a
        /// non-null Parent.
        /// </summary>
        internal static Folder GetTopLevelParent(Folder parent)
        {
            do
            {
                parent = parent.Parent;
            }
            while (parent.Parent != null);

            return parent;
        }

        /// <summary>
        /// Replaces the character just before the last underscore with 'x'. For example, "12_3_4"
        /// has its last underscore at index 4, so index 3 changes and the result is "12_x_4". When
        /// there is no underscore, or it sits at index 0, the string comes back unchanged.
        /// </summary>
        private static string GetAttributeId(string oldAttributeId)
        {
            int lastUnderscoreIndex = oldAttributeId.LastIndexOf('_');
            StringBuilder sb = new StringBuilder(oldAttributeId);
            if(lastUnderscoreIndex > 0)
                sb[(lastUnderscoreIndex - 1)] = 'x';

            return sb.ToString();
        }
        /// <summary>
        /// Builds a Property from the definition stored under the attribute's key. When reading
        /// that definition's "name" fails, the lookup is retried with the key altered by
        /// GetAttributeId, and that altered key is used from then on. The property type is chosen
        /// in this order: a user persona first, then multi-value, then a non-empty valid_values
        /// list, then a table key lookup, and finally the numeric data type.
        /// </summary>
        internal static Property GetAttributeProperty(JsonObject definitions, KeyValuePair<string, object> attribute)
        {
            Property property;
            string key = attribute.Key;
            string title = null;
            // A missing definition or missing "name" under the original key throws and is caught
            // here, which triggers the retry with the altered key.
            try
            {
                title = ((JsonObject)definitions[key])["name"].ToString();
            }
            catch (Exception)
            {
                try
                {
                    key = GetAttributeId(attribute.Key);
                    title = ((JsonObject)definitions[key])["name"].ToString();
                }
                catch (Exception e)
                {
                    // If the altered key also fails, the error is only logged and title stays
                    // null. The reads of "type" and "multi_value" below then throw to the caller,
                    // because they sit outside any try.
                    Log.WriteLine(LogLevel.Error, LogName, "GetAttributeProperty(): bObjects1Definitions :" + definitions, e);
                }
            }
         
            // "type" is parsed as an integer and "multi_value" as a boolean from their string
            // forms, so both entries must be present in the definition.
            int type = int.Parse(((JsonObject)definitions[key])["type"].ToString());
            bool isMultiValue = bool.Parse(((JsonObject)definitions[key])["multi_value"].ToString());
            // A definition with no "persona" entry throws inside this try. The empty catch lets
            // such attributes fall through to the general type selection below.
            try
            {
                if (((JsonObject)definitions[key])["persona"].ToString() == Persona.User)
                {
                    // User attributes become Text when multi-valued and Number when single-valued,
                    // and no choices are attached.
                    if (isMultiValue)
                    {
                        property = new Property(key, title, PropertyType.Text);
                        return property;
                    }
                    property = new Property(key, title, PropertyType.Number);
                    return property;
                }
            }
            catch(Exception)
            {
            }
            // A multi-valued attribute becomes Multiselect. Its choices come from the definition's
            // valid_values, or from the attribute's own value, cast to a JsonArray, when
            // valid_values is null or empty.
            if (isMultiValue)
            {
                property = new Property(key, title, PropertyType.Multiselect);
                
                var validValues = (JsonArray)((JsonObject)definitions[key])["valid_values"]; 
                if(validValues != null && validValues.Count > 0)
                    property.Choices.AddRange(validValues);
                else
                    property.Choices.AddRange((JsonArray)attribute.Value);
            }
            else
            {
                string attrType = string.Empty;
                // A missing "attrType" leaves attrType empty, so the "10013" branch is not taken.
                try
                {
                    attrType = ((JsonObject)definitions[key])["attrType"].ToString();
                }
                catch (Exception)
                {
                }
                // valid_values is turned back into JSON text and parsed again only to count its
                // entries, so this read requires a valid_values entry to be present. A non-empty
                // list makes the attribute a Dropdown with those choices.
                if (((JsonArray)SimpleJson.DeserializeObject(((JsonObject)definitions[key])["valid_values"].ToString())).Count > 0)
                {
                    property = new Property(key, title, PropertyType.Dropdown);

                    var validValues = (JsonArray)((JsonObject)definitions[key])["valid_values"];
                    if (validValues != null && validValues.Count > 0)
                        property.Choices.AddRange(validValues);
                    else
                        property.Choices.AddRange((JsonArray)attribute.Value);
                }
                else if(attrType==((int)ATTR_TYPES.ATTR_TYPE_TABLE_KEY_LOOKUP).ToString())
                    property = new Property(key, title, PropertyType.Dropdown);

                else
                {
                    // Any unlisted type, the Text data type among them, falls back to Text.
                    switch (type)
                    {
                        case (int)ContentServerAttributeDataType.Boolean:
                            property = new Property(key, title, PropertyType.Boolean);
                            break;
                        case (int)ContentServerAttributeDataType.Date:
                            property = new Property(key, title, PropertyType.DateTime);
                            break;
                        case (int)ContentServerAttributeDataType.Category:
                            property = new Property(key, title, PropertyType.Number);
                            break;
                        default:
                            property = new Property(key, title, PropertyType.Text);
                            break;
                    }
                }

            }
            return property;
        }

        /// <summary>
        /// Extension on a raw subtype code that picks the predefined base property set for it.
        /// Folder, volume, compound document and email container all share the folder set. Any code
        /// not listed falls back to the document set, just as Document does.
        /// </summary>
        internal static PropertySet GetItemBasePropertySet(this int itemType)
        {
            switch (itemType)
            {
                case (int)ContentServerSubType.Folder:
                case (int)ContentServerSubType.Volume:
                case (int)ContentServerSubType.CompoundDocument:
                case (int)ContentServerSubType.EmailContainer:
                    return ContentServerPropertiesSets.CustomizedFolderPropertySet;
                    
                case (int)ContentServerSubType.PhysicalItem:
                    return ContentServerPropertiesSets.PhysicalItemPropertySet;
                    
                case (int)ContentServerSubType.Document:
                    return ContentServerPropertiesSets.CustomizedDocumentPropertySet;
                    
                case (int)ContentServerSubType.Email:
                    return ContentServerPropertiesSets.CustomizedMailPropertySet;
                    
                case (int)ContentServerSubType.Alias:
                    return ContentServerPropertiesSets.CustomizedAliasPropertySet;
                    
                case (int)ContentServerSubType.URL:                
                    return ContentServerPropertiesSets.CustomizedLinkPropertySet;
                    
                case (int)ContentServerSubType.Generation:
                    return ContentServerPropertiesSets.CustomizedGenerationPropertySet;
                    
                case (int)ContentServerSubType.News:
                    return ContentServerPropertiesSets.CustomizedNewsPropertySet;
                    
                case (int)ContentServerSubType.Form:
                    return ContentServerPropertiesSets.FormPropertySet;
                    
                default:
                    return ContentServerPropertiesSets.CustomizedDocumentPropertySet;
                    
            }
        }

        /// <summary>
        /// Workflow maps, workflow steps and projects never export permissions. Any other subtype
        /// is refused only when its numeric value lies between -9 and -5 inclusive: -7 gives false
        /// and -4 gives true.
        /// </summary>
        internal static bool CanExportPermission(ContentServerSubType subType)
        {
            switch (subType)
            {
                case ContentServerSubType.WorkflowMap:
                case ContentServerSubType.WorkflowStep:
                case ContentServerSubType.Project:
                    return false;
                default:
                    return (int)subType < -9 || (int)subType > -5;
            }
        }

        /// <summary>
        /// True only for the subtypes listed below, which are treated as able to hold children.
        /// Every other subtype, including unnamed numeric values, gives false.
        /// </summary>
        internal static bool IsContainer(ContentServerSubType llSubType)
        {
            switch (llSubType)
            {
                case ContentServerSubType.PhysicalItemAsContainer:
                case ContentServerSubType.InitiatedWorkflowMap:
                case ContentServerSubType.Folder:
                case ContentServerSubType.Volume:
                case ContentServerSubType.WorkflowMap:
                case ContentServerSubType.CompoundDocument:
                case ContentServerSubType.EnterpriseWorkspace:
                case ContentServerSubType.MyWorkspace:
                case ContentServerSubType.DiscussionVolume:
                case ContentServerSubType.WorkflowStep:
                case ContentServerSubType.WorkflowAttachment:
                case ContentServerSubType.ProjectWorkspace:
                case ContentServerSubType.Project:
                case ContentServerSubType.TaskList:
                case ContentServerSubType.TaskGroup:
                case ContentServerSubType.Channel:
                case ContentServerSubType.ChannelVolume:
                case ContentServerSubType.TaskListVolume:
                case ContentServerSubType.Discussion:
                case ContentServerSubType.Collection:
                case ContentServerSubType.BlogCommentsVolume:
                case ContentServerSubType.BlogComments:
                case ContentServerSubType.BlogCommentsWorkspace:
                case ContentServerSubType.IssuesVolume:
                case ContentServerSubType.PhysicalItemContainer:
                case ContentServerSubType.PhysicalItemBox:
                case ContentServerSubType.MeetingRoom:
                case ContentServerSubType.EmailContainer:
                case ContentServerSubType.EmailFolder:
                case ContentServerSubType.BusinessWorkspace:
                case ContentServerSubType.RelatedBusinessWorkspace:
                case ContentServerSubType.VirtualFolder:
                case ContentServerSubType.ProjectProfile:
                case ContentServerSubType.ProjectWorkspaces:
                case ContentServerSubType.StorageCategory:
                case ContentServerSubType.Storage:
                case ContentServerSubType.DocumentTemplateVolume:
                case ContentServerSubType.Binder:
                case ContentServerSubType.ContractFile:
                case ContentServerSubType.ContractFolder:
                case ContentServerSubType.HierarchicalStorageFolder:
                case ContentServerSubType.Forum:
                case ContentServerSubType.CommunityVolume:
                case ContentServerSubType.Community:
                case ContentServerSubType.MailArchive: 
                case ContentServerSubType.Library:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Formats the value by its name and parses it back, so the returned value equals the
        /// argument. For a number with no named member, ToString yields its digits, which
        /// Enum.Parse also accepts.
        /// </summary>
        internal static ContentServerSubType ConvertEnumToString(this ContentServerSubType docContentServerSubType)
        {
            return (ContentServerSubType) Enum.Parse(typeof (ContentServerSubType), docContentServerSubType.ToString());
        }


        /// <summary>
        /// Returns the child subtypes to fetch under a container of the given subtype, in the order
        /// they were added. Compound documents and email containers always get the same four types,
        /// whatever the options say. Task lists and groups, channels, discussions and collections
        /// each depend on a single option, so they can yield an empty list. For example, a
        /// Discussion with ExportDiscussions off yields no subtypes.
        /// </summary>
        internal static IEnumerable<ContentServerSubType> SubTypesToExport(ContentServerSubType docContentServerSubType, CustomOptions customOptions)
        {
            List<ContentServerSubType> subTypes = new List<ContentServerSubType>();
            switch (docContentServerSubType)
            {
                case ContentServerSubType.CompoundDocument:
                case ContentServerSubType.EmailContainer:
                    subTypes.Add(ContentServerSubType.Document);
                    subTypes.Add(ContentServerSubType.TextDocument);
                    subTypes.Add(ContentServerSubType.Email);
                    subTypes.Add(ContentServerSubType.Alias);
                    break;
                case ContentServerSubType.TaskList:
                case ContentServerSubType.TaskGroup:
                    if(customOptions.ExportTasksAndMilestones)
                    {
                        subTypes.Add(ContentServerSubType.Task);
                        subTypes.Add(ContentServerSubType.TaskMilestone);
                    }
                    break;
                case ContentServerSubType.Channel:
                    if(customOptions.ExportChannelsAndNews)
                    {
                        subTypes.Add(ContentServerSubType.News);
                    }
                    break;
                case ContentServerSubType.Discussion:
                    if(customOptions.ExportDiscussions)
                    {
                        subTypes.Add(ContentServerSubType.Topic);
                    }
                    break;
                case ContentServerSubType.Collection:
                    if(customOptions.ExportCollection)
                    {
                    	subTypes.Add(ContentServerSubType.Collection);
                    }
                    break;
                // Every other container always gets TextDocument and XMLDTD, plus one type for
                // each export option that is switched on.
                default:
                    subTypes.Add(ContentServerSubType.TextDocument);
                    subTypes.Add(ContentServerSubType.XMLDTD);

                    if (customOptions.ExportDocuments)
                    {
                        subTypes.Add(ContentServerSubType.Document);
                    }
                    if (customOptions.ExportAliases)
                    {
                        subTypes.Add(ContentServerSubType.Alias);
                    }
                    if (customOptions.ExportUrls)
                    {
                        subTypes.Add(ContentServerSubType.URL);
                    }
                    if (customOptions.ExportGenerations)
                    {
                        subTypes.Add(ContentServerSubType.Generation);
                    }
                    if (customOptions.ExportEmails)
                    {
                        subTypes.Add(ContentServerSubType.Email);
                    }
                    if (customOptions.ExportComments)
                    {
                        subTypes.Add(ContentServerSubType.Comment);
                    }
                    if (customOptions.ExportForms)
                    {
                        subTypes.Add(ContentServerSubType.Form);
                    }
                    break;
            }
            return subTypes;
        }

        /// <summary>
        /// The argument is compared against subtype values, not against node ids.
        /// </summary>
        internal static bool HasNoSubContainer(int parentId)
        {
            // True for exactly three subtype values; any other number gives false.
            return parentId == (int)ContentServerSubType.ITEM_FROM_CSV_FILE
                || parentId == (int)ContentServerSubType.Discussion
                || parentId == (int) ContentServerSubType.AdministrationWorkspace;
        }

        /// <summary>
        /// Decides by substring match on the message text, so a status number appearing anywhere
        /// counts. For example, "Request failed: 503" returns true. The message must not be null.
        /// </summary>
        internal static bool CanRetry(string responseMessage)
        {
           return  responseMessage.Contains(((int)HttpStatusCode.Unauthorized).ToString()) ||
                responseMessage.Contains(((int)HttpStatusCode.InternalServerError).ToString()) ||
                responseMessage.Contains(((int)HttpStatusCode.ServiceUnavailable).ToString()) ||
                responseMessage.Contains(((int)HttpStatusCode.GatewayTimeout).ToString()) ||
                responseMessage.Contains(((int)HttpStatusCode.BadGateway).ToString()) ||
                responseMessage.Contains("Unable to read data from the transport connection");
        }

        /// <summary>
        /// Turns a defined status into its member name with a fixed prefix; 404 gives "Server
        /// Response Status Error: NotFound". A number with no member in HttpStatusCode throws
        /// InvalidEnumArgumentException before any text is built.
        /// </summary>
        internal static string ResponseStatusErrorCode(this HttpStatusCode responseStatusCode)
        {
            if(!Enum.IsDefined(typeof(HttpStatusCode), responseStatusCode))
                throw new InvalidEnumArgumentException("responseStatusCode", (int)responseStatusCode, typeof(HttpStatusCode));

            var status = (HttpStatusCode)Enum.Parse(typeof(HttpStatusCode), responseStatusCode.ToString());
            return "Server Response Status Error: " + status.ToString();
        }

        /// <summary>
        /// "\r\n" must be replaced before "\n", or each Windows line break would leave a stray "\r"
        /// in front of the "&lt;br/&gt;". A lone "\r" is left as it is. Example: "a b\r\nc" becomes
        /// "a&amp;nbsp;b&lt;br/&gt;c".
        /// </summary>
        internal static string ConvertToHtmlString(string input)
        {
            // For a '\r\n' Windows style line endings
            return input.Replace("\r\n", "<br/>")
                        .Replace("\n", "<br/>")
                        .Replace(" ", "&nbsp;"); // Convert spaces to non-breaking spaces
        }

        /// <summary>
        /// Extension over HttpUtility.UrlEncode, which encodes spaces as '+' and escapes reserved
        /// characters.
        /// </summary>
        internal static string UrlEncode(this string url)
        {
            return HttpUtility.UrlEncode(url);
        }

        /// <summary>
        /// Returns null for a null or empty id. Otherwise it maps the subtype to the action for the
        /// standard browse URL. Physical items, documents and text documents use the view action
        /// when a version above 0 is given, and the metadata action when the version is 0 or below.
        /// Subtypes not listed use Browse.
        /// </summary>
        internal static string GetObjectUrl(string baseUrl, string objectId, int versionNum, ContentServerSubType objType, LiveLinkScope scope = LiveLinkScope.None)
        {
            if (string.IsNullOrEmpty(objectId))
                return null;
            LiveLinkAction action;

            switch (objType)
            {
                case ContentServerSubType.PhysicalItem:
                case ContentServerSubType.Document:
                case ContentServerSubType.TextDocument:
                    action = versionNum > 0 ? LiveLinkAction.ViewPhysicalItems : LiveLinkAction.ViewPhysicalItemsMetadata;
                    break;
                case ContentServerSubType.Blog:
                case ContentServerSubType.URL:
                case ContentServerSubType.Forum:
                case ContentServerSubType.ForumTopic:
                case ContentServerSubType.FAQ:
                case ContentServerSubType.FAQEntry:
				case ContentServerSubType.Discussion:
                    action = LiveLinkAction.View;
                    break;
                case ContentServerSubType.Channel:
                    action = LiveLinkAction.ViewChannel;
                    break;
                case ContentServerSubType.Task:
                    action = LiveLinkAction.BrowseTask;
                    break;
                case ContentServerSubType.TaskList:
                    action = LiveLinkAction.BrowseTaskList;
                    break;
                case ContentServerSubType.TaskGroup:
                    action = LiveLinkAction.BrowseTaskGroup;
                    break;
                case ContentServerSubType.TaskMilestone:
                    action = LiveLinkAction.BrowseMilestone;
                    break;
                case ContentServerSubType.News:
                    action = LiveLinkAction.ViewNews;
                    break;
                case ContentServerSubType.WorkflowMap:
                    action = LiveLinkAction.WorkflowMap;
                    break;
                case ContentServerSubType.InitiatedWorkflowMap:
                    action = LiveLinkAction.InitiatedWorkflowMap;
                    break;
				 case ContentServerSubType.WorkflowStep:
                    action = LiveLinkAction.WorkflowStep;
                    break;
				case ContentServerSubType.Email:
                    action = LiveLinkAction.viewheader;
                    break;
				case ContentServerSubType.Poll:
                    action = LiveLinkAction.OpenPoll;
                    break;
                case ContentServerSubType.Form:
                    action = LiveLinkAction.EditForm;
                    break;
                default:
                    action = LiveLinkAction.Browse;
                    break;
            }

            return GetObjectUrl(baseUrl, objectId, versionNum, action, scope);
        }
        
        
        /// <summary>
        /// Same null rule as GetObjectUrl, but with the mapping used for collection entries. URLs,
        /// documents and text documents use ViewNode when a version above 0 is given, and
        /// nodeinfolc otherwise. The type string is passed through and ends up as a "type"
        /// parameter when it is not empty.
        /// </summary>
        internal static string GetObjectUrlCollection(string baseUrl, string objectId, int versionNum, ContentServerSubType objType, LiveLinkScope scope, string type)
        {
            if (string.IsNullOrEmpty(objectId))
                return null;
            LiveLinkAction action;

            switch (objType)
            {
                case ContentServerSubType.URL:
                case ContentServerSubType.Document:
                case ContentServerSubType.TextDocument:
                    action = versionNum > 0 ? LiveLinkAction.ViewNode : LiveLinkAction.nodeinfolc;
                    break;
                case ContentServerSubType.Channel:
                    action = LiveLinkAction.ViewChannel;
                    break;
                case ContentServerSubType.Topic:
                case ContentServerSubType.Reply:
                case ContentServerSubType.Discussion:
                    action = LiveLinkAction.View;
                    break;
                case ContentServerSubType.Task:
                    action = LiveLinkAction.BrowseTask;
                    break;
                case ContentServerSubType.TaskList:
                    action = LiveLinkAction.BrowseTaskList;
                    break;
                case ContentServerSubType.TaskGroup:
                    action = LiveLinkAction.BrowseTaskGroup;
                    break;
                case ContentServerSubType.TaskMilestone:
                    action = LiveLinkAction.BrowseMilestone;
                    break;
                case ContentServerSubType.News:
                    action = LiveLinkAction.ViewNews;
                    break;
                default:
                    action = LiveLinkAction.Browse;
                    break;
            }

            return GetObjectUrlCollectionChild(baseUrl, objectId, versionNum, action, scope, type);
        }

        private static string GetObjectUrl(string baseUrl, string objectId, int versionNum, LiveLinkAction action, LiveLinkScope scope)
        {
            Log.WriteLine(LogLevel.Debug, LogName, "Creating Content Server item's Object URL. Id: {0} Ver: {1}", objectId, versionNum);

            StringBuilder outBuff = new StringBuilder();
            outBuff.Append(baseUrl);
            
            if (action == LiveLinkAction.WorkflowStep 
					|| action == LiveLinkAction.InitiatedWorkflowMap)
            {
				Uri uri = new Uri(baseUrl);
				var basePath = uri.AbsolutePath;
                outBuff.Append("?func=work.StatusHeader&WorkID="+objectId+"&SubWorkID="+ objectId+ "&nexturl="+ basePath + "?func=Personal.Assignments");
                return outBuff.ToString();
            }
            if (action == LiveLinkAction.WorkflowMap)
            {
				Uri uri = new Uri(baseUrl);
				var basePath = uri.AbsolutePath;
                // The nexturl reuses the same object id, pointing back to browsing the map after
                // it is initiated.
                outBuff.Append("?func=ll&objId=" + objectId + "&objAction=initiate&paneindex=0&nexturl="+ basePath + "?func=ll&objId=" + objectId + "&objAction=browse");
                return outBuff.ToString();
            }
			
			if (action == LiveLinkAction.EditForm)
            {
				outBuff.Append("?func=ll&objId=" + objectId + "&objAction=EditForm");
                return outBuff.ToString();
            }
			
			
			
        
            // The root object is addressed through a fetch path with a custom view page rather
            // than the plain query, but the objId parameter follows in both branches.
            if (objectId == ((int)LiveLinkRoot.RootId).ToString())
            {
                outBuff.Append("/fetch/");
                outBuff.Append((int)LiveLinkRoot.RootId);
                outBuff.Append("/customview.html?func=ll&objId=");
                outBuff.Append(objectId);
            }
            else
            {
                outBuff.Append("?");

                outBuff.Append("func=ll&objId=");
                outBuff.Append(objectId);
            }

            outBuff.Append("&objAction=");
            // The action's enum member name goes into the URL exactly as spelled, including
            // lower-case members such as viewheader.
            outBuff.Append(action.ToString());

            // The version is added only when above 0, so 0 or a negative number means the latest
            // version.
            if (versionNum > 0)
            {
                outBuff.Append("&vernum=");
                outBuff.Append(versionNum);
            }

            // Scope goes last, by its member name, and is left out entirely for
            // LiveLinkScope.None.
            if (scope == LiveLinkScope.None)
                return outBuff.ToString();
            outBuff.Append("&scope=");
            outBuff.Append(scope.ToString());

            return outBuff.ToString();
        }
        
        
        /// <summary>
        /// Same layout as the general builder, without the workflow and form special cases. It also
        /// inserts "&amp;type=" followed by the type string after the version and before the scope.
        /// </summary>
        private static string GetObjectUrlCollectionChild(string baseUrl, string objectId, int versionNum, LiveLinkAction action, LiveLinkScope scope, string type = "")
        {
            Log.WriteLine(LogLevel.Debug, LogName, "Creating Content Server item's Object URL. Id: {0} Ver: {1}", objectId, versionNum);

            StringBuilder outBuff = new StringBuilder();
            outBuff.Append(baseUrl);

            if (objectId == ((int)LiveLinkRoot.RootId).ToString())
            {
                outBuff.Append("/fetch/");
                outBuff.Append((int)LiveLinkRoot.RootId);
                outBuff.Append("/customview.html?func=ll&objId=");
                outBuff.Append(objectId);
            }
            else
            {
                outBuff.Append("?");

                outBuff.Append("func=ll&objId=");
                outBuff.Append(objectId);
            }

            outBuff.Append("&objAction=");
            outBuff.Append(action.ToString());

            if (versionNum > 0)
            {
                outBuff.Append("&vernum=");
                outBuff.Append(versionNum);
            }
            
            if (!string.IsNullOrEmpty(type))
            {
                outBuff.Append("&type=");
                outBuff.Append(type);
            }

            if (scope == LiveLinkScope.None)
                return outBuff.ToString();
            outBuff.Append("&scope=");
            outBuff.Append(scope.ToString());

            return outBuff.ToString();
        }

        /// <summary>
        /// Extension on the base URL. For object 42 at version 3 it gives url +
        /// "?func=doc.fetch&amp;nodeId=42&amp;vernum=3". A version of 0 or below drops the vernum
        /// parameter.
        /// </summary>
        internal static string GetObjectDownloadUrl(this string url, int objectId, int versionNum = 0)
        {
            Log.WriteLine(LogLevel.Debug, LogName, "Creating Content Server item's download URL. Id: {0} Ver: {1}", objectId, versionNum);
            if (versionNum > 0)
            {
                return url + "?func=doc.fetch&nodeId=" + objectId + "&vernum=" + versionNum;
            }
            return url + "?func=doc.fetch&nodeId=" + objectId;
        }

        internal static string GetHostUrl(string url)
        {
            int protocolIndex = url.IndexOf("://", StringComparison.Ordinal);
            string shortUrl = protocolIndex < 0 ? url : url.Substring(protocolIndex + "://".Length); // Remove protocol
            int hostIndex = shortUrl.IndexOf("/", StringComparison.Ordinal);
            if (hostIndex > 0)
                shortUrl = shortUrl.Substring(0, hostIndex);

            return shortUrl;
        }

        /// <summary>
        /// Returns the set cached under id, or builds one. A new set copies ForFolder and all
        /// properties from the base set, then adds the Category and Categories properties, then the
        /// attribute properties, in that order. On a cache hit the description, base set and
        /// attributes are ignored.
        /// </summary>
        internal static PropertySet GetOrCreateCategoryPropertySet(PropertySet basePropertySet, string id, string description, ICollection<Property> attributeProperties, ConcurrentDictionary<string, PropertySet> categoryPropertySets)
        {
            PropertySet categoryPropertySet;
            if (!categoryPropertySets.TryGetValue(id, out categoryPropertySet))
            {
                categoryPropertySet = new PropertySet(id, description, basePropertySet.ForFolder);
                categoryPropertySet.AddProperties(basePropertySet.Properties);
                categoryPropertySet.AddProperty(ContentServerProperty.ContentServerProperties.CategoryProperty);
                categoryPropertySet.AddProperty(ContentServerProperty.ContentServerProperties.CategoriesProperty);
                categoryPropertySet.AddProperties(attributeProperties.ToArray());

                // The set is built before TryAdd, so if an entry with this id already exists by
                // then, the dictionary keeps that entry and this call still returns the set it
                // built.
                categoryPropertySets.TryAdd(id, categoryPropertySet);
            }
            return categoryPropertySet;
        }

        /// <summary>
        /// Registers a set holding only the attribute properties, with ForFolder false. It does
        /// nothing when the id is already present, even if the description or attributes differ.
        /// </summary>
        internal static void CreateCategoryAsPropertySet(string id, string description, ICollection<Property> attributeProperties, ConcurrentDictionary<string, PropertySet> categoryPropertySets)
        {
            PropertySet categoryPropertySet;
            if (categoryPropertySets.TryGetValue(id, out categoryPropertySet))
            {
                return;
            }
            categoryPropertySet = new PropertySet(id, description, false);
            categoryPropertySet.AddProperties(attributeProperties.ToArray());

            categoryPropertySets.TryAdd(id, categoryPropertySet);
        }

        /// <summary>
        /// Scales the timeout by one extra step for each full 10 MiB (10485760 bytes) of file size,
        /// using integer division. A 25 MiB file gives 26214400 / 10485760 = 2, so the timeout is
        /// tripled. A file of exactly 10 MiB keeps the default. A missing size, one that fails to
        /// parse, or one beyond int range is swallowed and the default is returned.
        /// </summary>
        internal static int GetDocumentTimeout(Item doc, int defaultTimeout)
        {
            int timeout = defaultTimeout;
            try
            {
                var size = int.Parse(doc.GetPropertyValue(ContentServerProperty.ContentServerProperties.FileSizeProperty).ToString());
                if(size > 10485760)
                    timeout = timeout * (1 + size/10485760);
            }
            catch
            { 
            }
            return timeout;
        }
 
 
        
        /// <summary>
        /// The middle name is inserted only when it is not null or empty. Trim then removes the
        /// padding left by an empty first or last name: ("A", "", "B") gives "A B", and ("", null,
        /// "B") gives "B".
        /// </summary>
        internal static string GetUserFullName(string firstName, string middleName, string lastName)
        {
            var fullName = (!string.IsNullOrEmpty(middleName))
                ? (firstName + " " + middleName + " " + lastName)
                : firstName + " " + lastName;

            return fullName.Trim();
        }

        /// <summary>
        /// Only each entry is lower-cased; permissionName is compared as given. So the name must
        /// already be lower case to match: ["See"] with "see" gives true, with "See" false.
        /// </summary>
        internal static bool HasPermission(this IEnumerable<string> permissions, string permissionName)
        {
            return permissions.Any(permission => permission.ToLower() == permissionName);
        }


        /// <summary>
        /// Both the type and the id must be stored as parseable integers, or int.Parse throws. The
        /// method returns false when either value hits one of the listed subtype codes.
        /// </summary>
        internal static bool HasDirectItems(Folder parent)
        {
            int parentType = int.Parse(parent.GetPropertyValue(ContentServerProperty.ContentServerProperties.ItemTypeProperty).ToString());
            int id = int.Parse(parent.GetPropertyValue(ContentServerProperty.ContentServerProperties.IdProperty).ToString());
            // Compares the id with enum values for some checks and the type for others.
            return !(parentType == (int)ContentServerSubType.PersonalWorkSpace || parentType == (int)ContentServerSubType.InitiatedWorkflowMap || id == (int)ContentServerSubType.AdministrationWorkspace || parentType == (int)ContentServerSubType.WorkflowMap || parentType == (int)ContentServerSubType.MyCanvas || id == (int)ContentServerSubType.PersonalWorkSpace);
        }

        /// <summary>
        /// Returns the text of the member's DescriptionAttribute, or the member name when it has
        /// none. The value must be a named member, since GetField finds no field for an unnamed
        /// number.
        /// </summary>
        internal static string GetEnumDescription(this Enum enumValue)
        {
            var field = enumValue.GetType().GetField(enumValue.ToString());
            var attributes = (DescriptionAttribute[])field.GetCustomAttributes(typeof(DescriptionAttribute), false);

            if (attributes.Length == 0)
                return enumValue.ToString();
            return attributes[0].Description;
        }

        /// <summary>
        /// False for the seven listed subtypes; every other subtype, unnamed values included, gives
        /// true.
        /// </summary>
        internal static bool CanGetRmAttributes(ContentServerSubType llSubType)
        {
            switch (llSubType)
            {
				case ContentServerSubType.Discussion:
                case ContentServerSubType.Task:
                case ContentServerSubType.Blog:
				case ContentServerSubType.FAQ:
                case ContentServerSubType.TaskList:
                case ContentServerSubType.TaskGroup:
                case ContentServerSubType.Collection:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Converts and stores the value found under jsonKey, without UTC conversion or XML
        /// character trimming. A failure in the conversion is logged with the item's name and id
        /// and is not rethrown, so one bad value does not stop the item.
        /// </summary>
        public static void SetItemPropertyValueFromJsonObject(this Item item, Property property, JsonObject folderObject, string jsonKey)
        {
            // Read before the try only so the log message can show the raw value.
            var value = folderObject[jsonKey];
            try
            {
                SetItemPropertyValue(item, property, folderObject[jsonKey], false);
            }
            catch (Exception e)
            {
                string parentPath = string.Empty;

                if (item.Parent != null)
                {
                    parentPath = " located in '" + item.Parent.Path + "'";
                }
                int itemId = int.Parse(item.GetPropertyValue(ContentServerProperty.ContentServerProperties.IdProperty).ToString());
                // Placeholders {0}-{4} take the value, property id, JSON key, item name and item
                // id. The parent path text is appended after the format string.
                Log.WriteLine(LogLevel.Error, LogName, "Error: Setting value '{0}' for '{1}' property from JSON key: '{2}' to the item '{3}': {4})"
                        + parentPath, value, property.Id, jsonKey, item.Name, itemId, e);
            }
        }

        /// <summary>
        /// Stores a value with invalid XML characters trimmed and without UTC conversion. Failures
        /// are logged using the property title and are not rethrown.
        /// </summary>
        public static void SetItemPropertyValue(this Item item, Property property, object value)
        {
            try
            {
                SetItemPropertyValue(item, property, value, false, true);
            }
            catch (Exception e)
            {
                var parentPath = string.Empty;

                if (item.Parent != null)
                {
                    parentPath = " to the item located in '" + item.Parent.Path + "' for the item '" + item.Name + "'";
                }
                Log.WriteLine(LogLevel.Error, LogName, "Error: Setting value for '{0}' property with value: '{1}' with " + parentPath
                        , property.Title, value, e);
            }
        }


        /// <summary>
        /// A null value returns without adding anything to the item. Numbers and durations become
        /// Int64, text and HTML become strings, and booleans become bool; other property types are
        /// stored unchanged. A Convert failure throws to the public wrappers. With trimming on and
        /// fixToUtc off, as the public overload calls it, a DateTime value is stored as the cleaned
        /// string.
        /// </summary>
        private static void SetItemPropertyValue(Item item, Property property, object value, bool fixToUtc, bool trimInvalidXmlChar = false)
        {
            if (value == null)
                return;
            switch (property.PropertyType)
            {
                case PropertyType.Number:
                case PropertyType.Duration:
                    value = Convert.ToInt64(value);
                    break;
                case PropertyType.DateTime:
                    if (trimInvalidXmlChar)
                        value = XmlUtils.RemoveInvalidXmlCharacters(value.ToString());
                    if (fixToUtc)
                    {
                        value = TimeZoneConverter.ConvertToUtc(Convert.ToDateTime(value));
                    }
                    break;
                case PropertyType.Html:
                case PropertyType.Text:
                    if (trimInvalidXmlChar)
                        value = XmlUtils.RemoveInvalidXmlCharacters(value.ToString());
                    value = value.ToString();
                    break;
                case PropertyType.Boolean:
                    value = Convert.ToBoolean(value);
                    break;
            }

            // Runs after conversion, so the value is already a string. HTML tags are removed from
            // text properties only on folders; documents keep theirs.
            if (item is Folder && property.PropertyType == PropertyType.Text)
            {
                value = TextUtils.StripHtmlTags(value.ToString());
            }

            // The file size property also sets the Document's Size field, so both stay in step. On
            // non-document items only the property is stored.
            if (Equals(property, ContentServerProperty.ContentServerProperties.FileSizeProperty))
            {
                var document = item as Document;
                if (document != null)
                    document.Size = Convert.ToInt64(value);
            }
            item.AddPropertyValue(property, value);
        }

        /// <summary>
        /// The lock on the shared dictionary keeps concurrent callers from claiming the same id.
        /// Suffixes start at 1 and grow until one is unused, which is then recorded. With "abc1"
        /// taken, "abc" gives "abc2". The bare itemId is never returned.
        /// </summary>
        public static string GetUniqueIdForDuplicateItem(string itemId, Dictionary<string, bool> duplicateItemsId)
        {
            lock (duplicateItemsId)
            {
                int index = 1;
                string uniqueItemId = itemId + (index++);
                while (duplicateItemsId.ContainsKey(uniqueItemId))
                {
                    uniqueItemId = itemId + (index++);
                }
                duplicateItemsId[uniqueItemId] = true;
                return uniqueItemId;
            }
        }

        /// <summary>
        /// Asks the parent folder for an unused name, giving the original name and a pattern with "
        /// {0}" placed before the extension ("report.pdf" gives "report {0}.pdf"). An unchanged
        /// name is returned silently. A renamed one is also recorded as a warning in the execution
        /// report and the log.
        /// </summary>
        internal static string CheckDuplicateNameAndGetUnUsedName(Folder parent, string name, IExecutionReport executionReport)
        {
            // check duplicate names and rename with unique name
            string unusedName = parent.GetUnusedName(Path.GetFileNameWithoutExtension(name) + Path.GetExtension(name), Path.GetFileNameWithoutExtension(name) + " {0}" + Path.GetExtension(name), false);
            if (name.Equals(unusedName))
            {
                return unusedName;
            }

            executionReport.AddEntry(ExecutionReportEntryType.Warning, "Due to duplicate items having the same name, the file '" + name + "' has been renamed to '" + unusedName + "'");
            Log.WriteLine(LogLevel.Warn, LogName, "Due to duplicate items having the same name, the file '{0}' has been renamed to '{1}'", name, unusedName);
            return unusedName;
        }

        /// <summary>
        /// Uses the same conversion rules as the private setter but only returns the result. There
        /// is no HTML stripping, no Size update and nothing is stored. Unlike the setter, fixToUtc
        /// defaults to true, so DateTime values are converted to UTC unless the caller turns that
        /// off. A null value gives null.
        /// </summary>
        public static object GetPropertyValueAsProperty(Property attributeProperty, object value, bool fixToUtc = true, bool trimInvalidXmlChar = false)
        {
            if (value == null)
                return null;
            switch (attributeProperty.PropertyType)
            {
                case PropertyType.Number:
                case PropertyType.Duration:
                    value = Convert.ToInt64(value);
                    break;
                case PropertyType.DateTime:
                    if (trimInvalidXmlChar)
                        value = XmlUtils.RemoveInvalidXmlCharacters(value.ToString());
                    if (fixToUtc)
                    {
                        value = TimeZoneConverter.ConvertToUtc(Convert.ToDateTime(value));
                    }
                    break;
                case PropertyType.Html:
                case PropertyType.Text:
                    if (trimInvalidXmlChar)
                        value = XmlUtils.RemoveInvalidXmlCharacters(value.ToString());
                    value = value.ToString();
                    break;
                case PropertyType.Boolean:
                    value = Convert.ToBoolean(value);
                    break;
            }
            return value;
        }

        /// <summary>
        /// False for the three listed parent subtypes and true for every other value.
        /// </summary>
        internal static bool HasComments(int parentType)
        {
            if(parentType == (int)ContentServerSubType.WorkflowAttachment || parentType == (int)ContentServerSubType.EmailFolder || parentType == (int)ContentServerSubType.BusinessWorkspace){
                    return false;
            }
            return true;
        }
    }
}
