// Stand-in for Unity's UnityEditor.UIElements.PropertyField and InspectorElement. A PropertyField shows
// one SerializedProperty: when bound it builds the property's drawer (PropertyDrawer.CreatePropertyGUI,
// found by [CustomPropertyDrawer]) or else a default field for the property's type (a Foldout of child
// PropertyFields for classes, structs, managed references and arrays), and binds it. An InspectorElement
// shows an object: its Editor's CreateInspectorGUI, or one PropertyField per visible property.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEditor.StandIn;
using UnityEngine;
using UnityEngine.UIElements;
using Object = UnityEngine.Object;

namespace UnityEditor.UIElements
{
    public class PropertyField : VisualElement, IBindable
    {
        public static readonly string ussClassName = "unity-property-field";
        public static readonly string labelUssClassName = ussClassName + "__label";
        public static readonly string inputUssClassName = ussClassName + "__input";
        public static readonly string noLabelVariantUssClassName = ussClassName + "--no-label";

        SerializedProperty m_SerializedProperty;
        EventCallback<SerializedPropertyChangeEvent> m_ChangeCallbacks;

        public PropertyField() : this(null, null) { }

        public PropertyField(SerializedProperty property) : this(property, null) { }

        public PropertyField(SerializedProperty property, string label)
        {
            AddToClassList(ussClassName);
            this.label = label;
            if (property != null) bindingPath = property.propertyPath;
        }

        public IBinding binding { get; set; }

        public string bindingPath { get; set; }

        public string label { get; set; }

        /// <summary>The property this field was last bound to (Unity keeps it internal).</summary>
        public SerializedProperty serializedProperty => m_SerializedProperty;

        public void RegisterValueChangeCallback(EventCallback<SerializedPropertyChangeEvent> callback)
        {
            if (callback == null) return;
            RegisterCallback<SerializedPropertyChangeEvent>(evt =>
            {
                // Only changes of this field's property (or inside it) are reported, as Unity does.
                if (m_SerializedProperty == null || evt.changedProperty == null) return;
                var path = m_SerializedProperty.propertyPath;
                var changed = evt.changedProperty.propertyPath;
                if (changed == path || changed.StartsWith(path + ".", StringComparison.Ordinal)) callback(evt);
            });
        }

        protected override void HandleEventBubbleUp(EventBase evt)
        {
            base.HandleEventBubbleUp(evt);
        }

        /// <summary>Builds the content for the property and binds it (BindingExtensions calls this).</summary>
        internal void BindTo(SerializedProperty property)
        {
            m_SerializedProperty = property.Copy();
            bindingPath = property.propertyPath;
            foreach (var child in hierarchy.Children().ToList())
            {
                child.Unbind();
                child.RemoveFromHierarchy();
            }
            var content = CreateContent(m_SerializedProperty, label);
            if (content == null) return;
            hierarchy.Add(content);
            BindingExtensions.BindTree(content, property.serializedObject, m_SerializedProperty);
        }

        static VisualElement CreateContent(SerializedProperty property, string label)
        {
            var text = label ?? property.displayName;
            var drawer = PropertyDrawers.Create(property, text);
            if (drawer != null)
            {
                var custom = drawer.CreatePropertyGUI(property.Copy());
                if (custom != null) return custom;
                // A drawer without UIElements support draws with IMGUI.
                return new IMGUIContainer(() => drawer.OnGUI(new Rect(0, 0, 0, drawer.GetPropertyHeight(property, new GUIContent(text))), property, new GUIContent(text)));
            }
            return CreateDefaultField(property, text);
        }

        static T Labeled<T>(T field) where T : VisualElement
        {
            field.AddToClassList(inputUssClassName);
            return field;
        }

        /// <summary>The field Unity shows for a property of this type.</summary>
        internal static VisualElement CreateDefaultField(SerializedProperty property, string text)
        {
            var path = property.propertyPath;
            switch (property.propertyType)
            {
                case SerializedPropertyType.Boolean: return Labeled(new Toggle(text) { bindingPath = path });
                case SerializedPropertyType.Integer:
                // In this stub LayerMask gets a plain IntegerField. Unity gives LayerMask
                // properties a LayerMaskField.
                case SerializedPropertyType.LayerMask:
                case SerializedPropertyType.ArraySize:
                    switch (property.numericType)
                    {
                        case SerializedPropertyNumericType.Int64: return Labeled(new LongField(text) { bindingPath = path });
                        case SerializedPropertyNumericType.UInt64: return Labeled(new UnsignedLongField(text) { bindingPath = path });
                        case SerializedPropertyNumericType.UInt32: return Labeled(new UnsignedIntegerField(text) { bindingPath = path });
                        default: return Labeled(new IntegerField(text) { bindingPath = path });
                    }
                case SerializedPropertyType.Float:
                    return property.numericType == SerializedPropertyNumericType.Double
                        ? Labeled(new DoubleField(text) { bindingPath = path })
                        : (VisualElement)Labeled(new FloatField(text) { bindingPath = path });
                case SerializedPropertyType.String: return Labeled(new TextField(text) { bindingPath = path });
                case SerializedPropertyType.Character: return Labeled(new TextField(text) { bindingPath = path, maxLength = 1 });
                case SerializedPropertyType.Enum:
                {
                    var enumType = property.DeclaredType;
                    if (enumType != null && enumType.IsDefined(typeof(FlagsAttribute), false))
                        return Labeled(new EnumFlagsField(text, (Enum)Enum.ToObject(enumType, 0)) { bindingPath = path });
                    var field = new EnumField(text) { bindingPath = path };
                    if (enumType != null && enumType.IsEnum) field.Init((Enum)Enum.ToObject(enumType, property.longValue));
                    return Labeled(field);
                }
                case SerializedPropertyType.Color: return Labeled(new ColorField(text) { bindingPath = path });
                case SerializedPropertyType.Gradient: return Labeled(new GradientField(text) { bindingPath = path });
                case SerializedPropertyType.ObjectReference:
                {
                    var field = new ObjectField(text) { bindingPath = path, objectType = property.DeclaredType ?? typeof(Object) };
                    if (property.Node?.Kind == NodeKind.Script) field.SetEnabled(false);
                    return Labeled(field);
                }
                case SerializedPropertyType.Vector2: return Labeled(new Vector2Field(text) { bindingPath = path });
                case SerializedPropertyType.Vector3: return Labeled(new Vector3Field(text) { bindingPath = path });
                case SerializedPropertyType.Vector4: return Labeled(new Vector4Field(text) { bindingPath = path });
                case SerializedPropertyType.Vector2Int: return Labeled(new Vector2IntField(text) { bindingPath = path });
                case SerializedPropertyType.Vector3Int: return Labeled(new Vector3IntField(text) { bindingPath = path });
                case SerializedPropertyType.Generic:
                case SerializedPropertyType.ManagedReference:
                    return CreateFoldout(property, text);
            }
            // Kinds without an editor field here show their value as text.
            var labelElement = new Label(text + ": " + (PropertyValues.Read(property)?.ToString() ?? "None"));
            labelElement.AddToClassList(inputUssClassName);
            return labelElement;
        }

