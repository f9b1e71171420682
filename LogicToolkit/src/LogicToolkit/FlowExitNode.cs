/*
 * Base for exit nodes; on activation each one hands itself to the runner's HandleExit.
 */
using Internal;

namespace LogicToolkit
{
    [UssClass("flow-node")]
    [FlowTag]
    public abstract class FlowExitNode : ExecuteNode
    {
        protected override void OnActivated()
        {
            base.OnActivated();

            Runner.HandleExit(this);
        }

    }
}
