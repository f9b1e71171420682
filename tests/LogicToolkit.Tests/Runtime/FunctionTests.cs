using System.Collections.Generic;
using Game;
using Xunit;

namespace LogicToolkit.Tests.Runtime
{
    [Collection(RuntimeCollection.Name)]
    public class FunctionTests
    {
        /// <summary>
        /// Functions.asset, played as the player does: Invoke of the controller's task graph Greet with an
        /// argument and a result, Invoke of the evaluate graph asset Check (its result and a returned
        /// value), two calls at once of the task graph asset Wait (each its own pooled copy), and a third
        /// call whose cancel flow runs when the player stops.
        /// </summary>
        [Fact]
        public void FunctionGraphsRunWithArgumentsResultsAndCancel()
        {
            var logs = new List<(int frame, string text)>();
            PlayerRun.Run(logs, () =>
            {
                var player = PlayerHost.Play("Assets/Functions/Functions.asset", 60);
                Assert.Equal(new[] { "hello", "hello", "True", "checked", "A done", "B done" }, logs.ConvertAll(l => l.text));
                // A (0.25 s) and B (0.5 s) ran side by side: B ends 0.25 s after A, not 0.5 s.
                Assert.InRange(logs[5].frame - logs[4].frame, 14, 16);

                // C (100 s) is still running: stopping the player cancels it and its cancel flow runs.
                player.Stop();
                Assert.Equal("C cancelled", logs[^1].text);
                Assert.Equal(7, logs.Count);
            });
        }
    }
}
