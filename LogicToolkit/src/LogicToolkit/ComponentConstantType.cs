namespace LogicToolkit
{
    /// <summary>
    /// Source of a component constant: found on the playing player's GameObject, a stored value,
    /// or found on a stored GameObject.
    /// </summary>
    public enum ComponentConstantType
    {
        Self = 0,
        Value = 1,
        GameObject = 2,
    }
}
