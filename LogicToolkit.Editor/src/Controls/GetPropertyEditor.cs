/*
 * Editor for get-property scripts; it adds no rules of its own to its base field.
 */
using Connectors;
using Reflection;
using LogicToolkit.ScriptGenerator.Core;

namespace Controls
{
    class GetPropertyEditor : ComputableScriptField<GetPropertyScript>
    {
        public GetPropertyEditor(ScriptItem item) : base(item)
        {
        }
    }
}
