/*
 * Copies an IList<T> input into a List<T> output, using the list accessor for the element type.
 */
using System;
using System.Collections.Generic;

namespace LogicToolkit
{
    [Serializable]
    internal sealed class IListToListNode : ConvertNode
    {
        /// <summary>
        /// Example: int[] to List&lt;int&gt; passes because arrays implement IList&lt;int&gt;.
        /// IList&lt;string&gt; to List&lt;object&gt; fails because the element types must match
        /// exactly.
        /// </summary>
        private static bool Convertible(Type from, Type to)
        {
            if (!TypeUtility.IsImplementedTo(typeof(IList<>), from))
                return false;

            if (!TypeUtility.IsImplementedTo(typeof(List<>), to))
                return false;

            var fromElementType = TypeUtility.FindFirstGenericTypeArgument(from, typeof(IList<>), true);
            var toElementType = TypeUtility.FindFirstGenericTypeArgument(to, typeof(List<>), true);

            return fromElementType == toElementType;
        }

        protected override void Convert(IInputDataPort input, IOutputDataPort output)
        {
            var toType = output.GetValueType();
            // The element type is read from the output's List<> type.
            var elementType = TypeUtility.FindFirstGenericTypeArgument(toType, typeof(List<>), true);

            var accessor = ListAccessorUtility.GetListAccessor(elementType);
            accessor.ToList(input, output);
        }
    }
}
