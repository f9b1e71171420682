// Stand-in for Unity's UnityEditor.UIElements binding: Bind / BindProperty tie UIElements fields to
// SerializedProperty values both ways. A bound field gets an IBinding that the panel updates on each UI
// tick: a property changed elsewhere is written into the field (without a ChangeEvent); a ChangeEvent
// from the field is written into the property and applied, and a SerializedPropertyChangeEvent is sent.
// Binding paths of children are resolved relative to the nearest bound parent, then from the object.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEditor.StandIn;
using UnityEngine;
using UnityEngine.UIElements;
using Object = UnityEngine.Object;

namespace UnityEditor.UIElements
{
    public sealed class SerializedPropertyChangeEvent : EventBase<SerializedPropertyChangeEvent>
    {
        public SerializedProperty changedProperty { get; set; }

        protected override void Init()
        {
            base.Init();
            bubbles = true;
            tricklesDown = true;
            changedProperty = null;
        }

        public static SerializedPropertyChangeEvent GetPooled(SerializedProperty value)
        {
            var e = GetPooled();
            e.changedProperty = value;
            return e;
        }
    }

    public sealed class SerializedObjectChangeEvent : EventBase<SerializedObjectChangeEvent>
    {
        public SerializedObject changedObject { get; set; }

        protected override void Init()
        {
            base.Init();
            bubbles = true;
            tricklesDown = true;
            changedObject = null;
        }

        public static SerializedObjectChangeEvent GetPooled(SerializedObject value)
        {
            var e = GetPooled();
            e.changedObject = value;
            return e;
        }
    }

    /// <summary>Sent to an element when a serialized property is bound to it (Unity keeps this event internal).</summary>
    public sealed class SerializedPropertyBindEvent : EventBase<SerializedPropertyBindEvent>
    {
        public SerializedProperty bindProperty { get; set; }

        protected override void Init()
        {
            base.Init();
            bubbles = true;
            tricklesDown = true;
            bindProperty = null;
        }

        public static SerializedPropertyBindEvent GetPooled(SerializedProperty value)
        {
            var e = GetPooled();
            e.bindProperty = value;
            return e;
        }
    }

    public static class BindingExtensions
    {
        public static readonly string prefabOverrideUssClassName = "unity-binding--prefab-overridden";

        public static readonly string animationAnimatedUssClassName = "unity-binding--animation-animated";

        sealed class BoundObject { public SerializedObject Object; }

        static readonly ConditionalWeakTable<VisualElement, BoundObject> s_BoundObjects = new ConditionalWeakTable<VisualElement, BoundObject>();

        // ---- Bind / Unbind ------------------------------------------------------------------

        /// <summary>Binds every bindable descendant (with a binding path) of the element to the object's properties.</summary>
        public static void Bind(this VisualElement element, SerializedObject obj)
        {
            if (element == null) throw new ArgumentNullException(nameof(element));
            s_BoundObjects.Remove(element);
            if (obj != null) s_BoundObjects.Add(element, new BoundObject { Object = obj });
            BindTree(element, obj, null);
            if (obj != null)
            {
                using (var e = SerializedObjectChangeEvent.GetPooled(obj))
                {
                    e.target = element;
                    element.SendEvent(e);
                }
            }
        }

        public static void Unbind(this VisualElement element)
        {
            if (element == null) return;
            s_BoundObjects.Remove(element);
            UnbindTree(element);
        }

        internal static void BindTree(VisualElement element, SerializedObject obj, SerializedProperty parent)
        {
            var nextParent = parent;
            if (element is IBindable bindable && !string.IsNullOrEmpty(bindable.bindingPath) && obj != null)
            {
                var property = (parent != null ? parent.FindPropertyRelative(bindable.bindingPath) : null) ?? obj.FindProperty(bindable.bindingPath);
                if (property != null)
                {
                    BindProperty(bindable, property);
                    // A PropertyField or InspectorElement builds and binds its own content.
                    if (element is PropertyField || element is InspectorElement) return;
                    nextParent = property;
                }
            }
            else if (element is InspectorElement inspector && obj != null && !inspector.m_Built)
            {
                inspector.BuildFor(obj);
                return;
            }
            foreach (var child in element.hierarchy.Children().ToList())
                BindTree(child, obj, nextParent);
        }

