using Core;

namespace LogicToolkit.BehaviorTrees
{
    /// <summary>
    ///     Called when the status of hierarchy changed.
    /// </summary>
    public abstract class ResultChangeDecorator : Decorator, IValueCheck
    {
        #region Methods

        /// <summary>
        ///     Main result calculation method.
        ///     Return your computed result.
        /// </summary>
        protected virtual bool OnResult(bool result)
        {
            return result;
        }

        #endregion Methods

        #region Interfaces

        bool IValueCheck.AddCompletedHandler(bool result)
        {
            return OnResult(result);
        }

        #endregion Interfaces
    }
}
