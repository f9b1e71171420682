/*
 * Lets an element act as a port location and as a target for wire drops. It maps a position for a
 * given PortType and answers drag enter, drop and leave from a PortWireDragger, along with the
 * value type, exclusivity and colour of a drop.
 */
using LogicToolkit.Editors;
using UnityEngine;
using Reflection;

namespace PropertyDrawers
{
    internal interface IPortPositionProvider
    {
        Vector2 GetPortPosition(Vector2 position, PortType portType);
        Vector2 GetDefaultOffset();
        bool CanDrop(PortWireDragger sender);
        void OnDragEnter(PortWireDragger sender);
        void OnDrop(Vector2 mousePosition, PortWireDragger sender);
        void OnDragLeave(PortWireDragger sender);
        System.Type GetDropValueType(PortWireDragger sender);
        bool IsExclusive(PortWireDragger sender);
        bool TryGetPortColor(PortWireDragger sender, out Color color);
    }
}
