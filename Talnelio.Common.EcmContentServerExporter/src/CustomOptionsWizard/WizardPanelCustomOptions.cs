/*
 * Builds a tabbed wizard page that edits export settings held in a CustomOptions object and moves
 * them between the controls, a per-user XML file and the shared Options values. The constructor
 * fills the time zone list, then either reads the saved XML file through LoadCustomOptions or
 * copies a given object in through SetExportParams, and finally syncs the enabled state of
 * dependent controls. GetExportParams goes the other way, building a fresh CustomOptions from the
 * controls, and SaveCustomOptionsToFile serializes that result with the password encrypted or
 * dropped. IsValid checks the entries in a fixed order and moves the user to the failing tab. The
 * checked list of item types maps to option flags by position, so the designer order and the index
 * numbers in the load, set and get methods must agree.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using Talnelio.Common.MessageBoxes;
using Control = System.Windows.Forms.Control;
using Talnelio.Common.Logging;
#endregion

namespace Talnelio.Common.EcmContentServerExporter.CustomOptionsWizard
{
	 /// <summary>
	 /// Wizard page for the export settings; the base type drives it through Start, IsValid,
	 /// SetExportParams and GetExportParams.
	 /// </summary>
	 public class WizardPanelCustomOptions : EcmExporterWizard.CustomOptionsWizardPanel
	 {
		  private TabControl _tabControlItems;
		  private TabPage _tabPageWeb;
		  private TabPage _tabPageAdvanced;
		  private TabPage _tabPageItems;
		  private TabPage _tabPageRoots;
		  private TextBox _textBoxAdditionalRoots;
		  private Label _labelAdditionalRoots;
		  /// <summary>
		  /// One dialog is shared by every Browse button; each handler resets Filter and Title
		  /// before showing it.
		  /// </summary>
		  private OpenFileDialog _openFileDialog;
		  /// <summary>
		  /// Component container released in Dispose; it may be null, which the null-conditional
		  /// call there allows.
		  /// </summary>
		  private readonly System.ComponentModel.Container _components;
		  private GroupBox _groupBoxPageAdvanced;
		  private CheckBox _checkBoxAuditTrail;
		  private CheckBox _checkBoxClassification;
		  private CheckBox _checkBoxItemsAttachments;
		  private Button _browseButtonUserFileDialog;
		  private CheckBox _checkBoxSecurity;
		  private TextBox _textBoxUserFilePath;
		  private TextBox _textBoxInitiatedWorkFlowFilePath;
		  private CheckBox _checkBoxExportSecuritiesUsingCsv;
		  private Label _labelUsersPath;
		  private Label _labelInitiatedWorkFlowPath;
		  private Button _browseButtonAclFileDialog;
		  private Button _browseButtonContainerFileDialog;
		  private Button _browseButtonItemFileDialog;
		  private Button _browseButtonInitiatedWorkFlowFileDialog;
		  private CheckBox _checkBoxExportMultiValueAsText;
		  private TextBox _textBoxAclFilePath;
		  private CheckBox _checkBoxAdditionalNodeAttributes;
		  private Label _labelAclFilePath;
		  private CheckBox _chkBoxRmAttribute;
		  private CheckBox _chkBoxReservationRelatedMetaData;
		  private CheckBox _checkBoxGenerationAsFiles;
		  private CheckBox _checkBoxCategories;
		  private CheckBox _checkBoxUrLsAndAliasesAsFiles;
		  private CheckBox _checkBoxExportCategoriesAsPropertySet;
		  private CheckBox _checkBoxMergeAttributeSetValue;
		  private CheckBox _checkBoxExportDocumentTemplates;
		  private GroupBox _groupBoxPageItems;
		  private CheckBox _checkBoxItemsVersions;
		  private CheckBox _checkBoxItemsComments;
		  private CheckBox _checkBoxPhysicalItemsAtTop;
		  /// <summary>
		  /// Position in this list maps to an option flag: index 0 is Aliases/Shortcuts and index
		  /// 20 is Physical Items, as set in InitializeComponent. Inserting an entry shifts every
		  /// later index in LoadCustomOptions, SetExportParams, GetExportParams and both list
		  /// handlers.
		  /// </summary>
		  private CheckedListBox _checkedListBoxItems;
		  private Label _labelMaxNosOfVersions;
		  private GroupBox _serverSubTypes;
		  private GroupBox _groupBoxLinksFolders;
		  private RadioButton _radioButtonExportDuplicateContainerAsLink;
		  private RadioButton _radioButtonNeverExportDuplicateContainer;
		  private Label _labelMaxNosOfVersionsHint;
		  private CheckBox _checkBoxEmailVolume;
		  /// <summary>
		  /// Kept as text in the options; IsValid parses it and writes back either the trimmed form
		  /// or "0".
		  /// </summary>
		  private TextBox _textMaxNosOfVersions;
		  private CheckBox _checkBoxPersonalWorkspace;
		  private CheckBox _checkBoxMyAssignments;
		  private GroupBox _groupBoxPageWeb;
		  private Label _labelWebCgiUrl;
		  private ComboBox _comboBoxTimeZones;
		  private Label _labelTimeZone;
		  private TextBox _textBoxWebCgiUrl;
		  private Label _labelContainers;
		  private TextBox _textBoxContainerIdFilePath;
		  private Label _labelItems;
		  private TextBox _textBoxItemIdFilePath;
		  private CheckBox _rememberPassword;
		  private Label _labelServerAddressDescription;
		  private TextBox _textBoxWebPassword;
		  private Label _labelWebUsername;
		  private Label _labelWebPassword;
		  private TextBox _textBoxWebUsername;
		  private TabPage _tabPageActions;
		  private GroupBox _groupBoxAutoPause;
		  private Label _labelResumeTimeFormat;
		  private Label _labelPauseTimeFormat;
		  private DateTimePicker _resumeTimePicker;
		  private Label _labelResumeTime;
		  private DateTimePicker _pauseTimePicker;
		  private Label _labelPauseTime;
		  private CheckBox _chkUseAutoPause;

		  /// <summary>
		  /// Builds no controls, so every control field stays null and the page methods here work
		  /// only on instances made by the options constructor.
		  /// </summary>
		  public WizardPanelCustomOptions()
		  {
		  }

		  /// <summary>
		  /// Pass null to restore the settings saved by SaveCustomOptionsToFile, or a CustomOptions
		  /// object to show its values; any other object is ignored by SetExportParams and the
		  /// designer defaults remain.
		  /// </summary>
		  public WizardPanelCustomOptions(object options)
		  {
					 InitializeComponent();
                    // The zone list must be filled before options are applied, since
                    // SetTimeZoneInfo selects an existing entry by id; ordering by base offset
                    // puts UTC-12:00 zones before UTC+14:00 ones.
                    _comboBoxTimeZones.Items.AddRange(TimeZoneInfo.GetSystemTimeZones().OrderBy(tz => tz.BaseUtcOffset).ToArray());
                    // Default selection, replaced later if a stored or local id matches an entry.
                    _comboBoxTimeZones.SelectedItem = _comboBoxTimeZones.Items[0];


            // Runs before any options are applied, so it sees only the designer state of the
            // categories box.
            if(!_checkBoxCategories.Checked)
				{
					 _checkBoxMergeAttributeSetValue.Enabled = false;
				}

				if(options == null)
				{
					 // A missing or unreadable file leaves the designer defaults in place.
					 LoadCustomOptions();
				}
				else
				{
					 SetExportParams(options);
				}

				// Called after the values are in, because setting Checked to the value it already
				// has raises no change event, so the handlers alone may not have run.
				MaxVersionStatusUpdate();
				// Example: security is off in the designer and off in the file, but the stored CSV
				// flag is true; the CSV box ends up checked and disabled until this call clears
				// it.
				CheckStatusOfCsvCheckBox();

                  
          }


		  /// <summary>
		  /// Reads the XML settings file from the per-user local application data folder, under the
		  /// folder named by the branding company name. It then decrypts the password and copies
		  /// each value into the controls. Any exception is logged and swallowed, so values copied
		  /// before the failure stay while later ones keep their defaults.
		  /// </summary>
		  private void LoadCustomOptions()
		  {
					 try
					 {
						  CustomOptions options = null;
						  XmlSerializer serializer = new XmlSerializer(typeof(CustomOptions));
						  string optionsFilePath = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Branding.Branding.CompanyName), "ContentServerOptions.xml");
						  if(File.Exists(optionsFilePath))
						  {
								// The Exists check above keeps a missing file from reaching here,
								// while a locked or malformed file throws into the catch.
								using(var fs = new FileStream(optionsFilePath, FileMode.Open))
								{
									 options = (CustomOptions)serializer.Deserialize(fs);
									 // Turns the stored password into its plain form before it
									 // reaches the text box; SaveCustomOptionsToFile applies the
									 // reverse step.
									 options = (CustomOptions)options.GetPasswordDecryptedCustomOptions();
									 fs.Close();
								}
						  }

						  // Null only when no file exists; the method then leaves every control
						  // unchanged.
						  if(options == null)
						  {
								return;
						  }

						  _textBoxAclFilePath.Text = options.AclFilePath;
						  _textBoxInitiatedWorkFlowFilePath.Text = options.InitiatedWorkFlowFilePath;
						  _textBoxUserFilePath.Text = options.UserFilePath;
						  _textMaxNosOfVersions.Text = options.MaxVersionNumber;
						  _textBoxWebUsername.Text = options.WebUsername;
						  _rememberPassword.Checked = options.RememberPassword;
						  // The password is shown only when the remember flag was saved;
						  // SaveCustomOptionsToFile writes a null password when that box is
						  // unchecked.
						  if(options.RememberPassword)
						  {
								_textBoxWebPassword.Text = options.WebPassword;
						  }
						  _textBoxWebCgiUrl.Text = options.WebFullCgiUrl;
						  _textBoxContainerIdFilePath.Text = options.ContainerIdFilePath;
						  _textBoxItemIdFilePath.Text = options.ItemIdFilePath;

						  _checkBoxItemsVersions.Checked = options.ExportVersions;
						  _checkBoxItemsComments.Checked = options.ExportComments;
						  _checkBoxPhysicalItemsAtTop.Checked = options.ExportPhysicalItemAtTop;
						  _checkBoxItemsAttachments.Checked = options.ExportAttachments;
						  _checkBoxPersonalWorkspace.Checked = options.ExportPersonalWorkSpaces;
						  _checkBoxMyAssignments.Checked = options.ExportMyAssignments;
						  _checkBoxExportDocumentTemplates.Checked = options.ExportDocumentTemplates;

						  // Security is set before the CSV flag so its change handler has already
						  // enabled or disabled the CSV box; if security stays off, a stored CSV
						  // value of true is cleared later by CheckStatusOfCsvCheckBox.
						  _checkBoxSecurity.Checked = options.ExportSecuritySettings;
						  _checkBoxExportSecuritiesUsingCsv.Checked = options.ExportSecuritiesUsingCsv;
						  _checkBoxCategories.Checked = options.ExportCategoriesAndAttributes;
						  _checkBoxExportCategoriesAsPropertySet.Checked = options.ExportCategoriesAsPropertySets;
						  _checkBoxUrLsAndAliasesAsFiles.Checked = options.ExportLinksAndAliasesAsFiles;
						  _checkBoxGenerationAsFiles.Checked = options.ExportGenerationAsFiles;

						  // Both radio buttons are set from the stored value; GetExportParams
						  // reads only the never-export button and treats every other state as
						  // export-as-link.
						  _radioButtonExportDuplicateContainerAsLink.Checked = options.ContentServerDuplicateContainersExportOption == ContentServerDuplicateContainersExportOption.ExportAsLink;
						  _radioButtonNeverExportDuplicateContainer.Checked = options.ContentServerDuplicateContainersExportOption == ContentServerDuplicateContainersExportOption.NeverExport;

						  // Indexes follow the item order in InitializeComponent; a call that
						  // changes an item raises ItemCheck, so setting index 20 also updates the
						  // top-level physical items box.
						  _checkedListBoxItems.SetItemChecked(0, options.ExportAliases);
						  _checkedListBoxItems.SetItemChecked(1, options.ExportChannelsAndNews);
						  _checkedListBoxItems.SetItemChecked(2, options.ExportCollection);
						  _checkedListBoxItems.SetItemChecked(3, options.ExportCompoundDocuments);
						  _checkedListBoxItems.SetItemChecked(4, options.ExportCompoundEmails);
						  _checkedListBoxItems.SetItemChecked(5, options.ExportDiscussions);
						  _checkedListBoxItems.SetItemChecked(6, options.ExportDocuments);
						  _checkedListBoxItems.SetItemChecked(7, options.ExportEmails);
						  _checkedListBoxItems.SetItemChecked(8, options.ExportGenerations);
						  _checkedListBoxItems.SetItemChecked(9, options.ExportProjects);
						  _checkedListBoxItems.SetItemChecked(10, options.ExportTasksAndMilestones);
						  _checkedListBoxItems.SetItemChecked(11, options.ExportUrls);
						  _checkedListBoxItems.SetItemChecked(12, options.ExportWorkFlowAttachments);
						  _checkedListBoxItems.SetItemChecked(13, options.ExportRelatedBusinessWorkSpaces);
						  _checkedListBoxItems.SetItemChecked(14, options.ExportBusinessWorkSpaces);
						  _checkedListBoxItems.SetItemChecked(15, options.ExportVirtualFolders);
						  _checkedListBoxItems.SetItemChecked(16, options.ExportProjectProfiles);
						  _checkedListBoxItems.SetItemChecked(17, options.ExportProjectStorageCategories);
						  _checkedListBoxItems.SetItemChecked(18, options.ExportProjectStorages);
						  _checkedListBoxItems.SetItemChecked(19, options.ExportForms);
						  _checkedListBoxItems.SetItemChecked(20, options.ExportPhysicalItems);

						  _chkBoxRmAttribute.Checked = options.ExportRmAttributes;
						  _chkBoxReservationRelatedMetaData.Checked = options.ExportReservationRelatedMetaData;

						  // Each folder becomes one line of the multi-line box; GetExportParams
						  // turns the lines back into a list.
						  _textBoxAdditionalRoots.Lines = options.AdditionalRootFolders.ToArray();

						  _checkBoxMergeAttributeSetValue.Checked = options.MergeAttributesSetValue;

						  _checkBoxAuditTrail.Checked = options.ExportAuditTrail;
						  _checkBoxClassification.Checked = options.ExportClassifications;

						  if(string.IsNullOrEmpty(options.TimeZoneInfoId))
						  {
								// Older saved files may have no time zone id. The fallback is the
								// local time zone's id.
								options.TimeZoneInfoId = TimeZoneInfo.Local.Id;
						  }
						  // Can throw for an id unknown on this machine, which ends the load in
						  // the catch below.
						  SetTimeZoneInfo(options.TimeZoneInfoId);

						  // These three values come from the shared Options store, not from the
						  // XML file; GetExportParams writes them back there.
						  _pauseTimePicker.Text = Options.OptionExporterOptionPause;
						  _resumeTimePicker.Text = Options.OptionExporterOptionResume;
						  _chkUseAutoPause.Checked = Options.OptionExportOptionUseAutoPauseAndResume;
						  // Mirrors what the ItemCheck handler does for index 20, so the box is
						  // right even if setting the item raised no event.
						  _checkBoxPhysicalItemsAtTop.Enabled = options.ExportPhysicalItems;
					 }
					 catch(Exception ex)
					 {
						  // Errors here are only logged; the page still opens with whatever was
						  // applied.
						  Log.WriteLine(this, "Content Server CustomOptions", ex);
					 }
		  }


		  /// <summary>
		  /// Selects the combo entry for a zone id; a null or empty id falls back to the local
		  /// zone.
		  /// </summary>
		  private void SetTimeZoneInfo(string timeZoneInfoId)
		  {
				if(string.IsNullOrEmpty(timeZoneInfoId))
				{
					 timeZoneInfoId = TimeZoneInfo.Local.Id;
				}
				// Throws TimeZoneNotFoundException for an unknown id. In LoadCustomOptions that
				// lands in the catch, which skips the auto-pause fields set after it;
				// SetExportParams has no catch. The entry is selected by its id, since display
				// texts differ between systems.
				var timeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(timeZoneInfoId);
				// FirstOrDefault returns null when the id exists on the system but is not in the
				// list; the combo then has no selection and GetExportParams stores a null id.
				_comboBoxTimeZones.SelectedItem = _comboBoxTimeZones.Items.Cast<TimeZoneInfo>().FirstOrDefault(z => z.Id == timeZoneInfo.Id);
		  }


		  /// <summary>
		  /// Disposes the component container on an explicit dispose, then lets the base release
		  /// the controls.
		  /// </summary>
		  protected override void Dispose(bool disposing)
		  {
					 if(disposing)
					 {
						  _components?.Dispose();
					 }
					 base.Dispose(disposing);
		  }

		  /// <summary>
		  /// Nothing happens when the page starts; the constructor has already filled the controls.
		  /// </summary>
		  public override void Start()
		  {
		  }


		  /// <param name="message"></param>
		  private void ShowWarning(string message)
		  {
					 // Every validation message goes through here as an OK-only warning owned by
					 // this page.
					 MessageBoxManager.Instance.Show(this, message, "OpenText Content Server Exporter", MessageBoxButtons.OK, MessageBoxIcon.Warning);
		  }

		  /// <summary>
		  /// Returns true if the specified page contains valid data.
		  /// </summary>
		  /// <returns></returns>
		  public override bool IsValid()
		  {
					 // The checks run in this order and stop at the first failure: version count,
					 // CSV security files, username, password, URL present, at least one item
					 // type, then URL format. Most failures switch to the tab holding the field
					 // and focus it.
					 if(_checkBoxItemsVersions.Checked)
					 {
						  // The trimmed text is written back, so " 5 " becomes "5" in the saved
						  // options.
						  _textMaxNosOfVersions.Text = _textMaxNosOfVersions.Text.Trim();
						  int maxVersions;
						  // Example: "abc" or "3.5" fail TryParse, and so does a value beyond int
						  // range, since TryParse reports overflow as false.
						  if(!int.TryParse(_textMaxNosOfVersions.Text, out maxVersions))
						  {
								ShowWarning("Invalid value provided for max nos of versions. Enter only integer value.");
								return false;
						  }
						  // Zero passes; the hint label says zero exports all versions.
						  if(maxVersions < 0)
						  {
								ShowWarning("Invalid value provided for max nos of versions. Value can't be negative.");
								return false;
						  }
					 }
					 else
					 {
						  // With versions off, the count is forced to "0" whatever was typed.
						  _textMaxNosOfVersions.Text = @"0";
					 }

					 if(_checkBoxSecurity.Checked)
					 {
						  // The CSV security checks warn, move focus and refuse an empty or missing
						  // ACL or user file.
						  if(_checkBoxExportSecuritiesUsingCsv.Checked)
						  {
								if(_textBoxAclFilePath.Text.Trim().Length == 0)
								{
									 ShowWarning("You must enter the path of acl file to export ACL");
									 _tabControlItems.SelectedTab = _tabPageAdvanced;
									 _textBoxAclFilePath.Focus();
									 return false;
								}
								// A path that is not an existing file is cleared as well as
								// rejected, so the user has to enter it again.
								if(_textBoxAclFilePath.Text.Trim().Length != 0 && !File.Exists(_textBoxAclFilePath.Text.Trim()))
								{
									 ShowWarning("You must enter the valid path of acl file");
									 _tabControlItems.SelectedTab = _tabPageAdvanced;
									 _textBoxAclFilePath.Text = string.Empty;
									 _textBoxAclFilePath.Focus();
									 return false;
								}
								if(_textBoxUserFilePath.Text.Trim().Length == 0)
								{
									 ShowWarning("You must enter the path of user/group file to export ACL");
									 _tabControlItems.SelectedTab = _tabPageAdvanced;
									 _textBoxUserFilePath.Focus();
									 return false;
								}
								if(_textBoxUserFilePath.Text.Trim().Length != 0 && !File.Exists(_textBoxUserFilePath.Text.Trim()))
								{
									 ShowWarning("You must enter the valid path of user/group file");
									 _tabControlItems.SelectedTab = _tabPageAdvanced;
									 _textBoxUserFilePath.Text = string.Empty;
									 _textBoxUserFilePath.Focus();
									 return false;
								}
						  }
					 }

					 // Credentials are required on every pass, whether or not the password is
					 // remembered.
					 if(_textBoxWebUsername.Text.Trim().Length == 0)
					 {
						  ShowWarning("You must enter a username");
						  _tabControlItems.SelectedTab = _tabPageWeb;
						  _textBoxWebUsername.Focus();
						  return false;
					 }
					 // Only this check trims: a password of "  " fails here, but one with leading
					 // spaces is stored as typed by GetExportParams.
					 if(_textBoxWebPassword.Text.Trim().Length == 0)
					 {
						  ShowWarning("You must enter a password");
						  _tabControlItems.SelectedTab = _tabPageWeb;
						  _textBoxWebPassword.Focus();
						  return false;
					 }
					 if(_textBoxWebCgiUrl.Text.Trim().Length == 0)
					 {
						  ShowWarning("You must enter a Content Server CGI Url");
						  _tabControlItems.SelectedTab = _tabPageWeb;
						  _textBoxWebCgiUrl.Focus();
						  return false;
					 }
					 // At least one entry in the item type list must be checked.
					 if(_checkedListBoxItems.CheckedIndices.Count == 0)
					 {
						  ShowWarning("You must select at least one item type");
						  _tabControlItems.SelectedTab = _tabPageItems;
						  _checkedListBoxItems.Focus();
						  return false;
					 }
					 try
					 {
						  Uri uri = new Uri(_textBoxWebCgiUrl.Text);
						  if(string.IsNullOrEmpty(uri.Scheme) ||
							 (
							 string.Compare(uri.Scheme, Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase) != 0 &&
							 string.Compare(uri.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase) != 0
							 ))
						  {
								ShowWarning("Content Server CGI must begin with a valid URL schema (HTTP or HTTPS)");
								return false;
						  }
					 }
					 catch
					 {
						  ShowWarning("Content Server CGI must be a valid URL");
						  return false;
					 }
					 return true;
		  }

		  /// <summary>
		  /// Builds the options from the controls, encrypts the password, drops it when it is not
		  /// remembered and writes the XML to the same path LoadCustomOptions reads. Calling
		  /// GetExportParams also stores the auto-pause values in Options as a side effect. Errors
		  /// are logged, not shown.
		  /// </summary>
		  public void SaveCustomOptionsToFile()
		  {
					 try
					 { 
						  XmlSerializer serializer = new XmlSerializer(typeof(CustomOptions));
						  CustomOptions options = (CustomOptions)GetExportParams();
						  // Encryption happens before the remember check, so an unremembered
						  // password is replaced by null only after it has been encrypted.
						  options = (CustomOptions)options.GetPasswordEncryptedCustomOptions();
						  string optionsFilePath = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Branding.Branding.CompanyName), "ContentServerOptions.xml");
						  if(!_rememberPassword.Checked)
						  {
								options.WebPassword = null;
						  }
						  string path = Path.GetDirectoryName(optionsFilePath);
						  // Directory.Exists returns false for null, so the null test is what
						  // keeps CreateDirectory from being called without a path.
						  if(!Directory.Exists(path) && path != null)
						  {
								Directory.CreateDirectory(path);
						  }
						  // FileMode.Create replaces any existing file, so each save overwrites
						  // the previous settings.
						  using(var fs = new FileStream(optionsFilePath, FileMode.Create))
						  {
								serializer.Serialize(fs, options);
								fs.Flush();
								fs.Close();
						  }

					 }
					 catch(Exception ex)
					 {
						  Log.WriteLine(this, "Content Server CustomOptions", ex);
					 }
		  }

		  /// <summary>
		  /// Applies a CustomOptions object to the controls; null or another type returns at once
		  /// with nothing changed. Unlike LoadCustomOptions, it shows the password whether or not
		  /// it is remembered, and it has no catch, so an exception from an unknown time zone id
		  /// reaches the caller.
		  /// </summary>
		  public override sealed void SetExportParams(object options)
		  {
					 CustomOptions customOptions = options as CustomOptions;
					 if(customOptions == null)
					 {
						  return;
					 }
					 _textBoxAclFilePath.Text = customOptions.AclFilePath;
					 _textBoxInitiatedWorkFlowFilePath.Text = customOptions.InitiatedWorkFlowFilePath;
					 _textBoxUserFilePath.Text = customOptions.UserFilePath;
					 _textMaxNosOfVersions.Text = customOptions.MaxVersionNumber;
					 _textBoxWebUsername.Text = customOptions.WebUsername;
					 _textBoxWebPassword.Text = customOptions.WebPassword;
					 _textBoxWebCgiUrl.Text = customOptions.WebFullCgiUrl;
					 _textBoxContainerIdFilePath.Text = customOptions.ContainerIdFilePath;
					 _textBoxItemIdFilePath.Text = customOptions.ItemIdFilePath;

					 _rememberPassword.Checked = customOptions.RememberPassword;
					 _checkBoxItemsVersions.Checked = customOptions.ExportVersions;
					 _checkBoxItemsComments.Checked = customOptions.ExportComments;
					 _checkBoxPhysicalItemsAtTop.Checked = customOptions.ExportPhysicalItemAtTop;
					 _checkBoxItemsAttachments.Checked = customOptions.ExportAttachments;
					 _checkBoxPersonalWorkspace.Checked = customOptions.ExportPersonalWorkSpaces;
					 _checkBoxMyAssignments.Checked = customOptions.ExportMyAssignments;
					 _checkBoxExportDocumentTemplates.Checked = customOptions.ExportDocumentTemplates;

					 // Security is set before the CSV flag, as in LoadCustomOptions, so the
					 // security handler has enabled or cleared the CSV box first.
					 _checkBoxSecurity.Checked = customOptions.ExportSecuritySettings;
					 _checkBoxExportSecuritiesUsingCsv.Checked = customOptions.ExportSecuritiesUsingCsv;
					 _checkBoxCategories.Checked = customOptions.ExportCategoriesAndAttributes;
					 _checkBoxExportCategoriesAsPropertySet.Checked = customOptions.ExportCategoriesAsPropertySets;
					 _checkBoxUrLsAndAliasesAsFiles.Checked = customOptions.ExportLinksAndAliasesAsFiles;
					 _checkBoxGenerationAsFiles.Checked = customOptions.ExportGenerationAsFiles;

					 // Same index-to-flag order as in LoadCustomOptions and GetExportParams.
					 _checkedListBoxItems.SetItemChecked(0, customOptions.ExportAliases);
					 _checkedListBoxItems.SetItemChecked(1, customOptions.ExportChannelsAndNews);
					 _checkedListBoxItems.SetItemChecked(2, customOptions.ExportCollection);
					 _checkedListBoxItems.SetItemChecked(3, customOptions.ExportCompoundDocuments);
					 _checkedListBoxItems.SetItemChecked(4, customOptions.ExportCompoundEmails);
					 _checkedListBoxItems.SetItemChecked(5, customOptions.ExportDiscussions);
					 _checkedListBoxItems.SetItemChecked(6, customOptions.ExportDocuments);
					 _checkedListBoxItems.SetItemChecked(7, customOptions.ExportEmails);
					 _checkedListBoxItems.SetItemChecked(8, customOptions.ExportGenerations);
					 _checkedListBoxItems.SetItemChecked(9, customOptions.ExportProjects);
					 _checkedListBoxItems.SetItemChecked(10, customOptions.ExportTasksAndMilestones);
					 _checkedListBoxItems.SetItemChecked(11, customOptions.ExportUrls);
					 _checkedListBoxItems.SetItemChecked(12, customOptions.ExportWorkFlowAttachments);
					 _checkedListBoxItems.SetItemChecked(13, customOptions.ExportRelatedBusinessWorkSpaces);
					 _checkedListBoxItems.SetItemChecked(14, customOptions.ExportBusinessWorkSpaces);
					 _checkedListBoxItems.SetItemChecked(15, customOptions.ExportVirtualFolders);
					 _checkedListBoxItems.SetItemChecked(16, customOptions.ExportProjectProfiles);
					 _checkedListBoxItems.SetItemChecked(17, customOptions.ExportProjectStorageCategories);
					 _checkedListBoxItems.SetItemChecked(18, customOptions.ExportProjectStorages);
					 _checkedListBoxItems.SetItemChecked(19, customOptions.ExportForms);
					 _checkedListBoxItems.SetItemChecked(20, customOptions.ExportPhysicalItems);
					 _radioButtonExportDuplicateContainerAsLink.Checked = customOptions.ContentServerDuplicateContainersExportOption == ContentServerDuplicateContainersExportOption.ExportAsLink;
					 _radioButtonNeverExportDuplicateContainer.Checked = customOptions.ContentServerDuplicateContainersExportOption == ContentServerDuplicateContainersExportOption.NeverExport;

					 // A null folder list shows as an empty box.
					 _textBoxAdditionalRoots.Lines = (customOptions.AdditionalRootFolders ?? new List<string>()).ToArray();

					 _checkBoxMergeAttributeSetValue.Checked = customOptions.MergeAttributesSetValue;

					 _checkBoxAuditTrail.Checked = customOptions.ExportAuditTrail;
					 _checkBoxClassification.Checked = customOptions.ExportClassifications;
					 _chkBoxRmAttribute.Checked = customOptions.ExportRmAttributes;
					 _chkBoxReservationRelatedMetaData.Checked = customOptions.ExportReservationRelatedMetaData;

					 SetTimeZoneInfo(customOptions.TimeZoneInfoId);

					 _pauseTimePicker.Text = Options.OptionExporterOptionPause;
					 _resumeTimePicker.Text = Options.OptionExporterOptionResume;
					 _chkUseAutoPause.Checked = Options.OptionExportOptionUseAutoPauseAndResume;
					 // Called explicitly because the auto-pause change handler fires only when the
					 // checked value actually changes.
					 AutoPauseStatusUpdate();
		  }


		  /// <summary>
		  /// Returns a new CustomOptions from the current control state. Paths, username, URL and
		  /// version count are trimmed, while the password is taken as typed. With neither radio
		  /// button checked, the duplicate option comes out as ExportAsLink. The method also writes
		  /// the pause, resume and auto-pause values to Options, so reading the parameters changes
		  /// shared state.
		  /// </summary>
		  public override object GetExportParams()
		  {
					 CustomOptions exportOptions = new CustomOptions
					 {
						  TimeZoneInfoId = (_comboBoxTimeZones.SelectedItem as TimeZoneInfo)?.Id,
						  AclFilePath = _textBoxAclFilePath.Text.Trim(),
						  InitiatedWorkFlowFilePath = _textBoxInitiatedWorkFlowFilePath.Text.Trim(),
						  UserFilePath = _textBoxUserFilePath.Text.Trim(),
						  MaxVersionNumber = _textMaxNosOfVersions.Text.Trim(),
						  WebUsername = _textBoxWebUsername.Text.Trim(),
						  WebPassword = _textBoxWebPassword.Text,
						  RememberPassword = _rememberPassword.Checked,
						  WebFullCgiUrl = _textBoxWebCgiUrl.Text.Trim(),
						  ContainerIdFilePath = _textBoxContainerIdFilePath.Text.Trim(),
						  ItemIdFilePath = _textBoxItemIdFilePath.Text.Trim(),
						  ExportVersions = _checkBoxItemsVersions.Checked,
						  ExportComments = _checkBoxItemsComments.Checked,
						  ExportPhysicalItemAtTop = _checkBoxPhysicalItemsAtTop.Checked,
						  ExportAttachments = _checkBoxItemsAttachments.Checked,
						  ExportPersonalWorkSpaces = _checkBoxPersonalWorkspace.Checked,
						  ExportMyAssignments = _checkBoxMyAssignments.Checked,
						  ExportDocumentTemplates = _checkBoxExportDocumentTemplates.Checked,
						  ExportSecuritySettings = _checkBoxSecurity.Checked,
						  ExportSecuritiesUsingCsv = _checkBoxExportSecuritiesUsingCsv.Checked,
						  ExportCategoriesAndAttributes = _checkBoxCategories.Checked,
						  ExportCategoriesAsPropertySets = _checkBoxExportCategoriesAsPropertySet.Checked,
						  ExportLinksAndAliasesAsFiles = _checkBoxUrLsAndAliasesAsFiles.Checked,
						  ExportGenerationAsFiles = _checkBoxGenerationAsFiles.Checked,
						  ExportAuditTrail = _checkBoxAuditTrail.Checked,
						  ExportClassifications = _checkBoxClassification.Checked,

						  ExportAliases = _checkedListBoxItems.GetItemChecked(0),
						  ExportChannelsAndNews = _checkedListBoxItems.GetItemChecked(1),
						  ExportCollection = _checkedListBoxItems.GetItemChecked(2),
						  ExportCompoundDocuments = _checkedListBoxItems.GetItemChecked(3),
						  ExportCompoundEmails = _checkedListBoxItems.GetItemChecked(4),
						  ExportDiscussions = _checkedListBoxItems.GetItemChecked(5),
						  ExportDocuments = _checkedListBoxItems.GetItemChecked(6),
						  ExportEmails = _checkedListBoxItems.GetItemChecked(7),
						  ExportGenerations = _checkedListBoxItems.GetItemChecked(8),
						  ExportProjects = _checkedListBoxItems.GetItemChecked(9),
						  ExportTasksAndMilestones = _checkedListBoxItems.GetItemChecked(10),
						  ExportUrls = _checkedListBoxItems.GetItemChecked(11),
						  ExportWorkFlowAttachments = _checkedListBoxItems.GetItemChecked(12),
						  ExportRelatedBusinessWorkSpaces = _checkedListBoxItems.GetItemChecked(13),
						  ExportBusinessWorkSpaces = _checkedListBoxItems.GetItemChecked(14),
						  ExportVirtualFolders = _checkedListBoxItems.GetItemChecked(15),
						  ExportProjectProfiles = _checkedListBoxItems.GetItemChecked(16),
						  ExportProjectStorageCategories = _checkedListBoxItems.GetItemChecked(17),
						  ExportProjectStorages = _checkedListBoxItems.GetItemChecked(18),
						  ExportForms = _checkedListBoxItems.GetItemChecked(19),
						  ExportPhysicalItems = _checkedListBoxItems.GetItemChecked(20),

						  ExportRmAttributes = _chkBoxRmAttribute.Checked,
						  ExportReservationRelatedMetaData = _chkBoxReservationRelatedMetaData.Checked,
						  AdditionalRootFolders = new List<string>(_textBoxAdditionalRoots.Lines),
						  MergeAttributesSetValue = _checkBoxMergeAttributeSetValue.Checked,
						  ContentServerDuplicateContainersExportOption = _radioButtonNeverExportDuplicateContainer.Checked ? ContentServerDuplicateContainersExportOption.NeverExport : ContentServerDuplicateContainersExportOption.ExportAsLink

					 };

                    // Pause and resume are stored as the pickers' text in their HH:mm custom
                    // format, for example "17:00".
                    Options.OptionExporterOptionPause = _pauseTimePicker.Text;
					 Options.OptionExporterOptionResume = _resumeTimePicker.Text;
					 Options.OptionExportOptionUseAutoPauseAndResume = _chkUseAutoPause.Checked;

					 return exportOptions;
		  }


		  /// <summary>
		  /// Designer layout for five tabs: Credential, Items, Advanced, Roots and Actions. The
		  /// checked list order set here defines the indexes used elsewhere, and its column width
		  /// is MaxItemWidth plus 20 pixels. Several controls start disabled or hidden, and the
		  /// change handlers wired here keep dependent controls in step.
		  /// </summary>
		  private void InitializeComponent()
		  {
					 this._tabControlItems = new System.Windows.Forms.TabControl();
					 this._tabPageWeb = new System.Windows.Forms.TabPage();
					 this._groupBoxPageWeb = new System.Windows.Forms.GroupBox();
					 this._labelWebCgiUrl = new System.Windows.Forms.Label();
					 this._comboBoxTimeZones = new System.Windows.Forms.ComboBox();
					 this._labelTimeZone = new System.Windows.Forms.Label();
					 this._textBoxWebCgiUrl = new System.Windows.Forms.TextBox();
					 this._labelContainers = new System.Windows.Forms.Label();
					 this._textBoxContainerIdFilePath = new System.Windows.Forms.TextBox();
					 this._labelItems = new System.Windows.Forms.Label();
					 this._textBoxItemIdFilePath = new System.Windows.Forms.TextBox();
					 this._browseButtonContainerFileDialog = new System.Windows.Forms.Button();
					 this._browseButtonItemFileDialog = new System.Windows.Forms.Button();
					 this._rememberPassword = new System.Windows.Forms.CheckBox();
					 this._labelServerAddressDescription = new System.Windows.Forms.Label();
					 this._textBoxWebPassword = new System.Windows.Forms.TextBox();
					 this._labelWebUsername = new System.Windows.Forms.Label();
					 this._labelWebPassword = new System.Windows.Forms.Label();
					 this._textBoxWebUsername = new System.Windows.Forms.TextBox();
					 this._tabPageItems = new System.Windows.Forms.TabPage();
					 this._groupBoxPageItems = new System.Windows.Forms.GroupBox();
					 this._checkBoxItemsVersions = new System.Windows.Forms.CheckBox();
					 this._checkBoxItemsComments = new System.Windows.Forms.CheckBox();
					 this._checkBoxPhysicalItemsAtTop = new System.Windows.Forms.CheckBox();
					 this._labelMaxNosOfVersions = new System.Windows.Forms.Label();
					 this._serverSubTypes = new System.Windows.Forms.GroupBox();
					 this._groupBoxLinksFolders = new System.Windows.Forms.GroupBox();
					 this._radioButtonExportDuplicateContainerAsLink = new System.Windows.Forms.RadioButton();
					 this._radioButtonNeverExportDuplicateContainer = new System.Windows.Forms.RadioButton();
					 this._checkedListBoxItems = new System.Windows.Forms.CheckedListBox();
					 this._labelMaxNosOfVersionsHint = new System.Windows.Forms.Label();
					 this._checkBoxEmailVolume = new System.Windows.Forms.CheckBox();
					 this._textMaxNosOfVersions = new System.Windows.Forms.TextBox();
					 this._checkBoxPersonalWorkspace = new System.Windows.Forms.CheckBox();
					 this._checkBoxMyAssignments = new System.Windows.Forms.CheckBox();
					 this._tabPageAdvanced = new System.Windows.Forms.TabPage();
					 this._groupBoxPageAdvanced = new System.Windows.Forms.GroupBox();
					 this._checkBoxAuditTrail = new System.Windows.Forms.CheckBox();
					 this._checkBoxClassification = new System.Windows.Forms.CheckBox();
					 this._checkBoxItemsAttachments = new System.Windows.Forms.CheckBox();
					 this._browseButtonUserFileDialog = new System.Windows.Forms.Button();
					 this._checkBoxSecurity = new System.Windows.Forms.CheckBox();
					 this._textBoxUserFilePath = new System.Windows.Forms.TextBox();
					 this._checkBoxExportSecuritiesUsingCsv = new System.Windows.Forms.CheckBox();
					 this._labelUsersPath = new System.Windows.Forms.Label();
					 this._browseButtonAclFileDialog = new System.Windows.Forms.Button();
					 this._browseButtonInitiatedWorkFlowFileDialog = new System.Windows.Forms.Button();
					 this._checkBoxExportMultiValueAsText = new System.Windows.Forms.CheckBox();
					 this._textBoxAclFilePath = new System.Windows.Forms.TextBox();
					 this._textBoxInitiatedWorkFlowFilePath = new System.Windows.Forms.TextBox();
					 this._checkBoxAdditionalNodeAttributes = new System.Windows.Forms.CheckBox();
					 this._labelAclFilePath = new System.Windows.Forms.Label();
					 this._labelInitiatedWorkFlowPath = new System.Windows.Forms.Label();
					 this._chkBoxRmAttribute = new System.Windows.Forms.CheckBox();
					 this._chkBoxReservationRelatedMetaData = new System.Windows.Forms.CheckBox();
					 this._checkBoxGenerationAsFiles = new System.Windows.Forms.CheckBox();
					 this._checkBoxCategories = new System.Windows.Forms.CheckBox();
					 this._checkBoxUrLsAndAliasesAsFiles = new System.Windows.Forms.CheckBox();
					 this._checkBoxExportCategoriesAsPropertySet = new System.Windows.Forms.CheckBox();
					 this._checkBoxMergeAttributeSetValue = new System.Windows.Forms.CheckBox();
					 this._checkBoxExportDocumentTemplates = new System.Windows.Forms.CheckBox();
					 this._tabPageRoots = new System.Windows.Forms.TabPage();
					 this._textBoxAdditionalRoots = new System.Windows.Forms.TextBox();
					 this._labelAdditionalRoots = new System.Windows.Forms.Label();
					 this._tabPageActions = new System.Windows.Forms.TabPage();
					 this._groupBoxAutoPause = new System.Windows.Forms.GroupBox();
					 this._labelResumeTimeFormat = new System.Windows.Forms.Label();
					 this._labelPauseTimeFormat = new System.Windows.Forms.Label();
					 this._resumeTimePicker = new System.Windows.Forms.DateTimePicker();
					 this._labelResumeTime = new System.Windows.Forms.Label();
					 this._pauseTimePicker = new System.Windows.Forms.DateTimePicker();
					 this._labelPauseTime = new System.Windows.Forms.Label();
					 this._chkUseAutoPause = new System.Windows.Forms.CheckBox();
					 this._openFileDialog = new System.Windows.Forms.OpenFileDialog();
					 this._tabControlItems.SuspendLayout();
					 this._tabPageWeb.SuspendLayout();
					 this._groupBoxPageWeb.SuspendLayout();
					 this._tabPageItems.SuspendLayout();
					 this._groupBoxPageItems.SuspendLayout();
					 this._serverSubTypes.SuspendLayout();
					 this._groupBoxLinksFolders.SuspendLayout();
					 this._tabPageAdvanced.SuspendLayout();
					 this._groupBoxPageAdvanced.SuspendLayout();
					 this._tabPageRoots.SuspendLayout();
					 this._tabPageActions.SuspendLayout();
					 this._groupBoxAutoPause.SuspendLayout();
					 this.SuspendLayout();
					 // 
					 // _tabControlItems
					 // 
					 this._tabControlItems.Controls.Add(this._tabPageWeb);
					 this._tabControlItems.Controls.Add(this._tabPageItems);
					 this._tabControlItems.Controls.Add(this._tabPageAdvanced);
					 this._tabControlItems.Controls.Add(this._tabPageRoots);
					 this._tabControlItems.Controls.Add(this._tabPageActions);
					 this._tabControlItems.Dock = System.Windows.Forms.DockStyle.Fill;
					 this._tabControlItems.Location = new System.Drawing.Point(0, 0);
					 this._tabControlItems.Name = "_tabControlItems";
					 this._tabControlItems.SelectedIndex = 0;
					 this._tabControlItems.Size = new System.Drawing.Size(488, 274);
					 this._tabControlItems.TabIndex = 1;
					 // 
					 // _tabPageWeb
					 // 
					 this._tabPageWeb.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
					 this._tabPageWeb.Controls.Add(this._groupBoxPageWeb);
					 this._tabPageWeb.Location = new System.Drawing.Point(4, 25);
					 this._tabPageWeb.Name = "_tabPageWeb";
					 this._tabPageWeb.Size = new System.Drawing.Size(480, 245);
					 this._tabPageWeb.TabIndex = 0;
					 this._tabPageWeb.Text = "Credential";
					 this._tabPageWeb.UseVisualStyleBackColor = true;
					 // 
					 // _groupBoxPageWeb
					 // 
					 this._groupBoxPageWeb.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
					 this._groupBoxPageWeb.Controls.Add(this._labelWebCgiUrl);
					 this._groupBoxPageWeb.Controls.Add(this._comboBoxTimeZones);
					 this._groupBoxPageWeb.Controls.Add(this._labelTimeZone);
					 this._groupBoxPageWeb.Controls.Add(this._textBoxWebCgiUrl);
					 this._groupBoxPageWeb.Controls.Add(this._rememberPassword);
					 this._groupBoxPageWeb.Controls.Add(this._labelServerAddressDescription);
					 this._groupBoxPageWeb.Controls.Add(this._textBoxWebPassword);
					 this._groupBoxPageWeb.Controls.Add(this._labelWebUsername);
					 this._groupBoxPageWeb.Controls.Add(this._labelWebPassword);
					 this._groupBoxPageWeb.Controls.Add(this._textBoxWebUsername);
					 this._groupBoxPageWeb.Location = new System.Drawing.Point(1, -2);
					 this._groupBoxPageWeb.Name = "_groupBoxPageWeb";
					 this._groupBoxPageWeb.Size = new System.Drawing.Size(476, 225);
					 this._groupBoxPageWeb.TabIndex = 14;
					 this._groupBoxPageWeb.TabStop = false;
					 // 
					 // _labelWebCgiUrl
					 // 
					 this._labelWebCgiUrl.AutoSize = true;
					 this._labelWebCgiUrl.Location = new System.Drawing.Point(1, 24);
					 this._labelWebCgiUrl.Name = "_labelWebCgiUrl";
					 this._labelWebCgiUrl.Size = new System.Drawing.Size(153, 16);
					 this._labelWebCgiUrl.TabIndex = 13;
					 this._labelWebCgiUrl.Text = "Content &Server CGI URL:";
					 // 
					 // _comboBoxTimeZones
					 // 
					 this._comboBoxTimeZones.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
					 this._comboBoxTimeZones.Location = new System.Drawing.Point(135, 173);
					 this._comboBoxTimeZones.Name = "_comboBoxTimeZones";
					 this._comboBoxTimeZones.Size = new System.Drawing.Size(250, 24);
					 this._comboBoxTimeZones.TabIndex = 22;
					 // 
					 // _labelTimeZone
					 // 
					 this._labelTimeZone.AutoSize = true;
					 this._labelTimeZone.Location = new System.Drawing.Point(1, 176);
					 this._labelTimeZone.Name = "_labelTimeZone";
					 this._labelTimeZone.Size = new System.Drawing.Size(118, 16);
					 this._labelTimeZone.TabIndex = 21;
					 this._labelTimeZone.Text = "Server &Time Zone:";
					 // 
					 // _textBoxWebCgiUrl
					 // 
					 this._textBoxWebCgiUrl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
					 this._textBoxWebCgiUrl.Location = new System.Drawing.Point(135, 21);
					 this._textBoxWebCgiUrl.Name = "_textBoxWebCgiUrl";
					 this._textBoxWebCgiUrl.Size = new System.Drawing.Size(328, 22);
					 this._textBoxWebCgiUrl.TabIndex = 14;
					 // 
					 // _rememberPassword
					 // 
					 this._rememberPassword.AutoSize = true;
					 this._rememberPassword.Location = new System.Drawing.Point(135, 150);
					 this._rememberPassword.Name = "_rememberPassword";
					 this._rememberPassword.Size = new System.Drawing.Size(159, 20);
					 this._rememberPassword.TabIndex = 20;
					 this._rememberPassword.Text = "&Remember password";
					 // 
					 // _labelServerAddressDescription
					 // 
					 this._labelServerAddressDescription.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
					 this._labelServerAddressDescription.Location = new System.Drawing.Point(1, 55);
					 this._labelServerAddressDescription.Name = "_labelServerAddressDescription";
					 this._labelServerAddressDescription.Size = new System.Drawing.Size(470, 40);
					 this._labelServerAddressDescription.TabIndex = 15;
					 this._labelServerAddressDescription.Text = "This is the address of the server that will be used for exporting. A connection to this server should be available during the whole exporting process.";
					 // 
					 // _textBoxWebPassword
					 // 
					 this._textBoxWebPassword.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
					 this._textBoxWebPassword.Location = new System.Drawing.Point(135, 121);
					 this._textBoxWebPassword.Name = "_textBoxWebPassword";
					 this._textBoxWebPassword.PasswordChar = '*';
					 this._textBoxWebPassword.Size = new System.Drawing.Size(250, 22);
					 this._textBoxWebPassword.TabIndex = 19;
					 // 
					 // _labelWebUsername
					 // 
					 this._labelWebUsername.AutoSize = true;
					 this._labelWebUsername.Location = new System.Drawing.Point(1, 95);
					 this._labelWebUsername.Name = "_labelWebUsername";
					 this._labelWebUsername.Size = new System.Drawing.Size(76, 16);
					 this._labelWebUsername.TabIndex = 16;
					 this._labelWebUsername.Text = "&User name:";
					 // 
					 // _labelWebPassword
					 // 
					 this._labelWebPassword.AutoSize = true;
					 this._labelWebPassword.Location = new System.Drawing.Point(1, 124);
					 this._labelWebPassword.Name = "_labelWebPassword";
					 this._labelWebPassword.Size = new System.Drawing.Size(70, 16);
					 this._labelWebPassword.TabIndex = 18;
					 this._labelWebPassword.Text = "&Password:";
					 // 
					 // _textBoxWebUsername
					 // 
					 this._textBoxWebUsername.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
					 this._textBoxWebUsername.Location = new System.Drawing.Point(135, 95);
					 this._textBoxWebUsername.Name = "_textBoxWebUsername";
					 this._textBoxWebUsername.Size = new System.Drawing.Size(250, 22);
					 this._textBoxWebUsername.TabIndex = 17;
					 // 
					 // _tabPageItems
					 // 
					 this._tabPageItems.Controls.Add(this._groupBoxPageItems);
					 this._tabPageItems.Location = new System.Drawing.Point(4, 25);
					 this._tabPageItems.Name = "_tabPageItems";
					 this._tabPageItems.Padding = new System.Windows.Forms.Padding(3);
					 this._tabPageItems.Size = new System.Drawing.Size(480, 245);
					 this._tabPageItems.TabIndex = 3;
					 this._tabPageItems.Text = "Items";
					 this._tabPageItems.UseVisualStyleBackColor = true;
					 // 
					 // _groupBoxPageItems
					 // 
					 this._groupBoxPageItems.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
					 this._groupBoxPageItems.Controls.Add(this._checkBoxItemsVersions);
					 this._groupBoxPageItems.Controls.Add(this._checkBoxItemsComments);
					 this._groupBoxPageItems.Controls.Add(this._checkBoxPhysicalItemsAtTop);
					 this._groupBoxPageItems.Controls.Add(this._labelMaxNosOfVersions);
					 this._groupBoxPageItems.Controls.Add(this._serverSubTypes);
					 this._groupBoxPageItems.Controls.Add(this._groupBoxLinksFolders);
					 this._groupBoxPageItems.Controls.Add(this._labelMaxNosOfVersionsHint);
					 this._groupBoxPageItems.Controls.Add(this._checkBoxEmailVolume);
					 this._groupBoxPageItems.Controls.Add(this._textMaxNosOfVersions);
					 this._groupBoxPageItems.Controls.Add(this._checkBoxPersonalWorkspace);
					 this._groupBoxPageItems.Controls.Add(this._checkBoxMyAssignments);
					 this._groupBoxPageItems.Location = new System.Drawing.Point(2, -4);
					 this._groupBoxPageItems.Name = "_groupBoxPageItems";
					 this._groupBoxPageItems.Size = new System.Drawing.Size(519, 248);
					 this._groupBoxPageItems.TabIndex = 10;
					 this._groupBoxPageItems.TabStop = false;
					 // 
					 // _checkBoxItemsVersions
					 // 
					 this._checkBoxItemsVersions.Location = new System.Drawing.Point(8, 17);
					 this._checkBoxItemsVersions.Name = "_checkBoxItemsVersions";
					 this._checkBoxItemsVersions.Size = new System.Drawing.Size(252, 16);
					 this._checkBoxItemsVersions.TabIndex = 9;
					 this._checkBoxItemsVersions.Text = "Export items &versions";
					 this._checkBoxItemsVersions.CheckStateChanged += new System.EventHandler(this.CheckBoxItemsVersions_StateChanged);
					 // 
					 // _checkBoxItemsComments
					 // 
					 this._checkBoxItemsComments.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
					 this._checkBoxItemsComments.Location = new System.Drawing.Point(300, 17);
					 this._checkBoxItemsComments.Name = "_checkBoxItemsComments";
					 this._checkBoxItemsComments.Size = new System.Drawing.Size(352, 16);
					 this._checkBoxItemsComments.TabIndex = 12;
					 this._checkBoxItemsComments.Text = "Export items &comments";
					 // 
					 // _checkBoxPhysicalItemsAtTop
					 // 
					 this._checkBoxPhysicalItemsAtTop.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
					 this._checkBoxPhysicalItemsAtTop.Location = new System.Drawing.Point(300, 36);
					 this._checkBoxPhysicalItemsAtTop.Name = "_checkBoxPhysicalItemsAtTop";
					 this._checkBoxPhysicalItemsAtTop.Size = new System.Drawing.Size(352, 20);
					 this._checkBoxPhysicalItemsAtTop.TabIndex = 12;
					 this._checkBoxPhysicalItemsAtTop.Text = "Export &physical items at top level";
					 // 
					 // _labelMaxNosOfVersions
					 // 
					 this._labelMaxNosOfVersions.AutoSize = true;
					 this._labelMaxNosOfVersions.Location = new System.Drawing.Point(32, 36);
					 this._labelMaxNosOfVersions.Name = "_labelMaxNosOfVersions";
					 this._labelMaxNosOfVersions.Size = new System.Drawing.Size(151, 16);
					 this._labelMaxNosOfVersions.TabIndex = 10;
					 this._labelMaxNosOfVersions.Text = "&Max number of versions:";
					 // 
					 // _serverSubTypes
					 // 
					 this._serverSubTypes.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
					 this._serverSubTypes.AutoSize = true;
					 this._serverSubTypes.Controls.Add(this._checkedListBoxItems);
					 this._serverSubTypes.Location = new System.Drawing.Point(8, 76);
					 this._serverSubTypes.Name = "_serverSubTypes";
					 this._serverSubTypes.Size = new System.Drawing.Size(470, 116);
					 this._serverSubTypes.TabIndex = 15;
					 this._serverSubTypes.Text = "Server Sub-&Types";
					 // 
					 // _groupBoxLinksFolders
					 // 
					 this._groupBoxLinksFolders.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
					 this._groupBoxLinksFolders.AutoSize = true;
					 this._groupBoxLinksFolders.Controls.Add(this._radioButtonExportDuplicateContainerAsLink);
					 this._groupBoxLinksFolders.Controls.Add(this._radioButtonNeverExportDuplicateContainer);
					 this._groupBoxLinksFolders.Location = new System.Drawing.Point(8, 192);
					 this._groupBoxLinksFolders.Name = "_groupBoxLinksFolders";
					 this._groupBoxLinksFolders.Size = new System.Drawing.Size(470, 50);
					 this._groupBoxLinksFolders.TabIndex = 16;
					 this._groupBoxLinksFolders.TabStop = true;
					 this._groupBoxLinksFolders.Text = "&Duplicate/Shared Containers";
					 // 
					 // _radioButtonExportDuplicateContainerAsLink
					 // 
					 this._radioButtonExportDuplicateContainerAsLink.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)));
					 this._radioButtonExportDuplicateContainerAsLink.AutoSize = true;
					 this._radioButtonExportDuplicateContainerAsLink.Location = new System.Drawing.Point(6, 19);
					 this._radioButtonExportDuplicateContainerAsLink.Name = "_radioButtonExportDuplicateContainerAsLink";
					 this._radioButtonExportDuplicateContainerAsLink.Size = new System.Drawing.Size(200, 17);
					 this._radioButtonExportDuplicateContainerAsLink.TabIndex = 0;
					 this._radioButtonExportDuplicateContainerAsLink.TabStop = true;
					 this._radioButtonExportDuplicateContainerAsLink.Text = "&Export as a link";
					 // 
					 // _radioButtonNeverExportDuplicateContainer
					 // 
					 this._radioButtonNeverExportDuplicateContainer.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
					 this._radioButtonNeverExportDuplicateContainer.AutoSize = true;
					 this._radioButtonNeverExportDuplicateContainer.Location = new System.Drawing.Point(340, 19);
					 this._radioButtonNeverExportDuplicateContainer.Name = "_radioButtonNeverExportDuplicateContainer";
					 this._radioButtonNeverExportDuplicateContainer.Size = new System.Drawing.Size(200, 17);
					 this._radioButtonNeverExportDuplicateContainer.TabIndex = 1;
					 this._radioButtonExportDuplicateContainerAsLink.TabStop = true;
					 this._radioButtonNeverExportDuplicateContainer.Text = "Never e&xport";
					 // 
					 // _checkedListBoxItems
					 // 
					 this._checkedListBoxItems.CheckOnClick = true;
					 this._checkedListBoxItems.Items.AddRange(new object[] {
            "Aliases/Shortcuts",
            "Channels & News",
            "Collection",
            "Compound Documents",
            "Compound Emails",
            "Discussions (Topics & Replies)",
            "Documents",
            "Emails",
            "Generations",
            "Projects",
            "Tasks & Milestones",
            "URLs",
            "Workflow Map Attachments",
            "Related Business WorkSpaces",
            "Business WorkSpaces",
            "Virtual Folders",
            "Project Profile",
            "Storage Category",
            "Storage",
            "Forms",
            "Physical Items"});
					 this._checkedListBoxItems.Location = new System.Drawing.Point(10, 15);
					 this._checkedListBoxItems.Name = "_checkedListBoxItems";
					 this._checkedListBoxItems.TabIndex = 16;
					 this._checkedListBoxItems.MultiColumn = true;
					 this._checkedListBoxItems.ColumnWidth = MaxItemWidth(this._checkedListBoxItems) + 20;
					 this._checkedListBoxItems.Dock = DockStyle.Fill;
					 this._checkedListBoxItems.SelectedValueChanged += new System.EventHandler(this.CheckedListBoxItems_SelectedValueChanged);
					 this._checkedListBoxItems.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.CheckedListBoxItems_ItemCheck);
					 // 
					 // _labelMaxNosOfVersionsHint
					 // 
					 this._labelMaxNosOfVersionsHint.AutoSize = true;
					 this._labelMaxNosOfVersionsHint.Location = new System.Drawing.Point(196, 36);
					 this._labelMaxNosOfVersionsHint.Name = "_labelMaxNosOfVersionsHint";
					 this._labelMaxNosOfVersionsHint.Size = new System.Drawing.Size(145, 16);
					 this._labelMaxNosOfVersionsHint.TabIndex = 12;
					 this._labelMaxNosOfVersionsHint.Text = "'0' to export all versions";
					 // 
					 // _checkBoxEmailVolume
					 // 
					 this._checkBoxEmailVolume.AutoSize = true;
					 this._checkBoxEmailVolume.Enabled = false;
					 this._checkBoxEmailVolume.Location = new System.Drawing.Point(218, 39);
					 this._checkBoxEmailVolume.Name = "_checkBoxEmailVolume";
					 this._checkBoxEmailVolume.Size = new System.Drawing.Size(153, 20);
					 this._checkBoxEmailVolume.TabIndex = 14;
					 this._checkBoxEmailVolume.Text = "Export &Email Volume";
					 this._checkBoxEmailVolume.Visible = false;
					 // 
					 // _textMaxNosOfVersions
					 // 
					 this._textMaxNosOfVersions.Location = new System.Drawing.Point(156, 34);
					 this._textMaxNosOfVersions.Name = "_textMaxNosOfVersions";
					 this._textMaxNosOfVersions.Size = new System.Drawing.Size(40, 22);
					 this._textMaxNosOfVersions.TabIndex = 11;
					 // 
					 // _checkBoxPersonalWorkspace
					 // 
					 this._checkBoxPersonalWorkspace.AutoSize = true;
					 this._checkBoxPersonalWorkspace.Location = new System.Drawing.Point(8, 56);
					 this._checkBoxPersonalWorkspace.Name = "_checkBoxPersonalWorkspace";
					 this._checkBoxPersonalWorkspace.Size = new System.Drawing.Size(204, 20);
					 this._checkBoxPersonalWorkspace.TabIndex = 13;
					 this._checkBoxPersonalWorkspace.Text = "Export Personal &Workspaces";
					 // 
					 // _checkBoxMyAssignments
					 // 
					 this._checkBoxMyAssignments.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
					 this._checkBoxMyAssignments.AutoSize = true;
					 this._checkBoxMyAssignments.Location = new System.Drawing.Point(232, 56);
					 this._checkBoxMyAssignments.Name = "_checkBoxMyAssignments";
					 this._checkBoxMyAssignments.Size = new System.Drawing.Size(204, 20);
					 this._checkBoxMyAssignments.TabIndex = 14;
					 this._checkBoxMyAssignments.Text = "Export My &Assignments";
					 // 
					 // _tabPageAdvanced
					 // 
					 this._tabPageAdvanced.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
					 this._tabPageAdvanced.Controls.Add(this._groupBoxPageAdvanced);
					 this._tabPageAdvanced.Location = new System.Drawing.Point(4, 25);
					 this._tabPageAdvanced.Name = "_tabPageAdvanced";
					 this._tabPageAdvanced.Size = new System.Drawing.Size(480, 245);
					 this._tabPageAdvanced.TabIndex = 2;
					 this._tabPageAdvanced.Text = "Advanced";
					 this._tabPageAdvanced.UseVisualStyleBackColor = true;
					 // 
					 // _groupBoxPageAdvanced
					 // 
					 this._groupBoxPageAdvanced.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
					 this._groupBoxPageAdvanced.Controls.Add(this._checkBoxAuditTrail);
					 this._groupBoxPageAdvanced.Controls.Add(this._checkBoxClassification);
					 this._groupBoxPageAdvanced.Controls.Add(this._checkBoxItemsAttachments);
					 this._groupBoxPageAdvanced.Controls.Add(this._browseButtonUserFileDialog);
					 this._groupBoxPageAdvanced.Controls.Add(this._checkBoxSecurity);
					 this._groupBoxPageAdvanced.Controls.Add(this._textBoxUserFilePath);
					 this._groupBoxPageAdvanced.Controls.Add(this._checkBoxExportSecuritiesUsingCsv);
					 this._groupBoxPageAdvanced.Controls.Add(this._labelUsersPath);
					 this._groupBoxPageAdvanced.Controls.Add(this._browseButtonAclFileDialog);
					 this._groupBoxPageAdvanced.Controls.Add(this._browseButtonInitiatedWorkFlowFileDialog);
					 this._groupBoxPageAdvanced.Controls.Add(this._checkBoxExportMultiValueAsText);
					 this._groupBoxPageAdvanced.Controls.Add(this._textBoxAclFilePath);
					 this._groupBoxPageAdvanced.Controls.Add(this._textBoxInitiatedWorkFlowFilePath);
					 this._groupBoxPageAdvanced.Controls.Add(this._checkBoxAdditionalNodeAttributes);
					 this._groupBoxPageAdvanced.Controls.Add(this._labelAclFilePath);
					 this._groupBoxPageAdvanced.Controls.Add(this._labelInitiatedWorkFlowPath);
					 this._groupBoxPageAdvanced.Controls.Add(this._chkBoxRmAttribute);
					 this._groupBoxPageAdvanced.Controls.Add(this._chkBoxReservationRelatedMetaData);
					 this._groupBoxPageAdvanced.Controls.Add(this._checkBoxGenerationAsFiles);
					 this._groupBoxPageAdvanced.Controls.Add(this._checkBoxCategories);
					 this._groupBoxPageAdvanced.Controls.Add(this._checkBoxUrLsAndAliasesAsFiles);
					 this._groupBoxPageAdvanced.Controls.Add(this._checkBoxExportCategoriesAsPropertySet);
					 this._groupBoxPageAdvanced.Controls.Add(this._checkBoxMergeAttributeSetValue);
					 this._groupBoxPageAdvanced.Controls.Add(this._checkBoxExportDocumentTemplates);
					 this._groupBoxPageAdvanced.Location = new System.Drawing.Point(2, -2);
					 this._groupBoxPageAdvanced.Name = "_groupBoxPageAdvanced";
					 this._groupBoxPageAdvanced.Size = new System.Drawing.Size(476, 244);
					 this._groupBoxPageAdvanced.TabIndex = 23;
					 this._groupBoxPageAdvanced.TabStop = false;
					 // 
					 // _checkBoxAuditTrail
					 // 
					 this._checkBoxAuditTrail.AutoSize = true;
					 this._checkBoxAuditTrail.Location = new System.Drawing.Point(4, 20);
					 this._checkBoxAuditTrail.Name = "_checkBoxAuditTrail";
					 this._checkBoxAuditTrail.Size = new System.Drawing.Size(130, 20);
					 this._checkBoxAuditTrail.TabIndex = 22;
					 this._checkBoxAuditTrail.Text = "Export Audit &Trail";
					 // 
					 // _checkBoxClassification
					 // 
					 this._checkBoxClassification.AutoSize = true;
					 this._checkBoxClassification.Location = new System.Drawing.Point(4, 71);
					 this._checkBoxClassification.Name = "_checkBoxClassification";
					 this._checkBoxClassification.Size = new System.Drawing.Size(130, 20);
					 this._checkBoxClassification.TabIndex = 30;
					 this._checkBoxClassification.Text = "Export C&lassifications";
					 // 
					 // _checkBoxItemsAttachments
					 // 
					 this._checkBoxItemsAttachments.AutoSize = true;
					 this._checkBoxItemsAttachments.Location = new System.Drawing.Point(4, 88);
					 this._checkBoxItemsAttachments.Name = "_checkBoxItemsAttachments";
					 this._checkBoxItemsAttachments.Size = new System.Drawing.Size(142, 20);
					 this._checkBoxItemsAttachments.TabIndex = 32;
					 this._checkBoxItemsAttachments.Text = "&Export attachments";
					 // 
					 // _browseButtonUserFileDialog
					 // 
					 this._browseButtonUserFileDialog.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
					 this._browseButtonUserFileDialog.Enabled = false;
					 this._browseButtonUserFileDialog.Location = new System.Drawing.Point(400, 152);
					 this._browseButtonUserFileDialog.Name = "_browseButtonUserFileDialog";
					 this._browseButtonUserFileDialog.Size = new System.Drawing.Size(73, 23);
					 this._browseButtonUserFileDialog.TabIndex = 41;
					 this._browseButtonUserFileDialog.Text = "Bro&wse...";
					 this._browseButtonUserFileDialog.Click += new System.EventHandler(this.BrowseUserFileDialogOnClick);
					 // 
					 // _checkBoxSecurity
					 // 
					 this._checkBoxSecurity.AutoSize = true;
					 this._checkBoxSecurity.Location = new System.Drawing.Point(4, 105);
					 this._checkBoxSecurity.Name = "_checkBoxSecurity";
					 this._checkBoxSecurity.Size = new System.Drawing.Size(165, 20);
					 this._checkBoxSecurity.TabIndex = 34;
					 this._checkBoxSecurity.Text = "Export securit&y settings";
					 this._checkBoxSecurity.CheckStateChanged += new System.EventHandler(this.CheckBoxSecurity_StateChanged);
					 // 
					 // _textBoxUserFilePath
					 // 
					 this._textBoxUserFilePath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
					 this._textBoxUserFilePath.Enabled = false;
					 this._textBoxUserFilePath.Location = new System.Drawing.Point(98, 153);
					 this._textBoxUserFilePath.Name = "_textBoxUserFilePath";
					 this._textBoxUserFilePath.Size = new System.Drawing.Size(300, 22);
					 this._textBoxUserFilePath.TabIndex = 40;
					 // 
					 // _checkBoxExportSecuritiesUsingCsv
					 // 
					 this._checkBoxExportSecuritiesUsingCsv.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
					 this._checkBoxExportSecuritiesUsingCsv.AutoSize = true;
					 this._checkBoxExportSecuritiesUsingCsv.Enabled = false;
					 this._checkBoxExportSecuritiesUsingCsv.Location = new System.Drawing.Point(205, 105);
					 this._checkBoxExportSecuritiesUsingCsv.Name = "_checkBoxExportSecuritiesUsingCsv";
					 this._checkBoxExportSecuritiesUsingCsv.Size = new System.Drawing.Size(230, 20);
					 this._checkBoxExportSecuritiesUsingCsv.TabIndex = 36;
					 this._checkBoxExportSecuritiesUsingCsv.Text = "E&xport security settings using CSV";
					 this._checkBoxExportSecuritiesUsingCsv.CheckStateChanged += new System.EventHandler(this.ExportSecuritiesUsingCsv_StateChanged);
					 // 
					 // _labelUsersPath
					 // 
					 this._labelUsersPath.AutoSize = true;
					 this._labelUsersPath.Location = new System.Drawing.Point(4, 156);
					 this._labelUsersPath.Name = "_labelUsersPath";
					 this._labelUsersPath.Size = new System.Drawing.Size(86, 16);
					 this._labelUsersPath.TabIndex = 39;
					 this._labelUsersPath.Text = "User &file Path";
					 // 
					 // _browseButtonAclFileDialog
					 // 
					 this._browseButtonAclFileDialog.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
					 this._browseButtonAclFileDialog.Enabled = false;
					 this._browseButtonAclFileDialog.Location = new System.Drawing.Point(400, 123);
					 this._browseButtonAclFileDialog.Name = "_browseButtonAclFileDialog";
					 this._browseButtonAclFileDialog.Size = new System.Drawing.Size(73, 23);
					 this._browseButtonAclFileDialog.TabIndex = 39;
					 this._browseButtonAclFileDialog.Text = "Br&owse...";
					 this._browseButtonAclFileDialog.Click += new System.EventHandler(this.BrowseAclFileDialog_Click);
					 // 
					 // _browseButtonInitiatedWorkFlowFileDialog
					 // 
					 this._browseButtonInitiatedWorkFlowFileDialog.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
					 this._browseButtonInitiatedWorkFlowFileDialog.Location = new System.Drawing.Point(400, 181);
					 this._browseButtonInitiatedWorkFlowFileDialog.Name = "_browseButtonInitiatedWorkFlowFileDialog";
					 this._browseButtonInitiatedWorkFlowFileDialog.Size = new System.Drawing.Size(73, 23);
					 this._browseButtonInitiatedWorkFlowFileDialog.TabIndex = 45;
					 this._browseButtonInitiatedWorkFlowFileDialog.Text = "Brow&se...";
					 this._browseButtonInitiatedWorkFlowFileDialog.Click += new System.EventHandler(this._browseButtonInitiatedWorkFlowFileDialog_Click);
					 // 
					 // _checkBoxExportMultiValueAsText
					 // 
					 this._checkBoxExportMultiValueAsText.AutoSize = true;
					 this._checkBoxExportMultiValueAsText.Enabled = false;
					 this._checkBoxExportMultiValueAsText.Location = new System.Drawing.Point(4, 83);
					 this._checkBoxExportMultiValueAsText.Name = "_checkBoxExportMultiValueAsText";
					 this._checkBoxExportMultiValueAsText.Size = new System.Drawing.Size(241, 20);
					 this._checkBoxExportMultiValueAsText.TabIndex = 23;
					 this._checkBoxExportMultiValueAsText.Text = "Export &Multi-Value properties as text";
					 this._checkBoxExportMultiValueAsText.UseVisualStyleBackColor = true;
					 this._checkBoxExportMultiValueAsText.Visible = false;
					 // 
					 // _textBoxAclFilePath
					 // 
					 this._textBoxAclFilePath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
					 this._textBoxAclFilePath.Enabled = false;
					 this._textBoxAclFilePath.Location = new System.Drawing.Point(98, 124);
					 this._textBoxAclFilePath.Name = "_textBoxAclFilePath";
					 this._textBoxAclFilePath.Size = new System.Drawing.Size(300, 22);
					 this._textBoxAclFilePath.TabIndex = 38;
					 // 
					 // _textBoxInitiatedWorkFlowFilePath
					 // 
					 this._textBoxInitiatedWorkFlowFilePath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
					 this._textBoxInitiatedWorkFlowFilePath.AutoSize = true;
					 this._textBoxInitiatedWorkFlowFilePath.Location = new System.Drawing.Point(98, 182);
					 this._textBoxInitiatedWorkFlowFilePath.Name = "_textBoxInitiatedWorkFlowFilePath";
					 this._textBoxInitiatedWorkFlowFilePath.Size = new System.Drawing.Size(300, 20);
					 this._textBoxInitiatedWorkFlowFilePath.TabIndex = 44;
					 // 
					 // _checkBoxAdditionalNodeAttributes
					 // 
					 this._checkBoxAdditionalNodeAttributes.AutoSize = true;
					 this._checkBoxAdditionalNodeAttributes.Enabled = false;
					 this._checkBoxAdditionalNodeAttributes.Location = new System.Drawing.Point(4, 106);
					 this._checkBoxAdditionalNodeAttributes.Name = "_checkBoxAdditionalNodeAttributes";
					 this._checkBoxAdditionalNodeAttributes.Size = new System.Drawing.Size(225, 20);
					 this._checkBoxAdditionalNodeAttributes.TabIndex = 24;
					 this._checkBoxAdditionalNodeAttributes.Text = "Export &Additional Node Attributes";
					 this._checkBoxAdditionalNodeAttributes.Visible = false;
					 // 
					 // _labelAclFilePath
					 // 
					 this._labelAclFilePath.AutoSize = true;
					 this._labelAclFilePath.Location = new System.Drawing.Point(4, 129);
					 this._labelAclFilePath.Name = "_labelAclFilePath";
					 this._labelAclFilePath.Size = new System.Drawing.Size(82, 16);
					 this._labelAclFilePath.TabIndex = 37;
					 this._labelAclFilePath.Text = "&ACL file Path";
					 // 
					 // _labelInitiatedWorkFlowPath
					 // 
					 this._labelInitiatedWorkFlowPath.AutoSize = true;
					 this._labelInitiatedWorkFlowPath.Location = new System.Drawing.Point(4, 183);
					 this._labelInitiatedWorkFlowPath.Name = "_labelInitiatedWorkFlowPath";
					 this._labelInitiatedWorkFlowPath.Size = new System.Drawing.Size(192, 20);
					 this._labelInitiatedWorkFlowPath.TabIndex = 42;
					 this._labelInitiatedWorkFlowPath.Text = "&Initiated Workflow";
					 // 
					 // _chkBoxRmAttribute
					 // 
					 this._chkBoxRmAttribute.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
					 this._chkBoxRmAttribute.AutoSize = true;
					 this._chkBoxRmAttribute.Location = new System.Drawing.Point(200, 71);
					 this._chkBoxRmAttribute.Name = "_chkBoxRmAttribute";
					 this._chkBoxRmAttribute.Size = new System.Drawing.Size(255, 20);
					 this._chkBoxRmAttribute.TabIndex = 31;
					 this._chkBoxRmAttribute.Text = "Export &Record Management Attributes";
					 // 
					 // _chkBoxReservationRelatedMetaData
					 // 
					 this._chkBoxReservationRelatedMetaData.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
					 this._chkBoxReservationRelatedMetaData.AutoSize = true;
					 this._chkBoxReservationRelatedMetaData.Location = new System.Drawing.Point(228, 88);
					 this._chkBoxReservationRelatedMetaData.Name = "_chkBoxReservationRelatedMetaData";
					 this._chkBoxReservationRelatedMetaData.Size = new System.Drawing.Size(255, 20);
					 this._chkBoxReservationRelatedMetaData.TabIndex = 33;
					 this._chkBoxReservationRelatedMetaData.Text = "Export metadata associated with reser&vation";
					 // 
					 // _checkBoxGenerationAsFiles
					 // 
					 this._checkBoxGenerationAsFiles.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
					 this._checkBoxGenerationAsFiles.AutoSize = true;
					 this._checkBoxGenerationAsFiles.Location = new System.Drawing.Point(199, 54);
					 this._checkBoxGenerationAsFiles.Name = "_checkBoxGenerationAsFiles";
					 this._checkBoxGenerationAsFiles.Size = new System.Drawing.Size(262, 20);
					 this._checkBoxGenerationAsFiles.TabIndex = 29;
					 this._checkBoxGenerationAsFiles.Text = "Export &Generation as files of type ASPX";
					 // 
					 // _checkBoxCategories
					 // 
					 this._checkBoxCategories.AutoSize = true;
					 this._checkBoxCategories.Location = new System.Drawing.Point(4, 37);
					 this._checkBoxCategories.Name = "_checkBoxCategories";
					 this._checkBoxCategories.Size = new System.Drawing.Size(206, 20);
					 this._checkBoxCategories.TabIndex = 25;
					 this._checkBoxCategories.Text = "Export &Categories && Attributes";
					 // 
					 // _checkBoxUrLsAndAliasesAsFiles
					 // 
					 this._checkBoxUrLsAndAliasesAsFiles.AutoSize = true;
					 this._checkBoxUrLsAndAliasesAsFiles.Location = new System.Drawing.Point(4, 54);
					 this._checkBoxUrLsAndAliasesAsFiles.Name = "_checkBoxUrLsAndAliasesAsFiles";
					 this._checkBoxUrLsAndAliasesAsFiles.Size = new System.Drawing.Size(304, 20);
					 this._checkBoxUrLsAndAliasesAsFiles.TabIndex = 28;
					 this._checkBoxUrLsAndAliasesAsFiles.Text = "Export &URLs and Shortcuts as files of type ASPX";
					 // 
					 // _checkBoxExportCategoriesAsPropertySet
					 // 
					 this._checkBoxExportCategoriesAsPropertySet.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
					 this._checkBoxExportCategoriesAsPropertySet.AutoSize = true;
					 this._checkBoxExportCategoriesAsPropertySet.Location = new System.Drawing.Point(200, 20);
					 this._checkBoxExportCategoriesAsPropertySet.Name = "_checkBoxExportCategoriesAsPropertySet";
					 this._checkBoxExportCategoriesAsPropertySet.Size = new System.Drawing.Size(235, 20);
					 this._checkBoxExportCategoriesAsPropertySet.TabIndex = 22;
					 this._checkBoxExportCategoriesAsPropertySet.Text = "Export Categories as &PropertySets";
					 // 
					 // _checkBoxMergeAttributeSetValue
					 // 
					 this._checkBoxMergeAttributeSetValue.Enabled = false;
					 this._checkBoxMergeAttributeSetValue.Location = new System.Drawing.Point(24, 150);
					 this._checkBoxMergeAttributeSetValue.Name = "_checkBoxMergeAttributeSetValue";
					 this._checkBoxMergeAttributeSetValue.Size = new System.Drawing.Size(200, 20);
					 this._checkBoxMergeAttributeSetValue.TabIndex = 26;
					 this._checkBoxMergeAttributeSetValue.Text = "Merge values &for attribute sets";
					 this._checkBoxMergeAttributeSetValue.Visible = false;
					 // 
					 // _checkBoxExportDocumentTemplates
					 // 
					 this._checkBoxExportDocumentTemplates.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
					 this._checkBoxExportDocumentTemplates.AutoSize = true;
					 this._checkBoxExportDocumentTemplates.Location = new System.Drawing.Point(212, 37);
					 this._checkBoxExportDocumentTemplates.Name = "_checkBoxExportDocumentTemplates";
					 this._checkBoxExportDocumentTemplates.Size = new System.Drawing.Size(192, 20);
					 this._checkBoxExportDocumentTemplates.TabIndex = 27;
					 this._checkBoxExportDocumentTemplates.Text = "Export &Document Template";
					 // 
					 // _tabPageRoots
					 // 
					 this._tabPageRoots.Controls.Add(this._labelAdditionalRoots);
					 this._tabPageRoots.Controls.Add(this._textBoxAdditionalRoots);
					 this._tabPageRoots.Controls.Add(this._labelContainers);
					 this._tabPageRoots.Controls.Add(this._textBoxContainerIdFilePath);
					 this._tabPageRoots.Controls.Add(this._browseButtonContainerFileDialog);
					 this._tabPageRoots.Controls.Add(this._labelItems);
					 this._tabPageRoots.Controls.Add(this._textBoxItemIdFilePath);
					 this._tabPageRoots.Controls.Add(this._browseButtonItemFileDialog);
					 this._tabPageRoots.Location = new System.Drawing.Point(4, 25);
					 this._tabPageRoots.Name = "_tabPageRoots";
					 this._tabPageRoots.Padding = new System.Windows.Forms.Padding(3);
					 this._tabPageRoots.Size = new System.Drawing.Size(480, 245);
					 this._tabPageRoots.TabIndex = 4;
					 this._tabPageRoots.Text = "Roots";
					 this._tabPageRoots.UseVisualStyleBackColor = true;
					 // 
					 // _textBoxAdditionalRoots
					 // 
					 this._textBoxAdditionalRoots.AcceptsReturn = true;
					 this._textBoxAdditionalRoots.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
					 this._textBoxAdditionalRoots.Location = new System.Drawing.Point(6, 29);
					 this._textBoxAdditionalRoots.Multiline = true;
					 this._textBoxAdditionalRoots.Name = "_textBoxAdditionalRoots";
					 this._textBoxAdditionalRoots.Size = new System.Drawing.Size(468, 110);
					 this._textBoxAdditionalRoots.TabIndex = 0;
					 this._textBoxAdditionalRoots.ScrollBars = ScrollBars.Vertical;
					 // 
					 // _labelContainers
					 // 
					 this._labelContainers.AutoSize = true;
					 this._labelContainers.Location = new System.Drawing.Point(6, 154);
					 this._labelContainers.Name = "_labelContainers";
					 this._labelContainers.TabIndex = 1;
					 this._labelContainers.Text = "&Containers:";
					 // 
					 // _textBoxContainerIdFilePath
					 // 
					 this._textBoxContainerIdFilePath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
					 this._textBoxContainerIdFilePath.Location = new System.Drawing.Point(75, 151);
					 this._textBoxContainerIdFilePath.Name = "_textBoxContainerIdFilePath";
					 this._textBoxContainerIdFilePath.Size = new System.Drawing.Size(324, 22);
					 this._textBoxContainerIdFilePath.TabIndex = 2;
					 // 
					 // _browseButtonContainerFileDialog
					 // 
					 this._browseButtonContainerFileDialog.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
					 this._browseButtonContainerFileDialog.Location = new System.Drawing.Point(400, 149);
					 this._browseButtonContainerFileDialog.Name = "_browseButtonContainerFileDialog";
					 this._browseButtonContainerFileDialog.Size = new System.Drawing.Size(73, 23);
					 this._browseButtonContainerFileDialog.TabIndex = 3;
					 this._browseButtonContainerFileDialog.Text = "B&rowse...";
					 this._browseButtonContainerFileDialog.Click += new System.EventHandler(this.BrowseButtonContainerFileDialog_Click);
					 // 
					 // _labelItems
					 // 
					 this._labelItems.AutoSize = true;
					 this._labelItems.Location = new System.Drawing.Point(6, 184);
					 this._labelItems.Name = "_labelItems";
					 this._labelItems.TabIndex = 4;
					 this._labelItems.Text = "&Items:";
					 // 
					 // _textBoxItemIdFilePath
					 // 
					 this._textBoxItemIdFilePath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
					 this._textBoxItemIdFilePath.Location = new System.Drawing.Point(75, 181);
					 this._textBoxItemIdFilePath.Name = "_textBoxItemIdFilePath";
					 this._textBoxItemIdFilePath.Size = new System.Drawing.Size(324, 22);
					 this._textBoxItemIdFilePath.TabIndex = 5;
					 // 
					 // _browseButtonItemFileDialog
					 // 
					 this._browseButtonItemFileDialog.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
					 this._browseButtonItemFileDialog.Location = new System.Drawing.Point(400, 179);
					 this._browseButtonItemFileDialog.Name = "_browseButtonItemFileDialog";
					 this._browseButtonItemFileDialog.Size = new System.Drawing.Size(73, 23);
					 this._browseButtonItemFileDialog.TabIndex = 6;
					 this._browseButtonItemFileDialog.Text = "Br&owse...";
					 this._browseButtonItemFileDialog.Click += new System.EventHandler(this.BrowseItemsFileDialog_Click);
					 // 
					 // _labelAdditionalRoots
					 // 
					 this._labelAdditionalRoots.Location = new System.Drawing.Point(0, 0);
					 this._labelAdditionalRoots.Name = "_labelAdditionalRoots";
					 this._labelAdditionalRoots.Size = new System.Drawing.Size(100, 23);
					 this._labelAdditionalRoots.TabIndex = 47;
					 // 
					 // _tabPageActions
					 // 
					 this._tabPageActions.Controls.Add(this._groupBoxAutoPause);
					 this._tabPageActions.Location = new System.Drawing.Point(4, 22);
					 this._tabPageActions.Name = "_tabPageActions";
					 this._tabPageActions.Padding = new System.Windows.Forms.Padding(3);
					 this._tabPageActions.Size = new System.Drawing.Size(480, 248);
					 this._tabPageActions.TabIndex = 6;
					 this._tabPageActions.Text = "Actions";
					 this._tabPageActions.UseVisualStyleBackColor = true;
					 // 
					 // _groupBoxAutoPause
					 // 
					 this._groupBoxAutoPause.Controls.Add(this._labelResumeTimeFormat);
					 this._groupBoxAutoPause.Controls.Add(this._labelPauseTimeFormat);
					 this._groupBoxAutoPause.Controls.Add(this._resumeTimePicker);
					 this._groupBoxAutoPause.Controls.Add(this._labelResumeTime);
					 this._groupBoxAutoPause.Controls.Add(this._pauseTimePicker);
					 this._groupBoxAutoPause.Controls.Add(this._labelPauseTime);
					 this._groupBoxAutoPause.Controls.Add(this._chkUseAutoPause);
					 this._groupBoxAutoPause.Location = new System.Drawing.Point(4, 0);
					 this._groupBoxAutoPause.Name = "_groupBoxAutoPause";
					 this._groupBoxAutoPause.Size = new System.Drawing.Size(473, 114);
					 this._groupBoxAutoPause.TabIndex = 10;
					 this._groupBoxAutoPause.TabStop = false;
					 this._groupBoxAutoPause.Text = "Auto Pause";
					 // 
					 // _labelResumeTimeFormat
					 // 
					 this._labelResumeTimeFormat.AutoSize = true;
					 this._labelResumeTimeFormat.Location = new System.Drawing.Point(272, 63);
					 this._labelResumeTimeFormat.Name = "_labelResumeTimeFormat";
					 this._labelResumeTimeFormat.Size = new System.Drawing.Size(112, 13);
					 this._labelResumeTimeFormat.TabIndex = 6;
					 this._labelResumeTimeFormat.Text = "(24 Hour Time Format)";
					 // 
					 // _labelPauseTimeFormat
					 // 
					 this._labelPauseTimeFormat.AutoSize = true;
					 this._labelPauseTimeFormat.Location = new System.Drawing.Point(272, 37);
					 this._labelPauseTimeFormat.Name = "_labelPauseTimeFormat";
					 this._labelPauseTimeFormat.Size = new System.Drawing.Size(112, 13);
					 this._labelPauseTimeFormat.TabIndex = 6;
					 this._labelPauseTimeFormat.Text = "(24 Hour Time Format)";
					 // 
					 // _resumeTimePicker
					 // 
					 this._resumeTimePicker.CustomFormat = "HH:mm";
					 this._resumeTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
					 this._resumeTimePicker.Location = new System.Drawing.Point(194, 59);
					 this._resumeTimePicker.Name = "_resumeTimePicker";
					 this._resumeTimePicker.ShowUpDown = true;
					 this._resumeTimePicker.Size = new System.Drawing.Size(69, 20);
					 this._resumeTimePicker.TabIndex = 5;
					 this._resumeTimePicker.Value = new System.DateTime(2023, 2, 21, 17, 0, 0, 0);
					 // 
					 // _labelResumeTime
					 // 
					 this._labelResumeTime.AutoSize = true;
					 this._labelResumeTime.Location = new System.Drawing.Point(30, 63);
					 this._labelResumeTime.Name = "_labelResumeTime";
					 this._labelResumeTime.Size = new System.Drawing.Size(142, 13);
					 this._labelResumeTime.TabIndex = 4;
					 this._labelResumeTime.Text = "Resume export everyday at :";
					 // 
					 // _pauseTimePicker
					 // 
					 this._pauseTimePicker.CustomFormat = "HH:mm";
					 this._pauseTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
					 this._pauseTimePicker.Location = new System.Drawing.Point(194, 34);
					 this._pauseTimePicker.Name = "_pauseTimePicker";
					 this._pauseTimePicker.ShowUpDown = true;
					 this._pauseTimePicker.Size = new System.Drawing.Size(69, 20);
					 this._pauseTimePicker.TabIndex = 4;
					 this._pauseTimePicker.Value = new System.DateTime(2022, 4, 12, 10, 0, 0, 0);
					 // 
					 // _labelPauseTime
					 // 
					 this._labelPauseTime.AutoSize = true;
					 this._labelPauseTime.Location = new System.Drawing.Point(30, 39);
					 this._labelPauseTime.Name = "_labelPauseTime";
					 this._labelPauseTime.Size = new System.Drawing.Size(133, 13);
					 this._labelPauseTime.TabIndex = 3;
					 this._labelPauseTime.Text = "Pause export everyday at :";
					 // 
					 // _chkUseAutoPause
					 // 
					 this._chkUseAutoPause.AutoSize = true;
					 this._chkUseAutoPause.Checked = true;
					 this._chkUseAutoPause.CheckState = System.Windows.Forms.CheckState.Checked;
					 this._chkUseAutoPause.Location = new System.Drawing.Point(8, 19);
					 this._chkUseAutoPause.Name = "_chkUseAutoPause";
					 this._chkUseAutoPause.Size = new System.Drawing.Size(103, 17);
					 this._chkUseAutoPause.TabIndex = 0;
					 this._chkUseAutoPause.Text = "Use Auto Pause";
					 this._chkUseAutoPause.UseVisualStyleBackColor = true;
            this._chkUseAutoPause.CheckedChanged += new System.EventHandler(this.chkUseAutoPause_CheckedChanged);
            // 
            // WizardPanelCustomOptions
            // 
            this.ClientSize = new System.Drawing.Size(488, 274);
					 this.Controls.Add(this._tabControlItems);
					 this.Name = "WizardPanelCustomOptions";
					 this._tabControlItems.ResumeLayout(false);
					 this._tabPageWeb.ResumeLayout(false);
					 this._groupBoxPageWeb.ResumeLayout(false);
					 this._groupBoxPageWeb.PerformLayout();
					 this._tabPageItems.ResumeLayout(false);
					 this._groupBoxPageItems.ResumeLayout(false);
					 this._groupBoxPageItems.PerformLayout();
					 this._serverSubTypes.ResumeLayout(false);
					 this._tabPageAdvanced.ResumeLayout(false);
					 this._groupBoxPageAdvanced.ResumeLayout(false);
					 this._groupBoxPageAdvanced.PerformLayout();
					 this._tabPageRoots.ResumeLayout(false);
					 this._tabPageRoots.PerformLayout();
					 this._tabPageActions.ResumeLayout(false);
					 this._groupBoxAutoPause.ResumeLayout(false);
					 this._groupBoxAutoPause.PerformLayout();
					 this.ResumeLayout(false);

		  }

        /// <summary>
        /// Reads the check state of index 20, Physical Items, whenever the selection moves, and
        /// enables the top-level box to match.
        /// </summary>
        private void CheckedListBoxItems_SelectedValueChanged(object sender, EventArgs e)
		  {
					 bool isChecked = ((CheckedListBox)sender).GetItemChecked(20);
					 _checkBoxPhysicalItemsAtTop.Enabled = isChecked;
		  }

		  /// <summary>
		  /// Also covers check changes made by SetItemChecked in the load and set methods.
		  /// </summary>
		  private void CheckedListBoxItems_ItemCheck(object sender, ItemCheckEventArgs e)
		  {
					 // A click on the entry already selected, or the space key, checks it without
					 // a selection change; the new state is set after this event.
					 if(e.Index == 20)
					 {
						  _checkBoxPhysicalItemsAtTop.Enabled = e.NewValue == CheckState.Checked;
					 }
		  }

		  /// <summary>
		  /// Picks the container id file; the chosen name goes into the box on the Roots tab.
		  /// </summary>
		  private void BrowseButtonContainerFileDialog_Click(object sender, EventArgs e)
		  {
					 _openFileDialog.Filter = "CSV file (*.csv;*.CSV)|*.csv;*.CSV|All files (*.*)|*.*";
					 _openFileDialog.Title = @"Select ACL File";
					 if(_openFileDialog.ShowDialog() == DialogResult.OK)
					 {
						  try
						  {
								// CheckPathExists is the dialog option asking it to verify the
								// path; it is true by default and not changed here, so the chosen
								// name is normally copied.
								if(_openFileDialog.CheckPathExists)
								{
									 _textBoxContainerIdFilePath.Text = _openFileDialog.FileName;
								}
						  }
						  catch(Exception)
						  {
								ShowWarning("You have select invalid path");
						  }
					 }
		  }

		  /// <summary>
		  /// Unlike the other browse handlers, this one copies the file name without testing
		  /// CheckPathExists.
		  /// </summary>
		  private void _browseButtonInitiatedWorkFlowFileDialog_Click(object sender, EventArgs e)
		  {
					 _openFileDialog.Filter = "CSV file (*.csv;*.CSV)|*.csv;*.CSV|All files (*.*)|*.*";
					 _openFileDialog.Title = @"Select Initiated Workflow File";
					 if(_openFileDialog.ShowDialog() == DialogResult.OK)
					 {
						  try
						  {
								_textBoxInitiatedWorkFlowFilePath.Text = _openFileDialog.FileName;
						  }
						  catch(Exception)
						  {
								ShowWarning("You have select invalid path");
						  }
					 }
		  }

		  /// <summary>
		  /// The ACL and user path boxes and their browse buttons are usable only while both
		  /// security and CSV are checked.
		  /// </summary>
		  private void ExportSecuritiesUsingCsv_StateChanged(object sender, EventArgs e)
		  {
					 if(!_checkBoxExportSecuritiesUsingCsv.Checked || !_checkBoxSecurity.Checked)
					 {
						  _textBoxAclFilePath.Enabled = false;
						  _browseButtonAclFileDialog.Enabled = false;
						  _textBoxUserFilePath.Enabled = false;
						  _browseButtonUserFileDialog.Enabled = false;
					 }
					 else
					 {
						  _textBoxAclFilePath.Enabled = true;
						  _browseButtonAclFileDialog.Enabled = true;
						  _textBoxUserFilePath.Enabled = true;
						  _browseButtonUserFileDialog.Enabled = true;
					 }
		  }

		  /// <summary>
		  /// Unchecking security also clears the CSV box through CheckStatusOfCsvCheckBox, and the
		  /// CSV box's own handler then disables the path fields.
		  /// </summary>
		  private void CheckBoxSecurity_StateChanged(object sender, EventArgs e)
		  {
					 CheckStatusOfCsvCheckBox();
		  }

		  /// <summary>
		  /// Keeps the version count field in step with the versions box.
		  /// </summary>
		  private void CheckBoxItemsVersions_StateChanged(object sender, EventArgs e)
		  {
					 MaxVersionStatusUpdate();
		  }

		  /// <summary>
		  /// Fills the user/group file path that the CSV security check in IsValid requires.
		  /// </summary>
		  private void BrowseUserFileDialogOnClick(object sender, EventArgs e)
		  {
					 _openFileDialog.Filter = "CSV file (*.csv;*.CSV)|*.csv;*.CSV|All files (*.*)|*.*";
					 _openFileDialog.Title = @"Select User File";
					 if(_openFileDialog.ShowDialog() == DialogResult.OK)
					 {
						  try
						  {
								if(_openFileDialog.CheckPathExists)
								{
									 _textBoxUserFilePath.Text = _openFileDialog.FileName;
								}
						  }
						  catch(Exception)
						  {
								ShowWarning("You have select invalid path");
						  }
					 }
		  }

		  /// <summary>
		  /// Fills the ACL file path that IsValid requires when CSV security is on.
		  /// </summary>
		  private void BrowseAclFileDialog_Click(object sender, EventArgs e)
		  {
					 _openFileDialog.Filter = "CSV file (*.csv;*.CSV)|*.csv;*.CSV|All files (*.*)|*.*";
					 _openFileDialog.Title = @"Select ACL File";
					 if(_openFileDialog.ShowDialog() == DialogResult.OK)
					 {
						  try
						  {
								if(_openFileDialog.CheckPathExists)
								{
									 _textBoxAclFilePath.Text = _openFileDialog.FileName;
								}
						  }
						  catch(Exception)
						  {
								ShowWarning("You have select invalid path");
						  }
					 }
		  }

		  /// <summary>
		  /// Fills the item id file path on the Roots tab.
		  /// </summary>
		  private void BrowseItemsFileDialog_Click(object sender, EventArgs e)
		  {
					 _openFileDialog.Filter = "CSV file (*.csv;*.CSV)|*.csv;*.CSV|All files (*.*)|*.*";
					 _openFileDialog.Title = @"Select ACL File";
					 if(_openFileDialog.ShowDialog() == DialogResult.OK)
					 {
						  try
						  {
								if(_openFileDialog.CheckPathExists)
								{
									 _textBoxItemIdFilePath.Text = _openFileDialog.FileName;
								}
						  }
						  catch(Exception)
						  {
								ShowWarning("You have select invalid path");
						  }
					 }
		  }

		  /// <summary>
		  /// The count box and both labels are enabled only while versions are exported; IsValid
		  /// ignores the count otherwise.
		  /// </summary>
		  private void MaxVersionStatusUpdate()
		  {
					 if(!_checkBoxItemsVersions.Checked)
					 {
						  _textMaxNosOfVersions.Enabled = false;
						  _labelMaxNosOfVersions.Enabled = false;
						  _labelMaxNosOfVersionsHint.Enabled = false;
					 }
					 else
					 {
						  _textMaxNosOfVersions.Enabled = true;
						  _labelMaxNosOfVersions.Enabled = true;
						  _labelMaxNosOfVersionsHint.Enabled = true;
					 }
		  }


		  /// <summary>
		  /// Enables the CSV box only while security is on and clears it when security is off, so
		  /// after this call the CSV flag is not set without security.
		  /// </summary>
		  private void CheckStatusOfCsvCheckBox()
		  {
					 _checkBoxExportSecuritiesUsingCsv.Enabled = _checkBoxSecurity.Checked;
					 if(!_checkBoxSecurity.Checked)
					 {
						  _checkBoxExportSecuritiesUsingCsv.Checked = false;
					 }
		  }

        /// <summary>
        /// Measures each item string in an 8.25 point font and returns the widest width in pixels.
        /// Concatenating the initial 0 keeps Max from throwing on an empty list, which then yields
        /// 0. Example: items measuring 120, 185 and 150 give 185, and the list's column width
        /// becomes 205.
        /// </summary>
        private static int MaxItemWidth(CheckedListBox clb)
        {
            int maxWidth = 0;
            using (Font fnt = new Font("Microsoft Sans Serif", 8.25f))
                maxWidth = clb.Items.Cast<string>().Select(str => TextRenderer.MeasureText(str, fnt).Width)
                                    .Concat(new int[] { maxWidth }).Max();
            return maxWidth;
        }

        /// <summary>
        /// Enables both pickers, then disables them again unless auto-pause is checked; the time
        /// values themselves are kept either way.
        /// </summary>
        private void AutoPauseStatusUpdate()
        {
            _pauseTimePicker.Enabled = true;
            _resumeTimePicker.Enabled = true;

            if (_chkUseAutoPause.Checked)
                return;

            _pauseTimePicker.Enabled = false;
            _resumeTimePicker.Enabled = false;
        }
        /// <summary>
        /// Runs on every change of the auto-pause box, whether made by the user or by code.
        /// </summary>
        private void chkUseAutoPause_CheckedChanged(object sender, EventArgs e)
        {
            AutoPauseStatusUpdate();
        }
    }
}
