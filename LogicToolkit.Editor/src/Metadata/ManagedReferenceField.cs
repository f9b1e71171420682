/*
 * UI Toolkit field for a managed-reference property, with a type popup on top and the fields of
 * the referenced object below it. The constructor works out the current type from the live value,
 * or from Unity's missing-type record when only a valid reference ID remains. It then shows either
 * the value's fields or an error box describing the missing type. Picking a type in the popup
 * replaces the value with a new instance of that type, copies over the serialized fields that
 * still match, and rebuilds the fields beneath. ManagedReferenceDrawer just wraps this field as a
 * property drawer.
 */
using System;
using System.Reflection;
using LogicToolkit;
using LogicToolkit.Editors;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.Pool;
using UnityEngine.UIElements;
using LogicToolkit.UnityEditorBridge;
using LogicToolkit.UnityEditorBridge.Extensions;

namespace Metadata
{
    internal class ManagedReferenceField : VisualElement
    {
        readonly Controls.SerializableTypePopupField serTypeElem;
        readonly SerializedProperty       prop;
        VisualElement                     valueElem;

        public ManagedReferenceField(SerializedProperty prop, string label)
        {
            this.prop = prop;
            // An explicit label wins; null falls back to the property's localized display name.
            label     = label ?? prop.GetLocalizedDisplayName();
            SerializedProperty valueProp = ManagedReferenceEditor<DefaultSettings>.FindReferenceProperty(this.prop);
            long refId = ManagedReferenceEditor<DefaultSettings>.GetId(this.prop);
            FieldInfo info = ScriptAttributeUtilityBridge.GetFieldInfoFromProperty(valueProp, out _);
            // Three cases follow: a live value; no value but a valid reference ID, which is looked
            // up as a missing type; or neither, which leaves the popup on the default
            // SerializableType.
            object value = valueProp.managedReferenceValue;
            ManagedReferenceMissingType? mrmType = null;
            SerializableType type;
            if (value != null)
            {
                type = new SerializableType(value.GetType());
            }
            else if (Core.SerializableTypes.IsValidReferenceId(refId))
            {
                mrmType = Controls.ManagedReferenceEditorUtility.FindMissingReference(prop.serializedObject.targetObject, refId);
                type = new SerializableType(mrmType.Value.assemblyName, mrmType.Value.namespaceName, mrmType.Value.className);
            }
            else
            {
                type = default;
            }
            serTypeElem = new Controls.SerializableTypePopupField()
                          {
                              Label                   = label,
                          };
            serTypeElem.SetSelectedType(info.FieldType);
            serTypeElem.allowNullType = false;
            this.serTypeElem.labelElement.tooltip = prop.tooltip;
            serTypeElem.ApplyFieldStyles();
            // Set without notifying, so building the field does not run OnTypeChanged and replace
            // the existing value.
            serTypeElem.SetValueWithoutNotify(type);
            serTypeElem.RegisterValueChangedCallback(OnTypeChanged);
            Add(serTypeElem);
            if (value != null)
            {
                // A null result from the helper becomes an empty element, so valueElem is a real
                // child whenever a value exists.
                valueElem = PropertyFieldUtility.CreatePropertyFieldList(valueProp, true, Array.Empty<string>())
                         ?? new VisualElement();
                valueElem.AddToClassList(Foldout.contentUssClassName);
                Add(valueElem);
            }
            else if (mrmType.HasValue)
            {
                valueElem = new VisualElement();
                var helpBox = new Controls.HelpBoxElement();
                string txt = L10n.Tr(Localization.StringTable.GetString316());
                helpBox.SetText(txt);
                helpBox.SetMessageType(HelpBoxMessageType.Error);
                helpBox.contentContainer.Clear();
                var field = helpBox.BuildMissingTypeField(mrmType.Value);
                field.style.maxWidth = 300;

                valueElem.Add(helpBox);
                Add(valueElem);
            }
        }

        void OnTypeChanged(ChangeEvent<SerializableType> evnt)
        {
            // The previous value UI is detached first, so the rebuilt fields are not appended
            // beside stale ones.
            if (valueElem != null)
            {
                valueElem.RemoveFromHierarchy();
                valueElem = null;
            }

            SerializableType type = evnt.newValue;
            SerializedObject obj = prop.serializedObject;
            // Update pulls in the target's current data before the reference is replaced.
            obj.Update();
            using UnityEngine.Pool.PooledObject<DefaultSettings> _ = ManagedReferenceEditor<DefaultSettings>.Get(prop, out var mrProp);
            object oldVal = mrProp.Reference;
            // The chosen type needs a parameterless constructor; otherwise CreateInstance throws.
            object newVal = Activator.CreateInstance(type.Type);
            if (oldVal != null)
            {
                // Matching serialized fields from the old value are copied into the new one, so
                // switching type keeps the data the two types share.
                EditorUtility.CopySerializedManagedFieldsOnly(oldVal, newVal);
            }

            // The setter also runs Refresh, which writes the new managed reference ID into the ID
            // child.
            mrProp.Reference = newVal;

            valueElem = PropertyFieldUtility.CreatePropertyFieldList(mrProp.ReferenceProperty, true, Array.Empty<string>())
                     ?? new VisualElement();
            valueElem.AddToClassList(Foldout.contentUssClassName);
            Add(valueElem);
            
            // Applied last, so the new reference and its ID reach the target object together.
            obj.ApplyModifiedProperties();
        }
    }


    internal class ManagedReferenceDrawer : PropertyDrawer
    {
        public override VisualElement CreatePropertyGUI(SerializedProperty property)
        {
            VisualElement root = new ManagedReferenceField(property, preferredLabel);
            return root;
        }
    }
}
