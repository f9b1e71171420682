/*
 * Runs all connected children at once, each on its own pooled runner, and combines their outcomes
 * on each execution. Activation rents one runner per non-null wire and begins it. Execution ticks
 * the runners in wire order. Deactivation stops the wires, releases the runners and returns the
 * list. Subclasses decide which child outcome settles the whole composite.
 */
using System.Collections.Generic;
using Core;
using UnityEngine;
using UnityEngine.Pool;

namespace LogicToolkit.BehaviorTrees
{
    internal abstract class ParallelCompositeBase : CompositeComponent, IPauseReceiver
    {
        [SerializeField]
        [FieldOrder(-1)]
        private OutputBehaviorTreePort _Children = new OutputBehaviorTreePort();

        /// <summary>
        /// One runner per started child, rented from pools on activation and valid only until
        /// deactivation.
        /// </summary>
        private List<BehaviorTreeRunner> _ParallelWireStates;
        /// <summary>
        /// True when a finished child's outcome should end the composite at once with that outcome.
        /// </summary>
        protected abstract bool IsDecisive(bool childSucceeded);

        protected int ChildCount => _Children.ConnectedWiresCount;

        protected BehaviorTreeWire GetChild(int index)
        {
            return _Children.GetConnectedWireAt(index) as BehaviorTreeWire;
        }

        protected override void OnActivated()
        {
            base.OnActivated();

            _ParallelWireStates = CollectionPool<List<BehaviorTreeRunner>, BehaviorTreeRunner>.Get();
            for (int i = 0; i < ChildCount; ++i)
            {
                BehaviorTreeWire wire = GetChild(i);
                if (wire == null)
                {
                    continue;
                }

                BehaviorTreeRunner wireState = BehaviorTreeRunner.Rent();
                wireState.player = Node.Player;
                _ParallelWireStates.Add(wireState);
                // A wire that can't begin leaves its runner empty with status Failure, so that
                // runner reports Failure on every tick.
                wireState.BeginWire(wire);
            }
        }

        private void DeactivateConnectedWires()
        {
            for (int i = 0; i < ChildCount; ++i)
            {
                BehaviorTreeWire wire = GetChild(i);
                if (wire == null)
                {
                    continue;
                }

                wire.Stop();
            }
        }

        protected override void OnDeactivated()
        {
            base.OnDeactivated();

            DeactivateConnectedWires();

            foreach (BehaviorTreeRunner wireState in _ParallelWireStates)
            {
                wireState.ReleaseAll();
                BehaviorTreeRunner.Return(wireState);
            }

            CollectionPool<List<BehaviorTreeRunner>, BehaviorTreeRunner>.Release(_ParallelWireStates);
        }

        /// <summary>
        /// Starts from Failure. Any Running child makes the result Running; otherwise the last
        /// finished outcome wins. A decisive outcome returns at once and stops every child wire. A
        /// finished runner keeps returning its final status. Example for a parallel sequence:
        /// Success, Running, Success gives Running; Success, Success gives Success; a Failure
        /// reached in order gives Failure.
        /// </summary>
        protected override TaskStatus OnExecute()
        {
            TaskStatus result = TaskStatus.Failure;
            for (int i = 0; i < _ParallelWireStates.Count; ++i)
            {
                BehaviorTreeRunner wireState = _ParallelWireStates[i];
                if (wireState == null)
                {
                    continue;
                }

                TaskStatus wireResult = wireState.Tick();
                if (wireResult == TaskStatus.Running)
                {
                    result = TaskStatus.Running;
                }
                else
                {
                    bool success = wireResult == TaskStatus.Success;
                    if (IsDecisive(success))
                    {
                        result = wireResult;
                        DeactivateConnectedWires();
                        break;
                    }

                    if (result != TaskStatus.Running)
                    {
                        result = wireResult;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Forwards pause or resume to every child runner.
        /// </summary>
        void IPauseReceiver.OnPause(bool pause)
        {
            for (int i = 0; i < _ParallelWireStates.Count; ++i)
            {
                BehaviorTreeRunner wireState = _ParallelWireStates[i];
                wireState.SetPaused(pause);
            }
        }
    }
}
