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
        /// ping-pong to 20 and back, each followed by Get Counter.Speed logged; then Await
        /// Counter.LoadAsync(4), an AsyncOperation done over 4 frames, logging each progress; then the
        /// generated tweens of the vector fields Position, Rotation and Tint, each logged when done. The
        /// easing functions' in, out and in-out modes and the interpolators of the primitive and vector
        /// types are checked beside it.
        /// </summary>
        [Fact]
        public void WaitsAndTweensPlay()
        {
            var logs = new List<string>();
            var logFrames = new List<int>();
            PlayerRun.Run((condition, _, type) => { if (type == LogType.Log) { logs.Add(condition); logFrames.Add(Time.frameCount); } }, () =>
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

                // The vector tweens move their fields frame by frame, linear, by their types' default
                // interpolators: Position along the line to (2, 0, 1), Rotation about y to 90 degrees,
                // Tint from white to red.
                var positions = new List<Vector3>();
                var angles = new List<float>();
                var greens = new List<float>();
                for (int i = 0; i < 120 && logs.Count < 15; i++)
                {
                    Engine.RunFrames(1);
                    positions.Add(counter.Position);
                    var rotation = counter.Rotation;
                    Assert.Equal(0f, rotation.x);
                    Assert.Equal(0f, rotation.z);
                    angles.Add(AngleAboutY(rotation));
                    var tint = counter.Tint;
                    Assert.Equal((1f, 1f), (tint.r, tint.a));
                    Assert.Equal(tint.g, tint.b);
                    greens.Add(tint.g);
                }
                // Get Speed after each Speed tween; the load's progress from 0, one step a frame; then
                // each vector field when its tween is done.
                Assert.Equal(new[] { "10", "10", "0", "0.25", "0.5", "0.75", "1", "(2.00, 0.00, 1.00)", "(0.00000, 0.70711, 0.00000, 0.70711)", "RGBA(1.000, 0.000, 0.000, 1.000)" }, logs.GetRange(5, 10));
                for (int i = 7; i < 11; i++) Assert.Equal(logFrames[i] + 1, logFrames[i + 1]);
                foreach (var position in positions)
                {
                    Assert.Equal(0f, position.y);
                    Assert.Equal(position.x / 2f, position.z, 5);
                }
                for (int i = 1; i < positions.Count; i++)
                {
                    Assert.True(positions[i].x >= positions[i - 1].x);
                    Assert.True(angles[i] >= angles[i - 1] - 0.001f);
                    Assert.True(greens[i] <= greens[i - 1]);
                }
                // A quarter second each: 15 steps of each field between its start and its end.
                Assert.InRange(positions.FindAll(p => p.x > 0f && p.x < 2f).Count, 13, 15);
                Assert.InRange(angles.FindAll(a => a > 0.001f && a < 89.999f).Count, 13, 15);
                Assert.InRange(greens.FindAll(g => g > 0f && g < 1f).Count, 13, 15);
                Assert.Equal(new Vector3(2f, 0f, 1f), counter.Position);
                Assert.Equal(90f, angles[^1], 3);
                Assert.Equal(Color.red, counter.Tint);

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
            });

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

            // Each interpolator of a primitive type goes from 10 to 20 through 15, and back.
            int primitives = 0;
            foreach (var type in typeof(Interpolator<>).Assembly.GetTypes())
            {
                var baseType = type.BaseType;
                if (type.IsAbstract || baseType is not { IsGenericType: true } || baseType.GetGenericTypeDefinition() != typeof(Interpolator<>)) continue;
                var valueType = baseType.GetGenericArguments()[0];
                if (!valueType.IsPrimitive) continue;
                object Value(int n) => Convert.ChangeType(n, valueType);
                var interpolator = Activator.CreateInstance(type);
                Assert.Equal(Value(15), type.GetMethod("Interpolate").Invoke(interpolator, new[] { Value(10), Value(20), 0.5f }));
                Assert.Equal(Value(15), type.GetMethod("Interpolate").Invoke(interpolator, new[] { Value(20), Value(10), 0.5f }));
                primitives++;
            }
            Assert.Equal(11, primitives);
            // The vector ones: Lerp goes straight (the integer vectors truncate), Slerp keeps the length
            // while it turns.
            Assert.Equal(new Vector2(1f, 1f), new Vector2Lerp().Interpolate(new Vector2(0f, 2f), new Vector2(2f, 0f), 0.5f));
            Assert.Equal(new Vector2Int(1, 2), new Vector2IntLerp().Interpolate(new Vector2Int(0, 0), new Vector2Int(3, 5), 0.5f));
            Assert.Equal(new Vector3Int(1, 2, -1), new Vector3IntLerp().Interpolate(new Vector3Int(0, 0, 0), new Vector3Int(3, 5, -3), 0.5f));
            Assert.Equal(new Vector4(1f, 2f, 3f, 4f), new Vector4Lerp().Interpolate(Vector4.zero, new Vector4(2f, 4f, 6f, 8f), 0.5f));
            Assert.Equal(new Color(1f, 0.5f, 0.5f, 1f), new ColorLerp().Interpolate(Color.white, Color.red, 0.5f));
            var from = new Vector3(2f, 0f, 0f);
            var to = new Vector3(0f, 0f, 2f);
            Assert.Equal(new Vector3(1f, 0f, 1f), new Vector3Lerp().Interpolate(from, to, 0.5f));
            var turned = new Vector3Slerp().Interpolate(from, to, 0.5f);
            Assert.Equal(2f, turned.magnitude, 4);
            Assert.Equal(turned.x, turned.z, 4);
            var quarter = Quaternion.Euler(0f, 90f, 0f);
            Assert.Equal(45f, AngleAboutY(new QuaternionLerp().Interpolate(Quaternion.identity, quarter, 0.5f)), 3);
            Assert.Equal(30f, AngleAboutY(new QuaternionSlerp().Interpolate(Quaternion.identity, quarter, 1f / 3f)), 3);
        }

        private static float AngleAboutY(Quaternion rotation) => 2f * MathF.Atan2(rotation.y, rotation.w) * 180f / MathF.PI;
    }
}
