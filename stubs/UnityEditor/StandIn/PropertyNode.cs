// Stand-in for the Unity editor's serialized-property tree: a SerializedProperty names a node by its
// property path ("a.b.Array.data[2].c"); the node is resolved afresh from the live target object
// each time, following the serializer's field rules (EngineBridge), so it always reflects the
// current values. Writes go to the live object and are written back through value-type parents.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Object = UnityEngine.Object;

namespace UnityEditor.StandIn
{
    /// <summary>
    /// Models one node of the serialized-property tree over a live object, addressed by a dotted
    /// path built from its parent's path, with kinds Root, Script, Field, ArrayPseudo, ArraySize
    /// and Element. A node holds no value of its own: GetValue walks up through each parent's
    /// GetValue on every call. SetValue writes into the owner that its parent returns, creates a
    /// missing plain-class owner, and passes a changed struct owner back up to its parent. Array
    /// edits build a new array and store it through the array node, while lists are changed in
    /// place. Resolve and Child follow path parts, and Next and NextVisible walk the tree
    /// depth-first by rebuilding sibling lists.
    /// </summary>
    internal enum NodeKind { Root, Script, Field, ArrayPseudo, ArraySize, Element }

    internal sealed class PropertyNode
    {
        public readonly Object Target;
        public readonly PropertyNode Parent;
        public readonly NodeKind Kind;
        public readonly string Name;
        public readonly string Path;
        public readonly FieldInfo Field;
        public readonly Type DeclaredType;
        public readonly bool IsReference;
        public readonly int Index;
        public readonly int Depth;

        PropertyNode(Object target, PropertyNode parent, NodeKind kind, string name, FieldInfo field, Type declaredType, bool isReference, int index)
        {
            Target = target;
            Parent = parent;
            Kind = kind;
            Name = name;
            Field = field;
            DeclaredType = declaredType;
            IsReference = isReference;
            Index = index;
            Depth = parent == null ? -1 : parent.Depth + 1;
            if (parent == null)
                Path = string.Empty;
            else if (parent.Kind == NodeKind.Root)
                Path = name;
            else
                Path = parent.Path + "." + name;
        }

        public static PropertyNode CreateRoot(Object target) =>
            new PropertyNode(target, null, NodeKind.Root, string.Empty, null, target != null ? target.GetType() : typeof(Object), false, -1);

        public const string ScriptName = "m_Script";

        // ---- values -------------------------------------------------------------------------

        public object GetValue()
        {
            switch (Kind)
            {
                case NodeKind.Root: return Target;
                case NodeKind.Script: return MonoScript.FromType(Target != null ? Target.GetType() : null);
                case NodeKind.Field:
                {
                    var owner = Parent.GetValue();
                    return owner == null ? null : Field.GetValue(owner);
                }
                case NodeKind.ArrayPseudo: return Parent.GetValue();
                case NodeKind.ArraySize: return (Parent.GetValue() as IList)?.Count ?? 0;
                case NodeKind.Element:
                {
                    var list = Parent.GetValue() as IList;
                    return list != null && Index >= 0 && Index < list.Count ? list[Index] : null;
                }
            }
            return null;
        }

        public void SetValue(object value)
        {
            switch (Kind)
            {
                case NodeKind.Root:
                case NodeKind.Script:
                    return;
                case NodeKind.Field:
                {
                    var owner = Parent.GetValue();
                    if (owner == null)
                    {
                        // A plain serializable class is never null for Unity's serializer: create it.
                        if (Parent.Kind == NodeKind.Field || Parent.Kind == NodeKind.Element)
                        {
                            owner = EngineBridge.CreateDefault(Parent.DeclaredType);
                            if (owner == null) return;
                            Parent.SetValue(owner);
                            owner = Parent.GetValue();
                        }
                        if (owner == null) return;
                    }
                    Field.SetValue(owner, Coerce(value, Field.FieldType));
                    if (owner.GetType().IsValueType)
                        Parent.SetValue(owner);
                    return;
                }
                case NodeKind.ArrayPseudo:
                    Parent.SetValue(value);
                    return;
                case NodeKind.ArraySize:
                    Parent.Resize(Convert.ToInt32(value, CultureInfo.InvariantCulture));
                    return;
                case NodeKind.Element:
                {
                    var list = Parent.GetValue() as IList;
                    if (list == null || Index < 0 || Index >= list.Count) return;
                    list[Index] = Coerce(value, DeclaredType);
                    return;
                }
            }
        }

