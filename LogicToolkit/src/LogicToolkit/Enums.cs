/*
 * Declares two internal enums for tween mode and variable source.
 */
namespace LogicToolkit
{
    internal enum TweenMode
    {
        Normal = 0,
        PingPong = 1,
    }

    internal enum VariableSource
    {
        Blackboard = 0,
        FunctionParameter = 1,
    }
}
