/*
 * Fetches the Pulse comments of one content item from the public timeline JSON endpoint, using the
 * caller's cookies, and turns them into exported items. The items are a single discussion-board
 * folder, one topic per commented item and one comment item per JSON entry, with each comment
 * parented to its topic's id. The board is kept in a static field, so it is created and returned
 * only by the first call that finds comments, and later calls reuse it as the parent. Comment rich
 * text is parsed with HtmlAgilityPack to rebuild links to referenced nodes as Open URLs on the cgi
 * base. Any failure is logged at debug level, and the call returns whatever items were collected
 * before it.
 */
using HtmlAgilityPack;
using RestSharp;
using System.Web;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using Talnelio.Common.EcmContentServerExporter.ContentServerProperty;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.Logging;

namespace Talnelio.Common.EcmContentServerExporter.Utilities {
    internal static class PulseModuleCommentUtilities {
        /// <summary>
        /// Null until the first item with a non-empty comment array, then shared by all later calls
        /// so the board appears in exactly one result list.
        /// </summary>
        private static Folder _commentDiscussionBoard;
        private const string LogName = "OpenText Content Server Exporter";
        /// <summary>
        /// {0} is the cgi base URL and {1} is the node id of the commented item.
        /// </summary>
        private const string CommentUrl = "{0}/pulse/statuses/public_timeline.json?AllTags=false&includes=actions&data_id={1}";
        /// <summary>
        /// {0} is the cgi base URL and {1} is the Pulse comment id; this becomes each comment
        /// item's URL.
        /// </summary>
        private const string ManualCommentUrl = "{0}/pulse/statuses/comments/{1}";

        /// <summary>
        /// Also changes the given item by setting its CommentsUrlProperty to an HTML link to the
        /// topic. It returns an empty list for an error reply or an empty array.
        /// </summary>
        internal static IEnumerable<Item> CallUrlForComments(string cgi, CookieContainer cookieContainer, Item item, Dictionary<string, bool> duplicateItemsId, IExecutionReport executionReport) {
            var commentItems = new List<Item>();
            var nodeId = item.GetPropertyValue(ContentServerProperties.IdProperty).ToString();
            var nodeType = item.GetPropertyValue(ContentServerProperties.ItemTypeProperty).ToString();

            Log.WriteLine(LogLevel.Debug, LogName, "Extracting comment of the item '" + item.Name + "': " + nodeId);

            var url = string.Format(CommentUrl, cgi, nodeId);

            try {
                using (var httpClientHandler = new HttpClientHandler())
                {
                    // The cookie container carries the caller's session to the Pulse request.
                    httpClientHandler.CookieContainer = cookieContainer;

                    // Passing true makes the client dispose the handler, and the outer using
                    // disposes it again.
                    using (var httpClient = new HttpClient(httpClientHandler, true))
                    {
                        // A non-success status makes GetStringAsync fail, and .Result surfaces
                        // that as an AggregateException, which the catch below handles.
                        var response = httpClient.GetStringAsync(url).Result;

                        // A response that is not a JSON array and holds the word "error" is a
                        // failure. It is reported as a warning and yields no items.
                        if (!response.TrimStart().StartsWith("[") && response.Contains("error")) {
                            executionReport.AddEntry(ExecutionReportEntryType.Warning, "Error while getting comment of '" + item.Name + "', ID: '" + nodeId + "', type: " + nodeType, new Exception(response));
                            Log.WriteLine(LogLevel.Warning, LogName, "Error while getting comment of '" + item.Name + "', ID: '" + nodeId + "', type: " + nodeType, new Exception(response));
                            return new List<Item>(0);
                        }
                        
                        // A reply that is not JSON throws here and ends up in the catch below, not
                        // in the warning path.
                        var responseObject = SimpleJson.DeserializeObject<JsonArray>(response);

                        // Returning before the board is created keeps items without comments from
                        // creating or emitting the board.
                        if (!responseObject.Any()) {
                            return new List<Item>(0);
                        }

                        if (_commentDiscussionBoard == null) {
                            _commentDiscussionBoard = CreateDiscussionBoard();
                            commentItems.Add(_commentDiscussionBoard);
                        }

                        //topic
                        var topicItem = CreateCommentTopic(item, _commentDiscussionBoard, duplicateItemsId, cgi, out var topicUrl, out var topicId);
                        // The topic URL from CreateCommentTopic is wrapped in an anchor that is
                        // stored on the original item.
                        var topicLink = "Go to <a href='" + topicUrl + "'> comments </a>";
                        ExporterUtilities.SetItemPropertyValue(item, ContentServerProperties.CommentsUrlProperty, topicLink);

                        commentItems.Add(topicItem);

                        //comments
                        commentItems.AddRange(CreateComments(responseObject, cgi, _commentDiscussionBoard, executionReport, topicId));
                    }
                }
            }
            catch (Exception exception) {
                // A failure here can leave the board and topic already in commentItems and the
                // item's comment link already set, while none of its comments are returned.
                Log.WriteLine(LogLevel.Debug, LogName, "No comment of the item '" + item.Name + "', ID: " + nodeId + ", type: " + nodeType + " found", exception);
            }

            return commentItems;
        }

