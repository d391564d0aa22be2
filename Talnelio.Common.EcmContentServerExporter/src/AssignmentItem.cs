/*
 * Carries one assignment item's id, name and content server subtype as plain public fields.
 */
using System;
using System.ComponentModel;

namespace Talnelio.Common.EcmContentServerExporter
{
    [Description("Assignment Items Details")]
    class AssignmentItem
    {
        public string Id;
        public string Name;
        public ContentServerSubType Type;         //Content server SubTypes
    

        /// <summary>
        /// Internal, so only this assembly creates items; values are stored unchecked, nulls
        /// included.
        /// </summary>
        internal AssignmentItem(string id, string name, ContentServerSubType type)
        {
            Id = id;
            Name = name;
            Type = type;            
        }
    }
}
