/*
 * Builds the item list for one Content Server folder, resolves users and groups through the REST
 * members endpoint, and assembles the filter fields. GetFolderItems picks one path per folder. A
 * delta run fetches only the data IDs listed for that folder. Physical-item containers and the
 * root's item-ID file return early. Other folders fetch each exportable subtype through its own
 * helper, checking stop and pause between subtypes. Partial migration then keeps only items that
 * failed in the earlier report, and the result is sorted by path. FetchGroupOrUserDetailsUsingApi
 * fills group members through GetEntityDetails, and GetFilterFields adds configured properties to
 * the built-in filter set.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using PuppeteerSharp;
using RestSharp;
using Talnelio.Common.EcmContentServerExporter.ContentServerProperty;
using Talnelio.Common.EcmContentServerExporter.CustomOptionsWizard;
using Talnelio.Common.EcmContentServerExporter.Utilities;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmExporter.Config;
using Talnelio.Common.EcmExporter.Config.CustomFilter;
using Talnelio.Common.EcmExporter.Interfaces;
using Talnelio.Common.Logging;
using Talnelio.Common.ExecutionReport;

namespace Talnelio.Common.EcmContentServerExporter
{
	public partial class ContentServerExporter : PauseAndResume, IEcmXmlStoreExporter, ISecurityExporter
	{
		#region FetchGroupOrUserDetailsUsingApi



		/// <summary>
		/// Returns a User for the User and OTAdminUser types and a Group for other types. It
		/// returns null on a non-OK response or an unsupported system/public entity. An exception
		/// only logs and reports, so whatever entity was built before it is still returned,
		/// possibly a group with some members.
		/// </summary>
		private SecurityEntity FetchGroupOrUserDetailsUsingApi(string id)
		{
			Log.WriteLine(LogLevel.Debug, LogName, $"Fetching the details of user/group ID: '{id}' using REST API V1");

			SecurityEntity entity = null;
			var restClient = GetRestClient();
			var request = new RestRequest($"/api/v1/members/{id}");

			request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
			// The request carries the ticket from _tokenHelper, and GetWithTokenRetry receives the
			// same helper together with _apiRetryAttempts.
			request.AddHeader("OTCSTICKET", _tokenHelper.AuthenticatedToken);
			request.AddParameter("fields", "data");

			try
			{
				var response = restClient.GetWithTokenRetry(request, _tokenHelper, _apiRetryAttempts);
				if (!response.StatusCode.Equals(HttpStatusCode.OK))
				{
					Log.WriteLine(LogLevel.Error, LogName, "Unable to fetch the details of the user/group '{0}' using REST API V1", id,
						", " + ExporterUtilities.ResponseStatusErrorCode(response.StatusCode) + ", " + response.ErrorMessage, new Exception(response.Content));
					return null;
				}

				// The member's fields sit under the "data" key of the body; if "type" does not
				// parse, type stays 0 and is compared against the enum values as 0.
				var jo = (JsonObject)RestSharp.SimpleJson.DeserializeObject<JsonObject>(response.Content)["data"];
				int.TryParse(jo["type"].ToString(), out var type);
				var userOrGroupName = jo["name"].ToString();
				var typeName = jo["type_name"].ToString();
				var displayName = jo["display_name"]?.ToString();
				string userOrGroupEmail = null;
				if (type == (int)ContentServerSecurityType.User || type == (int)ContentServerSecurityType.OTAdminUser)
				{
					// A full name built from first, middle and last name replaces display_name
					// unless it is empty or "N/A".
					var userFullName = ExporterUtilities.GetUserFullName(jo["first_name"]?.ToString(), jo["middle_name"]?.ToString(),
						jo["last_name"]?.ToString());
					if (!string.IsNullOrEmpty(userFullName) && userFullName != "N/A")
					{
						displayName = userFullName;
					}

					try
					{
						// A missing business_email gives an empty string. If reading it throws, a
						// warning is logged, the email stays null and the User is still built.
						userOrGroupEmail = jo["business_email"] != null ? jo["business_email"].ToString() : string.Empty;
					}
					catch (Exception exception)
					{
						Log.WriteLine(LogLevel.Warn, LogName, "Unable to retrieve email of '{0}': {1} using REST API V1,", userOrGroupName, id,
							exception);
					}

					entity = new User(id, userOrGroupName, displayName, userOrGroupEmail);
				}
				else
				{
					// System/public access entities are kept only when their name matches a
					// DefaultEntityGroupName member, ignoring case; any other such entity returns
					// null.
					if (type == (int)ContentServerSecurityType.SystemOrPublicAccess &&
						!Enum.TryParse(userOrGroupName, true, out DefaultEntityGroupName _))
					{
						Log.WriteLine(LogLevel.Warn, LogName, "'" + typeName + "' type entity '{0}': '{1}' is not supported in exporter as now", userOrGroupName,
							id);
						return null;
					}

					if (string.IsNullOrEmpty(displayName))
					{
						displayName = userOrGroupName;
					}

					// The group is named by display_name, falling back to the plain name when that
					// is empty.
					entity = new Group(id, displayName, "");

					// Members are resolved here only when securities are not exported through CSV.
					if (!_customOptions.ExportSecuritiesUsingCsv)
					{
						// Any type other than Group is returned at this point without members.
						if (type == (int)ContentServerSecurityType.Public || type != (int)ContentServerSecurityType.Group)
						{
							Log.WriteLine(LogLevel.Warn, LogName, "API doesn't support '" + typeName + "' '{0}': '{1}' to get members", userOrGroupName, id);
							return entity;
						}

						var memberIds = GetGroupMemberIds(entity.Id);

						foreach (var memberId in memberIds)
						{
							// Each member ID is resolved through GetEntityDetails. Null results
							// are skipped, and a member that ContainsMember already reports for
							// the group is not added a second time.
							var memberUserOrGroupEntity = GetEntityDetails(memberId);
							var group = (Group)entity;

							if (memberUserOrGroupEntity != null && !group.ContainsMember(memberUserOrGroupEntity, this, true))
							{
								group.AddMember(memberUserOrGroupEntity);
							}
						}
					}
				}
			}
			catch (Exception exception)
			{
				Log.WriteLine(LogLevel.Warn, LogName, "Unable to fetch details of the user/group '{0}' using REST V1, ", id,
					exception);
				_executionReport.AddEntry(ExecutionReportEntryType.Error, $"Unable to fetch details of the user/group '{id}' using REST V1, ", exception);
			}

			Log.WriteLine(LogLevel.Debug, LogName, $"Fetched the details of user/group ID: '{id}' using REST API V1");

			return entity;
		}

		#endregion


		#region CustomFilter

		/// <summary>
		/// Element.Type must name a PropertyType member exactly, because ignoreCase is false, and
		/// any configured choices become the property's fixed values. Any failure is logged at Info
		/// level and yields null, which GetFilterFields skips.
		/// </summary>
		private static Property CreateCustomFilterProperty(FilterPropertyElement element)
		{
			try
			{
				var propertyType = (PropertyType)Enum.Parse(typeof(PropertyType), element.Type, false);
				if (element.Choices.Count > 0)
				{
					var propertyChoices = new List<object>();
					foreach (ChoiceElement choice in element.Choices)
					{
						propertyChoices.Add(choice.choice);
					}

					return new Property(element.Id, element.Name, propertyType, propertyChoices.ToArray());
				}

				return new Property(element.Id, element.Name, propertyType);
			}
			catch (Exception e)
			{
				Log.WriteLine(LogLevel.Info, LogName, "Failed to create Custom Property {0} for the filter.", element.Name, e);
				return null;
			}
		}

		public PropertySet GetFilterFields()
		{
			// Custom properties are added to a clone, not to
			// ContentServerPropertiesSets.FilterPropertySet itself. If the clone is not a
			// PropertySet, the result is null and AddProperty is skipped.
			var filterPropertySet = ContentServerPropertiesSets.FilterPropertySet.Clone() as PropertySet;
			try
			{
				// Without the section only the built-in fields are returned. An exception while
				// reading keeps the properties added before it.
				var customSection = ConfigurationManager.GetSection("customFilterPropertySection") as CustomFilterSection;

				if (customSection != null)
				{
					foreach (FilterPropertyElement filterPropElement in customSection.FilterProperties)
					{
						var filterProperty = CreateCustomFilterProperty(filterPropElement);
						if (filterProperty != null)
						{
							filterPropertySet?.AddProperty(filterProperty);
						}
					}
				}
			}
			catch (Exception e)
			{
				Log.WriteLine(LogLevel.Info, LogName, "Failed to load the custom filter in Exporter.", e);
			}

			return filterPropertySet;
		}

		/// <summary>
		/// Returns an empty string for every item.
		/// </summary>
		public string GetFilterXmlForItem(Item item)
		{
			return string.Empty;
		}

		#endregion

		/// <summary>
		/// The filters, useOrCondition and numberOfItems are passed only to the per-subtype
		/// helpers; the delta, physical-item, root-file, assignment and comment paths ignore them.
		/// </summary>
		public Item[] GetFolderItems(Folder container, PropertyValuePair[] filters, bool useOrCondition, int numberOfItems)
		{
			var allItems = new List<Item>();
			var parentId = container.GetPropertyValue(ContentServerProperties.IdProperty).ToString();

			// Once the delta map has entries, only folders that are a parent value in it yield
			// items. Example: with {101→"5", 102→"5", 103→"7"}, parent "5" returns the items of
			// 101 and 102, and parent "9" returns nothing. The delta return skips the
			// partial-migration filter and the sort.
			if (_dataIdWithParentIdFromFileForDelta.Any() && !_dataIdWithParentIdFromFileForDelta.ContainsValue(parentId))
			{
				return allItems.ToArray();
			}

			if (_dataIdWithParentIdFromFileForDelta.ContainsValue(parentId))
			{
				Log.WriteLine(LogLevel.Info, LogName, $"Exporting the item(s) of the folder '{container.Name}': {parentId} for delta.");

				foreach (var dataId in _dataIdWithParentIdFromFileForDelta.Where(x => x.Value == parentId)
					.Select(x => x.Key).ToArray())
				{
					var items = GetItemUsingId(dataId, container);
					if (items != null)
					{
						allItems.AddRange(items);
					}
				}

				return allItems.ToArray();
			}

			Log.WriteLine(LogLevel.Info, LogName, "Exporting the item(s) of the folder '{0}': {1}", container.Name, parentId);

			// ItemTypeProperty must parse as an int, or int.Parse throws out of this method.
			var parentSubType = int.Parse(container.GetPropertyValue(ContentServerProperties.ItemTypeProperty).ToString());

			switch (parentSubType)
			{
				case (int)ContentServerSubType.PhysicalItem:
				case (int)ContentServerSubType.PhysicalItemAsContainer:
				case (int)ContentServerSubType.PhysicalItemContainer:
				case (int)ContentServerSubType.PhysicalItemBox:
				case (int)ContentServerSubType.Volume:
				case (int)ContentServerSubType.OTAdministrationBase:
					{
						var parentFolder = container.Parent;
						// With ExportPhysicalItemAtTop, a physical-item container whose parent is
						// not a Volume is moved under its top-level parent. It is removed from the
						// old parent's ChildFolders, and ParentId and FolderPath are rewritten
						// after Parent changes, so the stored path reflects the new location.
						if (parentFolder != null &&
							int.Parse(parentFolder.GetPropertyValue(ContentServerProperties.ItemTypeProperty).ToString()) !=
							(int)ContentServerSubType.Volume &&
							_customOptions.ExportPhysicalItemAtTop)
						{
							var topLevelParent = ExporterUtilities.GetTopLevelParent(container);
							if (topLevelParent != null && parentFolder != topLevelParent)
							{
								parentFolder.ChildFolders.Remove(container);
								container.Parent = topLevelParent;
								topLevelParent.ChildFolders.Add(container);
								container.SetItemPropertyValue(ContentServerProperties.ParentIdProperty, topLevelParent.Id);
								container.SetItemPropertyValue(ContentServerProperties.FolderPathProperty, container.Path);
							}
						}

						// This branch also returns without the partial-migration filter or the
						// sort.
						var physicalItems = GetPhysicalItems(container);
						allItems.AddRange(physicalItems);
						return allItems.ToArray();
					}
			}

			// At the root, a non-empty item-ID file replaces the normal listing, with each ID
			// expanded by GetEnterpriseFolderOrFiles. An empty file falls through to the usual
			// listing.
			if (int.Parse(parentId) == (int)LiveLinkRoot.RootId)
			{
				var itemIds = ReadFileUtilities.ReadItemIdFromFile(_executionReport, _customOptions.ItemIdFilePath);
				if (itemIds.Any())
				{
					foreach (var foldersItem in itemIds.Select(id => GetEnterpriseFolderOrFiles(id, container)))
					{
						allItems.AddRange(foldersItem);
					}

					return allItems.ToArray();
				}
			}

			if (!ExporterUtilities.HasDirectItems(container))
			{
				return new Item[] { };
			}

			// Under My Assignments only Task entries produce items. Each gets its own task list
			// property set, which is registered even when GetTaskDetails returns null.
			if (parentSubType == (int)ContentServerSubType.MyAssignments)
			{
				var taskItems = GetAssignmentsItems(container);
				foreach (var taskItem in taskItems)
				{
					if (taskItem.Type == ContentServerSubType.Task)
					{
						var taskListPropertySet = ContentServerPropertiesSets.GetTaskListPropertySet(taskItem.Name, taskItem.Id);
						var taskDetails = GetTaskDetails(int.Parse(taskItem.Id), taskItem.Name, container, taskListPropertySet);
						ContentServerPropertiesSets.CustomizedContentServerPropertySets.Add(taskListPropertySet);

						if (taskDetails != null)
						{
							allItems.Add(taskDetails);
						}
					}
				}
			}
			else
			{
				PropertySet taskListPropertySet = null;
				// Task lists and task groups build one task list property set that the task and
				// milestone fetches below share; for other types it stays null.
				if (parentSubType is (int)ContentServerSubType.TaskList or (int)ContentServerSubType.TaskGroup)
				{
					taskListPropertySet = ContentServerPropertiesSets.GetTaskListPropertySet(container.Name.Trim(), parentId);
					ContentServerPropertiesSets.CustomizedContentServerPropertySets.Add(taskListPropertySet);
				}

				// A stop ends the loop, but the items collected so far still pass through the
				// filter and sort below. A pause blocks in WaitOne until the shared reset event is
				// set again.
				foreach (var subType in ExporterUtilities.SubTypesToExport((ContentServerSubType)parentSubType, _customOptions))
				{
					if (_psi.StopSignaled)
					{
						break;
					}
					if (_psi.PausedSignaled)
					{
						WaitOne();
					}

					switch (subType)
					{
						case ContentServerSubType.Comment:
							// Parent types without comments skip the comment fetch.
							if (!ExporterUtilities.HasComments(parentSubType))
							{
								continue;
							}

							var comments = PulseModuleCommentUtilities.CallUrlForComments(_url, _cookieContainer, container, _duplicateItemsId,
								_executionReport);
							allItems.AddRange(comments);

							break;
						case ContentServerSubType.Email:
							// Email folders and categories use GetEmailItems; every other parent
							// uses GetMessages.
							var emailItems = parentSubType is (int)ContentServerSubType.EmailFolder or (int)ContentServerSubType.Category
								? GetEmailItems(subType, container, filters, useOrCondition, numberOfItems)
								: GetMessages(subType, container, filters, useOrCondition, numberOfItems);

							allItems.AddRange(emailItems);

							break;
						case ContentServerSubType.Alias:
						case ContentServerSubType.Generation:
						case ContentServerSubType.URL:
							var itemsToExportAspxOrDataItem = GetItemToExportAspxOrDataItem(subType, container, filters, useOrCondition, numberOfItems);
							allItems.AddRange(itemsToExportAspxOrDataItem);
							break;
						case ContentServerSubType.Form:

							var forms = GetForms(subType, container, filters, useOrCondition, numberOfItems);

							allItems.AddRange(forms);

							break;
						case ContentServerSubType.News:
							var newsList = GetNewsItems(container, filters, useOrCondition, numberOfItems);
							allItems.AddRange(newsList);

							break;
						case ContentServerSubType.Task:
							var taskItems = GetTaskListItems(container, filters, useOrCondition, numberOfItems, taskListPropertySet);
							allItems.AddRange(taskItems);
							break;
						case ContentServerSubType.TaskMilestone:

							var otMilestoneItems = GetTaskMilestoneItems(container, filters, useOrCondition, numberOfItems, taskListPropertySet);
							allItems.AddRange(otMilestoneItems);

							break;
						case ContentServerSubType.Topic:

							// ToArray enumerates the topics once. Replies are fetched per topic by
							// its data ID and appended after all topics.
							var topicItems = GetTopicItems(container, filters, useOrCondition, numberOfItems).ToArray();
							allItems.AddRange(topicItems);
							foreach (var topicItem in topicItems)
							{
								var dataId = topicItem.GetPropertyValue(ContentServerProperties.IdProperty).ToString();
								var replyItems = GetReplyItems(container, dataId, filters, useOrCondition, numberOfItems);
								allItems.AddRange(replyItems);
							}

							break;

						case ContentServerSubType.Collection:
							var relatedDocumentAsLink = GetDocumentsAsLink(subType, container, filters, useOrCondition, numberOfItems);
							allItems.AddRange(relatedDocumentAsLink);
							break;
						default:
							// Inside a Collection tree, only the Document subtype is exported, as
							// links; other default subtypes are dropped there.
							if (IsFolderFromCollectionRoot(container))
							{
								if (subType == ContentServerSubType.Document)
								{
									var collectionDocsAsLinks = GetDocumentsAsLink(subType, container, filters, useOrCondition, numberOfItems);
									allItems.AddRange(collectionDocsAsLinks);
								}
							}
							else
							{
								var docs = GetDocuments(subType, container, filters, useOrCondition, numberOfItems);
								allItems.AddRange(docs);
							}
							break;
					}
				}
			}
			// The lock serialises reads of _itemsToReExport across concurrent folder exports. With
			// no failed items, or when no folder entry matches this folder's path, the result is
			// empty.
			if (IsPartialMigration)
			{
				lock (_lockCurrentlyReExportingFolder)
				{
					if (_itemsToReExport.FailedItemCount <= 0)
					{
						Log.WriteLine(LogLevel.Debug, LogName, "No failed items found to re-export.");
						return new Item[] { };
					}

					// A folder matches when an entry's report path equals the folder's path.
					if (!_itemsToReExport.FoldersToReExport.Any(x => x.Path == container.Path))
					{
						return new Item[] { };
					}

					// An entry whose Count equals FailedItemCount is preferred; otherwise the
					// first entry with a matching path is used.
					ReExportItem currentlyReExportingFolder = _itemsToReExport.FoldersToReExport.FirstOrDefault(x =>
						x.Path == container.Path && x.Count == x.FailedItemCount);
					if (currentlyReExportingFolder == null)
						currentlyReExportingFolder = _itemsToReExport.FoldersToReExport.Where(x =>
							x.Path == container.Path).FirstOrDefault();

					// ExportWhole keeps every item. Otherwise only items whose path appears
					// among the failed file entries below this folder are kept.
					if (!currentlyReExportingFolder.ExportWhole)
					{
						// Matching on the path plus "/" keeps "/A/B" from matching a folder
						// "/A/BC"; deeper descendants still match the prefix. Example: in folder
						// "/A", a failed entry "/A/x.doc" with Count 1 and FailedItemCount 1 keeps
						// the item whose path is "/A/x.doc".
						var childItemsToExport = _itemsToReExport.FilesToReExport.Where(x => x.Path.StartsWith(currentlyReExportingFolder.Path + "/") && x.Count == x.FailedItemCount).ToList();
						if (childItemsToExport.Count <= 0)
						{
							return new Item[] { };
						}

						allItems = allItems.Where(x => childItemsToExport.Any(child => child.Path == x.Path)).ToList();
					}
				}
			}
			Log.WriteLine(LogLevel.Debug, LogName, "Exported the item(s) of the folder '{0}': {1}", container.Name, parentId);


			// Items are ordered by Path with the default string comparer.
			return allItems.OrderBy(item => item.Path).ToArray();
		}



		/// <summary>
		/// Walks the Parent chain and returns true if this folder or any ancestor is a Collection.
		/// Null input, or any exception such as an unparsable type, yields false.
		/// </summary>
		public bool IsFolderFromCollectionRoot(Folder currentParentFolder)
		{
			try
			{
				if (currentParentFolder != null)
				{
					if (int.Parse(currentParentFolder.GetPropertyValue(ContentServerProperties.ItemTypeProperty).ToString()) ==
						(int)ContentServerSubType.Collection)
					{
						return true;
					}

					if (currentParentFolder.Parent != null)
					{
						return IsFolderFromCollectionRoot(currentParentFolder.Parent);
					}
				}

			}
			catch
			{
				// ignored
			}

			return false;
		}
	}
}
