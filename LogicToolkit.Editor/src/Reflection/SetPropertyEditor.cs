/*
 * Editor for set-property scripts. It reports a blocking issue when the member needs a by-ref
 * script or is an instance member of a value type.
 */
using Connectors;
using Controls;
using LogicToolkit.ScriptGenerator.Core;

namespace Reflection
{
    class SetPropertyEditor : ComputableScriptField<SetPropertyScript>
    {
        public SetPropertyEditor(ScriptItem item) : base(item)
        {
        }

        protected override bool HasBlockingIssue()
        {
            if (GeneratorHelper.NeedsByRefScript(Item.Member))
                return true;

            return !Script.Member.IsStatic && Script.Member.DeclaringType.IsValueType;
        }
    }
}
