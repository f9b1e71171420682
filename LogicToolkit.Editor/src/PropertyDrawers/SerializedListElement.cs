/*
 * Shows a serialized list of arguments as one child element per entry, matching the stored entries
 * to a set of expected argument dependencies by id. SetItems either rewrites the stored list from
 * the dependencies or keeps it and rebuilds only the UI. OnEnable then creates a controller for
 * each matched dependency, for each dependency with no stored entry, and for each stored entry
 * that no dependency claims. While the element is attached to a panel, a manipulator watches the
 * array property and rebuilds the children whenever it changes.
 */
using System.Collections.Generic;
using Controls;
using LogicToolkit;
using Metadata;
using Reflection;
using UnityEditor;
using UnityEngine.UIElements;

namespace PropertyDrawers
{
    internal abstract partial class SerializedListElement<K, E> : VisualElement where K : ArgumentBase<K>, new() where E : DataPortWithType
    {
        private PanelAttachManipulator _manipulator;
        private VisualElement _container;
        private SerializedList<K> _serializedArrayProperty;

        /// <summary>
        /// Child Add calls land in _container, which is why the constructor places the container
        /// itself through hierarchy.Add.
        /// </summary>
        public override VisualElement contentContainer => _container;

        protected abstract ArgumentElement<K, E> CreateController(int index, K item, Internal.ArgumentBase data);

        public SerializedListElement(SerializedProperty arrayProperty)
        {
            _serializedArrayProperty = new SerializedList<K>(arrayProperty);
            RegisterCallback<AttachToPanelEvent>(HandleAttachToPanel);
            RegisterCallback<DetachFromPanelEvent>(HandleDetachFromPanel);
            _container = new VisualElement();
            hierarchy.Add(_container);
        }

        private IEnumerable<Internal.ArgumentBase> _propertyDrawerDependencies;
        public void SetItems(IReadOnlyCollection<Internal.ArgumentBase> propertyDrawerDependencies, bool forceReload)
        {
            if (forceReload)
            {
                // Disconnect runs before Clear, while the old controllers can still be reached
                // through the container.
                for (int index = 0; index < _container.childCount; index++)
                {
                    var keyValuePropertyDrawer = _container[index] as ArgumentElement<K, E>;
                    var graphViewKey = keyValuePropertyDrawer.ValueElement as IDisconnectable;
                    if (graphViewKey is not null)
                    {
                        graphViewKey.Disconnect();
                    }
                }
                _container.Clear();
                // With forceReload, the stored entries are discarded and replaced by one new entry
                // per dependency, in dependency order, each carrying its id and value type.
                _serializedArrayProperty.Clear();
                _propertyDrawerDependencies = propertyDrawerDependencies;
                foreach (var propertyDrawerDependency in propertyDrawerDependencies)
                {
                    var item = _serializedArrayProperty.AddItem();
                    item.SetId(propertyDrawerDependency.Id);
                    item.SetTargetType(propertyDrawerDependency.ValueType);
                }
                _serializedArrayProperty.ApplyChanges();
                OnEnable();
            }
            else
            {
                _propertyDrawerDependencies = propertyDrawerDependencies;
                OnUnbind();
            }
        }

        void HandleAttachToPanel(AttachToPanelEvent evt)
        {
            // The previous manipulator is detached first, so a repeated attach never leaves two
            // watchers on the same property.
            if (_manipulator is not null)
            {
                _manipulator.ClearTarget();
                _manipulator = null;
            }
            _manipulator = new PanelAttachManipulator(_serializedArrayProperty.Property, HandleModifiedProperties);
            this.AddManipulator(_manipulator);
        }

        void HandleDetachFromPanel(DetachFromPanelEvent evt)
        {
            if (_manipulator is not null)
            {
                _manipulator.ClearTarget();
                _manipulator = null;
            }
        }

        void OnEnable()
        {
            // Maps each stored id to its index and item; ids in the list must be unique, since a
            // repeated id makes Dictionary.Add throw.
            var serializedDictionaryItems = new Dictionary<UniqueId, (int, K)>();
            for (int i = 0; i < _serializedArrayProperty.Count; i++)
            {
                var serializedKeyValueItem = _serializedArrayProperty[i];
                serializedDictionaryItems.Add(serializedKeyValueItem.GetId(), (i, serializedKeyValueItem));
            }
            if (_propertyDrawerDependencies is not null)
            {
                foreach (var localPropertyDrawerDependency in _propertyDrawerDependencies)
                {
                    if (serializedDictionaryItems.TryGetValue(localPropertyDrawerDependency.Id, out var serializedKeyValueItem))
                    {
                        var serializedKeyValueItemRawIndex = CreateController(serializedKeyValueItem.Item1, serializedKeyValueItem.Item2, localPropertyDrawerDependency);
                        Add(serializedKeyValueItemRawIndex);
                        // Removing the matched id leaves in the map only the entries that no
                        // dependency claims.
                        serializedDictionaryItems.Remove(localPropertyDrawerDependency.Id);
                    }
                    else
                    {
                        // A dependency with no stored entry gets index -1 and a default item, plus
                        // HandleAddItemButton so that it can create its entry on demand.
                        var valueWrapperPropertyDrawer = CreateController(-1, default, localPropertyDrawerDependency);
                        valueWrapperPropertyDrawer.AddValueProvider(HandleAddItemButton);
                        Add(valueWrapperPropertyDrawer);
                    }
                }
            }
            foreach (var leftoverItem in serializedDictionaryItems.Values)
            {
                // Leftover entries get a null argument, with HandleRemoveItemButton as their
                // changed handler.
                var valueWrapperPropertyDrawer = CreateController(leftoverItem.Item1, leftoverItem.Item2, null);
                valueWrapperPropertyDrawer.AddChangedHandler(HandleRemoveItemButton);
                Add(valueWrapperPropertyDrawer);
            }
        }

        /// <summary>
        /// Refresh re-reads the stored list before the children are rebuilt, so the rebuild sees
        /// the state left after the watched property changed.
        /// </summary>
        void OnUnbind()
        {
            _container.Clear();
            _serializedArrayProperty.Refresh();
            OnEnable();
        }

        void HandleModifiedProperties(SerializedProperty serializedProperty)
        {
            OnUnbind();
        }

        (int, K) HandleAddItemButton(Internal.ArgumentBase localPropertyDrawerDependency)
        {
            _serializedArrayProperty.Property.serializedObject.Update(); // The property may have changed
            // The size before adding is returned as the new item's index: with three stored
            // entries, the new item is reported at 3.
            var nextIndex = _serializedArrayProperty.Property.arraySize;
            var item = _serializedArrayProperty.AddItem();
            item.SetId(localPropertyDrawerDependency.Id);
            item.SetTargetType(localPropertyDrawerDependency.ValueType);
            _serializedArrayProperty.ApplyChanges();
            return (nextIndex, item);
        }

        void HandleRemoveItemButton(ArgumentElement<K, E> valueWrapperPropertyDrawer)
        {
            // Update first so that RemoveAt works on the current array; the controller is then
            // removed from the UI without rebuilding the others.
            _serializedArrayProperty.Property.serializedObject.Update();
            _serializedArrayProperty.RemoveAt(valueWrapperPropertyDrawer.Index);
            _serializedArrayProperty.ApplyChanges();
            valueWrapperPropertyDrawer.RemoveFromHierarchy();
        }
    }
}
