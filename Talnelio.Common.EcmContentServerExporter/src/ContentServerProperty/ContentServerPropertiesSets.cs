/*
 * Builds the PropertySet definitions the exporter uses and keeps them in static fields shared
 * across the process. InitializePropertySets must run first: it creates the fixed sets, gathers
 * eight of them into AllPropertySets in a fixed order, and builds the filter and comment sets.
 * InitializeCustomPropertySets then builds fresh folder, document and mail sets from the export
 * flags and puts them at the head of CustomizedContentServerPropertySets. It appends a clone of
 * every set in AllPropertySets and picks the Customized fields out by their position in the list.
 * Each call overwrites the fields it sets, so the latest call wins.
 */
using System.Collections.Generic;
using Talnelio.Common.EcmExporter;

namespace Talnelio.Common.EcmContentServerExporter.ContentServerProperty
{
    /// <summary>
    /// required declare property sets
    /// </summary>
    internal static class ContentServerPropertiesSets
    {
        #region Property Sets

        /// <summary>
        /// All of these fields stay null until InitializePropertySets or the Get methods assign
        /// them, so any code that reads them must run after that.
        /// </summary>
        internal static PropertySet FilterPropertySet;
        internal static PropertySet WorkFlowStepPropertySet;
        internal static PropertySet FolderPropertySet;
        internal static PropertySet PhysicalItemPropertySet;
        internal static PropertySet DocumentPropertySet;
        internal static PropertySet MailPropertySet;
        internal static PropertySet FormPropertySet;
        internal static PropertySet UrlPropertySet;
        internal static PropertySet CommentPropertySet;
        internal static PropertySet GenerationPropertySet;
        internal static PropertySet AliasPropertySet;
        internal static PropertySet NewsPropertySet;
        internal static PropertySet TopicPropertySet;
        internal static PropertySet CollectionPropertySet;
        /// <summary>
        /// InitializePropertySets fills this array in the order Url, Alias, Generation, News,
        /// Topic, WorkFlowStep, Form, PhysicalItem. InitializeCustomPropertySets relies on that
        /// order to map list positions to its Customized fields, so reordering or inserting here
        /// changes which set each field receives.
        /// </summary>
        internal static PropertySet[] AllPropertySets;

        /// <summary>
        /// Only InitializeCustomPropertySets sets these fields. The folder, document and mail
        /// fields point to the same objects that the Get methods also store in FolderPropertySet,
        /// DocumentPropertySet and MailPropertySet.
        /// </summary>
        internal static PropertySet CustomizedWorkFlowStepPropertySet;
        internal static PropertySet CustomizedDocumentPropertySet;
        internal static PropertySet CustomizedTopicPropertySet;
        internal static PropertySet CustomizedFolderPropertySet;
        internal static PropertySet CustomizedLinkPropertySet;
        internal static PropertySet CustomizedAliasPropertySet;
        internal static PropertySet CustomizedNewsPropertySet;
        internal static PropertySet CustomizedMailPropertySet;
        internal static PropertySet CustomizedGenerationPropertySet;

        /// <summary>
        /// Holds the customized folder, document and mail sets at positions 0 to 2, then the clones
        /// of AllPropertySets at 3 to 10, then CommentPropertySet at 11 when comments are exported.
        /// </summary>
        internal static List<PropertySet> CustomizedContentServerPropertySets;

        #endregion

