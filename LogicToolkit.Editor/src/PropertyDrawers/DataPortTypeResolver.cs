/*
 * Finds the DataPort<T> type argument for a given type through TypeUtility.
 */
using System;

namespace PropertyDrawers
{
    static class DataPortTypeResolver
    {
        public static Type GetDataPortType(Type dataType)
        {
            return LogicToolkit.TypeUtility.FindFirstGenericTypeArgument(dataType, typeof(LogicToolkit.DataPort<>), true);
        }
    }
}
