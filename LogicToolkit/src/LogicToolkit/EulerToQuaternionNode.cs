/*
 * Turns a Vector3 of Euler angles, in degrees, into a Quaternion.
 */
using System;
using UnityEngine;

namespace LogicToolkit
{
    [Serializable]
    internal class EulerToQuaternionNode : ConvertNode
    {
        private static bool Convertible(Type from, Type to)
        {
            return from == typeof(Vector3) && to == typeof(Quaternion);
        }

        protected override void Convert(IInputDataPort input, IOutputDataPort output)
        {
            // When the input yields no Vector3, the output keeps its previous value.
            if (input.TryGetValue<Vector3>(out var value))
            {
                output.TrySetValue(Quaternion.Euler(value));
            }
        }
    }
}
