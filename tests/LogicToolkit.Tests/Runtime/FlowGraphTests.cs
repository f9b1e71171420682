using System;
using System.Collections.Generic;
using System.Linq;
using Game;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace LogicToolkit.Tests.Runtime
{
    [Collection(RuntimeCollection.Name)]
    public class FlowGraphTests
    {
        /// <summary>Plays the asset for the frames on a new player run, then hands what was logged (with its frame) and the player to the test.</summary>
        private static void Run(string asset, int frames, Action<List<(int frame, LogType type, string message)>, LogicPlayerBase> test)
        {
            var logs = new List<(int frame, LogType type, string message)>();
            PlayerRun.Run((condition, _, type) => logs.Add((Time.frameCount, type, condition)), () => test(logs, PlayerHost.Play(asset, frames)));
        }

        private static IEnumerable<string> Messages(List<(int frame, LogType type, string message)> logs, LogType type) =>
            logs.Where(log => log.type == type).Select(log => log.message);

        /// <summary>
        /// Events.asset: the Start flow sets Self, gets its GameObject, (through a data reroute) gets the
        /// Counter (added as required), adds 300, and logs (byte)300, the Count compute node, Self
        /// downcast to LogicPlayer and Euler (0, 90, 0) as a quaternion (after a transition reroute).
        /// Update and LateUpdate run every frame; FixedUpdate on the 0.02 s clock.
        /// </summary>
        [Fact]
        public void EventsAndConvertNodesRunInTheirPlaces()
        {
            Run("Assets/Flow/Events.asset", 3, (logs, player) =>
            {
                Assert.Equal(new[]
                {
                    (0, "start"), (0, "44"), (0, "300"), (0, "Events (LogicToolkit.LogicPlayer)"), (0, "(0.00000, 0.70711, 0.00000, 0.70711)"),
                    (1, "fixed update"), (1, "update"), (1, "late update"),
                    (2, "update"), (2, "late update"),
                    (3, "fixed update"), (3, "update"), (3, "late update"),
                }, logs.Where(log => log.type == LogType.Log).Select(log => (log.frame, log.message)));
                Assert.Equal(300, player.GetComponent<Counter>().Count);
            });
        }

        /// <summary>
        /// Controls.asset: Branch takes False; If runs its first true condition, whose Exit completes
        /// the If; For i &lt; 4 with Switch i (1: Continue, 3: Break, else log); Parallel ends when both
        /// tasks are done (the slow one waits 0.05 s); then Counter.Add(1) with Switch count: Restart
        /// until 3, where Complete ends the whole flow (what follows the If never runs).
        /// </summary>
        [Fact]
        public void FlowControlsBranchLoopAndExit()
        {
            Run("Assets/Flow/Controls.asset", 6, (logs, player) =>
            {
                Assert.Equal(new[]
                {
                    "branch: false", "if: second", "0", "2",
                    "parallel: quick", "parallel: slow", "parallel: done",
                    "1", "2", "restart: complete",
                }, Messages(logs, LogType.Log));
                int FrameOf(string message) => logs.First(log => log.message == message).frame;
                Assert.Equal(0, FrameOf("parallel: quick"));
                Assert.Equal(4, FrameOf("parallel: done"));
                Assert.Equal(3, player.GetComponent<Counter>().Count);
            });
        }

        /// <summary>
        /// Guard.prefab: a LogicBehavior whose Update runs a For loop that never ends. The player's
        /// ExecutionGuard stops it at 10000 steps with a warning (its text is hidden: a string-table
        /// token) and, with EnableBreak, Debug.Break pauses the loop after that frame.
        /// </summary>
        [Fact]
        public void LoopGuardStopsAnEndlessLoopAndBreaks()
        {
            Run("Assets/Flow/Guard.prefab", 5, (logs, _) =>
            {
                Assert.Equal(new[] { "guard: start" }, Messages(logs, LogType.Log));
                Assert.Equal(new[] { "<EncodedStrings:37>" }, Messages(logs, LogType.Warning));
                Assert.Equal(1, Time.frameCount);
                Assert.True(Engine.IsPaused);

                Engine.Resume();
                Assert.Equal(1, Engine.RunFrames(5));
                Assert.True(Engine.IsPaused);
            });
        }
    }
}
