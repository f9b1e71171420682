namespace Metadata
{
    /// <summary>
    /// A value source that writes its own value text; the value view asks it before falling back
    /// to the plain value string.
    /// </summary>
    internal interface ValueTextProvider
    {
        string GetValueObjectString();
    }
}
