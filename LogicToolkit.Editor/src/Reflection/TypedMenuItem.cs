/*
 * A menu item that also carries a Type value alongside its display data.
 */
using LogicToolkit.Editors;
using System;

namespace Reflection
{
    internal class TypedMenuItem : AdvancedMenuItem
    {
        public Type ItemType;
    }
}
