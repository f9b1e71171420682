/*
 * Base for components that wrap another node component, which is held as a serialized managed
 * reference in _ComponentData and returned by GetComponent. Pause notifications go first to the
 * wrapped component through SafeInvoke and then to this component's OnPause. Exceptions from
 * OnPause are caught and passed to AddCompletedHandler.
 */
using System;
using Internal;
using UnityEngine;

namespace LogicToolkit
{
    internal abstract class ExtendedComponent : NodeComponent, IPauseReceiver
    {
        [SerializeField]
        private NodeComponentData _ComponentData;
        internal static string ComponentFieldName() => nameof(_ComponentData);

        public NodeComponent GetComponent() => _ComponentData.GetManagedReference();

        void IPauseReceiver.OnPause(bool pause)
        {
            if (GetComponent() is IPauseReceiver receiver)
            {
                SafeInvokeExtensions.SafeInvoke(receiver, pause);
            }

            try
            {
                OnPause(pause);
            }
            catch (Exception e)
            {
                AddCompletedHandler(e);
            }
        }

        protected virtual void OnPause(bool pause) { }
    }
}
