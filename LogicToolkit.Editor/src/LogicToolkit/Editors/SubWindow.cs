/*
 * Links an editor window to the drop-down window that had focus when it was enabled. The window
 * registers with that parent on enable; on disable it unregisters and gives focus back to the
 * parent.
 */
using UnityEditor;

namespace LogicToolkit.Editors
{
    internal class SubWindow : EditorWindow
    {

        DropDownNonAuxWindow parent;

        protected virtual void OnEnable()
        {
            // Null unless the focused window is a DropDownNonAuxWindow; in that case no parent
            // link is kept.
            parent = EditorWindow.focusedWindow as DropDownNonAuxWindow;

            if (parent != null)
            {
                parent.RegisterWindow(this);
            }
        }

        protected virtual void OnDisable()
        {
            if (parent != null)
            {
                parent.UnregisterWindow(this);
                parent.Focus();
            }
        }
    }
}
