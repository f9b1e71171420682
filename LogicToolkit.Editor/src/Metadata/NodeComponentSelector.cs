namespace Metadata
{
    using Reflection;
    using System;
    using UnityEditor;
    using UnityEngine.UIElements;

    /// <summary>
    ///   Node component element followed by a drop slot.
    /// </summary>
    internal class NodeComponentSelector : VisualElement
    {
        private readonly NodeComponentElement componentElement;

        private readonly DropSlotElement dropSlot;

        /// <summary>
        /// A value of -1 means no selection, so the drop slot starts at index 0.
        /// </summary>
        private int selectedIndex = -1;

        /// <summary>
        ///   Get the component element.
        /// </summary>
        public NodeComponentElement Component => componentElement;

        /// <summary>
        ///   Index of this selector.
        /// </summary>
        public int SelectedIndex
        {
            get => selectedIndex;
            set
            {
                if (selectedIndex == value) return;
                selectedIndex = value;
                // The drop slot always follows the selected entry, one index after it.
                dropSlot.SlotIndex = selectedIndex + 1;
            }
        }

        /// <summary>
        ///   Create a new selector.
        /// </summary>
        public NodeComponentSelector(NodeComponentList list, Action<int> selectionCallback)
        {
            componentElement = new NodeComponentElement(list.OwnerEditor, list.ComponentFilter) { showHeader = true };
            // The handler reads selectedIndex when it runs, so later changes to SelectedIndex are
            // reported.
            componentElement.AddChangeHandler(() => selectionCallback?.Invoke(selectedIndex));
            Add(componentElement);
            // The drop slot is assigned below and this handler only runs after construction, so it
            // is set by the time the header expands.
            componentElement.HeaderElement.ExpandedChanged += expanded => dropSlot.Active = expanded;
            // The drop slot is only active while the header is expanded.
            dropSlot = new DropSlotElement(list) { SlotIndex = selectedIndex + 1 };
            Add(dropSlot);
        }

        /// <summary>
        ///   Bind the component element to the property.
        /// </summary>
        public void BindProperty(SerializedProperty property)
        {
            componentElement.BindSerializedProperty(property);
        }
    }
}
