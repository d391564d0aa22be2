/*
 * Holds the fixed set of permission objects as static fields, each built from three strings and a
 * hexadecimal number. Every field, and the AllPermissions array, stays null until
 * InitializePermissions runs. ContentServerRoles reads these fields when it builds its roles, so
 * InitializePermissions must be called before InitializeRoles; otherwise each role array would be
 * filled from null fields.
 */
using Talnelio.Common.EcmExporter;

namespace Talnelio.Common.EcmContentServerExporter.ContentServerRolePermission
{
    /// <summary>
    /// Static holder with no instance state: the permissions are shared by every caller in the
    /// process and are set only by InitializePermissions.
    /// </summary>
    internal static class ContentServerPermissions
    {
        // No permissions.
        internal static Permission PermissionNone;
        
        // Enables see permission.
        internal static Permission PermissionSee;
        
        // Enables see contents permission.
        internal static Permission PermissionSeeContents;
        
        // Enables modify permission.
        internal static Permission PermissionModify;
        
        // Enables edit attributes permission.
        internal static Permission PermissionEditAttributes;

        // Enables add items permission.
        internal static Permission PermissionAddItems;
        
        // Enables delete versions permission.
        internal static Permission PermissionDeleteVersions;
        
        // Enables delete permission.
        internal static Permission PermissionDelete;
        
        // Enables reserve permission.
        internal static Permission PermissionReserve;
        
        // Enables edit permissions permission.
        internal static Permission PermissionEditPermissions;
        
        // Enables add major version permission.
        internal static Permission PermissionAddMajorVersion;
        
        /// <summary>
        /// Holds eleven entries in the order the fields are declared, which differs from the order
        /// in which InitializePermissions constructs them; it is null before initialization.
        /// </summary>
        internal static Permission[] AllPermissions;

        /// <summary>
        /// Each call replaces every field with a new Permission instance, so any role built by an
        /// earlier call keeps references to the previous objects rather than to these.
        /// </summary>
        internal static void InitializePermissions()
        {
            PermissionNone = new Permission("none", "None", "No permissions", 0x00000080);
            PermissionSee = new Permission("see", "See", "See items", 0x00000002);
            PermissionSeeContents = new Permission("seeContent", "See Content", "See content", 0x00009001);
            PermissionModify = new Permission("modify", "Modify", "Modify items", 0x00010000);
            PermissionEditAttributes = new Permission("editAtts", "Edit Attributes", "Edit attributes", 0x00020000);
            // Delete versions is built before add items here while the fields declare them the
            // other way round; this is harmless because nothing reads the fields until the method
            // ends.
            PermissionDeleteVersions = new Permission("deleteVers", "Delete Versions", "Delete versions", 0x00004000);
            PermissionAddItems = new Permission("addItems", "Add Items", "Add Items", 0x00000004);
            PermissionDelete = new Permission("delete", "Delete", "Delete items", 0x00000008);
            PermissionReserve = new Permission("reserve", "Reserve", "Reserve", 0x00002000);
            PermissionEditPermissions = new Permission("editPerms", "Edit Permissions", "Edit permissions", 0x00000010);
            PermissionAddMajorVersion = new Permission("addMajorVersion", "Add Major Version", "Add Major Version", 0x00000100);

            // Built only after every assignment above, so it captures the new non-null references;
            // building it earlier would store nulls or stale objects.
            AllPermissions = new[]
            {
                PermissionNone,
                PermissionSee,
                PermissionSeeContents,
                PermissionModify,
                PermissionEditAttributes,
                PermissionAddItems,
                PermissionDeleteVersions,
                PermissionDelete,
                PermissionReserve,
                PermissionEditPermissions,
                PermissionAddMajorVersion
            };
        }
    }
}
