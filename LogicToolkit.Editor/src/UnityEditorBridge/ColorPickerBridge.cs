using System;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;

namespace LogicToolkit.UnityEditorBridge
{
    public static class ColorPickerBridge
    {
        /// <summary>
        /// Opens the color picker on color; each color picked in it is passed to
        /// colorChangedCallback. One picker is open at a time: showing it again replaces the
        /// request.
        /// </summary>
        public static void Show(Action<Color> colorChangedCallback, Color color, bool showAlpha, bool hdr)
        {
            ColorPickerWindow.Open(colorChangedCallback, color, showAlpha, hdr);
        }

        /// <summary>
        /// The picker: a window holding one color field.
        /// </summary>
        internal class ColorPickerWindow : EditorWindow
        {
            static ColorPickerWindow s_Instance;

            internal static void Open(Action<Color> colorChangedCallback, Color color, bool showAlpha, bool hdr)
            {
                if (s_Instance == null)
                    s_Instance = CreateInstance<ColorPickerWindow>();

                var field = new ColorField(null)
                {
                    showAlpha = showAlpha,
                    hdr = hdr,
                };
                field.SetValueWithoutNotify(color);
                field.RegisterValueChangedCallback(evt => colorChangedCallback?.Invoke(evt.newValue));

                s_Instance.rootVisualElement.Clear();
                s_Instance.rootVisualElement.Add(field);
                s_Instance.ShowAuxWindow();
            }

            void OnDisable()
            {
                if (s_Instance == this)
                    s_Instance = null;
            }
        }
    }
}
