// Stand-in for Unity's UnityEditor.ObjectNames: display names made from variable names, unique names,
// and inspector titles.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    public sealed class ObjectNames
    {
        /// <summary>"m_myVariable" → "My Variable", "_someField" → "Some Field", "kConstant" → "Constant", "HTTPServer" → "HTTP Server".</summary>
        public static string NicifyVariableName(string name)
        {
            if (string.IsNullOrEmpty(name)) return string.Empty;
            var start = 0;
            if (name.StartsWith("m_", StringComparison.Ordinal)) start = 2;
            else if (name.Length > 1 && name[0] == 'k' && char.IsUpper(name[1])) start = 1;
            while (start < name.Length && name[start] == '_') start++;
            if (start >= name.Length) return name;
            var builder = new StringBuilder(name.Length + 8);
            for (int i = start; i < name.Length; i++)
            {
                var c = name[i];
                if (c == '_')
                {
                    if (builder.Length > 0 && builder[builder.Length - 1] != ' ') builder.Append(' ');
                    continue;
                }
                if (builder.Length == 0)
                {
                    builder.Append(char.ToUpperInvariant(c));
                    continue;
                }
                var previous = name[i - 1];
                var next = i + 1 < name.Length ? name[i + 1] : '\0';
                var boundary =
                    (char.IsUpper(c) && (char.IsLower(previous) || char.IsDigit(previous))) ||
                    (char.IsUpper(c) && char.IsUpper(previous) && char.IsLower(next)) ||
                    (char.IsDigit(c) && char.IsLetter(previous));
                if (boundary && builder[builder.Length - 1] != ' ') builder.Append(' ');
                builder.Append(c);
            }
            return builder.ToString().Trim();
        }

        /// <summary>The name itself if unused, else "name (1)", "name (2)" …</summary>
        public static string GetUniqueName(string[] existingNames, string name)
        {
            existingNames = existingNames ?? Array.Empty<string>();
            if (!existingNames.Contains(name)) return name;
            var baseName = name;
            var match = Regex.Match(name, @"^(.*?)\s*\((\d+)\)$");
            var number = 1;
            if (match.Success)
            {
                baseName = match.Groups[1].Value;
                number = int.Parse(match.Groups[2].Value);
            }
            while (true)
            {
                var candidate = baseName + " (" + number + ")";
                if (!existingNames.Contains(candidate)) return candidate;
                number++;
            }
        }

        public static string GetInspectorTitle(Object obj) => GetInspectorTitle(obj, false);

        public static string GetInspectorTitle(Object obj, bool multiObjects)
        {
            if (obj == null) return "Nothing Selected";
            var typeName = NicifyVariableName(obj.GetType().Name);
            // A MonoBehaviour gets only its nicified class name here. Unity's title for a script
            // component adds " (Script)" after it.
            if (obj is UnityEngine.Component || obj is UnityEngine.GameObject || string.IsNullOrEmpty(obj.name))
                return typeName;
            return obj.name + " (" + typeName + ")";
        }

        public static string GetClassName(Object obj) => obj == null ? string.Empty : obj.GetType().Name;

        public static string GetDragAndDropTitle(Object obj) => obj == null ? string.Empty : obj.name + " (" + obj.GetType().Name + ")";
    }
}
