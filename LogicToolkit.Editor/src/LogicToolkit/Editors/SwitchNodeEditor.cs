/*
 * Draws the switch node in the graph editor. A type picker in the node's control row chooses the
 * switched value type, and a container in the node body lists the fields of a case table stored as
 * a managed reference. OnSetupElement wires the picker and must run before OnSetupContents, which
 * reads m_CasePropertiesProperty. Changing the type replaces the whole table with a new
 * SwitchTable<,,> instance, which keeps each case's and the default's outgoing wire ids and drops
 * wires on the typed inputs. While the node view is in a panel, editor updates, undo/redo and
 * play-mode changes poll the table reference and rebuild the body when it has been swapped.
 */
using LogicToolkit.UnityEditorBridge;
using Controls;
using System;
using System.Collections.Generic;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;

namespace LogicToolkit.Editors
{
    [CustomNodeEditor(typeof(SwitchNode))]
    sealed class SwitchNodeEditor : ExecuteNodeEditor
    {
        /// <summary>
        /// Serialized property of the case table; its managedReferenceValue is replaced whenever
        /// the type changes.
        /// </summary>
        SerializedProperty m_CasePropertiesProperty;
        VisualElement m_CasePropertiesContainer;

        SerializableTypeField m_TypeField;
        SerializableTypeProperty m_TypeProperty;
        /// <summary>
        /// The last table instance drawn, compared by reference in CheckCaseProperties so the body
        /// is rebuilt only after the table object itself changes.
        /// </summary>
        object m_OldCaseProperties;

        protected override void OnSetupElement()
        {
            base.OnSetupElement();

            var typePathProperty = NodeProperty.FindPropertyRelative(SwitchNode.TitleKey());
            m_TypeProperty = new SerializableTypeProperty(typePathProperty);
            m_TypeField = new SerializableTypeField
            {
                style =
                {
                    marginTop = -1,
                    marginBottom = -2,
                }
            };
            // The manipulator is given the type path property and OnTypePropertyChanged, which
            // copies the stored type back into the picker.
            var panelAttachManipulator = new PanelAttachManipulator(typePathProperty, OnTypePropertyChanged);
            m_TypeField.AddManipulator(panelAttachManipulator);
            m_TypeField.RegisterValueChangedCallback(OnTypeChanged);
            // SetValueWithoutNotify shows the stored type without raising a ChangeEvent, so
            // OnTypeChanged does not run during setup and the table is not recreated.
            m_TypeField.SetValueWithoutNotify(m_TypeProperty.RawValue);
            GetNodeView().GetControlRow().Add(m_TypeField);

            // Both paths go to AddIgnoreProperty; the type is edited through m_TypeField, and the
            // table through the container built in OnSetupContents and UpdateCaseProperties.
            AddIgnoreProperty(m_TypeProperty.Property.propertyPath);

            m_CasePropertiesProperty = NodeProperty.FindPropertyRelative(SwitchNode.MenuKey());
            AddIgnoreProperty(m_CasePropertiesProperty.propertyPath);

            // The global subscriptions are tied to panel attach and detach, so they are added and
            // removed in pairs and stop once the view leaves the panel.
            GetNodeView().RegisterCallback<AttachToPanelEvent>(OnAttachToPanel);
            GetNodeView().RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
        }

        void OnAttachToPanel(AttachToPanelEvent evt)
        {
            EditorApplication.update += CheckCaseProperties;
            EditorApplication.playModeStateChanged += OnPlaymodeStateChanged;
            Undo.undoRedoPerformed += CheckCaseProperties;
        }

        void OnDetachFromPanel(DetachFromPanelEvent evt)
        {
            EditorApplication.update -= CheckCaseProperties;
            EditorApplication.playModeStateChanged -= OnPlaymodeStateChanged;
            Undo.undoRedoPerformed -= CheckCaseProperties;
        }

        void OnPlaymodeStateChanged(PlayModeStateChange change)
        {
            CheckCaseProperties();
        }

        void CheckCaseProperties()
        {
            // Undo, redo or a play-mode change can replace the managed reference object. A
            // reference comparison on every editor update detects that cheaply, and an unchanged
            // instance returns without touching the UI.
            var casePropertiesObj = m_CasePropertiesProperty.managedReferenceValue;
            if (casePropertiesObj == m_OldCaseProperties)
            {
                return;
            }

            m_OldCaseProperties = casePropertiesObj;
            UpdateCaseProperties();
        }

        static long GetEventId(SerializedProperty casePropertyProp)
        {
            // Reads the wire id stored in the first entry of the port's _ports array, or returns
            // -1 when the array is empty.
            var casePortsProp = casePropertyProp.FindPropertyRelative("_ports");
            if (casePortsProp.arraySize > 0)
            {
                var casePortProp = casePortsProp.GetArrayElementAtIndex(0);
                var casePortWireProp = casePortProp.FindPropertyRelative("_wire");
                return casePortWireProp.longValue;
            }

            return -1;
        }

        static void SetEventId(SerializedProperty casePropertyProp, long id)
        {
            var casePortsProp = casePropertyProp.FindPropertyRelative("_ports");
            // An id of -1 means there was no wire, so the freshly created port is left as it is.
            // Otherwise the array is forced to exactly one entry holding the id, with owner set to
            // the target object of the property's serialized object.
            if (id != -1)
            {
                casePortsProp.arraySize = 1;

                var casePortProp = casePortsProp.GetArrayElementAtIndex(0);
                var casePortWireProp = casePortProp.FindPropertyRelative("_wire");
                casePortWireProp.longValue = id;
                var casePortOwnerProp = casePortProp.FindPropertyRelative("owner");
                casePortOwnerProp.objectReferenceValue = casePortOwnerProp.serializedObject.targetObject;
            }
        }

