/*
 * Declares the serialized argument records a subgraph call uses. PortArgument reports its value
 * type from a typed data port, while InputArgument and OutputArgument pair an Id with a
 * polymorphic input field or output port; SubGraphCaller matches these Ids against function graph
 * parameters to copy values in and out.
 */
using System;
using Internal;
using LogicToolkit;
using UnityEngine;

namespace Core
{
    [Serializable]
    internal class PortArgument<T0> : ArgumentBase where T0 : DataPortWithType
    {
        [SerializeField] private T0 _Port;
        internal static string PortLabel => EncodedStrings.StringTable.GetString80();
        /// <summary>
        /// Reads the port on each access, so the reported type follows any change to the port's
        /// Type.
        /// </summary>
        public override Type ValueType => _Port.Type;
        public T0 Port => _Port;
    }
    #region OutputArgument
    [Serializable]
    internal class OutputArgument : IdentityHolder
    {
        internal const string PROP__Output = nameof(_Output);
        /// <summary>
        /// SerializeReference keeps the concrete type of the assigned port object when it is
        /// serialized.
        /// </summary>
        [SerializeReference] private IOutputDataPort _Output;
        public IValueSetter OutputValue => _Output;
    }
    #endregion

    #region InputArgument
    [Serializable]
    internal class InputArgument : IdentityHolder
    {
        internal const string PROP__Input = nameof(_Input);
        [SerializeReference] private InputFieldBase _Input;
        public IValueGetter InputValue => _Input;
    }
    #endregion
    
}
