/*
 * Dictionaries that Unity can serialize, made by mirroring their entries into an array of
 * key/value pairs. Before serialization the entries are copied into _Items, and after
 * deserialization the dictionary is rebuilt from that array. SerializableDictionary and
 * SerializableLookup work the same way and differ only in their pair class. IdFieldDrawer draws
 * only the child whose name ConstantContainer<int>.GetValueKey gives.
 */
using System;
using System.Collections.Generic;
using LogicToolkit.Editors;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;

namespace Metadata
{
    [Serializable]
    internal class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, ISerializationCallbackReceiver
    {
        [Serializable]
        private class SerializedPair
        {
            public TKey Key;
            public TValue Value;
        }

        [SerializeField]
        private SerializedPair[] _Items;

        void ISerializationCallbackReceiver.OnAfterDeserialize()
        {
            // Clear runs first so that entries missing from the serialized data do not survive;
            // Add throws on a duplicate key, so the array must hold distinct keys.
            Clear();
            foreach (SerializedPair item in _Items)
            {
                Add(item.Key, item.Value);
            }
        }

        void ISerializationCallbackReceiver.OnBeforeSerialize()
        {
            // The array order follows the dictionary's enumeration order, with idx filling slots 0
            // to Count-1.
            _Items = new SerializedPair[Count];
            var idx = 0;
            foreach (KeyValuePair<TKey, TValue> kvp in this)
            {
                _Items[idx] = new SerializedPair
                              {
                                  Key = kvp.Key,
                                  Value = kvp.Value
                              };
                idx++;
            }
        }
    }

    [Serializable]
    internal class SerializableLookup<TKey, TValue> : Dictionary<TKey, TValue>, ISerializationCallbackReceiver
    {
        [Serializable]
        private class SerializedLookupPair
        {
            public TKey Key;
            public TValue Value;
        }

        [SerializeField]
        private SerializedLookupPair[] _Items;

        void ISerializationCallbackReceiver.OnAfterDeserialize()
        {
            Clear();
            foreach (SerializedLookupPair item in _Items)
            {
                Add(item.Key, item.Value);
            }
        }

        void ISerializationCallbackReceiver.OnBeforeSerialize()
        {
            _Items = new SerializedLookupPair[Count];
            var idx = 0;
            foreach (KeyValuePair<TKey, TValue> kvp in this)
            {
                _Items[idx] = new SerializedLookupPair
                              {
                                  Key = kvp.Key,
                                  Value = kvp.Value
                              };
                idx++;
            }
        }
    }
    
    internal class IdFieldDrawer : PropertyDrawer
    {
        public override VisualElement CreatePropertyGUI(SerializedProperty property)
        {
            SerializedProperty prop = property.FindPropertyRelative(LogicToolkit.ConstantContainer<int>.GetValueKey());
            // preferredLabel carries the outer field's label onto the inner child.
            return PropertyFieldUtility.CreatePropertyField(prop, false, preferredLabel);
        }
    }
}
