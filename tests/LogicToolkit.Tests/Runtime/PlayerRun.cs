using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;

namespace LogicToolkit.Tests.Runtime
{
    /// <summary>
    /// A new player run for a test: the engine is quit before it (so the next start resets the clock to
    /// zero) and after it, and what is logged meanwhile is handed to the test.
    /// </summary>
    internal static class PlayerRun
    {
        /// <summary>Runs the test as a new player run, each message logged in it given to onLog (when not null).</summary>
        public static void Run(Application.LogCallback onLog, Action test)
        {
            Engine.Quit();
            Application.logMessageReceived += onLog;
            try
            {
                test();
            }
            finally
            {
                Application.logMessageReceived -= onLog;
                Engine.Quit();
            }
        }

        /// <summary>Runs the test as a new player run.</summary>
        public static void Run(Action test) => Run((Application.LogCallback)null, test);

        /// <summary>Runs the test as a new player run, the messages it logs (LogType.Log) added to logs.</summary>
        public static void Run(List<string> logs, Action test) =>
            Run((condition, _, type) => { if (type == LogType.Log) logs.Add(condition); }, test);

        /// <summary>Runs the test as a new player run, the messages it logs (LogType.Log) added to logs with their frame.</summary>
        public static void Run(List<(int frame, string message)> logs, Action test) =>
            Run((condition, _, type) => { if (type == LogType.Log) logs.Add((Time.frameCount, condition)); }, test);
    }
}
