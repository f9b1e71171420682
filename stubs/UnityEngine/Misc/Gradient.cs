// Stand-in for Unity's UnityEngine.Gradient: colour and alpha keys blended by time (0..1).
using System;

namespace UnityEngine
{
    public enum GradientMode
    {
        Blend,
        Fixed
    }

    [Serializable]
    public class Gradient : IEquatable<Gradient>
    {
        [SerializeField] private GradientColorKey[] m_ColorKeys =
        {
            new GradientColorKey(Color.white, 0f),
            new GradientColorKey(Color.white, 1f)
        };

        [SerializeField] private GradientAlphaKey[] m_AlphaKeys =
        {
            new GradientAlphaKey(1f, 0f),
            new GradientAlphaKey(1f, 1f)
        };

        [SerializeField] private GradientMode m_Mode;

        public GradientColorKey[] colorKeys
        {
            get => (GradientColorKey[])m_ColorKeys.Clone();
            set => SetKeys(value, m_AlphaKeys);
        }

        public GradientAlphaKey[] alphaKeys
        {
            get => (GradientAlphaKey[])m_AlphaKeys.Clone();
            set => SetKeys(m_ColorKeys, value);
        }

        public GradientMode mode
        {
            get => m_Mode;
            set => m_Mode = value;
        }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            m_ColorKeys = colorKeys == null ? Array.Empty<GradientColorKey>() : (GradientColorKey[])colorKeys.Clone();
            m_AlphaKeys = alphaKeys == null ? Array.Empty<GradientAlphaKey>() : (GradientAlphaKey[])alphaKeys.Clone();
            Array.Sort(m_ColorKeys, (a, b) => a.time.CompareTo(b.time));
            Array.Sort(m_AlphaKeys, (a, b) => a.time.CompareTo(b.time));
        }

        public Color Evaluate(float time)
        {
            var color = Color.white;
            if (m_ColorKeys.Length > 0)
            {
                var c = Sample(m_ColorKeys.Length, i => m_ColorKeys[i].time, time, out int from, out int to, out float t);
                color = c ? Color.LerpUnclamped(m_ColorKeys[from].color, m_ColorKeys[to].color, t) : m_ColorKeys[from].color;
            }
            if (m_AlphaKeys.Length > 0)
            {
                var a = Sample(m_AlphaKeys.Length, i => m_AlphaKeys[i].time, time, out int from, out int to, out float t);
                color.a = a ? Mathf.LerpUnclamped(m_AlphaKeys[from].alpha, m_AlphaKeys[to].alpha, t) : m_AlphaKeys[from].alpha;
            }
            return color;
        }

        /// <summary>Finds the keys around time; false when a single key applies (outside the range or Fixed mode).</summary>
        private bool Sample(int count, Func<int, float> timeOf, float time, out int from, out int to, out float t)
        {
            from = to = 0;
            t = 0f;
            if (time <= timeOf(0)) return false;
            if (time >= timeOf(count - 1))
            {
                from = to = count - 1;
                return false;
            }
            while (from < count - 2 && time >= timeOf(from + 1)) from++;
            to = from + 1;
            if (m_Mode == GradientMode.Fixed)
            {
                from = to;
                return false;
            }
            float span = timeOf(to) - timeOf(from);
            t = span > 0f ? (time - timeOf(from)) / span : 1f;
            return true;
        }

        public bool Equals(Gradient other) => other is not null && m_Mode == other.m_Mode &&
            ((System.Collections.IStructuralEquatable)m_ColorKeys).Equals(other.m_ColorKeys, System.Collections.StructuralComparisons.StructuralEqualityComparer) &&
            ((System.Collections.IStructuralEquatable)m_AlphaKeys).Equals(other.m_AlphaKeys, System.Collections.StructuralComparisons.StructuralEqualityComparer);

        public override bool Equals(object obj) => obj is Gradient other && Equals(other);

        public override int GetHashCode() => m_ColorKeys.Length ^ (m_AlphaKeys.Length << 8);
    }
}
