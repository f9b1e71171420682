/*
 * A badge that shows a blackboard variable's value type as a tinted icon next to the variable's
 * name, on top of a ping overlay that holds the callback passed in. The constructor turns the
 * drawer's managed-reference type name into a Type, maps it to a value type, and uses that value
 * type for both the icon and its tint.
 */
using System;
using Controls;
using Localization;
using LogicToolkit.UnityEditorBridge;
using Metadata;
using UnityEngine;
using UnityEngine.UIElements;

namespace App.Blackboard.Data
{
    internal partial class BlackboardVariableListView : VisualElement
    {
        private class TypeBadge : PingOverlay
        {
            private Image icon;
            private Label nameLabel;
            public int ItemIndex { get; set; }

            public TypeBadge(VariableDrawer drawer, Action callback) :
                base(callback)
            {
                AddToClassList(VariableRowElement.RowClass);
                AddToClassList(StringTable.GetString537());
                // When the type name cannot be resolved, type stays null and valueType is passed
                // as null to both lookups rather than calling GetValueType.
                Type type = null;
                ScriptAttributeUtilityBridge.GetTypeFromManagedReferenceFullTypeName(drawer.ReferenceProperty.managedReferenceFullTypename, out type);
                Type valueType = type != null ? TypeDisplayUtility.GetValueType(type) : null;
                // PickingMode.Ignore on the icon and label keeps them from taking pointer events,
                // so those fall through to the badge itself.
                icon = new Image
                {
                    scaleMode = ScaleMode.ScaleToFit,
                    pickingMode = PickingMode.Ignore,
                    image = MemberIcons.IconForType(valueType),
                    tintColor = TypeDisplayUtility.GetTypeColor(valueType),
                };
                icon.AddToClassList(VariableRowElement.IconClass);
                Add(icon);
                nameLabel = new Label
                {
                    pickingMode = PickingMode.Ignore,
                    text = drawer.Name,
                };
                nameLabel.AddToClassList(VariableRowElement.NameFieldClass);
                Add(nameLabel);
            }
        }
    }
}
