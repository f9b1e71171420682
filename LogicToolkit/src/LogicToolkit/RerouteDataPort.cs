/*
 * Reroute point for data wires that passes value-change notifications from its input side on to
 * each data wire on its output side.
 */
using System;
using Internal;
using UnityEngine;

namespace LogicToolkit
{
    [Serializable]
    [AllowedWireTypes(new Type[] { typeof(DataWire) })]
    internal class RerouteDataPort : ReroutePort, IInputDataPortBase
    {
        internal static string DisplayName => EncodedStrings.StringTable.GetString124();

        // Serialized type this reroute accepts; TypeFieldName gives its field name for lookups.
        [SerializeField] private SerializableType _ConnectableType;
        internal static string TypeFieldName() => nameof(_ConnectableType);
        // Called by an incoming DataWire; notifying each outgoing wire lets a change pass through
        // chains of reroutes.
        void IInputDataPortBase.ValueChanged()
        {
            for (int i = 0, count = AsOutputPort().ConnectedWiresCount; i < count; i++)
            {
                if (AsOutputPort().GetConnectedWireAt(i) is DataWire dataWire)
                    dataWire.NotifyValueChanged();
            }
        }
    }
}
