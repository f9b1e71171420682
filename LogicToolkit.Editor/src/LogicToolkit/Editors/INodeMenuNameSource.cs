using System;

namespace LogicToolkit.Editors
{
    /// <summary>
    /// A menu that builds its own node items, so a menu creator hands item creation over to it.
    /// </summary>
    internal interface INodeMenuNameSource
    {
        AdvancedMenuItem CreateItem(string path, Type type, ITypeMenuContext context);

        AdvancedMenuItem CreateItem(string path, Type type, ITypeMenuContext context, MenuNameType menuNameType);
    }
}
