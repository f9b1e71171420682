/*
 * Popup-style field that shows an icon, a text and an arrow inside its input. It opens a menu,
 * supplied by a subclass through ShowMenu, on a left pointer press, on a pointer move with the
 * left button held, or on navigation submit. SetValueWithoutNotify refreshes the text and icon
 * from the new value, so the display follows programmatic changes without raising change events.
 */
using System;
using Logic.Utility;
using UnityEngine;
using UnityEngine.UIElements;
using Object = UnityEngine.Object;

namespace LogicToolkit.Editors
{
    public abstract class BasePopupFieldExt<TValueType> : BaseFieldExt<TValueType>
    {
        /// <summary>
        /// When set, this takes priority over the Object-name fallback in GetDisplayText.
        /// </summary>
        internal Func<TValueType, string> formatter;
        
        public static readonly string UssClassName       = BasePopupField<TValueType, string>.ussClassName;
        public static readonly string TextUssClassName   = BasePopupField<TValueType, string>.textUssClassName;
        /// <summary>
        /// Unlike the other class names, the icon class is built by appending constants to the
        /// popup class.
        /// </summary>
        public static readonly string IconUssClassName   = UssClassName + Constant.DASH + Constant.ICON;
        public static readonly string ArrowUssClassName  = BasePopupField<TValueType, string>.arrowUssClassName;
        public static readonly string LabelUssClassName  = BasePopupField<TValueType, string>.labelUssClassName;
        public static readonly string InputUssClassName  = BasePopupField<TValueType, string>.inputUssClassName;

        Image m_Icon;
        TextElement m_Text;
        VisualElement m_Arrow;

        protected abstract void ShowMenu();

        internal virtual Texture2D GetIcon() => null;
        /// <summary>
        /// Without a formatter it uses the value's UnityEngine.Object name. Values that are not
        /// Objects, or are null or destroyed, fail the Unity bool test and show an empty string.
        /// </summary>
        internal virtual string GetDisplayText()
        {
            if (formatter != null)
                return formatter(value);
            
            var asObject = value as Object;
            if (!asObject)
                return string.Empty;
            
            return asObject.name;
        }

        public override void SetValueWithoutNotify(TValueType newValue)
        {
            // The base value is stored first, so GetDisplayText and GetIcon read the new value.
            base.SetValueWithoutNotify(newValue);

            ((INotifyValueChanged<string>)m_Text).SetValueWithoutNotify(GetDisplayText());
            m_Icon.image = GetIcon();
        }

        public BasePopupFieldExt() : this(null) { }

        public BasePopupFieldExt(string label) : base(label)
        {
            AddToClassList(UssClassName);
            labelElement.AddToClassList(LabelUssClassName);

            // The child parts ignore picking, so pointer events land on the field and reach its
            // handlers.
            m_Icon = new Image()
            {
                scaleMode = ScaleMode.StretchToFill,
                pickingMode = PickingMode.Ignore,
                style = { width = 16, height = 16 }
            };
            
            m_Icon.AddToClassList(IconUssClassName);
            
            VisualInput.Add(m_Icon);

            m_Text = new TextElement()
            {
                pickingMode = PickingMode.Ignore
            };
            
            m_Text.AddToClassList(TextUssClassName);

            VisualInput.AddToClassList(InputUssClassName);
            VisualInput.Add(m_Text);

            m_Arrow = new VisualElement();
            m_Arrow.AddToClassList(ArrowUssClassName);
            m_Arrow.pickingMode = PickingMode.Ignore;
            VisualInput.Add(m_Arrow);

            RegisterCallback<PointerDownEvent>(OnPointerDown, TrickleDown.NoTrickleDown);
            RegisterCallback<PointerMoveEvent>(OnPointerMove, TrickleDown.NoTrickleDown);
            // Stops the left-button MouseDown here, so ancestors do not also react to the click
            // that opens the menu.
            RegisterCallback<MouseDownEvent>(evt =>
            {
                if (evt.button == (int)MouseButton.LeftMouse)
                    evt.StopPropagation();
            });
            RegisterCallback<NavigationSubmitEvent>(OnNavigationSubmit, TrickleDown.NoTrickleDown);
        }

        void OnPointerDown(PointerDownEvent evt)
        {
            OnPointerDown<PointerDownEvent>(evt);
        }

        void OnPointerMove(PointerMoveEvent evt)
        {
            // Bit 1 of pressedButtons is the left button, so a move with the left button held also
            // opens the menu.
            if (evt.button == (int) MouseButton.LeftMouse && (evt.pressedButtons & 1) != 0)
                OnPointerDown(evt);
        }

        /// <summary>
        /// Only button 0 (left) opens the menu and consumes the event; other buttons pass through.
        /// </summary>
        private void OnPointerDown<T>(PointerEventBase<T> evt) where T : PointerEventBase<T>, new()
        {
            if (evt.button == 0)
            {
                ShowMenu();
                evt.StopPropagation();
            }
        }

        private void OnNavigationSubmit(NavigationSubmitEvent evt)
        {
            ShowMenu();
            evt.StopPropagation();
        }
    }
}
