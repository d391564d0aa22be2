/*
 * A serializable settings bag for the content server export. CustomOptionsParser normally fills it
 * from an XML node and assigns every field there, so the field initializers below only take effect
 * when the class is built directly. Three methods serialize the instance to XML through Utils,
 * edit the WebPassword element in that separate document and return either an XML fragment without
 * it or a rebuilt object with the value encrypted or decrypted; this instance is never changed.
 * Serialize and Deserialize wrap the XML as UTF-8 bytes in Base64; on failure they log the error
 * and return an empty string or null instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.Logging;

namespace Talnelio.Common.EcmContentServerExporter.CustomOptionsWizard
{
    [Serializable]
    public class CustomOptions : ICustomOptions
    {
        public string WebFullCgiUrl;
        public string WebUsername;
        public string WebPassword;
        public bool RememberPassword;
        public string TimeZoneInfoId;
        public string MaxVersionNumber { get; set; }
        public bool ExportVersions;
        public string ItemIdFilePath;
        public string DeltaItemIdFilePath;
        public string ContainerIdFilePath { get; set; }
        public bool ExportComments;
        public bool ExportReservationRelatedMetaData;
        public ContentServerDuplicateContainersExportOption ContentServerDuplicateContainersExportOption;
        public bool ExportPhysicalItems { get; set; }
        public bool ExportPersonalWorkSpaces;
        public bool ExportMyAssignments;
        public bool ExportDiscussions;
        public bool ExportAuditTrail;
        public bool ExportClassifications;
        public bool ExportForms { get; set; }
        public bool ExportCategoriesAndAttributes;
        public bool ExportProjectProfiles { get; set; }
        public bool ExportProjectStorageCategories { get; set; }
        public bool ExportRmAttributes;
        public bool MergeAttributesSetValue;
        public bool ExportLinksAndAliasesAsFiles;
        public bool ExportGenerationAsFiles;
        public bool ExportAttachments;
        public bool ExportSecuritySettings;

        public bool ExportPhysicalItemAtTop { get; set; }

        public bool ExportSecuritiesUsingCsv;
        public string AclFilePath;
        public string UserFilePath;
        public bool ExportCategoriesAsPropertySets;
        public bool ExportProjectStorages { get; set; }

        #region Export Options

        /// <summary>
        /// These initializers default to true, while ExportDocumentTemplates and ExportAttachments
        /// default to false here but to true in CustomOptionsParser.
        /// </summary>
        public bool ExportBusinessWorkSpaces = true;
        public bool ExportVirtualFolders = true;
        public bool ExportAliases = true;
        public bool ExportChannelsAndNews = true;
        public bool ExportCollection = true;
        public bool ExportCompoundDocuments = true;
        public bool ExportCompoundEmails = true;
        public bool ExportDocuments = true;
        public bool ExportEmails = true;
        public bool ExportDocumentTemplates;
        public bool ExportGenerations = true;
        public bool ExportProjects = true;
        public bool ExportTasksAndMilestones = true;
        public bool ExportUrls = true;
        public bool ExportWorkFlowAttachments = true;
        public bool ExportRelatedBusinessWorkSpaces = true;
        public bool ExportBinders = true;

        #endregion
        public string InitiatedWorkFlowFilePath;
        public List<string> AdditionalRootFolders;

        /// <summary>
        /// Serializes and reparses this instance, then deletes the WebPassword node from the copy,
        /// leaving this object's password untouched.
        /// </summary>
        public string GetPasswordFreeCustomOptions()
        {
            var xml = Utils.SerializeToXml(this);
            var xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xml);
            var navigator = xmlDoc.CreateNavigator();

            // The list holds one node; any node added to it would be handled by the same loop.
            var elements = new List<XPathNavigator>();
            // The path expects a root element named CustomOptions. If no node matches, the entry
            // is null and the loop skips it.
            elements.Add(navigator?.SelectSingleNode("CustomOptions/WebPassword"));
            foreach (var element in elements)
            {
                if (element != null)
                {
                    element.DeleteSelf();   
                }
            }
            // InnerXml returns only the root's children, a fragment without the CustomOptions
            // wrapper; the result is null if the root is not found.
            return navigator?.SelectSingleNode("CustomOptions")?.InnerXml;
        }

        /// <summary>
        /// Returns a rebuilt object whose WebPassword holds the encrypted form of this instance's
        /// value; this instance keeps its plain value.
        /// </summary>
        public object GetPasswordEncryptedCustomOptions()
        {
            var xml = Utils.SerializeToXml(this);
            var xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xml);
            var navigator = xmlDoc.CreateNavigator();

            var elements = new List<XPathNavigator>();
            elements.Add(navigator?.SelectSingleNode("CustomOptions/WebPassword"));
            foreach (var element in elements)
            {
                if (element != null)
                {
                    // Nothing marks the value as already encrypted, so calling this on an instance
                    // that holds an encrypted password encrypts it a second time.
                    element.SetValue(Utils.EncryptString(element.Value));
                }
            }
            // OuterXml keeps the root element, which the deserializer needs to rebuild a whole
            // CustomOptions.
            return Utils.DeserializeFromXml(navigator?.SelectSingleNode("CustomOptions")?.OuterXml, typeof(CustomOptions));
        }

        /// <summary>
        /// The inverse of GetPasswordEncryptedCustomOptions: the WebPassword text is passed through
        /// Utils.DecryptString before the object is rebuilt.
        /// </summary>
        public object GetPasswordDecryptedCustomOptions()
        {
            var xml = Utils.SerializeToXml(this);
            var xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xml);
            var navigator = xmlDoc.CreateNavigator();

            var elements = new List<XPathNavigator>();
            elements.Add(navigator?.SelectSingleNode("CustomOptions/WebPassword"));
            foreach (var element in elements)
            {
                if (element != null)
                {
                    element.SetValue(Utils.DecryptString(element.Value));
                }
            }
            return Utils.DeserializeFromXml(navigator?.SelectSingleNode("CustomOptions")?.OuterXml, typeof(CustomOptions));
        }


        public string Serialize()
        {
            try
            {
                var xml = Utils.SerializeToXml(this);
                // The XML text is turned into UTF-8 bytes and then into Base64, so the returned
                // string contains only Base64 characters; Deserialize reverses both steps.
                return System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(xml));
            }
            catch (Exception e)
            {
                Log.WriteLine("Content Server Exporter", "Failure on getting custom options", e);
            }
            // Reached only after a logged exception, so callers receive an empty string rather
            // than an error.
            return "";
        }

        /// <summary>
        /// Any failure returns null, including a null argument, text that is not valid Base64, or
        /// XML that does not deserialize; the cause is written to the log.
        /// </summary>
        public static CustomOptions Deserialize(string value)
        {
            try
            {
                var base64EncodedBytes = Convert.FromBase64String(value);
                var xml = System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
                // The explicit cast throws if the deserializer returns another type; that
                // exception is caught and logged like the others.
                return (CustomOptions)Utils.DeserializeFromXml(xml, typeof(CustomOptions));

            }
            catch (Exception e)
            {
                Log.WriteLine("Content Server Exporter", "Failure in setting custom options", e);
            }
            return null;
        }
    }
}
