// Stand-in for Unity's UnityEngine.GUILayout and GUILayoutOption: layout options kept as plain values (no IMGUI layout is run).
namespace UnityEngine
{
    public sealed class GUILayoutOption
    {
        public enum Type { FixedWidth, FixedHeight, MinWidth, MaxWidth, MinHeight, MaxHeight, StretchWidth, StretchHeight }

        public Type type { get; }
        public object value { get; }

        public GUILayoutOption(Type type, object value)
        {
            this.type = type;
            this.value = value;
        }
    }

    public class GUILayout
    {
        public static GUILayoutOption Width(float width) => new GUILayoutOption(GUILayoutOption.Type.FixedWidth, width);
        public static GUILayoutOption Height(float height) => new GUILayoutOption(GUILayoutOption.Type.FixedHeight, height);
        public static GUILayoutOption MinWidth(float minWidth) => new GUILayoutOption(GUILayoutOption.Type.MinWidth, minWidth);
        public static GUILayoutOption MaxWidth(float maxWidth) => new GUILayoutOption(GUILayoutOption.Type.MaxWidth, maxWidth);
        public static GUILayoutOption ExpandWidth(bool expand) => new GUILayoutOption(GUILayoutOption.Type.StretchWidth, expand ? 1 : 0);
        public static GUILayoutOption ExpandHeight(bool expand) => new GUILayoutOption(GUILayoutOption.Type.StretchHeight, expand ? 1 : 0);
    }
}
