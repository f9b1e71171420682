using Internal;

namespace LogicToolkit
{
    /// <summary>
    /// The base class of all NodeComponents that evaluates into 'true' or 'false' when run.
    /// </summary>
    [GroupName(EvaluateComponent.Evaluators)]
    public abstract class EvaluateComponent : NodeComponent, IEvaluator
    {
        internal const string Evaluators = "Evaluators";
        protected abstract bool OnEvaluate();

        bool IEvaluator.Evaluate()
        {
            return OnEvaluate();
        }
    }
}
