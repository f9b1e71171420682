/*
 * Resolves a GameObject or Component input to a component or interface of the output's type, and
 * can add the component when it is missing.
 */
using System;
using EncodedStrings;
using UnityEngine;

namespace LogicToolkit
{
    [Serializable]
    internal sealed class GetComponentNode : ConvertNode
    {
        [SerializeField]
        private bool _Require;
        internal static string ResolveToBaseTypePropertyName() => nameof(_Require);

        internal static string Category => StringTable.GetString17();

        private static bool Convertible(Type from, Type to)
        {
            // Example: GameObject to Rigidbody, or to an interface, passes. A Vector3 source or a
            // string target does not.
            return (from == typeof(GameObject) || from == typeof(UnityEngine.Object) || typeof(Component).IsAssignableFrom(from)) &&
                (typeof(Component).IsAssignableFrom(to) || to.IsInterface);
        }

        protected override void Convert(IInputDataPort input, IOutputDataPort output)
        {
            object value = null;

            if (input.TryGetValue<UnityEngine.Object>(out var oriValue))
            {
                var type = output.GetValueType();
                // An input that is already of the output type is passed through unchanged.
                if (type.IsAssignableFrom(oriValue.GetType()))
                {
                    value = oriValue;
                }
                else
                {
                    // A GameObject is used directly. For a Component, its GameObject is taken, and
                    // Unity's overloaded != rejects destroyed components.
                    GameObject go = null;

                    if (oriValue is GameObject value2)
                    {
                        go = value2;
                    }
                    else if (oriValue is Component comp && comp != null)
                    {
                        go = comp.gameObject;
                    }

                    if (go != null)
                    {
                        var component = go.GetComponent(type);
                        // With _Require set, a missing component is added to the GameObject
                        // instead of yielding null.
                        if (component == null && _Require)
                        {
                            component = go.AddComponent(type);
                        }

                        value = component;
                    }
                }
            }

            // This runs even when nothing resolved, so a failed lookup writes null instead of
            // keeping the previous value.
            output.SetValueObject(value);
        }
    }
}
