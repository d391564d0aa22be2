using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Talnelio.Common.EcmContentServerExporter
{
    /// <summary>
    /// The rows of earlier execution reports that ask for a re-export, split into folders and
    /// files. Callers read and change the lists under _lockCurrentlyReExportingFolder.
    /// </summary>
    [Description("Items to re-export")]
    internal class ItemsToReExport
    {
        internal List<ReExportItem> FoldersToReExport { get; } = new List<ReExportItem>();

        internal List<ReExportItem> FilesToReExport { get; } = new List<ReExportItem>();

        /// <summary>
        /// Counts the failed rows held in both lists. Ancestor folders queued only to reach a
        /// failed item do not count.
        /// </summary>
        internal int FailedItemCount
        {
            get { return FoldersToReExport.Sum(x => x.FailedItemCount) + FilesToReExport.Sum(x => x.FailedItemCount); }
        }
    }

    /// <summary>
    /// One entry of the re-export list: a failed row of a report (ExportWhole true) or one of its
    /// ancestor folders (ExportWhole false).
    /// </summary>
    [Description("Item to re-export")]
    internal class ReExportItem
    {
        internal string Name { get; set; }

        internal string Id { get; set; }

        internal string Path { get; set; }

        internal bool ExportWhole { get; set; }

        /// <summary>
        /// Each entry stands for one report row.
        /// </summary>
        internal int Count
        {
            get { return 1; }
        }

        /// <summary>
        /// 1 for a failed row, 0 for an ancestor queued only to reach one.
        /// </summary>
        internal int FailedItemCount
        {
            get { return ExportWhole ? 1 : 0; }
        }
    }
}