        /// <summary>
        /// Creates a new mail set on each call and also stores it in MailPropertySet, replacing any
        /// earlier instance there. The returned object and the field are the same reference.
        /// </summary>
        internal static PropertySet GetMailPropertySet(bool exportRmAttributes)
        {
            MailPropertySet = new PropertySet("mailPropertySet", "Mail PropertySet");
            MailPropertySet.AddProperties(ContentServerCommonProperties.CommonProperties);
            MailPropertySet.AddProperty(ContentServerProperties.FileSizeProperty);
            // The title is assigned as the display-name property instead of being added with
            // AddProperty, the same pattern most sets here use.
            MailPropertySet.DisplayNameProperty = ContentServerProperties.TitleProperty;
            MailPropertySet.AddProperty(ContentServerProperties.FileName);
            MailPropertySet.AddProperty(ContentServerProperties.VersionNumberProperty);
            MailPropertySet.AddProperty(ContentServerProperties.ModifiedProperty);
            MailPropertySet.AddProperty(ContentServerProperties.OwnedByProperty);
            MailPropertySet.AddProperty(ContentServerProperties.ModifiedByProperty);
            MailPropertySet.AddProperty(ContentServerProperties.ParentIdProperty);
            MailPropertySet.AddProperty(ContentServerProperties.AttachmentsProperty);
            MailPropertySet.AddProperty(ContentServerProperties.ParentFolderNameProperty);
            MailPropertySet.AddProperty(ContentServerProperties.FolderPathProperty);
            MailPropertySet.AddProperty(ContentServerProperties.AuditTrailProperty);
            MailPropertySet.AddProperty(ContentServerProperties.VolIdProperty);
            MailPropertySet.AddProperty(ContentServerProperties.SubjectProperty);
            MailPropertySet.AddProperty(ContentServerProperties.ToProperty);
            MailPropertySet.AddProperty(ContentServerProperties.CcProperty);
            MailPropertySet.AddProperty(ContentServerProperties.FromProperty);
            MailPropertySet.AddProperty(ContentServerProperties.SentProperty);
            MailPropertySet.AddProperty(ContentServerProperties.ReceivedProperty);
            // Returning early leaves the RM properties out entirely. When they are wanted, they
            // are always appended last, after the mail-specific properties.
            if (!exportRmAttributes)
            {
                return MailPropertySet;
            }

            // RmProperties is added as a whole group through AddProperties, in the same way as
            // CommonProperties at the start.
            MailPropertySet.AddProperties(ContentServerCommonProperties.RmProperties);

            return MailPropertySet;
        }

        /// <summary>
        /// Builds the document set in a fixed order: common properties, then the fixed document
        /// properties, then the optional groups in the order comment URL, reservation fields, RM
        /// properties. For example, with exportComment and exportRmAttributes true and
        /// exportReservationRelatedMetaData false, the set ends with CommentsUrlProperty followed
        /// by the RM properties. The new instance also replaces DocumentPropertySet.
        /// </summary>
        internal static PropertySet GetDocumentPropertySet(bool exportRmAttributes, 
            bool exportReservationRelatedMetaData, bool exportComment)
        {
            DocumentPropertySet = new PropertySet("documentPropertySet", "Document PropertySet");
            DocumentPropertySet.AddProperties(ContentServerCommonProperties.CommonProperties);
            DocumentPropertySet.AddProperty(ContentServerProperties.DownloadUrlProperty);
            DocumentPropertySet.AddProperty(ContentServerProperties.FileSizeProperty);
            DocumentPropertySet.DisplayNameProperty = ContentServerProperties.TitleProperty;
            DocumentPropertySet.AddProperty(ContentServerProperties.ModifiedProperty);
            DocumentPropertySet.AddProperty(ContentServerProperties.OwnedByProperty);
            DocumentPropertySet.AddProperty(ContentServerProperties.ModifiedByProperty);
            DocumentPropertySet.AddProperty(ContentServerProperties.ParentIdProperty);
            DocumentPropertySet.AddProperty(ContentServerProperties.ParentFolderNameProperty);
            DocumentPropertySet.AddProperty(ContentServerProperties.FolderPathProperty);
            DocumentPropertySet.AddProperty(ContentServerProperties.FileName);
            DocumentPropertySet.AddProperty(ContentServerProperties.FileType);
            DocumentPropertySet.AddProperty(ContentServerProperties.AuditTrailProperty);
            DocumentPropertySet.AddProperty(ContentServerProperties.VolIdProperty);
            DocumentPropertySet.AddProperty(ContentServerProperties.LockedProperty);
            DocumentPropertySet.AddProperty(ContentServerProperties.LockedDateProperty);
            DocumentPropertySet.AddProperty(ContentServerProperties.LockedUserIdProperty);
            DocumentPropertySet.AddProperty(ContentServerProperties.MimeTypeProperty);
            DocumentPropertySet.AddProperty(ContentServerProperties.OwnerIdProperty);
            DocumentPropertySet.AddProperty(ContentServerProperties.ProviderIdProperty);
            DocumentPropertySet.AddProperty(ContentServerProperties.ProviderNameProperty);
            DocumentPropertySet.AddProperty(ContentServerProperties.VersionIdProperty);
            DocumentPropertySet.AddProperty(ContentServerProperties.VersionNumberProperty);
            DocumentPropertySet.AddProperty(ContentServerProperties.VersionMajorNumberProperty);
            DocumentPropertySet.AddProperty(ContentServerProperties.VersionMinorNumberProperty);
            DocumentPropertySet.AddProperty(ContentServerProperties.VersionDescriptionProperty);

            if (exportComment)
            {
                DocumentPropertySet.AddProperty(ContentServerProperties.CommentsUrlProperty);
            }

            // The three reservation properties are added together or not at all.
            if (exportReservationRelatedMetaData)
            {
                DocumentPropertySet.AddProperty(ContentServerProperties.ReservedProperty);
                DocumentPropertySet.AddProperty(ContentServerProperties.ReservedByProperty);
                DocumentPropertySet.AddProperty(ContentServerProperties.ReservedDateProperty);
            }
            if (!exportRmAttributes)
            {
                return DocumentPropertySet;
            }

            DocumentPropertySet.AddProperties(ContentServerCommonProperties.RmProperties);

            return DocumentPropertySet;
        }

