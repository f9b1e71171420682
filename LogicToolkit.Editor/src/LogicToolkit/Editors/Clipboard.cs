/*
 * Keeps one copied object for editor copy and paste, stored on the system clipboard as a type
 * name, a colon and the object's editor JSON. Copy writes that text and keeps a clone made from
 * the object's serialized fields. TryGetContext first re-reads the system clipboard. If the text
 * has changed, it rebuilds the object by creating an instance of the named type and overwriting it
 * from the JSON. Both fields are serialized on the ScriptableSingleton instance.
 */
using System;
using UnityEditor;
using UnityEngine;
using Controls;

namespace LogicToolkit.Editors
{
    internal class Clipboard : ScriptableSingleton<Clipboard>
    {
        static readonly string _Separator = ":";
        static string _CreateString(Type type)
        {
            return TypeDisplayUtility.GetSimpleTypeName(type) + _Separator;
        }
        
        [SerializeReference]
        internal object _Context;
        
        [SerializeField]
        internal string _RowContents;
        
        void _RefreshClipboardContents()
        {
            var newText = GUIUtility.systemCopyBuffer;
            // Unchanged text keeps the current context and skips parsing it again on every query.
            if (newText == _RowContents)
                return;

            _RowContents = newText;
            _Context = null;
            
            // Splits at the first colon only. For example, "Foo:{\"a\":1}" gives the type name
            // "Foo" and the JSON "{\"a\":1}", even though the JSON has colons of its own.
            var separatorIndex = newText.IndexOf(_Separator, StringComparison.Ordinal);
            if (separatorIndex == -1)
                return;

            var typename = newText.Substring(0, separatorIndex);

            var knownProperty = Type.GetType(typename, false);
            if (knownProperty == null)
                return;

            try
            {
                _Context = Activator.CreateInstance(knownProperty);
                EditorJsonUtility.FromJsonOverwrite(newText.Substring(separatorIndex+_Separator.Length), _Context);
            }
            catch
            {
                _Context = null;
            }
        }

        public bool HasContextOfType(Type type)
        {
            return TryGetContext(type, out var _);
        }
        public bool TryGetContext(Type type, out object clipboard)
        {
            _RefreshClipboardContents();

            // The context matches when its type can be assigned to the requested type, so a query
            // for a base type finds a derived object.
            if (_Context != null && type.IsAssignableFrom(_Context.GetType()))
            {
                clipboard = _Context;
                return true;
            }

            clipboard = null;
            return false;
        }

        public void Copy(object context)
        {
            var type = context.GetType();
            // Setting _RowContents to the same text means the next refresh sees no change and
            // keeps the clone, instead of rebuilding it from JSON.
            GUIUtility.systemCopyBuffer = _RowContents = _CreateString(type) + EditorJsonUtility.ToJson(context);
            var newContext = Activator.CreateInstance(type);
            // Copies the serialized fields into a fresh instance, so later edits to the source
            // object do not change what gets pasted.
            EditorUtility.CopySerializedManagedFieldsOnly(context, newContext);
            _Context = newContext;
        }
        
        public bool HasContextOfType<T>()
        {
            return TryGetContext<T>(out _);
        }
        
        public bool TryGetContext<T>(out T value)
        {
            if (TryGetContext(typeof(T), out var valueObj))
            {
                value = (T)valueObj;
                return true;
            }

            value = default;
            return false;
        }
        
        public void Copy<T>(T value)
        {
            Copy((object)value);
        }
    }
}
