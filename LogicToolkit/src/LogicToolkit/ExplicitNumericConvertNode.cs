/*
 * Converts between numeric types when NumericConversions reports an explicit conversion, copying
 * the value through NumericConversions.TryCopyValue.
 */
using System;
using Core;

namespace LogicToolkit
{
    [Serializable]
    internal sealed class ExplicitNumericConvertNode : ConvertNode
    {
        private static bool Convertible(Type from, Type to) => NumericConversions.IsExplicitConversion(from, to);

        protected override void Convert(IInputDataPort input, IOutputDataPort output)
        {
            NumericConversions.TryCopyValue(input, output);
        }
    }
}
