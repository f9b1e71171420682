/*
 * Per-event generation settings: Unity event flag, event type, argument list.
 */
namespace LogicToolkit.ScriptGenerator
{
    internal record struct EventData(bool IsUnityEvent, string EventTypeName, ArgumentInfo[] Arguments);
}
