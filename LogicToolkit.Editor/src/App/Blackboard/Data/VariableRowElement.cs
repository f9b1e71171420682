/*
 * Draws one row of the blackboard variable list: a type icon and an editable name label bound to a
 * serialized entry. The owning list view supplies selection, its read-only state and the sibling
 * names that keep a renamed variable unique. Bind attaches a row to a variable's property and sets
 * the icon from the variable's managed reference type. When the row is attached to a panel, it
 * hands focus handling of its label to the nearest ancestor that carries the list view item class.
 */
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;
using Controls;
using Metadata;
using LogicToolkit.UnityEditorBridge;

namespace App.Blackboard.Data
{
    internal class VariableRowElement : BindableElement
    {
        public static readonly string RowClass = "blackboard-vars-bindable-variable";
        public static readonly string IconClass = RowClass + "__icon";
        public static readonly string NameFieldClass = RowClass + "__display-name";

        BlackboardVariableListView _Owner;
        Image _Icon;
        EditableLabel _DisplayName;
        /// <summary>
        /// Index is what a mouse press selects in the owner, while listIndex is what the owner
        /// receives when it collects names for the uniqueness check.
        /// </summary>
        public int Index;
        public int listIndex;

        public VariableRowElement(BlackboardVariableListView owner)
        {
            AddToClassList(RowClass);

            _Owner = owner;

            _Icon = new Image {scaleMode = ScaleMode.ScaleToFit};
            _Icon.AddToClassList(IconClass);
            Add(_Icon);

            _DisplayName = new EditableLabel
            {
                bindingPath = Internal.BlackboardEntry.GetNameFieldName()
            };
            _DisplayName.AddToClassList(NameFieldClass);
            _DisplayName.ValueTransform = _OnValidateDisplayName;
            // A read-only owner gets a label that cannot be edited and, further down, no context
            // menu.
            _DisplayName.SetEditable(!owner.IsReadOnly);
            Add(_DisplayName);

            // Registered in the trickle-down phase, so the row selects itself before the name
            // label child handles the same press.
            RegisterCallback<MouseDownEvent>(_OnMouseDown, TrickleDown.TrickleDown);
            
            if (!owner.IsReadOnly)
            {
                this.AddManipulator(new ContextualMenuManipulator(_OnContextMenu));
            }
           
            RegisterCallback<AttachToPanelEvent>(_OnAttachedToPanel);
        }

        void _OnAttachedToPanel(AttachToPanelEvent evt)
        {
            var listView = SearchUtility.FindAncestorWithClass(this, BaseListView.itemUssClassName);
            if (listView != null)
            {
                listView.focusable = true;
                // A tab index of -1 lets the item take focus without putting it into the tab
                // order.
                listView.tabIndex = -1;
                _DisplayName.SetFocusSource(listView);
            }
        }
        
        public void RefreshNameField()
        {
            _DisplayName.BeginEdit();
        }
        
        void _OnMouseDown(MouseDownEvent evt)
        {
            _Owner.SelectItem(Index);
        }

        void _OnContextMenu(ContextualMenuPopulateEvent evt)
        {
            var menu = evt.menu;
            // The single menu action starts editing the name label, the same as RefreshNameField.
            menu.AppendAction(ShortcutUtility.GetLocalizedMenuText(Localization.StringTable.GetString53()), _ =>
            {
                RefreshNameField();
            }, _ => DropdownMenuAction.Status.Normal);
        }
        
        public void Bind(VariableDrawer element)
        {
            // Unbind first so that a reused row drops the property it was bound to before.
            this.Unbind();
            this.BindProperty(element.Property);
            // The icon type comes from the managed reference type name. An unresolved name leaves
            // managedType null, and the null type is then passed on to the icon, colour and name
            // helpers.
            ScriptAttributeUtilityBridge.GetTypeFromManagedReferenceFullTypeName(element.ReferenceProperty.managedReferenceFullTypename, out var managedType);
            var type = managedType != null ? TypeDisplayUtility.GetValueType(managedType) : null;
            _Icon.image = MemberIcons.IconForType(type);
            _Icon.tintColor = TypeDisplayUtility.GetTypeColor(type);
            _Icon.tooltip = TypeDisplayUtility.GetTypeName(type, false);
        }
     
        /// <summary>
        /// Runs on each committed edit of the name. ObjectNames.GetUniqueName returns the candidate
        /// unchanged when no sibling has that name, and otherwise a numbered variant, so two
        /// variables never end up with the same name.
        /// </summary>
        string _OnValidateDisplayName(string candidate)
        {
            var names = _Owner.GetVariableNames(listIndex);

            candidate = ObjectNames.GetUniqueName(names, candidate);
            
            return candidate;
        }
    }
}
