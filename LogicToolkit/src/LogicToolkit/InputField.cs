/*
 * Input fields give node properties a value that comes either from a connected data wire or from a
 * local constant. The non-generic base exposes IValueGetter through protected abstract members.
 * The generic base chooses between wire and constant, and each subclass supplies the constant in
 * its own stored form: a raw value, euler angles, a container, a list or a SerializableType.
 * InputFieldUtility maps a value type to the matching input field type.
 */
using System;
using System.Collections.Generic;
using Core;
using EncodedStrings;
using Internal;
using LogicToolkit.Operations;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine;

namespace LogicToolkit
{
    [IgnoreGenerator]
    public abstract class InputFieldBase : IValueGetter
    {
        /// <summary>
        /// Explicit interface members forward to the abstract ones, so subclasses implement them
        /// without exposing them publicly.
        /// </summary>
        string IValueGetter.GetValueString()
        {
            return GetValueString();
        }

        System.Type IValueBase.GetValueType()
        {
            return GetValueType();
        }
        
        private protected abstract object GetValueObject();
        protected abstract string GetValueString();
        private protected abstract System.Type GetValueType();

        object IValueGetter.GetValueObject()
        {
            return GetValueObject();
        }
    }

    [IgnoreGenerator]
    public abstract class InputFieldBase<T> : InputFieldBase, IValueGetter<T>
    {
        [SerializeField]
        private InputDataPort<T> _InputPort = new();

        internal static string GetInputPortKey() => StringTable.GetString114();

        public T Value
        {
            get
            {
                // A wired port overrides the constant; with no DataWire connected, the subclass's
                // constant is returned.
                if (_InputPort.GetConnectedWire<DataWire>() != null)
                {
                    return _InputPort.GetValue();
                }

                return GetConstantValue();
            }
        }

        private protected override object GetValueObject()
        {
            return Value;
        }

        protected override string GetValueString()
        {
            // A null value is shown as the StringTable fallback string instead of throwing.
            return NullHelper<T>.ToStringOrNull(Value, StringTable.GetString123());
        }

        private protected override System.Type GetValueType()
        {
            return typeof(T);
        }

        /// <summary>
        /// IValueGetter&lt;T&gt; reads through the same wire-or-constant Value.
        /// </summary>
        T IValueGetter<T>.GetValue()
        {
            return Value;
        }

        protected abstract T GetConstantValue();
    }

    [Serializable]
    [TargetFieldName("_Value")]
    public class InputQuaternion : InputFieldBase<Quaternion>
    {
        /// <summary>
        /// Stored as euler angles in degrees; each read converts them with Quaternion.Euler.
        /// </summary>
        [SerializeField]
        private Vector3 _Value;

        public InputQuaternion() {}

        public InputQuaternion(Vector3 euler)
        {
            _Value = euler;
        }

        protected override Quaternion GetConstantValue()
        {
            return Quaternion.Euler(_Value);
        }
    }
    
    [Serializable]
    [IgnoreGenerator]
    public class InputField<TValue, TContainer> : InputFieldBase<TValue> where TContainer : ConstantContainer<TValue>
    {
        [SerializeField]
        private TContainer _Container;

        internal static string GetContainerKey() => StringTable.GetString18();

        public InputField() {}

        public InputField(TContainer container)
        {
            _Container = container;
        }

        /// <summary>
        /// Delegates to the container, so a GameObject or Component container resolves its own Self
        /// or GameObject mode here.
        /// </summary>
        protected override TValue GetConstantValue()
        {
            return _Container.Value;
        }
    }
    
    [Serializable]
    [IgnoreGenerator]
    [TargetFieldName("_Value")]
    public class InputField<T> : InputFieldBase<T>
    {
        internal static string GetValueKey() => StringTable.GetString14();

        /// <summary>
        /// Color and Color32 fields start as white instead of transparent black; every other T
        /// starts at default.
        /// </summary>
        private static T CreateWhiteDefault()
        {
            if (typeof(T) == typeof(Color))
            {
                Color value = Color.white;
                // The typeof check proves that T is Color, so UnsafeUtility.As is a same-type
                // reinterpretation without boxing.
                return UnsafeUtility.As<Color, T>(ref value);
            }
            
            if (typeof(T) == typeof(Color32))
            {
                Color32 value = Color.white;
                return UnsafeUtility.As<Color32, T>(ref value);
            }

            return default;
        }
        
        /// <summary>
        /// The initializer runs for every instance, and the value constructor then overwrites it.
        /// </summary>
        [SerializeField]
        private T _Value = CreateWhiteDefault();

        public InputField() {}

        public InputField(T value)
        {
            _Value = value;
        }

        protected override T GetConstantValue()
        {
            return _Value;
        }
    }

    [Serializable]
    [IgnoreGenerator]
    [TargetFieldName("_Values")]
    public class InputList<T> : InputFieldBase<IList<T>>
    {
        [SerializeField]
        private List<T> _Values = new();

        internal static string GetValuesKey() => StringTable.GetString19();

        public InputList() {}

        public InputList(IList<T> values)
        {
            // Copies the given items, so later changes to the caller's list do not reach this
            // field.
            _Values = new List<T>(values);
        }
        
        protected override IList<T> GetConstantValue()
        {
            // Returns the stored list itself rather than a copy, so edits made through it change
            // the constant.
            return _Values;
        }
    }

    [Serializable]
    [IgnoreGenerator]
    public class InputGameObject : InputField<GameObject, GameObjectConstantContainer>
    {
        public InputGameObject() {}

        public InputGameObject(GameObject value) : base(new GameObjectConstantContainer(value))
        {
        }
    }

    [Serializable]
    [IgnoreGenerator]
    public class InputComponent<T> : InputField<T, ComponentConstantContainer<T>> where T : Component
    {
        public InputComponent() {}

        public InputComponent(T value) : base(new ComponentConstantContainer<T>(value))
        {
        }
    }

    [Serializable]
    [TargetFieldName("_Value")]
    [IgnoreGenerator]
    public class InputSystemType : InputFieldBase<System.Type>
    {
        [SerializeField]
        private SerializableType _Value = default;

        public InputSystemType() {}

        public InputSystemType(System.Type value)
        {
            _Value = new SerializableType(value);
        }

        protected override System.Type GetConstantValue()
        {
            return _Value.Type;
        }
    }

    [IgnoreGenerator]
    public static class InputFieldUtility
    {
        /// <summary>
        /// Checks run in order and the first match wins: Type, GameObject, any Component subtype,
        /// list types, then a plain InputField&lt;T&gt;. Example: a Rigidbody becomes
        /// InputComponent&lt;Rigidbody&gt;, and float becomes InputField&lt;float&gt;.
        /// </summary>
        public static Type GetInputFieldType(Type valueType)
        {
            if (valueType == null)
            {
                throw new ArgumentNullException(StringTable.GetString20());
            }
            
            if (valueType == typeof(Type))
            {
                return typeof(InputSystemType);
            }

            if (valueType == typeof(GameObject))
            {
                return typeof(InputGameObject);
            }

            if (typeof(Component).IsAssignableFrom(valueType))
            {
                return typeof(InputComponent<>).MakeGenericType(valueType);
            }

            if (TypeUtility.IsImplementedTo(typeof(IList<>), valueType))
            {
                // For list-like types, the element type rather than the list type becomes the
                // InputList argument.
                var type = TypeUtility.GetArrayOrListElementType(valueType);
                return typeof(InputList<>).MakeGenericType(type);
            }
            
            return typeof(InputField<>).MakeGenericType(valueType);
        }
    }
}
