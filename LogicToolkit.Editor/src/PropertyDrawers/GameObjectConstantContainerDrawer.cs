/*
 * Draws every GameObjectConstantContainer field, including derived types, with a
 * GameObjectConstantElement.
 */
using System;
using JetBrains.Annotations;
using LogicToolkit;
using Reflection;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;
using Object = UnityEngine.Object;

namespace PropertyDrawers
{
    [CustomPropertyDrawer(typeof(GameObjectConstantContainer), true)]
    internal class GameObjectConstantContainerDrawer : PropertyDrawer
    {
        public override VisualElement CreatePropertyGUI(SerializedProperty property)
        {
            // preferredLabel may be null, in which case the element falls back to the property's
            // localized display name.
            return new GameObjectConstantElement(property, this.preferredLabel);
        }
    }
}
