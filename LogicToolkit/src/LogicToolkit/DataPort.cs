/*
 * Declares the abstract data port bases, which may only connect through DataWire, plus a generic
 * variant that takes the value type.
 */
using System;
using Internal;

namespace LogicToolkit
{
    [AllowedWireTypes(new Type[] { typeof(DataWire) })]
    [UssClass("data-port")]
    public abstract class DataPort : Port
    {
    }

    public abstract class DataPort<T> : DataPort
    {
    }
}
