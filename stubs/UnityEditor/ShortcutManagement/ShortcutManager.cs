// Stand-in for Unity's UnityEditor.ShortcutManagement: shortcuts are the [Shortcut]/[ClutchShortcut]
// static methods of the loaded assemblies; a shortcut bound to a context type runs only while a
// registered context of that type is active, and gets that context in its arguments. A host runs a
// shortcut by its id (ShortcutManager.Execute); a clutch shortcut gets its Begin and End stages.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEditor.StandIn;
using UnityEngine;

namespace UnityEditor.ShortcutManagement
{
    [Flags]
    public enum ShortcutModifiers
    {
        None = 0,
        Alt = 1,
        Action = 2,
        Shift = 4,
        Control = 8,
    }

    public enum ShortcutStage
    {
        Begin,
        End,
    }

    public struct ShortcutArguments
    {
        public object context;
        public ShortcutStage stage;
    }

    public interface IShortcutContext
    {
        bool active { get; }
    }

    public struct KeyCombination : IEquatable<KeyCombination>
    {
        readonly KeyCode m_KeyCode;
        readonly ShortcutModifiers m_Modifiers;

        public KeyCombination(KeyCode keyCode, ShortcutModifiers shortcutModifiers = ShortcutModifiers.None)
        {
            m_KeyCode = keyCode;
            m_Modifiers = shortcutModifiers;
        }

        public KeyCode keyCode => m_KeyCode;
        public ShortcutModifiers modifiers => m_Modifiers;
        public bool alt => (m_Modifiers & ShortcutModifiers.Alt) != 0;
        public bool action => (m_Modifiers & ShortcutModifiers.Action) != 0;
        public bool shift => (m_Modifiers & ShortcutModifiers.Shift) != 0;
        public bool control => (m_Modifiers & ShortcutModifiers.Control) != 0;

        public override string ToString() => (m_Modifiers == ShortcutModifiers.None ? string.Empty : m_Modifiers.ToString().Replace(", ", "+") + "+") + m_KeyCode;
        public bool Equals(KeyCombination other) => m_KeyCode == other.m_KeyCode && m_Modifiers == other.m_Modifiers;
        public override bool Equals(object obj) => obj is KeyCombination other && Equals(other);
        public override int GetHashCode() => ((int)m_KeyCode * 397) ^ (int)m_Modifiers;
    }

    public struct ShortcutBinding : IEquatable<ShortcutBinding>
    {
        readonly KeyCombination[] m_KeyCombinations;

        public ShortcutBinding(KeyCombination keyCombination) { m_KeyCombinations = new[] { keyCombination }; }

        public ShortcutBinding(IEnumerable<KeyCombination> keyCombinationSequence) { m_KeyCombinations = keyCombinationSequence?.ToArray() ?? Array.Empty<KeyCombination>(); }

        public static ShortcutBinding empty => new ShortcutBinding(Enumerable.Empty<KeyCombination>());

        public IEnumerable<KeyCombination> keyCombinationSequence => m_KeyCombinations ?? Array.Empty<KeyCombination>();

        public override string ToString() => string.Join(", ", keyCombinationSequence);
        public bool Equals(ShortcutBinding other) => keyCombinationSequence.SequenceEqual(other.keyCombinationSequence);
        public override bool Equals(object obj) => obj is ShortcutBinding other && Equals(other);
        public override int GetHashCode() => ToString().GetHashCode();
    }

    public abstract class ShortcutBaseAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class ShortcutAttribute : ShortcutBaseAttribute
    {
        internal readonly string m_Identifier;
        internal readonly Type m_Context;
        internal readonly KeyCombination? m_DefaultBinding;

        public ShortcutAttribute(string id, Type context = null)
        {
            m_Identifier = id;
            m_Context = context;
        }

        public ShortcutAttribute(string id, Type context, KeyCode defaultKeyCode, ShortcutModifiers defaultShortcutModifiers = ShortcutModifiers.None)
        {
            m_Identifier = id;
            m_Context = context;
            m_DefaultBinding = new KeyCombination(defaultKeyCode, defaultShortcutModifiers);
        }

        public ShortcutAttribute(string id, KeyCode defaultKeyCode, ShortcutModifiers defaultShortcutModifiers = ShortcutModifiers.None)
            : this(id, null, defaultKeyCode, defaultShortcutModifiers) { }

        public string displayName { get; set; }

        internal virtual bool IsClutch => false;
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class ClutchShortcutAttribute : ShortcutAttribute
    {
        public ClutchShortcutAttribute(string id, Type context = null) : base(id, context) { }

        public ClutchShortcutAttribute(string id, Type context, KeyCode defaultKeyCode, ShortcutModifiers defaultShortcutModifiers = ShortcutModifiers.None)
            : base(id, context, defaultKeyCode, defaultShortcutModifiers) { }

        public ClutchShortcutAttribute(string id, KeyCode defaultKeyCode, ShortcutModifiers defaultShortcutModifiers = ShortcutModifiers.None)
            : base(id, null, defaultKeyCode, defaultShortcutModifiers) { }

        internal override bool IsClutch => true;
    }

