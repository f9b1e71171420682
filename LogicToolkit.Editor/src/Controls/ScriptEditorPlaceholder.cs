/*
 * Base for the per-script editors shown in the detail view. It keeps the edited item, takes
 * inspector styling through its USS class, and offers an empty Refresh for subclasses to override.
 */
using UnityEditor.UIElements;
using UnityEngine.UIElements;
using Connectors;
using LogicToolkit.ScriptGenerator.Core;

namespace Controls
{
    class ScriptEditorPlaceholder : VisualElement
    {
        public readonly ScriptItem Item;

        public ScriptBase GetScript() => Item.Script;

        public ScriptEditorPlaceholder(ScriptItem item)
        {
            Item = item;
            AddToClassList(InspectorElement.ussClassName);
        }

        public virtual void Refresh()
        {
        }
    }
}
