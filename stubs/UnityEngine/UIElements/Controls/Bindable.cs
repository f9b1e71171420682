// Stand-in for Unity's UIElements binding surface (IBindable, IBinding, BindableElement, INotifyValueChanged<T> and its extensions).
// The panel calls each bound element's IBinding.PreUpdate/Update on every UI tick; the editor stand-in supplies the IBinding objects
// that tie fields to SerializedProperty (BindingExtensions.Bind in UnityEditor.UIElements).
using System;

namespace UnityEngine.UIElements
{
    public interface IBinding
    {
        void PreUpdate();
        void Update();
        void Release();
    }

    public interface IBindable
    {
        IBinding binding { get; set; }
        string bindingPath { get; set; }
    }

    /// <summary>A data binding attached to an element property with SetBinding (kept as set).</summary>
    public abstract class Binding
    {
        public BindingUpdateTrigger updateTrigger { get; set; }
        public void MarkDirty() => isDirty = true;
        internal bool isDirty { get; set; }
    }

    public enum BindingUpdateTrigger
    {
        WhenDirty = 0,
        OnSourceChanged = 1,
        EveryUpdate = 2
    }

    public class BindableElement : VisualElement, IBindable
    {
        public BindableElement() { }

        public IBinding binding { get; set; }
        public string bindingPath { get; set; }
    }

    public interface INotifyValueChanged<T>
    {
        T value { get; set; }
        void SetValueWithoutNotify(T newValue);
    }

    public static class INotifyValueChangedExtensions
    {
        public static bool RegisterValueChangedCallback<T>(this INotifyValueChanged<T> control, EventCallback<ChangeEvent<T>> callback)
        {
            if (control is CallbackEventHandler handler)
            {
                handler.RegisterCallback(callback);
                return true;
            }
            return false;
        }

        public static bool UnregisterValueChangedCallback<T>(this INotifyValueChanged<T> control, EventCallback<ChangeEvent<T>> callback)
        {
            if (control is CallbackEventHandler handler)
            {
                handler.UnregisterCallback(callback);
                return true;
            }
            return false;
        }
    }
}
