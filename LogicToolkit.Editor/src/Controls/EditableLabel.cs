/*
 * Shows a text value as a label and swaps it for a delayed text field for in-place renaming.
 * Editing starts from Enter in the macOS editor or F2 elsewhere. It also starts from a plain left
 * click on an element that was already focused, or from a double-click when DoubleClickEdit is
 * set; both click paths wait 300 ms before calling BeginEdit. When the text field loses focus, its
 * text is written back to the value and onFinishEdit runs only if the text changed.
 */
using System;
using Localization;
using LogicToolkit.UnityEditorBridge.UIElements.Extensions;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;
using Object = UnityEngine.Object;

namespace Controls
{
	// Simple label, that can be converted to text-field with double-click
	class EditableLabel : BindableValueField<string>
	{
		private Label label;
		private TextField textField;

		public static readonly string BaseClassName = StringTable.GetString368();
		/// <summary>
		/// Both child class names extend the base class name, so styles can target the label and
		/// the text field by their own classes.
		/// </summary>
		public static readonly string LabelClassName = BaseClassName + StringTable.GetString56();
		public static readonly string TextFieldClassName = BaseClassName + StringTable.GetString369();
		/// <summary>
		/// Applied in OnTextFieldBlur to the committed text, except when blank text is reverted;
		/// with revertIfEmpty off, blank text is passed through it too.
		/// </summary>
		public Func<string, string> ValueTransform;

		private bool editable;
		private bool revertIfEmpty;
		public bool DoubleClickEdit;

		private VisualElement focusSource;
		private VisualElement registeredFor;
		private VisualElement capturing;

		public bool GetEditable()
		{
			return editable;
		}

		/// <summary>
		/// Only BeginEdit reads this, so turning it off does not close an edit already in progress.
		/// </summary>
		public void SetEditable(bool value)
		{
			if (editable == value)
				return;
			editable = value;
		}

		public bool GetRevertIfEmpty()
		{
			return revertIfEmpty;
		}

		public void SetRevertIfEmpty(bool value)
		{
			revertIfEmpty = value;
		}

		public VisualElement GetFocusSource()
		{
			return focusSource;
		}

		/// <summary>
		/// Moves the focus and key handlers to another element. The root is focusable only while it
		/// is its own focus source; for example, passing a parent makes F2 on that parent start the
		/// rename.
		/// </summary>
		public void SetFocusSource(VisualElement value)
		{
			if (focusSource == value)
				return;

			if (focusSource != null)
			{
				focusSource.UnregisterCallback<FocusInEvent>(OnFocusIn);
				focusSource.UnregisterCallback<FocusOutEvent>(OnFocusOut);
				focusSource.UnregisterCallback<KeyDownEvent>(OnKeyDown);
			}
			focusSource = value;

			focusable = focusSource == this;

			if (focusSource != null)
			{
				focusSource.RegisterCallback<FocusInEvent>(OnFocusIn);
				focusSource.RegisterCallback<FocusOutEvent>(OnFocusOut);
				focusSource.RegisterCallback<KeyDownEvent>(OnKeyDown);
			}
		}

		private bool focused;
		/// <summary>
		/// Boolean despite its name: true while a plain left click on an already focused element
		/// may still turn into a rename; a mouse move, another button, modifiers or double-click
		/// mode clear it.
		/// </summary>
		private bool numberOfClicksRequiredToStartRename;

		private IVisualElementScheduledItem focusDelayItem;
		private IVisualElementScheduledItem editDelayItem;

		/// <summary>
		/// Invoked only when a committed edit actually changed the value.
		/// </summary>
		private Action onFinishEdit;

		public void AddValueChanged(Action callback)
		{
			onFinishEdit += callback;
		}

		public void RemoveValueChanged(Action callback)
		{
			onFinishEdit -= callback;
		}

