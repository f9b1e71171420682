/*
 * Displays the value of an IValueGetter: colors as a small IMGUI swatch, anything else as text.
 * Clicking the view logs the text with the value's Unity object as context and pings that object.
 */
using System;
using Localization;
using LogicToolkit;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;
using Uni = UnityEngine.Object;

namespace Metadata
{
    internal class ValueView : VisualElement
    {
        public static readonly string BaseUssClassName = StringTable.GetString244();
        public static readonly string TextUssClassName = $"{BaseUssClassName}{StringTable.GetString245()}";
        private TextElement _valueLabel;
        private IMGUIContainer _imGuiContainer;
        private IValueGetter _valueGetter;
        /// <summary>
        /// Color captured at bind time; the swatch draws this copy, not a live value.
        /// </summary>
        private Color _color;

        /// <summary>
        /// Swaps child elements by value type, so exactly one of the label and the IMGUI container
        /// exists after a bind. A Color read is tried first, then a Color32 read converted to
        /// Color; if neither succeeds, _color keeps its previous value. Text is read once here and
        /// is not refreshed until the next bind.
        /// </summary>
        public void BindValue(IValueGetter valueGetter)
        {
            _valueGetter = valueGetter;
            Type valueType = _valueGetter.GetValueType();
            if (valueType == typeof(Color) || valueType == typeof(Color32))
            {
                if (!_valueGetter.TryGetValue(out _color))
                {
                    if (_valueGetter.TryGetValue(out Color32 color32))
                        _color = color32;
                }
                if(_valueLabel != null)
                {
                    _valueLabel.RemoveFromHierarchy();
                    _valueLabel = null;
                }
                if (_imGuiContainer == null)
                {
                    _imGuiContainer = new IMGUIContainer(OnImGUI)
                    {
                        pickingMode = PickingMode.Ignore
                    };
                    Add(_imGuiContainer);
                }
            }
            else
            {
                if (_imGuiContainer != null)
                {
                    _imGuiContainer.RemoveFromHierarchy();
                    _imGuiContainer = null;
                }
                if (_valueLabel == null)
                {
                    _valueLabel = new TextElement()
                    {
                        pickingMode = PickingMode.Ignore
                    };
                    _valueLabel.AddToClassList(TextUssClassName);
                    Add(_valueLabel);
                }
                _valueLabel.text = ValueText();
            }
        }

        private void OnImGUI()
        {
            // Reserves a single-line rect 16 pixels wide and draws the cached color into it.
            Rect rect = EditorGUILayout.GetControlRect(false, EditorGUIUtility.singleLineHeight, EditorStyles.colorField, GUILayout.Width(16));
            EditorGUIUtility.DrawColorSwatch(rect, _color);
        }

        public ValueView()
        {
            AddToClassList(BaseUssClassName);
            RegisterCallback<MouseDownEvent>(OnMouseDown);
        }

        /// <summary>
        /// Prefers the object-string provider and falls back to GetValueString, using a fixed table
        /// string when either returns null. An exception becomes the displayed text instead of
        /// propagating.
        /// </summary>
        private string ValueText()
        {
            try
            {
                if (_valueGetter is ValueTextProvider valueGetterEx)
                {
                    return valueGetterEx.GetValueObjectString() ?? StringTable.GetString243();
                }

                return _valueGetter?.GetValueString() ?? StringTable.GetString243();
            }
            catch (Exception e)
            {
                return e.ToString();
            }
        }

        private void OnMouseDown(MouseDownEvent evt)
        {
            Uni unityValue = _valueGetter.GetValueObject() as Uni;
            Debug.Log(ValueText(), unityValue);
            // Only Unity objects are pinged; other values are only logged.
            if(unityValue != null)
                EditorGUIUtility.PingObject(unityValue);
            // Propagation is stopped so ancestor elements do not also receive this click.
            evt.StopPropagation();
        }
    }
}
