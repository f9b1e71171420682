namespace Connectors
{
    /// <summary>
    /// Base of the custom style properties that an element resolves from its style sheets.
    /// </summary>
    internal abstract class StyleBinding
    {
    }
}
