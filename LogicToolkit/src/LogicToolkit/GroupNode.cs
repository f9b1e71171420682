/*
 * A manually resizable layout node that only carries a tint color, white by default. Its static
 * members give a StringTable key and the color field's serialized name.
 */
using System;
using System.Runtime.CompilerServices;
using Internal;
using EncodedStrings;
using UnityEngine;

namespace LogicToolkit
{
    [System.Serializable][Resize(ResizeMode.Manual, ResizeMode.Manual)][AssetGuid("")][ClassOnly]
    internal sealed class GroupNode : OrganizeNodeBase
    {
        internal static string GroupKey = StringTable.GetString116();

        [SerializeField]
        private Color _Color = Color.white;
        internal static string GetColorFieldName() => nameof(_Color);
    }
}
