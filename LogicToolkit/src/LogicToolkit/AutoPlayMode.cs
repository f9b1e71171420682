namespace LogicToolkit
{
    /// <summary>
    /// When a player starts playing by itself.
    /// </summary>
    public enum AutoPlayMode
    {
        PlayOnAwake = 0,
        PlayOnStart = 1,
    }
}
