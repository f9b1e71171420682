/*
 * Tree connection that tracks a run state and can stop the run it is attached to. Stop aborts and
 * drops any running frame handle, then sets Stopped; SetState only stores and broadcasts real
 * changes, so handlers added through AddStateChangedHandler fire once per transition.
 */
using System;
using Core;
using Internal;
using UnityEditor;
using UnityEngine;
using Object = UnityEngine.Object;

namespace LogicToolkit.BehaviorTrees
{
    [Serializable]
    [PortArity(true, false)]
    internal class BehaviorTreeWire : Wire
    {
        public void Stop()
        {
            if (contextHandle != null)
            {
                contextHandle.Abort();
                contextHandle = null;
            }
            SetState(BehaviorTreeState.Stopped);
        }

        internal void SetState(BehaviorTreeState state)
        {
            // Same-state calls return early, so repeated Stop calls raise no event.
            if (_TreeState == state)
                return;
            _TreeState = state;
            _OnStateChanged?.Invoke(_TreeState);
        }
        internal BehaviorTreeRunner.RunFrame contextHandle = null;
        private BehaviorTreeState _TreeState = BehaviorTreeState.Stopped;

        public BehaviorTreeState State => _TreeState;
        private event Action<BehaviorTreeState> _OnStateChanged;

        public void AddStateChangedHandler(Action<BehaviorTreeState> handler)
        {
            _OnStateChanged += handler;
        }

        public void RemoveStateChangedHandler(Action<BehaviorTreeState> handler)
        {
            _OnStateChanged -= handler;
        }
    }
}