    /// <summary>Modifiers that a context keeps for itself (they do not select another shortcut while it is active).</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class ReserveModifiersAttribute : Attribute
    {
        public ShortcutModifiers Modifiers;

        public ReserveModifiersAttribute(ShortcutModifiers modifiers) { Modifiers = modifiers; }
    }

    /// <summary>
    /// Unity's IShortcutManager has more members than these four, such as the profile calls
    /// (create, delete, rename, list, read-only check), the override queries and the
    /// activeProfileChanged and shortcutBindingChanged events; this stub has none of those.
    /// </summary>
    public interface IShortcutManager
    {
        string activeProfileId { get; set; }

        IEnumerable<string> GetAvailableShortcutIds();

        ShortcutBinding GetShortcutBinding(string shortcutId);

        void RebindShortcut(string shortcutId, ShortcutBinding binding);
    }

    public static class ShortcutManager
    {
        public const string defaultProfileId = "Default";

        sealed class Entry
        {
            public string Id;
            public Type Context;
            public MethodInfo Method;
            public bool Clutch;
            public ShortcutBinding Binding;
        }

        sealed class Manager : IShortcutManager
        {
            Dictionary<string, Entry> m_Entries;

            internal Dictionary<string, Entry> Entries
            {
                get
                {
                    if (m_Entries != null) return m_Entries;
                    m_Entries = new Dictionary<string, Entry>(StringComparer.Ordinal);
                    foreach (var method in EditorAssemblies.MethodsWith<ShortcutAttribute>())
                    {
                        if (!method.IsStatic) continue;
                        foreach (var attribute in method.GetCustomAttributes<ShortcutAttribute>(false))
                        {
                            m_Entries[attribute.m_Identifier] = new Entry
                            {
                                Id = attribute.m_Identifier,
                                Context = attribute.m_Context,
                                Method = method,
                                Clutch = attribute.IsClutch,
                                Binding = attribute.m_DefaultBinding.HasValue ? new ShortcutBinding(attribute.m_DefaultBinding.Value) : ShortcutBinding.empty,
                            };
                        }
                    }
                    return m_Entries;
                }
            }

            /// <summary>
            /// Any string is accepted here, with no check; Unity's setter throws for a null id or
            /// for an id that names no existing profile.
            /// </summary>
            public string activeProfileId { get; set; } = defaultProfileId;

            public IEnumerable<string> GetAvailableShortcutIds() => Entries.Keys.ToList();

            public ShortcutBinding GetShortcutBinding(string shortcutId)
            {
                if (shortcutId == null) throw new ArgumentNullException(nameof(shortcutId));
                if (!Entries.TryGetValue(shortcutId, out var entry)) throw new ArgumentException("Shortcut with id \"" + shortcutId + "\" not available", nameof(shortcutId));
                return entry.Binding;
            }

            public void RebindShortcut(string shortcutId, ShortcutBinding binding)
            {
                if (!Entries.TryGetValue(shortcutId, out var entry)) throw new ArgumentException("Shortcut with id \"" + shortcutId + "\" not available", nameof(shortcutId));
                // The binding is stored with no notice to anyone, while Unity raises
                // shortcutBindingChanged after a rebind.
                entry.Binding = binding;
            }
        }

        static readonly Manager s_Instance = new Manager();
        static readonly List<IShortcutContext> s_Contexts = new List<IShortcutContext>();

        public static IShortcutManager instance => s_Instance;

        public static void RegisterContext(IShortcutContext context)
        {
            if (context == null) throw new ArgumentNullException(nameof(context));
            if (!s_Contexts.Contains(context)) s_Contexts.Add(context);
        }

        public static void UnregisterContext(IShortcutContext context) => s_Contexts.Remove(context);

        /// <summary>
        /// Runs the shortcut with this id, as pressing its keys does: a shortcut bound to a context type
        /// needs an active registered context of that type (the last registered wins). A clutch
        /// shortcut is given its Begin then its End stage. False if it did not run.
        /// </summary>
        public static bool Execute(string shortcutId)
        {
            if (shortcutId == null || !s_Instance.Entries.TryGetValue(shortcutId, out var entry)) return false;
            object context = null;
            if (entry.Context != null)
            {
                context = s_Contexts.LastOrDefault(c => entry.Context.IsInstanceOfType(c) && c.active);
                if (context == null && typeof(EditorWindow).IsAssignableFrom(entry.Context))
                {
                    var focused = EditorWindow.focusedWindow;
                    if (focused != null && entry.Context.IsInstanceOfType(focused)) context = focused;
                }
                if (context == null) return false;
            }
            Invoke(entry, context, ShortcutStage.Begin);
            // Unity sends a clutch shortcut Begin when its keys go down and End only when they are
            // released; here End follows Begin at once, so the clutch is never held.
            if (entry.Clutch) Invoke(entry, context, ShortcutStage.End);
            return true;
        }

        static void Invoke(Entry entry, object context, ShortcutStage stage)
        {
            var parameters = entry.Method.GetParameters();
            var args = parameters.Length == 1 ? new object[] { new ShortcutArguments { context = context, stage = stage } } : Array.Empty<object>();
            try { entry.Method.Invoke(null, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }
    }
}
