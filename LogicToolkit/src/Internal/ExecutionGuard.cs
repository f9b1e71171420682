/*
 * Holds per-player debug settings that decide how runaway loops and node exceptions are reported:
 * they can be logged, and they can pause the editor and raise a node event for the offending node.
 */
using System;
using EncodedStrings;
using LogicToolkit;
using UnityEngine;

namespace Internal
{
    [System.Serializable][IgnoreGenerator]
    internal class ExecutionGuard
    {
        public int MaxLoopCount = 10000;
        public bool EnableLogging = true;
        public bool EnableBreak = false;

        /// <summary>
        /// Returns true once loopCount reaches MaxLoopCount. With the default of 10000, a count of
        /// 9999 passes and 10000 trips the limit.
        /// </summary>
        public bool CheckLoopLimit(int loopCount, Node node)
        {
            if (loopCount < MaxLoopCount)
            {
                return false;
            }
            if (EnableLogging)
            {
                Debug.LogWarning(string.Format(StringTable.GetString37(), MaxLoopCount));
            }
            if (EnableBreak)
            {
                Debug.Break();
                NodeEvents.RaiseNode(node);
            }
            return true;
        }

        public void HandleException(Exception exception, Node node)
        {
            if (EnableLogging)
            {
                Debug.LogException(exception);
            }
            if (EnableBreak)
            {
                Debug.Break();
                NodeEvents.RaiseNode(node);
            }
        }
    }
}
