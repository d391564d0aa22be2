/*
 * Builds a shared WinForms ImageList from embedded icons for Content Server node types, for use in
 * UI controls such as a tree view. It also maps a numeric subtype to the position of its icon in
 * that list. Both halves depend on one shared order: each bitmap is appended in turn, so its index
 * is its place in the sequence, and GetImageListIconIndex hard-codes those same positions.
 * InitializeImageList has to run before IconsImageList is read, because the field stays null until
 * then. Types with no icon of their own fall back to index 0, the folder image.
 */
using System;
using System.Windows.Forms;
using Talnelio.Common.Logging;

namespace Talnelio.Common.EcmContentServerExporter
{
    /// <summary>
    /// Container for the embedded image resources.
    /// </summary>
    internal static class ContentServerImages
    {
        /// <summary>
        /// The image list containing all icons
        /// </summary>
        private static ImageList _foldersIconsImageList;

        /// <summary>
        /// Initialize all image resources.
        /// </summary>
        internal static void InitializeImageList()
        {
            // One try covers every load, so a single failure stops all the Add calls after it.
            try
            {
                // Each call builds a new list and replaces the previous one; the 16-bit colour
                // depth applies to every image added.
                _foldersIconsImageList = new ImageList { ColorDepth = ColorDepth.Depth16Bit };
                // Folder is added first, so it sits at index 0, the index that
                // GetImageListIconIndex returns for any type it does not list.
                var img = EmbeddedResourcesManager.GetBitmap(typeof(ContentServerImages), "Folder");
                // Pixels in Fuchsia are treated as transparent, so the bitmaps draw over the
                // control's background.
                _foldersIconsImageList.Images.Add(img, transparentColor: System.Drawing.Color.Fuchsia);

                // From index 1 onward each Add appends. Moving or inserting a block here shifts
                // every later index, and the switch below must be changed to match.
                img = EmbeddedResourcesManager.GetBitmap(typeof(ContentServerImages), "Discussion");
                _foldersIconsImageList.Images.Add(img, transparentColor: System.Drawing.Color.Fuchsia);

                img = EmbeddedResourcesManager.GetBitmap(typeof(ContentServerImages), "Project");
                _foldersIconsImageList.Images.Add(img, transparentColor: System.Drawing.Color.Fuchsia);

                img = EmbeddedResourcesManager.GetBitmap(typeof(ContentServerImages), "Channel");
                _foldersIconsImageList.Images.Add(img, transparentColor: System.Drawing.Color.Fuchsia);

                img = EmbeddedResourcesManager.GetBitmap(typeof(ContentServerImages), "Tasklist");
                _foldersIconsImageList.Images.Add(img, transparentColor: System.Drawing.Color.Fuchsia);

                img = EmbeddedResourcesManager.GetBitmap(typeof(ContentServerImages), "Taskgroup");
                _foldersIconsImageList.Images.Add(img, transparentColor: System.Drawing.Color.Fuchsia);

                // EnterpriseWorkspace lands at index 6 and PersonalWorkspace at index 7; the
                // switch matches them through the EnterpriseWorkspace and MyWorkspace cases.
                img = EmbeddedResourcesManager.GetBitmap(typeof(ContentServerImages), "EnterpriseWorkspace");
                _foldersIconsImageList.Images.Add(img, transparentColor: System.Drawing.Color.Fuchsia);

                img = EmbeddedResourcesManager.GetBitmap(typeof(ContentServerImages), "PersonalWorkspace");
                _foldersIconsImageList.Images.Add(img, transparentColor: System.Drawing.Color.Fuchsia);

                // The Link image, at index 8, is the one used for the URL subtype.
                img = EmbeddedResourcesManager.GetBitmap(typeof(ContentServerImages), "Link");
                _foldersIconsImageList.Images.Add(img, transparentColor: System.Drawing.Color.Fuchsia);

                img = EmbeddedResourcesManager.GetBitmap(typeof(ContentServerImages), "Milestone");
                _foldersIconsImageList.Images.Add(img, transparentColor: System.Drawing.Color.Fuchsia);

                img = EmbeddedResourcesManager.GetBitmap(typeof(ContentServerImages), "Reply");
                _foldersIconsImageList.Images.Add(img, transparentColor: System.Drawing.Color.Fuchsia);

                img = EmbeddedResourcesManager.GetBitmap(typeof(ContentServerImages), "Topic");
                _foldersIconsImageList.Images.Add(img, transparentColor: System.Drawing.Color.Fuchsia);

                img = EmbeddedResourcesManager.GetBitmap(typeof(ContentServerImages), "Task");
                _foldersIconsImageList.Images.Add(img, transparentColor: System.Drawing.Color.Fuchsia);

                img = EmbeddedResourcesManager.GetBitmap(typeof(ContentServerImages), "News");
                _foldersIconsImageList.Images.Add(img, transparentColor: System.Drawing.Color.Fuchsia);

                img = EmbeddedResourcesManager.GetBitmap(typeof(ContentServerImages), "Blog");
                _foldersIconsImageList.Images.Add(img, transparentColor: System.Drawing.Color.Fuchsia);

                img = EmbeddedResourcesManager.GetBitmap(typeof(ContentServerImages), "BlogComment");
                _foldersIconsImageList.Images.Add(img, transparentColor: System.Drawing.Color.Fuchsia);

                img = EmbeddedResourcesManager.GetBitmap(typeof(ContentServerImages), "BlogEntry");
                _foldersIconsImageList.Images.Add(img, transparentColor: System.Drawing.Color.Fuchsia);

                img = EmbeddedResourcesManager.GetBitmap(typeof(ContentServerImages), "Community");
                _foldersIconsImageList.Images.Add(img, transparentColor: System.Drawing.Color.Fuchsia);

                img = EmbeddedResourcesManager.GetBitmap(typeof(ContentServerImages), "EmailFolder");
                _foldersIconsImageList.Images.Add(img, transparentColor: System.Drawing.Color.Fuchsia);

                img = EmbeddedResourcesManager.GetBitmap(typeof(ContentServerImages), "FAQ");
                _foldersIconsImageList.Images.Add(img, transparentColor: System.Drawing.Color.Fuchsia);

                img = EmbeddedResourcesManager.GetBitmap(typeof(ContentServerImages), "FAQEntry");
                _foldersIconsImageList.Images.Add(img, transparentColor: System.Drawing.Color.Fuchsia);

                img = EmbeddedResourcesManager.GetBitmap(typeof(ContentServerImages), "Forum");
                _foldersIconsImageList.Images.Add(img, transparentColor: System.Drawing.Color.Fuchsia);

                img = EmbeddedResourcesManager.GetBitmap(typeof(ContentServerImages), "ForumTopic");
                _foldersIconsImageList.Images.Add(img, transparentColor: System.Drawing.Color.Fuchsia);

                img = EmbeddedResourcesManager.GetBitmap(typeof(ContentServerImages), "Library");
                _foldersIconsImageList.Images.Add(img, transparentColor: System.Drawing.Color.Fuchsia);

                img = EmbeddedResourcesManager.GetBitmap(typeof(ContentServerImages), "MailArchive");
                _foldersIconsImageList.Images.Add(img, transparentColor: System.Drawing.Color.Fuchsia);

                img = EmbeddedResourcesManager.GetBitmap(typeof(ContentServerImages), "MeetingRoom");
                _foldersIconsImageList.Images.Add(img, transparentColor: System.Drawing.Color.Fuchsia);

                img = EmbeddedResourcesManager.GetBitmap(typeof(ContentServerImages), "EmailVolume");
                _foldersIconsImageList.Images.Add(img, transparentColor: System.Drawing.Color.Fuchsia);

                img = EmbeddedResourcesManager.GetBitmap(typeof(ContentServerImages), "BusinessWorkspace");
                _foldersIconsImageList.Images.Add(img, transparentColor: System.Drawing.Color.Fuchsia);

                img = EmbeddedResourcesManager.GetBitmap(typeof(ContentServerImages), "Collection");
                _foldersIconsImageList.Images.Add(img, transparentColor: System.Drawing.Color.Fuchsia);

                // Index 29, returned for DocumentTemplateVolume.
                img = EmbeddedResourcesManager.GetBitmap(typeof(ContentServerImages), "docTemplateVol");
                _foldersIconsImageList.Images.Add(img, transparentColor: System.Drawing.Color.Fuchsia);

                img = EmbeddedResourcesManager.GetBitmap(typeof(ContentServerImages), "WorkFlowMap");
                _foldersIconsImageList.Images.Add(img, transparentColor: System.Drawing.Color.Fuchsia);


                // Index 31; the switch returns it for WorkflowAttachment.
                img = EmbeddedResourcesManager.GetBitmap(typeof(ContentServerImages), "FolderAttachment");
                _foldersIconsImageList.Images.Add(img, transparentColor: System.Drawing.Color.Fuchsia);

                img = EmbeddedResourcesManager.GetBitmap(typeof(ContentServerImages), "WorkFlowStep");
                _foldersIconsImageList.Images.Add(img, transparentColor: System.Drawing.Color.Fuchsia);


                img = EmbeddedResourcesManager.GetBitmap(typeof(ContentServerImages), "InitiatedWorkflow");
                _foldersIconsImageList.Images.Add(img, transparentColor: System.Drawing.Color.Fuchsia);

                // Index 34, returned for MyAssignments.
                img = EmbeddedResourcesManager.GetBitmap(typeof(ContentServerImages), "Assignments");
                _foldersIconsImageList.Images.Add(img, transparentColor: System.Drawing.Color.Fuchsia);

                img = EmbeddedResourcesManager.GetBitmap(typeof(ContentServerImages), "EmailContainer");
                _foldersIconsImageList.Images.Add(img, transparentColor: System.Drawing.Color.Fuchsia);

                img = EmbeddedResourcesManager.GetBitmap(typeof(ContentServerImages), "RelatedBusinessWorkspace");
                _foldersIconsImageList.Images.Add(img, transparentColor: System.Drawing.Color.Fuchsia);

                img = EmbeddedResourcesManager.GetBitmap(typeof(ContentServerImages), "ProjectWorkspaces");
                _foldersIconsImageList.Images.Add(img, transparentColor: System.Drawing.Color.Fuchsia);

                img = EmbeddedResourcesManager.GetBitmap(typeof(ContentServerImages), "ProjectProfile");
                _foldersIconsImageList.Images.Add(img, transparentColor: System.Drawing.Color.Fuchsia);

                img = EmbeddedResourcesManager.GetBitmap(typeof(ContentServerImages), "StorageCategory");
                _foldersIconsImageList.Images.Add(img, transparentColor: System.Drawing.Color.Fuchsia);


                // Storage at 40 follows StorageCategory at 39; the blank lines between blocks do
                // not affect positions.
                img = EmbeddedResourcesManager.GetBitmap(typeof(ContentServerImages), "Storage");
                _foldersIconsImageList.Images.Add(img, transparentColor: System.Drawing.Color.Fuchsia);

                img = EmbeddedResourcesManager.GetBitmap(typeof(ContentServerImages), "Form");
                _foldersIconsImageList.Images.Add(img, transparentColor: System.Drawing.Color.Fuchsia);



                // The last two images, at indexes 42 and 43, bring the list to 44 entries; index
                // 42 serves both PhysicalItemContainer and PhysicalItemBox.
                img = EmbeddedResourcesManager.GetBitmap(typeof(ContentServerImages), "PhysicalItemContainer");
                _foldersIconsImageList.Images.Add(img, transparentColor: System.Drawing.Color.Fuchsia);

                img = EmbeddedResourcesManager.GetBitmap(typeof(ContentServerImages), "PhysicalItemAsContainer");
                _foldersIconsImageList.Images.Add(img, transparentColor: System.Drawing.Color.Fuchsia);
            }
            catch (Exception e)
            {
                // Any exception in the block is logged and swallowed. The list then holds only the
                // images added before the failure, so indexes from the switch past that point have
                // no image behind them. For example, if loading Milestone threw, only indexes 0 to
                // 8 would exist.
                Log.WriteLine(LogLevel.Error, typeof(ContentServerImages).FullName,
                    "Failed to load icon image list", e);
            }
        }

