/*
 * Checks what the exporter exposes besides items: the property sets after a walk, the filter
 * fields, and the icon list with its index lookup. Only the first test needs the server. The other
 * two use a fresh exporter that never connects.
 */
using System.Linq;
using Talnelio.Common.EcmContentServerExporter;
using Talnelio.Common.EcmContentServerExporter.ContentServerProperty;
using Talnelio.Common.EcmExporter;
using Xunit;

namespace Tests
{
    /// <summary>The model the host reads from the exporter: property sets, filter fields and icons.</summary>
    [Collection("server")]
    public class ExporterModelTests
    {
        private readonly ServerFixture _server;

        public ExporterModelTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void PropertySetsHoldTheCustomizedSetsAndTheCategoriesMet()
        {
            ContentServerExporter exporter = _server.Connect(o =>
            {
                o.ExportCategoriesAndAttributes = true;
                o.ExportCategoriesAsPropertySets = true;
            });
            // The test name ties category sets to the categories met, so the walk reads items
            // before GetPropertiesSets is called.
            ServerFixture.Walk(exporter);

            PropertySet[] sets = exporter.GetPropertiesSets();

            Assert.Contains(ContentServerPropertiesSets.CustomizedDocumentPropertySet, sets);
            Assert.Contains(ContentServerPropertiesSets.CustomizedFolderPropertySet, sets);
            // The category set id carries the category name and its version, as in
            // contractInfo(Ver 2).
            Assert.Contains(sets, s => s.Id == "contractInfo(Ver 2)");
        }

        [Fact]
        public void FilterFieldsAddTheConfiguredCustomField()
        {
            // No connection is made, so the department field comes from configuration rather than
            // from the server.
            PropertySet filter = new ContentServerExporter().GetFilterFields();

            Property department = filter.Properties.Single(p => p.Id == "department");
            Assert.Equal(PropertyType.Dropdown, department.PropertyType);
            Assert.Equal(new object[] { "Sales", "Legal" }, department.Choices);
            // The custom field is added only to the returned set; the shared FilterPropertySet
            // does not gain it.
            Assert.DoesNotContain(department, ContentServerPropertiesSets.FilterPropertySet.Properties);
        }

        [Fact]
        public void IconIndexFollowsTheItemType()
        {
            var exporter = new ContentServerExporter();

            Assert.Equal(44, exporter.IconsImageList.Images.Count);
            Assert.Equal(1, exporter.GetImageListIconIndex(215));
            // An item type with no icon of its own falls back to index 0.
            Assert.Equal(0, exporter.GetImageListIconIndex(123456));
        }
    }
}