        void OnTypeChanged(ChangeEvent<SerializableType> evt)
        {
            // Update pulls the current object state so that the ids read below match what is
            // stored before anything is overwritten.
            m_CasePropertiesProperty.serializedObject.Update();
            // Field names are looked up through the int instantiation of SwitchTable here and
            // again after the table is replaced.
            var portProp = m_CasePropertiesProperty.FindPropertyRelative(Internal.SwitchTable<int, InputField<int>,
                OutputExecutePort>.ValueLabel());
            // The value port and every case's When input are typed by the switch type, so their
            // wires are deleted. The Then outputs and the default port keep their wire ids, which
            // are carried over below.
            GetNodeView().GetEditor().GraphEditor.DeleteWireFromConnectionProperty(portProp);
            // Restore switch case ids.
            var caseIds = new List<long>();
            var casesProp = m_CasePropertiesProperty.FindPropertyRelative(Internal.SwitchTable<int, InputField<int>, OutputExecutePort>.CaseLabel());
            for (var i = 0; i < casesProp.arraySize; i++)
            {
                var casePropertyProp = casesProp.GetArrayElementAtIndex(i);
                var casePortProp = casePropertyProp.FindPropertyRelative(nameof(Internal.ValuePair<InputField<int>, OutputExecutePort>.Then));
                var portsProp = casePortProp.FindPropertyRelative("_ports");
                // A case whose Then port has no entries stores -1, which keeps the list positions
                // aligned with the case indices.
                var id = GetEventId(casePortProp);
                caseIds.Add(id);
                var whenProp = casePropertyProp.FindPropertyRelative(nameof(Internal.ValuePair<InputField<int>, OutputExecutePort>.When));
                GetNodeView().GetEditor().GraphEditor.DeleteWireFromConnectionProperty(whenProp);
            }

            var defaultPortProp = m_CasePropertiesProperty.FindPropertyRelative(Internal.SwitchTable<int,
                InputField<int>,
                OutputExecutePort>.DefaultLabel());
            var defaultId = GetEventId(defaultPortProp);
            var type = evt.newValue;
            m_TypeProperty.RawValue = type;

            var targetType = type.Type;
            var valueFieldType = InputFieldUtility.GetInputFieldType(targetType);
            var casePropertiesType =
                typeof(Internal.SwitchTable<,,>).MakeGenericType(new[] { targetType, valueFieldType, typeof(OutputExecutePort) });
            // The old table is discarded here, which is why the ids were gathered first. The new
            // instance is SwitchTable<targetType, its input field type, OutputExecutePort> built
            // by Activator.CreateInstance.
            m_CasePropertiesProperty.managedReferenceValue = Activator.CreateInstance(casePropertiesType);
            // Apply ids.
            casesProp = m_CasePropertiesProperty.FindPropertyRelative(Internal.SwitchTable<int, InputField<int>, OutputExecutePort>.CaseLabel());
            // Example: ids [12, -1, 30] with default 7 give three new cases. Cases 0 and 2 get a
            // single port wired to 12 and 30, case 1 stays as created, and the default port gets
            // 7.
            casesProp.arraySize = caseIds.Count;
            for (var i = 0; i < caseIds.Count; i++)
            {
                var casePropertyProp = casesProp.GetArrayElementAtIndex(i);
                var casePortProp = casePropertyProp.FindPropertyRelative(nameof(Internal.ValuePair<InputField<int>, OutputExecutePort>.Then));
                SetEventId(casePortProp, caseIds[i]);
            }
            defaultPortProp = m_CasePropertiesProperty.FindPropertyRelative(Internal.SwitchTable<int,
                InputField<int>,
                OutputExecutePort>.DefaultLabel());
            SetEventId(defaultPortProp, defaultId);

            m_CasePropertiesProperty.serializedObject.ApplyModifiedProperties();
            // Recording the new instance after applying the changes stops the next
            // CheckCaseProperties poll from rebuilding the body a second time.
            m_OldCaseProperties = m_CasePropertiesProperty.managedReferenceValue;

            UpdateCaseProperties();
        }

        protected override void OnSetupContents(NodeContentContainer container)
        {
            base.OnSetupContents(container);

            m_CasePropertiesContainer = new VisualElement();
            container.AddField(m_CasePropertiesProperty, m_CasePropertiesContainer);

            // Seeds the comparison value so that the first poll after setup sees no change.
            m_OldCaseProperties = m_CasePropertiesProperty.managedReferenceValue;
            UpdateCaseProperties();
        }

        void UpdateCaseProperties()
        {
            m_CasePropertiesContainer.Clear();

            // Walks only the direct visible children of the table. NextVisible(true) steps into
            // the table, NextVisible(false) moves across siblings, and the end property (the first
            // one after the table) stops the loop, so a table without visible children yields no
            // fields.
            var child = m_CasePropertiesProperty.Copy();
            var end = m_CasePropertiesProperty.GetEndProperty();
            child.NextVisible(true);
            while (!SerializedProperty.EqualContents(child, end))
            {
                var propertyField = PropertyFieldUtility.CreatePropertyField(child, true, null);
                m_CasePropertiesContainer.Add(propertyField);
                if (!child.NextVisible(false))
                {
                    break;
                }
            }
        }

        void OnTypePropertyChanged(SerializedProperty property)
        {
            // Syncs the picker with changes made elsewhere, without notification, so the table is
            // not recreated.
            m_TypeField.SetValueWithoutNotify(m_TypeProperty.RawValue);
        }
    }
}