        /// <summary>
        /// Follows the same pattern as the document set, but without reservation fields. The extra
        /// true passed to the constructor appears only here and for the workflow step set in this
        /// file. The result also replaces FolderPropertySet.
        /// </summary>
        internal static PropertySet GetFolderPropertySet(bool exportRmAttributes, bool exportComment)
        {
            FolderPropertySet = new PropertySet("folderPropertySet", "Folder PropertySet", true);
            FolderPropertySet.AddProperties(ContentServerCommonProperties.CommonProperties);
            FolderPropertySet.DisplayNameProperty = ContentServerProperties.TitleProperty;
            FolderPropertySet.AddProperty(ContentServerProperties.ModifiedProperty);
            FolderPropertySet.AddProperty(ContentServerProperties.OwnedByProperty);
            FolderPropertySet.AddProperty(ContentServerProperties.ModifiedByProperty);
            FolderPropertySet.AddProperty(ContentServerProperties.ParentIdProperty);
            FolderPropertySet.AddProperty(ContentServerProperties.FolderPathProperty);
            FolderPropertySet.AddProperty(ContentServerProperties.AuditTrailProperty);
            FolderPropertySet.AddProperty(ContentServerProperties.VolIdProperty);

            if (exportComment)
            {
                FolderPropertySet.AddProperty(ContentServerProperties.CommentsUrlProperty);
            }
            // As with the document set, the comment URL, when enabled, always comes before the RM
            // properties.
            if (!exportRmAttributes)
            {
                return FolderPropertySet;
            }

            FolderPropertySet.AddProperties(ContentServerCommonProperties.RmProperties);

            return FolderPropertySet;
        }

