/*
 * Turns a stored file path and row index into a Roslyn Location that points at that row.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;

namespace LogicToolkit.ScriptGenerator;

record struct LocationInfo(string FilePath, string AssetPath, int Index)
{
    public Location ToLocation()
    {
        var position = new LinePosition(Index, 0);
        var span = new LinePositionSpan(position, new LinePosition(Index, 1));
        return Location.Create(FilePath, new TextSpan(0, 1), span);
    }
}
