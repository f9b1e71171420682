/*
 * Caches one icon texture per value of an enum type, loaded once per T when the type is first
 * used, from ActionDebugger/{enum type name}/{value name}.png under the editor resources folder.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace App.Blackboard.Data
{
    static class EnumIconCache<T> where T : Enum
    {
        static Dictionary<T, Texture2D> s_Dictionary;

        static EnumIconCache ()
        {
            s_Dictionary = new Dictionary<T, Texture2D>();

            var name = typeof(T).Name;
            foreach (T value in Enum.GetValues(typeof(T)))
            {
                var tex = EditorResourceLoader.LoadEditorTexture($"ActionDebugger/{name}/{value}.png");
                // Values without an icon get no entry, so GetIcon returns null for them.
                if (tex != null)
                {
                    s_Dictionary[value] = tex;
                }
            }
        }


        public static Texture2D GetIcon (T value)
        {
            if (s_Dictionary.TryGetValue(value, out var texture2D))
            {
                return texture2D;
            }

            return null;
        }
    }
}
