using LogicToolkit.Editors;
using App.Blackboard.Data;
using Localization;
using LogicToolkit;
using Metadata;
using Reflection;
using UnityEditor;
using UnityEngine;
using UnityEditor.Search;
using System;


namespace Controls
{
    /// <summary>
    /// Specialized version of <see cref="BasePopupFieldExt{TValueType}"/>.  It shows a menu of the Types in
    /// the derived Type and does not show an editable text field.
    /// </summary>
    internal class SerializableTypePopupField : BasePopupFieldExt<SerializableType>
    {
        /// <summary>
        /// Base type whose runtime subtypes fill the menu; it is not the current value.
        /// </summary>
        private Type _selectedType;

        public Type GetSelectedType() => _selectedType;

        public void SetSelectedType(Type type) => _selectedType = type;

        public bool allowNullType = true;

        #region Constructors

        public SerializableTypePopupField() : base() { }
        public SerializableTypePopupField(string label) : base(label) { }

        #endregion

        internal override Texture2D GetIcon()
        {
            var t = value.Type;
            // A null type with a stored type name means a type that could not be resolved, so a
            // warning icon is shown instead of the None icon.
            if (t == null && !string.IsNullOrEmpty(value.TypeNameValue()))
            {
                return MemberIcons.WarningIcon;
            }

            var content = new GUIContent(t != null ? TypeDisplayUtility.GetTypeName(t, false) : PlaceholderItem.NoneLabel, MemberIcons.IconForTypeKind(t));
            return content.image as Texture2D;
        }

        internal override string GetDisplayText()
        {
            var t = value.Type;
            // For an unresolved type the stored type name is shown so the missing reference stays
            // identifiable.
            if (t == null && !string.IsNullOrEmpty(value.TypeNameValue()))
            {
                return value.TypeNameValue();
            }

            var content = new GUIContent(t != null ? TypeDisplayUtility.GetTypeName(t, false) : PlaceholderItem.NoneLabel, MemberIcons.IconForTypeKind(t));
            return content.text;
        }

        protected override void ShowMenu()
        {
            var menu = new AdvancedMenu();
            menu.SetRootName(L10n.Tr(StringTable.GetString387()));
            // Types marked with HideInTypePopupAttribute, including inherited marks, are left out.
            MenuBuilder.AddItemsByType(menu, GetSelectedType(), t => !t.IsDefined(typeof(HideInTypePopupAttribute), true));

            menu.Show(GUIUtility.GUIToScreenRect(VisualInput.worldBound), MenuItemSelected);
        }

        private void MenuItemSelected(AdvancedMenuItem menuItem)
        {
            if (menuItem is TypedMenuItem classItem)
            {
                // A new SerializableType is assigned rather than editing the current one, so the
                // field sees a value change.
                value = new SerializableType(classItem.ItemType);
            }
        }
    }
}
