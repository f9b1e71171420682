using UnityEditor;

namespace Controls
{
	/// <summary>
	/// Reports whether the editor is paused.
	/// </summary>
	internal class EditorPauseStatus : ComponentTypes.PauseStatus
	{
		/// <summary>
		/// Reads live editor state every time, so it follows pausing and resuming without caching.
		/// </summary>
		public bool IsEditorPaused => EditorApplication.isPaused;
	}
}
