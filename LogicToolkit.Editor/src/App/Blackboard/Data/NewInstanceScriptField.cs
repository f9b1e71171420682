/*
 * Editor field for NewInstanceScript items that uses the recompute controls of
 * ComputableScriptField unchanged.
 */
using Connectors;
using LogicToolkit.ScriptGenerator.Core;
using Reflection;

namespace App.Blackboard.Data
{
    class NewInstanceScriptField : ComputableScriptField<NewInstanceScript>
    {
        public NewInstanceScriptField(ScriptItem item) : base(item)
        {
        }
    }
}
