/*
 * Loops a body execution over the elements of a collection input, writing each element to the
 * element output before the body plays. Activation resets the index to zero and plays the body if
 * there is a first element; otherwise it transitions to _Completed at once. Each normal finish,
 * Continue or Exit advances the index and restarts the body, or completes once the elements run
 * out, while Break completes at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Pool;
using Internal;

namespace LogicToolkit
{
    [Serializable]
    [FixedTitleName("For Each")]
    [MenuName("Flow Controls/For Each")]
    [AssetGuid("")]
    sealed class ForEachNode : FlowNode, IUpdateReceiver, IPauseReceiver
    {
        [SerializeField]
        SerializableType _ElementType = default;
        [SerializeReference]
        IInputDataPort _List;
        [SerializeField]
        [FieldOrder(-1)]
        OutputExecutePort _Body = new OutputExecutePort();
        [SerializeReference]
        IOutputDataPort _Element;
        [SerializeField]
        [FieldOrder(1)]
        OutputTransitionPort _Completed = new OutputTransitionPort();

        internal const string ElementTypeFieldName = nameof(_ElementType);
        internal const string ListFieldName = nameof(_List);
        internal const string ElementFieldName = nameof(_Element);
        internal const string BodyFieldName = nameof(_Body);
        internal const string CompletedFieldName = nameof(_Completed);

        /// <summary>
        /// Index of the current element; it is reset to 0 on every activation.
        /// </summary>
        int index;
        private Func<OutputExecutePort, FlowExitNode, bool> onCompleted;

        protected override void OnActivated()
        {
            base.OnActivated();

            index = 0;
            if (UpdateElement())
            {
                onCompleted ??= OnCompleted;
                // If Play returns false, control falls through to Completed.
                if (_Body.Play(onCompleted))
                {
                    return;
                }
            }

            Completed();
        }

        protected override void OnDeactivated()
        {
            base.OnDeactivated();

            _Body.Stop();
        }

        void IUpdateReceiver.OnUpdate()
        {
            _Body.Update();
        }

        void IPauseReceiver.OnPause(bool paused)
        {
            if (paused)
            {
                _Body.Pause();
            }
            else
            {
                _Body.Resume();
            }
        }

        private bool UpdateElement()
        {
            // An input that yields no ICollection is treated as empty, so the loop completes.
            if (_List.TryGetValue(out ICollection collection))
            {
                var count = collection.Count;
                // Count is read again on every step, so a collection that changes during the loop
                // moves the end; with 3 elements, indices 0, 1 and 2 run and index 3 ends the
                // loop.
                if (index < count)
                {
                    // The accessor is chosen by the configured element type and copies the element
                    // at index from the list input into the element output.
                    var accessor = ListAccessorUtility.GetListAccessor(_ElementType.Type);
                    accessor.GetElement(_List, index, _Element);
                    return true;
                }
            }
            return false;
        }

        private bool OnCompleted(OutputExecutePort outputExecute, FlowExitNode exitNode)
        {
            if (exitNode == null || exitNode is ExitNode || exitNode is ContinueNode)
            {
                index++;
                if (UpdateElement())
                {
                    outputExecute.Restart();
                }
                else
                {
                    Completed();
                }
                return true;
            }
            else if (exitNode is BreakNode breakNode)
            {
                // Break ends the loop without advancing the index.
                Completed();
                return true;
            }
            // Any other exit node is left unhandled, and the callback returns false.
            return false;
        }

        private void Completed()
        {
            Transition(_Completed);
        }
    }
}
