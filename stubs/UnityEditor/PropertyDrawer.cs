// Stand-in for Unity's UnityEditor.PropertyDrawer: draws one serialized field in the inspector.
// Drawers are found by [CustomPropertyDrawer] for the field's PropertyAttribute first, then for the
// field's type (the managed reference's own type first, for [SerializeReference] fields); with
// useForChildren they also serve derived types.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEditor.StandIn;
using UnityEngine;
using UnityEngine.UIElements;

namespace UnityEditor
{
    public abstract class GUIDrawer
    {
    }

    public abstract class PropertyDrawer : GUIDrawer
    {
        internal PropertyAttribute m_Attribute;
        internal FieldInfo m_FieldInfo;
        internal string m_PreferredLabel;

        public PropertyAttribute attribute => m_Attribute;

        public FieldInfo fieldInfo => m_FieldInfo;

        public string preferredLabel => m_PreferredLabel;

        public virtual VisualElement CreatePropertyGUI(SerializedProperty property) => null;

        /// <summary>
        /// Draws nothing in this stub. Unity's default OnGUI shows the label followed by "(No GUI
        /// Implemented)".
        /// </summary>
        public virtual void OnGUI(Rect position, SerializedProperty property, GUIContent label) { }

        public virtual float GetPropertyHeight(SerializedProperty property, GUIContent label) => EditorGUIUtility.singleLineHeight;

        public virtual bool CanCacheInspectorGUI(SerializedProperty property) => true;
    }

    /// <summary>Finds and creates the PropertyDrawer for a property.</summary>
    internal static class PropertyDrawers
    {
        static List<(Type drawn, Type drawer, bool children)> s_Drawers;

        public static void Reset() => s_Drawers = null;

        static List<(Type drawn, Type drawer, bool children)> Drawers
        {
            get
            {
                if (s_Drawers == null)
                {
                    s_Drawers = new List<(Type, Type, bool)>();
                    foreach (var type in EditorAssemblies.Types.Where(t => typeof(GUIDrawer).IsAssignableFrom(t) && !t.IsAbstract))
                        foreach (var attribute in type.GetCustomAttributes(typeof(CustomPropertyDrawer), false).Cast<CustomPropertyDrawer>())
                            if (attribute.m_Type != null)
                                s_Drawers.Add((attribute.m_Type, type, attribute.m_UseForChildren));
                }
                return s_Drawers;
            }
        }

        public static Type FindDrawerType(Type drawnType)
        {
            if (drawnType == null) return null;
            for (var t = drawnType; t != null; t = t.BaseType)
            {
                foreach (var entry in Drawers)
                    if (Matches(entry.drawn, t) && (t == drawnType || entry.children))
                        return entry.drawer;
            }
            foreach (var entry in Drawers)
                if (entry.drawn.IsInterface && entry.children && entry.drawn.IsAssignableFrom(drawnType))
                    return entry.drawer;
            return null;
        }

        static bool Matches(Type declared, Type t) =>
            declared == t || (declared.IsGenericTypeDefinition && t.IsGenericType && t.GetGenericTypeDefinition() == declared);

        /// <summary>The drawer for this property, or null to use the default field.</summary>
        public static PropertyDrawer Create(SerializedProperty property, string label)
        {
            if (property == null) return null;
            var node = property.Node;
            if (node == null) return null;
            // Attributes and drawers apply to the elements of an array, not to the array itself.
            if (node.IsArray) return null;
            var field = node.Field ?? FieldOfElement(node);
            if (field != null)
            {
                foreach (var attribute in field.GetCustomAttributes<PropertyAttribute>(true))
                {
                    var drawerType = FindDrawerType(attribute.GetType());
                    if (drawerType != null && typeof(PropertyDrawer).IsAssignableFrom(drawerType))
                        return Make(drawerType, attribute, field, label);
                }
            }
            if (node.IsReference)
            {
                var value = node.GetValue();
                var byValue = value != null ? FindDrawerType(value.GetType()) : null;
                if (byValue != null && typeof(PropertyDrawer).IsAssignableFrom(byValue)) return Make(byValue, null, field, label);
            }
            var byType = FindDrawerType(node.DeclaredType);
            if (byType != null && typeof(PropertyDrawer).IsAssignableFrom(byType)) return Make(byType, null, field, label);
            return null;
        }

        static FieldInfo FieldOfElement(PropertyNode node)
        {
            if (node.Kind != NodeKind.Element) return null;
            return node.Parent?.Parent?.Field;
        }

        static PropertyDrawer Make(Type drawerType, PropertyAttribute attribute, FieldInfo field, string label)
        {
            var drawer = (PropertyDrawer)Activator.CreateInstance(drawerType, true);
            drawer.m_Attribute = attribute;
            drawer.m_FieldInfo = field;
            drawer.m_PreferredLabel = label;
            return drawer;
        }
    }
}
