/*
 * Declares the enumerations that give fixed integers to Content Server object kinds and request
 * options. ContentServerSubType maps node subtype numbers to members, and a Description attribute
 * holds a readable label where one is given. Its negative members form a separate block below
 * zero. NodeType, FolderInformation, EntityType and ContentServerSecurityType likewise tie names
 * to explicit integers, so their values matter more than their order. DefaultEntityGroupName
 * carries only labels, with implicit values 0 to 2.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Common;
using System.IO;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Resources;
using System.Security;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using HtmlAgilityPack;
using PuppeteerSharp;
using RestSharp;
using Talnelio.Common.EcmContentServerExporter.CustomOptionsWizard;
using Talnelio.Common.EcmExporter;
using Timer = System.Timers.Timer;

namespace Talnelio.Common.EcmContentServerExporter
{
    /// <summary>
    /// Members are not sorted by value, so find one by its number or name rather than by its
    /// position. Each value is unique within this enum, so casting an integer yields at most one
    /// member.
    /// </summary>
    public enum ContentServerSubType
    {
        // for legacty reasons, these are different
        [Description("Direct Roots")] DirectRoots = -3,
        /// <summary>
        /// Unlike most members, its Description repeats the member name exactly instead of spacing
        /// it into words.
        /// </summary>
        [Description("ITEM_FROM_CSV_FILE")] ITEM_FROM_CSV_FILE = -4,
        [Description("Comment Discussion Board")] CommentDiscussionBoard = -5,
        [Description("Comment")] Comment = -6,
        [Description("Personal Workspaces")] PersonalWorkSpace = -7,
        [Description("My Assignments")] MyAssignments = -8,
        [Description("Initiated Workflow Map")] InitiatedWorkflowMap = -9,
        /// <summary>
        /// These are not server subtype numbers either: no node the server lists carries them, so
        /// the checks that name them never match a plain folder (0).
        /// </summary>
        Volume = -10,
        [Description("OT Administration Base")] OTAdministrationBase = -11,
        [Description("Administration Workspace")] AdministrationWorkspace = -12,
        [Description("My Canvas")] MyCanvas = -13,


        // MIME TYPES
        Folder = 0,
        [Description("Alias/Shortcut")] Alias = 1,
        [Description("Discussion Topic")] Topic = 130,
        [Description("Categories Volume")] CategoriesVolume = 133,
        Reply = 134,
        [Description("Compound Document")] CompoundDocument = 136,
        [Description("URL")] URL = 140,
        [Description("Enterprise Workspace")] EnterpriseWorkspace = 141,
        [Description("My Workspace")] MyWorkspace = 142,
        /// <summary>
        /// 848 and 854 sit out of numeric order between 142 and 143; their place in the list has no
        /// effect on their values.
        /// </summary>
        [Description("Business Workspace")] BusinessWorkspace = 848,
        [Description("Related Business Workspace")] RelatedBusinessWorkspace = 854,
        [Description("Discussion Volume")] DiscussionVolume = 143,
        Document = 144,
        [Description("Text Document")] TextDocument = 145,
        [Description("Workflow Step")] WorkflowStep = 153,
        [Description("Classification Tree")] ClassificationTree = 196,
        [Description("Classification Volume")] ClassificationVolume = 198,
        Classification = 199,
        [Description("Project Workspace")] ProjectWorkspace = 201,
        Project = 202,
        [Description("Task List")] TaskList = 204,
        [Description("Task Group")] TaskGroup = 205,
        Task = 206,
        Channel = 207,
        News = 208,
        [Description("Channel Volume")] ChannelVolume = 209,
        [Description("Task List Volume")] TaskListVolume = 210,
        [Description("Task Milestone")] TaskMilestone = 212,
        [Description("Discussion")] Discussion = 215,
        Collection = 298,
        [Description("XML DTD")] XMLDTD = 335,
        [Description("Email Container")] EmailContainer = 557,
        [Description("Physical Item")] PhysicalItem = 411,
        /// <summary>
        /// Negating PhysicalItem's 411 gives -411, a distinct value that still shares the label
        /// "Physical Item", so the two render alike while comparing unequal.
        /// </summary>
        [Description("Physical Item")] PhysicalItemAsContainer = -411,
        [Description("Physical Item Container")] PhysicalItemContainer = 412,
        [Description("Physical Item Box")] PhysicalItemBox = 424,

        // SUBTYPES
        Email = 749,
        /// <summary>
        /// Community Volume is 3030201, one below Community's 3030202, though it is listed second.
        /// </summary>
        Community = 3030202,
        [Description("Community Volume")] CommunityVolume = 3030201,
        MailArchive = 3030310,
        Library = 3030329,
        [Description("eMail Store")] EMailStore = 3030331,
        Mail = 3030130,
        Blog = 356,
        [Description("Blog Entry")] BlogEntry = 357,
        BlogComment = 348,
        BlogCommentsWorkspace = 347,
        BlogCommentsVolume = 345,
        BlogComments = 346,
        IssuesVolume = 361,
        /// <summary>
        /// Each entry kind is one above its container: FAQ 123475 with entry 123476, and Forum
        /// 123469 with topic 123470.
        /// </summary>
        FAQ = 123475,
        [Description("FAQ Entry")] FAQEntry = 123476,
        Forum = 123469,
        [Description("Communities Forum Topic")] ForumTopic = 123470,
        [Description("eMail Volume")] EmailVolume = 750,
        [Description("eMail Folder")] EmailFolder = 751,
        [Description("Meeting Room")] MeetingRoom = 666,
        Generation = 2,
        [Description("Workflow Map")] WorkflowMap = 128,
        Category = 131,
        [Description("Workflow Attachment")] WorkflowAttachment = 154,
        Form = 223,
        [Description("Form Template")] FormTemplate = 230,
        Poll = 218,
        Report = 299,
        Cluster = 400,
        [Description("Document Template Volume")] DocumentTemplateVolume = 20541,
        [Description("Appearance XML Folder")] AppearanceXMLFolder = 30275,
        XPression = 120374,
        XPression2 = 120375,
        [Description("Query File")] QueryFile = 296,
        [Description("Saved Search")] SavedSearch = 258,
        /// <summary>
        /// Link kinds asked for among the children of a collection. No server number is known for
        /// them; the values only have to stay unique here.
        /// </summary>
        [Description("Shortcut eDOCS")] ShortCutEdoc = 90001,
        [Description("Shortcut Task To Do")] ShortCutTaskToDo = 90002,
        [Description("Job Assignment Requests")] JobAssignmentOerequests = 90003,
        [Description("Virtual Children")] VirtualChildren = 90004,

        // NEW in CS10
        [Description("Extended ECM")] ExtendedEcm = 882,
        [Description("Event Action Center Configuration")] EventActionCenterConfiguration = 898,
        [Description("Virtual Folder")] VirtualFolder = 899,
        [Description("Facets Volume")] FacetsVolume = 901,
        [Description("Perspectives Volume")] PerspectivesVolume = 908,
        [Description("Perspective Assets")] PerspectiveAssets = 954,

        // Content Server 10.5 subtypes
        [Description("Project Profile")] ProjectProfile = 5001,
        [Description("Project Workspaces")] ProjectWorkspaces = 5006,
        [Description("Storage Category")] StorageCategory = 5010,
        [Description("Storage")] Storage = 5011,

        /// <summary>
        /// The contract kinds run from 31066 to 31068 in sequence, then jump to 31108 and 31109 for
        /// the two folder kinds.
        /// </summary>
        Binder = 31066,
        [Description("Contract File")] ContractFile = 31067,
        [Description("Contract Document")] ContractDocument = 31068,
        [Description("Contract Folder")] ContractFolder = 31108,
        [Description("Hierarchical Storage Folder")] HierarchicalStorageFolder = 31109
    }

    /// <summary>
    /// NonContainers (-3) has the same number as ContentServerSubType.DirectRoots, so an integer
    /// alone cannot tell the two apart; keep the enum type together with the value.
    /// </summary>
    enum NodeType
    {
        [Description("All Containers")] AllContainers = -1,
        [Description("Searchable Objects")] SearchableObjects = -2,
        [Description("All Non-containers")] NonContainers = -3
    }

    /// <summary>
    /// There are no explicit values, so Coordinators is 0, Guests 1 and Members 2; reordering the
    /// members changes those numbers.
    /// </summary>
    enum DefaultEntityGroupName
    {
        [Description("Coordinators")] Coordinators,
        [Description("Guests")] Guests,
        [Description("Members")] Members
    }

    /// <summary>
    /// There is no member for 0, so default(FolderInformation) is an unnamed value.
    /// </summary>
    enum FolderInformation
    {
        // those numbers are sent to the API, do not modify
        Extract = 1,
        PartialExtract = 2
    }

    /// <summary>
    /// Values are sparse: 0, 1, 8 and 9 for the named kinds and -99997 for Unknown.
    /// </summary>
    enum EntityType
    {
        [Description("User")] User = 0,
        [Description("Group")] Group = 1,
        [Description("Unknown")] Unknown = -99997,
        [Description("External User")] EXTERNAL_USER = 8,
        [Description("External Group")] EXTERNAL_GROUP = 9,
        /// <summary>
        /// Takes the implicit value 10, one past EXTERNAL_GROUP's explicit 9.
        /// </summary>
        nn
    }

    /// <summary>
    /// The member "type" of /api/v1/members/{id}. User (0) and Group (1) agree with EntityType.
    /// </summary>
    enum ContentServerSecurityType
    {
        [Description("User")] User = 0,
        [Description("Group")] Group = 1,
        /// <summary>
        /// Public (2) through OTAdminUser (4) have no EntityType member with the same number, and
        /// EntityType's 8 and 9 have no counterpart here.
        /// </summary>
        [Description("Public")] Public = 2,
        [Description("System or Public Access")] SystemOrPublicAccess = 3,
        [Description("OT Admin User")] OTAdminUser = 4
    }
}
