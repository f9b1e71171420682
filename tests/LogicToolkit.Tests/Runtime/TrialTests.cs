using System;
using System.Linq;
using Game;
using Game.Editor;
using LogicToolkit.Tests.Editor;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace LogicToolkit.Tests.Runtime
{
    [Collection(RuntimeCollection.Name)]
    public class TrialTests
    {
        private const float Step = 0.5f;

        private static string[] Notices() => Engine.GuiLabels.Select(label => label.Text).Distinct().ToArray();

        /// <summary>
        /// In a player run the graphs stop once 120 s of game time have passed, and the notice is drawn
        /// with the time left, then the expired message (string-table texts 1 + 3, then 1 + 2). A graph
        /// played after that does not start. Each frame here is 0.5 s; the engine restarts around it.
        /// </summary>
        [Fact]
        public void InAPlayerGraphsStopAfter120Seconds() => RunInSteps(() =>
        {
            var player = PlayerHost.Start("Assets/PlayControl/Ticker.asset");
            Engine.RunFrames(240);
            var counter = player.GetComponent<Counter>();
            Assert.Equal(119.5f, Time.unscaledTime);
            Assert.Equal(240, counter.Count);
            Assert.Equal(new[] { "<EncodedStrings:1><EncodedStrings:3>" }, Notices());
            Assert.Equal(5, Engine.GuiLabels.Count);

            Engine.RunFrames(4);
            Assert.Equal(240, counter.Count);
            Assert.Equal(new[] { "<EncodedStrings:1><EncodedStrings:2>" }, Notices());

            player.Stop();
            player.Play();
            Engine.RunFrames(1);
            Assert.Equal(PlayState.Stopped, player.LogicController.MainGraph.PlayState);
            Assert.Equal(240, counter.Count);
        });

        /// <summary>In the editor (the editor stand-in started: Application.isEditor) there is no notice and no time limit.</summary>
        [Fact]
        public void InTheEditorThereIsNoLimit() => RunInSteps(() => EditorTestProject.Run(project =>
        {
            EditorStart.Start(project);
            var player = PlayerHost.Start("Assets/PlayControl/Ticker.asset");
            Engine.RunFrames(250);
            Assert.Equal(250, player.GetComponent<Counter>().Count);
            Assert.Empty(Engine.GuiLabels);
        }));

        /// <summary>Runs the test as a new player run whose frames are Step long.</summary>
        private static void RunInSteps(Action test)
        {
            float step = Time.captureDeltaTime;
            Time.captureDeltaTime = Step;
            try
            {
                PlayerRun.Run(test);
            }
            finally
            {
                Time.captureDeltaTime = step;
            }
        }
    }
}
