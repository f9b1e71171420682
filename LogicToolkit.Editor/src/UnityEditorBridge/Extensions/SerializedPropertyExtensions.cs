using System.Text.RegularExpressions;
using UnityEditor;

namespace LogicToolkit.UnityEditorBridge.Extensions
{
    public static class SerializedPropertyExtensions
    {
        static readonly Regex s_ArrayIndex = new Regex(@"\[\d+\]");

        /// <summary>
        /// The name the inspector shows for the property.
        /// </summary>
        public static string GetLocalizedDisplayName(this SerializedProperty property)
        {
            return property.displayName;
        }

        /// <summary>
        /// Hash of the property path with its array indices taken out, so every element of one
        /// array (and the same field inside each) gives the same hash.
        /// </summary>
        public static int GetHashCodeForPropertyPathWithoutArrayIndex(this SerializedProperty property)
        {
            return s_ArrayIndex.Replace(property.propertyPath, string.Empty).GetHashCode();
        }
    }
}
