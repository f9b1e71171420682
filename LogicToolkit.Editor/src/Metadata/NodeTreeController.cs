/*
 * Keeps a hierarchy of tree items, shaped for a UI Toolkit TreeView, that follows graph references
 * found in serialized data and updates it when that data changes. Build clears everything and
 * wraps the root property's editor in a SerializedListBinder, which becomes the single top item.
 * It then retries every GraphEntry waiting in pendingEntries against known editor ids. Each
 * GraphEntry watches an asset field and a file id field through manipulators on rootElement, and
 * joins its parent's children only once it has a graph or a resolved entry. Item constructors and
 * Release keep three lookup maps in step, and Changed is held back during Build and raised once at
 * its end.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;
using PropertyDrawers;
using Reflection;
using Localization;
using Controls;
using Connectors;
using LogicToolkit;
using LogicToolkit.Editors.Extensions;
using Object = UnityEngine.Object;
using FieldBinding = Reflection.FieldBinding;

namespace Metadata
{
    internal partial class NodeTreeController
    {
        /// <summary>
        /// Null until Build runs, and null again after Reset.
        /// </summary>
        public NodeTreeController.NodeTreeItem RootItem()
        {
            return this.rootItem;
        }

        /// <summary>
        /// Holds at most the one root entry added by Build; deeper items hang under it through each
        /// item's children list.
        /// </summary>
        public IList<TreeViewItemData<NodeTreeController.NodeTreeItem>> Items()
        {
            return this.items;
        }

        /// <summary>
        /// Add and remove retry Interlocked.CompareExchange until no other thread has replaced the
        /// delegate between the read and the swap, so concurrent subscriptions are not lost. Raised
        /// by NotifyChanged, never while Build is running.
        /// </summary>
        public event System.Action Changed
        {
            add
            {
                System.Action action = this.changed;
                System.Action expected;
                do
                {
                    expected = action;
                    System.Action updated = (System.Action)System.Delegate.Combine(expected, value);
                    action = System.Threading.Interlocked.CompareExchange<System.Action>(ref this.changed, updated, expected);
                }
                while (action != expected);
            }
            remove
            {
                System.Action action = this.changed;
                System.Action expected;
                do
                {
                    expected = action;
                    System.Action updated = (System.Action)System.Delegate.Remove(expected, value);
                    action = System.Threading.Interlocked.CompareExchange<System.Action>(ref this.changed, updated, expected);
                }
                while (action != expected);
            }
        }

        /// <summary>
        /// Raised once at the end of a successful Build, before Changed. It uses the same lock-free
        /// subscription pattern as Changed.
        /// </summary>
        public event System.Action Refreshed
        {
            add
            {
                System.Action action = this.refreshed;
                System.Action expected;
                do
                {
                    expected = action;
                    System.Action updated = (System.Action)System.Delegate.Combine(expected, value);
                    action = System.Threading.Interlocked.CompareExchange<System.Action>(ref this.refreshed, updated, expected);
                }
                while (action != expected);
            }
            remove
            {
                System.Action action = this.refreshed;
                System.Action expected;
                do
                {
                    expected = action;
                    System.Action updated = (System.Action)System.Delegate.Remove(expected, value);
                    action = System.Threading.Interlocked.CompareExchange<System.Action>(ref this.refreshed, updated, expected);
                }
                while (action != expected);
            }
        }

        /// <summary>
        /// The editors list may be null, in which case TryFindEntry searches only editorsById.
        /// Nothing is built until Build is called.
        /// </summary>
        public NodeTreeController(VisualElement rootElement, SerializedProperty property, SerializedList<NameEditor> editors)
        {
            this.rootElement = rootElement;
            this.property = property;
            this.editors = editors;
        }

        /// <summary>
        /// Tears down the whole tree. Releasing the root recursively releases its children and
        /// removes their map entries, and leftover pending entries are then released. Ids restart
        /// at 0, so an id from before a Reset can name a different item afterwards.
        /// </summary>
        public void Reset()
        {
            if (this.rootItem != null)
            {
                this.rootItem.Release();
                this.rootItem = null;
            }
            // The set is copied and cleared before anything is released, because
            // GraphEntry.OnRelease removes pending children from this same set. Releasing them
            // straight from the set would change it while it is being enumerated.
            List<NodeTreeController.GraphEntry> pendingList = new List<NodeTreeController.GraphEntry>(this.pendingEntries);
            this.pendingEntries.Clear();
            foreach (NodeTreeController.GraphEntry pendingEntry in pendingList)
            {
                pendingEntry.Release();
            }
            this.items.Clear();
            this.editorsById.Clear();
            this.itemsByKey.Clear();
            this.idsByKey.Clear();
            this.keysById.Clear();
            this.nextId = 0;
        }

        /// <summary>
        /// Lookups by InstanceReference key or integer id, filled in the NodeTreeItem constructor
        /// and emptied by Release or Reset.
        /// </summary>
        public bool TryGetItem(InstanceReference key, out NodeTreeController.NodeTreeItem item)
        {
            return this.itemsByKey.TryGetValue(key, out item);
        }

        public bool TryGetId(InstanceReference key, out int id)
        {
            return this.idsByKey.TryGetValue(key, out id);
        }

        public bool TryGetKey(int id, out InstanceReference key)
        {
            return this.keysById.TryGetValue(id, out key);
        }

        /// <summary>
        /// Resolves a file id to a component source. Binders registered by Build win; otherwise the
        /// editors list is scanned in order and the first editor whose Id matches is returned.
        /// Returns false with a null entry when neither source has the id, including when editors
        /// is null.
        /// </summary>
        private bool TryFindEntry(long id, out IComponentSource entry)
        {
            NodeTreeController.SerializedListBinder listBinder;
            if (this.editorsById.TryGetValue(id, out listBinder))
            {
                entry = listBinder;
                return true;
            }
            if (this.editors != null)
            {
                for (int i = 0; i < this.editors.GetItemCount(); i++)
                {
                    NameEditor editor = this.editors.GetItemAt(i);
                    if (editor.Id == id)
                    {
                        entry = editor;
                        return true;
                    }
                }
            }
            entry = null;
            return false;
        }

        /// <summary>
        /// Order matters: Reset runs first, then the root binder is created and registered so that
        /// TryResolvePending can find it by its editor id, then pending entries are retried.
        /// Listeners hear Refreshed before Changed.
        /// </summary>
        public void Build()
        {
            // Bindings created during construction report their own changes; this flag mutes them
            // so listeners get one Changed per Build.
            this.isBuilding = true;
            try
            {
                this.Reset();
                // Takes an editor for the root property from the pool; it is registered under its
                // Id in editorsById below.
                NameEditor editor = PooledPropertyEditor<NameEditor>.Get(this.property);
                NodeTreeController.SerializedListBinder listBinder = new NodeTreeController.SerializedListBinder(this, editor, null);
                this.rootItem = listBinder;
                TreeViewItemData<NodeTreeController.NodeTreeItem> item = new TreeViewItemData<NodeTreeController.NodeTreeItem>(listBinder.Id, listBinder, listBinder.children);
                this.items.Add(item);
                this.editorsById.Add(editor.Id, listBinder);
                // Each pending entry whose FileId now matches a known editor receives that source
                // through SetEntry and leaves the set. Unmatched entries stay for a later Build.
                this.pendingEntries.RemoveWhere(new Predicate<NodeTreeController.GraphEntry>(this.TryResolvePending));
                System.Action action = this.refreshed;
                if (action != null)
                {
                    action();
                }
            }
            finally
            {
                // Runs even if building throws, so the flag cannot stay set and Changed is still
                // raised; Refreshed is skipped in that case.
                this.isBuilding = false;
                this.NotifyChanged();
            }
        }

        /// <summary>
        /// Dropped while isBuilding is set; Build raises a single Changed itself once the flag is
        /// cleared.
        /// </summary>
        private void NotifyChanged()
        {
            if (this.isBuilding)
            {
                return;
            }
            System.Action action = this.changed;
            if (action != null)
            {
                action();
            }
        }

        /// <summary>
        /// Predicate for RemoveWhere. It returns true, and assigns the entry, only when the entry's
        /// FileId resolves through TryFindEntry.
        /// </summary>
        private bool TryResolvePending(NodeTreeController.GraphEntry pendingEntry)
        {
            IComponentSource found;
            if (this.TryFindEntry(pendingEntry.FileId(), out found))
            {
                pendingEntry.SetEntry(found);
                return true;
            }
            return false;
        }

        private readonly VisualElement rootElement;

        private readonly SerializedProperty property;

        private readonly SerializedList<NameEditor> editors;

        /// <summary>
        /// Top-level tree data handed to the view; Build puts the root binder here.
        /// </summary>
        private readonly List<TreeViewItemData<NodeTreeController.NodeTreeItem>> items = new List<TreeViewItemData<NodeTreeController.NodeTreeItem>>();

        /// <summary>
        /// Root binders keyed by the id of their editor, searched before the editors list in
        /// TryFindEntry.
        /// </summary>
        private readonly Dictionary<long, NodeTreeController.SerializedListBinder> editorsById = new Dictionary<long, NodeTreeController.SerializedListBinder>();

        /// <summary>
        /// itemsByKey, idsByKey and keysById are kept in step by NodeTreeItem: its constructor adds
        /// to all three and Release removes from them.
        /// </summary>
        private readonly Dictionary<InstanceReference, NodeTreeController.NodeTreeItem> itemsByKey = new Dictionary<InstanceReference, NodeTreeController.NodeTreeItem>();

        private readonly Dictionary<InstanceReference, int> idsByKey = new Dictionary<InstanceReference, int>();

        private readonly Dictionary<int, InstanceReference> keysById = new Dictionary<int, InstanceReference>();

        /// <summary>
        /// GraphEntries waiting for content, meaning a graph or a resolved entry. Build retries
        /// them, and ApplyGraph and SetEntry move entries in and out as their content comes and
        /// goes.
        /// </summary>
        private readonly HashSet<NodeTreeController.GraphEntry> pendingEntries = new HashSet<NodeTreeController.GraphEntry>();

        private NodeTreeController.NodeTreeItem rootItem;

        /// <summary>
        /// Source of NodeTreeItem.Id. Each new item takes the current value and increments it, so
        /// the first item after Reset gets 0, the next gets 1, and so on.
        /// </summary>
        private int nextId;

        private System.Action changed;

        private System.Action refreshed;

        /// <summary>
        /// True only inside Build; NotifyChanged checks it.
        /// </summary>
        private bool isBuilding;

        public abstract partial class NodeTreeItem : IComponentSource
        {
            /// <summary>
            /// Subclass clean-up hook, called by Release before the children are released.
            /// </summary>
            protected abstract void OnRelease();

            /// <summary>
            /// Graph object this item stands for; the base GetIcon takes its icon from this
            /// object's Reference type.
            /// </summary>
            public abstract NameEditor GetGraphObject();

            /// <summary>
            /// Graph object to treat as current; GraphEntry prefers its sub-graph editor here over
            /// its own graph object.
            /// </summary>
            public abstract NameEditor GetActiveGraphObject();

            /// <summary>
            /// Releases depth-first: the subclass clean-up runs, then every child is released
            /// recursively, then this item's key and id leave the owner's maps.
            /// </summary>
            public void Release()
            {
                this.OnRelease();
                this.ReleaseChildren();
                this.owner.itemsByKey.Remove(this.key);
                this.owner.idsByKey.Remove(this.key);
                this.owner.keysById.Remove(this.Id);
            }

            /// <summary>
            /// When the graph object has no Reference, the type passed on is null and MemberIcons
            /// decides the icon for that case.
            /// </summary>
            public virtual Texture2D GetIcon()
            {
                Type type = this.GetGraphObject().Reference?.GetType();
                return MemberIcons.IconForTypeOrMember(type);
            }

            /// <summary>
            /// Registers the item with the owner before any subclass code runs. Existing mappings
            /// for the key and id are removed first, so a second item with the same key replaces
            /// the first in the maps instead of making Dictionary.Add throw.
            /// </summary>
            public NodeTreeItem(InstanceReference key, NodeTreeController owner, NodeTreeController.NodeTreeItem parent)
            {
                // Post-increment: the item takes the current counter and the owner moves on, so
                // ids stay unique until Reset sets the counter back to 0.
                this.Id = owner.nextId++;
                this.key = key;
                this.owner = owner;
                this.parent = parent;
                owner.itemsByKey.Remove(this.key);
                owner.idsByKey.Remove(this.key);
                owner.keysById.Remove(this.Id);
                owner.itemsByKey.Add(this.key, this);
                owner.idsByKey.Add(this.key, this.Id);
                owner.keysById.Add(this.Id, this.key);
            }

            public InstanceReference Target => this.key;

            /// <summary>
            /// Releases every child, then empties the list so it can be refilled when the item gets
            /// new children.
            /// </summary>
            protected void ReleaseChildren()
            {
                foreach (TreeViewItemData<NodeTreeController.NodeTreeItem> child in this.children)
                {
                    child.data.Release();
                }
                this.children.Clear();
            }

            /// <summary>
            /// Unique per owner between Resets, and also used as the TreeViewItemData id.
            /// </summary>
            public readonly int Id;

            private readonly InstanceReference key;

            public readonly NodeTreeController owner;

            /// <summary>
            /// Child GraphEntries attach themselves to this item's children list, and
            /// ReleasePendingChildren finds unattached ones by matching this field.
            /// </summary>
            public readonly NodeTreeController.NodeTreeItem parent;

            /// <summary>
            /// Tree data for child items, added by child GraphEntries once they have content.
            /// </summary>
            public readonly List<TreeViewItemData<NodeTreeController.NodeTreeItem>> children = new List<TreeViewItemData<NodeTreeController.NodeTreeItem>>();
        }

        /// <summary>
        /// Common base whose Unbind does nothing; NodeBinder holds ComponentBinding and ListBinding
        /// through it.
        /// </summary>
        private class BindingBase
        {
            public virtual void Unbind()
            {
            }
        }

        /// <summary>
        /// Owns one GraphEntry for a value-provider managed reference, parented to the list binder.
        /// </summary>
        private class ManagedReferenceBinding
        {
            public ManagedReferenceBinding(NodeTreeController.SerializedListBinder listBinder, SerializedProperty property, Internal.IValueProvider component)
            {
                this.listBinder = listBinder;
                Type type = component.GetType();
                // The reference property sits under the component type's target field name plus a
                // suffix taken from StringTable.
                string fieldName = DerivedTypeRegistry.GetTargetFieldName(type);
                SerializedProperty relative = property.FindPropertyRelative(fieldName + StringTable.GetString576());
                this.view = new NodeTreeController.GraphEntry(this.listBinder.owner, property, relative, this.listBinder);
                // An entry with neither a graph nor a resolved entry is not attached yet, so it is
                // queued for Build to retry.
                if (!this.view.HasContent())
                {
                    this.listBinder.owner.pendingEntries.Add(this.view);
                }
            }

            /// <summary>
            /// Detaches the entry and takes it out of the pending set before releasing it. Because
            /// view is nulled, a second call does nothing.
            /// </summary>
            public void Unbind()
            {
                if (this.view != null)
                {
                    this.view.RemoveFromParent();
                    this.listBinder.owner.pendingEntries.Remove(this.view);
                    this.view.Release();
                    this.view = null;
                }
            }

            private readonly NodeTreeController.SerializedListBinder listBinder;

            private NodeTreeController.GraphEntry view;
        }

        /// <summary>
        /// Watches one managed-reference element holding a NodeComponent. It keeps a
        /// ManagedReferenceBinding for whatever value provider the element currently holds, looking
        /// through an ExtendedComponent wrapper when one is present.
        /// </summary>
        private class ComponentBinding : NodeTreeController.BindingBase
        {
            public ComponentBinding(NodeTreeController.SerializedListBinder listBinder)
            {
                this.listBinder = listBinder;
            }

            /// <summary>
            /// May be called repeatedly for the same element and returns early when the component
            /// object is unchanged and a watcher already exists. Otherwise the old watcher is
            /// cleared and a new one is added to rootElement. OnComponentChanged then runs at once,
            /// so the current value is bound without waiting for a change.
            /// </summary>
            public void Bind(SerializedProperty property)
            {
                SerializedProperty serializedProperty = ManagedReferenceEditor<ComponentItem>.FindReferenceProperty(property);
                NodeComponent nodeComponent = serializedProperty.managedReferenceValue as NodeComponent;
                if (this.component == nodeComponent && this.nodeWatcher != null)
                {
                    return;
                }
                this.component = nodeComponent;
                if (this.nodeWatcher != null)
                {
                    this.nodeWatcher.ClearTarget();
                    this.nodeWatcher = null;
                }
                this.nodeWatcher = new PanelAttachManipulator(serializedProperty, new Action<SerializedProperty>(this.OnComponentChanged));
                this.listBinder.owner.rootElement.AddManipulator(this.nodeWatcher);
                this.OnComponentChanged(serializedProperty);
            }

            /// <summary>
            /// For an ExtendedComponent, the inner component property is watched by a second
            /// manipulator and used in place of the outer one. Any earlier inner watcher is cleared
            /// first, so at most one exists.
            /// </summary>
            private void OnComponentChanged(SerializedProperty property)
            {
                if (this.extendedWatcher != null)
                {
                    this.extendedWatcher.ClearTarget();
                    this.extendedWatcher = null;
                }
                if (property.managedReferenceValue is ExtendedComponent)
                {
                    SerializedProperty serializedProperty = property.FindPropertyRelative(ExtendedComponent.ComponentFieldName());
                    property = ManagedReferenceEditor<ComponentItem>.FindReferenceProperty(serializedProperty);
                    this.extendedWatcher = new PanelAttachManipulator(property, new Action<SerializedProperty>(this.OnNodeBindingChanged));
                    this.listBinder.owner.rootElement.AddManipulator(this.extendedWatcher);
                }
                this.OnNodeBindingChanged(property);
            }

            /// <summary>
            /// Replaces any previous binding, creating a new one only when the value is a value
            /// provider. It always reports a change to the owner, which NotifyChanged ignores
            /// during Build.
            /// </summary>
            private void OnNodeBindingChanged(SerializedProperty property)
            {
                if (this.nodeBinding != null)
                {
                    this.nodeBinding.Unbind();
                    this.nodeBinding = null;
                }
                Internal.IValueProvider subGraphComponent = property.managedReferenceValue as Internal.IValueProvider;
                if (subGraphComponent != null)
                {
                    this.nodeBinding = new NodeTreeController.ManagedReferenceBinding(this.listBinder, property, subGraphComponent);
                }
                this.listBinder.owner.NotifyChanged();
            }

            /// <summary>
            /// Tears down the node binding, then both watchers; each field is nulled, so repeat
            /// calls do nothing.
            /// </summary>
            public override void Unbind()
            {
                base.Unbind();
                if (this.nodeBinding != null)
                {
                    this.nodeBinding.Unbind();
                    this.nodeBinding = null;
                }
                if (this.nodeWatcher != null)
                {
                    this.nodeWatcher.ClearTarget();
                    this.nodeWatcher = null;
                }
                if (this.extendedWatcher != null)
                {
                    this.extendedWatcher.ClearTarget();
                    this.extendedWatcher = null;
                }
            }

            private readonly NodeTreeController.SerializedListBinder listBinder;

            private NodeTreeController.ManagedReferenceBinding nodeBinding;

            private PanelAttachManipulator nodeWatcher;

            private PanelAttachManipulator extendedWatcher;

            private NodeComponent component;
        }

        /// <summary>
        /// Keeps one ComponentBinding per element of a serialized list, matched by index.
        /// </summary>
        private class ListBinding : NodeTreeController.BindingBase
        {
            public ListBinding(NodeTreeController.SerializedListBinder listBinder, SerializedProperty listProperty)
            {
                this.listBinder = listBinder;
                this.listProperty = listProperty;
                // Watches a child property of the list, named by a StringTable entry; each
                // callback resyncs the elements and notifies the owner.
                SerializedProperty serializedProperty = listProperty.FindPropertyRelative(StringTable.GetString131());
                this.sizeWatcher = new PanelAttachManipulator(serializedProperty, new Action<SerializedProperty>(this.OnSizeChanged));
                listBinder.owner.rootElement.AddManipulator(this.sizeWatcher);
                // Binds the elements already present without waiting for a callback.
                this.SyncElements();
            }

            private void OnSizeChanged(SerializedProperty property)
            {
                this.SyncElements();
                this.listBinder.owner.NotifyChanged();
            }

            /// <summary>
            /// Reconciles bindings with the list by index. With 5 bindings and an array size of 3,
            /// indices 4 and 3 are unbound and removed, and 0 to 2 are rebound. With 5 bindings and
            /// a size of 7, all 5 are rebound and new bindings are created for 5 and 6.
            /// </summary>
            private void SyncElements()
            {
                int arraySize = this.listProperty.arraySize;
                // Walks downward so that RemoveAt always takes the last item and lower indices
                // stay valid.
                for (int i = this.elements.Count - 1; i >= arraySize; i--)
                {
                    this.elements[i].Unbind();
                    this.elements.RemoveAt(i);
                }
                int count = this.elements.Count;
                for (int j = 0; j < count; j++)
                {
                    SerializedProperty arrayElementAtIndex = this.listProperty.GetArrayElementAtIndex(j);
                    // Rebinding an element that still holds the same component returns early
                    // inside Bind.
                    this.elements[j].Bind(arrayElementAtIndex);
                }
                for (int k = count; k < arraySize; k++)
                {
                    SerializedProperty arrayElementAtIndex = this.listProperty.GetArrayElementAtIndex(k);
                    NodeTreeController.ComponentBinding binding = new NodeTreeController.ComponentBinding(this.listBinder);
                    binding.Bind(arrayElementAtIndex);
                    this.elements.Add(binding);
                }
            }

            private void ClearElements()
            {
                foreach (NodeTreeController.ComponentBinding binding in this.elements)
                {
                    binding.Unbind();
                }
                this.elements.Clear();
            }

            /// <summary>
            /// Clears the size watcher, then unbinds and drops every element binding.
            /// </summary>
            public override void Unbind()
            {
                base.Unbind();
                if (this.sizeWatcher != null)
                {
                    this.sizeWatcher.ClearTarget();
                    this.sizeWatcher = null;
                }
                this.ClearElements();
            }

            private readonly NodeTreeController.SerializedListBinder listBinder;

            public List<NodeTreeController.ComponentBinding> elements = new List<NodeTreeController.ComponentBinding>();

            private SerializedProperty listProperty;

            private PanelAttachManipulator sizeWatcher;
        }

        /// <summary>
        /// One field of a node type to bind: its relative path, and whether it is a list of
        /// component data or a single value.
        /// </summary>
        private struct SerializedFieldRef
        {
            public SerializedFieldRef(bool isList, string path)
            {
                this.isList = isList;
                this.path = path;
            }

            public readonly bool isList;

            public readonly string path;
        }

        /// <summary>
        /// Per-type list of the fields NodeBinder binds, built on first request and kept in a
        /// static dictionary from which the shown code never removes entries.
        /// </summary>
        private class FieldCache
        {
            /// <summary>
            /// Returns null for a null type; otherwise it returns the cached instance, building it
            /// on the first call for that type.
            /// </summary>
            public static NodeTreeController.FieldCache Get(Type type)
            {
                if (type == null)
                {
                    return null;
                }
                NodeTreeController.FieldCache fieldCache;
                if (!NodeTreeController.FieldCache.cache.TryGetValue(type, out fieldCache))
                {
                    fieldCache = new NodeTreeController.FieldCache(type);
                    NodeTreeController.FieldCache.cache.Add(type, fieldCache);
                }
                return fieldCache;
            }

            /// <summary>
            /// Reads the type's field group, and an invalid group yields an empty Fields array.
            /// Otherwise the main field is checked first, then the sub-fields in order. A field is
            /// kept only if some registered type is accepted by it and its type is exactly
            /// NodeComponentData (single) or List&lt;NodeComponentData&gt; (list); any other field
            /// type is skipped.
            /// </summary>
            private FieldCache(Type type)
            {
                FieldGroupInfo groupInfo = FieldGroupInfo.GetFor(type);
                if (!groupInfo.IsValid())
                {
                    this.Fields = Array.Empty<NodeTreeController.SerializedFieldRef>();
                    return;
                }
                Internal.FieldGroupAttribute group = groupInfo.Group;
                List<string> list = new List<string>();
                list.Add(group.FieldName);
                foreach (string item in group.SubFieldNames)
                {
                    list.Add(item);
                }
                List<NodeTreeController.SerializedFieldRef> fieldRefs = new List<NodeTreeController.SerializedFieldRef>();
                foreach (string fieldName in list)
                {
                    FieldInfo field = type.GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    FieldBinding binding = FieldBinding.GetBinding(field);
                    HashSet<Type> hashSet = DerivedTypeRegistry.GetTypesAccepting(binding);
                    // No registered type can fill this field, so it gets no binding.
                    if (hashSet.Count == 0)
                    {
                        continue;
                    }
                    Type fieldType = field.FieldType;
                    if (fieldType == typeof(Internal.NodeComponentData))
                    {
                        fieldRefs.Add(new NodeTreeController.SerializedFieldRef(false, fieldName));
                    }
                    else if (fieldType == typeof(List<Internal.NodeComponentData>))
                    {
                        fieldRefs.Add(new NodeTreeController.SerializedFieldRef(true, fieldName));
                    }
                }
                this.Fields = fieldRefs.ToArray();
            }

            public readonly NodeTreeController.SerializedFieldRef[] Fields;

            private static Dictionary<Type, NodeTreeController.FieldCache> cache = new Dictionary<Type, NodeTreeController.FieldCache>();
        }

        /// <summary>
        /// Binds the component fields of one Node managed reference, choosing ListBinding or
        /// ComponentBinding for each FieldCache entry.
        /// </summary>
        private class NodeBinder
        {
            public NodeBinder(NodeTreeController.SerializedListBinder listBinder)
            {
                this.listBinder = listBinder;
            }

            /// <summary>
            /// Returns early while the same Node is still present. Otherwise all old bindings are
            /// dropped and new ones are made for the new node; a null value only clears.
            /// </summary>
            public void Bind(SerializedProperty property)
            {
                Node node = property.managedReferenceValue as Node;
                if (node == this.node)
                {
                    return;
                }
                this.node = node;
                this.Unbind();
                if (node != null)
                {
                    Type type = node.GetType();
                    NodeTreeController.FieldCache fieldCache = NodeTreeController.FieldCache.Get(type);
                    foreach (NodeTreeController.SerializedFieldRef fieldRef in fieldCache.Fields)
                    {
                        // Fields the serialized object does not expose are skipped.
                        SerializedProperty serializedProperty = property.FindPropertyRelative(fieldRef.path);
                        if (serializedProperty != null)
                        {
                            if (fieldRef.isList)
                            {
                                NodeTreeController.ListBinding item = new NodeTreeController.ListBinding(this.listBinder, serializedProperty);
                                this.bindings.Add(item);
                            }
                            else
                            {
                                NodeTreeController.ComponentBinding binding = new NodeTreeController.ComponentBinding(this.listBinder);
                                binding.Bind(serializedProperty);
                                this.bindings.Add(binding);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Unbinds each binding through the BindingBase virtual, then empties the list.
            /// </summary>
            public void Unbind()
            {
                foreach (NodeTreeController.BindingBase binding in this.bindings)
                {
                    binding.Unbind();
                }
                this.bindings.Clear();
            }

            private readonly NodeTreeController.SerializedListBinder listBinder;

            public List<NodeTreeController.BindingBase> bindings = new List<NodeTreeController.BindingBase>();

            private Node node;
        }

        /// <summary>
        /// Tree item for one value-provider reference. Its content comes from at most one source at
        /// a time: a graph asset from the asset field, or an entry resolved by file id. A sub-graph
        /// on the node's provided value adds child entries beneath it.
        /// </summary>
        public class GraphEntry : NodeTreeController.NodeTreeItem
        {
            /// <summary>
            /// The key pairs the target object's instance id with the property's managed reference
            /// id. Bindings on the asset and file id fields go onto rootElement, then initial
            /// values are applied in order: node, sub-graph, graph, file id. A null asset and a
            /// file id of 0 both match the starting state and change nothing, so callers queue
            /// entries that lack content.
            /// </summary>
            public GraphEntry(NodeTreeController owner, SerializedProperty property, SerializedProperty referenceProperty, NodeTreeController.NodeTreeItem parent) : base(new InstanceReference(property.serializedObject.targetObject.GetInstanceID(), property.managedReferenceId), owner, parent)
            {
                this.property = property;
                SerializedProperty assetProperty = referenceProperty.FindPropertyRelative(StringTable.GetString153());
                SerializedProperty fileIdProperty = referenceProperty.FindPropertyRelative(StringTable.GetString161());
                this.graphBinding = new SerializedPropertyBinding<Object>(assetProperty, new Action<Object>(this.OnGraphAssetChanged));
                this.owner.rootElement.AddManipulator(this.graphBinding);
                this.fileIdBinding = new SerializedPropertyBinding<long>(fileIdProperty, new Action<long>(this.OnFileIdChanged));
                this.owner.rootElement.AddManipulator(this.fileIdBinding);
                this.BindNode(this.property.managedReferenceValue as Internal.IValueProvider);
                this.SetSubGraph(this.node?.GetProvidedValue().SubGraph);
                this.ApplyGraph(assetProperty.objectReferenceValue as FunctionGraphAssetBase);
                this.ApplyFileId(fileIdProperty.longValue);
                EditorApplication.playModeStateChanged += new Action<PlayModeStateChange>(this.OnPlayModeChanged);
            }

            public override NameEditor GetGraphObject()
            {
                // Own graph editor first, then the resolved entry's graph object; null if neither
                // exists.
                return this.graphEditor ?? this.entry?.GetGraphObject();
            }

            public override NameEditor GetActiveGraphObject()
            {
                // Prefers the sub-graph editor, then falls back in the same order as
                // GetGraphObject.
                return this.subGraphEditor ?? this.graphEditor ?? this.entry?.GetGraphObject();
            }

            public long FileId()
            {
                return this.fileId;
            }

            private void SetFileId(long fileId)
            {
                this.fileId = fileId;
            }

            public FunctionGraphAssetBase Graph()
            {
                return this.graph;
            }

            private void SetGraph(FunctionGraphAssetBase graph)
            {
                this.graph = graph;
            }

            /// <summary>
            /// True once either content source is present; callers use it to decide whether to
            /// queue the entry.
            /// </summary>
            public bool HasContent()
            {
                return this.graphEditor != null || this.entry != null;
            }

            public override Texture2D GetIcon()
            {
                // With a graph asset present, the icon comes from the asset's type rather than
                // from the graph object.
                if (this.graphEditor != null)
                {
                    return MemberIcons.IconForTypeOrMember(this.Graph()?.GetType());
                }
                return base.GetIcon();
            }

            /// <summary>
            /// Returns false when the asset is unchanged. Otherwise the old editor and scope are
            /// released, the item is detached, and any resolved entry is dropped in favour of the
            /// graph. A new asset gets a serialized object scope and an editor on the field named
            /// by the asset type's TargetFieldNameAttribute, or a StringTable default; the item
            /// then attaches and leaves the pending set. A null asset queues it instead.
            /// </summary>
            private bool ApplyGraph(FunctionGraphAssetBase newGraph)
            {
                if (this.Graph() == newGraph)
                {
                    return false;
                }
                if (this.graphEditor != null)
                {
                    PooledPropertyEditor<NameEditor>.Release(this.graphEditor);
                    this.graphEditor = null;
                }
                if (this.graphScope != null)
                {
                    this.graphScope.Dispose();
                    this.graphScope = null;
                }
                if (this.isAttached)
                {
                    this.RemoveFromParent();
                    this.isAttached = false;
                }
                this.entry = null;
                this.SetGraph(newGraph);
                if (this.Graph() != null)
                {
                    this.graphScope = SerializedObjectCache.Acquire(newGraph);
                    TargetFieldNameAttribute attribute = Core.AttributeCache.GetAttribute<TargetFieldNameAttribute>(newGraph.GetType());
                    string fieldName = attribute != null ? attribute.FieldName : null;
                    if (fieldName == null)
                    {
                        fieldName = StringTable.GetString117();
                    }
                    // If that field is missing, graphEditor stays null while the item is still
                    // attached below.
                    SerializedProperty rootProperty = this.graphScope.SerializedObject.FindProperty(fieldName);
                    if (rootProperty != null)
                    {
                        this.graphEditor = PooledPropertyEditor<NameEditor>.Get(rootProperty);
                    }
                    if (!this.isAttached)
                    {
                        TreeViewItemData<NodeTreeController.NodeTreeItem> treeViewItemData = new TreeViewItemData<NodeTreeController.NodeTreeItem>(this.Id, this, this.children);
                        this.parent.children.Add(treeViewItemData);
                        this.isAttached = true;
                    }
                    this.owner.pendingEntries.Remove(this);
                }
                else
                {
                    this.owner.pendingEntries.Add(this);
                }
                return true;
            }

            /// <summary>
            /// Unchanged ids return false. A new id is stored before it is resolved, so later
            /// pending retries read it. An unknown id passes null to SetEntry, which changes
            /// nothing when no entry was set.
            /// </summary>
            private bool ApplyFileId(long newFileId)
            {
                if (this.FileId() == newFileId)
                {
                    return false;
                }
                this.SetFileId(newFileId);
                IComponentSource found = null;
                if (!this.owner.TryFindEntry(newFileId, out found))
                {
                    found = null;
                }
                return this.SetEntry(found);
            }

            /// <summary>
            /// Removes the first child whose data is this item; does nothing when the item is not
            /// attached.
            /// </summary>
            public void RemoveFromParent()
            {
                if (this.isAttached)
                {
                    for (int i = 0; i < this.parent.children.Count; i++)
                    {
                        if (this.parent.children[i].data == this)
                        {
                            this.parent.children.RemoveAt(i);
                            break;
                        }
                    }
                    this.isAttached = false;
                }
            }

            /// <summary>
            /// Returns false when the entry is unchanged. Otherwise the item is detached and, for a
            /// non-null entry, reattached at the end of the parent's children and taken out of the
            /// pending set. A null entry queues it.
            /// </summary>
            public bool SetEntry(IComponentSource newEntry)
            {
                if (this.entry == newEntry)
                {
                    return false;
                }
                if (this.isAttached)
                {
                    this.RemoveFromParent();
                    this.isAttached = false;
                }
                // The graph reference, graph editor and graph scope from ApplyGraph are cleared
                // here.
                if (this.graphEditor != null)
                {
                    PooledPropertyEditor<NameEditor>.Release(this.graphEditor);
                    this.graphEditor = null;
                }
                if (this.graphScope != null)
                {
                    this.graphScope.Dispose();
                    this.graphScope = null;
                }
                this.SetGraph(null);
                this.entry = newEntry;
                if (!this.isAttached && this.entry != null)
                {
                    TreeViewItemData<NodeTreeController.NodeTreeItem> treeViewItemData = new TreeViewItemData<NodeTreeController.NodeTreeItem>(this.Id, this, this.children);
                    this.parent.children.Add(treeViewItemData);
                    this.isAttached = true;
                }
                if (this.entry != null)
                {
                    this.owner.pendingEntries.Remove(this);
                }
                else
                {
                    this.owner.pendingEntries.Add(this);
                }
                return true;
            }

            /// <summary>
            /// Raised from DisposeScopes just before the sub-graph scope is disposed.
            /// </summary>
            public event System.Action ScopeDisposed
            {
                add
                {
                    System.Action action = this.scopeDisposed;
                    System.Action expected;
                    do
                    {
                        expected = action;
                        System.Action updated = (System.Action)System.Delegate.Combine(expected, value);
                        action = System.Threading.Interlocked.CompareExchange<System.Action>(ref this.scopeDisposed, updated, expected);
                    }
                    while (action != expected);
                }
                remove
                {
                    System.Action action = this.scopeDisposed;
                    System.Action expected;
                    do
                    {
                        expected = action;
                        System.Action updated = (System.Action)System.Delegate.Remove(expected, value);
                        action = System.Threading.Interlocked.CompareExchange<System.Action>(ref this.scopeDisposed, updated, expected);
                    }
                    while (action != expected);
                }
            }

            /// <summary>
            /// Raised after each actual sub-graph change, once the new child entries are built.
            /// </summary>
            public event System.Action SubGraphChanged
            {
                add
                {
                    System.Action action = this.subGraphChanged;
                    System.Action expected;
                    do
                    {
                        expected = action;
                        System.Action updated = (System.Action)System.Delegate.Combine(expected, value);
                        action = System.Threading.Interlocked.CompareExchange<System.Action>(ref this.subGraphChanged, updated, expected);
                    }
                    while (action != expected);
                }
                remove
                {
                    System.Action action = this.subGraphChanged;
                    System.Action expected;
                    do
                    {
                        expected = action;
                        System.Action updated = (System.Action)System.Delegate.Remove(expected, value);
                        action = System.Threading.Interlocked.CompareExchange<System.Action>(ref this.subGraphChanged, updated, expected);
                    }
                    while (action != expected);
                }
            }

            /// <summary>
            /// The object cast makes this a reference comparison, bypassing any overloaded
            /// equality. On a change, old scopes, children and pending children are released before
            /// the new sub-graph is read, so nothing from the previous one remains. For a new
            /// sub-graph, one child GraphEntry is created per value-provider property under its
            /// editor's reference property. Children with content attach through their own
            /// constructor, and the rest are queued.
            /// </summary>
            private bool SetSubGraph(SubGraphObject newSubGraph)
            {
                if ((object)this.subGraph == newSubGraph)
                {
                    return false;
                }
                this.DisposeScopes();
                this.ReleaseChildren();
                this.ReleasePendingChildren();
                this.subGraph = newSubGraph;
                if (this.subGraph != null)
                {
                    this.subGraphScope = SerializedObjectCache.Acquire(newSubGraph);
                    SerializedProperty serializedProperty = this.subGraphScope.SerializedObject.FindProperty(SubGraphObject.GetStringKey());
                    this.subGraphEditor = PooledPropertyEditor<NameEditor>.Get(serializedProperty);
                    foreach (SerializedProperty providerProperty in SerializedPropertyExtensions.EnumerateAssignableProperties(this.subGraphEditor.ReferenceProperty, typeof(Internal.IValueProvider), false))
                    {
                        // The child's reference property is found the same way as in
                        // ManagedReferenceBinding: target field name plus the StringTable suffix.
                        Type type = providerProperty.managedReferenceValue.GetType();
                        string fieldName = DerivedTypeRegistry.GetTargetFieldName(type);
                        SerializedProperty referenceProperty = providerProperty.FindPropertyRelative(fieldName + StringTable.GetString576());
                        NodeTreeController.GraphEntry childEntry = new NodeTreeController.GraphEntry(this.owner, providerProperty, referenceProperty, this);
                        if (!childEntry.HasContent())
                        {
                            this.owner.pendingEntries.Add(childEntry);
                        }
                    }
                }
                System.Action action = this.subGraphChanged;
                if (action != null)
                {
                    action();
                }
                return true;
            }

            /// <summary>
            /// ScopeDisposed listeners run while the scope is still alive; the sub-graph editor
            /// goes back to the pool afterwards.
            /// </summary>
            private void DisposeScopes()
            {
                if (this.subGraphScope != null)
                {
                    System.Action action = this.scopeDisposed;
                    if (action != null)
                    {
                        action();
                    }
                    this.subGraphScope.Dispose();
                    this.subGraphScope = null;
                }
                if (this.subGraphEditor != null)
                {
                    PooledPropertyEditor<NameEditor>.Release(this.subGraphEditor);
                    this.subGraphEditor = null;
                }
            }

            /// <summary>
            /// Unattached children sit only in the owner's pending set, where ReleaseChildren
            /// cannot reach them, so they are found by their parent field. They are collected first
            /// because the set cannot change while it is being enumerated, then removed and
            /// released.
            /// </summary>
            private void ReleasePendingChildren()
            {
                List<NodeTreeController.GraphEntry> pendingChildren = new List<NodeTreeController.GraphEntry>();
                foreach (NodeTreeController.GraphEntry pendingEntry in this.owner.pendingEntries)
                {
                    if (pendingEntry.parent == this)
                    {
                        pendingChildren.Add(pendingEntry);
                    }
                }
                foreach (NodeTreeController.GraphEntry pendingChild in pendingChildren)
                {
                    this.owner.pendingEntries.Remove(pendingChild);
                    pendingChild.Release();
                }
            }

            /// <summary>
            /// Sets isDisposing first so that OnPlayModeChanged ignores any further call. It then
            /// releases the sub-graph scope and pending children, the graph scope and editor, both
            /// field bindings, and the play mode and value-change subscriptions. Attached children
            /// are released afterwards by Release.
            /// </summary>
            protected override void OnRelease()
            {
                this.isDisposing = true;
                this.DisposeScopes();
                this.ReleasePendingChildren();
                if (this.graphScope != null)
                {
                    this.graphScope.Dispose();
                    this.graphScope = null;
                }
                if (this.graphEditor != null)
                {
                    PooledPropertyEditor<NameEditor>.Release(this.graphEditor);
                    this.graphEditor = null;
                }
                if (this.graphBinding != null)
                {
                    this.graphBinding.Unbind();
                    this.graphBinding = null;
                }
                if (this.fileIdBinding != null)
                {
                    this.fileIdBinding.Unbind();
                    this.fileIdBinding = null;
                }
                // A new delegate for the same instance method compares equal, so this removes the
                // handler added in the constructor.
                EditorApplication.playModeStateChanged -= new Action<PlayModeStateChange>(this.OnPlayModeChanged);
                if (this.node != null)
                {
                    ValueChangeRegistry.Unsubscribe(this.node.GetProvidedValue(), new Action(this.OnNodeChanged));
                    this.node = null;
                }
            }

            /// <summary>
            /// Changed is raised only when ApplyGraph reports a real change.
            /// </summary>
            private void OnGraphAssetChanged(Object value)
            {
                if (this.ApplyGraph(value as FunctionGraphAssetBase))
                {
                    this.owner.NotifyChanged();
                }
            }

            /// <summary>
            /// Changed is raised only when ApplyFileId reports a real change.
            /// </summary>
            private void OnFileIdChanged(long value)
            {
                if (this.ApplyFileId(value))
                {
                    this.owner.NotifyChanged();
                }
            }

            /// <summary>
            /// On any play mode transition, the managed reference value is read again and rebound,
            /// and the sub-graph is rechecked.
            /// </summary>
            private void OnPlayModeChanged(PlayModeStateChange state)
            {
                if (this.isDisposing)
                {
                    return;
                }
                this.BindNode(this.property.managedReferenceValue as Internal.IValueProvider);
                this.OnNodeChanged();
            }

            /// <summary>
            /// Moves the value-change subscription from the old provided value to the new one; the
            /// same provider is ignored.
            /// </summary>
            private void BindNode(Internal.IValueProvider newNode)
            {
                if (this.node == newNode)
                {
                    return;
                }
                if (this.node != null)
                {
                    ValueChangeRegistry.Unsubscribe(this.node.GetProvidedValue(), new Action(this.OnNodeChanged));
                }
                this.node = newNode;
                if (this.node != null)
                {
                    ValueChangeRegistry.Subscribe(this.node.GetProvidedValue(), new Action(this.OnNodeChanged));
                }
            }

            /// <summary>
            /// Reads the sub-graph from the current node's provided value, using null when there is
            /// no node, and notifies the owner only if it changed.
            /// </summary>
            private void OnNodeChanged()
            {
                if (this.SetSubGraph(this.node?.GetProvidedValue().SubGraph))
                {
                    this.owner.NotifyChanged();
                }
            }

            private readonly SerializedProperty property;

            private Internal.IValueProvider node;

            /// <summary>
            /// Resolved by file id; ApplyGraph and SetEntry clear each other's source, so it never
            /// coexists with a graph.
            /// </summary>
            private IComponentSource entry;

            private SerializedObjectScope subGraphScope;

            private NameEditor subGraphEditor;

            private SerializedPropertyBinding<Object> graphBinding;

            private SerializedPropertyBinding<long> fileIdBinding;

            /// <summary>
            /// True while this item's tree data is in the parent's children.
            /// </summary>
            private bool isAttached;

            private SubGraphObject subGraph;

            private System.Action scopeDisposed;

            private System.Action subGraphChanged;

            /// <summary>
            /// Set once in OnRelease and never cleared.
            /// </summary>
            private bool isDisposing;

            /// <summary>
            /// Starts at 0, which ApplyFileId treats as already applied.
            /// </summary>
            private long fileId;

            private FunctionGraphAssetBase graph;

            private SerializedObjectScope graphScope;

            private NameEditor graphEditor;
        }
    }
}
