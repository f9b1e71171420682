/*
 * Base for one error entry, which builds its own row view for ErrorWindow.
 */
using LogicToolkit.Editors;
using UnityEngine.UIElements;

namespace PropertyDrawers
{
    abstract class ErrorItem
    {
        public abstract VisualElement CreateItemView(ErrorWindow window, int index);
    }
}