        static VisualElement CreateFoldout(SerializedProperty property, string text)
        {
            if (property.propertyType == SerializedPropertyType.ManagedReference && property.managedReferenceValue == null)
                return Labeled(new Label(text + ": None"));
            var foldout = new Foldout { text = text, value = property.isExpanded };
            foldout.AddToClassList(inputUssClassName);
            foldout.RegisterValueChangedCallback(evt =>
            {
                if (evt.target == foldout) property.isExpanded = evt.newValue;
            });
            if (property.isArray)
            {
                var size = new IntegerField("Size") { bindingPath = property.propertyPath + ".Array.size" };
                foldout.Add(size);
                var elements = new VisualElement { name = "unity-array-elements" };
                foldout.Add(elements);
                void Rebuild(SerializedProperty p)
                {
                    foreach (var child in elements.Children().ToList())
                    {
                        child.Unbind();
                        child.RemoveFromHierarchy();
                    }
                    for (int i = 0; i < p.arraySize; i++)
                    {
                        var element = p.GetArrayElementAtIndex(i);
                        var field = new PropertyField(element);
                        elements.Add(field);
                        field.BindProperty(element);
                    }
                }
                Rebuild(property);
                var sizeProperty = property.FindPropertyRelative("Array.size");
                if (sizeProperty != null) foldout.TrackPropertyValue(sizeProperty, _ => Rebuild(property));
                return foldout;
            }
            var it = property.Copy();
            var end = it.GetEndProperty();
            if (it.NextVisible(true))
            {
                do
                {
                    if (SerializedProperty.EqualContents(it, end)) break;
                    foldout.Add(new PropertyField(it.Copy()));
                } while (it.NextVisible(false));
            }
            return foldout;
        }
    }

    public class InspectorElement : BindableElement
    {
        public static readonly string ussClassName = "unity-inspector-element";
        public static readonly string uIEInspectorVariantUssClassName = ussClassName + "--uie-custom";
        public static readonly string iMGUIContainerUssClassName = ussClassName + "__imgui-container";
        public static readonly string noInspectorFoundVariantUssClassName = ussClassName + "--no-inspector-found";

        internal bool m_Built;
        Editor m_Editor;

        public InspectorElement()
        {
            AddToClassList(ussClassName);
        }

        public InspectorElement(Object obj) : this()
        {
            if (obj != null) BuildFor(new SerializedObject(obj));
        }

        public InspectorElement(SerializedObject obj) : this()
        {
            if (obj != null) BuildFor(obj);
        }

        public InspectorElement(Editor editor) : this()
        {
            if (editor != null)
            {
                m_Editor = editor;
                BuildFor(editor.serializedObject);
            }
        }

        /// <summary>The editor that built the content.</summary>
        public Editor editor => m_Editor;

        internal void BuildFor(SerializedObject obj)
        {
            m_Built = true;
            Clear();
            if (obj?.targetObject == null) return;
            if (m_Editor == null || m_Editor.target != obj.targetObject)
                m_Editor = Editor.CreateEditor(obj.targetObject);
            var custom = m_Editor != null ? m_Editor.CreateInspectorGUI() : null;
            if (custom != null)
            {
                AddToClassList(uIEInspectorVariantUssClassName);
                Add(custom);
                custom.Bind(m_Editor.serializedObject);
                return;
            }
            // When CreateInspectorGUI gives null, this stub always builds the default
            // PropertyField list. Unity instead draws an editor that overrides OnInspectorGUI
            // inside an IMGUIContainer.
            var so = m_Editor != null ? m_Editor.serializedObject : obj;
            var content = FillDefaultInspector(so);
            Add(content);
            content.Bind(so);
        }

        /// <summary>One PropertyField per visible property (the script reference shown disabled).</summary>
        internal static VisualElement FillDefaultInspector(SerializedObject serializedObject)
        {
            var container = new VisualElement();
            var it = serializedObject.GetIterator();
            if (it.NextVisible(true))
            {
                do
                {
                    var field = new PropertyField(it.Copy()) { name = "PropertyField:" + it.propertyPath };
                    if (it.propertyPath == PropertyNode.ScriptName) field.SetEnabled(false);
                    container.Add(field);
                } while (it.NextVisible(false));
            }
            return container;
        }
    }
}
