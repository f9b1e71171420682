/*
 * Builds inspector elements for input fields whose value is either edited in place or supplied by
 * a connected port. InputFieldElementBase places a PortField for the input port inside the field
 * and forwards its ConnectionChanged events to subclasses. InputFieldValueElement edits a plain
 * value with an object field or a constant drawer, or shows a parameter icon when no value
 * property exists; InputFieldContainerElement draws a container property instead. Both take their
 * editor out while the port is connected and put it back when it is disconnected.
 * InputFieldPropertyDrawer works out the declared type, and InputFieldElementUtility.CreateElement
 * picks which element to build from it.
 */
using System;
using Connectors;
using Controls;
using Localization;
using LogicToolkit;
using LogicToolkit.Editors;
using LogicToolkit.UnityEditorBridge;
using LogicToolkit.UnityEditorBridge.Extensions;
using Metadata;
using PropertyDrawers;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;

namespace LogicToolkit.Editors
{
    public abstract class InputFieldElementBase : BaseFieldExt<InputFieldBase>, IDisconnectable
    {
        readonly PortField portField;

        public PortField PortField => portField;

        /// <summary>
        /// Only a real change is applied, and it is mirrored into the port field's label.
        /// </summary>
        public override string Label
        {
            get => base.Label;
            set
            {
                if (base.Label != value)
                {
                    base.Label = value;
                    portField.Label = value;
                }
            }
        }

        internal InputFieldElementBase(SerializedProperty property)
        {
            SerializedProperty portProperty = InputFieldBaseProperty.GetInputPortProperty(property);
            portField = new PortField(portProperty);
            // The port field's own label is hidden but still kept in sync through Label.
            portField.labelElement.style.display = DisplayStyle.None;
            portField.ConfigureField(StringTable.GetString0(), portProperty);
            // ConnectionChanged drives the show and hide of the value editor in subclasses.
            portField.ConnectionChanged += OnConnectionChanged;
            VisualInput.Add(portField);
        }

        protected abstract void OnConnectionChanged(bool isConnection);

        public void Disconnect()
        {
            // Does nothing when the port field is null.
            portField?.Disconnect();
        }
    }
}

namespace Connectors
{
    class InputFieldValueElement : InputFieldElementBase
    {
        /// <summary>
        /// Editor chosen in the constructor; moved into and out of visualValue as the port
        /// disconnects and connects.
        /// </summary>
        readonly VisualElement field;

        readonly SerializedProperty valueProperty;

        readonly VisualElement visualValue;

        readonly Type valueType;

