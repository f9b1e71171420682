/*
 * Marks objects whose setup runs asynchronously through a returned Task.
 */
using System.Threading.Tasks;

namespace PropertyDrawers
{
    internal interface IAsyncInitializable
    {
        Task InitializeAsync();
    }
}
