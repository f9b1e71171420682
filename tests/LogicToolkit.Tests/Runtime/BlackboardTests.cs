using System.Collections.Generic;
using Game;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace LogicToolkit.Tests.Runtime
{
    [Collection(RuntimeCollection.Name)]
    public class BlackboardTests
    {
        /// <summary>
        /// Blackboards.asset, played as the player does: Set/Get Variable on the public, private and local
        /// blackboards and on three data links to Shared.asset (global, scene, reference counter), a Change
        /// Variable event, a missing variable, and the player's and an asset's variable overrides. Then
        /// External.prefab: its LogicPlayer plays External.asset, which reads and writes the variable Lives
        /// of another player (External source), the LogicBehavior that its variable Other names.
        /// </summary>
        [Fact]
        public void VariablesDataLinksAndOverridesPlay()
        {
            var logs = new List<string>();
            PlayerRun.Run(logs, () =>
            {
                var a = (LogicPlayer)PlayerHost.Play("Assets/Blackboards/Blackboards.asset", 2);
                var source = a.Asset;

                // Change event (Score 5 -> 10), Score, Speed, Name, private Secret, local Step, Coins through
                // the global, scene and counted links (the scene link has its own copy), then a missing
                // variable: setting it does nothing and reading it gives nothing.
                Assert.Equal(new[] { "10", "10", "2.25", "Ada", "True", "7", "3", "0", "4", "Null" }, logs);
                var blackboard = a.LogicController.Blackboard;
                Assert.True(blackboard.TryGetVariable("Numbers", out var numbers));
                Assert.Equal(new[] { 4, 5 }, (IList<int>)((IValueGetter)numbers).GetValueObject());
                Assert.False(blackboard.TryGetVariable("Missing", out _));
                Assert.Equal(-1, blackboard.NameToId("Missing"));
                // The player plays a copy: the asset keeps its values.
                Assert.True(source.LogicController.Blackboard.TryGetVariable("Score", out var sourceScore));
                Assert.Equal(5, ((IValueGetter)sourceScore).GetValueObject());

                // A second player shares each link's instance; the global one outlives both players, the
                // counted one goes with its last player.
                var b = Player("B", source);
                var links = a.LogicController.BlackboardDataLink;
                for (int i = 0; i < links.Count; i++) Assert.Same(links[i].Blackboard, b.LogicController.BlackboardDataLink[i].Blackboard);
                Assert.NotSame(links[0].Blackboard, links[1].Blackboard);
                var global = links[0].Blackboard;
                var counted = links[2].Blackboard;
                Object.Destroy(a.gameObject);
                Object.Destroy(b.gameObject);
                Engine.RunFrames(1);
                var c = Player("C", source);
                Assert.Same(global, c.LogicController.BlackboardDataLink[0].Blackboard);
                Assert.NotSame(counted, c.LogicController.BlackboardDataLink[2].Blackboard);

                // Overrides: refused for a missing variable or a value of the wrong type; the player's own
                // override wins over the override asset's.
                var d = new GameObject("D").AddComponent<LogicPlayer>();
                d.Asset = source;
                long nameId = source.LogicController.Blackboard.NameToId("Name");
                long speedId = source.LogicController.Blackboard.NameToId("Speed");
                Assert.False(d.SetVariableOverride(424242L, 1));
                Assert.False(d.SetVariableOverride(speedId, "fast"));
                Assert.True(d.SetVariableOverride(speedId, 9.5f));
                Assert.True(d.TryGetVariableOverride(speedId, out float speed));
                Assert.Equal(9.5f, speed);
                Assert.False(d.TryGetVariableOverride(speedId, out string _));
                Assert.True(d.RemoveVariableOverride(speedId));
                Assert.False(d.HasVariableOverride(speedId));
                Assert.True(d.SetVariableOverride(nameId, "Eve"));
                var overrides = AssetFiles.Load<VariableOverrideAsset>("Assets/Blackboards/BlackboardsOverrides.asset");
                Assert.True(d.RegisterVariableOverrideAsset(overrides));
                Assert.False(d.RegisterVariableOverrideAsset(overrides));
                var e = new GameObject("E").AddComponent<LogicPlayer>();
                e.Asset = source;
                Assert.True(e.SetVariableOverride(nameId, "Zed"));
                e.ClearVariableOverride();
                Assert.False(e.HasVariableOverride(nameId));
                Assert.True(e.RegisterVariableOverrideAsset(overrides));
                Assert.True(e.UnregisterVariableOverrideAsset(overrides));
                Assert.True(e.RegisterVariableOverrideAsset(overrides));
                logs.Clear();
                d.Play();
                e.Play();
                Assert.Equal("Eve", logs[3]);
                Assert.Equal("Grace", logs[13]);

                // External: Other is overridden in the prefab with the LogicBehavior beside the player, and
                // the copy's override names the copy's LogicBehavior. The reader gets Lives there (3),
                // sets it (the holder's change event logs 2) and gets it again.
                logs.Clear();
                var holder = (LogicBehavior)PlayerHost.Play("Assets/Blackboards/External.prefab", 1);
                Assert.Equal(new[] { "3", "2", "2" }, logs);
                Assert.True(holder.LogicController.Blackboard.TryGetVariable("Lives", out var lives));
                Assert.Equal(2, ((IValueGetter)lives).GetValueObject());
                var reader = holder.GetComponent<LogicPlayer>();
                Assert.Equal(PlayState.Playing, reader.PlayState);
                Assert.True(reader.LogicController.Blackboard.TryGetVariable("Other", out var otherVariable));
                Assert.Same(holder, ((IValueGetter)otherVariable).GetValueObject());
                // Without another player the reference finds nothing: setting does nothing, reading gives nothing.
                logs.Clear();
                Player("Alone", reader.Asset);
                Assert.Equal(new[] { "Null", "Null" }, logs);
                // Nor with another player that has no asset, and nothing throws.
                logs.Clear();
                var exceptions = new List<string>();
                Application.LogCallback onException = (condition, _, type) => { if (type == LogType.Exception) exceptions.Add(condition); };
                Application.logMessageReceived += onException;
                var withoutAsset = new GameObject("Without Asset").AddComponent<LogicPlayer>();
                var aimed = new GameObject("Aimed").AddComponent<LogicPlayer>();
                aimed.Asset = reader.Asset;
                Assert.True(aimed.SetVariableOverride<LogicPlayerBase>(reader.Asset.LogicController.Blackboard.NameToId("Other"), withoutAsset));
                aimed.Play();
                Application.logMessageReceived -= onException;
                Assert.Equal(new[] { "Null", "Null" }, logs);
                Assert.Empty(exceptions);
            });
        }

        private static LogicPlayer Player(string name, LogicAsset asset)
        {
            var player = new GameObject(name).AddComponent<LogicPlayer>();
            player.Asset = asset;
            player.Play();
            return player;
        }
    }
}