        /// <summary>
        /// Get the image list containing icons for UI components such as TreeView.
        /// </summary>
        internal static ImageList IconsImageList => _foldersIconsImageList;

        /// <summary>
        /// OpenText Content Server item type is mapped to an icon
        /// This method will search that image for an item type and get the index
        /// </summary>
        /// <param name="itemType"></param>
        /// <returns></returns>
        internal static int GetImageListIconIndex(int itemType)
        {
            // Compares against the enum values cast to int, so the caller passes the raw subtype
            // number; the returned index only has meaning for the list built above.
            switch (itemType)
            {
                // Each case returns the position at which InitializeImageList added the matching
                // bitmap, starting at 1 because 0 is the folder.
                case (int)ContentServerSubType.Discussion: //Discussion
                    return 1;

                case (int)ContentServerSubType.Project: //Project
                    return 2;

                case (int)ContentServerSubType.Channel: //Channel
                    return 3;

                case (int)ContentServerSubType.TaskList: //Task list
                    return 4;

                case (int)ContentServerSubType.TaskGroup: //Task group
                    return 5;

                case (int)ContentServerSubType.EnterpriseWorkspace: //Enterprise workspace
                    return 6;

                // MyWorkspace uses the bitmap loaded as PersonalWorkspace.
                case (int)ContentServerSubType.MyWorkspace: //Personal workspace
                    return 7;

                // URL nodes use the Link bitmap.
                case (int)ContentServerSubType.URL: //Link
                    return 8;

                case (int)ContentServerSubType.TaskMilestone: //Milestone
                    return 9;

                case (int)ContentServerSubType.Reply: //Reply
                    return 10;

                case (int)ContentServerSubType.Topic: //Topic
                    return 11;

                case (int)ContentServerSubType.Task: //Task
                    return 12;

                case (int)ContentServerSubType.News: //News
                    return 13;

                case (int)ContentServerSubType.Blog: //Blog
                    return 14;

                case (int)ContentServerSubType.BlogComment: //Blog comment
                    return 15;

                case (int)ContentServerSubType.BlogEntry: //Blog entry
                    return 16;

                case (int)ContentServerSubType.Community: //Community
                    return 17;

                case (int)ContentServerSubType.EmailFolder: //Email folder
                    return 18;

                case (int)ContentServerSubType.FAQ: //FAQ
                    return 19;

                case (int)ContentServerSubType.FAQEntry: //FAQ entry
                    return 20;

                case (int)ContentServerSubType.Forum: //Forum
                    return 21;

                case (int)ContentServerSubType.ForumTopic: //Forum topic
                    return 22;

                case (int)ContentServerSubType.Library: //Library
                    return 23;

                case (int)ContentServerSubType.MailArchive: //Mail archive
                    return 24;

                case (int)ContentServerSubType.MeetingRoom: //Meeting room
                    return 25;

                case (int)ContentServerSubType.EmailVolume: //Email volume
                    return 26;

                case (int)ContentServerSubType.BusinessWorkspace: //Business workspace
                    return 27;

                case (int)ContentServerSubType.Collection: //Collection
                    return 28;

                case (int)ContentServerSubType.DocumentTemplateVolume: //Document template volume
                    return 29;

                case (int)ContentServerSubType.WorkflowMap: //Workflow map
                    return 30;

                // WorkflowAttachment shows the image loaded as FolderAttachment.
                case (int)ContentServerSubType.WorkflowAttachment: //Folder attachment
                    return 31;

                case (int)ContentServerSubType.WorkflowStep: //Workflow step
                    return 32;

                // InitiatedWorkflowMap uses the InitiatedWorkflow bitmap at index 33.
                case (int)ContentServerSubType.InitiatedWorkflowMap: //Initiated workflow
                    return 33;

                // MyAssignments maps to the Assignments bitmap at index 34.
                case (int)ContentServerSubType.MyAssignments: //Assignments (users)
                    return 34;

                case (int)ContentServerSubType.EmailContainer: //Email container
                    return 35;

                case (int)ContentServerSubType.RelatedBusinessWorkspace: //Related business workspace
                    return 36;

                case (int)ContentServerSubType.ProjectWorkspaces: //Project workspaces
                    return 37;

                case (int)ContentServerSubType.ProjectProfile: //Project profile
                    return 38;

                case (int)ContentServerSubType.StorageCategory: //Storage category
                    return 39;

                case (int)ContentServerSubType.Storage: //Storage
                    return 40;

                case (int)ContentServerSubType.Form: //Form
                    return 41;

                // These two subtypes fall through to the same Physical Item Container icon.
                case (int)ContentServerSubType.PhysicalItemContainer: //Physical item container
                case (int)ContentServerSubType.PhysicalItemBox:
                    return 42;

                case (int)ContentServerSubType.PhysicalItemAsContainer: //Physical item as container
                    return 43;

                // Folders and every subtype not listed get 0, the Folder bitmap, so every returned
                // index lies between 0 and 43 and exists in a fully loaded list.
                default:
                    return 0;
            }
        }
    }
}
