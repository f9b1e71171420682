/*
 * Adds a menu entry for Type. When the menu implements INodeMenuNameSource, the menu builds the
 * item itself with the context; otherwise a plain type item is built from TypeMenuInfo.
 */
using System;
using App.Blackboard.Data;
using PropertyDrawers;

namespace LogicToolkit.Editors
{
    public abstract class ComponentMenuCreator : TypeMenuCreator
    {
        protected AdvancedMenuItem AddMenuItem(string menuName, ITypeMenuContext context)
        {
            if (Menu is INodeMenuNameSource menuNameSource)
            {
                return menuNameSource.CreateItem(menuName, Type, context);
            }

            TypeMenuInfo typeMenuInfo = TypeMenuInfo.Get(Type);
            return MenuBuilder.AddTypeItem(Menu, Type, in typeMenuInfo, menuName);
        }

        /// <summary>
        /// On the fallback path, neither context nor menuNameType is used.
        /// </summary>
        protected AdvancedMenuItem AddMenuItem(string menuName, ITypeMenuContext context, MenuNameType menuNameType)
        {
            if (Menu is INodeMenuNameSource menuNameSource)
            {
                return menuNameSource.CreateItem(menuName, Type, context, menuNameType);
            }
            TypeMenuInfo typeMenuInfo = TypeMenuInfo.Get(Type);
            return MenuBuilder.AddTypeItem(Menu, Type, in typeMenuInfo, menuName);
        }
    }
}
