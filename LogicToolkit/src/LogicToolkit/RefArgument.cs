using UnityEngine;

namespace LogicToolkit
{
    /// <summary>
    /// Class that represents an input/output data pair linked via reference.
    /// </summary>
    /// <typeparam name="T">Type of data</typeparam>
    /// <typeparam name="TInputField">Type of InputFieldBase component</typeparam>
    [System.Serializable]
    [IgnoreGenerator]
    public sealed class RefArgument<T, TInputField> where TInputField : InputFieldBase<T>
    {
        /// <summary>
        /// The names are exposed so code outside the class can find the fields by name.
        /// </summary>
        internal const string _InputName = nameof(_Input);
        internal const string _OutputName = nameof(_Output);
        
        [SerializeField]
        private TInputField _Input;

        [SerializeField]
        private OutputDataPort<T> _Output;

        /// <summary>
        /// Gets the values of the data.
        /// </summary>
        /// <returns>Value of data</returns>
        public T GetValue()
        {
            return _Input.Value;
        }
        
        /// <summary>
        /// Sets the values of the data.
        /// </summary>
        /// <param name="value">Value of data</param>
        public void SetValue(in T value)
        {
            _Output.SetValue(value);
        }
    }
}
