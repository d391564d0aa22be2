/*
 * Defines numeric code tables for attribute data types and attribute types.
 * ContentServerAttributeDataType takes four of its values straight from ATTR_TYPES, so a value of
 * either enum converts to the same integer.
 */
namespace Talnelio.Common.EcmContentServerExporter
{
    internal enum ATTR_DATATYPE
    {
        ATTR_DATATYPE_BOOL = 3,
        ATTR_DATATYPE_DATE = 5,
        ATTR_DATATYPE_INT = 3,
        ATTR_DATATYPE_LONGTEXT = 2,
        ATTR_DATATYPE_TEXT = 1
    }

    internal enum ATTR_TYPES
    {
        ATTR_TYPE_BOOL = 5,
        ATTR_TYPE_DATE = -7,
        ATTR_TYPE_DATEPOPUP = 13,
        ATTR_TYPE_INT = 2,
        ATTR_TYPE_INTPOPUP = 12,
        ATTR_TYPE_REAL = -4,
        ATTR_TYPE_REALPOPUP = 20,
        ATTR_TYPE_SET = -18,
        ATTR_TYPE_STRFIELD = -1,
        ATTR_TYPE_STRMULTI = 11,
        ATTR_TYPE_STRPOPUP = 10,
        ATTR_TYPE_USER = 14,
        ATTR_TYPE_TABLE_KEY_LOOKUP = 10013
    }

    /// <summary>
    /// The attribute "type" codes that GetAttributeProperty maps by name, taken from ATTR_TYPES.
    /// </summary>
    internal enum ContentServerAttributeDataType
    {
        /// <summary>
        /// Casting these members to int gives Text -1, Boolean 5, Date -7 and Category 2, the same
        /// numbers as STRFIELD, BOOL, DATE and INT in ATTR_TYPES.
        /// </summary>
        Text = ATTR_TYPES.ATTR_TYPE_STRFIELD,
        Boolean = ATTR_TYPES.ATTR_TYPE_BOOL,
        Date = ATTR_TYPES.ATTR_TYPE_DATE,
        Category = ATTR_TYPES.ATTR_TYPE_INT
    }
}
