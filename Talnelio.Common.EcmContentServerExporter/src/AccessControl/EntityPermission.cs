/*
 * Holds one permission record as three strings: a data id, a right id and the permissions value.
 * The constructor stores them as given, without parsing or checks.
 */
using System.ComponentModel;

namespace Talnelio.Common.EcmContentServerExporter.AccessControl
{
    /// <summary>
    /// Entity Permissions from the csv file
    /// </summary>
    [Description("Entity Permissions from csv file")]
    internal class EntityPermission
    {
        #region Fields

        internal string DataId;
        internal string RightId;
        /// <summary>
        /// The permissions are kept as a single unparsed string, and nothing here splits them into
        /// separate rights.
        /// </summary>
        internal string Permissions;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        internal EntityPermission(string dataId, string rightId, string permissions)
        {
            DataId = dataId;
            RightId = rightId;
            Permissions = permissions;
        }

        #endregion
    }
}
