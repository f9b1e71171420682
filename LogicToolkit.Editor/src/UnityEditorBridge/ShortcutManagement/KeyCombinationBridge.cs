using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEditor.ShortcutManagement;

namespace LogicToolkit.UnityEditorBridge.ShortcutManagement
{
    public static class KeyCombinationBridge
    {
        /// <summary>
        /// Writes a shortcut in the hotkey syntax of menu item names: '%' for the action key
        /// (Ctrl, or Cmd on macOS), '#' for Shift, '&amp;' for Alt, '_' when there is no modifier,
        /// then the key. A menu shows one key combination only, so an empty or multi-key sequence
        /// gives an empty string.
        /// </summary>
        public static string SequenceToMenuString(IEnumerable<KeyCombination> keyCombinations)
        {
            var combinations = keyCombinations?.ToList();
            if (combinations == null || combinations.Count != 1)
                return string.Empty;

            var combination = combinations[0];
            var builder = new StringBuilder();
            var modifiers = combination.modifiers;
            if ((modifiers & ShortcutModifiers.Action) != 0)
                builder.Append('%');
            if ((modifiers & ShortcutModifiers.Shift) != 0)
                builder.Append('#');
            if ((modifiers & ShortcutModifiers.Alt) != 0)
                builder.Append('&');
            if (builder.Length == 0)
                builder.Append('_');
            builder.Append(GetKeyName(combination.keyCode.ToString()));
            return builder.ToString();
        }

        /// <summary>
        /// Letters and digits are written as the lower-case character, keys with a menu name by
        /// that name, any other key by its KeyCode name.
        /// </summary>
        static string GetKeyName(string keyCodeName)
        {
            if (keyCodeName.Length == 1)
                return keyCodeName.ToLowerInvariant();
            if (keyCodeName.Length == 6 && keyCodeName.StartsWith("Alpha"))
                return keyCodeName.Substring(5);
            switch (keyCodeName)
            {
                case "LeftArrow": return "LEFT";
                case "RightArrow": return "RIGHT";
                case "UpArrow": return "UP";
                case "DownArrow": return "DOWN";
                case "PageUp": return "PGUP";
                case "PageDown": return "PGDN";
                case "Insert": return "INS";
                case "Delete": return "DEL";
                default: return keyCodeName.ToUpperInvariant();
            }
        }
    }
}
