using System.Collections.Generic;
using System.Linq;
using Game;
using Xunit;

namespace LogicToolkit.Tests.Runtime
{
    [Collection(RuntimeCollection.Name)]
    public class BehaviorTreeTests
    {
        /// <summary>
        /// Day.asset, played as the player does: Start runs a TaskNode with BehaviorTreeExecute whose root
        /// Sequence runs Selector, Repeat (loop check), Sequence with Invert (result change), a Selector
        /// whose alarm aborts the lower-priority patrol, a Selector whose bus wait aborts itself,
        /// ParallelSequence, ParallelSelector (with an event leaf) and a last leaf; Debug.Log nodes log it.
        /// </summary>
        [Fact]
        public void DayTreeRunsItsNodesInOrder()
        {
            var logs = new List<(int frame, string message)>();
            PlayerRun.Run(logs, () =>
            {
                var player = PlayerHost.Play("Assets/BehaviorTrees/Day.asset", 60);
                Assert.Equal(PlayState.Playing, player.PlayState);
            });

            Assert.Equal(new[]
            {
                // Selector: a failure goes on to the next child, a success ends it.
                "try the door", "open the window",
                // LoopCheckDecorator: the leaf runs three times.
                "knock", "knock", "knock",
                // Sequence: a failure ends it; ResultChangeDecorator turns that failure into success.
                "check the lock", "the lock is jammed",
                // Abort LowerPriority: the alarm's condition comes true and stops the running patrol.
                "patrol: start", "patrol: stop", "alarm!",
                // Abort Self: the bus wait's condition runs out, the node fails, the Selector goes on.
                "bus: wait", "bus: give up", "walk",
                // ParallelSequence: both children succeed (the evaluate leaf first, then the wait).
                "tea chosen", "water boiled",
                // ParallelSelector: the event leaf succeeds first and the sleeping child is stopped.
                "bell heard", "sleep: woken",
                "home", "tree done",
            }, logs.Select(log => log.message));

            int FrameOf(string message) => logs.First(log => log.message == message).frame;
            Assert.Equal(new[] { 0, 1, 2 }, logs.Where(log => log.message == "knock").Select(log => log.frame));
            Assert.Equal(18, FrameOf("patrol: stop") - FrameOf("patrol: start"));   // 0.29 s
            Assert.Equal(12, FrameOf("bus: give up") - FrameOf("bus: wait"));       // 0.19 s
            Assert.Equal(FrameOf("bell heard"), FrameOf("sleep: woken"));
        }
    }
}