        static void UnbindTree(VisualElement element)
        {
            if (element is IBindable bindable && bindable.binding != null)
            {
                bindable.binding.Release();
                bindable.binding = null;
            }
            s_Trackers.RemoveAll(t => t.Element == element);
            foreach (var child in element.hierarchy.Children().ToList())
                UnbindTree(child);
        }

        // ---- BindProperty -------------------------------------------------------------------

        public static SerializedProperty BindProperty(this IBindable field, SerializedObject obj)
        {
            if (field == null || obj == null || string.IsNullOrEmpty(field.bindingPath)) return null;
            var property = obj.FindProperty(field.bindingPath);
            if (property != null) BindProperty(field, property);
            return property;
        }

        public static void BindProperty(this IBindable field, SerializedProperty property)
        {
            if (field == null) throw new ArgumentNullException(nameof(field));
            if (property == null) throw new ArgumentNullException(nameof(property));
            field.binding?.Release();
            field.binding = null;
            field.bindingPath = property.propertyPath;
            var element = field as VisualElement;
            element?.SetProperty(k_SerializedPropertyCopyName, property.Copy());

            if (field is PropertyField propertyField)
            {
                propertyField.BindTo(property);
            }
            else if (field is InspectorElement inspector)
            {
                inspector.BuildFor(property.serializedObject);
            }
            else
            {
                var valueType = ValueTypeOf(field);
                if (valueType != null)
                {
                    var make = typeof(BindingExtensions).GetMethod(nameof(MakeValueBinding), BindingFlags.Static | BindingFlags.NonPublic).MakeGenericMethod(valueType);
                    field.binding = (IBinding)make.Invoke(null, new object[] { field, property.Copy() });
                }
                else if (element != null)
                {
                    // A plain container: its children bind relative to the property.
                    foreach (var child in element.hierarchy.Children().ToList())
                        BindTree(child, property.serializedObject, property);
                }
            }

            if (element != null)
            {
                using (var e = SerializedPropertyBindEvent.GetPooled(property.Copy()))
                {
                    e.target = element;
                    element.SendEvent(e);
                }
            }
        }

        /// <summary>The name under which a bound field keeps a copy of its property (Unity: BaseField's serializedPropertyCopyName).</summary>
        internal static readonly PropertyName k_SerializedPropertyCopyName = BaseField<object>.serializedPropertyCopyName;

        static Type ValueTypeOf(IBindable field)
        {
            // The most derived INotifyValueChanged<T> the field implements.
            for (var type = field.GetType(); type != null; type = type.BaseType)
            {
                var implemented = type.GetInterfaces()
                    .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(INotifyValueChanged<>))
                    .ToList();
                if (implemented.Count == 1) return implemented[0].GetGenericArguments()[0];
                if (implemented.Count > 1)
                {
                    var declared = implemented.FirstOrDefault(i => type.GetInterfaceMap(i).TargetMethods.Any(m => m.DeclaringType == type));
                    return (declared ?? implemented[0]).GetGenericArguments()[0];
                }
            }
            return null;
        }

        static IBinding MakeValueBinding<T>(IBindable field, SerializedProperty property) => new ValueBinding<T>((INotifyValueChanged<T>)field, property);

        /// <summary>Keeps one field and one property in step.</summary>
        sealed class ValueBinding<T> : IBinding
        {
            readonly INotifyValueChanged<T> m_Field;
            readonly SerializedProperty m_Property;
            readonly EventCallback<ChangeEvent<T>> m_OnChange;
            object m_LastValue;
            bool m_Released;
            // A bool field (a Foldout) bound to a property with children shows whether it is expanded.
            readonly bool m_Expanded;

            public ValueBinding(INotifyValueChanged<T> field, SerializedProperty property)
            {
                m_Field = field;
                m_Property = property;
                m_Expanded = typeof(T) == typeof(bool) && property.propertyType != SerializedPropertyType.Boolean && property.hasChildren;
                m_OnChange = OnFieldChanged;
                m_Field.RegisterValueChangedCallback(m_OnChange);
                PushToField();
            }

            void PushToField()
            {
                if (!m_Property.isValid) return;
                m_LastValue = Read();
                if (PropertyValues.TryConvert(m_Property, m_LastValue, out T value))
                    m_Field.SetValueWithoutNotify(value);
            }

