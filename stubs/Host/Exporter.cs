// Stands in for the host program's exporter contracts (Talnelio.Common.EcmExporter): the interfaces a plug-in implements,
// the pause/resume base class and the progress indicator the host shares with it.
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Talnelio.Common.EcmExporter.Interfaces;
using Talnelio.Common.EcmExporterWizard;
using Talnelio.Common.ExecutionReport;

namespace Talnelio.Common.EcmExporter
{
    public delegate void PauseAndResumeDelegate();

    /// <summary>The export's pause, resume and stop signals.</summary>
    public class ProgressStatusIndicator
    {
        private volatile bool _stop;
        private volatile bool _paused;

        public bool StopSignaled => _stop;
        public bool PausedSignaled => _paused;

        public void SignalStop() => _stop = true;
        public void SignalPause() => _paused = true;
        public void SignalResume() => _paused = false;
    }

    /// <summary>Base of an exporter whose work can be paused: WaitOne blocks while paused.</summary>
    public class PauseAndResume
    {
        private ManualResetEvent _mre = new ManualResetEvent(true);

        public void WaitOne() => _mre.WaitOne();

        public void PauseAll() => _mre.Reset();

        public void ResumeAll() => _mre.Set();

        /// <summary>Shares the host's event, so that the host's pause and resume reach this exporter.</summary>
        public void SetMRE(ManualResetEvent mre) => _mre = mre ?? new ManualResetEvent(true);
    }

    public interface ICustomOptions
    {
        string GetPasswordFreeCustomOptions();
        object GetPasswordEncryptedCustomOptions();
        object GetPasswordDecryptedCustomOptions();
    }

    public interface ICustomOptionsParser
    {
        object GetCustomOptions(XmlNode node);
    }

    /// <summary>What the host calls on an exporter plug-in.</summary>
    public interface IEcmXmlStoreExporter
    {
        string Name { get; }
        bool IsConnected { get; }
        bool SupportsThreads { get; }
        object CustomOptions { get; set; }
        string CustomOptionsData { get; set; }
        bool IsPartialMigration { get; set; }
        string PreviousRePortLoacation { get; set; }
        IExecutionReport ExecutionReport { get; }
        ImageList IconsImageList { get; }
        bool Connect(string connection, string username, string password, bool runAsCommandLine);
        bool TestConnection(out string errorMessage);
        void Close();
        Folder[] GetRootFolders();
        Folder[] GetSubFolders(Folder parent);
        Folder[] GetSubFoldersLite(Folder parent);
        Item[] GetFolderItems(Folder container, PropertyValuePair[] filters, bool useOrCondition, int numberOfItems);
        bool DownloadItem(Folder parent, Item item, string destinationPath, string filename, out string errorMessage);
        bool DownloadAttachments(Item item, string destinationBasePath, string destinationFolder, bool useRealNames);
        PropertySet[] GetPropertiesSets();
        PropertySet GetFilterFields();
        string GetFilterXmlForItem(Item item);
        int GetImageListIconIndex(Item item);
        CustomOptionsWizardPanel[] GetCustomOptionsPanels(object options);
        void Pause();
        void Resume();
        IExecutionReport Stop();
        void SetMRE(ManualResetEvent mre);
        event PauseAndResumeDelegate pauseAndResumeEvent;
        void PauseAndResumeDelegate();
    }
}

namespace Talnelio.Common.EcmExporter.Interfaces
{
    /// <summary>What the host calls on an exporter that also exports security.</summary>
    public interface ISecurityExporter
    {
        SecurityEntity GetEntityDetails(string id);
        AccessControlList GetFolderACL(Folder folder);
        AccessControlList GetItemACL(Item item);
        IEnumerable<SecurityEntity> GetAllSecurityEntities();
        IEnumerable<Role> GetAllRoles();
        Role[] GetRoles();
        Permission[] GetPermissions();
        void ExportGlobalAcl(string filename);
    }
}
