/*
 * Keeps one editor-only ScriptableObject holding the state of a script-creation view. GetInstance
 * reuses the static reference, or else any live instance found through
 * Resources.FindObjectsOfTypeAll, so an instance that outlives the static field is picked up
 * again; only when none exists is a hidden, unsaved one created.
 */
using UnityEditor;
using UnityEditor.Compilation;
using UnityEngine;

namespace LogicToolkit.Editors
{
	internal class NewScriptCache : ScriptableObject
	{
		private static NewScriptCache instance;
		private static bool TryFindInstance()
		{
			var found = Resources.FindObjectsOfTypeAll<NewScriptCache>();
			if (found != null && found.Length > 0)
			{
				instance = found[0];
				return true;
			}
			return false;
		}
		public static NewScriptCache GetInstance()
		{
			if (instance == null && !TryFindInstance())
			{
				instance = CreateInstance<NewScriptCache>();
				instance.hideFlags = HideFlags.HideInHierarchy | HideFlags.DontSave;
			}
			return instance;
		}
		/// <summary>
		/// Searches but never creates an instance.
		/// </summary>
		public static bool HasInstance()
		{
			if (instance == null)
				return TryFindInstance();
			return instance != null;
		}
		public Object cachedTarget;
		public string cachedName;
		public bool isValid;
		public Vector2 scrollPosition;
		public int selectedIndex;
		public SerializableType sourceType;
		public SerializableType targetType;
		[SerializeReference]
		public FieldAssignor FieldAssignor;
	}
}
