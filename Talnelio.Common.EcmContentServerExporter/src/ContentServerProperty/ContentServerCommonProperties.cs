/*
 * Gathers shared property definitions into two static arrays: a general set (item type, type text,
 * id, title, creation date and creator, description) and a records-management set. Both arrays
 * copy the ContentServerProperties fields when this class is initialized.
 * ContentServerProperties.InitializeProperties must therefore run first, or the arrays hold the
 * fields' unassigned values.
 */
using Talnelio.Common.EcmContentServerExporter.Utilities;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.Branding;



namespace Talnelio.Common.EcmContentServerExporter.ContentServerProperty
{
    static internal class ContentServerCommonProperties
    {
        internal static Property[] CommonProperties = new Property[]
        {
            ContentServerProperties.ItemTypeProperty,
            ContentServerProperties.ItemTypeTextProperty,
            ContentServerProperties.IdProperty,
            ContentServerProperties.TitleProperty,
            ContentServerProperties.CreatedProperty,
            ContentServerProperties.CreatedByProperty,
            ContentServerProperties.DescriptionProperty
        };
        internal static Property[] RmProperties = new Property[]
        {
            ContentServerProperties.RmName,
            ContentServerProperties.RmFileNumber,
            ContentServerProperties.RmRsi,
            ContentServerProperties.RmStatus,
            ContentServerProperties.RmStatusDate,
            ContentServerProperties.RmEssential,
            ContentServerProperties.RmOfficial
        };

    }
}
