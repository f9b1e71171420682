/*
 * Connects a port being dragged in the graph editor to a matching port on a target node, acting as
 * a FieldAssignor that matches port fields by type and wire compatibility. MatchField and
 * IsAssignableType decide which fields count. TryAssignProperty resolves the target port, checks
 * that the two ends can connect, orders source and destination by the dragged port's PortType and
 * creates the wire, passing ConvertNodePos for any conversion node. As an IGraphEditorHandler it
 * also filters script keys by data type. HandleAsync reattaches the GraphEditor and rebuilds
 * PortField from the stored property path, waiting for that port field to appear if it is not yet
 * in the view.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using Controls;
using Localization;
using LogicToolkit.UnityEditorBridge;
using Metadata;
using PropertyDrawers;
using UnityEditor;
using UnityEngine;

namespace LogicToolkit.Editors
{
    [Serializable]
    public class PortFieldAssignor :
        FieldAssignor,
        IGraphEditorHandler
    {
        /// <summary>
        /// Only the property path below is marked for Unity serialization, and HandleAsync restores
        /// this reference from it.
        /// </summary>
        private PortField _portField;
        [SerializeField] private String _PortPropertyPath;

        public GraphEditor GraphEditor { get; internal set; }

        public PortField PortField
        {
            get => _portField;
            internal set
            {
                // The value must not be null, because its property path is read at once to keep
                // _PortPropertyPath in step.
                _portField = value;
                _PortPropertyPath = _portField.Property.propertyPath;
            }
        }

        public PortConnector PortConnector
        {
            // Null while no PortField has been set or restored.
            get => this.PortField?.PortConnector;
        }

        public PortType PortType { get; internal set; }

        public Vector2 ConvertNodePos { get; internal set; }

        internal override Boolean IsAssigned() => true;

        private protected override Boolean IsAssignableType(Type type)
        {
            // Primitives, strings and Unity objects are always accepted.
            if (type.IsPrimitive || type == typeof(String) || typeof(UnityEngine.Object).IsAssignableFrom(type))
            {
                return true;
            }

            String assemblyName = type.Assembly.GetName().Name;
            // Types are also accepted when their assembly is neither one fixed name from the
            // string table nor listed in AssemblyRegistry. Types from that fixed assembly or from
            // a registered one return false.
            if ((assemblyName != StringTable.GetString9()) && !AssemblyRegistry.HasAssembly(assemblyName))
            {
                return true;
            }

            return false;
        }

        private protected override FieldAssignor.FoundType MatchField(Type type, FieldInfo fieldInfo)
        {
            // Only port types are candidates. A port type is Found when the dragged connector can
            // take a wire of that type for this PortType, and NotAssignable otherwise. Any other
            // type is DifferentType.
            Boolean isValueImplementThisProp = typeof(PortBase).IsAssignableFrom(type);
            if (isValueImplementThisProp)
            {
                if (this.PortConnector.CanConnectWireType(type, this.PortType))
                {
                    return FoundType.Found;
                }

                return FoundType.NotAssignable;
            }

            return FoundType.DifferentType;
        }

        private protected override Boolean TryAssignProperty(Type type, SerializedProperty property, Boolean isApplyModifiedProperties)
        {
            // Fails when the property belongs to no node editor in the current graph. That editor
            // is needed later for the connectability check.
            if (!this.GraphEditor.TryGetNodeEditorFromProperty(property, out NodeEditor nodeEditor))
            {
                return false;
            }

            FieldInfo fieldInfo = ScriptAttributeUtilityBridge.GetFieldInfoFromProperty(property, out Type fieldType);
            // A non-port field is accepted only for data connectors on managed-reference values of
            // the three variable nodes. It is then redirected to that node's port property: the
            // property named by GetVariablePropertyName for a get, the input port under the
            // variable field for a set, and a fixed relative path for the change event.
            if (!typeof(PortBase).IsAssignableFrom(fieldType))
            {
                if (this.PortConnector is IDataPortConnector &&
                    property.propertyType == SerializedPropertyType.ManagedReference)
                {
                    if (property.managedReferenceValue is GetVariableCompute)
                    {
                        property = property.FindPropertyRelative(GetVariableCompute.GetVariablePropertyName());
                    }
                    else if (property.managedReferenceValue is SetVariableAction)
                    {
                        SerializedProperty inputFieldProperty = property.FindPropertyRelative(SetVariableAction.GetVariablePropertyName());
                        property = InputFieldBaseProperty.GetInputPortProperty(inputFieldProperty);
                    }
                    else if (property.managedReferenceValue is ChangeVariableEvent)
                    {
                        property = property.FindPropertyRelative(StringTable.GetString130());
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }

            // The connector for the resolved property comes wrapped in a pooled handle that is
            // disposed when the using block ends, so connector is used only inside the block.
            using (PooledObject<PortConnector> field = this.GraphEditor.GetPortConnector(property, out PortConnector connector))
            {
                // Returns false without touching the graph when the pair is rejected. The dragged
                // port's node editor is taken from its own node view.
                if (this.PortConnector.IsConnectable(this.GraphEditor, this.PortField.GetNodeView().GetEditor(), nodeEditor,
                    connector, this.PortType) == false)
                {
                    return false;
                }

                PortConnector sourceConnector = null;
                PortConnector destinationConnectror = null;
                // The dragged port's role decides the wire direction: an input drag makes the
                // found port the source, and Output or Reroute makes it the destination.
                switch (this.PortType)
                {
                    case PortType.Input:
                        destinationConnectror = this.PortConnector;
                        sourceConnector = connector;
                        break;
                    case PortType.Output:
                    case PortType.Reroute:
                        destinationConnectror = connector;
                        sourceConnector = this.PortConnector;
                        break;
                }

                // Once the endpoints are ordered the wire is created, and from here the method
                // reports success.
                this.GraphEditor.CreateConvertNodeIfNesessaryAndConnectWire(sourceConnector, destinationConnectror,
                    ConvertNodePos);
            }

            return true;
        }

        Boolean IGraphEditorHandler.CanHandle(ScriptKey scriptKey)
        {
            {
                // Connectors without data accept any script key; for data, an input drag needs a
                // matching accessor and an output drag needs a compatible type.
                if (!(this.PortConnector is IDataPortConnector dataPortConnector))
                {
                    return true;
                }

                System.Type dataType = dataPortConnector.DataType;
                switch (this.PortType)
                {
                    case PortType.Input:
                        return GeneratorHelper.HasTypeCompatibleAccessor(scriptKey.Target, scriptKey.ScriptKind,
                            dataType);
                    case PortType.Output:
                    case PortType.Reroute:
                        return GeneratorHelper.IsCompatibleWithType(scriptKey.Target, scriptKey.ScriptKind,
                            dataType, null);
                }

                return false;
            }
        }

        Task IGraphEditorHandler.HandleAsync(GraphEditor graphEditor)
        {
            // The editor is stored first because both the port lookup and the listener path go
            // through it.
            this.GraphEditor = graphEditor;
            // If the port field is already in the view, the handler is ready at once.
            _portField = graphEditor.GetGraphView().FindPortFieldByPath(this._PortPropertyPath);
            if (_portField != null)
            {
                return Task.CompletedTask;
            }

            return EnsureNodeViewPortIsNotMissing();
        }

        private async Task EnsureNodeViewPortIsNotMissing()
        {
            // The task completes only when a port field whose property path equals the stored path
            // is reported to the listener. The listener is removed after that.
            TaskCompletionSource<Boolean> completionSource = new TaskCompletionSource<Boolean>();
            {
                Func<PortField, bool> nodeViewOnPortAttached = (node) =>
                {
                    // Returns true only for the matching field, after recording it and completing
                    // the task. Every other field returns false.
                    if (node.Property.propertyPath == _PortPropertyPath)
                    {
                        this._portField = node;
                        completionSource.SetResult(true);
                        return true;
                    }

                    return false;
                };
                PortFieldPredicateFilter func = new PortFieldPredicateFilter(nodeViewOnPortAttached);
                this.GraphEditor.GetGraphView().AddPortFieldListener(func);
                await completionSource.Task;
                this.GraphEditor.GetGraphView().RemovePortFieldListener(func);
            }
        }

        private class PortFieldPredicateFilter :
            GraphView.IPortFieldListener
        {
            private Func<PortField, bool> _predicate;

            public PortFieldPredicateFilter(Func<PortField, bool> predicate)
            {
                _predicate = predicate;
            }

            public bool HandlePortField(PortField portField)
            {
                // A null predicate answers false.
                return _predicate?.Invoke(portField) ?? false;
            }
        }
    }
}
