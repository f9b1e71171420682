/*
 * Constant containers supply the serialized side of inputs. The base stores a plain value, while
 * the GameObject and Component variants can instead resolve the player of the owning NodeGraph.
 * The graph reaches them through IPredicate<NodeRecord>.AddCompletedHandler, which stores
 * record.Owner(); until that call the Self modes yield null. The Component variant caches the
 * player, the GameObject and the component it found, and looks up again only when one of them
 * changes or the component is gone. The remaining attribute classes carry inspector hints (color,
 * delay, gradient, min, range, text area) with an Order value from their shared abstract base.
 */
using System;
using System.Diagnostics;
using Core;
using EncodedStrings;
using Internal;
using LogicToolkit.Operations;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine;

namespace LogicToolkit
{
    [IgnoreGenerator]
    public abstract class ConstantContainer<T>
    {
        [SerializeField]
        private T _Value;

        internal static string GetValueKey() => StringTable.GetString14();

        /// <summary>
        /// Virtual so that subclasses can compute the value instead of returning the stored one.
        /// </summary>
        public virtual T Value => _Value;

        public ConstantContainer() {}

        public ConstantContainer(T value)
        {
            _Value = value;
        }
    }

    [Serializable]
    [IgnoreGenerator]
    public class GameObjectConstantContainer : ConstantContainer<GameObject>, IPredicate<NodeRecord>
    {
        /// <summary>
        /// New instances default to Self; the constructor that takes a GameObject switches to
        /// Value.
        /// </summary>
        [SerializeField]
        private GameObjectConstantType _ConstantType = GameObjectConstantType.Self;

        internal static string GetTypePropertyName() => nameof(_ConstantType);

        [NonSerialized]
        private NodeGraph _NodeGraph;

        internal static string GetGameObjectValueKey() => StringTable.GetString15();

        public GameObjectConstantContainer() {}

        public GameObjectConstantContainer(GameObject value) : base(value)
        {
            _ConstantType = GameObjectConstantType.Value;
        }

        /// <summary>
        /// This is the only place _NodeGraph is set; it returns false in every case.
        /// </summary>
        bool IPredicate<NodeRecord>.AddCompletedHandler(NodeRecord record)
        {
            _NodeGraph = record.Owner();
            return false;
        }

        public override GameObject Value
        {
            get
            {
                switch (_ConstantType)
                {
                    case GameObjectConstantType.Self:
                        // Self returns the GameObject of the graph's Player, or null when no graph
                        // has been captured or the graph has no player.
                        if (_NodeGraph?.Player != null)
                        {
                            return _NodeGraph?.Player.gameObject;
                        }
                        return null;
                    case GameObjectConstantType.Value:
                        return base.Value;
                }

                // Reached for any enum value not handled above.
                return null;
            }
        }
    }

    [Serializable]
    [IgnoreGenerator]
    public class ComponentConstantContainer<T> : ConstantContainer<T>, IPredicate<NodeRecord> where T : Component
    {
        [SerializeField]
        private ComponentConstantType _ConstantType = ComponentConstantType.Self;
        internal static string GetTypePropertyName() => nameof(_ConstantType);
        [SerializeField]
        private GameObject _GameObject;
        [SerializeField]
        private bool _Require;

        /// <summary>
        /// Runtime caches shared by the Self and GameObject modes; they are reset whenever their
        /// source becomes null.
        /// </summary>
        private LogicPlayerBase _Player;
        private GameObject _GameObjectValue;
        private T _ComponentValue;

        [NonSerialized]
        private NodeGraph _NodeGraph;

        internal static string GetGameObjectKey() => StringTable.GetString15();
        internal static string GetComponentKey() => StringTable.GetString16();
        internal static string GetRequireKey() => StringTable.GetString17();

        public ComponentConstantContainer() {}

        public ComponentConstantContainer(T value) : base(value)
        {
            _ConstantType = ComponentConstantType.Value;
        }

