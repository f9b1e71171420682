namespace LogicToolkit
{
    /// <summary>
    /// Receives the per-frame update while its graph plays.
    /// </summary>
    [IgnoreGenerator]
    public interface IUpdateReceiver
    {
        void OnUpdate();
    }
}
