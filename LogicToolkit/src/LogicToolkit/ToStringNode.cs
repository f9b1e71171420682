/*
 * Converts any input to a string using the input port's string form, so an unconnected input
 * produces whatever that port reports.
 */
using System;

namespace LogicToolkit
{
    [Serializable]
    internal sealed class ToStringNode : ConvertNode
    {
        private static bool Convertible(Type from, Type to)
        {
            return to == typeof(string);
        }

        protected override void Convert(IInputDataPort input, IOutputDataPort output)
        {
            var value = input.GetValueString();
            output.TrySetValue(value);
        }
    }
}
