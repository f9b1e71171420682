/*
 * Lists signal expiration choices; Infinite is explicitly set to 1000.
 */
namespace LogicToolkit.StateMachines
{
    public enum SignalExpiration
    {
        Evaluating = 0,
        ActiveNode = 1,
        Once = 2,
        Infinite = 1000,
    }
}
