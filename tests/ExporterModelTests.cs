using System.Linq;
using Talnelio.Common.EcmContentServerExporter;
using Talnelio.Common.EcmContentServerExporter.ContentServerRolePermission;
using Talnelio.Common.EcmExporter;
using Xunit;

namespace Tests
{
    /// <summary>The model the host reads from a new exporter, before any connection.</summary>
    public class ExporterModelTests
    {
        [Fact]
        public void NewExporterGivesItsModel()
        {
            IEcmXmlStoreExporter exporter = new ContentServerExporter();
            var security = (Talnelio.Common.EcmExporter.Interfaces.ISecurityExporter)exporter;

            Assert.Equal(ContentServerRoles.AllRoles, security.GetRoles());
            Assert.Equal(ContentServerPermissions.AllPermissions, security.GetPermissions());
            Assert.Equal(44, exporter.IconsImageList.Images.Count);
        }
    }
}
