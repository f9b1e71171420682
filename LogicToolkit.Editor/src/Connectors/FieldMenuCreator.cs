/*
 * Creates a node from a menu entry and optionally applies a FieldAssignor to it. CreateNode adds
 * the node with an initializer that resolves the source property and notifies MenuContext. The
 * initializer also assigns when the assignor is not yet assigned; an already-assigned assignor is
 * applied after the node exists, with useVariableForInput set. SetProperty first lets a
 * port-connecting context wire the node and falls back to FieldAssignor.Assign. Binding calls go
 * to MenuContext when it implements IBindItem. Subclasses can redirect the three Resolve methods
 * to nested properties.
 */
using System;
using System.Reflection;
using LogicToolkit.Editors;
using Reflection;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;

namespace Connectors
{
    internal class FieldMenuCreator : TypedMenuItem
    {
        internal ITypeMenuContext MenuContext = null;

        protected virtual SerializedProperty ResolveSourceProperty(SerializedProperty serializedProperty) => serializedProperty;

        protected virtual SerializedProperty ResolveTargetProperty(SerializedProperty serializedProperty) => serializedProperty;

        /// <summary>
        /// The default passes no field filter to Assign.
        /// </summary>
        protected virtual SerializedProperty ResolveAssignorProperty(FieldAssignor fieldAssignor, SerializedProperty serializedProperty, out Func<FieldInfo, bool> scopedFunc)
        {
            scopedFunc = null;
            return serializedProperty;
        }

        internal NodeEditor CreateNode(GraphEditor graph, Vector2 nodePos, FieldAssignor fieldAssignor = null)
        {
            NodeEditor nodeEditor = graph.AddNodeAtPosition(nodePos, ItemType, true, property =>
            {
                SerializedProperty modifyProperty = ResolveSourceProperty(property);
                MenuContext?.OnCreated(modifyProperty);

                if (fieldAssignor != null && !fieldAssignor.IsAssigned())
                {
                    SetProperty(fieldAssignor, null, property, false);
                }
            });

            if (fieldAssignor != null && fieldAssignor.IsAssigned())
            {
                SetProperty(fieldAssignor, nodeEditor, nodeEditor.NodeProperty, true);
            }

            return nodeEditor;
        }

        void SetProperty(FieldAssignor fieldAssignor, NodeEditor nodeEditor, SerializedProperty property, bool useVariableForInput)
        {
            // Port wiring is tried only when both the assignor and the context support it; if
            // Connect returns false, the method falls through to a plain Assign.
            if (fieldAssignor is PortFieldAssignor portFieldAssignor &&
                MenuContext is IConnectPortToComponentContext connectPortToComponentContext)
            {
                SerializedProperty connectTargetProperty = ResolveTargetProperty(property);
                if (connectPortToComponentContext.Connect(nodeEditor, connectTargetProperty, portFieldAssignor))
                {
                    return;
                }
            }

            SerializedProperty propertyModify = ResolveAssignorProperty(fieldAssignor, property,
                out Func<FieldInfo, bool> scopedFunc);
            // The resolved property must hold a managed reference, because GetType on a null value
            // throws.
            Type propertyType = propertyModify.managedReferenceValue.GetType();
            fieldAssignor.Assign(propertyType, propertyModify, useVariableForInput, scopedFunc);
        }

        public override void OnBindItem(VisualElement element)
        {
            IBindItem bindItem = MenuContext as IBindItem;
            bindItem?.OnBindItem(element);
        }

        public override void OnUnbindItem(VisualElement element)
        {
            IBindItem bindItem = MenuContext as IBindItem;
            bindItem?.OnUnbindItem(element);
        }
    }
}
