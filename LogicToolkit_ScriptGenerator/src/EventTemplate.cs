/*
 * Emits an EventComponent subclass that subscribes to a member when activated and unsubscribes
 * when deactivated. OnActivated resolves the source, stores it in TargetFieldCache, and attaches
 * either OnEvent directly or a generated OnCallback. OnCallback copies the event's arguments into
 * fields and then calls OnEvent. OnDeactivated detaches through the cached reference rather than
 * re-reading TargetField. For a UnityEvent member the cache holds the event object itself and
 * AddListener/RemoveListener are used; otherwise += and -= are applied to the member.
 */
using LogicToolkit.ScriptGenerator.Core;

namespace LogicToolkit.ScriptGenerator
{
    internal class EventTemplate : TemplateBase
    {
        public MemberIdentifier Member;
        public string DeclaringTypeCodingStyleName;
        public bool IsUnityEvent;
        public GenerationField TargetField;
        public GenerationField TargetFieldCache;
        public GenerationArgument[] Arguments;

        protected override string GetBaseType() => "EventComponent";

        protected override void OnGenerateMembers()
        {
            if (!Member.IsStatic)
                WriteDeclareField(TargetField);
            foreach (var argument in Arguments)
                WriteDeclareField(argument.ParameterField);
            // A static plain C# event needs no cache, because it is reached through the type name
            // on both subscribe and unsubscribe.
            if (IsUnityEvent || !Member.IsStatic)
                WriteDeclareField(TargetFieldCache);
            WriteLine(
$@"        protected override void OnActivated()
        {{
            base.OnActivated();");
            if (!Member.IsStatic)
            {
                WriteLine(
$@"            var target = {TargetField.FieldName}.Value;
            if( target == null )
                return;
");
            }

            // The parameterless OnEvent cannot match an event that has arguments. In that case the
            // generated OnCallback, with matching parameters, is subscribed instead.
            var delegateMethod = Arguments.Length > 0 ? "OnCallback" : "OnEvent";
            var instance = Member.IsStatic ? DeclaringTypeCodingStyleName : TargetFieldCache.FieldName;
            if (IsUnityEvent)
            {
                var src = Member.IsStatic ? DeclaringTypeCodingStyleName : "target";
                // The event object may itself be null. Then no listener is added and the cache
                // stays null, so OnDeactivated returns early.
                WriteLine(
$@"            {TargetFieldCache.FieldName} = {src}.{Member.Name};
            if( {TargetFieldCache.FieldName} == null )
                return;
");
                WriteLine($"            {TargetFieldCache.FieldName}.AddListener({delegateMethod});");
            }
            else
            {
                if (!Member.IsStatic)
                    WriteLine($"            {TargetFieldCache.FieldName} = target;");
                WriteLine($"            {instance}.{Member.Name} += {delegateMethod};");
            }

            WriteLine("        }");
            WriteLine();
            if (Arguments.Length > 0)
            {
                Write("        private void OnCallback(");
                for (int i = 0; i < Arguments.Length; ++i)
                {
                    if (i != 0)
                        Write(", ");
                    var argument = Arguments[i];
                    Write(argument.ArgumentDeclarationStatement);
                }
                WriteLine(@")");
                WriteLine(
@"        {");
                foreach (var argument in Arguments)
                {
                    // An out parameter must be assigned before its value is read, so it is set to
                    // default before being copied into its field.
                    if (argument.ArgumentDeclarationStatement.TrimStart().StartsWith("out "))
                        WriteLine($"            {argument.FieldName} = default;");
                    WriteLine($"            this.{argument.ParameterField.FieldName}.SetValue(in {argument.FieldName});");
                }
                WriteLine(
@"            OnEvent();
        }
");
            }
            WriteLine(
$@"        protected override void OnDeactivated()
        {{
            base.OnDeactivated();");
            // A null cache means activation returned early or deactivation already ran, so nothing
            // is removed.
            if (IsUnityEvent || !Member.IsStatic)
            {
                WriteLine(
$@"            if( {TargetFieldCache.FieldName} == null )
                return;
");
            }
            if (IsUnityEvent)
                WriteLine($"            {TargetFieldCache.FieldName}.RemoveListener({delegateMethod});");
            else
                WriteLine($"            {instance}.{Member.Name} -= {delegateMethod};");
            // Clearing the cache drops the reference and makes a repeated OnDeactivated return at
            // the null check.
            if (IsUnityEvent || !Member.IsStatic)
                WriteLine($"            {TargetFieldCache.FieldName} = null;");
            WriteLine(
@"        }");
        }
    }
}
