namespace Talnelio.Common.EcmContentServerExporter
{
    /// <summary>
    /// 	Defines the type of action to execute on Content Server<br/>
    /// XmlExport (0), Browse (1), BrowseTask (2), BrowseTaskList (3), BrowseTaskGroup (4), BrowseMilestone (5), ViewNews (6), ViewChannel (7), View (8), Properties (9), VersionProperties (10), WorkflowStep (11), InitiatedWorkflowMap (12), WorkflowMap (13), viewheader (14), EditForm (15), OpenPoll (16), ViewPhysicalItems (17), ViewPhysicalItemsMetadata (18), ViewNode (19), nodeinfolc (20)
    /// </summary>
    enum LiveLinkAction
    {
        /// <summary>
        /// 	Returns the XML representation of the document
        /// </summary>
        XmlExport,
        /// <summary>
        /// Values follow declaration order from 0, so inserting or reordering a member shifts every
        /// later number listed in the summary.
        /// </summary>
        Browse,
        BrowseTask,
        BrowseTaskList,
        BrowseTaskGroup,
        BrowseMilestone,
        ViewNews,
        ViewChannel,
        View,
        Properties,
        VersionProperties,
        WorkflowStep,
        InitiatedWorkflowMap,
        WorkflowMap,
        /// <summary>
        /// The lowercase spelling is part of the member name, so converting this value to text
        /// gives "viewheader" in this casing.
        /// </summary>
        viewheader,
        EditForm,
        OpenPoll,
        ViewPhysicalItems,
        ViewPhysicalItemsMetadata,
        ViewNode,
        /// <summary>
        /// Lowercase like viewheader, because the name is sent as written.
        /// </summary>
        nodeinfolc,
    }

    /// <summary>
    /// 	Defines the Root ID for Livelink data source
    /// </summary>
    enum LiveLinkRoot
    {
        /// <summary>
        /// 	Root ID of the Livelink data source
        /// </summary>
        RootId = 2000,
    }


    /// <summary>
    /// 	Defines the starting point of traversing the docment hierarchy<br/>Base (0), Sub (1), None (2), Collection (3)
    /// </summary>
    enum LiveLinkScope
    {
        /// <summary>
        /// 	Use the Base document as the starting location
        /// </summary>
        Base,
        /// <summary>
        /// 	Use the all the subordinate documents as the starting location
        /// </summary>
        Sub,
        /// <summary>
        /// 	Do not traverse the hierarchy
        /// </summary>
        None,
        /// <summary>
        /// 	Use the members of a collection as the starting location
        /// </summary>
        Collection,
    }

    /// <summary>
    /// 	Version numbers used when building links to LiveReport-style objects
    /// </summary>
    static class LiveReportPlus
    {
        /// <summary>
        /// 	The version number given to the URL of an alias, link or form (vernum=1)
        /// </summary>
        internal const int Alias = 1;
    }

}