        /// <summary>
        /// topicId is a minus sign prefixed to the id that GetUniqueIdForDuplicateItem returns for
        /// this node, using the shared duplicate map. topicUrl is built from that id.
        /// </summary>
        private static Item CreateCommentTopic(Item item, Folder commentDiscussionBoard, Dictionary<string, bool> duplicateItemsId, string cgi, out string topicUrl, out string topicId) {
            var nodeId = item.GetPropertyValue(ContentServerProperties.IdProperty).ToString();
            // A non-numeric item type makes int.Parse throw, which the caller's catch handles.
            var nodeType = int.Parse(item.GetPropertyValue(ContentServerProperties.ItemTypeProperty).ToString());
            // For example, node 1234 named "Report" gives the topic name "1234_Report".
            var name = nodeId + "_" + item.Name;

            var uniqueId = ExporterUtilities.GetUniqueIdForDuplicateItem(nodeId, duplicateItemsId);

            topicId = "-" + uniqueId;

            // The URL uses the original item's subtype, not Topic.
            topicUrl = ExporterUtilities.GetObjectUrl(cgi, topicId, 0, (ContentServerSubType) nodeType, LiveLinkScope.None);

            var topicItem = new DataItem(commentDiscussionBoard, name, topicUrl, ContentServerPropertiesSets.CustomizedTopicPropertySet, topicId, commentDiscussionBoard.Id);
            // The Topic description is used both as the topic's description and as its content.
            var description = ExporterUtilities.GetEnumDescription(ContentServerSubType.Topic);

            ExporterUtilities.SetItemPropertyValue(topicItem, ContentServerProperties.ItemTypeProperty, (int)ContentServerSubType.Topic);
            ExporterUtilities.SetItemPropertyValue(topicItem, ContentServerProperties.ItemTypeTextProperty, (ExporterUtilities.ConvertEnumToString(ContentServerSubType.Topic)));
            // The board id serves as both the volume id and the parent id of the topic.
            ExporterUtilities.SetItemPropertyValue(topicItem, ContentServerProperties.VolIdProperty, commentDiscussionBoard.Id);
            ExporterUtilities.SetItemPropertyValue(topicItem, ContentServerProperties.IdProperty, nodeId);
            ExporterUtilities.SetItemPropertyValue(topicItem, ContentServerProperties.TitleProperty, name);
            ExporterUtilities.SetItemPropertyValue(topicItem, ContentServerProperties.CreatedProperty, item.GetPropertyValue(ContentServerProperties.CreatedProperty));
            ExporterUtilities.SetItemPropertyValue(topicItem, ContentServerProperties.ModifiedProperty, item.GetPropertyValue(ContentServerProperties.ModifiedProperty));
            ExporterUtilities.SetItemPropertyValue(topicItem, ContentServerProperties.DescriptionProperty, description);
            ExporterUtilities.SetItemPropertyValue(topicItem, ContentServerProperties.OwnedByProperty, item.GetPropertyValue(ContentServerProperties.OwnedByProperty));
            ExporterUtilities.SetItemPropertyValue(topicItem, ContentServerProperties.CreatedByProperty, item.GetPropertyValue(ContentServerProperties.CreatedByProperty));
            ExporterUtilities.SetItemPropertyValue(topicItem, ContentServerProperties.ModifiedByProperty, item.GetPropertyValue(ContentServerProperties.ModifiedByProperty));
            ExporterUtilities.SetItemPropertyValue(topicItem, ContentServerProperties.ParentIdProperty, commentDiscussionBoard.Id);
            ExporterUtilities.SetItemPropertyValue(topicItem, ContentServerProperties.AttachmentsProperty, false);
            ExporterUtilities.SetItemPropertyValue(topicItem, ContentServerProperties.ParentFolderNameProperty, commentDiscussionBoard.Name);
            ExporterUtilities.SetItemPropertyValue(topicItem, ContentServerProperties.FolderPathProperty, commentDiscussionBoard.Path);
            ExporterUtilities.SetItemPropertyValue(topicItem, ContentServerProperties.AuditTrailProperty, item.GetPropertyValue(ContentServerProperties.AuditTrailProperty));
            ExporterUtilities.SetItemPropertyValue(topicItem, ContentServerProperties.ContentProperty, description);

            return topicItem;
        }
        
