/*
 * Editor for invoke-method scripts. It reports a blocking issue when the member needs a by-ref
 * script, or when the method is an instance method on a value type, returns anything but void, or
 * takes an out or ref parameter.
 */
using Connectors;
using Reflection;
using LogicToolkit.ScriptGenerator.Core;

namespace Controls
{
    class InvokeMethodEditor : ComputableScriptField<InvokeMethodScript>
    {
        public InvokeMethodEditor(ScriptItem item) : base(item)
        {
        }

        protected override bool HasBlockingIssue()
        {
            if (GeneratorHelper.NeedsByRefScript(Item.Member))
                return true;

            if (Script.Member is MethodIdentifier method)
            {
                if (!method.IsStatic && method.DeclaringType.IsValueType)
                    return true;

                if (method.Return != null && method.Return.ReturnType.FullName != typeof(void).FullName)
                    return true;

                foreach (var parameter in method.Parameters)
                {
                    if (parameter.Modifier == ParameterModifier.Out || parameter.Modifier == ParameterModifier.Ref)
                        return true;
                }
            }

            return false;
        }
    }
}
