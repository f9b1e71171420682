/*
 * Script editor placeholder that adds no behaviour beyond its base class.
 */
using Connectors;
using Controls;

namespace Reflection
{
    class GenericPropertyField : ScriptEditorPlaceholder
    {
        public GenericPropertyField(ScriptItem item) : base(item)
        {
        }
    }
}
