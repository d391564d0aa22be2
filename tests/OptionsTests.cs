/*
 * Checks how CustomOptions are read and written without a server. It covers the parser's handling
 * of XML attributes, child elements and defaults, the serialize and deserialize round trip, and
 * the copies that drop, encrypt or decrypt the password.
 */
using System.Xml;
using Talnelio.Common.EcmContentServerExporter;
using Talnelio.Common.EcmContentServerExporter.CustomOptionsWizard;
using Xunit;

namespace Tests
{
    public class OptionsTests
    {
        private static CustomOptions Parse(string xml)
        {
            var document = new XmlDocument();
            document.LoadXml(xml);
            // The parser returns the base options type, so the result is cast to CustomOptions.
            return (CustomOptions)new CustomOptionsParser().GetCustomOptions(document.DocumentElement);
        }

        [Fact]
        public void ParserReadsAttributesElementsAndDefaults()
        {
            // WebUsername is given both as an attribute and as an element, so the test can tell
            // which one wins. ExportVersions uses yes instead of true.
            CustomOptions options = Parse(
                "<CustomOptions ExportForms=\"true\" WebUsername=\"attr\" ExportVersions=\"yes\">" +
                "<WebUsername>element</WebUsername><WebFullCgiUrl>http://h/otcs/cs.exe</WebFullCgiUrl>" +
                "<ExportUrls>false</ExportUrls><ExportGenerationAsFiles>false</ExportGenerationAsFiles>" +
                "<AdditionalRootFolders><string>2001</string><string>2002</string></AdditionalRootFolders></CustomOptions>");

            Assert.True(options.ExportForms);
            // The attribute wins over the element of the same name.
            Assert.Equal("attr", options.WebUsername);
            // The parser accepts yes as true.
            Assert.True(options.ExportVersions);
            Assert.Equal("http://h/otcs/cs.exe", options.WebFullCgiUrl);
            Assert.False(options.ExportUrls);
            Assert.False(options.ExportGenerationAsFiles);
            Assert.Equal(new[] { "2001", "2002" }, options.AdditionalRootFolders);
            // Options the XML does not mention keep their defaults: document templates on, and
            // duplicate containers exported as links.
            Assert.True(options.ExportDocumentTemplates);
            Assert.Equal(ContentServerDuplicateContainersExportOption.ExportAsLink,
                options.ContentServerDuplicateContainersExportOption);
        }

        [Fact]
        public void SerializedOptionsComeBackAndWriteItsOwnNodeBack()
        {
            var options = new CustomOptions { WebFullCgiUrl = "http://h/cs", WebPassword = "secret", ExportUrls = false };

            // Serialize gives a string that Deserialize reads back, password included. A string
            // that is not base64 deserializes to null rather than throwing.
            CustomOptions copy = CustomOptions.Deserialize(options.Serialize());
            var document = new XmlDocument();
            // The XML serializer's output is also accepted by the parser, so the saved options
            // format and the parser agree.
            document.LoadXml(Talnelio.Common.Utils.SerializeToXml(options));
            CustomOptions parsed = (CustomOptions)new CustomOptionsParser().GetCustomOptions(document.DocumentElement);

            Assert.Equal("http://h/cs", copy.WebFullCgiUrl);
            Assert.Equal("secret", copy.WebPassword);
            Assert.False(parsed.ExportUrls);
            Assert.Null(CustomOptions.Deserialize("not base64"));
        }

        [Fact]
        public void PasswordCopies()
        {
            var options = new CustomOptions { WebUsername = "u", WebPassword = "secret" };

            // The encrypted copy is a separate object, and the original keeps its plain password,
            // as the last assertion checks.
            var encrypted = (CustomOptions)options.GetPasswordEncryptedCustomOptions();
            var decrypted = (CustomOptions)encrypted.GetPasswordDecryptedCustomOptions();

            // The password-free form is XML that keeps the other fields, so the username element
            // is still there.
            Assert.DoesNotContain("secret", options.GetPasswordFreeCustomOptions());
            Assert.Contains("<WebUsername>u</WebUsername>", options.GetPasswordFreeCustomOptions());
            Assert.NotEqual("secret", encrypted.WebPassword);
            Assert.Equal("secret", decrypted.WebPassword);
            Assert.Equal("secret", options.WebPassword);
        }
    }
}
