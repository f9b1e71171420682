/*
 * CanHandle tests a ScriptKey; HandleAsync then acts on a GraphEditor asynchronously.
 */
using System.Threading.Tasks;
using Controls;
using LogicToolkit.Editors;

namespace PropertyDrawers
{
    internal interface IGraphEditorHandler
    {
        bool CanHandle(ScriptKey key);
        Task HandleAsync(GraphEditor graphEditor);
    }
}
