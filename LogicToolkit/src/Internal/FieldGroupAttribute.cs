/*
 * Class attribute that only stores a group name, a field name, a create-menu flag and sub-field
 * names for code that reads it.
 */
using System;

namespace Internal
{
    [AttributeUsage(AttributeTargets.Class)]
    [LogicToolkit.IgnoreGenerator]
    class FieldGroupAttribute : Attribute
    {
        public readonly string GroupName;
        public readonly string FieldName;
        public readonly bool ShowCreateMenu;
        public readonly string[] SubFieldNames;

        /// <summary>
        /// Sub-field names can only follow an explicit showCreateMenu value, since the params array
        /// comes last.
        /// </summary>
        public FieldGroupAttribute(string groupName, string fieldName, bool showCreateMenu = true, params string[] subFieldNames)
        {
            GroupName = groupName;
            FieldName = fieldName;
            ShowCreateMenu = showCreateMenu;
            SubFieldNames = subFieldNames;
        }
    }
}
