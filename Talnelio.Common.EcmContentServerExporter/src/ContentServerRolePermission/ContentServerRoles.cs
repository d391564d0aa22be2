/*
 * Builds seven roles, each from an array of permission objects read from ContentServerPermissions
 * at the moment InitializeRoles runs. Every role, including the one for no access, also carries
 * PermissionNone alongside its other permissions. Most roles extend the one before them, but the
 * publisher role is not a superset of the contributor role. The fields and AllRoles stay null
 * until InitializeRoles is called, and that call must come after
 * ContentServerPermissions.InitializePermissions.
 */
using Talnelio.Common.EcmExporter;

namespace Talnelio.Common.EcmContentServerExporter.ContentServerRolePermission
{
    /// <summary>
    /// Static holder whose roles are shared by every caller in the process and are assigned only by
    /// InitializeRoles.
    /// </summary>
    internal static class ContentServerRoles
    {
        // Grants no permissions.
        internal static Role NoneRole;

        // Enables see permissions.
        internal static Role ViewerRole;

        // Enables see, see contents permissions.
        internal static Role ReaderRole;

        // Enables see, see contents, modify, edit attributes and add items permissions.
        internal static Role ContributorRole;

        // Enables see, see contents, modify, delete and delete versions permissions.
        internal static Role PublisherRole;

        // Enables see, see contents, modify, edit attributes, add items, delete, delete versions, reserve and add major version permissions.
        internal static Role WebDesignerRole;

        // Enables see, see contents, modify, edit attributes, add items, delete, delete versions, reserve, add major version and edit permissions.
        internal static Role AdministratorRole;

        /// <summary>
        /// Lists the seven roles in declaration order, from the none role to the administrator
        /// role; null before initialization.
        /// </summary>
        internal static Role[] AllRoles;

        /// <summary>
        /// The arrays capture whichever permission objects exist when this runs. If
        /// InitializePermissions is run again afterwards, these roles still point at the older
        /// instances, and if it never ran every entry is null.
        /// </summary>
        internal static void InitializeRoles()
        {
            // Holds a single entry, PermissionNone, so even the no-access role carries one
            // permission object.
            NoneRole = new Role("none", "None", "None",
                new[] { ContentServerPermissions.PermissionNone });

            ViewerRole = new Role("viewer", "Viewer", "Viewer",
                new[] { ContentServerPermissions.PermissionNone, 
                        ContentServerPermissions.PermissionSee });

            ReaderRole = new Role("reader", "Reader", "Reader",
                new[] { ContentServerPermissions.PermissionNone, 
                        ContentServerPermissions.PermissionSee, 
                        ContentServerPermissions.PermissionSeeContents });

            ContributorRole = new Role("contributor","Contributor", "Contributor",
                new[] { ContentServerPermissions.PermissionNone, 
                        ContentServerPermissions.PermissionSee, 
                        ContentServerPermissions.PermissionSeeContents, 
                        ContentServerPermissions.PermissionModify, 
                        ContentServerPermissions.PermissionEditAttributes, 
                        ContentServerPermissions.PermissionAddItems });

            // Unlike the contributor role, this one lacks edit attributes and add items, but it
            // adds delete and delete versions, so the roles do not form a strict ladder.
            PublisherRole = new Role("publisher","Publisher", "Publisher",
                new[] { ContentServerPermissions.PermissionNone, 
                        ContentServerPermissions.PermissionSee, 
                        ContentServerPermissions.PermissionSeeContents,
                        ContentServerPermissions.PermissionModify,
                        ContentServerPermissions.PermissionDelete, 
                        ContentServerPermissions.PermissionDeleteVersions });

            // Holds ten entries: every permission except edit permissions.
            WebDesignerRole = new Role("webdesigner", "Web Designer", "Web Designer",
                new[] { ContentServerPermissions.PermissionNone, 
                        ContentServerPermissions.PermissionSee, 
                        ContentServerPermissions.PermissionSeeContents, 
                        ContentServerPermissions.PermissionModify, 
                        ContentServerPermissions.PermissionEditAttributes, 
                        ContentServerPermissions.PermissionAddItems, 
                        ContentServerPermissions.PermissionDeleteVersions, 
                        ContentServerPermissions.PermissionDelete, 
                        ContentServerPermissions.PermissionReserve,
                        ContentServerPermissions.PermissionAddMajorVersion });

            // Holds all eleven permissions in the same order as
            // ContentServerPermissions.AllPermissions.
            AdministratorRole = new Role("administrator", "Administrator", "Administrator",
                new[] { ContentServerPermissions.PermissionNone, 
                        ContentServerPermissions.PermissionSee, 
                        ContentServerPermissions.PermissionSeeContents, 
                        ContentServerPermissions.PermissionModify, 
                        ContentServerPermissions.PermissionEditAttributes,
                        ContentServerPermissions.PermissionAddItems, 
                        ContentServerPermissions.PermissionDeleteVersions, 
                        ContentServerPermissions.PermissionDelete, 
                        ContentServerPermissions.PermissionReserve, 
                        ContentServerPermissions.PermissionEditPermissions, 
                        ContentServerPermissions.PermissionAddMajorVersion });

            // The order follows the declarations above; it is not a strict ranking by privilege
            // because of the publisher role.
            AllRoles = new[]
            {
                NoneRole
                , ViewerRole
                , ReaderRole
                , ContributorRole
                , PublisherRole
                , WebDesignerRole
                , AdministratorRole
            };
        }
    }
}
