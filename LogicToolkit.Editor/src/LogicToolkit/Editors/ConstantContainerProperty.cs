/*
 * Finds the serialized sub-property that holds a constant container's Value. The field name is
 * taken with nameof, so renaming Value keeps this lookup in step.
 */
using System;
using JetBrains.Annotations;
using UnityEditor;
using UnityEngine;

namespace LogicToolkit.Editors
{
    public class ConstantContainerProperty
    {
		[NotNull][Pure]
        public static SerializedProperty GetValueProperty([NotNull] SerializedProperty property)
        {
			#region Preconditions

            if (property == null) { throw new ArgumentNullException(nameof(property)); }

            #endregion

            // Component is used only to close the generic type for nameof, so any type argument
            // gives the same name.
            return property.FindPropertyRelative(nameof(ConstantContainer<Component>.Value));
        }
    }
}