            void OnFieldChanged(ChangeEvent<T> evt)
            {
                if (m_Released || evt.target != m_Field || !m_Property.isValid) return;
                if (m_Expanded)
                {
                    m_Property.isExpanded = (bool)(object)evt.newValue;
                    m_LastValue = Read();
                    return;
                }
                if (!PropertyValues.Write(m_Property, evt.newValue)) return;
                m_Property.serializedObject.ApplyModifiedProperties();
                m_LastValue = Read();
                if (m_Field is VisualElement element)
                {
                    using (var e = SerializedPropertyChangeEvent.GetPooled(m_Property.Copy()))
                    {
                        e.target = element;
                        element.SendEvent(e);
                    }
                }
            }

            public void PreUpdate() { }

            public void Update()
            {
                if (m_Released || !m_Property.isValid) return;
                var current = Read();
                if (!PropertyValues.SameValue(current, m_LastValue)) PushToField();
            }

            object Read() => m_Expanded ? m_Property.isExpanded : PropertyValues.Read(m_Property);

            public void Release()
            {
                if (m_Released) return;
                m_Released = true;
                m_Field.UnregisterValueChangedCallback(m_OnChange);
            }
        }

        // ---- tracking -----------------------------------------------------------------------

        sealed class Tracker
        {
            public VisualElement Element;
            public SerializedProperty Property;
            public SerializedObject Object;
            public Action<SerializedProperty> OnProperty;
            public Action<SerializedObject> OnObject;
            public string Last;
        }

        static readonly List<Tracker> s_Trackers = new List<Tracker>();

        /// <summary>Calls back (or sends a SerializedPropertyChangeEvent to the element) when the property's value changes.</summary>
        public static void TrackPropertyValue(this VisualElement element, SerializedProperty property, Action<SerializedProperty> callback = null)
        {
            if (element == null || property == null) return;
            var copy = property.Copy();
            s_Trackers.Add(new Tracker { Element = element, Property = copy, OnProperty = callback, Last = PropertyValues.Signature(copy) });
            Tick.Ensure();
        }

        /// <summary>Calls back (or sends a SerializedObjectChangeEvent to the element) when any value of the object changes.</summary>
        public static void TrackSerializedObjectValue(this VisualElement element, SerializedObject obj, Action<SerializedObject> callback = null)
        {
            if (element == null || obj == null) return;
            s_Trackers.Add(new Tracker { Element = element, Object = obj, OnObject = callback, Last = PropertyValues.Signature(obj) });
            Tick.Ensure();
        }

        /// <summary>Checks the tracked values (run on each editor tick).</summary>
        internal static void UpdateTrackers()
        {
            // Every tracker is checked on each editor tick, whether or not its element is still in
            // a panel. In Unity, tracking runs as a binding, and a binding is updated only while
            // its element is attached to a panel.
            foreach (var tracker in s_Trackers.ToList())
            {
                if (tracker.Property != null)
                {
                    if (!tracker.Property.isValid) continue;
                    var now = PropertyValues.Signature(tracker.Property);
                    if (now == tracker.Last) continue;
                    tracker.Last = now;
                    if (tracker.OnProperty != null) tracker.OnProperty(tracker.Property);
                    else
                    {
                        using (var e = SerializedPropertyChangeEvent.GetPooled(tracker.Property))
                        {
                            e.target = tracker.Element;
                            tracker.Element.SendEvent(e);
                        }
                    }
                }
                else if (tracker.Object != null)
                {
                    if (tracker.Object.targetObject == null) continue;
                    var now = PropertyValues.Signature(tracker.Object);
                    if (now == tracker.Last) continue;
                    tracker.Last = now;
                    if (tracker.OnObject != null) tracker.OnObject(tracker.Object);
                    else
                    {
                        using (var e = SerializedObjectChangeEvent.GetPooled(tracker.Object))
                        {
                            e.target = tracker.Element;
                            tracker.Element.SendEvent(e);
                        }
                    }
                }
            }
        }

        static class Tick
        {
            static bool s_Registered;

