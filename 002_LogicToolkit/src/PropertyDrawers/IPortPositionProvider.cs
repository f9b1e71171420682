using LogicToolkit.Editors;
using UnityEngine;

namespace PropertyDrawers
{
    /// <summary>
    /// Maps a node position to a port position for the given port direction.
    /// </summary>
    internal interface IPortPositionProvider
    {
        Vector2 GetPortPosition(Vector2 position, PortType portType);
        Vector2 GetDefaultOffset();
    }
}
