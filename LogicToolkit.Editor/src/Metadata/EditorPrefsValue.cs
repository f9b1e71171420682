/*
 * Keeps a single value of type T in EditorPrefs as JSON under a fixed key. The value loads lazily
 * on first access and falls back to the constructor's default when the key is absent or the stored
 * JSON fails to parse.
 */
using System;
using System.Collections.Generic;
using UnityEditor;

namespace Metadata
{
	internal class EditorPrefsValue<T>
	{
		#region Fields

		private ValueHolder _holder;
		private string _key;
		private bool _loaded;

		#endregion

		#region Constructors

		public EditorPrefsValue(string key, T defaultValue)
		{
			_key = key;
			_loaded = false;
			_holder = new ValueHolder { Value = defaultValue };
		}

		#endregion

		#region Methods

		private void EnsureLoaded()
		{
			// Loading happens at most once per instance, so later changes to the same key made
			// elsewhere are not seen.
			if (_loaded)
				return;

			if (EditorPrefs.HasKey(_key))
			{
				var json = EditorPrefs.GetString(_key);
				var previous = _holder.Value;
				try
				{
					EditorJsonUtility.FromJsonOverwrite(json, _holder);
				}
				catch
				{
					// Restores the value held before the failed overwrite, which is the
					// constructor's default.
					_holder.Value = previous;
				}
			}

			_loaded = true;
		}

		public T GetValue()
		{
			EnsureLoaded();
			return _holder.Value;
		}

		public void SetValue(T value)
		{
			EnsureLoaded();
			// An unchanged value skips the EditorPrefs write.
			if (EqualityComparer<T>.Default.Equals(_holder.Value, value))
				return;

			_holder.Value = value;
			var json = EditorJsonUtility.ToJson(_holder);
			EditorPrefs.SetString(_key, json);
		}

		#endregion

		#region Classes

		[Serializable]
		private class ValueHolder
		{
			public T Value;
		}

		#endregion
	}
}
