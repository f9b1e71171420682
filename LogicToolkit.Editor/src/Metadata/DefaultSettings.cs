/*
 * Declares a sealed class with no members, whose behaviour all comes from its generic base.
 */
namespace Metadata
{
	internal sealed class DefaultSettings : ManagedReferenceEditor<DefaultSettings>
	{
	}
}
