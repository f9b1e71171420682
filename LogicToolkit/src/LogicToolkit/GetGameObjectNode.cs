/*
 * Maps a Component input to the GameObject it is attached to.
 */
using System;
using UnityEngine;

namespace LogicToolkit
{
    [Serializable]
    internal sealed class GetGameObjectNode : ConvertNode
    {
        private static bool Convertible(Type from, Type to)
        {
            return typeof(Component).IsAssignableFrom(from) && to == typeof(GameObject);
        }

        protected override void Convert(IInputDataPort input, IOutputDataPort output)
        {
            // An input that yields no Component leaves the output unchanged.
            if (input.TryGetValue<Component>(out var comp))
            {
                output.TrySetValue(comp.gameObject);
            }
        }
    }
}
