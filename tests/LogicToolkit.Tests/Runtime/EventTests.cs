using System.Collections.Generic;
using Game;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace LogicToolkit.Tests.Runtime
{
    [Collection(RuntimeCollection.Name)]
    public class EventTests
    {
        /// <summary>
        /// Events.asset, played as the player does: Invoke Event "Hit" (of the event interface Hits.asset)
        /// on the player itself, then on the player in the variable Target; Receive Event logs the
        /// arguments and the sender, once a hit also after the receiver is stopped and played again.
        /// </summary>
        [Fact]
        public void InvokeEventReachesReceiversWithArguments()
        {
            var logs = new List<string>();
            PlayerRun.Run(logs, () =>
            {
                var receiver = (LogicPlayer)PlayerHost.Play("Assets/Events/Events.asset", 1);
                // No Target: only the hit on itself.
                Assert.Equal(new[] { "self", "7", "Events (LogicToolkit.LogicPlayer)" }, logs);

                logs.Clear();
                var sender = new GameObject("Sender").AddComponent<LogicPlayer>();
                sender.Asset = receiver.Asset;
                long targetId = receiver.Asset.LogicController.Blackboard.NameToId("Target");
                Assert.False(sender.SetVariableOverride(targetId, 5));
                Assert.True(sender.SetVariableOverride<LogicPlayerBase>(targetId, receiver));
                sender.Play();
                Engine.RunFrames(1);
                // The sender hits itself, then the other player, whose receiver gets the arguments and the sender.
                Assert.Equal(new[] { "self", "7", "Sender (LogicToolkit.LogicPlayer)", "other", "8", "Sender (LogicToolkit.LogicPlayer)" }, logs);

                // A stopped player no longer receives.
                logs.Clear();
                receiver.Stop();
                var again = new GameObject("Again").AddComponent<LogicPlayer>();
                again.Asset = receiver.Asset;
                again.SetVariableOverride<LogicPlayerBase>(targetId, receiver);
                again.Play();
                Assert.Equal(new[] { "self", "7", "Again (LogicToolkit.LogicPlayer)" }, logs);

                // Played again, it receives each hit once.
                logs.Clear();
                receiver.Play();
                Assert.Equal(new[] { "self", "7", "Events (LogicToolkit.LogicPlayer)" }, logs);
            });
        }
    }
}
