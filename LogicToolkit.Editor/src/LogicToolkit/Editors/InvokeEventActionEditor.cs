/*
 * Builds the inspector for InvokeEventAction: an input field for the target player, a list of
 * argument inputs and, in the header, a selector for the event. Picking an event acquires a
 * serialized object for the chosen asset, locates its event map and watches it. It then fills the
 * argument list from the parameters of the definition with the selected id. The serialized object
 * scope and the watcher are shared fields that each new selection releases before acquiring new
 * ones. The scope is also disposed when the selector leaves its panel.
 */
using System.Collections.Generic;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine.UIElements;
using UnityEngine;
using Localization;
using PropertyDrawers;
using Metadata;
using Controls;
using Reflection;

namespace LogicToolkit.Editors
{
    [CustomNodeComponentEditor(typeof(InvokeEventAction))]
    internal partial class InvokeEventActionEditor : NodeComponentEditor
    {
        private SerializedObjectScope _EventInterfaceFile;
        private PanelAttachManipulator _EventNodeRetriever;
        private GraphObjectField _EventSelector;
        private OutputFieldList _EventParameterInputs;

        protected override void SetupFields(SerializedProperty property, NodeContentContainer contentContainer)
        {
            // Event Object
            SerializedProperty assetInstanceIdProperty = property.FindPropertyRelative(InvokeEventAction.GetTargetFieldName());
            // Target values are typed as InputComponent of LogicPlayerBase. This same element is
            // disconnected when a player is dropped on the selector.
            InputFieldElementBase element = InputFieldElementUtility.CreateElement(assetInstanceIdProperty, typeof(InputComponent<LogicPlayerBase>), null);
            contentContainer.AddField(assetInstanceIdProperty, element);

            // Event Parameters
            SerializedProperty eventParametersProperty = property.FindPropertyRelative(InvokeEventAction.GetArgumentsFieldName());
            _EventParameterInputs = new OutputFieldList(eventParametersProperty);
            contentContainer.AddField(eventParametersProperty, _EventParameterInputs);

            // Event Search
            SerializedProperty eventIndexProperty = property.FindPropertyRelative(InvokeEventAction.GetEventFieldName());
            _EventSelector = new GraphObjectField(StringTable.GetString0(), eventIndexProperty);
            // Attach and detach pair up: the scope that attach acquires through OnEventSelected is
            // disposed on detach.
            _EventSelector.RegisterCallback<AttachToPanelEvent>(OnAttachToPanel);
            _EventSelector.RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
            _EventSelector.TargetChanged += OnEventSelected;
            _EventSelector.Dropped += HandleConnection;

            GetContentView().HeaderElement.GetContentContainer().Add(_EventSelector);

            void OnAttachToPanel(AttachToPanelEvent evt)
            {
                Object target = _EventSelector.Target;
                UniqueId targetId = _EventSelector.TargetId;
                // Re-running selection on attach rebuilds the watcher and argument list from the
                // stored target, with stackCallback false.
                OnEventSelected(target, targetId, false);
            }

            void OnDetachFromPanel(DetachFromPanelEvent evt)
            {
                if (_EventInterfaceFile != null)
                {
                    _EventInterfaceFile.Dispose();
                    _EventInterfaceFile = null;
                }
            }

            void HandleConnection(DragDropContext context)
            {
                // Only LogicPlayerBase drops are handled; any other dropped asset leaves the
                // serialized data unchanged.
                if (context.Asset is LogicPlayerBase player)
                {
                    element.Disconnect();
                    SerializedProperty containerProperty = InputFieldContainerProperty.GetContainerProperty(assetInstanceIdProperty);
                    SerializedProperty constantTypeProperty = ComponentConstantContainerProperty.GetConstantTypeProperty(containerProperty);
                    Core.IControllerHost graphAsset = property.serializedObject.targetObject as Core.IControllerHost;
                    // Dropping the graph's own host sets the constant type index to 0 and stores
                    // no object. Any other player sets index 1 and stores that player as the
                    // object reference.
                    if (ReferenceEquals(graphAsset, context.Asset))
                    {
                        constantTypeProperty.enumValueIndex = 0;
                    }
                    else
                    {
                        constantTypeProperty.enumValueIndex = 1;
                        SerializedProperty valueProperty = ConstantContainerProperty.GetValueProperty(containerProperty);
                        valueProperty.objectReferenceValue = player;
                    }
                    // Commits the enum and reference changes to the serialized object.
                    property.serializedObject.ApplyModifiedProperties();
                }
            }
        }

        /// <summary>
        /// Handler for TargetChanged and panel attach: refreshes the watched asset, then the
        /// argument list for the chosen id.
        /// </summary>
        private void OnEventSelected(Object asset, UniqueId instanceId, bool stackCallback)
        {
            OnEventSelected(asset);
            OnEventAssigned(asset, instanceId, stackCallback);
        }

        private void OnEventSelected(Object asset)
        {
            // Releases the previous asset's scope and watcher first, so switching events, or
            // clearing to null, leaves the old map unwatched.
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
                // Controller hosts keep the event map inside the controller found by
                // FindTargetFieldProperty. EventInterfaceAsset keeps it at its blackboard
                // property. Other asset types get no watcher.
                bool isCustomEvent = asset is Core.IControllerHost;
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
                    // When the watched map changes, OnPropertyChanged refills the arguments using
                    // the selector's current id rather than the id from the original selection.
                    _EventNodeRetriever = new PanelAttachManipulator(mapProperty, OnPropertyChanged);
                    _EventSelector.AddManipulator(_EventNodeRetriever);
                }
            }

            void OnPropertyChanged(SerializedProperty changedProperty)
            {
                OnEventAssigned(asset, _EventSelector.TargetId, false);
            }
        }

        /// <summary>
        /// Assets that are not INodeFactory, or whose map has no definition for the id, pass null
        /// to SetItems. Otherwise the definition's parameters become the argument entries.
        /// </summary>
        private void OnEventAssigned(Object asset, UniqueId instanceId, bool stackCallback)
        {
            Internal.FunctionDefinitionMap extData = null;
            if (asset is Internal.INodeFactory tableOwner)
            {
                extData = tableOwner.CreateNode();
            }

            IReadOnlyCollection<Core.ParameterType> parameters = null;
            if (extData != null && extData.TryGetById(instanceId, out Internal.FunctionDefinition interfaceData))
            {
                parameters = interfaceData.GetParameters();
            }

            _EventParameterInputs.SetItems(parameters, stackCallback);
        }
    }
}
