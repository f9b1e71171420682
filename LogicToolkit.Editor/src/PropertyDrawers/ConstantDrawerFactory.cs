/*
 * Resolves and caches the drawers for a constant field and builds its editor element. Attributes
 * are read from the outer property's field, ordered by Order, and turned into a DrawerList whose
 * first drawer builds the element; without a drawer, a default PropertyField is made. Lists are
 * cached per value property in a swappable DrawerCache, so repeated calls for the same property
 * reuse the drawer instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Controls;
using LogicToolkit;
using LogicToolkit.Editors;
using LogicToolkit.UnityEditorBridge;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine.UIElements;

namespace PropertyDrawers
{
    internal static class ConstantDrawerFactory
    {
        /// <summary>
        /// Shared list with no drawers, returned and cached for every property that has none.
        /// </summary>
        private static DrawerList s_EmptyList = new DrawerList();
        /// <summary>
        /// Scratch list filled on each cache miss; it is kept only when drawers were added,
        /// otherwise it stays empty and is reused.
        /// </summary>
        private static DrawerList s_NextList = new DrawerList();
        private static DrawerCache s_DefaultCache = new DrawerCache();
        private static DrawerCache s_Cache = null;

        internal static DrawerCache GetCache()
        {
            // A cache set through SetCache takes precedence; passing null to SetCache falls back
            // to the default cache.
            return s_Cache ?? s_DefaultCache;
        }

        internal static void SetCache(DrawerCache cache)
        {
            s_Cache = cache;
        }

        /// <summary>
        /// Returns inherited ConstantPropertyAttributes sorted by Order, or null when there is no
        /// field or no attribute; OrderBy is stable, so equal Orders keep the order returned by
        /// reflection.
        /// </summary>
        private static List<ConstantPropertyAttribute> GetConstantAttributes(FieldInfo fieldInfo)
        {
            if (fieldInfo == null)
            {
                return null;
            }

            object[] attributes = fieldInfo.GetCustomAttributes(typeof(ConstantPropertyAttribute), true);
            if (attributes == null || attributes.Length == 0)
            {
                return null;
            }

            return attributes
                .Select(attribute => attribute as ConstantPropertyAttribute)
                .OrderBy(attribute => attribute.Order)
                .ToList();
        }

        /// <summary>
        /// Drawers come from the outer property's attributes but are keyed by the value property,
        /// and each drawer receives both field infos.
        /// </summary>
        public static DrawerList GetDrawerList(SerializedProperty property, SerializedProperty valueProperty)
        {
            if (valueProperty == null)
            {
                return s_EmptyList;
            }

            DrawerList drawerList = GetCache().GetCached(valueProperty);
            if (drawerList != null)
            {
                return drawerList;
            }

            FieldInfo fieldInfo = ScriptAttributeUtilityBridge.GetFieldInfoFromProperty(property, out Type type);
            List<ConstantPropertyAttribute> attributes = GetConstantAttributes(fieldInfo);
            drawerList = s_NextList;
            if (attributes != null)
            {
                FieldInfo valueFieldInfo = ScriptAttributeUtilityBridge.GetFieldInfoFromProperty(valueProperty, out type);
                for (int i = 0; i < attributes.Count; i++)
                {
                    drawerList.AddDrawer(attributes[i], fieldInfo, valueFieldInfo);
                }
            }

            // No drawer type was found for any attribute, so s_NextList still has no list and can
            // be reused next time, while the shared empty list is cached.
            if (drawerList.HasNoDrawers)
            {
                GetCache().SetCached(valueProperty, s_EmptyList);
                drawerList = s_EmptyList;
            }
            else
            {
                GetCache().SetCached(valueProperty, drawerList);
                // The filled list now belongs to the cache, so a fresh scratch list replaces it.
                s_NextList = new DrawerList();
            }
            return drawerList;
        }

        /// <summary>
        /// Only the current drawer builds the element; later drawers in the list are not used here.
        /// </summary>
        public static VisualElement CreateDrawerElement(SerializedProperty property, SerializedProperty valueProperty, string label, string tooltip)
        {
            DrawerList drawerList = GetDrawerList(property, valueProperty);
            if (drawerList.HasDrawer)
            {
                return drawerList.CurrentDrawer.CreateElement(valueProperty, label, tooltip);
            }

            // Fallback draws the value property with its default drawer; the tooltip is attached
            // only when one is given.
            PropertyField propertyField = PropertyFieldUtility.CreatePropertyField(valueProperty, true, label);
            if (tooltip != null)
            {
                propertyField.AddManipulator(new TooltipSetter(tooltip));
            }
            return propertyField;
        }
    }
}
