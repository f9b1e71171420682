namespace LogicToolkit
{
    /// <summary>
    /// Kind of member whose icon a generated script shows.
    /// </summary>
    public enum MemberIconKind
    {
        Field = 0,
        StaticField = 1,
        Property = 2,
        StaticProperty = 3,
        Method = 4,
        StaticMethod = 5,
        ExtensionMethod = 6,
        Event = 7,
        StaticEvent = 8,
    }
}
