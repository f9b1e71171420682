/*
 * A flow node that picks one execute output from a switch table by its input value, plays it, and
 * forwards update and pause calls to it while active. It completes by transitioning through its
 * Completed port in three cases: no output is chosen, the chosen output does not start, or that
 * output's flow ends at an exit node. Deactivation stops the chosen output and forgets it.
 */
using System;
using Internal;
using EncodedStrings;
using UnityEngine;

namespace LogicToolkit
{
    [System.Serializable][MenuName("Flow Controls/Switch")][FixedTitleName("Switch")][AssetGuid("")]
    internal sealed class SwitchNode : FlowNode, IUpdateReceiver, IPauseReceiver
    {
        private Func<OutputExecutePort, FlowExitNode, bool> exitCallback;
        private OutputExecutePort activePort = null;

        internal static string TitleKey()
        {
            return StringTable.GetString79();
        }

        internal static string MenuKey()
        {
            return StringTable.GetString143();
        }

        protected override void OnActivated()
        {
            base.OnActivated();
            activePort=_SwitchData?.GetValue();
            exitCallback ??= OnExit;
            // A null table, a null port or a Play that returns false all lead straight to
            // Complete.
            if (activePort?.Play(exitCallback) ?? false)
            {
            }
            else
            {
                Complete();
            }
        }

        protected override void OnDeactivated()
        {
            base.OnDeactivated();
            activePort?.Stop();
            activePort = null;
        }

        private void Complete()
        {
            Transition(_Completed, true);
        }

        private bool OnExit(OutputExecutePort s, FlowExitNode t)
        {
            // A null exit or an ExitNode ends the switch. Any other exit returns false and is left
            // to the caller.
            if (t is null || t is ExitNode)
            {
                Complete();
                return true;
            }
            return false;
        }

        void IUpdateReceiver.OnUpdate()
        {
            activePort?.Update();
        }

        void IPauseReceiver.OnPause(bool pause)
        {
            if (pause)
            {
                activePort?.Pause();
            }
            else
            {
                activePort?.Resume();
            }
        }

        [SerializeField]
        [FieldPlacement(FieldPlacement.Top)]
        private SerializableType _Type = new SerializableType(typeof(int));
        internal static string TypeFieldName() => nameof(_Type);
        [SerializeReference]
        [FieldPlacement(FieldPlacement.Top)]
        private IValueSource<OutputExecutePort> _SwitchData=new SwitchTable<int,InputField<int>,OutputExecutePort>();
        internal static string CasesFieldName() => nameof(_SwitchData);
        [SerializeField]
        private OutputTransitionPort _Completed = new OutputTransitionPort();
    }
}
