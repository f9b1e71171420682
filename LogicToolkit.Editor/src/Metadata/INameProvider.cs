/*
 * Supplies a display string through Label.
 */
namespace Metadata
{
    internal interface INameProvider
    {
        string Label();
    }
}
