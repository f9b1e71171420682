/*
 * A popup field whose value is one of the types in the Types array. The menu lists each type with
 * its display name and kind icon, and picking one sets the value. A null value shows the None
 * label and the null member icon.
 */
using System;
using Controls;
using LogicToolkit.UnityEditorBridge;
using Metadata;
using Reflection;
using UnityEngine;


namespace LogicToolkit.Editors
{
    /// <summary>
    /// Specialized version of <see cref="BasePopupFieldExt{TValueType}"/>.  It shows a menu of the Types in
    /// the Types array and does not show an editable text field.
    /// </summary>
    public class TypePopupField : BasePopupFieldExt<Type>
    {
        /// <summary>
        /// Read each time the menu opens; null gives an empty menu, and entries keep the array's
        /// order.
        /// </summary>
        public Type[] Types;

        #region Constructors
        public TypePopupField() : this(null) { }
        
        public TypePopupField(string label) : base(label) { }

        #endregion

        internal override Texture2D GetIcon()
        {
            if (value != null)
            {
                return MemberIcons.IconForTypeKind(value);
            }

            return MemberIcons.NullMemberIcon;
        }

        internal override string GetDisplayText()
        {
            if (value != null)
            {
                return TypeDisplayUtility.GetTypeName(value, false);
            }
            else return PlaceholderItem.NoneLabel;
        }

        protected override void ShowMenu()
        {
            var menu = new AdvancedMenu();
            if (Types != null)
            {
                foreach (var type in Types)
                {
                    // Each entry carries its type both as the argument to AddItem and in ItemType,
                    // which MenuItemSelected reads.
                    var item = menu.AddItem<TypedMenuItem>(TypeDisplayUtility.GetTypeName(type, false), type);
                    item.ItemType = type;
                    item.Icon = MemberIcons.IconForTypeKind(type);
                }
            }

            menu.Show(GUIUtility.GUIToScreenRect(VisualInput.worldBound), MenuItemSelected);
        }

        private void MenuItemSelected(AdvancedMenuItem menuItem)
        {
            // Only typed items change the value; other menu items are ignored.
            if (menuItem is TypedMenuItem classItem)
            {
                value = classItem.ItemType;
            }
        }
    }
}