        static object Coerce(object value, Type type)
        {
            if (value == null)
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value)) return value;
            if (type.IsEnum)
                return Enum.ToObject(type, Convert.ChangeType(value, Enum.GetUnderlyingType(type), CultureInfo.InvariantCulture));
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
                return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            return value;
        }

        // ---- arrays -------------------------------------------------------------------------

        public bool IsArray => Kind != NodeKind.Root && Kind != NodeKind.ArrayPseudo && !IsReference && EngineBridge.IsArrayType(DeclaredType);

        public Type ElementType => EngineBridge.ElementType(ArrayNode.DeclaredType);

        PropertyNode ArrayNode => Kind == NodeKind.ArrayPseudo ? Parent : this;

        public int ArraySize => (ArrayNode.GetValue() as IList)?.Count ?? 0;

        public IList GetOrCreateList()
        {
            var node = ArrayNode;
            var list = node.GetValue() as IList;
            if (list == null)
            {
                list = (IList)EngineBridge.CreateDefault(node.DeclaredType);
                node.SetValue(list);
                list = node.GetValue() as IList;
            }
            return list;
        }

        public void Resize(int size)
        {
            var node = ArrayNode;
            if (size < 0) size = 0;
            var list = node.GetOrCreateList();
            var elementType = node.ElementType;
            if (list is Array array)
            {
                var resized = Array.CreateInstance(elementType, size);
                for (int i = 0; i < size; i++)
                {
                    if (i < array.Length) resized.SetValue(array.GetValue(i), i);
                    else resized.SetValue(NewElement(elementType, array.Length > 0 ? array.GetValue(array.Length - 1) : null), i);
                }
                node.SetValue(resized);
                return;
            }
            while (list.Count > size) list.RemoveAt(list.Count - 1);
            while (list.Count < size) list.Add(NewElement(elementType, list.Count > 0 ? list[list.Count - 1] : null));
        }

        object NewElement(Type elementType, object last)
        {
            // Unity fills a grown array with copies of the last element (shared references for
            // [SerializeReference] elements, copies for values and plain classes).
            if (last == null) return IsReferenceList ? null : EngineBridge.CreateDefault(elementType);
            if (IsReferenceList || last is Object) return last;
            return EngineBridge.CloneValue(last);
        }

        bool IsReferenceList => ArrayNode.Field != null && EngineBridge.IsSerializeReference(ArrayNode.Field);

        public void InsertAt(int index)
        {
            var list = GetOrCreateList();
            var elementType = ElementType;
            if (index < 0) index = 0;
            if (index > list.Count) index = list.Count;
            object item;
            if (index < list.Count) item = NewElement(elementType, list[index]);
            else item = NewElement(elementType, list.Count > 0 ? list[list.Count - 1] : null);
            if (list is Array array)
            {
                var resized = Array.CreateInstance(elementType, array.Length + 1);
                for (int i = 0, j = 0; i < resized.Length; i++)
                    resized.SetValue(i == index ? item : array.GetValue(j++), i);
                ArrayNode.SetValue(resized);
                return;
            }
            list.Insert(index, item);
        }

        public void DeleteAt(int index)
        {
            var list = ArrayNode.GetValue() as IList;
            if (list == null || index < 0 || index >= list.Count) return;
            if (list is Array array)
            {
                var resized = Array.CreateInstance(ElementType, array.Length - 1);
                for (int i = 0, j = 0; i < array.Length; i++)
                    if (i != index) resized.SetValue(array.GetValue(i), j++);
                ArrayNode.SetValue(resized);
                return;
            }
            list.RemoveAt(index);
        }

        public bool Move(int from, int to)
        {
            var list = ArrayNode.GetValue() as IList;
            if (list == null || from < 0 || from >= list.Count || to < 0 || to >= list.Count) return false;
            if (from == to) return true;
            var item = list[from];
            if (list is Array)
            {
                if (from < to) for (int i = from; i < to; i++) list[i] = list[i + 1];
                else for (int i = from; i > to; i--) list[i] = list[i - 1];
                list[to] = item;
                return true;
            }
            list.RemoveAt(from);
            list.Insert(to, item);
            return true;
        }

        // ---- children -----------------------------------------------------------------------

        public bool Visible
        {
            get
            {
                if (Kind == NodeKind.ArrayPseudo) return false;
                if (Kind == NodeKind.Field && Field != null && Field.IsDefined(typeof(UnityEngine.HideInInspector), true)) return false;
                return true;
            }
        }

        public List<PropertyNode> Children()
        {
            var result = new List<PropertyNode>();
            switch (Kind)
            {
                case NodeKind.Root:
                    if (Target == null) return result;
                    if (Target is UnityEngine.MonoBehaviour || Target is UnityEngine.ScriptableObject)
                        result.Add(new PropertyNode(Target, this, NodeKind.Script, ScriptName, null, typeof(MonoScript), false, -1));
                    AddFields(result, Target.GetType());
                    return result;
                case NodeKind.ArrayPseudo:
                {
                    result.Add(new PropertyNode(Target, this, NodeKind.ArraySize, "size", null, typeof(int), false, -1));
                    var count = ArraySize;
                    var elementType = ElementType;
                    var reference = IsReferenceList;
                    for (int i = 0; i < count; i++)
                        result.Add(new PropertyNode(Target, this, NodeKind.Element, "data[" + i.ToString(CultureInfo.InvariantCulture) + "]", null, elementType, reference, i));
                    return result;
                }
                case NodeKind.Script:
                case NodeKind.ArraySize:
                    return result;
            }
            if (IsArray)
            {
                result.Add(new PropertyNode(Target, this, NodeKind.ArrayPseudo, "Array", null, DeclaredType, false, -1));
                return result;
            }
            if (IsReference)
            {
                var value = GetValue();
                if (value != null) AddFields(result, value.GetType());
                return result;
            }
            if (EngineBridge.IsGenericType(DeclaredType))
                AddFields(result, DeclaredType);
            return result;
        }

        void AddFields(List<PropertyNode> result, Type type)
        {
            foreach (var field in EngineBridge.GetSerializedFields(type))
                result.Add(new PropertyNode(Target, this, NodeKind.Field, field.Name, field, field.FieldType, EngineBridge.IsSerializeReference(field), -1));
        }

        public PropertyNode Child(string name)
        {
            if (Kind == NodeKind.ArrayPseudo && name.StartsWith("data[", StringComparison.Ordinal) && name.EndsWith("]", StringComparison.Ordinal))
            {
                if (!int.TryParse(name.Substring(5, name.Length - 6), NumberStyles.Integer, CultureInfo.InvariantCulture, out var index)) return null;
                if (index < 0 || index >= ArraySize) return null;
                return new PropertyNode(Target, this, NodeKind.Element, name, null, ElementType, IsReferenceList, index);
            }
            foreach (var child in Children())
                if (child.Name == name) return child;
            return null;
        }

        public PropertyNode ElementAt(int index)
        {
            var pseudo = Kind == NodeKind.ArrayPseudo ? this : Child("Array");
            return pseudo?.Child("data[" + index.ToString(CultureInfo.InvariantCulture) + "]");
        }

        public static PropertyNode Resolve(PropertyNode root, string path)
        {
            if (string.IsNullOrEmpty(path)) return root;
            var node = root;
            foreach (var part in SplitPath(path))
            {
                node = node.Child(part);
                if (node == null) return null;
            }
            return node;
        }

        static IEnumerable<string> SplitPath(string path)
        {
            // "a.b.Array.data[2].c"; data[..] never holds a dot, so a plain split is enough.
            return path.Split('.');
        }

        public PropertyNode Relative(string relativePath)
        {
            var node = this;
            foreach (var part in SplitPath(relativePath))
            {
                node = node.Child(part);
                if (node == null) return null;
            }
            return node;
        }

        /// <summary>The next node in a depth-first walk; null at the end.</summary>
        public PropertyNode Next(bool enterChildren)
        {
            if (enterChildren)
            {
                var children = Children();
                if (children.Count > 0) return children[0];
            }
            return NextSkippingChildren();
        }

        public PropertyNode NextSkippingChildren()
        {
            var node = this;
            while (node.Parent != null)
            {
                var siblings = node.Parent.Children();
                for (int i = 0; i < siblings.Count - 1; i++)
                    if (siblings[i].Name == node.Name)
                        return siblings[i + 1];
                node = node.Parent;
            }
            return null;
        }

        public PropertyNode NextVisible(bool enterChildren)
        {
            var node = Next(enterChildren && (Visible || Kind == NodeKind.Root));
            while (node != null && !node.Visible)
                node = node.Next(node.Kind == NodeKind.ArrayPseudo);
            return node;
        }
    }
}
