/*
 * Checks the options panel the exporter gives the host. The panel must show the options it was
 * given, hand them back, save them to a file under local application data, and refuse invalid
 * input. MessageBoxManager is told not to show boxes, and a refusal's text is then read from
 * LastMessage. These tests are not in the server collection and never connect.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Talnelio.Common.EcmContentServerExporter;
using Talnelio.Common.EcmContentServerExporter.CustomOptionsWizard;
using Talnelio.Common.EcmExporterWizard;
using Talnelio.Common.MessageBoxes;
using Xunit;

namespace Tests
{
    /// <summary>The options panel the host shows (needs a display: the CI runs the tests under xvfb-run).</summary>
    public class PanelTests
    {
        /// <summary>A zone the panel lists (Mono lists IANA zones, Windows its own ids).</summary>
        private static readonly string Zone = TimeZoneInfo.GetSystemTimeZones()
            .Select(z => z.Id).FirstOrDefault(id => id == "Europe/Berlin" || id == "W. Europe Standard Time");

        private static CustomOptionsWizardPanel Panel(CustomOptions options) =>
            new ContentServerExporter().GetCustomOptionsPanels(options)[0];

        /// <summary>
        /// Sets a value for each field the test later reads back from the panel.
        /// </summary>
        private static CustomOptions Options(string url) =>
            new CustomOptions
            {
                WebFullCgiUrl = url, WebUsername = "admin", WebPassword = "pw", RememberPassword = true,
                TimeZoneInfoId = Zone, MaxVersionNumber = "3", ExportVersions = true, ExportForms = true,
                ExportRmAttributes = true, ExportReservationRelatedMetaData = true,
                AdditionalRootFolders = new System.Collections.Generic.List<string> { "2001" },
                ContentServerDuplicateContainersExportOption = ContentServerDuplicateContainersExportOption.NeverExport
            };

        [Fact]
        public void PanelShowsTheOptionsGivesThemBackAndSavesThem()
        {
            // Set before the panel is built, so no message box is displayed during the test.
            MessageBoxManager.Instance.ShowOnScreen = false;
            var panel = (WizardPanelCustomOptions)Panel(Options("http://127.0.0.1:8090/otcs/cs.exe"));

            var shown = (CustomOptions)panel.GetExportParams();
            // Saving writes to a fixed per-user path. The file is read back with a plain
            // XmlSerializer, not through the panel.
            panel.SaveCustomOptionsToFile();
            string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Talnelio",
                "ContentServerOptions.xml");
            CustomOptions saved;
            using (var reader = new StreamReader(file))
            {
                saved = (CustomOptions)new XmlSerializer(typeof(CustomOptions)).Deserialize(reader);
            }

            Assert.True(panel.IsValid());
            CustomOptions csvSecurity = Options("http://127.0.0.1:8090/otcs/cs.exe");
            csvSecurity.ExportSecuritySettings = csvSecurity.ExportSecuritiesUsingCsv = true;
            // A CSV security export with empty ACL and user file paths must make the panel
            // invalid.
            csvSecurity.AclFilePath = csvSecurity.UserFilePath = "";
            Assert.False(Panel(csvSecurity).IsValid());
            Assert.Equal("http://127.0.0.1:8090/otcs/cs.exe", shown.WebFullCgiUrl);
            Assert.Equal("3", shown.MaxVersionNumber);
            Assert.Equal(Zone, shown.TimeZoneInfoId);
            Assert.True(shown.ExportForms && shown.ExportRmAttributes && shown.ExportReservationRelatedMetaData);
            Assert.Equal(new[] { "2001" }, shown.AdditionalRootFolders);
            Assert.Equal(ContentServerDuplicateContainersExportOption.NeverExport, shown.ContentServerDuplicateContainersExportOption);
            // The saved file holds the password in a form that decrypts back to pw.
            Assert.Equal("pw", ((CustomOptions)saved.GetPasswordDecryptedCustomOptions()).WebPassword);
        }

        [Fact]
        public void NewOptionsOpenThePanelAndTheirEmptyServerUrlIsRefused()
        {
            MessageBoxManager.Instance.ShowOnScreen = false;
            // Fresh options have no server URL, which the panel refuses.
            CustomOptionsWizardPanel panel = Panel(new CustomOptions());

            Assert.False(panel.IsValid());
            // The refusal goes through the message box manager, which records its last text even
            // when nothing is shown.
            Assert.False(string.IsNullOrEmpty(MessageBoxManager.Instance.LastMessage));
        }
    }
}
