// Stands in for the host program's wizard and configuration types: the options panel base class, the message boxes,
// the branding, the host's global options and the custom filter configuration section.
using System.Configuration;
using System.Windows.Forms;

namespace Talnelio.Common.EcmExporterWizard
{
    /// <summary>A page of the host's export wizard that shows an exporter's own options.</summary>
    public class CustomOptionsWizardPanel : UserControl
    {
        public virtual void Start()
        {
        }

        public virtual bool IsValid() => true;

        public virtual void SetExportParams(object options)
        {
        }

        public virtual object GetExportParams() => null;
    }
}

namespace Talnelio.Common.MessageBoxes
{
    public class MessageBoxManager
    {
        public static MessageBoxManager Instance { get; } = new MessageBoxManager();

        /// <summary>The last message shown, kept so that a run without a screen can read it.</summary>
        public string LastMessage { get; private set; }

        /// <summary>Whether the box is shown on screen; off, the message is only kept and logged.</summary>
        public bool ShowOnScreen { get; set; } = SystemInformation.UserInteractive;

        public DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            LastMessage = text;
            Logging.Log.WriteLine(Logging.LogLevel.Warning, caption, text);
            return ShowOnScreen ? MessageBox.Show(owner, text, caption, buttons, icon) : DialogResult.OK;
        }
    }
}

namespace Talnelio.Common.Branding
{
    public static class Branding
    {
        public static string CompanyName => "Talnelio";
    }
}

namespace Talnelio.Common
{
    /// <summary>The host's own options, shared by every run.</summary>
    public static class Options
    {
        public static string OptionExporterOptionPause { get; set; } = "10:00";
        public static string OptionExporterOptionResume { get; set; } = "17:00";
        public static bool OptionExportOptionUseAutoPauseAndResume { get; set; } = true;
    }
}

namespace Talnelio.Common.EcmExporter.Config.CustomFilter
{
    /// <summary>The "customFilterPropertySection" of the app config: extra filter fields.</summary>
    public class CustomFilterSection : ConfigurationSection
    {
        [ConfigurationProperty("filterProperties", IsDefaultCollection = false)]
        [ConfigurationCollection(typeof(FilterPropertyCollection), AddItemName = "filterProperty")]
        public FilterPropertyCollection FilterProperties => (FilterPropertyCollection)base["filterProperties"];
    }

    public class FilterPropertyCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement() => new FilterPropertyElement();

        protected override object GetElementKey(ConfigurationElement element) => ((FilterPropertyElement)element).Id;
    }

    public class FilterPropertyElement : ConfigurationElement
    {
        [ConfigurationProperty("id", IsRequired = true, IsKey = true)]
        public string Id => (string)base["id"];

        [ConfigurationProperty("name", IsRequired = true)]
        public string Name => (string)base["name"];

        [ConfigurationProperty("type", DefaultValue = "Text")]
        public string Type => (string)base["type"];

        [ConfigurationProperty("choices", IsDefaultCollection = false)]
        [ConfigurationCollection(typeof(ChoiceCollection), AddItemName = "choice")]
        public ChoiceCollection Choices => (ChoiceCollection)base["choices"];
    }

    public class ChoiceCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement() => new ChoiceElement();

        protected override object GetElementKey(ConfigurationElement element) => ((ChoiceElement)element).choice;
    }

    public class ChoiceElement : ConfigurationElement
    {
        [ConfigurationProperty("value", IsRequired = true, IsKey = true)]
        public string choice => (string)base["value"];
    }
}
