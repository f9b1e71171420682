/*
 * Linear and spherical interpolators for built-in numeric types and for Unity vector, colour and
 * quaternion types. Each is a stateless Interpolator<T> subclass that InterpolatorRegistry can
 * create and share. None clamps t, so a t outside 0..1 extrapolates past the endpoints.
 */
using UnityEngine;

#pragma warning disable 1591  

namespace LogicToolkit
{
    [IgnoreGenerator]
    public class ByteLerp : Interpolator<byte>
    {
        /// <summary>
        /// to - from is computed in int and scaled in float, and the cast truncates toward zero.
        /// Example: from 0 to 10 at t = 0.55 gives 5.5, returned as 5.
        /// </summary>
        public override byte Interpolate(byte from, byte to, float t)
        {
            return (byte)(from + (to - from) * t);
        }
    }

    [IgnoreGenerator]
    public class SByteLerp : Interpolator<sbyte>
    {
        public override sbyte Interpolate(sbyte from, sbyte to, float t)
        {
            // With to < from the difference is negative: from 10 to 0 at t = 0.25 gives 7.5,
            // returned as 7.
            return (sbyte)(from + (to - from) * t);
        }
    }

    [IgnoreGenerator]
    public class CharLerp : Interpolator<char>
    {
        public override char Interpolate(char from, char to, float t)
        {
            // Steps through character codes: 'a' to 'e' at t = 0.5 adds 4 * 0.5 = 2 to the code of
            // 'a', giving 'c'.
            return (char)(from + (to - from) * t);
        }
    }

    [IgnoreGenerator]
    public class ShortLerp : Interpolator<short>
    {
        public override short Interpolate(short from, short to, float t)
        {
            // Same int and float arithmetic as the byte version; the cast back to short truncates.
            return (short)(from + (to - from) * t);
        }
    }

    [IgnoreGenerator]
    public class UShortLerp : Interpolator<ushort>
    {
        public override ushort Interpolate(ushort from, ushort to, float t)
        {
            // The ushort difference is promoted to int, so it stays signed: from 10 to 4 at t =
            // 0.5 gives 7.
            return (ushort)(from + (to - from) * t);
        }
    }

    [IgnoreGenerator]
    public class IntLerp : Interpolator<int>
    {
        public override int Interpolate(int from, int to, float t)
        {
            // The sum is a float, so the cast truncates toward zero: from 0 to -10 at t = 0.55
            // gives -5.5, returned as -5.
            return (int)(from + (to - from) * t);
        }
    }

    [IgnoreGenerator]
    public class UIntLerp : Interpolator<uint>
    {
        public override uint Interpolate(uint from, uint to, float t)
        {
            // to-from is taken in long so it stays signed when to < from.
            return (uint)(from + ((long)to - from) * t);
        }
    }

    [IgnoreGenerator]
    public class LongLerp : Interpolator<long>
    {
        public override long Interpolate(long from, long to, float t)
        {
            // The long difference is converted to float for the product, and the whole sum is a
            // float before the cast back to long.
            return (long)(from + (to - from) * t);
        }
    }

    [IgnoreGenerator]
    public class ULongLerp : Interpolator<ulong>
    {
        public override ulong Interpolate(ulong from, ulong to, float t)
        {
            // to-from is taken in float so it stays signed when to < from.
            return (ulong)(from + ((float)to - from) * t);
        }
    }

    [IgnoreGenerator]
    public class FloatLerp : Interpolator<float>
    {
        public override float Interpolate(float from, float to, float t)
        {
            return from + (to - from) * t;
        }
    }

    [IgnoreGenerator]
    public class DoubleLerp : Interpolator<double>
    {
        public override double Interpolate(double from, double to, float t)
        {
            // t is widened to double, so the arithmetic is done in double.
            return from + (to - from) * t;
        }
    }

    [IgnoreGenerator]
    public class Vector2Lerp : Interpolator<Vector2>
    {
        public override Vector2 Interpolate(Vector2 from, Vector2 to, float t)
        {
            // LerpUnclamped extrapolates for t outside 0..1 instead of stopping at the endpoints.
            return Vector2.LerpUnclamped(from, to, t);
        }
    }

    [IgnoreGenerator]
    public class Vector2IntLerp : Interpolator<Vector2Int>
    {
        public override Vector2Int Interpolate(Vector2Int from, Vector2Int to, float t)
        {
            // Each component is interpolated in float and truncated toward zero, as in IntLerp.
            return new Vector2Int(
                (int)(from.x + (to.x - from.x) * t),
                (int)(from.y + (to.y - from.y) * t)
            );
        }
    }

    [IgnoreGenerator]
    public class Vector3Lerp : Interpolator<Vector3>
    {
        public override Vector3 Interpolate(Vector3 from, Vector3 to, float t)
        {
            return Vector3.LerpUnclamped(from, to, t);
        }
    }

    [IgnoreGenerator]
    public class Vector3Slerp : Interpolator<Vector3>
    {
        public override Vector3 Interpolate(Vector3 from, Vector3 to, float t)
        {
            // Treats from and to as directions and follows the arc between them, where Vector3Lerp
            // takes the straight line.
            return Vector3.SlerpUnclamped(from, to, t);
        }
    }

    [IgnoreGenerator]
    public class Vector3IntLerp : Interpolator<Vector3Int>
    {
        public override Vector3Int Interpolate(Vector3Int from, Vector3Int to, float t)
        {
            return new Vector3Int(
                (int)(from.x + (to.x - from.x) * t),
                (int)(from.y + (to.y - from.y) * t),
                (int)(from.z + (to.z - from.z) * t)
            );
        }
    }

    [IgnoreGenerator]
    public class Vector4Lerp : Interpolator<Vector4>
    {
        public override Vector4 Interpolate(Vector4 from, Vector4 to, float t)
        {
            return Vector4.LerpUnclamped(from, to, t);
        }
    }

    [IgnoreGenerator]
    public class ColorLerp : Interpolator<Color>
    {
        public override Color Interpolate(Color from, Color to, float t)
        {
            // All four channels, alpha included, are blended linearly.
            return Color.LerpUnclamped(from, to, t);
        }
    }

    [IgnoreGenerator]
    public class QuaternionLerp : Interpolator<Quaternion>
    {
        public override Quaternion Interpolate(Quaternion from, Quaternion to, float t)
        {
            // Blends the components linearly; QuaternionSlerp instead follows the arc between the
            // rotations.
            return Quaternion.LerpUnclamped(from, to, t);
        }
    }

    [IgnoreGenerator]
    public class QuaternionSlerp : Interpolator<Quaternion>
    {
        public override Quaternion Interpolate(Quaternion from, Quaternion to, float t)
        {
            return Quaternion.SlerpUnclamped(from, to, t);
        }
    }
}

#pragma warning restore 1591  
