/*
 * Base for editor helpers that locate a nested serialized field a value can be written into, then
 * write it. FindAssignableField searches a type's cached fields and base types for one that
 * MatchField accepts, recursing into fields of a different type. Assign follows that chain of
 * fields down the SerializedProperty tree, entering element 0 of array fields and growing empty
 * arrays to one element, until no further field is found or TryResolveSerializedType takes over,
 * then calls TryAssignProperty. After one successful assignment, later Assign calls return true at
 * once.
 */
using System;
using System.Reflection;
using LogicToolkit;
using UnityEditor;

namespace LogicToolkit.Editors
{
    public abstract class FieldAssignor
    {
        internal enum FoundType
        {
            Found = 0,
            NotAssignable = 1,
            DifferentType = 2,
        }

        /// <summary>
        /// Latches after a successful TryAssignProperty or a MarkAssigned call.
        /// </summary>
        bool assigned = false;

        internal abstract bool IsAssigned();

        private protected abstract bool TryAssignProperty(Type type, SerializedProperty property, bool apply);

        private protected abstract bool IsAssignableType(Type type);

        private protected abstract FoundType MatchField(Type type, FieldInfo field);

        private protected virtual bool TryResolveSerializedType(ref Type type, ref SerializedProperty property)
        {
            return false;
        }

        internal bool HasAssignableField(Type type, Func<FieldInfo, bool> filter = null)
        {
            // MatchField is first asked about the type itself, with a null field, before its
            // members are searched.
            if (MatchField(type, null) == FoundType.Found)
                return true;
            return FindAssignableField(type, filter) != null;
        }

        internal void MarkAssigned()
        {
            assigned = true;
        }

        internal bool Assign(Type type, SerializedProperty property, bool apply, Func<FieldInfo, bool> filter = null)
        {
            if (assigned)
                return true;

            if (!TryResolveSerializedType(ref type, ref property))
            {
                bool arrayResized = false;
                var field = FindAssignableField(type, filter);
                while (field != null)
                {
                    // Each pass descends one field: for a type with field b whose type holds list
                    // c, property becomes b, then b.c, then element 0 of c, while type follows the
                    // field and element types.
                    property = property.FindPropertyRelative(field.Name);
                    type = field.FieldType;
                    if (property.isArray)
                    {
                        // An empty array has no element to descend into, so it gets one; the
                        // resize is applied to the serialized object only when apply is set.
                        if (property.arraySize == 0)
                        {
                            property.arraySize = 1;
                            arrayResized = true;
                        }
                        property = property.GetArrayElementAtIndex(0);
                        type = TypeUtility.GetArrayOrListElementType(type);
                    }

                    if (TryResolveSerializedType(ref type, ref property))
                        break;

                    field = FindAssignableField(type, filter);
                }

                if (apply && arrayResized)
                    property.serializedObject.ApplyModifiedProperties();
            }

            // A failed TryAssignProperty leaves assigned false, so a later call searches and tries
            // again.
            assigned = TryAssignProperty(type, property, apply);
            return assigned;
        }

        internal FieldInfo FindAssignableField(Type type, Func<FieldInfo, bool> filter = null)
        {
            Type current = type;
            do
            {
                var fields = Internal.FieldCache.For(current).Fields;
                for (int i = 0; i < fields.Count; i++)
                {
                    FieldInfo field = fields[i];
                    if (filter != null && !filter(field))
                        continue;

                    Type fieldType = field.FieldType;
                    // Collection fields are judged by their element type.
                    if (Core.SerializableTypes.IsSupportedCollection(fieldType))
                        fieldType = TypeUtility.GetArrayOrListElementType(fieldType);

                    // Fields whose type IsAssignableType accepts are skipped by this search.
                    if (IsAssignableType(fieldType))
                        continue;

                    FoundType found = MatchField(fieldType, field);
                    if (found == FoundType.Found)
                        return field;
                    // A field of a different type still counts when something assignable lies
                    // deeper inside it.
                    if (found == FoundType.DifferentType && FindAssignableField(fieldType, filter) != null)
                        return field;
                }

                // Value types stop after their own fields; reference types climb base types while
                // FieldCache.ShouldCache allows.
                if (current.IsValueType)
                    break;
                current = current.BaseType;
            }
            while (Internal.FieldCache.ShouldCache(current));

            return null;
        }
    }
}
