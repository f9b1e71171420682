/*
 * A sealed function graph with no additions of its own; InvokeTaskGraph targets this type.
 */
using System;
using Internal;

namespace LogicToolkit
{
    [Serializable]
    [AssetGuid("")]
    internal sealed class TaskGraph : FunctionGraphBase
    {
    }
}
