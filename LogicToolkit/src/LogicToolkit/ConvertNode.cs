/*
 * Base for nodes that convert the value of one input data port into another type on an output
 * port. Subclasses supply Convert.
 */
using EncodedStrings;
using Internal;
using UnityEngine;

namespace LogicToolkit
{
    [UssClass("convert-node")]
    [FlowTag]
    [AssetGuid("")]
    public abstract class ConvertNode : ComputeNodeBase
    {
        [SerializeReference]
        private IInputDataPort _Input;
        internal static string GetInputFieldName() => nameof(_Input);

        [SerializeReference]
        private IOutputDataPort _Output;
        internal static string GetOutputFieldName() => nameof(_Output);

        protected abstract void Convert(IInputDataPort input, IOutputDataPort output);

        internal static string SourceTitle => StringTable.GetString99();

        internal static string TargetTitle => StringTable.GetString98();

        /// <summary>
        /// Each recompute passes both serialized ports to Convert. Whether the output is touched
        /// when the input has no value is left to the subclass.
        /// </summary>
        private protected sealed override void ComputeCore()
        {
            Convert(_Input, _Output);
        }
    }
}
