/*
 * Adds a recompute-mode control to a ComputeNode's control row and shows the node's embedded
 * component as its body. The attribute lookup uses the component's type, or the wrapped
 * component's type when it is an ExtendedComponent. If that type carries
 * FixedRecomputeModeAttribute, a non-editable icon with a tooltip shows the fixed mode. Otherwise
 * an enum icon field bound to the node's recompute mode lets the user choose one. The embedded
 * component's type is also offered to search.
 */
using App.Blackboard.Data;
using Controls;
using Localization;
using LogicToolkit.Editors.Extensions;
using Metadata;
using PropertyDrawers;
using System;
using System.Collections.Generic;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;

namespace LogicToolkit.Editors
{
    [CustomNodeEditor(typeof(ComputeNode))]
    class ComputeNodeEditor : ComputeNodeBaseEditor
    {
        /// <summary>
        /// Set in OnSetupElement and read later by CreateElement and GetSearchableTypes, so setup
        /// has to run first.
        /// </summary>
        SerializedProperty pollingModeProperty;

        protected override void OnSetupElement()
        {
            base.OnSetupElement();

            pollingModeProperty = NodeProperty.FindPropertyRelative(ComputeNode.ComponentPropertyName());
            var ownerComputeModel = ManagedReferenceEditor<DefaultSettings>.GetReference(pollingModeProperty) as NodeComponent;
            var extendedComponent = ownerComputeModel as ExtendedComponent;
            // The attribute is looked up on the component wrapped by the ExtendedComponent rather
            // than on the wrapper.
            if (extendedComponent != null)
            {
                ownerComputeModel = extendedComponent.GetComponent();
            }
            var type = ownerComputeModel?.GetType();
            FixedRecomputeModeAttribute fixedMode = null;
            // With no component there is no type, fixedMode stays null, and the editable field is
            // shown.
            if (type != null)
            {
                fixedMode = Core.AttributeCache.GetAttribute<FixedRecomputeModeAttribute>(type);
            }
            if (fixedMode != null)
            {
                // Uses the same margins as the editable field below, so both variants sit alike in
                // the control row.
                var image = new RecomputeIcon
                {
                    style =
                {
                    marginTop = -1,
                    marginBottom = -2,
                }
                };
                var mode = fixedMode.RecomputeMode;
                image.Image = EnumIconCache<RecomputeMode>.GetIcon(mode);
                // The tooltip is the mode's enum name split into spaced words by
                // NicifyVariableName, followed by a string-table suffix.
                image.tooltip = $"{ObjectNames.NicifyVariableName(mode.ToString())}{StringTable.GetString700()}";
                GetNodeView().GetControlRow().Add(image);
            }
            else
            {
                var field = new EnumIconField<RecomputeMode>
                {
                    style =
                {
                    marginTop = -1,
                    marginBottom = -2,
                }
                };
                field.BindProperty(NodeProperty.FindPropertyRelative(ComputeNode.RecomputeModeFieldName()));
                GetNodeView().GetControlRow().Add(field);
            }
        }

        public override VisualElement CreateElement()
        {
            var container = new VisualElement();
            // The component is drawn without its own header and bound to the property found during
            // setup.
            var componentElement = new NodeComponentElement(this, null) { showHeader = false };
            componentElement.BindSerializedProperty(pollingModeProperty);
            container.Add(componentElement);
            return container;
        }

        public override void GetSearchableTypes(HashSet<Type> searchTypes)
        {
            base.GetSearchableTypes(searchTypes);

            // This is null when no component is assigned, and then no type is added.
            var currentPollingMode = ManagedReferenceEditor<ComponentItem>.GetReference(pollingModeProperty);
            if (currentPollingMode != null)
                searchTypes.Add(currentPollingMode.GetType());
        }
    }
}
