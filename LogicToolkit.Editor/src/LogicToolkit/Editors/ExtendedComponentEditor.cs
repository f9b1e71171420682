/*
 * Edits a component that wraps another component held in a managed reference field. SetupFields
 * fetches a pooled item for that field. If its type resolves, it draws the outer fields through
 * AddComponentFields, then creates a nested editor that draws the wrapped component into the same
 * content view; that editor is chosen by CustomNodeComponentEditor attribute, or is the plain
 * NodeComponentEditor. If the type does not resolve, an error help box describing the missing type
 * is placed at the top instead. OnRelease tears down the nested editor and then disposes the
 * pooled item.
 */
using System;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;
using Localization;
using PropertyDrawers;
using Metadata;
using Controls;

namespace LogicToolkit.Editors
{
    [CustomNodeComponentEditor(typeof(ExtendedComponent), true)]
    internal partial class ExtendedComponentEditor : NodeComponentEditor
    {
        private NodeComponentEditor _ComponentEditor;

        private ComponentItem TargetTypeProperty;

        /// <summary>
        /// Returns the wrapped component rather than the outer one, so subclasses inspect the inner
        /// type. It is null until SetupFields runs.
        /// </summary>
        internal override ComponentItem GetComponent() => TargetTypeProperty;

        protected string GetComponentPath() => TargetTypeProperty.Property.propertyPath;

        protected virtual void AddComponentFields(SerializedProperty property, NodeContentContainer contentContainer)
        {
            // Leaves out the wrapped component's path, whose contents the nested editor created in
            // SetupFields draws.
            contentContainer.AddPropertyFields(property, false, GetComponentPath());
        }

        protected sealed override void SetupFields(SerializedProperty property, NodeContentContainer contentContainer)
        {
            TargetTypeProperty = PooledPropertyEditor<ComponentItem>.Get(property.FindPropertyRelative(ExtendedComponent.ComponentFieldName()));

            Type type = TargetTypeProperty.ReferenceType;
            bool isExtendedType = type != null;
            if (isExtendedType)
            {
                AddComponentFields(property, contentContainer);

                Type editorType = TypeAttributeCache<CustomNodeComponentEditor, NodeComponentEditor>.GetAttributedType(type) ?? typeof(NodeComponentEditor);
                _ComponentEditor = Activator.CreateInstance(editorType) as NodeComponentEditor;
                // Passing this editor's contentView lets the nested editor add its fields and
                // header items to the same element.
                _ComponentEditor.Initialize(NodeEditor, TargetTypeProperty, contentView);
            }
            else
            {
                HelpBoxElement helpBoxGroup = new HelpBoxElement();
                string message = L10n.Tr(StringTable.GetString561());
                helpBoxGroup.SetText(message);
                helpBoxGroup.SetMessageType(HelpBoxMessageType.Error);

                helpBoxGroup.contentContainer.Clear();
                ManagedReferenceMissingType managedRefMissingType = ManagedReferenceEditorUtility.FindMissingReference(TargetTypeProperty.Property.serializedObject.targetObject,
                    TargetTypeProperty.Id);
                TextField textField = helpBoxGroup.BuildMissingTypeField(managedRefMissingType);
                textField.style.maxWidth = 300;

                contentContainer.Add(helpBoxGroup, FieldPlacement.Top);
            }
        }

        public override void OnRelease()
        {
            base.OnRelease();

            if (_ComponentEditor != null)
            {
                _ComponentEditor.OnRelease();
                _ComponentEditor = null;
            }

            if (TargetTypeProperty != null)
            {
                TargetTypeProperty.Dispose();
                TargetTypeProperty = null;
            }
        }

        public override void OnHeaderContextualMenu(ContextualMenuPopulateEvent e)
        {
            base.OnHeaderContextualMenu(e);
            _ComponentEditor?.OnHeaderContextualMenu(e);
        }
    }
}