		public EditableLabel()
		{
			editable = true;
			revertIfEmpty = true;
			DoubleClickEdit = false;
			focused = false;
			numberOfClicksRequiredToStartRename = false;
			SetFocusSource(this);
			AddToClassList(BaseClassName);

			var label = new Label();
			label.style.overflow = Overflow.Hidden;
			label.style.textOverflow = TextOverflow.Ellipsis;
			this.label = label;
			this.label.AddToClassList(LabelClassName);
			Add(this.label);

			var textField = new TextField();
			// A delayed field changes its value when the edit is committed, not on each keystroke.
			textField.isDelayed = true;
			textField.style.display = DisplayStyle.None;
			this.textField = textField;
			this.textField.AddToClassList(TextFieldClassName);
			this.textField.RegisterCallback<KeyDownEvent>(OnTextFieldKeyDown);
			this.textField.RegisterCallback<BlurEvent>(OnTextFieldBlur);
			// Stops context-menu events from the text field from reaching ancestors.
			this.textField.RegisterCallback<ContextualMenuPopulateEvent>(
				evt => { evt.StopPropagation(); });
			Add(this.textField);

			RegisterCallback<BlurEvent>(OnBlur);
			RegisterCallback<MouseDownEvent>(OnMouseDown);
			RegisterCallback<MouseUpEvent>(OnMouseUp);
			RegisterCallback<MouseMoveEvent>(OnMouseMove);
		}

		void OnFocusIn(FocusInEvent e)
		{
			if (focused)
				return;

			// Marking focus is deferred to a later scheduler tick, so the click that brings focus
			// in still reads focused as false and does not start a rename.
			focusDelayItem = schedule.Execute(MarkFocused);
		}

		void OnFocusOut(FocusOutEvent e)
		{
			focused = false;

			// Pausing cancels a pending MarkFocused if focus leaves before it runs.
			if (focusDelayItem != null)
			{
				focusDelayItem.Pause();
				focusDelayItem = null;
			}
		}

		void OnKeyDown(KeyDownEvent evt)
		{
			switch (evt.keyCode)
			{
				case KeyCode.Return:
				case KeyCode.KeypadEnter:
					// Stopping propagation keeps ancestors from also acting on the rename key.
					if (Application.platform == RuntimePlatform.OSXEditor)
					{
						BeginEdit();
						evt.StopPropagation();
					}

					break;

				case KeyCode.F2:
					if (Application.platform != RuntimePlatform.OSXEditor)
					{
						BeginEdit();
						evt.StopPropagation();
					}

					break;
			}
		}

		void OnBlur(BlurEvent evt)
		{
			// Losing focus cancels any rename still waiting on its 300 ms delay.
			if (editDelayItem != null)
			{
				editDelayItem.Pause();
				editDelayItem = null;
			}
		}

		void OnMouseDown(MouseDownEvent evt)
		{
			// Right clicks or clicks with modifiers never lead to a rename.
			if (evt.button != (int) MouseButton.LeftMouse || evt.modifiers != EventModifiers.None)
			{
				numberOfClicksRequiredToStartRename = false;
				return;
			}

			if (DoubleClickEdit)
			{
				if (evt.clickCount == 2)
					editDelayItem = schedule.Execute(StartEditionAfterDoubleClickDelay).StartingIn(300);

				numberOfClicksRequiredToStartRename = false;
			}
			else
			{
				numberOfClicksRequiredToStartRename = focused;
				// The panel root is watched for mouse capture, because a capturing element then
				// receives the move and up events that this element would miss.
				if (numberOfClicksRequiredToStartRename)
					RegisterMouseEvents(panel.visualTree);
			}
		}

		void TrackCapturingElement(MouseCaptureEvent evt)
		{
			RegisterForCapturingElementClicks(evt.target as VisualElement);
		}

		void UntrackCapturingElement(MouseCaptureOutEvent evt)
		{
			RegisterForCapturingElementClicks(null);
		}

		void RegisterMouseEvents(VisualElement elementForTracking)
		{
			if (this.registeredFor != null)
			{
				this.registeredFor.UnregisterCallback<MouseCaptureEvent>(
					TrackCapturingElement);
				this.registeredFor.UnregisterCallback<MouseCaptureOutEvent>(UntrackCapturingElement);
			}

			this.registeredFor = elementForTracking;

			if (this.registeredFor != null)
			{
				this.registeredFor.RegisterCallback<MouseCaptureEvent>(TrackCapturingElement);
				this.registeredFor.RegisterCallback<MouseCaptureOutEvent>(UntrackCapturingElement);
			}
		}

