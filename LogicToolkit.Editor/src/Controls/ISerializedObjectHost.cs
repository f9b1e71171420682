/*
 * Hands out the edited SerializedObject and commits its pending changes.
 */
using UnityEditor;

namespace Controls
{
    internal interface ISerializedObjectHost
    {
        SerializedObject TargetObject();
        void ApplyChanges();
    }
}
