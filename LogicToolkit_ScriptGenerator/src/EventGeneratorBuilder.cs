/*
 * Turns an event-like member into the data an EventGenerator needs by describing the signature
 * that handlers of that member receive. The member's type is taken from the event, field or
 * property symbol. From that type the builder finds a delegate Invoke method: the type's own one
 * for ordinary delegates, or the one behind AddListener's first parameter for Unity event types.
 * Each Invoke parameter becomes an ArgumentInfo. These are passed to Create together with the
 * Unity flag and the event type name.
 */
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using LogicToolkit.ScriptGenerator.Core;
using Microsoft.CodeAnalysis;

namespace LogicToolkit.ScriptGenerator
{
    internal class EventGeneratorBuilder : ScriptGeneratorBuilder
    {
        protected override GeneratorBase Build(CancellationToken token)
        {
            EventScript? eventScript = Script as EventScript;
            MemberIdentifier member = Script.Member;

            INamedTypeSymbol? type = null;

            // SCENARIOS:
            // - eventScript.Member is an event field or class, struct, interface, enum, or event
            // - eventScript.Member is a field (class, struct, interface, enum, or event)
            // - eventScript.Member is a property (class, struct, interface, enum, or event)
            if (MemberSymbol is IEventSymbol eventSymbol)
            {
                type = eventSymbol.Type as INamedTypeSymbol;
            }
            else if (MemberSymbol is IFieldSymbol fieldSymbol)
            {
                type = fieldSymbol.Type as INamedTypeSymbol;
            }
            else if (MemberSymbol is IPropertySymbol propertySymbol)
            {
                type = propertySymbol.Type as INamedTypeSymbol;
            }

            // The Unity decision drives both the name sent to the generator and which route below
            // locates the Invoke signature.
            bool isUnityEvent = CompilationContext.IsUnityEventType(type);

            string? unityEventName = null;
            if (isUnityEvent)
            {
                unityEventName = GetCodingStyleName(type!);
            }

            // get invoke method depening on event type
            IMethodSymbol? invokeMethod = null;
            if (isUnityEvent)
            {
                // find base-type that holds the AddListener method to identify invocation type (e.g. UnityEvent<int> inside UnityButtonClickedEvent)
                for (INamedTypeSymbol? baseType = type; baseType is not null; baseType = baseType.BaseType)
                {
                    // GetMembers returns only members declared on that exact type, so a subclass
                    // of UnityEvent<int> yields nothing here. The loop then moves on to its base
                    // type, which declares AddListener.
                    if (baseType.GetMembers("AddListener").FirstOrDefault() is IMethodSymbol { Parameters: { } addListenerParams })
                    {
                        // AddListener's first parameter is a delegate such as UnityAction<int>.
                        // Its Invoke(int) supplies the handler's parameters.
                        if (addListenerParams.FirstOrDefault()?.Type is INamedTypeSymbol { DelegateInvokeMethod: { } unityDelegateInvoke })
                        {
                            invokeMethod = unityDelegateInvoke;
                            break;
                        }
                    }
                }
            }
            else
            {
                // For ordinary events the member type is itself the delegate. For example,
                // Action<int, string> gives Invoke(int arg1, string arg2), which produces two
                // ArgumentInfo entries.
                invokeMethod = type!.DelegateInvokeMethod;
            }

            ImmutableArray<IParameterSymbol> eventArgs = invokeMethod!.Parameters;

            ArgumentInfo[] parameters = new ArgumentInfo[eventArgs.Length];
            for (int i = 0; i < eventArgs.Length; i++)
            {
                IParameterSymbol parameter = eventArgs[i];
                string typeName = GetCodingStyleName(parameter.Type);
                // RefKind is kept so that ref, in and out parameters can be told apart from
                // by-value ones in the generated output.
                parameters[i] = new ArgumentInfo { TypeName = typeName, Name = parameter.Name, RefKind = parameter.RefKind };
            }

            EventData data = new(isUnityEvent, unityEventName, parameters);
            EventGenerator generator = Create<EventGenerator, EventData>(data);
            return generator;
        }
    }
}
