/*
 * Implemented by objects that expose a single PortField as Port.
 */
using LogicToolkit.Editors;

namespace Metadata
{
    internal interface IPortFieldHost
    {
        PortField Port { get; }
    }
}
