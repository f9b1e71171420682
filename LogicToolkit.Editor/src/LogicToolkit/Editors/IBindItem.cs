/*
 * Callbacks run as a VisualElement is bound to, and later unbound from, an item.
 */
using UnityEngine.UIElements;

namespace LogicToolkit.Editors
{
    public interface IBindItem
    {
        void OnBindItem(VisualElement element);
        void OnUnbindItem(VisualElement element);
    }
}
