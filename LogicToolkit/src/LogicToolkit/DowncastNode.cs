/*
 * Converts a reference value to a more derived class or to an interface, passing the object
 * through unchanged.
 */
using System;
using UnityEngine;

namespace LogicToolkit
{
    [Serializable]
    internal sealed class DowncastNode : ConvertNode
    {
        private static bool Convertible(Type from, Type to)
        {
            if (from == typeof(GameObject) && to.IsInterface)
                return false;

            if (from.IsValueType)
                return false;

            if (to.IsInterface)
                return true;

            if (!to.IsValueType && to.IsSubclassOf(from))
                return true;

            return false;
        }

        protected override void Convert(IInputDataPort input, IOutputDataPort output)
        {
            // When the output is an OutputDataPort<T> and the object is not a T, SetValueObject
            // writes null for reference types.
            var value = input.GetValueObject();
            output.SetValueObject(value);
        }
    }
}
