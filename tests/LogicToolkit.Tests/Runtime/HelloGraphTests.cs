using System.Collections.Generic;
using Game;
using UnityEngine;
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
            Application.LogCallback onLog = (condition, _, type) =>
            {
                if (type == LogType.Log) logs.Add(condition);
            };
            Application.logMessageReceived += onLog;
            try
            {
                var player = PlayerHost.Play("Assets/Graphs/Hello.asset", 5);

                Assert.Equal(PlayState.Playing, player.PlayState);
                Assert.True(player.LogicController.Blackboard.TryGetVariable("Message", out var message));
                Assert.Equal("Hello from the graph!", ((IValueGetter)message).GetValueObject());
                Assert.Equal(new[] { "Hello from the graph!" }, logs);
            }
            finally
            {
                Application.logMessageReceived -= onLog;
            }
        }
    }
}
