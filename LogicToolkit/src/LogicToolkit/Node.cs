/*
 * Base for every graph node. Its graph, id, name and position are all read through the linked
 * NodeRecord, so that link must be set before any of them is used.
 */
using System;
using Internal;
using UnityEngine;

namespace LogicToolkit
{
    [IgnoreGenerator][HideInVariableMenu]
    public abstract class Node
    {
        [NonSerialized]
        internal NodeRecord nodeRecord;

        public NodeGraph NodeGraph => nodeRecord.Owner();
        public LogicPlayerBase Player => NodeGraph?.Player;
        public long Id => nodeRecord.Id;
        public string Name => nodeRecord.Name();
        public RectInt Position => nodeRecord.Position();

        internal void RunHook()
        {
            OnRun();
        }

        private protected virtual void OnRun()
        {
        }

        /// <summary>
        /// Sends the exception to the player's ExecutionGuard when a player with debug settings
        /// exists; otherwise it logs the exception directly.
        /// </summary>
        internal void ReportError(Exception e)
        {
            var guard = Player?.GetDebugSettings();
            if (guard is not null)
            {
                guard.HandleException(e, this);
            }
            else
            {
                Debug.LogException(e);
            }
        }
    }
}
