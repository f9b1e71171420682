/*
 * Reads the FieldGroupAttribute of a type, resolves the field it names, and classifies that field
 * as a single NodeComponentData or a List<NodeComponentData>, caching one result per type.
 * ToGroupedPath then rewrites menu paths into the group: it strips a leading name listed by
 * GroupNamesAttribute on that field and prefixes the attribute's GroupName.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using JetBrains.Annotations;
using LogicToolkit.Editors;
using LogicToolkit.UnityEditorBridge;

namespace PropertyDrawers
{
    sealed partial class FieldGroupInfo
    {
        public readonly bool IsCollection;
        public readonly FieldInfo Field;
        readonly string[] m_GroupNames;
        readonly Internal.FieldGroupAttribute group;

        public Internal.FieldGroupAttribute Group => group;

        FieldGroupInfo([NotNull] Type type)
        {
            const BindingFlags flags =
                BindingFlags.Default | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

            // Field stays set only for a serialized field assignable to NodeComponentData or of
            // the exact type List<NodeComponentData>, and only the list sets IsCollection. A
            // missing attribute, an empty FieldName, a missing field, an unserialized field or any
            // other type leaves Field null.
            group = Core.AttributeCache.GetAttribute<Internal.FieldGroupAttribute>(type);
            if (group == null || string.IsNullOrEmpty(group.FieldName))
            {
                IsCollection = false;
                Field = null;
            }
            else
            {
                Field = type.GetField(group.FieldName, flags);
                if (Field == null)
                {
                    // the declared field does not exist
                    IsCollection = false;
                    return;
                }

                if (!Core.SerializableTypes.IsSerializedField(Field))
                {
                    IsCollection = false;
                    Field = null;
                    return;
                }

                var setupIfNeededAttr = Core.AttributeCache.GetAttribute<Internal.GroupNamesAttribute>(Field);
                // Group names are read before the type checks, so they are kept even when the
                // field turns out unsupported; IsValid then reports false.
                m_GroupNames = setupIfNeededAttr?.GroupNames;
                if (typeof(Internal.NodeComponentData).IsAssignableFrom(Field.FieldType))
                {
                    IsCollection = false;
                    return;
                }

                // Only this exact list type counts; a derived or differently typed collection is
                // rejected.
                if (Field.FieldType != typeof(List<Internal.NodeComponentData>))
                {
                    // the field type is neither supported
                    IsCollection = false;
                    Field = null;
                    return;
                }

                IsCollection = true;
            }
        }

        public bool IsValid()
        {
            return group != null && Field != null;
        }

        /// <summary>
        /// Requires a non-null Group, since GroupName is read unconditionally, and only the first
        /// matching group name is stripped. Example, writing the separator as /: with group names
        /// ["A"] and GroupName "G", "A/Foo" becomes "Foo" and then MenuPathUtility.Combine("G",
        /// "Foo"), while "G/Bar" is returned unchanged.
        /// </summary>
        public string ToGroupedPath([NotNull] string path)
        {
            if (m_GroupNames != null)
            {
                foreach (var groupName in m_GroupNames)
                {
                    if (string.IsNullOrEmpty(groupName))
                    {
                        continue;
                    }

                    if (path.StartsWith(groupName + MenuPathUtility.SeparatorChar, StringComparison.Ordinal))
                    {
                        path = path.Substring(groupName.Length + 1);
                        break;
                    }
                }
            }

            var groupFieldName = group.GroupName;
            if (!string.IsNullOrEmpty(groupFieldName) &&
                !path.StartsWith(groupFieldName + MenuPathUtility.SeparatorChar, StringComparison.Ordinal))
            {
                path = MenuPathUtility.Combine(groupFieldName, path);
            }

            return path;
        }

        public static FieldGroupInfo GetFor(Type type)
        {
            // Entries are never removed, so every later call for a type returns the same instance.
            if (!s_InputFieldGroupInfoCache.TryGetValue(type, out var info))
            {
                info = new FieldGroupInfo(type);
                s_InputFieldGroupInfoCache.Add(type, info);
            }

            return info;
        }

        static Dictionary<Type, FieldGroupInfo> s_InputFieldGroupInfoCache =
            new Dictionary<Type, FieldGroupInfo>();
    }
}
