/*
 * Runs behavior tree subtrees as a stack of frames. Each frame pairs a wire with the node at its
 * input end: the last list element is the node being stepped, and the elements below it are the
 * composites that started it. BeginWire pushes a frame. Tick steps the top until a node that isn't
 * a single-child composite stays Running, the stack empties or the loop guard stops it; a finished
 * frame passes its outcome to the frame beneath. BeginWire stores the runner in the node's
 * treeContext, which is how an embedded composite joins the same stack. Composites rent runners
 * from the shared pool, set player, and call ReleaseAll before Return.
 */
using System.Collections.Generic;
using Internal;
using LogicToolkit;
using LogicToolkit.BehaviorTrees;
using UnityEngine.Pool;

namespace Core
{
    internal class BehaviorTreeRunner
    {
        /// <summary>
        /// Shared pool; releasing a runner runs Clear, and at most 10000 idle runners are kept.
        /// </summary>
        private static ObjectPool<BehaviorTreeRunner> _Pool = new ObjectPool<BehaviorTreeRunner>(() => new BehaviorTreeRunner(), null, runner => runner.Clear(), null, true, 10, 10000);

        internal LogicPlayerBase player;

        /// <summary>
        /// Frame stack: index 0 is the outermost frame, and the last element is the one being
        /// executed.
        /// </summary>
        private List<RunFrame> _Frames = new List<RunFrame>();
        /// <summary>
        /// Outcome of the last run. Once the stack is empty it stays as set, so later Ticks with no
        /// frames keep returning it.
        /// </summary>
        private TaskStatus _Status = TaskStatus.Running;

        public static BehaviorTreeRunner Rent()
        {
            return _Pool.Get();
        }

        public static void Return(BehaviorTreeRunner runner)
        {
            _Pool.Release(runner);
        }

        public bool HasFrames => _Frames.Count > 0;

        private RunFrame PeekFrame()
        {
            return _Frames[_Frames.Count - 1];
        }

        private RunFrame PopFrame()
        {
            RunFrame frame = PeekFrame();
            _Frames.RemoveAt(_Frames.Count - 1);
            return frame;
        }

        /// <summary>
        /// Pushes an unstarted frame for the wire's target node, so the next Tick calls
        /// BeginExecution on it. It returns false and leaves the status alone when the wire is
        /// already on top. It returns false and sets the status to Failure when the wire isn't
        /// Stopped, has no PortBase input, or leads to a missing or disabled node. On success the
        /// status goes back to Running.
        /// </summary>
        public bool BeginWire(BehaviorTreeWire wire)
        {
            if (_Frames.Count > 0 && PeekFrame().wire == wire)
            {
                return false;
            }

            if (wire.State != BehaviorTreeState.Stopped)
            {
                _Status = TaskStatus.Failure;
                return false;
            }

            PortBase port = wire.InputPort as PortBase;
            if (port == null)
            {
                _Status = TaskStatus.Failure;
                return false;
            }

            BehaviorTreeNode node = port.Node as BehaviorTreeNode;
            if (node == null || !node.IsComponentEnabled())
            {
                _Status = TaskStatus.Failure;
                return false;
            }

            _Status = TaskStatus.Running;
            RunFrame frame = RunFrame.Rent();
            frame.started = false;
            frame.wire = wire;
            frame.node = node;
            // Links both sides to the frame: the node can reach this runner (an embedded
            // SingleCompositeBase uses it as its shared runner), and the wire holds its frame.
            // Detach clears both links.
            frame.node.treeContext = this;
            wire.contextHandle = frame;
            _Frames.Add(frame);
            return true;
        }

