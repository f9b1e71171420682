// Stand-in for Unity's UnityEngine.GUIUtility: IMGUI control state, the clipboard and screen coordinates (no GUI views: GUI space equals screen space).
namespace UnityEngine
{
    public class GUIUtility
    {
        static int s_ControlId;

        /// <summary>The control that has the mouse; 0 when none.</summary>
        public static int hotControl { get; set; }
        public static int keyboardControl { get; set; }

        /// <summary>The stand-in's clipboard: kept in memory for the process.</summary>
        public static string systemCopyBuffer { get; set; } = string.Empty;

        public static int GetControlID(FocusType focus) => ++s_ControlId;
        public static int GetControlID(int hint, FocusType focusType) => ++s_ControlId;

        public static void ExitGUI() => throw new ExitGUIException();

        public static Rect GUIToScreenRect(Rect guiRect) => guiRect;
        public static Vector2 GUIToScreenPoint(Vector2 guiPoint) => guiPoint;
        public static Rect ScreenToGUIRect(Rect screenRect) => screenRect;
        public static Vector2 ScreenToGUIPoint(Vector2 screenPoint) => screenPoint;
    }

    /// <summary>Thrown by GUIUtility.ExitGUI to leave the current IMGUI pass, as Unity does.</summary>
    public sealed class ExitGUIException : System.Exception { }

    public enum FocusType
    {
        Native = 0,
        Keyboard = 1,
        Passive = 2
    }
}
