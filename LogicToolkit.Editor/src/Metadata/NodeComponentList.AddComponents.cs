/*
 * Adds node components to the serialized component array behind this list: new instances created
 * from a type, components pasted from the clipboard, and existing instances inserted with or
 * without copying. Each path opens a new array element (appending when the index is negative) and
 * wraps it in a pooled ComponentItem editor. When ComponentFilter.TryAddNodeComponent accepts the
 * type, that outer element becomes an ExtendedComponent wrapper, and the component is written into
 * its nested component field instead. Pooled editors obtained here are disposed once they are no
 * longer needed, except the one CreateComponentSlot returns, which its caller owns.
 */
using System;
using System.Collections.Generic;
using Controls;
using LogicToolkit;
using LogicToolkit.Editors;
using PropertyDrawers;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;
using Object = UnityEngine.Object;

namespace Metadata
{
    partial class NodeComponentList
    {
        /// <summary>
        /// Calls Update first so the array edit starts from the object's current serialized state;
        /// the new slot is then reported to the menu context and the field assignor is run around
        /// ApplyModifiedProperties.
        /// </summary>
        void AddNodeComponent(Type type, int index, ITypeMenuContext context, FieldAssignor fieldAssignor)
        {
            ComponentsProperty.serializedObject.Update();

            // CreateComponentSlot hands back an undisposed pooled editor, so this using block is
            // what releases the outer item.
            using (var item = CreateComponentSlot(type, index))
            {
                if (context != null)
                {
                    var createdProp = item.ReferenceProperty;
                    // For a wrapped component, the context receives the inner component property,
                    // not the wrapper element.
                    if (typeof(ExtendedComponent).IsAssignableFrom(item.ReferenceType))
                    {
                        createdProp = ManagedReferenceEditor<ComponentItem>.FindReferenceProperty(
                            item.ReferenceProperty.FindPropertyRelative(ExtendedComponent.ComponentFieldName()));
                    }
                    context.OnCreated(createdProp);
                }

                // First pass runs before Apply with afterApply false; if that pass (or an earlier
                // one) marks the assignor assigned, the check after Apply runs it again with
                // afterApply true, so one assignor can see both passes.
                if (fieldAssignor != null && !fieldAssignor.IsAssigned())
                {
                    AssignField(context, OwnerEditor, item, fieldAssignor, false);
                }

                ComponentsProperty.serializedObject.ApplyModifiedProperties();

                if (fieldAssignor != null && fieldAssignor.IsAssigned())
                {
                    AssignField(context, OwnerEditor, item, fieldAssignor, true);
                }
            }
        }

        /// <summary>
        /// Chooses which property receives the field assignment: the wrapper element or, for an
        /// ExtendedComponent, its nested component property.
        /// </summary>
        static void AssignField(ITypeMenuContext context, NodeEditor nodeEditor, ComponentItem item, FieldAssignor fieldAssignor, bool afterApply)
        {
            var type = item.ReferenceType;
            var prop = item.ReferenceProperty;
            var contentProp = prop;
            if (typeof(ExtendedComponent).IsAssignableFrom(type))
            {
                contentProp = ManagedReferenceEditor<ComponentItem>.FindReferenceProperty(
                    prop.FindPropertyRelative(ExtendedComponent.ComponentFieldName()));
            }

            // A port assignor with a connecting context may connect directly; when Connect returns
            // true no field assignment happens.
            if (fieldAssignor is PortFieldAssignor portFieldAssignor
                && context is IConnectPortToComponentContext connectContext
                && connectContext.Connect(nodeEditor, contentProp, portFieldAssignor))
            {
                return;
            }

            var targetProp = prop;
            // The outer wrapper is used unless the assignor finds no assignable field on the
            // wrapper type, in which case the nested component is targeted.
            if (!fieldAssignor.HasAssignableField(type, null) && typeof(ExtendedComponent).IsAssignableFrom(type))
            {
                targetProp = contentProp;
            }

            // The type comes from the value actually stored in targetProp, so for the nested
            // property it is the inner component's type; it is null when no reference is stored.
            type = targetProp.managedReferenceValue?.GetType();
            fieldAssignor.Assign(type, targetProp, afterApply, null);
        }

