// Stand-in for Unity's editor GUI helpers (EditorGUIUtility, EditorGUI, EditorGUILayout, EditorStyles,
// AssetPreview, InternalEditorUtility icons): sizes have Unity's default values, icons and previews are
// blank placeholder textures (one per name), and nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEditor.StandIn;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    public sealed class EditorGUIUtility : GUIUtility
    {
        public static float singleLineHeight => 18f;

        public static float standardVerticalSpacing => 2f;

        public static float labelWidth { get; set; } = 150f;

        public static float fieldWidth { get; set; } = 50f;

        /// <summary>
        /// This is fixed at true here; Unity reports whether the dark editor skin is in use.
        /// </summary>
        public static bool isProSkin => true;

        public static bool wideMode { get; set; } = true;

        public static bool hierarchyMode { get; set; }

        /// <summary>The object PingObject was last asked to show.</summary>
        public static Object lastPingedObject { get; private set; }

        /// <summary>
        /// This only records the object here; Unity also highlights it in the Project or Hierarchy
        /// window.
        /// </summary>
        public static void PingObject(Object obj) => lastPingedObject = obj;

        public static void PingObject(int targetInstanceID) => lastPingedObject = EditorUtility.InstanceIDToObject(targetInstanceID);

        public static Texture2D FindTexture(string name) => string.IsNullOrEmpty(name) ? null : Icons.Placeholder(name);

        public static GUIContent IconContent(string name) => new GUIContent(FindTexture(name));

        public static GUIContent IconContent(string name, string text) => new GUIContent(text, FindTexture(name));

        /// <summary>"Name (Type)" or "None (Type)", with the type's icon.</summary>
        public static GUIContent ObjectContent(Object obj, Type type)
        {
            var typeName = type != null ? type.Name : obj != null ? obj.GetType().Name : "Object";
            var text = obj != null ? obj.name + " (" + typeName + ")" : "None (" + typeName + ")";
            return new GUIContent(text, obj != null ? GetIconForObject(obj) : AssetPreview.GetMiniTypeThumbnail(type));
        }

        public static GUIContent TrTextContent(string text, string tooltip = null, Texture icon = null) => new GUIContent(text, icon, tooltip);

        public static GUIContent TrIconContent(string iconName, string tooltip = null) => new GUIContent(string.Empty, FindTexture(iconName), tooltip);

        public static Texture2D GetIconForObject(Object obj) => obj == null ? null : Icons.Placeholder("icon:" + obj.GetType().Name);

        /// <summary>
        /// The call is ignored in this stub, while Unity assigns the icon to the object or script.
        /// </summary>
        public static void SetIconForObject(Object obj, Texture2D icon) { }

        public static void DrawColorSwatch(Rect position, Color color) { }

        /// <summary>1 while the pointer is allowed to wrap around the screen during a drag, else 0.</summary>
        public static int wantsMouseJumping { get; private set; }

        public static void SetWantsMouseJumping(int wantz) => wantsMouseJumping = wantz;

        public static Object Load(string path) => EditorResourcesLoader.Load(path);

    }

    internal static class EditorResourcesLoader
    {
        public static Object Load(string path)
        {
            var asset = AssetDatabase.LoadMainAssetAtPath(path);
            return asset != null ? asset : Icons.Placeholder(path);
        }
    }

    public sealed class EditorGUI
    {
        static readonly Stack<bool> s_ChangeChecks = new Stack<bool>();

        /// <summary>Set when a control changes its value between BeginChangeCheck and EndChangeCheck.</summary>
        public static bool changed { get; set; }

        public static void BeginChangeCheck()
        {
            s_ChangeChecks.Push(changed);
            changed = false;
        }

        public static bool EndChangeCheck()
        {
            var result = changed;
            changed = (s_ChangeChecks.Count > 0 ? s_ChangeChecks.Pop() : false) || result;
            return result;
        }

        public static void DropShadowLabel(Rect position, string text) { }

        public static void DropShadowLabel(Rect position, string text, GUIStyle style) { }

        public static void DropShadowLabel(Rect position, GUIContent content, GUIStyle style) { }

        public static int indentLevel { get; set; }

        static string s_CopiedValue;
        static SerializedPropertyType s_CopiedType = SerializedPropertyType.Generic;

        /// <summary>The property's context menu: copy and paste of its value, copy of its path, and duplicate/delete for array elements.</summary>
        public static GenericMenu FillPropertyContextMenu(SerializedProperty property, SerializedProperty linkedProperty = null, GenericMenu menu = null)
        {
            if (property == null) return menu;
            menu = menu ?? new GenericMenu();
            var copy = property.Copy();
            var type = copy.propertyType;
            if (type != SerializedPropertyType.Generic && type != SerializedPropertyType.ManagedReference)
            {
                menu.AddItem(new GUIContent("Copy"), false, () =>
                {
                    s_CopiedValue = UnityEditor.UIElements.PropertyValues.Signature(copy);
                    s_CopiedType = copy.propertyType;
                    s_CopiedBoxed = UnityEditor.UIElements.PropertyValues.Read(copy);
                });
                if (s_CopiedValue != null && s_CopiedType == type)
                    menu.AddItem(new GUIContent("Paste"), false, () =>
                    {
                        UnityEditor.UIElements.PropertyValues.Write(copy, s_CopiedBoxed);
                        copy.serializedObject.ApplyModifiedProperties();
                    });
                else
                    menu.AddDisabledItem(new GUIContent("Paste"));
            }
            menu.AddItem(new GUIContent("Copy Property Path"), false, () => GUIUtility.systemCopyBuffer = copy.propertyPath);
            var path = copy.propertyPath;
            var open = path.LastIndexOf(".Array.data[", StringComparison.Ordinal);
            if (open >= 0 && path.EndsWith("]", StringComparison.Ordinal))
            {
                var arrayPath = path.Substring(0, open);
                var indexText = path.Substring(open + ".Array.data[".Length).TrimEnd(']');
                if (int.TryParse(indexText, out var index))
                {
                    menu.AddSeparator(string.Empty);
                    menu.AddItem(new GUIContent("Duplicate Array Element"), false, () =>
                    {
                        var array = copy.serializedObject.FindProperty(arrayPath);
                        array?.InsertArrayElementAtIndex(index);
                        copy.serializedObject.ApplyModifiedProperties();
                    });
                    menu.AddItem(new GUIContent("Delete Array Element"), false, () =>
                    {
                        var array = copy.serializedObject.FindProperty(arrayPath);
                        array?.DeleteArrayElementAtIndex(index);
                        copy.serializedObject.ApplyModifiedProperties();
                    });
                }
            }
            return menu;
        }

        static object s_CopiedBoxed;

        public static bool showMixedValue { get; set; }
    }

    public sealed class EditorGUILayout
    {
        /// <summary>The next rectangle of an automatic layout, one line high, full width (no layout engine here).</summary>
        public static Rect GetControlRect(params GUILayoutOption[] options) => GetControlRect(true, EditorGUIUtility.singleLineHeight, options);

        public static Rect GetControlRect(bool hasLabel, params GUILayoutOption[] options) => GetControlRect(hasLabel, EditorGUIUtility.singleLineHeight, options);

        /// <summary>
        /// This returns a zero-width rectangle at the origin and ignores hasLabel and options,
        /// whereas Unity reserves a rectangle in the current layout.
        /// </summary>
        public static Rect GetControlRect(bool hasLabel, float height, params GUILayoutOption[] options) => new Rect(0, 0, 0, height);

        public static Rect GetControlRect(bool hasLabel, float height, GUIStyle style, params GUILayoutOption[] options) => new Rect(0, 0, 0, height);
    }

    public sealed class EditorStyles
    {
        static readonly Dictionary<string, GUIStyle> s_Styles = new Dictionary<string, GUIStyle>();

        static GUIStyle Get(string name)
        {
            // Each style is a fresh GUIStyle with only its name set, unlike Unity's, which carry
            // the editor skin's fonts, padding and backgrounds.
            if (!s_Styles.TryGetValue(name, out var style)) s_Styles[name] = style = new GUIStyle { name = name };
            return style;
        }

        public static GUIStyle colorField => Get("ColorField");
        public static GUIStyle label => Get("ControlLabel");
        public static GUIStyle boldLabel => Get("BoldLabel");
        public static GUIStyle miniLabel => Get("MiniLabel");
        public static GUIStyle helpBox => Get("HelpBox");
        public static GUIStyle toolbar => Get("Toolbar");
        public static GUIStyle toolbarButton => Get("ToolbarButton");
        public static GUIStyle objectField => Get("ObjectField");
    }

    public sealed class AssetPreview
    {
        public static Texture2D GetAssetPreview(Object asset) => asset == null ? null : Icons.Placeholder("preview:" + asset.GetInstanceID());

        public static Texture2D GetMiniThumbnail(Object obj) => obj == null ? null : Icons.Placeholder("icon:" + obj.GetType().Name);

        public static Texture2D GetMiniTypeThumbnail(Type type) => type == null ? null : Icons.Placeholder("icon:" + type.Name);

        /// <summary>
        /// This is fixed at false; Unity reports true while previews are still being generated.
        /// </summary>
        public static bool IsLoadingAssetPreview(int instanceID) => false;

        public static bool IsLoadingAssetPreviews() => false;
    }
}

