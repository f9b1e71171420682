/*
 * Forwards bind and unbind of a menu item's visual element to MenuContext when that context
 * implements IBindItem; otherwise, including when MenuContext is null, both calls do nothing.
 */
using LogicToolkit.Editors;
using Reflection;
using UnityEngine.UIElements;


namespace Connectors
{
    class ItemBindingAdapter : TypedMenuItem
    {
        public ITypeMenuContext MenuContext;

        #region IBindItem implementation

        public override void OnBindItem(VisualElement element)
        {
            if (MenuContext is IBindItem bindItem)
            {
                bindItem.OnBindItem(element);
            }

        }

        public override void OnUnbindItem(VisualElement element)
        {
            if (MenuContext is IBindItem bindItem)
            {
                bindItem.OnUnbindItem(element);
            }
        }

        #endregion
    }
}
