/*
 * Creates a node component of a chosen type, writes it into a serialized field of the edited node,
 * and then tells field assignment which serialized property to fill. Initialize copies the
 * binding's item type, field group, resolver and handler, and it must run before the other
 * methods. ResolveSourceProperty does the writing. GetDefPropertyAndFieldType finds the same
 * location again for the target and assignor lookups, going through a wrapper's inner component
 * when the resolver reports a wrapper type.
 */
using System;
using System.Reflection;
using LogicToolkit;
using LogicToolkit.Editors;
using Metadata;
using PropertyDrawers;
using UnityEditor;

namespace Connectors
{
    class NodeComponentPropertyDrawer : FieldMenuCreator
    {
        public Type ComponentType;
        FieldGroupInfo fieldGroup;
        FieldBindingBase fieldHandler;
        internal global::Reflection.FieldBinding Resolver;

        public string TargetFieldName => fieldGroup.Group.FieldName;
        public bool IsArray => fieldGroup.IsCollection;

        public void Initialize(Type type, PropertyDrawers.FieldBinding binding)
        {
            ItemType = binding.FieldType;
            ComponentType = type;
            fieldGroup = binding.FieldInfo;
            Resolver = binding.Descriptor;
            fieldHandler = binding.Handler;
        }

        protected override SerializedProperty ResolveSourceProperty(SerializedProperty editComponentsProperty)
        {
            SerializedProperty itemProperty = editComponentsProperty.FindPropertyRelative(TargetFieldName);
            if (IsArray)
            {
                // Grows the array by one and edits element 0, the index GetDefPropertyAndFieldType
                // also reads; changing one index means changing both.
                itemProperty.arraySize += 1;
                itemProperty = itemProperty.GetArrayElementAtIndex(0);
            }

            using var _ = PooledPropertyEditor<ComponentItem>.Get(itemProperty, out var link);
            var linkObj = link;
            // When the resolver adds a wrapper, the outer item is marked active and linked, and
            // the new component goes into the wrapper's inner component field instead.
            if (Resolver.TryAddNodeComponent(ComponentType, link))
            {
                link.IsActive = true;
                link.IsLinked = true;

                var extProp = link.ReferenceProperty;
                linkObj = PooledPropertyEditor<ComponentItem>.Get(extProp.FindPropertyRelative(ExtendedComponent.ComponentFieldName()));
            }

            // Needs a parameterless constructor; if ComponentType is not a NodeComponent, the cast
            // yields null and null is stored as the component.
            var componentScript = Activator.CreateInstance(ComponentType) as NodeComponent;

            linkObj.IsActive = true;
            linkObj.IsLinked = true;
            linkObj.Component = componentScript;

            // Only compute nodes get a default recompute mode, taken from the component type's
            // DefaultRecomputeModeAttribute; the enum's numeric value is written as the enum
            // index.
            if (ItemType == typeof(ComputeNode))
            {
                var attr = Core.AttributeCache.GetAttribute<DefaultRecomputeModeAttribute>(ComponentType);
                if (attr != null)
                {
                    var recomputeProp = editComponentsProperty.FindPropertyRelative(ComputeNode.RecomputeModeFieldName());
                    recomputeProp.enumValueIndex = (int)attr.RecomputeMode;
                }
            }

            return linkObj.ReferenceProperty;
        }

        /// <summary>
        /// Mirrors the layout from ResolveSourceProperty: element 0 for arrays, and the wrapper's
        /// inner component when FindComponentType returns a type.
        /// </summary>
        void GetDefPropertyAndFieldType(SerializedProperty editComponentsProperty, out SerializedProperty item, out SerializedProperty itemLink, out Type fieldType)
        {
            SerializedProperty itemProperty = editComponentsProperty.FindPropertyRelative(TargetFieldName);
            if (IsArray)
            {
                itemProperty = itemProperty.GetArrayElementAtIndex(0);
            }

            item = ManagedReferenceEditor<ComponentItem>.FindReferenceProperty(itemProperty);
            
            // itemLink equals item unless FindComponentType reports a wrapper type, in which case
            // it points at the wrapper's inner component.
            itemLink = item;

            fieldType = Resolver.FindComponentType(ComponentType);
            if (fieldType != null)
            {
                itemLink = ManagedReferenceEditor<ComponentItem>.FindReferenceProperty(item.FindPropertyRelative(ExtendedComponent.ComponentFieldName()));
            }
        }

        protected override SerializedProperty ResolveTargetProperty(SerializedProperty editComponentsProperty)
        {
            GetDefPropertyAndFieldType(editComponentsProperty, out var item, out var itemLink, out var fieldType);
            return item;
        }

        protected override SerializedProperty ResolveAssignorProperty (FieldAssignor assignor, SerializedProperty defProperty, out Func<FieldInfo, bool> ignore)
        {
            ignore = null;
            if (fieldHandler != null)
            {
                // TargetType is set before IsEnabled and IsFieldSupported are read, so the handler
                // judges the component type being created.
                fieldHandler.TargetType = ComponentType;
                if (fieldHandler.IsEnabled)
                {
                    ignore = fieldHandler.IsFieldSupported;
                }
            }

            SerializedProperty destProperty = defProperty;

            // If no field of the item type passes the filter, the filter is dropped and the
            // wrapper's inner component is tried, then the outer item; otherwise defProperty
            // itself is returned.
            if (!assignor.HasAssignableField(ItemType, ignore))
            {
                ignore = null;
                GetDefPropertyAndFieldType(defProperty, out var item, out var itemLink, out var fieldType);

                if (fieldType != null && assignor.HasAssignableField(fieldType, null))
                {
                    destProperty = itemLink;
                }
                else
                {
                    destProperty = item;
                }
            }

            return destProperty;
        }
    }
}
