/*
 * Routes the explicit IActionHandler.OnAction call to a protected virtual OnAction hook, which
 * derived actions override.
 */
using Internal;

namespace LogicToolkit
{
    [GroupName("Actions")]
    public abstract class ActionComponent : NodeComponent, IActionHandler
    {
        protected virtual void OnAction() { }

        void IActionHandler.OnAction()
        {
            OnAction();
        }
    }
}
