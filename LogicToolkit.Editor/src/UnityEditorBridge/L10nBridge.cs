using System.Reflection;
using UnityEditor;

namespace LogicToolkit.UnityEditorBridge
{
    public static class L10nBridge
    {
        /// <summary>
        /// Translates str in the localization group of the assembly, or in the editor's own
        /// group when the assembly names none.
        /// </summary>
        public static string Tr(string str, Assembly assembly)
        {
            var groupName = GetGroupName(assembly);
            return groupName != null ? L10n.Tr(str, groupName) : L10n.Tr(str);
        }

        /// <summary>
        /// The group an assembly's [assembly: Localization] attribute names (the assembly's own
        /// name when the attribute gives none), or null without the attribute.
        /// </summary>
        public static string GetGroupName(Assembly assembly)
        {
            var attribute = assembly.GetCustomAttribute<LocalizationAttribute>();
            if (attribute == null)
                return null;
            return attribute.locGroupName ?? assembly.GetName().Name;
        }
    }
}
