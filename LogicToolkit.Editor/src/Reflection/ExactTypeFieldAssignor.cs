/*
 * Finds fields whose declared type equals TargetType exactly and never assigns anything. Every
 * other type counts as NotAssignable, no type counts as assignable, and TryAssignProperty always
 * returns false.
 */
using System;
using System.Reflection;
using LogicToolkit.Editors;
using UnityEditor;

namespace Reflection
{
    internal class ExactTypeFieldAssignor :
        FieldAssignor
    {
        public Type TargetType;

        internal override Boolean IsAssigned() => false;

        private protected override FieldAssignor.FoundType MatchField(Type type, FieldInfo fieldInfo)
        {
            // Derived types do not match.
            if (type == TargetType)
            {
                return FoundType.Found;
            }

            return FoundType.NotAssignable;
        }

        private protected override Boolean IsAssignableType(Type type) => false;

        private protected override Boolean TryAssignProperty(Type type, SerializedProperty property, Boolean isApplyModifiedProperties) => false;
    }
}
