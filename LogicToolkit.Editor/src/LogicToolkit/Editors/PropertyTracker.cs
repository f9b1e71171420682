/*
 * An element whose only job is to attach a PanelAttachManipulator, which is given the property and
 * the changed callback.
 */
using System;
using Controls;
using UnityEditor;
using UnityEngine.UIElements;

namespace LogicToolkit.Editors
{
    public class PropertyTracker : VisualElement
    {
        public PropertyTracker(SerializedProperty property, Action<SerializedProperty> changed)
        {
            this.AddManipulator(new PanelAttachManipulator(property, changed));
        }
    }
}
