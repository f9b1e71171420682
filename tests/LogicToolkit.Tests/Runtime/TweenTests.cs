using System;
using System.Collections.Generic;
using System.Reflection;
using Game;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace LogicToolkit.Tests.Runtime
{
    [Collection(RuntimeCollection.Name)]
    public class TweenTests
    {
        /// <summary>
        /// Tweens.asset, played as the player does: Wait For Seconds with each timer type (each logs its
        /// overflow), then the generated tween of Counter.Speed: Quad out to 10, then Sine in-out
        /// ping-pong to 20 and back. The easing functions' in, out and in-out modes are checked beside it.
        /// </summary>
        [Fact]
        public void WaitsAndTweensPlay()
        {
            var logs = new List<string>();
            Application.LogCallback onLog = (condition, _, type) => { if (type == LogType.Log) logs.Add(condition); };
            Application.logMessageReceived += onLog;
            try
            {
                var player = PlayerHost.Start("Assets/Tweens/Tweens.asset");
                for (int i = 0; i < 120 && logs.Count < 5; i++) Engine.RunFrames(1);
                // Normal, Unscaled, Fixed, FixedUnscaled and Realtime waits are done, each less than a
                // step (1/60 s) late.
                Assert.Equal(5, logs.Count);
                foreach (var overflow in logs) Assert.InRange(float.Parse(overflow, System.Globalization.CultureInfo.InvariantCulture), 0f, 1f / 60f);

                // The tween added the Counter (its target is Self, required) and moves Speed 0 -> 10, eased out.
                var counter = player.GetComponent<Counter>();
                Assert.NotNull(counter);
                var speeds = new List<float>();
                for (int i = 0; i < 40 && (speeds.Count == 0 || speeds[^1] < 10f); i++)
                {
                    Engine.RunFrames(1);
                    speeds.Add(counter.Speed);
                }
                for (int i = 1; i < speeds.Count; i++) Assert.True(speeds[i] >= speeds[i - 1]);
                Assert.Equal(10f, speeds[^1]);
                // 0.5 s (30 frames); eased out, the first half covers three quarters of the way.
                Assert.InRange(speeds.Count, 30, 32);
                Assert.InRange(speeds[speeds.Count / 2], 7f, 8.2f);

                // Ping-pong: up to 20 at the middle and back to 10 at the end.
                float highest = 0f;
                for (int i = 0; i < 32; i++)
                {
                    Engine.RunFrames(1);
                    highest = Math.Max(highest, counter.Speed);
                }
                Assert.InRange(highest, 19.9f, 20f);
                Assert.Equal(10f, counter.Speed);

                // The timer of each type pauses and resumes.
                foreach (TimerType type in Enum.GetValues(typeof(TimerType)))
                {
                    var timer = new Timer();
                    timer.Play(type);
                    Engine.RunFrames(6);
                    timer.Pause();
                    var paused = timer.Time;
                    Engine.RunFrames(6);
                    Assert.Equal(paused, timer.Time);
                    if (type != TimerType.Realtime) Assert.InRange(paused, 0.09f, 0.11f);
                    timer.Resume();
                    Engine.RunFrames(6);
                    if (type != TimerType.Realtime) Assert.InRange(timer.Time, 0.19f, 0.21f);
                    timer.Stop();
                    Assert.Equal(0f, timer.Time);
                }
            }
            finally
            {
                Application.logMessageReceived -= onLog;
            }

            // Each easing function: in and out mirror each other, in-out joins them at the middle, and
            // each starts at 0 and ends at 1.
            var mode = typeof(EaseBase).GetField("_Mode", BindingFlags.Instance | BindingFlags.NonPublic);
            foreach (var name in new[] { "Back", "Bounce", "Circ", "Cubic", "Elastic", "Expo", "Quad", "Quart", "Quint", "Sine" })
            {
                var ease = (EaseBase)Activator.CreateInstance(typeof(EaseBase).Assembly.GetType("LogicToolkit.Ease" + name), true);
                float Ease(EasingMode m, float t)
                {
                    mode.SetValue(ease, m);
                    return ease.Ease(t);
                }
                foreach (var m in new[] { EasingMode.In, EasingMode.Out, EasingMode.InOut })
                {
                    Assert.Equal(0f, Ease(m, 0f), 3);
                    Assert.Equal(1f, Ease(m, 1f), 3);
                }
                foreach (var t in new[] { 0.2f, 0.5f, 0.7f })
                {
                    Assert.Equal(1f, Ease(EasingMode.In, t) + Ease(EasingMode.Out, 1f - t), 3);
                }
                Assert.Equal(0.5f, Ease(EasingMode.InOut, 0.5f), 3);
                Assert.Equal(Ease(EasingMode.In, 0.5f) * 0.5f, Ease(EasingMode.InOut, 0.25f), 3);
            }
        }
    }
}
