/*
 * Finds the two compared child properties of a serialized equals evaluator by name, reading the
 * name constants from the closed type EqualsEvaluator<int, InputField<int>> whatever the
 * property's actual generic arguments are.
 */
using Unity.Profiling;
using UnityEditor;

#pragma warning disable CA1812

namespace LogicToolkit.Editors
{
    public class EqualsEvaluatorProperty
    {
        public static SerializedProperty GetValue1Property(SerializedProperty property)
        {
            return property.FindPropertyRelative(EqualsEvaluator<int, InputField<int>>.Value1Label);
        }

        public static SerializedProperty GetValue2Property(SerializedProperty property)
        {
            return property.FindPropertyRelative(EqualsEvaluator<int, InputField<int>>.Value2Label);
        }
    }
}