        /// <summary>
        /// Returns a new set for each task list and stores it in no field, so it is never part of
        /// CustomizedContentServerPropertySets or AllPropertySets.
        /// </summary>
        internal static PropertySet GetTaskListPropertySet(string taskListName, string taskListId)
        {
            // The set name combines both arguments: "Tasks" and "42" give "Tasks Properties (42)".
            // Two task lists that share a name still get different set names when their ids
            // differ.
            var propertySet =
                new PropertySet(taskListName + " Properties (" + taskListId + ")", "Properties of a task");
            propertySet.AddProperties(ContentServerCommonProperties.CommonProperties);
            propertySet.AddProperty(ContentServerProperties.ModifiedProperty);
            propertySet.AddProperty(ContentServerProperties.VolIdProperty);
            // Task sets add assignment, priority, status, comments, instructions and the due,
            // start and complete dates, plus two attachment properties at the end.
            propertySet.AddProperty(ContentServerProperties.AssignedToProperty);
            propertySet.AddProperty(ContentServerProperties.PriorityProperty);
            propertySet.AddProperty(ContentServerProperties.StatusProperty);
            propertySet.AddProperty(ContentServerProperties.CommentsProperty);
            propertySet.AddProperty(ContentServerProperties.InstructionsProperty);
            propertySet.AddProperty(ContentServerProperties.DateDueProperty);
            propertySet.AddProperty(ContentServerProperties.DateStartProperty);
            propertySet.AddProperty(ContentServerProperties.DateCompleteProperty);
            propertySet.AddProperty(ContentServerProperties.IsMilestoneProperty);
            propertySet.AddProperty(ContentServerProperties.OwnedByProperty);
            propertySet.DisplayNameProperty = ContentServerProperties.TitleProperty;
            propertySet.AddProperty(ContentServerProperties.AttachmentsProperty);
            propertySet.AddProperty(ContentServerProperties.ContentServerAttachmentProperty);
            propertySet.AddProperty(ContentServerProperties.ParentFolderNameProperty);
            propertySet.AddProperty(ContentServerProperties.FolderPathProperty);
            propertySet.AddProperty(ContentServerProperties.ParentIdProperty);
            propertySet.AddProperty(ContentServerProperties.AuditTrailProperty);

            return propertySet;
        }

        /// <summary>
        /// Requires InitializePropertySets to have run first. AllPropertySets is read for its
        /// Length, which throws NullReferenceException while it is still null. With exportComment
        /// true, a CommentPropertySet that was never built would be added to the list as null.
        /// </summary>
        internal static void InitializeCustomPropertySets(bool exportRmAttributes, 
            bool exportReservationRelatedMetaData, bool exportComment)
        {
            // These three calls also overwrite FolderPropertySet, DocumentPropertySet and
            // MailPropertySet, so the plain and customized fields end up holding the same objects.
            CustomizedFolderPropertySet = GetFolderPropertySet(exportRmAttributes, exportComment);
            CustomizedDocumentPropertySet = GetDocumentPropertySet(exportRmAttributes, 
                exportReservationRelatedMetaData, exportComment);
            CustomizedMailPropertySet = GetMailPropertySet(exportRmAttributes);

            // The capacity covers the eight shared sets plus the three built above, 11 entries in
            // all. Adding the comment set grows the list past that.
            CustomizedContentServerPropertySets = new List<PropertySet>(AllPropertySets.Length + 3)
            {
                CustomizedFolderPropertySet,
                CustomizedDocumentPropertySet,
                CustomizedMailPropertySet
            };

            foreach (var propertySet in AllPropertySets)
            {
                // Each shared set goes in as the result of its Clone call, not as the shared
                // instance, and in AllPropertySets order.
                CustomizedContentServerPropertySets.Add((PropertySet) propertySet.Clone());
            }
            // These positions follow from the list layout. Position 3 is the clone of
            // UrlPropertySet, so CustomizedLinkPropertySet holds that clone; then 4 is Alias, 5
            // Generation, 6 News, 7 Topic and 8 WorkFlowStep. The Form and PhysicalItem clones at
            // 9 and 10 stay in the list without a field of their own.
            CustomizedLinkPropertySet = CustomizedContentServerPropertySets[3];
            CustomizedAliasPropertySet = CustomizedContentServerPropertySets[4];
            CustomizedGenerationPropertySet = CustomizedContentServerPropertySets[5];
            CustomizedNewsPropertySet = CustomizedContentServerPropertySets[6];
            CustomizedTopicPropertySet = CustomizedContentServerPropertySets[7];
            CustomizedWorkFlowStepPropertySet = CustomizedContentServerPropertySets[8];
            if (exportComment)
            {
                // Unlike the sets above, the comment set is added as the shared instance itself,
                // not as a clone.
                CustomizedContentServerPropertySets.Add(CommentPropertySet);
            }
        }

