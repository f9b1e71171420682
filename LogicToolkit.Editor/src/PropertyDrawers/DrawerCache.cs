/*
 * Stores DrawerLists per serialized property, keyed by a hash built from the target object, the
 * property path and, for object references, the referenced object. ConstantDrawerFactory reads and
 * writes it through GetCached and SetCached.
 */
using System.Collections.Generic;
using LogicToolkit.UnityEditorBridge.Extensions;
using UnityEditor;

namespace PropertyDrawers
{
    internal class DrawerCache
    {
        private Dictionary<int, DrawerList> _DrawerLists = new Dictionary<int, DrawerList>();

        /// <summary>
        /// Returns null on a miss, which ConstantDrawerFactory treats as a signal to build the
        /// list.
        /// </summary>
        internal DrawerList GetCached(SerializedProperty property)
        {
            int key = GetKey(property);
            if (_DrawerLists.TryGetValue(key, out DrawerList drawerList))
            {
                return drawerList;
            }
            return null;
        }

        internal void SetCached(SerializedProperty property, DrawerList drawerList)
        {
            int key = GetKey(property);
            _DrawerLists[key] = drawerList;
        }

        /// <summary>
        /// XORs the target's instance ID with a path hash that ignores array indices, so all
        /// elements of one array share an entry. Example: ID 10 ^ hash 6 gives 12; an object
        /// reference with instance ID 3 then gives 12 ^ 3 = 15, so a different referenced object
        /// gives a different key.
        /// </summary>
        private static int GetKey(SerializedProperty property)
        {
            // Every property whose serialized object has no target maps to key 0.
            if (property.serializedObject.targetObject == null)
            {
                return 0;
            }

            int key = property.serializedObject.targetObject.GetInstanceID() ^ SerializedPropertyExtensions.GetHashCodeForPropertyPathWithoutArrayIndex(property);
            if (property.propertyType == SerializedPropertyType.ObjectReference)
            {
                key ^= property.objectReferenceInstanceIDValue;
            }
            return key;
        }

        public void Clear()
        {
            _DrawerLists.Clear();
        }
    }
}
