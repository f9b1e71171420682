using System;

namespace Game.Editor
{
    /// <summary>
    /// The editor: dotnet run --project examples/Game.Editor -- [--list-menus] ("Menu/Path" | Assets/&lt;asset&gt; | --select Assets/&lt;asset&gt;)…
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: Game.Editor [--list-menus] (\"Menu/Path\" | Assets/<asset> | --select Assets/<asset>)…");
                return 2;
            }
            return EditorStart.Run(args, Console.Out, Console.Error);
        }
    }
}