namespace UnityEditor.StandIn
{
    /// <summary>Blank placeholder textures for icons and previews: one 1×1 clear texture per name.</summary>
    internal static class Icons
    {
        static readonly Dictionary<string, Texture2D> s_Icons = new Dictionary<string, Texture2D>(StringComparer.Ordinal);

        public static Texture2D Placeholder(string name)
        {
            if (name == null) return null;
            if (!s_Icons.TryGetValue(name, out var texture) || texture == null)
            {
                texture = new Texture2D(1, 1) { name = name, hideFlags = HideFlags.HideAndDontSave };
                s_Icons[name] = texture;
            }
            return texture;
        }
    }
}

namespace UnityEditorInternal
{
    public class InternalEditorUtility
    {
        public static Texture2D FindIconForFile(string fileName) =>
            UnityEditor.StandIn.Icons.Placeholder("file:" + System.IO.Path.GetExtension(fileName ?? string.Empty).ToLowerInvariant());

        /// <summary>
        /// These are fixed values in this stub (no human user, batch mode), whereas Unity reports
        /// how the editor was actually started.
        /// </summary>
        public static bool isHumanControllingUs => false;

        public static bool inBatchMode => true;
    }
}

namespace UnityEditor.Experimental
{
    public class EditorResources
    {
        public static string emptyFolderIconName => "FolderEmpty Icon";

        public static string folderIconName => "Folder Icon";
    }
}
