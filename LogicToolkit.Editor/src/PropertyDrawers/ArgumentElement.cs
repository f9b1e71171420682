/*
 * Shows one function argument in the inspector. With an entry it shows the entry's value editor;
 * without one it shows a placeholder whose menu asks registered providers to create an entry. The
 * value element comes from the subclass, and a warning icon is added when the parameter is missing
 * or its type differs from the entry's type. The icon menus let the user either disconnect the
 * argument, which raises the changed handlers, or reset the entry to the parameter's type and
 * rebuild the value element. Index tracks the entry's position and is updated from the provider's
 * result.
 */
using System;
using Controls;
using Localization;
using LogicToolkit;
using Metadata;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;

namespace PropertyDrawers
{
    internal abstract partial class ArgumentElement<TEntry, TPort> :
        VisualElement 
        where TEntry : ArgumentBase<TEntry>, new()
        where TPort : DataPortWithType
    {
        public const String BaseClassName = "base-argument-element";
        public const String ErrorClassName = "base-argument-element__error";
        /// <summary>
        /// Raised with this element when the user disconnects an argument whose parameter is
        /// missing.
        /// </summary>
        private Action<ArgumentElement<TEntry, TPort>> _cancelMenuRequested;
        /// <summary>
        /// Given the parameter, returns the new index and the created entry. With several providers
        /// only the last one's result is used, as with any multicast delegate.
        /// </summary>
        private Func<Internal.ArgumentBase, (Int32, TEntry)> _createElementRequest;
        private Internal.ArgumentBase _parameter;
        private VisualElement _valueElement;

        protected abstract Type GetTargetType(TEntry entryData);
        protected abstract VisualElement CreateValueElement(TEntry entryData, String name);

        public Int32 Index { get; private set; }

        public void AddValueProvider(Func<Internal.ArgumentBase, (Int32, TEntry)> value) => _createElementRequest += value;

        public void RemoveValueProvider(Func<Internal.ArgumentBase, (Int32, TEntry)> value) => _createElementRequest -= value;

        public void AddChangedHandler(Action<ArgumentElement<TEntry, TPort>> value) => _cancelMenuRequested += value;

        public void RemoveChangedHandler(Action<ArgumentElement<TEntry, TPort>> value) => _cancelMenuRequested -= value;

        public VisualElement ValueElement => _valueElement;

        /// <summary>
        /// entryData picks the first view: non-null shows the value, null shows the add-entry
        /// placeholder. parameter may be null.
        /// </summary>
        public ArgumentElement(Int32 index, TEntry entryData, Internal.ArgumentBase parameter)
        {
            Index = index;
            this.AddToClassList(StringTable.GetString120());
            _parameter = parameter;

            if (entryData != null)
            {
                InitializeReferencedUnityObjectView(entryData);
            }
            else
            {
                InitializeAddNewElementView(parameter);
            }
        }

        private void InitializeAddNewElementView(Internal.ArgumentBase parameter)
        {
            this.AddToClassList(StringTable.GetString121());
            // Without a parameter, a fixed localized name is shown.
            String name = (parameter != null) ? parameter.Name : L10n.Tr(StringTable.GetString122());
            LabelContainer label = new LabelContainer(name);
            MenuIcon menuButton = new MenuIcon
            {
                scaleMode = ScaleMode.ScaleToFit,
                image = MemberIcons.WarningIcon,
                pickingMode = PickingMode.Position,
                tooltip = L10n.Tr(StringTable.GetString123()),
            };
            Add(menuButton);
            Add(label);
            menuButton.menu.AppendAction(L10n.Tr(StringTable.GetString113()), ClearArgument,
                DropdownMenuAction.Status.Normal);

            // Asks the providers for an entry. Index is taken from the result even when no entry
            // comes back, but the placeholder is swapped for the value view only when one does.
            void ClearArgument(DropdownMenuAction action)
            {
                if (_createElementRequest != null)
                {
                    (Int32, TEntry) result = _createElementRequest.Invoke(_parameter);
                    Index = result.Item1;
                    if (result.Item2 != null)
                    {
                        label.RemoveFromHierarchy();
                        menuButton.RemoveFromHierarchy();
                        this.RemoveFromClassList(StringTable.GetString121());
                        InitializeReferencedUnityObjectView(result.Item2);
                    }
                }
            }
        }

        private void InitializeReferencedUnityObjectView(TEntry entryData)
        {
            // originalType is null when there is no parameter. The first branch handles that case,
            // so the type comparison only runs when a parameter exists.
            Type originalType = _parameter?.ValueType;
            String displayName = _parameter != null ? _parameter.Name : L10n.Tr(StringTable.GetString122());
            Type valueType = this.GetTargetType(entryData);
            _valueElement = CreateValueElement(entryData, displayName);

            // A missing parameter takes precedence over a type mismatch, so at most one warning
            // icon is added.
            if (_parameter == null)
            {
                this.AddToClassList(StringTable.GetString121());
                MenuIcon errorIcon = new MenuIcon
                {
                    scaleMode = ScaleMode.ScaleToFit,
                    image = MemberIcons.WarningIcon,
                    pickingMode = PickingMode.Position,
                    tooltip = L10n.Tr(StringTable.GetString124()),
                };
                errorIcon.menu.AppendAction(L10n.Tr(StringTable.GetString125()), DisconnectArgument,
                    DropdownMenuAction.Status.Normal);
                Add(errorIcon);
            }
            else if (valueType != originalType)
            {
                this.AddToClassList(StringTable.GetString121());
                MenuIcon typeIcon = new MenuIcon
                {
                    scaleMode = ScaleMode.ScaleToFit,
                    image = MemberIcons.WarningIcon,
                    pickingMode = PickingMode.Position,
                    tooltip = String.Format(L10n.Tr(StringTable.GetString126()),
                        TypeDisplayUtility.GetTypeName(originalType, false),
                        TypeDisplayUtility.GetTypeName(valueType, false)),
                };
                typeIcon.menu.AppendAction(L10n.Tr(StringTable.GetString127()), ChangeArgumentType,
                    DropdownMenuAction.Status.Normal);
                Add(typeIcon);

                // Disconnects and drops the old value element, then writes the parameter's type
                // into the entry between Update and ApplyModifiedProperties so the change is
                // saved. Last, it builds a new value element for the updated entry.
                void ChangeArgumentType(DropdownMenuAction action)
                {
                    (_valueElement as IDisconnectable)?.Disconnect();
                    _valueElement.RemoveFromHierarchy();
                    typeIcon.RemoveFromHierarchy();
                    this.RemoveFromClassList(StringTable.GetString121());
                    entryData.Property.serializedObject.Update();
                    entryData.SetTargetType(originalType);
                    entryData.Property.serializedObject.ApplyModifiedProperties();
                    _valueElement = this.CreateValueElement(entryData, displayName);
                    Add(_valueElement);
                }
            }

            // The value element is added after any warning icon, so the icon comes first.
            Add(_valueElement);
        }

        private void DisconnectArgument(DropdownMenuAction action)
        {
            (_valueElement as IDisconnectable)?.Disconnect();
            // Handlers receive this element itself.
            _cancelMenuRequested?.Invoke(this);
        }
    }
}
