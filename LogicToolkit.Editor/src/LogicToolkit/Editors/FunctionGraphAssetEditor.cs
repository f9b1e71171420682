/*
 * Builds the inspector for function graph assets and their subclasses as a UI Toolkit tree: a
 * disabled script field, then an open-editor button, then the property fields chosen by
 * DrawTargetFields, which subclass editors can override.
 */
using System;
using Localization;
using UnityEditor;
using UnityEngine.UIElements;

namespace LogicToolkit.Editors
{
    [CustomEditor(typeof(FunctionGraphAssetBase), editorForChildClasses: true)]
    internal class FunctionGraphAssetEditor : Editor
    {
        protected virtual void DrawTargetFields(VisualElement rootView)
        {
            var type = this.target.GetType();
            var attribute = Core.AttributeCache.GetAttribute<TargetFieldNameAttribute>(type);
            // The name comes from a TargetFieldNameAttribute on the concrete asset type, with a
            // fixed name from the string table as fallback, and is passed with a second fixed name
            // to AddPropertyFields.
            var fieldName = attribute?.FieldName ?? StringTable.GetString117();
            PropertyFieldUtility.AddPropertyFields(rootView, base.serializedObject, false,
                new String[] {fieldName, StringTable.GetString118()});
        }
        public override VisualElement CreateInspectorGUI()
        {
            VisualElement rootView = new VisualElement();
            LogicObjectEditor.AddDisabledScriptField(rootView, this);
            LogicObjectEditor.AddOpenEditorButton(rootView, this);
            DrawTargetFields(rootView);
            return rootView;
        }
    }
}
