// Stand-in for Unity (UnityEngine): Matrix4x4, column vectors (point' = M * point), mRC = row R, column C.
using System;
using N = System.Numerics.Matrix4x4;

namespace UnityEngine
{
    /// <summary>
    /// Much of Unity's Matrix4x4 is absent here: there is no element indexer, no == operator and no
    /// Matrix4x4 * Vector4 product. Code that uses them compiles only against Unity.
    /// </summary>
    [Serializable]
    public struct Matrix4x4
    {
        public float m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33;

        public static Matrix4x4 zero => default;
        public static Matrix4x4 identity => new Matrix4x4 { m00 = 1f, m11 = 1f, m22 = 1f, m33 = 1f };

        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            Vector3 c0 = q * new Vector3(s.x, 0f, 0f), c1 = q * new Vector3(0f, s.y, 0f), c2 = q * new Vector3(0f, 0f, s.z);
            return new Matrix4x4
            {
                m00 = c0.x, m10 = c0.y, m20 = c0.z,
                m01 = c1.x, m11 = c1.y, m21 = c1.z,
                m02 = c2.x, m12 = c2.y, m22 = c2.z,
                m03 = pos.x, m13 = pos.y, m23 = pos.z, m33 = 1f
            };
        }

        public Vector3 MultiplyPoint(Vector3 p)
        {
            float w = m30 * p.x + m31 * p.y + m32 * p.z + m33;
            return MultiplyPoint3x4(p) / w;
        }

        public Vector3 MultiplyPoint3x4(Vector3 p) => MultiplyVector(p) + new Vector3(m03, m13, m23);

        public Vector3 MultiplyVector(Vector3 v) => new Vector3(
            m00 * v.x + m01 * v.y + m02 * v.z,
            m10 * v.x + m11 * v.y + m12 * v.z,
            m20 * v.x + m21 * v.y + m22 * v.z);

        // Zero when the matrix has no inverse, as in Unity.
        public Matrix4x4 inverse => N.Invert(ToN(this), out N r) ? FromN(r) : zero;

        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b) => FromN(ToN(a) * ToN(b));

        private static N ToN(Matrix4x4 m) => new N(
            m.m00, m.m01, m.m02, m.m03, m.m10, m.m11, m.m12, m.m13,
            m.m20, m.m21, m.m22, m.m23, m.m30, m.m31, m.m32, m.m33);

        private static Matrix4x4 FromN(N n) => new Matrix4x4
        {
            m00 = n.M11, m01 = n.M12, m02 = n.M13, m03 = n.M14,
            m10 = n.M21, m11 = n.M22, m12 = n.M23, m13 = n.M24,
            m20 = n.M31, m21 = n.M32, m22 = n.M33, m23 = n.M34,
            m30 = n.M41, m31 = n.M42, m32 = n.M43, m33 = n.M44
        };
    }
}
