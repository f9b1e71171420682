/*
 * Narrows the fields drawn for an event extended task component. The wrapped component's own path
 * is always skipped, and the result field is skipped too when the wrapped type is marked with
 * HideResultFieldAttribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEditor.UIElements;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;

namespace LogicToolkit.Editors
{
    [CustomNodeComponentEditor(typeof(EventExtendedTaskComponent), true)]
    internal class EventExtendedTaskComponentEditor : ExtendedComponentEditor
    {
        protected override void AddComponentFields(SerializedProperty property, NodeContentContainer contentContainer)
        {
            List<string> ignorePropertyPaths = new List<string>
            {
                GetComponentPath()
            };

            Type resultFieldType = GetComponent().ReferenceType;
            // IsDefined with inherit true also finds the attribute on base types. A null wrapped
            // type yields false, so the result field stays visible.
            bool hideOutput = resultFieldType?.IsDefined(typeof(HideResultFieldAttribute), true) ?? false;
            if (hideOutput)
            {
                SerializedProperty resultFieldProperty = property.FindPropertyRelative(EventExtendedTaskComponent.ResultFieldPropertyName);
                ignorePropertyPaths.Add(resultFieldProperty.propertyPath);
            }

            contentContainer.AddPropertyFields(property, false, ignorePropertyPaths.ToArray());
        }
    }
}
