using Core;

namespace LogicToolkit.BehaviorTrees
{
    /// <summary>
    ///     Extendable decorator, which notify its LoopCheckResult whether it is true by calling Evaluate method.
    ///     Performing the same child once each time is referred to as an iteration.
    ///     This case will first call Evaluate method to check the external conditions can return to this node whether fail or
    ///     success.
    /// </summary>
    public abstract class LoopCheckDecorator : Decorator, IConditionCheck
    {
        #region Methods

        /// <summary>
        ///     Main evaluation method.
        ///     When it return True, the child is performed again in a subsequent iteration.
        ///     When it return False, iteration stops and the result is returned to the parent node.
        /// </summary>
        protected virtual bool OnNext()
        {
            return false;
        }

        #endregion Methods

        #region Interfaces

        bool IConditionCheck.Check()
        {
            return OnNext();
        }

        #endregion Interfaces
    }
}
