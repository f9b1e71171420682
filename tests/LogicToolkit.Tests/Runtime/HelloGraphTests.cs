using System.Collections.Generic;
using Game;
using Xunit;

namespace LogicToolkit.Tests.Runtime
{
    [Collection(RuntimeCollection.Name)]
    public class HelloGraphTests
    {
        /// <summary>
        /// Hello.asset, played as the player does: its Start node's flow sets the blackboard variable
        /// Message and the generated Debug.Log node logs it.
        /// </summary>
        [Fact]
        public void StartFlowSetsTheVariableAndLogsIt()
        {
            var logs = new List<string>();
            PlayerRun.Run(logs, () =>
            {
                var player = PlayerHost.Play("Assets/Graphs/Hello.asset", 5);

                Assert.Equal(PlayState.Playing, player.PlayState);
                Assert.True(player.LogicController.Blackboard.TryGetVariable("Message", out var message));
                Assert.Equal("Hello from the graph!", ((IValueGetter)message).GetValueObject());
                Assert.Equal(new[] { "Hello from the graph!" }, logs);
            });
        }
    }
}
