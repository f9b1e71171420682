// Stand-in for Unity's small serializable value types: Bounds, BoundsInt, Hash128, LayerMask,
// RenderingLayerMask, PropertyName and ExposedReference<T>.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Copies of Unity's Bounds, BoundsInt, Hash128, masks and names with fewer members than
    /// Unity's. Bounds, BoundsInt and Hash128 hash through HashCode.Combine, which .NET seeds per
    /// process, so their hash codes differ from Unity's and change between runs.
    /// </summary>
    [Serializable]
    public struct Bounds : IEquatable<Bounds>
    {
        [SerializeField] private Vector3 m_Center;
        [SerializeField] private Vector3 m_Extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            m_Center = center;
            m_Extents = size * 0.5f;
        }

        public Vector3 center { get => m_Center; set => m_Center = value; }
        public Vector3 size { get => m_Extents * 2f; set => m_Extents = value * 0.5f; }
        public Vector3 extents { get => m_Extents; set => m_Extents = value; }
        public Vector3 min => m_Center - m_Extents;
        public Vector3 max => m_Center + m_Extents;

        /// <summary>
        /// Unlike Unity's Bounds, this stub has no == or != operator, and no Contains, Encapsulate
        /// or Intersects.
        /// </summary>
        public bool Equals(Bounds other) => m_Center.Equals(other.m_Center) && m_Extents.Equals(other.m_Extents);
        public override bool Equals(object other) => other is Bounds b && Equals(b);
        public override int GetHashCode() => HashCode.Combine(m_Center, m_Extents);
    }

    [Serializable]
    public struct BoundsInt : IEquatable<BoundsInt>
    {
        [SerializeField] private Vector3Int m_Position;
        [SerializeField] private Vector3Int m_Size;

        public BoundsInt(Vector3Int position, Vector3Int size)
        {
            m_Position = position;
            m_Size = size;
        }

        public Vector3Int position { get => m_Position; set => m_Position = value; }
        public Vector3Int size { get => m_Size; set => m_Size = value; }

        public bool Equals(BoundsInt other) => m_Position == other.m_Position && m_Size == other.m_Size;
        public override bool Equals(object other) => other is BoundsInt b && Equals(b);
        public override int GetHashCode() => HashCode.Combine(m_Position, m_Size);
    }

    [Serializable]
    public struct Hash128 : IEquatable<Hash128>, IComparable<Hash128>
    {
        [SerializeField] private ulong u64_0;
        [SerializeField] private ulong u64_1;

        public Hash128(ulong u64_0, ulong u64_1)
        {
            this.u64_0 = u64_0;
            this.u64_1 = u64_1;
        }

        public bool isValid => u64_0 != 0 || u64_1 != 0;

        public static Hash128 Parse(string hashString)
        {
            hashString = (hashString ?? string.Empty).PadRight(32, '0');
            return new Hash128(Convert.ToUInt64(hashString.Substring(0, 16), 16), Convert.ToUInt64(hashString.Substring(16, 16), 16));
        }

        public static bool operator ==(Hash128 a, Hash128 b) => a.Equals(b);
        public static bool operator !=(Hash128 a, Hash128 b) => !a.Equals(b);

        public int CompareTo(Hash128 other)
        {
            int result = u64_0.CompareTo(other.u64_0);
            return result != 0 ? result : u64_1.CompareTo(other.u64_1);
        }

        public bool Equals(Hash128 other) => u64_0 == other.u64_0 && u64_1 == other.u64_1;
        public override bool Equals(object other) => other is Hash128 h && Equals(h);
        public override int GetHashCode() => HashCode.Combine(u64_0, u64_1);
        public override string ToString() => u64_0.ToString("x16") + u64_1.ToString("x16");
    }

    [Serializable]
    public struct LayerMask
    {
        [SerializeField] private int m_Mask;

        /// <summary>
        /// This stub has no GetMask, NameToLayer or LayerToName, which Unity's LayerMask offers.
        /// </summary>
        public int value { get => m_Mask; set => m_Mask = value; }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask mask;
            mask.m_Mask = intVal;
            return mask;
        }
    }

    [Serializable]
    public struct RenderingLayerMask
    {
        [SerializeField] private uint m_Bits;

        public uint value { get => m_Bits; set => m_Bits = value; }

        public static implicit operator uint(RenderingLayerMask mask) => mask.m_Bits;

        public static implicit operator RenderingLayerMask(uint bits)
        {
            RenderingLayerMask mask;
            mask.m_Bits = bits;
            return mask;
        }
    }

    /// <summary>
    /// A name turned into an id; two PropertyNames made from the same string are equal.
    /// </summary>
    [Serializable]
    public struct PropertyName : IEquatable<PropertyName>
    {
        private static readonly System.Collections.Generic.Dictionary<string, int> s_Ids = new();
        private static readonly System.Collections.Generic.List<string> s_Names = new() { string.Empty };

        [SerializeField] private int id;

        public PropertyName(string name)
        {
            id = GetId(name);
        }

        public PropertyName(int id)
        {
            this.id = id;
        }

        private static int GetId(string name)
        {
            if (string.IsNullOrEmpty(name)) return 0;
            lock (s_Ids)
            {
                if (!s_Ids.TryGetValue(name, out var id))
                {
                    id = s_Names.Count;
                    s_Names.Add(name);
                    s_Ids.Add(name, id);
                }
                return id;
            }
        }

        public static bool IsNullOrEmpty(PropertyName prop) => prop.id == 0;

        public static implicit operator PropertyName(string name) => new PropertyName(name);
        public static implicit operator PropertyName(int id) => new PropertyName(id);

        public static bool operator ==(PropertyName lhs, PropertyName rhs) => lhs.id == rhs.id;
        public static bool operator !=(PropertyName lhs, PropertyName rhs) => lhs.id != rhs.id;

        public bool Equals(PropertyName other) => id == other.id;
        public override bool Equals(object other) => other is PropertyName p && Equals(p);
        public override int GetHashCode() => id;

        public override string ToString()
        {
            lock (s_Ids)
            {
                return id >= 0 && id < s_Names.Count ? s_Names[id] : $"Unknown:{id}";
            }
        }
    }

    /// <summary>
    /// A reference to an object that is resolved through a table of exposed references (by name).
    /// </summary>
    [Serializable]
    public struct ExposedReference<T> where T : Object
    {
        [SerializeField] public PropertyName exposedName;
        /// <summary>
        /// Unity's ExposedReference&lt;T&gt; also has Resolve, which looks the object up in a
        /// reference table; this stub has no such method.
        /// </summary>
        [SerializeField] public Object defaultValue;
    }
}
