/*
 * Assigns a chosen function graph to fields that reference one, either directly as a
 * FunctionGraphReference or through a SubGraphCaller. MatchField accepts such fields only when
 * their TargetTypeAttribute admits TargetType. TryResolveSerializedType turns a caller into its
 * inner reference property and appends argument entries for the function's start and return
 * parameters. TryAssignProperty then writes the asset and graph id from Function into the
 * reference.
 */
using System;
using System.Reflection;
using Localization;
using LogicToolkit;
using LogicToolkit.Editors;
using Metadata;
using PropertyDrawers;
using UnityEditor;

namespace Reflection
{
    internal partial class FunctionFieldAssignor :
        FieldAssignor
    {
        /// <summary>
        /// Used only to reach the window's selected target when Function has no asset.
        /// </summary>
        public GraphEditor Editor;
        public Type TargetType;
        /// <summary>
        /// Supplies the asset and graph id written by TryAssignProperty, and the graph whose
        /// parameters are copied.
        /// </summary>
        public Internal.FunctionGraphReference Function;

        internal override Boolean IsAssigned() => false;

        private protected override FieldAssignor.FoundType MatchField(Type type, FieldInfo fieldInfo)
        {
            if (type == typeof(Internal.FunctionGraphReference) || type == typeof(Internal.SubGraphCaller))
            {
                Internal.TargetTypeAttribute attribute =
                    Core.AttributeCache.GetAttribute<Internal.TargetTypeAttribute>(fieldInfo);
                if (attribute != null)
                {
                    Type targetType = attribute.TargetType;
                    // The attribute's type must be TargetType or a base of it. For example, a
                    // field declared for a base class matches a derived TargetType, but not the
                    // reverse.
                    if (targetType.IsAssignableFrom(TargetType))
                    {
                        return FoundType.Found;
                    }
                }

                // A reference field without a fitting attribute is NotAssignable rather than
                // DifferentType.
                return FoundType.NotAssignable;
            }

            return FoundType.DifferentType;
        }

        private protected override Boolean IsAssignableType(Type type)
        {
            // Returns true for primitives, strings, managed-reference holders, ports, value
            // sources, input fields and Unity objects.
            if (type.IsPrimitive ||
                type == typeof(String) ||
                typeof(Core.ManagedReferenceHolder).IsAssignableFrom(type) ||
                typeof(PortBase).IsAssignableFrom(type) ||
                TypeUtility.IsImplementedTo(typeof(Internal.IValueSource<>), type) ||
                typeof(InputFieldBase).IsAssignableFrom(type) ||
                typeof(UnityEngine.Object).IsAssignableFrom(type))
            {
                return true;
            }

            return false;
        }

        private protected override bool TryResolveSerializedType(ref Type type, ref SerializedProperty property)
        {
            // A direct reference needs no change.
            if (type == typeof(Internal.FunctionGraphReference))
            {
                return true;
            }

            if (type == typeof(Internal.SubGraphCaller))
            {
                var secondProperty = property;
                // The property and type are redirected to the caller's inner reference, so later
                // steps treat it like a direct reference.
                property = secondProperty.FindPropertyRelative(StringTable.GetString557());
                type = typeof(Internal.FunctionGraphReference);
                NodeGraph graph = null;

                // The graph comes from the referenced asset when there is one. Otherwise it is
                // looked up by GraphId in the controller of the window's selected target, and it
                // stays null if that target is not a controller host.
                if (Function.Asset != null)
                {
                    graph = ((Internal.IValueSource<NodeGraph>) Function.Asset.GetGraph())?.GetValue();
                }
                else
                {
                    if (Editor.GetEditorWindow().GetSelectedTarget() is Core.IControllerHost logicGraphAsset)
                    {
                        logicGraphAsset.LogicController.TryGetFunctionGraph(Function.GraphId, out graph);
                    }
                }

                // Argument lists are filled only when the graph is a function graph. Otherwise the
                // redirect still succeeds.
                FunctionGraphBase functionGraph = (graph as FunctionGraphBase);
                if (functionGraph != null)
                {
                    FunctionStartNode startNode = functionGraph.GetStartNode();
                    FunctionReturnNode returnNode = functionGraph.GetReturnNode();

                    if (startNode != null)
                    {
                        SerializedProperty sourceParams = secondProperty.FindPropertyRelative(StringTable.GetString544());
                        SerializedProperty arrayProperty = sourceParams.FindPropertyRelative(
                            Internal.IdentifiedList<UniqueId, Core.InputArgument>.Label());
                        // Each start parameter appends an output value item with the same id and
                        // type. arraySize++ yields the old size as the index: with two entries
                        // present, the new one is written at index 2 and the size becomes 3.
                        foreach (Internal.ArgumentBase item in startNode._Parameters)
                        {
                            Int32 index = arrayProperty.arraySize++;
                            SerializedProperty listElementProperty = arrayProperty.GetArrayElementAtIndex(index);
                            using (OutputValueItem proxy = PooledPropertyEditor<OutputValueItem>.Get(listElementProperty))
                            {
                                proxy.SetId(item.Id);
                                proxy.SetTargetType(item.ValueType);
                            }
                        }
                    }

                    if (returnNode != null)
                    {
                        SerializedProperty destinationParams = secondProperty.FindPropertyRelative(StringTable.GetString545());
                        SerializedProperty arrayProperty = destinationParams.FindPropertyRelative(
                            Internal.IdentifiedList<UniqueId, Core.OutputArgument>.Label());
                        // Return parameters likewise append input port items to the destination
                        // list.
                        foreach (Internal.ArgumentBase item in returnNode._Parameters)
                        {
                            Int32 index = arrayProperty.arraySize++;
                            SerializedProperty listElementProperty = arrayProperty.GetArrayElementAtIndex(index);
                            using (var proxy = PooledPropertyEditor<InputPortItem>.Get(listElementProperty))
                            {
                                proxy.SetId(item.Id);
                                proxy.SetTargetType(item.ValueType);
                            }
                        }
                    }
                }

                return true;
            }

            return false;
        }

        private protected override Boolean TryAssignProperty(Type type, SerializedProperty property, Boolean isApplyModifiedProperties)
        {
            if (type == typeof(Internal.FunctionGraphReference))
            {
                // With the flag false, Update and apply are left to the caller, so several writes
                // can share one apply.
                if (isApplyModifiedProperties)
                {
                    property.serializedObject.Update();
                }

                SerializedProperty objectReferenceProperty = property.FindPropertyRelative(StringTable.GetString153());
                // Both the asset and the graph id are written, and a null asset is written as is.
                objectReferenceProperty.objectReferenceValue = Function.Asset;
                SerializedProperty objectPathProperty = property.FindPropertyRelative(StringTable.GetString161());
                objectPathProperty.longValue = Function.GraphId;

                if (isApplyModifiedProperties)
                {
                    property.serializedObject.ApplyModifiedProperties();
                }

                return true;
            }

            // Any other type is not handled here.
            return false;
        }
    }
}