        public override T Value
        {
            get
            {
                // _ConstantType chooses the source: Self uses the graph's player, Value the stored
                // constant, and GameObject the assigned _GameObject field.
                switch (_ConstantType)
                {
                    case ComponentConstantType.Self:
                        return GetComponentFromPlayer(_NodeGraph?.Player);
                    case ComponentConstantType.Value:
                        return base.Value;
                    case ComponentConstantType.GameObject:
                        if (_GameObject == null)
                        {
                            _Player = null;
                            _GameObjectValue = null;
                            _ComponentValue = default;
                            return default;
                        }

                        // Looks up again when the assigned GameObject differs from the cached one
                        // or the cached component is missing; under Unity's == a destroyed
                        // component also counts as null.
                        if (_GameObjectValue != _GameObject || _ComponentValue == null)
                        {
                            // Clearing _Player makes a later Self lookup refresh, because that
                            // check compares _Player with the current player.
                            _Player = null;
                            _GameObjectValue = _GameObject;
                            _ComponentValue = _GameObject.GetComponent<T>();
                            // With _Require set, a missing component is added to the GameObject,
                            // so reading Value can modify the scene object.
                            if (_ComponentValue == null && _Require)
                            {
                                _ComponentValue = _GameObject.AddComponent<T>();
                            }
                        }

                        return _ComponentValue;
                }

                return default;
            }
        }
        
        bool IPredicate<NodeRecord>.AddCompletedHandler(NodeRecord record)
        {
            _NodeGraph = record.Owner();
            return false;
        }

        private T GetComponentFromPlayer(LogicPlayerBase player)
        {
            if (player == null)
            {
                _Player = null;
                _GameObjectValue = null;
                _ComponentValue = default;
                return default;
            }

            var gameObject = player.gameObject;
            // Example: the same player and GameObject with a live cached component return the
            // cache; a new player, a different GameObject or a destroyed component triggers a new
            // lookup.
            if (_Player != player || _GameObjectValue != gameObject || _ComponentValue == null)
            {
                _Player = player;
                _GameObjectValue = gameObject;
                // When the player itself is a T, it is used directly without searching its
                // GameObject.
                if (player is T t)
                {
                    _ComponentValue = t;
                }
                else
                {
                    _ComponentValue = player.GetComponent<T>();
                }

                if (_ComponentValue == null && _Require)
                {
                    // Added to the player's GameObject only when _Require is set and no T was
                    // found.
                    _ComponentValue = gameObject.AddComponent<T>();
                }
            }

            return _ComponentValue;
        }
    }

    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public class ConstantColorUsageAttribute : ConstantPropertyAttribute
    {
        /// <summary>
        /// ShowAlpha defaults to true and Hdr to false; the one-argument constructor sets only
        /// ShowAlpha.
        /// </summary>
        public readonly bool ShowAlpha = true;
        public readonly bool Hdr = false;

        public ConstantColorUsageAttribute(bool showAlpha)
        {
            ShowAlpha = showAlpha;
        }

        public ConstantColorUsageAttribute(bool showAlpha, bool hdr)
        {
            ShowAlpha = showAlpha;
            Hdr = hdr;
        }
    }

    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public sealed class ConstantDelayedAttribute : ConstantPropertyAttribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public sealed class ConstantGradientUsageAttribute : ConstantPropertyAttribute
    {
        public readonly bool Hdr = false;
        public readonly ColorSpace ColorSpace = ColorSpace.Gamma;

        /// <summary>
        /// ColorSpace stays Gamma unless the two-argument constructor supplies one.
        /// </summary>
        public ConstantGradientUsageAttribute(bool hdr)
        {
            Hdr = hdr;
            ColorSpace = ColorSpace.Gamma;
        }

        public ConstantGradientUsageAttribute(bool hdr, ColorSpace colorSpace)
        {
            Hdr = hdr;
            ColorSpace = colorSpace;
        }
    }

    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public sealed class ConstantMinAttribute : ConstantPropertyAttribute
    {
        public readonly float Min;

        public ConstantMinAttribute(float min)
        {
            Min = min;
        }
    }

    [IgnoreGenerator]
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public abstract class ConstantPropertyAttribute : Attribute
    {
        /// <summary>
        /// Order is exposed through the property; the backing field is hidden from debugger views.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _Order;

        public int Order
        {
            get => _Order;
            set => _Order = value;
        }

        protected ConstantPropertyAttribute() {}
    }

    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public sealed class ConstantRangeAttribute : ConstantPropertyAttribute
    {
        public readonly float Min;
        public readonly float Max;

        public ConstantRangeAttribute(float min, float max)
        {
            Min = min;
            Max = max;
        }
    }

    public sealed class ConstantTextAreaAttribute : ConstantPropertyAttribute
    {
        public readonly int MinLines;
        public readonly int MaxLines;

        /// <summary>
        /// Without arguments the text area spans 3 lines at minimum and at maximum.
        /// </summary>
        public ConstantTextAreaAttribute()
        {
            MinLines = 3;
            MaxLines = 3;
        }

        public ConstantTextAreaAttribute(int minLines, int maxLines)
        {
            MinLines = minLines;
            MaxLines = maxLines;
        }
    }
}
