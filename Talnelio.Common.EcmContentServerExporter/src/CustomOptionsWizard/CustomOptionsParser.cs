/*
 * Builds a CustomOptions from one XML node. Every field of CustomOptions is assigned here. Each
 * setting is looked up first as an attribute of the node, then as a child element of the same
 * name, and a per-setting default is used when neither yields a usable value. Two settings also
 * accept an alternate spelling as their fallback. The duplicate-containers option is parsed with
 * Enum.Parse and is not guarded, so an unknown value makes the whole call throw.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Talnelio.Common.EcmExporter;

namespace Talnelio.Common.EcmContentServerExporter.CustomOptionsWizard
{
    /// <summary>
    /// Stateless; all helpers are static and read only the node they are given.
    /// </summary>
    public class CustomOptionsParser : ICustomOptionsParser
    {
        /// <summary>
        /// The node must not be null, because the helpers read node.Attributes and call
        /// SelectSingleNode on it without a check. WebPassword is copied exactly as stored, with no
        /// decryption.
        /// </summary>
        public object GetCustomOptions(XmlNode node)
        {
            // ExportGenerationAsFiles falls back to ExportGenerationAsFileType and ExportUrls to
            // ExportURLs, then to true. Example: if only ExportURLs="false" is present, the inner
            // call returns false, and that becomes the default for the outer lookup. The enum text
            // is matched case-sensitively, and ExportAsLink is used when the setting is absent.
            var customOptions = new CustomOptions
            {
                DeltaItemIdFilePath = GetStringValue(node, "DeltaItemIdFilePath", string.Empty),
                ItemIdFilePath = GetStringValue(node, "ItemIdFilePath", string.Empty),
                ContainerIdFilePath =  GetStringValue(node, "ContainerIdFilePath", string.Empty),
                ExportMyAssignments = GetBoolValue(node, "ExportMyAssignments", false),
                ExportVirtualFolders = GetBoolValue(node, "ExportVirtualFolders", true),
                ExportBusinessWorkSpaces = GetBoolValue(node, "ExportBusinessWorkSpaces", true),
                ExportComments = GetBoolValue(node, "ExportComments", false),
                ExportReservationRelatedMetaData = GetBoolValue(node, "ExportReservationRelatedMetaData", false),
                ExportPhysicalItemAtTop = GetBoolValue(node, "ExportPhysicalItemAtTop", false), 
                ExportSecuritiesUsingCsv = GetBoolValue(node, "ExportSecuritiesUsingCsv", false),
                ExportClassifications = GetBoolValue(node, "ExportClassifications", false),
                ExportPhysicalItems =  GetBoolValue(node, "ExportPhysicalItems", false),
                ExportCategoriesAsPropertySets = GetBoolValue(node, "ExportCategoriesAsPropertySets", false),
                ExportAliases = GetBoolValue(node, "ExportAliases", true),
                ExportAttachments = GetBoolValue(node, "ExportAttachments", true),
                ExportCategoriesAndAttributes = GetBoolValue(node, "ExportCategoriesAndAttributes", true),
                ExportChannelsAndNews = GetBoolValue(node, "ExportChannelsAndNews", true),
                ExportCompoundDocuments = GetBoolValue(node, "ExportCompoundDocuments", true),
                ExportCompoundEmails = GetBoolValue(node, "ExportCompoundEmails", true),
                ExportDiscussions = GetBoolValue(node, "ExportDiscussions", true),
                ExportDocuments = GetBoolValue(node, "ExportDocuments", true),
                ExportForms = GetBoolValue(node, "ExportForms", false),
                ExportProjectProfiles =  GetBoolValue(node, "ExportProjectProfiles", true),
                ExportProjectStorageCategories = GetBoolValue(node, "ExportProjectStorageCategories", true),
                ExportProjectStorages = GetBoolValue(node, "ExportProjectStorages", true),
                ExportEmails = GetBoolValue(node, "ExportEmails", true),
                ExportLinksAndAliasesAsFiles = GetBoolValue(node, "ExportLinksAndAliasesAsFiles", true),
                ExportGenerations = GetBoolValue(node, "ExportGenerations", true),
                ExportGenerationAsFiles = GetBoolValue(node, "ExportGenerationAsFiles", GetBoolValue(node, "ExportGenerationAsFileType", true)),
                ExportPersonalWorkSpaces = GetBoolValue(node, "ExportPersonalWorkSpaces", true),
                ExportDocumentTemplates = GetBoolValue(node, "ExportDocumentTemplates", true),
                ExportProjects = GetBoolValue(node, "ExportProjects", true),
                ExportRelatedBusinessWorkSpaces = GetBoolValue(node, "ExportRelatedBusinessWorkSpaces", true),
                ExportSecuritySettings = GetBoolValue(node, "ExportSecuritySettings", true),
                ExportTasksAndMilestones = GetBoolValue(node, "ExportTasksAndMilestones", true),
                ExportUrls = GetBoolValue(node, "ExportUrls", GetBoolValue(node, "ExportURLs", true)),
                ExportVersions = GetBoolValue(node, "ExportVersions", true),
                WebFullCgiUrl = GetStringValue(node, "WebFullCgiUrl", string.Empty),
                WebPassword = GetStringValue(node, "WebPassword", string.Empty),
                WebUsername = GetStringValue(node, "WebUsername", string.Empty),
                RememberPassword = GetBoolValue(node, "RememberPassword", false),
                MergeAttributesSetValue = GetBoolValue(node, "MergeAttributesSetValue", false),
                ExportAuditTrail = GetBoolValue(node, "ExportAuditTrail", true),
                ExportBinders = GetBoolValue(node, "ExportBinders", true),
                ExportCollection = GetBoolValue(node, "ExportCollection", true),
                ExportWorkFlowAttachments = GetBoolValue(node, "ExportWorkFlowAttachments", true),
                ExportRmAttributes = GetBoolValue(node, "ExportRmAttributes", true),              
                AdditionalRootFolders = GetAdditionalRootFolders(node),
                AclFilePath = GetStringValue(node, "AclFilePath", string.Empty),
                InitiatedWorkFlowFilePath = GetStringValue(node, "InitiatedWorkFlowFilePath", string.Empty),
                UserFilePath =  GetStringValue(node, "UserFilePath", string.Empty),
                TimeZoneInfoId = GetStringValue(node, "TimeZoneInfoId", string.Empty),
                MaxVersionNumber =  GetStringValue(node, "MaxVersionNumber", string.Empty),
                ContentServerDuplicateContainersExportOption = (ContentServerDuplicateContainersExportOption) System.Enum.Parse(typeof (ContentServerDuplicateContainersExportOption), GetStringValue(node, "ContentServerDuplicateContainersExportOption", ContentServerDuplicateContainersExportOption.ExportAsLink.ToString())),
            };
            return customOptions;
        }

        /// <summary>
        /// Reads only the element form: the inner text of each string child under an
        /// AdditionalRootFolders element, in document order. Example: a string child holding
        /// Archive yields a one-item list containing "Archive". If there is no such element, the
        /// list is empty, never null.
        /// </summary>
        private static List<string> GetAdditionalRootFolders(XmlNode node)
        {
            return node.SelectNodes("AdditionalRootFolders/string").Cast<XmlNode>().Select(root => root.InnerText).ToList();
        }

        /// <summary>
        /// A present attribute always wins, even if it is empty. A matching element returns its
        /// InnerText, so an empty element yields an empty string rather than the default. The name
        /// is used as a relative XPath, so it must be a valid path.
        /// </summary>
        private static string GetStringValue(XmlNode node, string name, string defaultVal)
        {
            if (node.Attributes != null)
            {
                XmlAttribute attribute = node.Attributes[name];
                if (attribute != null)
                {
                    return attribute.Value;
                }
            }
            XmlNode element = node.SelectSingleNode(name);
            if (element == null)
            {
                return defaultVal;
            }
            return element.InnerText;
        }

        /// <summary>
        /// Unlike GetStringValue, an empty attribute falls through to the child element.
        /// </summary>
        private static bool GetBoolValue(XmlNode node, string name, bool defaultVal)
        {
            bool val;
            if (node.Attributes != null)
            {
                XmlAttribute attribute = node.Attributes[name];
                if (attribute != null)
                {
                    string value = attribute.Value;
                    if (!string.IsNullOrEmpty(value))
                    {
                        // A non-empty attribute that bool.TryParse rejects, such as "1" or "yes",
                        // returns the default at once and the element is not consulted. Accepted
                        // text is matched without regard to case, so "TRUE" gives true.
                        return bool.TryParse(value, out val) ? val : defaultVal;
                    }
                }
            }
            XmlNode element = node.SelectSingleNode(name);
            // A missing element or text that does not parse both return the default; for example,
            // an ExportEmails element holding "no" gives true.
            return element != null ? bool.TryParse(element.InnerText, out val) ? val : defaultVal : defaultVal;
        }
    }
}
