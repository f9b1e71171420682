/*
 * Tabbed selector over the values of an enum. Each value gets a toolbar toggle and a body panel,
 * and the field's value decides which body is shown below the toolbar. Toggles stay hidden until
 * SetOptionContent assigns content to their value, so only values with content can be picked.
 * Clicking a toggle assigns the field value; SetValueWithoutNotify checks only the matching toggle
 * and swaps the shown body.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using App.Blackboard.Data;
using Controls;
using LogicToolkit.UnityEditorBridge;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;

namespace Metadata
{
    internal class EnumToolbarField<TEnum> : BindableValueField<TEnum> where TEnum: System.Enum
    {
        private readonly UnityEditor.UIElements.Toolbar _toolbar;
        private readonly VisualElement _slotRoot;
        private Dictionary<TEnum, EnumOption> _dictionary = new Dictionary<TEnum, EnumOption>();
        /// <summary>
        /// The default comparer compares the generic enum values without boxing.
        /// </summary>
        private static readonly EqualityComparer<TEnum> _Comparer = EqualityComparer<TEnum>.Default;

        public UnityEditor.UIElements.Toolbar GetToolbar() => _toolbar;

        public EnumToolbarField()
        {
            _toolbar = new UnityEditor.UIElements.Toolbar();
            Add(_toolbar);
            var container = new VisualElement()
            {
                style =
                {
                    flexDirection = FlexDirection.Row,
                    flexShrink = 0
                }
            };
            _toolbar.Add(container);
            // Dictionary.Add throws if the enum value list ever yields the same value twice.
            foreach (var value in EnumValueCache<TEnum>.EnumValues)
            {
                var tabData = new EnumOption(value, TabDataOnSelected);
                container.Add(tabData.Toggle);
                _dictionary.Add(value, tabData);
            }

            _slotRoot = new VisualElement()
            {
                style =
                {
                    flexGrow = 1,
                }
            };
            Add(_slotRoot);
        }

        public void SetOptionContent(TEnum key, VisualElement visualElement)
        {
            if(_dictionary.TryGetValue(key, out EnumOption value))
            {
                value.SetContent(visualElement);
            }
        }
        
        /// <summary>
        /// Clears the content of every option, which also hides every toggle.
        /// </summary>
        public void ClearOptionContents()
        {
            foreach (KeyValuePair<TEnum, EnumOption> keyValuePair in _dictionary)
            {
                EnumOption handle = keyValuePair.Value;
                handle.SetContent(null);
            }
        }
        
        public VisualElement GetOptionContent(TEnum key)
        {
            if(_dictionary.TryGetValue(key, out EnumOption value))
            {
                return value.GetContent();
            }

            return null;
        }
        
        /// <summary>
        /// Writes the value, then syncs every toggle without raising its change event so
        /// OnBtnOnValueChanged does not loop back into the value, and finally shows the new value's
        /// body.
        /// </summary>
        public override void SetValueWithoutNotify(TEnum value)
        {
            base.SetValueWithoutNotify(value);
            foreach (KeyValuePair<TEnum,EnumOption> keyValuePair in _dictionary)
            {
                keyValuePair.Value.Toggle.SetValueWithoutNotify(_Comparer.Equals(keyValuePair.Key, value));
            }

            SyncContent();
        }

        private void TabDataOnSelected(TEnum key)
        {
            value = key;
        }

        /// <summary>
        /// Only one body is in the slot at a time; a value missing from the dictionary leaves the
        /// slot empty.
        /// </summary>
        private void SyncContent()
        {
            _slotRoot.Clear();
            if (_dictionary.TryGetValue(value, out EnumOption tabData))
            {
                _slotRoot.Add(tabData.Body);
            }
        }

        /// <summary>
        /// Holds the toggle, the body panel and the optional content for one enum value.
        /// </summary>
        private class EnumOption
        {
            public readonly TEnum OptionValue;
            public readonly ToolbarToggle Toggle;
            public readonly VisualElement Body;
            private VisualElement _content;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private Action<TEnum> _onValueChanged;

            public VisualElement GetContent() => _content;

            /// <summary>
            /// Setting the same element is a no-op. Otherwise the old content is detached, and the
            /// toggle is shown only when new content is present.
            /// </summary>
            public void SetContent(VisualElement value)
            {
                if(_content == value)
                    return;
                if (_content != null)
                {
                    _content.RemoveFromHierarchy();
                    _content = null;
                }

                _content = value;
                if (_content != null)
                {
                    Body.Add(_content);
                    Toggle.style.display = DisplayStyle.Flex;
                }
                else
                {
                    Toggle.style.display = DisplayStyle.None;
                }
            }

            public void AddValueListener(Action<TEnum> value)
            {
                _onValueChanged += value;
            }

            public void RemoveValueListener(Action<TEnum> value)
            {
                _onValueChanged -= value;
            }

            public EnumOption(TEnum key, Action<TEnum> onValueChanged)
            {
                OptionValue = key;
                AddValueListener(onValueChanged);
                ToolbarToggle toolbarToggle = new ToolbarToggle();
                // The label is the nicified name, so SomeValue becomes Some Value, translated with
                // the enum's own assembly.
                toolbarToggle.text = L10nBridge.Tr(ObjectNames.NicifyVariableName(key.ToString()), typeof(TEnum).Assembly);
                toolbarToggle.userData = key;
                toolbarToggle.style.display = DisplayStyle.None;
                Toggle = toolbarToggle;
                Toggle.RegisterValueChangedCallback(OnBtnOnValueChanged);
                
                var texture = EnumIconCache<TEnum>.GetIcon(key);
                // A 16 by 16 icon is placed before the label when the enum value has one.
                if (texture != default)
                {
                    var image = new Image()
                    {
                        image = texture,
                        scaleMode = ScaleMode.ScaleToFit,
                        style =
                        {
                            width = 16,
                            height = 16,
                        },
                    };
                    Toggle.Insert(0, image);
                }

                Body = new VisualElement();
                // The body fills its parent, the slot root.
                Body.StretchToParentSize();
            }

            /// <summary>
            /// Makes the toggles act like radio buttons: checking one reports its value, and
            /// unchecking the current one just re-checks it.
            /// </summary>
            private void OnBtnOnValueChanged(ChangeEvent<bool> evt)
            {
                if (evt.newValue)
                {
                    _onValueChanged?.Invoke(OptionValue);
                }
                else
                {
                    Toggle.SetValueWithoutNotify(true);
                }
            }
        }
    }
}
