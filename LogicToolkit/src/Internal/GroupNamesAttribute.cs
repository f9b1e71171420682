/*
 * Field attribute storing a list of group names; ActionNode marks its component field with
 * "Evaluators".
 */
using System;

namespace Internal
{
    [AttributeUsage(AttributeTargets.Field)]
    [LogicToolkit.IgnoreGenerator]
    class GroupNamesAttribute : Attribute
    {
        public readonly string[] GroupNames;

        public GroupNamesAttribute(params string[] groupNames)
        {
            GroupNames = groupNames;
        }
    }
}