        /// <summary>
        /// Pops and finishes frames from the top down to and including the one for this wire;
        /// finishing notifies abort receivers and sets wires to Stopped. If no frame matches, the
        /// whole stack is emptied. Example: with [root, seq, leaf], UnwindTo(seq wire) pops leaf,
        /// then seq, and leaves [root].
        /// </summary>
        public void UnwindTo(BehaviorTreeWire wire)
        {
            while (_Frames.Count > 0)
            {
                RunFrame frame = PopFrame();
                if (frame == null)
                {
                    continue;
                }

                BehaviorTreeWire frameWire = frame.wire;
                frame.Finish();
                RunFrame.Return(frame);
                if (frameWire == wire)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Empties the stack by aborting every frame. This stops the wires and ends decorator
        /// evaluation but, unlike UnwindTo, does not notify abort receivers.
        /// </summary>
        public void ReleaseAll()
        {
            while (_Frames.Count > 0)
            {
                RunFrame frame = PopFrame();
                frame.Abort();
                RunFrame.Return(frame);
            }
        }

        /// <summary>
        /// Pops a frame whose node completed. It only detaches, so the wire keeps its Success or
        /// Failure state, and the outcome is then passed on.
        /// </summary>
        private void FinishTopFrame(bool succeeded)
        {
            RunFrame frame = PopFrame();
            frame.Detach();
            RunFrame.Return(frame);
            ReportResult(succeeded);
        }

        /// <summary>
        /// With an empty stack the outcome becomes the runner's status; otherwise it goes to the
        /// node now on top, the composite that pushed the finished frame.
        /// </summary>
        private void ReportResult(bool succeeded)
        {
            if (_Frames.Count == 0)
            {
                _Status = succeeded ? TaskStatus.Success : TaskStatus.Failure;
            }
            else
            {
                PeekFrame().node.NotifyCompositeAbort(succeeded);
            }
        }

        /// <summary>
        /// A non-Running result from CheckAbort unwinds this frame and everything above it, then
        /// reports that result to the frame below. A Selector frame may instead restart a
        /// higher-priority child. Returns true when the stack changed, so Tick must re-read its
        /// top.
        /// </summary>
        private bool CheckFrameAbort(RunFrame frame)
        {
            if (frame.started)
            {
                TaskStatus status = frame.node.CheckAbort();
                if (status != TaskStatus.Running)
                {
                    UnwindTo(frame.wire);
                    ReportResult(status == TaskStatus.Success);
                    return true;
                }

                if (frame.node.GetComponent() is Selector selector && selector.TrySelectFirstRunnable())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Scans from the outermost frame inward, so an outer abort takes precedence over inner
        /// ones, and stops at the first frame that changed the stack.
        /// </summary>
        private bool CheckAborts()
        {
            for (int i = 0; i < _Frames.Count; i++)
            {
                if (CheckFrameAbort(_Frames[i]))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Updates services on every started frame, then steps the top frame repeatedly. A finished
        /// top frame pops, and the composite below it is evaluated next in the same pass. A
        /// single-child composite that stays Running has normally pushed its child, so the loop
        /// moves on to that child. Example: [seq] whose child A succeeds at once: seq starts and
        /// pushes A, A's Step returns Success, A pops and reports to seq, and seq is evaluated
        /// again.
        /// </summary>
        public TaskStatus Tick()
        {
            for (int i = 0; i < _Frames.Count; i++)
            {
                RunFrame frame = _Frames[i];
                if (frame.started && frame.node != null)
                {
                    frame.node.UpdateServices();
                }
            }

            ExecutionGuard guard = player.GetDebugSettings();
            int loopCount = 0;
            while (_Frames.Count > 0)
            {
                RunFrame frame = PeekFrame();
                // Checked before each step so that an abort raised by the last step takes effect
                // first. The continue re-reads the top, because the captured frame may have been
                // popped.
                if (CheckAborts())
                {
                    continue;
                }

                // A new frame's first step runs BeginExecution; a node that finishes right away
                // pops without being evaluated.
                if (!frame.started)
                {
                    TaskStatus startStatus = frame.Step();
                    if (startStatus != TaskStatus.Running)
                    {
                        FinishTopFrame(startStatus == TaskStatus.Success);
                        continue;
                    }
                }

                TaskStatus status = frame.Evaluate();
                // Evaluating can empty the stack, leaving nothing to step.
                if (_Frames.Count == 0)
                {
                    break;
                }

                if (status == TaskStatus.Running)
                {
                    // Only single-child composites loop on. Any other Running node, including a
                    // parallel composite, ends this tick with status Running.
                    if (!(frame.node.GetComponent() is SingleCompositeBase))
                    {
                        _Status = TaskStatus.Running;
                        break;
                    }

                    // Counts composite re-evaluations within this Tick. When the guard reports the
                    // limit for this node, the pass stops with the status unchanged.
                    loopCount++;
                    if (guard.CheckLoopLimit(loopCount, frame.node))
                    {
                        break;
                    }
                }
                else
                {
                    FinishTopFrame(status == TaskStatus.Success);
                }
            }

            return _Status;
        }

        /// <summary>
        /// Detached frames have a null node and are skipped.
        /// </summary>
        internal void SetPaused(bool paused)
        {
            for (int i = 0; i < _Frames.Count; i++)
            {
                IPauseReceiver receiver = _Frames[i].node;
                if (receiver != null)
                {
                    receiver.OnPause(paused);
                }
            }
        }

        /// <summary>
        /// Pool release action. Frames still listed are dropped without being returned to their
        /// pool; callers in this code run ReleaseAll first.
        /// </summary>
        private void Clear()
        {
            player = null;
            _Frames.Clear();
            _Status = TaskStatus.Running;
        }

        /// <summary>
        /// One stack entry: the wire, the node it leads to, and whether BeginExecution has run.
        /// Frames are pooled and reset on release.
        /// </summary>
        internal class RunFrame
        {
            private static ObjectPool<RunFrame> _Pool = new ObjectPool<RunFrame>(() => new RunFrame(), null, frame => frame.Reset(), null, true, 10, 10000);

            public BehaviorTreeWire wire;
            public BehaviorTreeNode node;
            public bool started;

            public static RunFrame Rent()
            {
                return _Pool.Get();
            }

            public static void Return(RunFrame frame)
            {
                _Pool.Release(frame);
            }

            /// <summary>
            /// Starts the node once and mirrors the result on the wire; later calls only return
            /// Running.
            /// </summary>
            public TaskStatus Step()
            {
                if (started)
                {
                    return TaskStatus.Running;
                }

                started = true;
                TaskStatus status = node.BeginExecution();
                if (status == TaskStatus.Running)
                {
                    wire.SetState(BehaviorTreeState.Running);
                }
                else
                {
                    wire.SetState(status == TaskStatus.Success ? BehaviorTreeState.Success : BehaviorTreeState.Failure);
                }

                return status;
            }

            /// <summary>
            /// Stops the wire and ends the node's decorator evaluation before detaching. The null
            /// checks let it run on a frame that is already detached.
            /// </summary>
            public void Abort()
            {
                if (wire != null)
                {
                    wire.SetState(BehaviorTreeState.Stopped);
                }

                if (node != null)
                {
                    node.EndDecoratorEvaluation();
                }

                Detach();
            }

            /// <summary>
            /// Undoes the links made by BeginWire and marks the node inactive, leaving the wire's
            /// state as it is.
            /// </summary>
            public void Detach()
            {
                if (node != null)
                {
                    node.IsActive = false;
                    node.treeContext = null;
                    node = null;
                }

                if (wire != null)
                {
                    wire.contextHandle = null;
                    wire = null;
                }
            }

            /// <summary>
            /// While the wire is Running, runs the node's executor, mirrors the result on the wire,
            /// and marks the node inactive once it completes. If the frame was detached during the
            /// call, the result is returned as is. When the wire is no longer Running, its stored
            /// Success or Failure is returned, and any other state counts as Running.
            /// </summary>
            public TaskStatus Evaluate()
            {
                if (wire.State == BehaviorTreeState.Running && node != null)
                {
                    ITaskExecutor executor = node;
                    TaskStatus status = SafeInvokeExtensions.SafeInvoke(executor);
                    if (wire == null)
                    {
                        return status;
                    }

                    BehaviorTreeState state = wire.State;
                    switch (status)
                    {
                        case TaskStatus.Running:
                            state = BehaviorTreeState.Running;
                            break;
                        case TaskStatus.Success:
                            state = BehaviorTreeState.Success;
                            node.IsActive = false;
                            break;
                        case TaskStatus.Failure:
                            state = BehaviorTreeState.Failure;
                            node.IsActive = false;
                            break;
                    }

                    wire.SetState(state);
                    return status;
                }

                switch (wire.State)
                {
                    case BehaviorTreeState.Success:
                        return TaskStatus.Success;
                    case BehaviorTreeState.Failure:
                        return TaskStatus.Failure;
                }

                return TaskStatus.Running;
            }

            /// <summary>
            /// Abort receivers are notified before Abort because Abort detaches the frame and
            /// clears its node.
            /// </summary>
            public void Finish()
            {
                if (node != null)
                {
                    node.NotifyAbortReceivers();
                }

                Abort();
            }

            private void Reset()
            {
                wire = null;
                node = null;
                started = false;
            }
        }
    }
}
