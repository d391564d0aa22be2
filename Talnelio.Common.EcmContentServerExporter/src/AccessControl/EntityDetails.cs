/*
 * Holds access-control data in plain containers. EntityDetails carries one entity's parent, own
 * and child ids, the child name, a numeric type and contact fields. EntityDetailsPermissions pairs
 * a SecurityEntity with the permission strings gathered for it. Neither type checks or changes
 * what it is given.
 */
using System.ComponentModel;
using System.Collections.Generic;
using Talnelio.Common.EcmExporter;

namespace Talnelio.Common.EcmContentServerExporter.AccessControl
{
    /// <summary>
    /// Entity Details from the csv file
    /// </summary>
    [Description("Entity Details from csv file")]
    internal class EntityDetails
    {
        #region Fields

        /// <summary>
        /// These are public, writable fields, and the constructor is the only code in this file
        /// that sets them.
        /// </summary>
        public string ParentId;
        public string Id;
        public string ChildId;
        public string ChildName;
        public int Type;
        public string Email;
        public string FirstName;
        public string LastName;

        #endregion

        #region Constructors

        internal EntityDetails(string parentId, string id, string childId, string childName,
            int type, string email, string firstName, string lastName)
        {
            // Each argument is stored exactly as passed, so null or empty strings and any int
            // value for Type are kept without checks.
            ParentId = parentId;
            Id = id;
            ChildId = childId;
            ChildName = childName;
            Type = type;
            Email = email;
            FirstName = firstName;
            LastName = lastName;
        }

        #endregion
    }

    /// <summary>
    /// Entity Details with permissions
    /// </summary>
    [Description("Entity Details with permissions")]
    internal class EntityDetailsPermissions
    {
        #region Properties

        internal SecurityEntity SecurityEntity { get; set; }

        internal List<string> Permissions { get; set; }

        #endregion

        #region Constructors

        internal EntityDetailsPermissions()
        {
            // The list starts empty so callers can add permissions right away. SecurityEntity has
            // no initializer and stays null until it is assigned.
            Permissions=new List<string>();
        }

        #endregion
    }
}
