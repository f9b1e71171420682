/*
 * Builds the inspector for ReceiveEventComponent: the sender field, a port list for the event
 * arguments and, in the header, an event selector. Selection swaps the serialized object scope and
 * map watcher held in shared fields, and the argument ports are rebuilt from the selected event
 * definition. It has no drop handler; its drop filter returns true only when the dropped asset is
 * the object being edited, cast to IControllerHost.
 */
using System.Collections.Generic;
using UnityEditor;
using UnityEngine.UIElements;
using UnityEditor.UIElements;
using UnityEngine;
using Localization;
using PropertyDrawers;
using Metadata;
using Controls;
using Reflection;

namespace LogicToolkit.Editors
{
    [CustomNodeComponentEditor(typeof(ReceiveEventComponent))]
    internal partial class ReceiveEventComponentEditor : NodeComponentEditor
    {
        private SerializedObjectScope _EventInterfaceFile;
        private PanelAttachManipulator _EventNodeRetriever;
        private GraphObjectField _EventSelector;
        private InputPortList connectionsField;

        protected override void SetupFields(SerializedProperty property, NodeContentContainer contentContainer)
        {
            // Keep reference to the component data.
            SerializedProperty componentSerializedObject = property;

            // Draw remaining type fields
            contentContainer.AddPropertyField(componentSerializedObject.FindPropertyRelative(ReceiveEventComponent.GetSenderFieldName()), false);


            // Event Parameters
            SerializedProperty eventMap = componentSerializedObject.FindPropertyRelative(ReceiveEventComponent.GetArgumentsFieldName());
            connectionsField = new InputPortList(eventMap);
            contentContainer.AddField(eventMap, connectionsField);


            // Event Search
            SerializedProperty interfaceIndex = componentSerializedObject.FindPropertyRelative(ReceiveEventComponent.GetEventFieldName());
            _EventSelector = new GraphObjectField(StringTable.GetString0(), interfaceIndex);
            _EventSelector.RegisterCallback<AttachToPanelEvent>(OnAttachToPanel);
            _EventSelector.RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
            _EventSelector.TargetChanged += OnEventSelected;
            // Returns true only when the dropped asset is the very object that holds this
            // component, compared by reference.
            _EventSelector.DropFilter = IsSelfSource;


            GetContentView().HeaderElement.GetContentContainer().Add(_EventSelector);

            void OnAttachToPanel(AttachToPanelEvent evt)
            {
                Object target = _EventSelector.Target;
                UniqueId targetId = _EventSelector.TargetId;
                // Restores the watcher and argument ports from the stored target whenever the
                // selector is attached, with stackCallback false.
                OnEventSelected(target, targetId, false);
            }

            void OnDetachFromPanel(DetachFromPanelEvent evt)
            {
                // The scope acquired on attach is disposed when the selector leaves the panel.
                if (_EventInterfaceFile != null)
                {
                    _EventInterfaceFile.Dispose();
                    _EventInterfaceFile = null;
                }
            }

            bool IsSelfSource(DragDropContext context)
            {
                Core.IControllerHost graphAsset = componentSerializedObject.serializedObject.targetObject as Core.IControllerHost;
                return ReferenceEquals(graphAsset, context.Asset);
            }
        }

        /// <summary>
        /// TargetChanged handler: refreshes the watched asset first, then the argument ports for
        /// the chosen id.
        /// </summary>
        private void OnEventSelected(Object asset, UniqueId instanceId, bool stackCallback)
        {
            OnEventSelected(asset);
            OnEventAssets(asset, instanceId, stackCallback);
        }

        private void OnEventSelected(Object asset)
        {
            // The previous scope and watcher are released before anything new is acquired,
            // including when the new asset is null.
            if (_EventInterfaceFile != null)
            {
                _EventInterfaceFile.Dispose();
                _EventInterfaceFile = null;
            }

            if (_EventNodeRetriever != null)
            {
                _EventNodeRetriever.ClearTarget();
                _EventNodeRetriever = null;
            }

            if (asset != null)
            {
                _EventInterfaceFile = SerializedObjectCache.Acquire(asset);

                SerializedProperty mapProperty = null;
                bool isCustomEvent = asset is Core.IControllerHost;
                // Controller hosts expose the event map under the controller found by
                // FindTargetFieldProperty, and EventInterfaceAsset under its blackboard property.
                // For any other asset mapProperty stays null and nothing is watched.
                if (isCustomEvent)
                {
                    SerializedProperty globalsProperty = LogicEditorWindow.FindTargetFieldProperty(_EventInterfaceFile.SerializedObject);
                    mapProperty = globalsProperty.FindPropertyRelative(LogicToolkit.LogicController.EventInterfaceMapPropertyName);
                }
                else
                {
                    bool isEventContainer = asset is EventInterfaceAsset;
                    if (isEventContainer)
                    {
                        mapProperty = _EventInterfaceFile.SerializedObject.FindProperty(EventInterfaceAsset.GetBlackboardPropertyName());
                    }
                }

                if (mapProperty != null)
                {
                    _EventNodeRetriever = new PanelAttachManipulator(mapProperty, OnPropertyChanged);
                    _EventSelector.AddManipulator(_EventNodeRetriever);
                }
            }

            void OnPropertyChanged(SerializedProperty changedProperty)
            {
                // Uses the selector's current id, so a later change to the map re-reads whichever
                // event is selected at that time.
                OnEventAssets(asset, _EventSelector.TargetId, false);
            }
        }

        /// <summary>
        /// A fresh map comes from CreateNode on each call. When the asset is not INodeFactory or
        /// the id has no definition, SetItems receives null.
        /// </summary>
        private void OnEventAssets(Object asset, UniqueId instanceId, bool stackCallback)
        {
            Internal.FunctionDefinitionMap data = null;
            if (asset is Internal.INodeFactory tableOwner)
            {
                data = tableOwner.CreateNode();
            }

            IReadOnlyCollection<Core.ParameterType> eventInterfaceMap = null;
            if (data != null && data.TryGetById(instanceId, out Internal.FunctionDefinition eventMap))
            {
                eventInterfaceMap = eventMap.GetParameters();
            }

            connectionsField.SetItems(eventInterfaceMap, stackCallback);
        }
    }
}
