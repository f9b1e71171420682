using System.Collections.Generic;
using System.Linq;
using Game;
using Xunit;

namespace LogicToolkit.Tests.Runtime
{
    [Collection(RuntimeCollection.Name)]
    public class StateMachineTests
    {
        /// <summary>
        /// Watch.asset, played as the player does: Idle leaves when its event hears the bell (through a
        /// transition reroute); Watch's every-third check goes through a signal reroute to a
        /// SignalBranch (off: Calm, which returns to Watch; on: Alert); Alert leaves when its wait is done
        /// And its every-fourth check is on; Report leaves when its own signal Or its quiet check is on.
        /// </summary>
        [Fact]
        public void WatchStatesFollowTheirSignals()
        {
            var logs = new List<(int frame, string message)>();
            PlayerRun.Run(logs, () =>
            {
                var player = PlayerHost.Play("Assets/StateMachines/Watch.asset", 60);
                Assert.Equal(PlayState.Playing, player.PlayState);
            });

            Assert.Equal(new[]
            {
                // Event component: the bell rung on the first update moves Idle on.
                "idle", "watch",
                // Signal off: the branch's Off output goes to Calm, whose wait leads back to Watch.
                "calm", "calm: leave", "watch",
                "calm", "calm: leave", "watch",
                // Signal on (third check): the branch's On output goes to Alert.
                "alert",
                // And: both signals on; Or: the report's own signal is enough.
                "report", "done",
            }, logs.Select(log => log.message));

            int FrameOf(string message) => logs.Last(log => log.message == message).frame;
            Assert.Equal(6, FrameOf("calm: leave") - logs.Last(log => log.message == "calm").frame); // 0.09 s wait
            // Alert's wait is done after 6 frames, but the And waits one more frame for the 8th check.
            Assert.Equal(7, FrameOf("report") - FrameOf("alert"));
            Assert.Equal(FrameOf("report"), FrameOf("done"));
        }
    }
}
