
/*
 * Declares two implicitly numbered choices: ExportAsLink (0, the default) and NeverExport (1).
 */
namespace Talnelio.Common.EcmContentServerExporter.CustomOptionsWizard
{
    public enum ContentServerDuplicateContainersExportOption
    {
        ExportAsLink,
        NeverExport
    }
}
