using System;
using Internal;

namespace LogicToolkit
{
    /// <summary>
    /// A base class of all NodeComponents that can execute exposed events.
    /// </summary>
    [GroupName("Events")]
    public abstract class EventComponent : ActivatableComponent, IActionNotifier
    {
        private event Action Event;

        void IActionNotifier.AddCompletedHandler(Action callback)
        {
            Event += callback;
        }

        void IActionNotifier.RemoveCompletedHandler(Action callback)
        {
            Event -= callback;
        }

        protected void OnEvent()
        {
            Event?.Invoke();
        }
    }
}