            public static void Ensure()
            {
                if (s_Registered) return;
                s_Registered = true;
                EditorApplication.update += UpdateTrackers;
            }
        }
    }

    /// <summary>Reading and writing a property's value in the form a field holds it.</summary>
    internal static class PropertyValues
    {
        public static object Read(SerializedProperty property)
        {
            switch (property.propertyType)
            {
                case SerializedPropertyType.ObjectReference: return property.objectReferenceValue;
                case SerializedPropertyType.ManagedReference: return property.managedReferenceValue;
                case SerializedPropertyType.ArraySize: return property.intValue;
            }
            if (property.isArray) return property.arraySize;
            return property.Node?.GetValue();
        }

        public static bool SameValue(object a, object b)
        {
            if (a is Object oa || b is Object) return ReferenceEquals(a, b);
            if (a == null || b == null) return a == null && b == null;
            if (a.GetType().IsValueType || a is string) return a.Equals(b);
            return ReferenceEquals(a, b) && Signature(a) == Signature(b);
        }

        static string Signature(object value)
        {
            if (value == null) return "null";
            try { return JsonUtility.ToJson(value); }
            catch (Exception) { return value.ToString(); }
        }

        public static string Signature(SerializedProperty property)
        {
            var value = Read(property);
            if (value is Object obj) return "obj:" + obj.GetInstanceID();
            if (value == null) return "null";
            if (value.GetType().IsPrimitive || value is string || value.GetType().IsEnum) return value.GetType().Name + ":" + value;
            return Signature(value);
        }

        public static string Signature(SerializedObject obj) => obj.targetObject == null ? "null" : EngineBridge.TakeSnapshot(obj.targetObject);

        public static bool TryConvert<T>(SerializedProperty property, object raw, out T value)
        {
            value = default;
            var type = typeof(T);
            if (raw is T typed)
            {
                value = typed;
                return true;
            }
            if (raw == null)
            {
                if (!type.IsValueType) return true;
                return false;
            }
            if (type == typeof(string))
            {
                if (property.propertyType == SerializedPropertyType.Enum)
                {
                    var index = property.enumValueIndex;
                    var names = property.enumDisplayNames;
                    value = (T)(object)(index >= 0 && index < names.Length ? names[index] : raw.ToString());
                    return true;
                }
                value = (T)(object)Convert.ToString(raw, System.Globalization.CultureInfo.InvariantCulture);
                return true;
            }
            if (type == typeof(Enum) && raw is Enum e)
            {
                value = (T)(object)e;
                return true;
            }
            if ((type.IsPrimitive || type.IsEnum) && raw is IConvertible)
            {
                try
                {
                    value = type.IsEnum ? (T)Enum.ToObject(type, raw) : (T)Convert.ChangeType(raw is Enum ? Convert.ChangeType(raw, Enum.GetUnderlyingType(raw.GetType())) : raw, type, System.Globalization.CultureInfo.InvariantCulture);
                    return true;
                }
                catch (Exception) { return false; }
            }
            return false;
        }

        public static bool Write<T>(SerializedProperty property, T value)
        {
            switch (property.propertyType)
            {
                case SerializedPropertyType.ObjectReference:
                    property.objectReferenceValue = value as Object;
                    return true;
                case SerializedPropertyType.ManagedReference:
                    property.managedReferenceValue = value;
                    return true;
                case SerializedPropertyType.ArraySize:
                    property.intValue = Convert.ToInt32(value);
                    return true;
                case SerializedPropertyType.Enum:
                    if (value is string text)
                    {
                        var index = Array.IndexOf(property.enumDisplayNames, text);
                        if (index < 0) index = Array.IndexOf(property.enumNames, text);
                        if (index < 0) return false;
                        property.enumValueIndex = index;
                        return true;
                    }
                    if (value is IConvertible)
                    {
                        property.longValue = Convert.ToInt64(value);
                        return true;
                    }
                    return false;
                case SerializedPropertyType.Boolean:
                    property.boolValue = Convert.ToBoolean(value);
                    return true;
                case SerializedPropertyType.Integer:
                case SerializedPropertyType.LayerMask:
                    if (value is string s) { if (!long.TryParse(s, out var l)) return false; property.longValue = l; return true; }
                    if (value is ulong u) { property.ulongValue = u; return true; }
                    property.longValue = Convert.ToInt64(value);
                    return true;
                case SerializedPropertyType.Float:
                    if (value is string f) { if (!double.TryParse(f, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var d)) return false; property.doubleValue = d; return true; }
                    property.doubleValue = Convert.ToDouble(value);
                    return true;
                case SerializedPropertyType.String:
                case SerializedPropertyType.Character:
                    property.stringValue = value as string ?? Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
                    return true;
            }
            if (property.isArray)
            {
                property.arraySize = Convert.ToInt32(value);
                return true;
            }
            property.boxedValue = value;
            return true;
        }
    }
}
