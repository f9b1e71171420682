/*
 * Copies an IList<T> input into a one-dimensional T[] output, using the list accessor for T.
 */
using System;
using System.Collections.Generic;

namespace LogicToolkit
{
    [Serializable]
    internal sealed class IListToArrayNode : ConvertNode
    {
        /// <summary>
        /// Example: List&lt;int&gt; to int[] passes. List&lt;int&gt; to long[] fails on element
        /// type, and List&lt;int&gt; to int[,] fails on rank.
        /// </summary>
        private static bool Convertible(Type from, Type to)
        {
            if (!TypeUtility.IsImplementedTo(typeof(IList<>), from))
                return false;

            if (!to.IsArray || to.GetArrayRank() != 1)
                return false;

            var fromElementType = TypeUtility.FindFirstGenericTypeArgument(from, typeof(IList<>), true);
            var toElementType = to.GetElementType();

            return fromElementType == toElementType;
        }

        protected override void Convert(IInputDataPort input, IOutputDataPort output)
        {
            var toType = output.GetValueType();
            var elementType = toType.GetElementType();

            // The element type is taken from the output's array type.
            var accessor = ListAccessorUtility.GetListAccessor(elementType);
            accessor.ToArray(input, output);
        }
    }
}
