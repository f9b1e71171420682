namespace LogicToolkit
{
    /// <summary>
    /// Works on a list read through a value getter, for one element type; made by
    /// ListAccessorUtility.
    /// </summary>
    [IgnoreGenerator]
    public interface IListAccessor
    {
        bool GetElement(IValueGetter listGetter, int index, IValueSetter elementSetter);

        bool ToArray(IValueGetter input, IValueSetter output);

        bool ToList(IValueGetter input, IValueSetter output);
    }
}