        /// <summary>
        /// Inserts a new slot holding a new instance of the specified component type
        /// </summary>
        /// <param name="type">component type to create</param>
        /// <param name="index">insert position, -1 to append</param>
        public ComponentItem CreateComponentSlot(Type type, int index)
        {
            // A negative index appends: arraySize++ yields the old size, e.g. size 3 gives index 3
            // and grows the array to 4.
            if (index < 0)
                index = ComponentsProperty.arraySize++;
            else
                ComponentsProperty.InsertArrayElementAtIndex(index);

            var item = PooledPropertyEditor<ComponentItem>.Get(ComponentsProperty.GetArrayElementAtIndex(index));
            var target = item;

            // When the filter wraps this type, the outer slot is flagged active and linked and
            // writes are redirected to a second editor on the nested component field.
            if (ComponentFilter.TryAddNodeComponent(type, item))
            {
                item.IsActive = true;
                item.IsLinked = true;
                var extendedProp = item.ReferenceProperty;
                target = PooledPropertyEditor<ComponentItem>.Get(extendedProp.FindPropertyRelative(ExtendedComponent.ComponentFieldName()));
            }

            // The as cast gives null when the created object is not a NodeComponent.
            var component = Activator.CreateInstance(type) as NodeComponent;
            target.IsActive = true;
            target.IsLinked = true;
            target.Component = component;

            // Only the nested editor is disposed here; the outer item is returned to the caller,
            // who disposes it.
            if (!ReferenceEquals(target, item))
                target.Dispose();

            return item;
        }

        /// <summary>
        /// Paste the node component saved in <see cref="Clipboard"/> to this list.
        /// </summary>
        /// <param name="index">index to insert, -1 to append</param>
        internal void PasteComponent(int index)
        {
            // Does nothing when the clipboard holds no WireBundle or the bundle is null.
            if (!ScriptableSingleton<Clipboard>.instance.TryGetContext<WireBundle>(out var payload)
                || payload == null)
                return;

            var so = ComponentsProperty.serializedObject;
            so.Update();

            // Passes the bundle's source object and wires so InsertComponent can reconnect copied
            // wires to the new slot.
            InsertComponent(index, ((Internal.IValueSource<NodeComponent>)payload.ComponentData).GetValue(),
                payload.ComponentData.IsEnabled(), payload.ComponentData.IsExpanded, payload.Obj, payload.Wires);
            
            so.ApplyModifiedProperties();
        }

        internal bool CanPasteComponent()
        {
            // Only the clipboard's contents are checked; the component must be non-null and
            // accepted by CanAddType.
            if (!ScriptableSingleton<Clipboard>.instance.TryGetContext<WireBundle>(out var payload))
                return false;

            // extracts component from extended component
            var component = ((Internal.IValueSource<NodeComponent>)payload.ComponentData).GetValue();
            // A wrapper is tested by its inner component's type, matching how InsertComponent
            // unwraps it.
            if (component is ExtendedComponent extendedComponent)
            {
                component = extendedComponent.GetComponent();
            }

            return component != null && CanAddType(component.GetType());

        }

