using UnityEditor;

namespace LogicToolkit.Editors
{
    /// <summary>
    /// Provides the implementation of how to handle the instance creation after selecting a type
    /// </summary>
    public interface ITypeMenuContext
    {
        /// <summary>
        /// Called with the property that was just given an instance of the chosen type.
        /// </summary>
        void OnCreated(SerializedProperty property);
    }
}