        /// <summary>
        /// Each JSON entry becomes one comment item named after its plain text and parented to
        /// parentIdOfReply. A missing field or a malformed entry throws and aborts the whole batch.
        /// </summary>
        private static IEnumerable<Item> CreateComments(JsonArray responseObject, string cgi, Folder commentDiscussionBoard, IExecutionReport executionReport, string parentIdOfReply) {
            var commentItems = new List<Item>();
            foreach (JsonObject comment in responseObject) {
                // The raw JSON id is used unchanged in the item id, the id property and the
                // comment URL.
                var pulseId = comment["id"];
                var commentItemId = "pulse#" + comment["id"];
                // Expects an abbreviated weekday and month, a day, 24-hour time and a four-digit
                // year in invariant culture; any other form throws FormatException.
                var createdDate = DateTime.ParseExact(comment["created_at"].ToString(), "ddd MMM dd HH:mm:ss yyyy", CultureInfo.InvariantCulture);
                var content = comment["text"].ToString();
                // The name comes from the plain text before any rich-text rewriting below.
                var name = FileUtil.GetValidFileSystemName(content);
                var richText = comment["richtext"].ToString();
                var htmlDocument = new HtmlDocument();
                htmlDocument.LoadHtml(richText);
                // When the prefix span is present, the content is rebuilt from HTML as prefix
                // text, then a link to the referenced node, then optionally the text and second
                // link that follow functionMenuDiv. If any expected node is absent,
                // SelectSingleNode returns null and the access throws.
                if (richText.Contains("OTCSP_sgmprefix")) {
                    var title = htmlDocument.DocumentNode.SelectSingleNode("//span[@class='OTCSP_sgmprefix']").InnerHtml;
                    var node = htmlDocument.DocumentNode.SelectSingleNode("//span[@class='OTCSP_nodeLink']");
                    var idValue = GetObjectIdFromUrl(node.Attributes["url"].Value);
                    var url = string.Format("{0}?func=ll&objId={1}&objAction=Open", cgi, idValue);
                    var innerHtml = "<a href='" + url + "'>" + node.InnerHtml + "</a>";

                    var functionNode = htmlDocument.DocumentNode.SelectSingleNode("//div[@class='functionMenuDiv']");

                    // Without a sibling after the menu div, only the prefix and the node link are
                    // kept.
                    if (functionNode.NextSibling != null)
                    {
                        var commentForText = functionNode.NextSibling.InnerHtml;
                        var targetNode = functionNode.NextSibling.NextSibling;
                        string targetLink = null;
                        // When there is no second sibling, targetLink stays null, and string
                        // concatenation treats it as empty.
                        if (targetNode != null)
                        {
                            var targetId = GetObjectIdFromUrl(targetNode.Attributes["href"].Value);
                            var targetUrl = string.Format("{0}?func=ll&objId={1}&objAction=Open", cgi, targetId);
                            targetLink = "<a href='" + targetUrl + "'>" + targetNode.InnerHtml + "</a>";
                        }

                        content = title + innerHtml + commentForText + targetLink;
                    }
                    else
                    {
                        content = title + innerHtml;
                    }
                }

                var replyRichText = comment["in_reply_doc_richtext"].ToString();
                // Reloading replaces the parsed comment HTML with the reply-target HTML.
                htmlDocument.LoadHtml(replyRichText);
                if (replyRichText.Contains("OTCSP_nodeLink")) {
                    var nodeSpan = htmlDocument.DocumentNode.SelectSingleNode("//span[@class='OTCSP_nodeLink']");
                    var replyOnNodeId = GetObjectIdFromUrl(nodeSpan.Attributes["url"].Value);
                    var url = string.Format("{0}?func=ll&objId={1}&objAction=Open", cgi, replyOnNodeId);

                    // The "commented on" link line is prepended, so it comes before any content
                    // rebuilt above.
                    content = "commented on <a href='" + url + "'>" + nodeSpan.InnerHtml + "</a>" + Environment.NewLine + content;
                }

                var authorId = ((JsonObject) comment["user"])["id"];
                // Makes the name unique among the board's existing names before the item is
                // created.
                name = ExporterUtilities.CheckDuplicateNameAndGetUnUsedName(commentDiscussionBoard, name, executionReport);

                var commentItem = new DataItem(commentDiscussionBoard, name, string.Format(ManualCommentUrl, cgi, pulseId), ContentServerPropertiesSets.CommentPropertySet,
                    commentItemId, parentIdOfReply) {InheritSecurity = true};
                ExporterUtilities.SetItemPropertyValue(commentItem, ContentServerProperties.IdProperty, pulseId);
                ExporterUtilities.SetItemPropertyValue(commentItem, ContentServerProperties.ItemTypeProperty, (int)ContentServerSubType.Comment);
                ExporterUtilities.SetItemPropertyValue(commentItem, ContentServerProperties.ItemTypeTextProperty, (ExporterUtilities.ConvertEnumToString(ContentServerSubType.Comment)));
                ExporterUtilities.SetItemPropertyValue(commentItem, ContentServerProperties.TitleProperty, name);
                ExporterUtilities.SetItemPropertyValue(commentItem, ContentServerProperties.CreatedProperty, createdDate);
                ExporterUtilities.SetItemPropertyValue(commentItem, ContentServerProperties.ModifiedProperty, createdDate);
                ExporterUtilities.SetItemPropertyValue(commentItem, ContentServerProperties.CreatedByProperty, authorId);
                ExporterUtilities.SetItemPropertyValue(commentItem, ContentServerProperties.ContentProperty, content);
                ExporterUtilities.SetItemPropertyValue(commentItem, ContentServerProperties.ParentIdProperty, commentDiscussionBoard.Id);
                ExporterUtilities.SetItemPropertyValue(commentItem, ContentServerProperties.ParentFolderNameProperty, commentDiscussionBoard.Name);
                ExporterUtilities.SetItemPropertyValue(commentItem, ContentServerProperties.FolderPathProperty, commentDiscussionBoard.Path);
                ExporterUtilities.SetItemPropertyValue(commentItem, ContentServerProperties.VolIdProperty, commentDiscussionBoard.Id);
                commentItems.Add(commentItem);
            }

            return commentItems;
        }