        /// <summary>
        /// Builds every fixed set and must run before InitializeCustomPropertySets. Calling it
        /// again replaces every instance it creates. Clones or references already taken elsewhere
        /// keep pointing to the old objects.
        /// </summary>
        internal static void InitializePropertySets()
        {
            // Physical items get only the common, modified, owner, modifier, parent, path, audit
            // trail and volume properties, with no size, URL or attachment fields.
            PhysicalItemPropertySet = new PropertySet("physicalItemPropertySet", "Physical Item PropertySet");
            PhysicalItemPropertySet.AddProperties(ContentServerCommonProperties.CommonProperties);
            PhysicalItemPropertySet.DisplayNameProperty = ContentServerProperties.TitleProperty;
            PhysicalItemPropertySet.AddProperty(ContentServerProperties.ModifiedProperty);
            PhysicalItemPropertySet.AddProperty(ContentServerProperties.OwnedByProperty);
            PhysicalItemPropertySet.AddProperty(ContentServerProperties.ModifiedByProperty);
            PhysicalItemPropertySet.AddProperty(ContentServerProperties.ParentIdProperty);
            PhysicalItemPropertySet.AddProperty(ContentServerProperties.FolderPathProperty);
            PhysicalItemPropertySet.AddProperty(ContentServerProperties.AuditTrailProperty);
            PhysicalItemPropertySet.AddProperty(ContentServerProperties.VolIdProperty);

            // Unlike the other sets, this one starts without the common properties. It adds
            // TitleProperty as an ordinary property instead of assigning DisplayNameProperty.
            WorkFlowStepPropertySet = new PropertySet("workFlowStepPropertySet", "Workflow Step PropertySet", true);

            WorkFlowStepPropertySet.AddProperty(ContentServerProperties.ParentFolderNameProperty);
            WorkFlowStepPropertySet.AddProperty(ContentServerProperties.AttachmentsProperty);
            WorkFlowStepPropertySet.AddProperty(ContentServerProperties.FolderPathProperty);
            WorkFlowStepPropertySet.AddProperty(ContentServerProperties.ParentIdProperty);
            WorkFlowStepPropertySet.AddProperty(ContentServerProperties.TitleProperty);
            WorkFlowStepPropertySet.AddProperty(ContentServerProperties.ContainerProperty);
            WorkFlowStepPropertySet.AddProperty(ContentServerProperties.ContainerSizeProperty);
            WorkFlowStepPropertySet.AddProperty(ContentServerProperties.DateDue);
            WorkFlowStepPropertySet.AddProperty(ContentServerProperties.DescriptionProperty);
            WorkFlowStepPropertySet.AddProperty(ContentServerProperties.FavoriteProperty);
            WorkFlowStepPropertySet.AddProperty(ContentServerProperties.FollowupIdProperty);
            WorkFlowStepPropertySet.AddProperty(ContentServerProperties.FromUserIdProperty);
            WorkFlowStepPropertySet.AddProperty(ContentServerProperties.IdProperty);
            WorkFlowStepPropertySet.AddProperty(ContentServerProperties.InstructionsProperty);
            WorkFlowStepPropertySet.AddProperty(ContentServerProperties.LocationIdProperty);
            WorkFlowStepPropertySet.AddProperty(ContentServerProperties.LocationNameProperty);
            WorkFlowStepPropertySet.AddProperty(ContentServerProperties.MapTaskSubtypeProperty);
            WorkFlowStepPropertySet.AddProperty(ContentServerProperties.NameProperty);
            WorkFlowStepPropertySet.AddProperty(ContentServerProperties.PriorityValueProperty);
            WorkFlowStepPropertySet.AddProperty(ContentServerProperties.PriorityNameProperty);
            WorkFlowStepPropertySet.AddProperty(ContentServerProperties.StatusValueProperty);
            WorkFlowStepPropertySet.AddProperty(ContentServerProperties.StatusNameProperty);
            WorkFlowStepPropertySet.AddProperty(ContentServerProperties.ItemTypeProperty);
            WorkFlowStepPropertySet.AddProperty(ContentServerProperties.ItemTypeTextProperty);
            WorkFlowStepPropertySet.AddProperty(ContentServerProperties.WorkFlowIdProperty);
            WorkFlowStepPropertySet.AddProperty(ContentServerProperties.WorkFlowOpenInSmartUiProperty);
            WorkFlowStepPropertySet.AddProperty(ContentServerProperties.WorkFlowSubWorkFlowIdProperty);
            WorkFlowStepPropertySet.AddProperty(ContentServerProperties.WorkFlowSubWorkFlowTaskIdProperty);

            FormPropertySet = new PropertySet("formPropertySet", "Form PropertySet");
            FormPropertySet.AddProperties(ContentServerCommonProperties.CommonProperties);
            FormPropertySet.DisplayNameProperty = ContentServerProperties.TitleProperty;
            FormPropertySet.AddProperty(ContentServerProperties.ModifiedProperty);
            FormPropertySet.AddProperty(ContentServerProperties.OwnedByProperty);
            FormPropertySet.AddProperty(ContentServerProperties.ModifiedByProperty);
            FormPropertySet.AddProperty(ContentServerProperties.ParentIdProperty);
            FormPropertySet.AddProperty(ContentServerProperties.FolderPathProperty);
            FormPropertySet.AddProperty(ContentServerProperties.ParentFolderNameProperty);
            FormPropertySet.AddProperty(ContentServerProperties.AuditTrailProperty);
            FormPropertySet.AddProperty(ContentServerProperties.VolIdProperty);
            FormPropertySet.AddProperty(ContentServerProperties.FileSizeProperty);

            // The Url, Collection, Generation and Alias sets carry the same properties. Url and
            // Collection also add them in the same order, while Generation and Alias add them in a
            // different order.
            UrlPropertySet = new PropertySet("URLPropertySet", "Url PropertySet");
            UrlPropertySet.AddProperties(ContentServerCommonProperties.CommonProperties);
            UrlPropertySet.AddProperty(ContentServerProperties.FileSizeProperty);
            UrlPropertySet.DisplayNameProperty = ContentServerProperties.TitleProperty;
            UrlPropertySet.AddProperty(ContentServerProperties.ModifiedProperty);
            UrlPropertySet.AddProperty(ContentServerProperties.OwnedByProperty);
            UrlPropertySet.AddProperty(ContentServerProperties.ModifiedByProperty);
            UrlPropertySet.AddProperty(ContentServerProperties.ParentIdProperty);
            UrlPropertySet.AddProperty(ContentServerProperties.UrlProperty);
            UrlPropertySet.AddProperty(ContentServerProperties.DownloadUrlProperty);
            UrlPropertySet.AddProperty(ContentServerProperties.AttachmentsProperty);
            UrlPropertySet.AddProperty(ContentServerProperties.ParentFolderNameProperty);
            UrlPropertySet.AddProperty(ContentServerProperties.FolderPathProperty);
            UrlPropertySet.AddProperty(ContentServerProperties.AuditTrailProperty);
            UrlPropertySet.AddProperty(ContentServerProperties.VolIdProperty);

            // This set is named "linkPropertySet", but it is not in AllPropertySets, so
            // InitializeCustomPropertySets never clones it. CustomizedLinkPropertySet comes from
            // the Url set instead.
            CollectionPropertySet = new PropertySet("linkPropertySet", "Link PropertySet");
            CollectionPropertySet.AddProperties(ContentServerCommonProperties.CommonProperties);
            CollectionPropertySet.AddProperty(ContentServerProperties.FileSizeProperty);
            CollectionPropertySet.DisplayNameProperty = ContentServerProperties.TitleProperty;
            CollectionPropertySet.AddProperty(ContentServerProperties.ModifiedProperty);
            CollectionPropertySet.AddProperty(ContentServerProperties.OwnedByProperty);
            CollectionPropertySet.AddProperty(ContentServerProperties.ModifiedByProperty);
            CollectionPropertySet.AddProperty(ContentServerProperties.ParentIdProperty);
            CollectionPropertySet.AddProperty(ContentServerProperties.UrlProperty);
            CollectionPropertySet.AddProperty(ContentServerProperties.DownloadUrlProperty);
            CollectionPropertySet.AddProperty(ContentServerProperties.AttachmentsProperty);
            CollectionPropertySet.AddProperty(ContentServerProperties.ParentFolderNameProperty);
            CollectionPropertySet.AddProperty(ContentServerProperties.FolderPathProperty);
            CollectionPropertySet.AddProperty(ContentServerProperties.AuditTrailProperty);
            CollectionPropertySet.AddProperty(ContentServerProperties.VolIdProperty);

            GenerationPropertySet = new PropertySet("generationPropertySet", "Generation PropertySet");
            GenerationPropertySet.AddProperties(ContentServerCommonProperties.CommonProperties);
            GenerationPropertySet.AddProperty(ContentServerProperties.FileSizeProperty);
            GenerationPropertySet.DisplayNameProperty = ContentServerProperties.TitleProperty;
            GenerationPropertySet.AddProperty(ContentServerProperties.ModifiedProperty);
            GenerationPropertySet.AddProperty(ContentServerProperties.OwnedByProperty);
            GenerationPropertySet.AddProperty(ContentServerProperties.ModifiedByProperty);
            GenerationPropertySet.AddProperty(ContentServerProperties.ParentIdProperty);
            GenerationPropertySet.AddProperty(ContentServerProperties.FolderPathProperty);
            GenerationPropertySet.AddProperty(ContentServerProperties.UrlProperty);
            GenerationPropertySet.AddProperty(ContentServerProperties.DownloadUrlProperty);
            GenerationPropertySet.AddProperty(ContentServerProperties.AttachmentsProperty);
            GenerationPropertySet.AddProperty(ContentServerProperties.ParentFolderNameProperty);
            GenerationPropertySet.AddProperty(ContentServerProperties.AuditTrailProperty);
            GenerationPropertySet.AddProperty(ContentServerProperties.VolIdProperty);

            AliasPropertySet = new PropertySet("aliasPropertySet", "Alias PropertySet");
            AliasPropertySet.AddProperties(ContentServerCommonProperties.CommonProperties);
            AliasPropertySet.AddProperty(ContentServerProperties.DownloadUrlProperty);
            AliasPropertySet.AddProperty(ContentServerProperties.FileSizeProperty);
            AliasPropertySet.DisplayNameProperty = ContentServerProperties.TitleProperty;
            AliasPropertySet.AddProperty(ContentServerProperties.ModifiedProperty);
            AliasPropertySet.AddProperty(ContentServerProperties.OwnedByProperty);
            AliasPropertySet.AddProperty(ContentServerProperties.ModifiedByProperty);
            AliasPropertySet.AddProperty(ContentServerProperties.ParentIdProperty);
            AliasPropertySet.AddProperty(ContentServerProperties.UrlProperty);
            AliasPropertySet.AddProperty(ContentServerProperties.AttachmentsProperty);
            AliasPropertySet.AddProperty(ContentServerProperties.ParentFolderNameProperty);
            AliasPropertySet.AddProperty(ContentServerProperties.FolderPathProperty);
            AliasPropertySet.AddProperty(ContentServerProperties.AuditTrailProperty);
            AliasPropertySet.AddProperty(ContentServerProperties.VolIdProperty);

            // News items carry no file size or download URL. In their place they get headline,
            // story, effective and expiration dates, comments and an image.
            NewsPropertySet = new PropertySet("newsPropertySet", "News PropertySet");
            NewsPropertySet.AddProperties(ContentServerCommonProperties.CommonProperties);
            NewsPropertySet.AddProperty(ContentServerProperties.ModifiedProperty);
            NewsPropertySet.AddProperty(ContentServerProperties.ModifiedByProperty);
            NewsPropertySet.AddProperty(ContentServerProperties.VolIdProperty);
            NewsPropertySet.AddProperty(ContentServerProperties.CommentsProperty);
            NewsPropertySet.AddProperty(ContentServerProperties.DateEffectiveProperty);
            NewsPropertySet.AddProperty(ContentServerProperties.DateExpirationProperty);
            NewsPropertySet.AddProperty(ContentServerProperties.HeadlineProperty);
            NewsPropertySet.AddProperty(ContentServerProperties.StoryProperty);
            NewsPropertySet.AddProperty(ContentServerProperties.OwnedByProperty);
            NewsPropertySet.DisplayNameProperty = ContentServerProperties.TitleProperty;
            NewsPropertySet.AddProperty(ContentServerProperties.AttachmentsProperty);
            NewsPropertySet.AddProperty(ContentServerProperties.ContentServerAttachmentProperty);
            NewsPropertySet.AddProperty(ContentServerProperties.ParentFolderNameProperty);
            NewsPropertySet.AddProperty(ContentServerProperties.FolderPathProperty);
            NewsPropertySet.AddProperty(ContentServerProperties.ParentIdProperty);
            NewsPropertySet.AddProperty(ContentServerProperties.AuditTrailProperty);
            NewsPropertySet.AddProperty(ContentServerProperties.ImageProperty);

            // The topic set is registered under the name "discussionPropertySet". ContentProperty,
            // added at its end, appears only in this set and the comment set.
            TopicPropertySet = new PropertySet("discussionPropertySet", "Discussion PropertySet");
            TopicPropertySet.AddProperties(ContentServerCommonProperties.CommonProperties);
            TopicPropertySet.AddProperty(ContentServerProperties.VolIdProperty);
            TopicPropertySet.AddProperty(ContentServerProperties.DownloadUrlProperty);           
            TopicPropertySet.AddProperty(ContentServerProperties.FileSizeProperty);
            TopicPropertySet.DisplayNameProperty = ContentServerProperties.TitleProperty;
            TopicPropertySet.AddProperty(ContentServerProperties.ModifiedProperty);
            TopicPropertySet.AddProperty(ContentServerProperties.OwnedByProperty);
            TopicPropertySet.AddProperty(ContentServerProperties.ModifiedByProperty);
            TopicPropertySet.AddProperty(ContentServerProperties.ParentIdProperty);
            TopicPropertySet.AddProperty(ContentServerProperties.AttachmentsProperty);
            TopicPropertySet.AddProperty(ContentServerProperties.ParentFolderNameProperty);
            TopicPropertySet.AddProperty(ContentServerProperties.FolderPathProperty);
            TopicPropertySet.AddProperty(ContentServerProperties.AuditTrailProperty);
            TopicPropertySet.AddProperty(ContentServerProperties.ContentProperty);

            #region All and Filter PropertySets

            // The position of each set in this array decides which field
            // InitializeCustomPropertySets gives its clone, so it has to stay in step with indices
            // 3 to 8 there.
            AllPropertySets = new[] {UrlPropertySet, AliasPropertySet, GenerationPropertySet, NewsPropertySet,
                                    TopicPropertySet, WorkFlowStepPropertySet, FormPropertySet, PhysicalItemPropertySet
            };

            // Properties available for filtering
            FilterPropertySet = new PropertySet("filter", "Filter");
            // Only these entries are offered for filtering. CategoryProperty appears in no other
            // set in this file.
            FilterPropertySet.AddProperty(ContentServerProperties.ModifiedProperty);
            FilterPropertySet.AddProperties(ContentServerCommonProperties.CommonProperties);
            FilterPropertySet.AddProperty(ContentServerProperties.OwnedByProperty);
            FilterPropertySet.AddProperty(ContentServerProperties.FileSizeProperty);
            FilterPropertySet.AddProperty(ContentServerProperties.CategoryProperty);

            #endregion

            // The comment set is built after AllPropertySets and left out of it. It reaches
            // CustomizedContentServerPropertySets only through the exportComment branch, and then
            // without being cloned.
            CommentPropertySet = new PropertySet("commentPropertySet", "Comment PropertySet");
            CommentPropertySet.AddProperties(ContentServerCommonProperties.CommonProperties);
            CommentPropertySet.DisplayNameProperty = ContentServerProperties.TitleProperty;
            CommentPropertySet.AddProperty(ContentServerProperties.ParentIdProperty);
            CommentPropertySet.AddProperty(ContentServerProperties.ParentFolderNameProperty);
            CommentPropertySet.AddProperty(ContentServerProperties.FolderPathProperty);
            CommentPropertySet.AddProperty(ContentServerProperties.ContentProperty);
            CommentPropertySet.AddProperty(ContentServerProperties.VolIdProperty);
            CommentPropertySet.AddProperty(ContentServerProperties.ModifiedProperty);
        }
    }
}
