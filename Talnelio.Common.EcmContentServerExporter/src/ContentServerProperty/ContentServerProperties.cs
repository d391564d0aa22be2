/*
 * Defines the Content Server item properties as static fields. Each field is a Property that pairs
 * a key, a display label and a PropertyType, and SELECT types also carry a fixed list of options.
 * Nothing is set at declaration: InitializeProperties assigns all 87 fields in one pass. It must
 * run before any field is read and before ContentServerCommonProperties is first touched, because
 * that class copies these fields into its arrays. The item-type options are built from the
 * ContentServerSubType enum through ExporterUtilities, so adding an enum member changes the
 * options offered.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Talnelio.Common.EcmContentServerExporter.Utilities;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.Branding;


namespace Talnelio.Common.EcmContentServerExporter.ContentServerProperty
{
    /// <summary>
    /// Holds shared mutable static state: any code in the assembly can reassign these internal
    /// fields, and a reassignment made after ContentServerCommonProperties has been initialized
    /// does not reach its arrays.
    /// </summary>
    class ContentServerProperties
    {
        /// <summary>
        /// Every field below keeps its default value until InitializeProperties runs, so reading
        /// one earlier yields that default rather than a property definition.
        /// </summary>
        internal static Property ContainerProperty;
        internal static Property ContainerSizeProperty;
        /// <summary>
        /// Separate from DateDueProperty, yet InitializeProperties builds both with the key
        /// "dateDue"; they differ in label ("Date Due" versus "Due/Current Date").
        /// </summary>
        internal static Property DateDue;
        internal static Property FavoriteProperty;
        internal static Property FollowupIdProperty;
        internal static Property FromUserIdProperty;
        internal static Property LocationIdProperty;
        internal static Property LocationNameProperty;
        internal static Property NameProperty;
        internal static Property PriorityValueProperty;
        internal static Property PriorityNameProperty;
        internal static Property MapTaskSubtypeProperty;
        /// <summary>
        /// Built with the same key "status" and label "Status" as StatusProperty, but as TEXT with
        /// no option list rather than a restricted SELECT.
        /// </summary>
        internal static Property StatusValueProperty;
        internal static Property StatusNameProperty;
        internal static Property WorkFlowIdProperty;
        internal static Property WorkFlowOpenInSmartUiProperty;
        internal static Property WorkFlowSubWorkFlowIdProperty;
        internal static Property WorkFlowSubWorkFlowTaskIdProperty;
        internal static Property IsMilestoneProperty;
        internal static Property DateDueProperty;
        internal static Property DateStartProperty;
        internal static Property DateCompleteProperty;
        internal static Property AssignedToProperty;
        internal static Property StatusProperty;
        internal static Property PriorityProperty;
        internal static Property InstructionsProperty;
        internal static Property ItemTypeProperty;
        internal static Property ItemTypeTextProperty;
        internal static Property IdProperty;
        internal static Property FileSizeProperty;
        internal static Property TitleProperty;
        internal static Property ModifiedProperty;
        internal static Property CreatedProperty;
        internal static Property DescriptionProperty;
        internal static Property OwnedByProperty;
        internal static Property CreatedByProperty;
        internal static Property ModifiedByProperty;
        internal static Property ParentIdProperty;
        internal static Property UrlProperty;
        internal static Property FileName;
        internal static Property FileType;
        internal static Property LockedProperty;
        internal static Property LockedDateProperty;
        internal static Property LockedUserIdProperty;
        internal static Property MimeTypeProperty;
        internal static Property OwnerIdProperty;
        internal static Property ProviderIdProperty;
        internal static Property ProviderNameProperty;
        internal static Property VersionIdProperty;
        internal static Property VersionNumberProperty;
        internal static Property VersionMajorNumberProperty;
        internal static Property VersionMinorNumberProperty;
        internal static Property VersionDescriptionProperty;
        internal static Property CategoryProperty;
        internal static Property CategoriesProperty;
        internal static Property ClassificationsProperty;
        internal static Property AttachmentsProperty;
        internal static Property ParentFolderNameProperty;
        internal static Property FolderPathProperty;
        internal static Property AuditTrailProperty;
        internal static Property VolIdProperty;
        internal static Property ToProperty;
        internal static Property SubjectProperty;
        internal static Property CcProperty;
        internal static Property FromProperty;
        internal static Property SentProperty;
        internal static Property ReceivedProperty;
        internal static Property StoryProperty;
        internal static Property HeadlineProperty;
        internal static Property DateExpirationProperty;
        internal static Property DateEffectiveProperty;
        internal static Property CommentsProperty;
        internal static Property DownloadUrlProperty;
        internal static Property ContentServerAttachmentProperty;
        internal static Property ImageProperty;
        internal static Property ContentProperty;
        /// <summary>
        /// These seven Rm fields are the ones ContentServerCommonProperties.RmProperties gathers,
        /// in the same order.
        /// </summary>
        internal static Property RmName;
        internal static Property RmFileNumber;
        internal static Property RmRsi;
        internal static Property RmStatus;
        internal static Property RmStatusDate;
        internal static Property RmEssential;
        internal static Property RmOfficial;
        internal static Property ReservedProperty;
        internal static Property ReservedByProperty;
        internal static Property ReservedDateProperty;
        internal static Property CommentsUrlProperty;


        /// <summary>
        /// Creates a new Property for each of the 87 fields, replacing any earlier instance. A
        /// second call gives the fields new values, while ContentServerCommonProperties keeps the
        /// values it captured when it was first initialized. One call at startup, before that class
        /// is used, keeps both in step. The enum is enumerated afresh on each call, so the
        /// item-type options always follow ContentServerSubType as compiled.
        /// </summary>
        internal static void InitializeProperties()
        {
            ItemTypeProperty = new Property("itemType", "Item Type", PropertyType.CATEGORY);
           
            // 22 is only the starting capacity; the list grows past it if the enum converts to
            // more distinct strings.
            var itemTypes = new List<string>(22);
            // Enum.GetValues returns the members sorted by their underlying values, so the options
            // come out in that order rather than in declaration order.
            foreach (ContentServerSubType itemType in
                Enum.GetValues(typeof(ContentServerSubType)))
            {
                // The result is always a string, since ToString is called on it.
                var convertedItemType = ExporterUtilities.ConvertEnumToString(itemType).ToString();
                // Two members can convert to the same text, and aliases that share a value both
                // appear in GetValues. This check keeps only the first occurrence: members
                // converting to "A", "B", "A" give the options "A", "B". The lookup is linear,
                // which stays cheap for a list of this size.
                if (!itemTypes.Contains(convertedItemType))
                {
                    itemTypes.Add(convertedItemType);
                }
            }
			
            // The options are the deduplicated converted names. ItemTypeProperty above is a
            // CATEGORY with no option list, while this SELECT is limited to the converted names.
            // It is marked Restricted, as are the two other SELECT properties in this method.
            ItemTypeTextProperty = new Property("itemTypeText", "Item Type Text", PropertyType.SELECT,
                itemTypes.ToArray()) { Restricted = true };
            // The id, parent id, owner id and version fields are typed CATEGORY, not NUMERIC; only
            // FileSizeProperty uses NUMERIC here.
            IdProperty = new Property("Id", "Item Id", PropertyType.CATEGORY);
            FileSizeProperty = new Property("fileSize", "FileSize", PropertyType.NUMERIC);
			
            TitleProperty = new Property("title", "Title", PropertyType.TEXT);
            ModifiedProperty = new Property("modified", "Modified", PropertyType.DATE);
            CreatedProperty = new Property("created", "Created", PropertyType.DATE);
            DescriptionProperty = new Property("description", "Description", PropertyType.TEXT);
            OwnedByProperty = new Property("ownedBy", "Owned By", PropertyType.USER);
            CreatedByProperty = new Property("createBy", "Created By", PropertyType.USER);
            ModifiedByProperty = new Property("modifiedBy", "Modified By", PropertyType.USER);
            ParentIdProperty = new Property("parentId", "Parent Id", PropertyType.CATEGORY);
            FileName = new Property("fileName", "File Name", PropertyType.TEXT);
            FileType = new Property("fileType", "File Type", PropertyType.TEXT);
            LockedProperty = new Property("locked", "Locked", PropertyType.BOOLEAN);
            LockedDateProperty = new Property("lockedDate", "Locked Date", PropertyType.TEXT);
            LockedUserIdProperty = new Property("lockedUserId", "Locked User Id", PropertyType.TEXT);
            MimeTypeProperty = new Property("mimeType", "Mime Type", PropertyType.TEXT);
            OwnerIdProperty = new Property("ownerId", "Owner Id", PropertyType.CATEGORY);
            ProviderIdProperty = new Property("providerId", "Provider Id", PropertyType.CATEGORY);
            ProviderNameProperty = new Property("providerName", "Provider Name", PropertyType.TEXT);
            VersionIdProperty = new Property("versionId", "Version Id", PropertyType.CATEGORY);
            VersionNumberProperty = new Property("versionNumber", "Version Number", PropertyType.CATEGORY);
            VersionMajorNumberProperty = new Property("versionMajorNumber", "Major Version Number", PropertyType.CATEGORY);
            VersionMinorNumberProperty = new Property("versionMinorNumber", "Minor Version Number", PropertyType.CATEGORY);
            VersionDescriptionProperty = new Property("versionDescription", "Version Description", PropertyType.TEXT);
            CategoryProperty = new Property("category", "Category", PropertyType.TEXT);
            ClassificationsProperty = new Property("Classifications", "Classifications", PropertyType.CATEGORIES);
            CategoriesProperty = new Property("categories", "Categories", PropertyType.CATEGORIES);
            UrlProperty = new Property("url", "Url", PropertyType.ASSET);
            AttachmentsProperty = new Property("attachments", "Attachments", PropertyType.BOOLEAN);
            ParentFolderNameProperty = new Property("parentFolderName", "Parent Folder Name", PropertyType.TEXT);
            FolderPathProperty = new Property("folderPath", "Folder Path", PropertyType.IMAGE);
            AuditTrailProperty = new Property("auditTrail", "Audit Trail", PropertyType.IMAGE);
            VolIdProperty = new Property("VolId", "Volume Id", PropertyType.CATEGORY);
            // The only property in this method built with the extra boolean argument; every other
            // one uses the key, label and type form, with or without options.
            ToProperty = new Property("to", "To", PropertyType.IMAGE, true);
            SubjectProperty = new Property("subject", "Subject", PropertyType.IMAGE);
            CcProperty = new Property("cc", "Cc", PropertyType.IMAGE);
            FromProperty = new Property("from", "From", PropertyType.IMAGE);
            SentProperty = new Property("send", "Sent", PropertyType.DATE);
            ReceivedProperty = new Property("received", "Received", PropertyType.DATE);
            StoryProperty = new Property("story", "Story", PropertyType.CONTENT);
            HeadlineProperty = new Property("headline", "Headline", PropertyType.TEXT);
            DateExpirationProperty = new Property("dateExpiration", "Expiration Date", PropertyType.DATE);
            DateEffectiveProperty = new Property("dateEffective", "Effective Date", PropertyType.DATE);
            CommentsProperty = new Property("comments", "Comments", PropertyType.CONTENT);
            DownloadUrlProperty = new Property("downloadUrl", "Download Url", PropertyType.TEXT);
            ContentServerAttachmentProperty = new Property("contentServerAttachments", "Content Server Attachments",
                PropertyType.CONTENT);
            ImageProperty = new Property("image", "Image", PropertyType.ASSET);
            ContentProperty = new Property("body", "Body", PropertyType.CONTENT);
            InstructionsProperty = new Property("instructions", "Instructions", PropertyType.CONTENT);
            // Options are passed as trailing string arguments and kept in the order given; "None"
            // is last here and in the status list below.
            PriorityProperty = new Property("priority", "Priority", PropertyType.SELECT, "Low", "Medium",
                "High", "None")
            { Restricted = true };
            // Seven status options. StatusValueProperty further down reuses this key and label
            // without them.
            StatusProperty = new Property("status", "Status", PropertyType.SELECT, "Cancelled",
                "Completed", "Pending", "In Process", "Issue", "On Hold", "None")
            { Restricted = true };
            AssignedToProperty = new Property("assignedTo", "Assigned To", PropertyType.USER);
            // The key "dateDue" is also given to DateDue further down, with a different label.
            DateDueProperty = new Property("dateDue", "Due/Current Date", PropertyType.DATE);
            DateStartProperty = new Property("dateStart", "Start/Original Date", PropertyType.DATE);
            DateCompleteProperty = new Property("dateCompletion", "Completion/Actual Date", PropertyType.DATE);
            IsMilestoneProperty = new Property("isMilestone", "IsMilestone", PropertyType.BOOLEAN);
            RmName = new Property("rmClassificationName", "RM Classification Name", PropertyType.CATEGORIES);
            RmFileNumber = new Property("rmFileNumber", "RM File Number", PropertyType.TEXT);
            RmRsi = new Property("rmRsi", "RM Rsi", PropertyType.TEXT);
            RmStatus = new Property("rmStatus", "RM Status", PropertyType.TEXT);
            RmStatusDate = new Property("rmStatusDate", "RM Status Date", PropertyType.DATE);
            RmEssential = new Property("rmEssential", "RM Essential", PropertyType.TEXT);
            RmOfficial = new Property("rmOfficial", "RM Official", PropertyType.BOOLEAN);
            ContainerProperty = new Property("container", "container", PropertyType.BOOLEAN);
            FavoriteProperty = new Property("favorite", "Favorite", PropertyType.BOOLEAN);
            ContainerSizeProperty = new Property("containerSize", "Container Size", PropertyType.CATEGORY);
            DateDue = new Property("dateDue", "Date Due", PropertyType.DATE);
            FollowupIdProperty = new Property("followupId", "Follow Up Id", PropertyType.TEXT);
            FromUserIdProperty = new Property("fromUserId", "From User Id", PropertyType.TEXT);
            LocationIdProperty = new Property("locationId", "Location Id", PropertyType.TEXT);
            LocationNameProperty = new Property("locationName", "Location Name", PropertyType.TEXT);
            MapTaskSubtypeProperty = new Property("mapTaskSubtype", "Map Task Subtype", PropertyType.TEXT);
            StatusValueProperty = new Property("status", "Status", PropertyType.TEXT);
            StatusNameProperty = new Property("statusName", "Status Name", PropertyType.TEXT);
            // Unlike the other WorkFlow entries, whose keys are camel case, this key contains
            // spaces and is identical to its label.
            WorkFlowIdProperty = new Property("Work Flow Id", "Work Flow Id", PropertyType.TEXT);
            WorkFlowOpenInSmartUiProperty = new Property("workFlowOpenInSmartUi", "WorkFlow Open In Smart Ui", PropertyType.BOOLEAN);
            WorkFlowSubWorkFlowIdProperty = new Property("workFlowSubWorkFlowId", "WorkFlow SubWorkFlow Id", PropertyType.TEXT);
            WorkFlowSubWorkFlowTaskIdProperty = new Property("workFlowSubWorkFlowTaskId", "WorkFlow SubWorkFlow Task Id", PropertyType.TEXT);
            NameProperty = new Property("name", "Name", PropertyType.TEXT);
            // Shares the label "Priority" with PriorityProperty but has its own key,
            // "priorityValue", and is a CATEGORY with no option list, so the label alone does not
            // identify which priority property is meant.
            PriorityValueProperty = new Property("priorityValue", "Priority", PropertyType.CATEGORY);
            PriorityNameProperty = new Property("priorityName", "Priority Name", PropertyType.TEXT);
            ReservedProperty = new Property("Reserved", "Reserved", PropertyType.BOOLEAN);
            ReservedByProperty = new Property("ReservedBy", "Reserved By", PropertyType.USER);
            ReservedDateProperty = new Property("ReservedDate", "Reserved Date", PropertyType.DATE);
            // The key is "CommentsProperty" and the label "Comments", the same label
            // CommentsProperty uses with key "comments"; both are CONTENT, so only the key
            // separates them.
            CommentsUrlProperty = new Property("CommentsProperty", "Comments", PropertyType.CONTENT);
        }

    }
}
