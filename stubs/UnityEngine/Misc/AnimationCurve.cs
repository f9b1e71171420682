// Stand-in for Unity's UnityEngine.AnimationCurve and Keyframe: a curve of keys evaluated with cubic
// Hermite interpolation between neighbouring keys (their tangents), clamped outside the keys' range.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Keys and a curve that evaluates by unweighted Hermite blending, lacking Unity's key weights,
    /// wrap modes and key editing methods such as AddKey and MoveKey.
    /// </summary>
    [Serializable]
    public struct Keyframe
    {
        [SerializeField] private float m_Time;
        [SerializeField] private float m_Value;
        [SerializeField] private float m_InTangent;
        [SerializeField] private float m_OutTangent;

        public Keyframe(float time, float value) : this(time, value, 0f, 0f)
        {
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            m_Time = time;
            m_Value = value;
            m_InTangent = inTangent;
            m_OutTangent = outTangent;
        }

        public float time { get => m_Time; set => m_Time = value; }
        public float value { get => m_Value; set => m_Value = value; }
        public float inTangent { get => m_InTangent; set => m_InTangent = value; }
        public float outTangent { get => m_OutTangent; set => m_OutTangent = value; }
    }

    [Serializable]
    public class AnimationCurve : IEquatable<AnimationCurve>
    {
        [SerializeField] private Keyframe[] m_Curve;

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        public AnimationCurve() : this(Array.Empty<Keyframe>())
        {
        }

        /// <summary>The keys, kept sorted by time.</summary>
        public Keyframe[] keys
        {
            get => (Keyframe[])m_Curve.Clone();
            set
            {
                m_Curve = value == null ? Array.Empty<Keyframe>() : (Keyframe[])value.Clone();
                Array.Sort(m_Curve, (a, b) => a.time.CompareTo(b.time));
            }
        }

        public int length => m_Curve.Length;

        public Keyframe this[int index] => m_Curve[index];

        public float Evaluate(float time)
        {
            var curve = m_Curve ?? Array.Empty<Keyframe>();
            if (curve.Length == 0) return 0f;
            // Outside the keys' range this stub always holds the end key's value, whereas Unity
            // follows the curve's preWrapMode and postWrapMode.
            if (curve.Length == 1 || time <= curve[0].time) return curve[0].value;
            var last = curve[curve.Length - 1];
            if (time >= last.time) return last.value;

            int index = 0;
            while (index < curve.Length - 2 && time >= curve[index + 1].time) index++;
            var from = curve[index];
            var to = curve[index + 1];
            return Hermite(from, to, time);
        }

        private static float Hermite(Keyframe from, Keyframe to, float time)
        {
            float dt = to.time - from.time;
            if (dt <= 0f) return to.value;
            // An infinite tangent makes the segment a step, as in Unity's constant tangents.
            if (float.IsInfinity(from.outTangent) || float.IsInfinity(to.inTangent)) return from.value;

            float s = (time - from.time) / dt;
            float s2 = s * s;
            float s3 = s2 * s;
            float m0 = from.outTangent * dt;
            float m1 = to.inTangent * dt;
            float h00 = 2f * s3 - 3f * s2 + 1f;
            float h10 = s3 - 2f * s2 + s;
            float h01 = -2f * s3 + 3f * s2;
            float h11 = s3 - s2;
            return h00 * from.value + h10 * m0 + h01 * to.value + h11 * m1;
        }

        public bool Equals(AnimationCurve other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;
            if (other.m_Curve.Length != m_Curve.Length) return false;
            for (int i = 0; i < m_Curve.Length; i++)
            {
                if (!m_Curve[i].Equals(other.m_Curve[i])) return false;
            }
            return true;
        }

        public override bool Equals(object obj) => obj is AnimationCurve other && Equals(other);

        public override int GetHashCode() => m_Curve.Length;
    }
}