        public override string Label
        {
            get => base.Label;
            set
            {
                if (base.Label != value)
                {
                    base.Label = value;
                    // The new label is also pushed into whichever editor was built; for a
                    // PropertyField, its Label child is updated directly when it already exists.
                    switch (this.field)
                    {
                        case ObjectField objectField:
                            objectField.label = value;
                            break;

                        case PropertyField propertyField:
                            propertyField.label = value;
                            var label = propertyField.Q<Label>(null, PropertyField.labelUssClassName);
                            if (label != null)
                                label.text = value;
                            break;

                        case TextureField textureField:
                            textureField.Label = value;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// label defaults to the property's localized display name and fieldName to InputField's
        /// standard value key.
        /// </summary>
        public InputFieldValueElement(SerializedProperty property, Type valueType, string label, string fieldName = null) : base(property)
        {
            VisualInput.style.flexDirection = FlexDirection.Row;
            VisualInput.style.flexGrow = 1;

            if (label == null)
                label = property.GetLocalizedDisplayName();

            if (fieldName == null)
                fieldName = InputField<int>.GetValueKey();

            this.valueType = valueType;
            // A null result, when fieldName names no child, leads to the icon-only TextureField
            // branch below.
            valueProperty = property.FindPropertyRelative(fieldName);
            if (valueProperty != null)
            {
                if (typeof(UnityEngine.Object).IsAssignableFrom(this.valueType))
                {
                    var objectField = new ObjectField(label)
                    {
                        objectType = this.valueType,
                        style =
                        {
                            flexGrow = 1,
                            flexShrink = 1,
                        },
                    };
                    // The binding manipulator ties the object field to valueProperty.
                    objectField.AddManipulator(new SerializedPropertyBinding<UnityEngine.Object>(valueProperty));
                    objectField.EnableInClassList(alignedFieldUssClassName, GetAligned());
                    objectField.labelElement.tooltip = property.tooltip;
                    field = objectField;
                }
                else
                {
                    var visualElement = ConstantDrawerFactory.CreateDrawerElement(property, valueProperty, label, property.tooltip);
                    visualElement.style.flexGrow = 1;
                    field = visualElement;
                }
            }
            else
            {
                var fieldFieldPropertyDrawer = new TextureField(label)
                {
                    value = MemberIcons.ParameterIcon
                };
                fieldFieldPropertyDrawer.VisualInput.tooltip = L10n.Tr(StringTable.GetString60());
                fieldFieldPropertyDrawer.labelElement.tooltip = property.tooltip;
                fieldFieldPropertyDrawer.ApplyFieldStyles();
                field = fieldFieldPropertyDrawer;
            }
            // visualValue is the slot that OnConnectionChanged fills with field when the port is
            // disconnected.
            visualValue = new VisualElement();
            VisualInput.Add(visualValue);
            ConfigureField(label, property);
            
            // Drag handling is registered only for UnityEngine.Object value types, whose value is
            // an object reference.
            if (typeof(UnityEngine.Object).IsAssignableFrom(this.valueType))
            {
                this.RegisterCallback<DragUpdatedEvent>(this.OnTargetDrag);
                this.RegisterCallback<DragPerformEvent>(this.OnTargetDrag);
            }
        }

        /// <summary>
        /// Only the first dragged object is considered. A GameObject dropped on a Component-typed
        /// field is replaced by its component of that type, and nothing happens if it has none.
        /// Drag-update only sets the cursor mode; on drop, the port is disconnected first, then the
        /// reference is written and applied. The event stops propagating whenever a candidate
        /// reference exists, even when its type does not match.
        /// </summary>
        void OnTargetDrag(IDragAndDropEvent evt)
        {
            UnityEngine.Object reference = DragAndDrop.objectReferences.Length > 0 ? DragAndDrop.objectReferences[0] : null;
            if (reference == null)
                return;
            if (reference is UnityEngine.GameObject gameObject && typeof(UnityEngine.Component).IsAssignableFrom(this.valueType))
                reference = gameObject.GetComponent(this.valueType);
            if (reference == null)
                return;
            if (this.valueType.IsAssignableFrom(reference.GetType()))
            {
                if (evt is DragPerformEvent)
                {
                    this.Disconnect();
                    valueProperty.objectReferenceValue = reference;
                    valueProperty.serializedObject.ApplyModifiedProperties();
                    DragAndDrop.AcceptDrag();
                }
                else
                {
                    DragAndDrop.visualMode = DragAndDropVisualMode.Generic;
                }
            }
            (evt as EventBase).StopPropagation();
        }

        /// <summary>
        /// Connected: the bare label is shown and the editor removed, since the port supplies the
        /// value. Disconnected: the label is hidden, because the editor carries its own, and the
        /// editor is put back.
        /// </summary>
        protected override void OnConnectionChanged(bool isConnection)
        {
            if (isConnection)
            {
                labelElement.style.display = DisplayStyle.Flex;
                field.RemoveFromHierarchy();
            }
            else
            {
                labelElement.style.display = DisplayStyle.None;
                visualValue.Add(field);
            }
        }
    }
}

namespace PropertyDrawers
{
    [CustomPropertyDrawer(typeof(InputFieldBase<>), true)]
    class InputFieldPropertyDrawer : PropertyDrawer
    {
        public override VisualElement CreatePropertyGUI(SerializedProperty property)
        {
            Type valueType;
            // Managed references carry their concrete type name, so the type is read from it;
            // otherwise the declared field type is used, reduced to the element type for arrays
            // and lists.
            if (property.propertyType == SerializedPropertyType.ManagedReference)
            {
                ScriptAttributeUtilityBridge.GetTypeFromManagedReferenceFullTypeName(property.managedReferenceFullTypename, out valueType);
            }
            else
            {
                valueType = fieldInfo.FieldType;
                if (Core.SerializableTypes.IsSupportedCollection(valueType))
                    valueType = TypeUtility.GetArrayOrListElementType(valueType);
            }
            return InputFieldElementUtility.CreateElement(property, valueType, preferredLabel);
        }
    }
}

namespace LogicToolkit.Editors
{
    /// <summary>
    /// Input field whose value lives in a nested container property that is drawn with its
    /// children.
    /// </summary>
    public class InputFieldContainerElement : InputFieldElementBase
    {
        readonly VisualElement field;

        readonly VisualElement visualContainer;

        readonly SerializedProperty containerProperty;

        readonly VisualElement labelArea;

        public override string Label
        {
            get => base.Label;
            set
            {
                if (base.Label != value)
                {
                    base.Label = value;
                    switch (this.field)
                    {
                        case PropertyField propertyField:
                            propertyField.label = value;
                            break;
                    }
                }
            }
        }

        public VisualElement LabelArea => labelArea;

        internal InputFieldContainerElement(SerializedProperty property, string label) : base(property)
        {
            if (label == null)
                label = property.GetLocalizedDisplayName();

            // A row above the input holds the label and the port field; the port field's margins
            // are zeroed so both sit flush in that row.
            labelArea = new VisualElement()
            {
                style =
                {
                    flexDirection = FlexDirection.Row,
                }
            };
            // Inserted at index 0 of the hierarchy so the row renders before the input area.
            hierarchy.Insert(0, labelArea);
            labelArea.Add(labelElement);
            PortField.style.marginTop = 0;
            PortField.style.marginBottom = 0;
            PortField.style.marginRight = 0;
            PortField.style.marginLeft = 0;
            labelArea.Add(PortField);

            containerProperty = InputFieldContainerProperty.GetContainerProperty(property);
            var visualElement = PropertyFieldUtility.CreatePropertyField(containerProperty, true, label);
            visualElement.style.flexGrow = 1;
            visualElement.AddManipulator(new TooltipSetter(property.tooltip));
            field = visualElement;
            visualContainer = new VisualElement();
            VisualInput.Add(visualContainer);
            ConfigureField(label, property);
        }

        /// <summary>
        /// Unlike the value element, the label stays in labelArea in both states.
        /// </summary>
        protected override void OnConnectionChanged(bool isConnection)
        {
            if (isConnection)
            {
                field.RemoveFromHierarchy();
            }
            else
            {
                visualContainer.Add(field);
            }
        }
    }
}

namespace LogicToolkit.Editors
{
    /// <summary>
    /// Helpers that find child properties by the key names the runtime input field types expose.
    /// </summary>
    public class InputFieldBaseProperty
    {
        /// <summary>
        /// Returns the port property of the given <see cref="InputFieldBase"/> property.
        /// </summary>
        public static SerializedProperty GetInputPortProperty(SerializedProperty property)
        {
            return property.FindPropertyRelative(InputFieldBase<int>.GetInputPortKey());
        }
    }

    public class InputFieldProperty : InputFieldBaseProperty
    {
        /// <summary>
        /// Returns the value property of the given <see cref="InputFieldBase"/> property.
        /// </summary>
        public static SerializedProperty GetValueProperty(SerializedProperty property)
        {
            return property.FindPropertyRelative(InputField<int>.GetValueKey());
        }
    }

    public class InputFieldContainerProperty : InputFieldBaseProperty
    {
        /// <summary>
        /// Returns the container property of the given <see cref="InputFieldBase"/> property.
        /// </summary>
        public static SerializedProperty GetContainerProperty(SerializedProperty property)
        {
            return property.FindPropertyRelative(InputField<GameObject, GameObjectConstantContainer>.GetContainerKey());
        }
    }
}

namespace LogicToolkit.Editors
{
    public static class InputFieldElementUtility
    {
        /// <summary>
        /// Types implementing InputField&lt;,&gt; get a container element. All others get a value
        /// element typed by the first generic argument TypeUtility finds for
        /// InputFieldBase&lt;&gt;, editing the child named by TargetFieldNameAttribute or, without
        /// it, the standard value key.
        /// </summary>
        public static InputFieldElementBase CreateElement(SerializedProperty property, System.Type inputType, string label = null)
        {
            if (TypeUtility.IsImplementedTo(typeof(InputField<,>), inputType))
                return new InputFieldContainerElement(property, label);
            
            var valueType = TypeUtility.FindFirstGenericTypeArgument(inputType, typeof(InputFieldBase<>), true);
            
            var targetFieldNameAttribute = Core.AttributeCache.GetAttribute<TargetFieldNameAttribute>(inputType);
            var fieldName = targetFieldNameAttribute?.FieldName ?? InputField<int>.GetValueKey();
            
            return new InputFieldValueElement(property, valueType, label, fieldName);
        }
    }
}
