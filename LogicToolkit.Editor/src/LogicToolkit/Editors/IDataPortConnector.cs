/*
 * Exposes a data type, along with a method that recomputes it.
 */
using System;

namespace LogicToolkit.Editors
{
    public interface IDataPortConnector
    {
        Type DataType { get; }
        void UpdateDataType();
    }
}