        /// <summary>
        /// add a new node component to this list
        /// </summary>
        /// <param name="index">insert position</param>
        /// <param name="component">component to add</param>
        /// <param name="isNode"></param>
        /// <param name="isExtended">is this component serialized in a extended component class</param>
        /// <param name="obj">object the component was copied from</param>
        /// <param name="wires">any wires copied along with this component</param>
        internal void InsertComponent(int index, NodeComponent component, bool isNode, bool isExtended, 
            Object obj, List<SerializedWire> wires)
        {
            // A null component leaves the array untouched.
            if (component == null)
                return;

            if (index < 0)
                index = ComponentsProperty.arraySize++;
            else
                ComponentsProperty.InsertArrayElementAtIndex(index);

            var item = PooledPropertyEditor<ComponentItem>.Get(ComponentsProperty.GetArrayElementAtIndex(index));

            var type = component.GetType();
            // When the filter does not accept the type directly, an ExtendedComponent is unwrapped
            // to its inner component; if the filter then wraps that inner type, the outer slot
            // takes the caller's flags and the nested field is forced to active and linked.
            if (!ComponentFilter.HasComponentType(type))
            {
                if (component is ExtendedComponent extendedComponent)
                {
                    component = extendedComponent.GetComponent();
                    type = component.GetType();
                }

                if (ComponentFilter.TryAddNodeComponent(type, item))
                {
                    item.IsActive = isNode;
                    item.IsLinked = isExtended;
                    var extendedProp = item.ReferenceProperty;
                    // extendedProp is captured before the outer editor is returned to the pool.
                    item.Dispose();
                    item = PooledPropertyEditor<ComponentItem>.Get(extendedProp.FindPropertyRelative(ExtendedComponent.ComponentFieldName()));
                    isNode = true;
                    isExtended = true;
                }
            }

            // The list stores a fresh instance with only serialized managed fields copied, so the
            // clipboard object itself is never placed in the array.
            var tempObj = Activator.CreateInstance(type) as NodeComponent;
            EditorUtility.CopySerializedManagedFieldsOnly(component, tempObj);
            item.IsActive = isNode;
            item.IsLinked = isExtended;
            item.Component = tempObj;
            
            // Reached only when the filter accepted the wrapper type directly; the serialized
            // references under the new element are then cleared through
            // ManagedReferenceEditorUtility.
            switch (tempObj)
            {
                case ExtendedComponent _:
                    ManagedReferenceEditorUtility.ClearSerializedReferences(item.ReferenceProperty);
                    break;
            }

            // Rows are rebuilt before wires are reconnected; for a wrapped component
            // item.ReferenceProperty is the nested property, so wires attach to the inner
            // component.
            RefreshList();

            // copy all wires attached to this new component from the copied object
            OwnerEditor.GraphEditor.ReconnectWiresFromProperty(OwnerEditor, item.ReferenceProperty, obj, wires);

            item.Dispose();
        }

        /// <summary>
        /// add the given node component instance to this list without copying it or its wires
        /// </summary>
        /// <param name="index">insert position</param>
        /// <param name="component">component to add</param>
        /// <param name="isNode"></param>
        /// <param name="isExtended">is this component serialized in a extended component class</param>
        internal void InsertComponentSilently(int index, NodeComponent component, bool isNode, bool isExtended)
        {
            // Same slot and wrapping logic as InsertComponent, but stores the given instance as
            // is, with no copy and no wire reconnection, and makes no Update or
            // ApplyModifiedProperties calls of its own.
            if (component == null)
                return;

            if (index < 0)
                index = ComponentsProperty.arraySize++;
            else
                ComponentsProperty.InsertArrayElementAtIndex(index);

            var item = PooledPropertyEditor<ComponentItem>.Get(ComponentsProperty.GetArrayElementAtIndex(index));

            var type = component.GetType();
            if (!ComponentFilter.HasComponentType(type))
            {
                if (component is ExtendedComponent extendedComponent)
                {
                    component = extendedComponent.GetComponent();
                    type = component.GetType();
                }

                if (ComponentFilter.TryAddNodeComponent(type, item))
                {
                    item.IsActive = isNode;
                    item.IsLinked = isExtended;
                    var extendedProp = item.ReferenceProperty;
                    item.Dispose();
                    item = PooledPropertyEditor<ComponentItem>.Get(extendedProp.FindPropertyRelative(ExtendedComponent.ComponentFieldName()));
                    isNode = true;
                    isExtended = true;
                }
            }

            item.IsActive = isNode;
            item.IsLinked = isExtended;
            item.Component = component;

            RefreshList();

            item.Dispose();
        }
    }
}
