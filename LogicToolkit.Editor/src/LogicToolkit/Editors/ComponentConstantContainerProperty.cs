/*
 * Finds the serialized sub-property that stores which way a component constant is supplied. The
 * field's name comes from ComponentConstantContainer's GetTypePropertyName. Throws
 * ArgumentNullException when the property is null.
 */
using System;
using JetBrains.Annotations;
using UnityEditor;
using UnityEngine;

namespace LogicToolkit.Editors
{
    public class ComponentConstantContainerProperty : ConstantContainerProperty
    {
        [NotNull][Pure]
        public static SerializedProperty GetConstantTypeProperty([NotNull] SerializedProperty property)
        {
			#region Preconditions

            if (property == null) { throw new ArgumentNullException(nameof(property)); }

            #endregion

            // The closed type ComponentConstantContainer<Component> only supplies the name, which
            // the code takes as the same for every component type.
            return property.FindPropertyRelative(ComponentConstantContainer<Component>.GetTypePropertyName());
        }
    }
}
