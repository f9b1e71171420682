/*
 * Assigns one chosen Unity object into matching serialized fields, converting between a GameObject
 * and its components when the exact type does not fit. Setting Obj rebuilds targetTypes, which
 * CanHandle checks to decide whether a graph script key fits the object. MatchField,
 * TryResolveSerializedType and TryAssignProperty all rely on GetSupportedType to choose the value
 * to write. TryResolveSerializedType can redirect the property and type from an input field
 * wrapper to its inner value, so TryAssignProperty writes the inner value.
 */
using LogicToolkit.UnityEditorBridge.Extensions;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using UnityEditor;
using UnityEditor.UIElements;
using Controls;
using PropertyDrawers;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;

namespace LogicToolkit.Editors
{
    [Serializable]
    public class ObjectFieldAssignor : FieldAssignor, IGraphEditorHandler
    {
        [SerializeField]
        private UnityEngine.Object _Obj;

        public UnityEngine.Object Obj
        {
            get => _Obj;
            // Rebuilds targetTypes on every assignment so CanHandle never uses types from a
            // previous object; null leaves the set empty.
            internal set
            {
                _Obj = value;
                targetTypes.Clear();
                if (_Obj != null)
                {
                    targetTypes.Add(_Obj.GetType());
                    // A GameObject can also stand in for any of its components, so every attached
                    // component type is added.
                    if (_Obj is GameObject go)
                    {
                        Component[] components = go.GetComponents<Component>();
                        foreach (Component component in components)
                        {
                            targetTypes.Add(component.GetType());
                        }
                    }
                    else if (_Obj is Component)
                    {
                        targetTypes.Add(typeof(GameObject));
                    }
                }
            }
        }

        /// <summary>
        /// Always reports false, whatever Obj holds.
        /// </summary>
        internal override bool IsAssigned()
        {
            return false;
        }

        /// <summary>
        /// Reports true for primitives, strings, ManagedReferenceHolder and PortBase types and
        /// implementations of IValueSource&lt;&gt;; every other type gets false.
        /// </summary>
        private protected override bool IsAssignableType(Type sourceType)
        {
            if (sourceType.IsPrimitive
                    || sourceType == typeof(string)
                    || typeof(Core.ManagedReferenceHolder).IsAssignableFrom(sourceType)
                    || typeof(PortBase).IsAssignableFrom(sourceType)
                    || TypeUtility.IsImplementedTo(typeof(Internal.IValueSource<>), sourceType))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Found when GetSupportedType yields an object for the type; for an
        /// InputFieldBase&lt;T&gt; the same test runs on T, and failing it gives NotAssignable
        /// rather than DifferentType.
        /// </summary>
        private protected override FoundType MatchField(Type sourceType, FieldInfo sourceField)
        {
            if (GetSupportedType(sourceType) != null)
            {
                return FoundType.Found;
            }
            else if (TypeUtility.IsImplementedTo(typeof(InputFieldBase<>), sourceType))
            {
                Type subClassType = TypeUtility.FindFirstGenericTypeArgument(sourceType, typeof(InputFieldBase<>), true);
                if (GetSupportedType(subClassType) != null)
                {
                    return FoundType.Found;
                }
                return FoundType.NotAssignable;
            }
            return FoundType.DifferentType;
        }

        /// <summary>
        /// Only object reference properties are written; when sourceBeginProperty is set, Update
        /// before the write and ApplyModifiedProperties after it refresh and commit the serialized
        /// object around this single change. The written value can be null when GetSupportedType
        /// finds nothing.
        /// </summary>
        private protected override bool TryAssignProperty(Type sourceType, SerializedProperty sourceProperty, bool sourceBeginProperty)
        {
            if (sourceProperty.propertyType == SerializedPropertyType.ObjectReference)
            {
                if (sourceBeginProperty)
                {
                    sourceProperty.serializedObject.Update();
                }
                UnityEngine.Object objToPortValue = GetSupportedType(sourceType);
                sourceProperty.objectReferenceValue = objToPortValue;
                if (sourceBeginProperty)
                {
                    sourceProperty.serializedObject.ApplyModifiedProperties();
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Unity object types pass unchanged; input field wrappers redirect sourceProperty and
        /// sourceType to the wrapped value so the later assignment hits the real object reference.
        /// </summary>
        private protected override bool TryResolveSerializedType(ref Type sourceType, ref SerializedProperty sourceProperty)
        {
            if (typeof(UnityEngine.Object).IsAssignableFrom(sourceType))
            {
                return true;
            }
            else if (TypeUtility.IsImplementedTo(typeof(InputField<>), sourceType))
            {
                sourceProperty = InputFieldProperty.GetValueProperty(sourceProperty);
                sourceType = TypeUtility.FindFirstGenericTypeArgument(sourceType, typeof(InputField<>), true);
                return true;
            }
            else if (TypeUtility.IsImplementedTo(typeof(InputField<,>), sourceType))
            {
                Type[] iController1Types = TypeUtility.FindGenericTypeArguments(sourceType, typeof(InputField<,>), true);
                sourceType = iController1Types[0];
                Type iController2Type = iController1Types[1];
                SerializedProperty containerProperty = InputFieldContainerProperty.GetContainerProperty(sourceProperty);
                // GameObject and component containers get their constant type enum set to index 1
                // before the value property is selected.
                if (TypeUtility.IsImplementedTo(typeof(GameObjectConstantContainer), iController2Type))
                {
                    SerializedProperty constantTypeProperty = containerProperty.FindPropertyRelative(GameObjectConstantContainer.GetTypePropertyName());
                    constantTypeProperty.enumValueIndex = 1;
                }
                else if (TypeUtility.IsImplementedTo(typeof(ComponentConstantContainer<>), iController2Type))
                {
                    SerializedProperty constantTypeProperty = ComponentConstantContainerProperty.GetConstantTypeProperty(containerProperty);
                    constantTypeProperty.enumValueIndex = 1;
                }
                sourceProperty = ConstantContainerProperty.GetValueProperty(containerProperty);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Picks the object to write for a field type, or null. Example: Obj is a GameObject with a
        /// Rigidbody and the field wants Rigidbody; GameObject is not assignable to Rigidbody, so
        /// the component branch returns the attached Rigidbody.
        /// </summary>
        private UnityEngine.Object GetSupportedType(Type sourceType)
        {
            if (!typeof(UnityEngine.Object).IsAssignableFrom(sourceType))
            {
                return null;
            }

            if (sourceType.IsAssignableFrom(Obj.GetType()))
            {
                return Obj;
            }
            // Otherwise try to assign the Component child
            else if (typeof(Component).IsAssignableFrom(sourceType) && Obj is GameObject go && go != null && go.TryGetComponent(sourceType, out Component goComponent))
            {
                return goComponent;
            }
            // Otherwise try to assign the gameObject of the Component
            else if (sourceType == typeof(GameObject) && Obj is Component component && component != null)
            {
                return component.gameObject;
            }
            // Otherwise assign nothing.
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Types Obj can supply, kept in step with Obj by its setter and read by CanHandle.
        /// </summary>
        private HashSet<Type> targetTypes = new HashSet<Type>();

        /// <summary>
        /// Has no work to do and completes at once.
        /// </summary>
        Task IGraphEditorHandler.HandleAsync(GraphEditor editor)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// True as soon as any one target type is compatible with the key's target and script kind.
        /// </summary>
        bool IGraphEditorHandler.CanHandle(ScriptKey key)
        {
            foreach (Type type in targetTypes)
            {
                if (GeneratorHelper.IsCompatibleWithType(key.Target, key.ScriptKind, type, typeof(UnityEngine.Object)))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
