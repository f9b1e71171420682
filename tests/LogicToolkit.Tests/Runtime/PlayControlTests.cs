using System.Collections.Generic;
using Game;
using UnityEngine.StandIn;
using Xunit;
using Object = UnityEngine.Object;

namespace LogicToolkit.Tests.Runtime
{
    [Collection(RuntimeCollection.Name)]
    public class PlayControlTests
    {
        private readonly List<string> m_Logs = new();

        /// <summary>
        /// Awake.prefab (a LogicPlayer on Ticker.asset) plays as soon as it is made; Behavior.prefab (a
        /// LogicBehavior with its own controller, auto-play on Start) plays at its first frame.
        /// </summary>
        [Fact]
        public void AutoPlayOnAwakeAndOnStart() => PlayerRun.Run(m_Logs, () =>
        {
            var onAwake = PlayerHost.Start("Assets/PlayControl/Awake.prefab");
            Assert.Equal(PlayState.Playing, onAwake.PlayState);
            Assert.Equal(new[] { "ticker: start" }, m_Logs);

            var behavior = Assert.IsType<LogicBehavior>(PlayerHost.Start("Assets/PlayControl/Behavior.prefab"));
            Assert.Equal(PlayState.Stopped, behavior.PlayState);
            Engine.RunFrames(1);
            Assert.Equal(PlayState.Playing, behavior.PlayState);
            Assert.Same(behavior, behavior.LogicController.MainGraph.Player);
            Assert.Equal(new[] { "ticker: start", "behavior: start" }, m_Logs);
            Assert.Equal(1, behavior.GetComponent<Counter>().Count);
        });

        /// <summary>
        /// Ticker.asset adds 1 to the Counter on each Update while playing: Pause, disabling the player
        /// or its GameObject hold it; Resume and enabling go on; Stop ends it and Play starts it anew;
        /// destroying the player stops its graph and destroys its copy of the asset.
        /// </summary>
        [Fact]
        public void PauseResumeStopEnableAndDestroy() => PlayerRun.Run(m_Logs, () =>
        {
            var player = PlayerHost.Start("Assets/PlayControl/Ticker.asset");
            Engine.RunFrames(3);
            var counter = player.GetComponent<Counter>();
            Assert.Equal(3, counter.Count);

            player.Pause();
            Engine.RunFrames(2);
            Assert.Equal((PlayState.Paused, 3), (player.PlayState, counter.Count));
            player.Resume();
            Engine.RunFrames(2);
            Assert.Equal((PlayState.Playing, 5), (player.PlayState, counter.Count));

            player.Stop();
            Engine.RunFrames(2);
            Assert.Equal((PlayState.Stopped, 5), (player.PlayState, counter.Count));
            player.Play();
            Engine.RunFrames(1);
            Assert.Equal((PlayState.Playing, 6), (player.PlayState, counter.Count));
            Assert.Equal(new[] { "ticker: start", "ticker: start" }, m_Logs);

            player.enabled = false;
            Engine.RunFrames(2);
            Assert.Equal((PlayState.Paused, 6), (player.PlayState, counter.Count));
            player.enabled = true;
            Assert.Equal(PlayState.Playing, player.PlayState);
            player.gameObject.SetActive(false);
            Assert.Equal(PlayState.Paused, player.PlayState);
            player.gameObject.SetActive(true);
            Engine.RunFrames(1);
            Assert.Equal((PlayState.Playing, 7), (player.PlayState, counter.Count));

            var graph = player.LogicController.MainGraph;
            var copy = graph.Owner;
            Object.Destroy(player.gameObject);
            Engine.RunFrames(2);
            Assert.True(player == null);
            Assert.Equal(PlayState.Stopped, graph.PlayState);
            Assert.True(copy == null);
        });

        /// <summary>
        /// Setting LogicPlayer.Asset while playing plays the new asset from its start (Other.asset adds
        /// 10 per Update); while paused, the new asset is left paused.
        /// </summary>
        [Fact]
        public void SwappingTheAssetKeepsThePlayState() => PlayerRun.Run(m_Logs, () =>
        {
            var player = (LogicPlayer)PlayerHost.Start("Assets/PlayControl/Ticker.asset");
            Engine.RunFrames(2);
            var counter = player.GetComponent<Counter>();
            var ticker = player.Asset;

            player.Asset = AssetFiles.Load<LogicAsset>("Assets/PlayControl/Other.asset");
            Assert.Equal(PlayState.Playing, player.PlayState);
            Engine.RunFrames(2);
            Assert.Equal(22, counter.Count);

            player.Pause();
            player.Asset = ticker;
            Assert.Equal(PlayState.Paused, player.PlayState);
            Engine.RunFrames(1);
            player.Resume();
            Engine.RunFrames(1);
            Assert.Equal(23, counter.Count);
            Assert.Equal(new[] { "ticker: start", "other: start", "ticker: start" }, m_Logs);
        });
    }
}
