namespace LogicToolkit
{
    /// <summary>
    /// Source of a GameObject constant: the playing player's GameObject or a stored value.
    /// </summary>
    public enum GameObjectConstantType
    {
        Self = 0,
        Value = 1,
    }
}