		void RegisterForCapturingElementClicks(VisualElement target)
		{
			if (this.capturing != null)
			{
				capturing.UnregisterCallback<MouseMoveEvent>(OnMouseMove,
					TrickleDown.TrickleDown);
				capturing.UnregisterCallback<MouseUpEvent>(OnMouseUp,
					TrickleDown.TrickleDown);
			}

			this.capturing = target;

			if (this.capturing != null)
			{
				// The trickle-down phase lets these handlers run before the capturing element
				// handles the events itself.
				capturing.RegisterCallback<MouseMoveEvent>(OnMouseMove,
					TrickleDown.TrickleDown);
				capturing.RegisterCallback<MouseUpEvent>(OnMouseUp,
					TrickleDown.TrickleDown);
			}
		}

		void OnMouseMove(MouseMoveEvent evt)
		{
			// Mouse moved between down and up -> probably a drag so cancel rename
			numberOfClicksRequiredToStartRename = false;

			// Drops both the capture tracking and the panel registration so no stale handlers
			// remain.
			RegisterForCapturingElementClicks(null);
			RegisterMouseEvents(null);
		}

		void OnMouseUp(MouseUpEvent evt)
		{
			if (numberOfClicksRequiredToStartRename)
			{
				editDelayItem = schedule.Execute(StartEditionAfterClickDelay).StartingIn(300);
			}

			RegisterForCapturingElementClicks(null);
			RegisterMouseEvents(null);
		}

		public override void SetValueWithoutNotify(string value)
		{
			// Keeps the label text and the field text equal to the stored value.
			base.SetValueWithoutNotify(value);
			label.text = value;
			textField.value = value;
		}

		public void BeginEdit()
		{
			if (!editable)
				return;

			label.style.display = DisplayStyle.None;
			// All text is selected before the field is shown and focused; the owner window is also
			// focused so the caret becomes active.
			textField.SelectAll();
			textField.style.display = DisplayStyle.Flex;
			textField.Focus();
			textField.GetOwnerWindow()?.Focus();
		}

		void OnTextFieldKeyDown(KeyDownEvent evt)
		{
			if (evt.keyCode == KeyCode.Escape)
			{
				// Restoring the label text means the blur that follows commits the old value, so
				// onFinishEdit does not fire.
				textField.SetValueWithoutNotify(label.text);
				textField.Blur();
				return;
			}

			// Keep key events inside the text field.
			evt.StopImmediatePropagation();
		}

		void OnTextFieldBlur(BlurEvent evt)
		{
			textField.style.display = DisplayStyle.None;
			label.style.display = DisplayStyle.Flex;

			// Example: the value is "Gate" and the user clears the field; with revertIfEmpty on,
			// newText becomes "Gate" and no callback runs. Typing "Gate2" instead fires
			// onFinishEdit once.
			var oldText = this.value;
			var newText = textField.value;

			// Don't allow empty contents.
			if (revertIfEmpty && string.IsNullOrWhiteSpace(newText))
			{
				newText = oldText;
			}
			else if (ValueTransform != null)
				newText = ValueTransform(newText);

			// The value is assigned before the callback, so handlers see the new text.
			this.value = newText;

			if (oldText != newText && onFinishEdit != null)
				onFinishEdit();

			// Refocus the element if the blur seemingly happened inadvertently.
			if (evt.relatedTarget == textField)
			{
				// Refocusing is deferred to a later tick, so it runs after the blur has finished.
				schedule.Execute(() => GetFocusSource().Focus());
			}
		}

		private void MarkFocused()
		{
			focused = true;
		}

		private void StartEditionAfterDoubleClickDelay()
		{
			BeginEdit();
		}

		/// <summary>
		/// Both delayed starters go through BeginEdit, so editable is checked when the timer fires,
		/// not when it is scheduled.
		/// </summary>
		private void StartEditionAfterClickDelay()
		{
			BeginEdit();
		}
	}
}