        /// <summary>
        /// Reads nodeId first and otherwise objId from the query string, returning 0 if href is not
        /// a URI, neither key is present, or the value is not an int. For example,
        /// "x?func=ll&amp;objId=42&amp;objAction=Open" gives 42. With no '?', IndexOf gives -1, so
        /// the whole string is parsed as a query.
        /// </summary>
        private static int GetObjectIdFromUrl(string href) {
            var objectId = 0;
            if (!Uri.TryCreate(href, UriKind.RelativeOrAbsolute, out _)) {
                return 0;
            }

            var queryDictionary = HttpUtility.ParseQueryString(href.Substring(href.IndexOf('?') + 1));
            if (queryDictionary["nodeId"] != null) {
                int.TryParse(queryDictionary["nodeId"], out objectId);
            }
            else if (queryDictionary["objId"] != null) {
                int.TryParse(queryDictionary["objId"], out objectId);
            }

            return objectId;
        }

        /// <summary>
        /// Each call builds a new root folder with no parent, whose id is the numeric
        /// CommentDiscussionBoard subtype value as a string. Its item type is set to Discussion
        /// rather than that subtype.
        /// </summary>
        internal static Folder CreateDiscussionBoard() {
            var commentBoardId = ((int)ContentServerSubType.CommentDiscussionBoard).ToString();
            var description = ExporterUtilities.GetEnumDescription(ContentServerSubType.CommentDiscussionBoard);
            var commentBoard = new Folder(null, description, commentBoardId, ContentServerPropertiesSets.CustomizedFolderPropertySet) {Id = commentBoardId};
            ExporterUtilities.SetItemPropertyValue(commentBoard, ContentServerProperties.TitleProperty, description);
            ExporterUtilities.SetItemPropertyValue(commentBoard, ContentServerProperties.ItemTypeProperty, (int)ContentServerSubType.Discussion);
            ExporterUtilities.SetItemPropertyValue(commentBoard, ContentServerProperties.ItemTypeTextProperty, (ExporterUtilities.ConvertEnumToString(ContentServerSubType.Discussion)));
            ExporterUtilities.SetItemPropertyValue(commentBoard, ContentServerProperties.IdProperty, commentBoardId);
            ExporterUtilities.SetItemPropertyValue(commentBoard, ContentServerProperties.VolIdProperty, commentBoardId);

            return commentBoard;
        }
    }
}
