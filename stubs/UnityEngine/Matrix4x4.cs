// Stand-in of the Unity engine: 4x4 transformation matrices (column vectors), computing for real.
using System;

namespace UnityEngine;

public struct Matrix4x4
{
    // m[row, col] stored row-major.
    private float[] _m;

    /// <summary>
    /// This indexer is private here, while Unity's Matrix4x4 has a public row and column indexer,
    /// so outside code here cannot read or set a single entry.
    /// </summary>
    private float this[int row, int col]
    {
        get => _m == null ? 0 : _m[row * 4 + col];
        set { _m ??= new float[16]; _m[row * 4 + col] = value; }
    }

    private static float[] Identity() => new float[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };

    public static Matrix4x4 identity => new Matrix4x4 { _m = Identity() };

    /// <summary>Translation, then rotation, then scale applied to a point: T * R * S.</summary>
    internal static Matrix4x4 TRS(Vector3 t, Quaternion r, Vector3 s)
    {
        var m = identity;
        Vector3 cx = r * new Vector3(s.x, 0, 0), cy = r * new Vector3(0, s.y, 0), cz = r * new Vector3(0, 0, s.z);
        m[0, 0] = cx.x; m[1, 0] = cx.y; m[2, 0] = cx.z;
        m[0, 1] = cy.x; m[1, 1] = cy.y; m[2, 1] = cy.z;
        m[0, 2] = cz.x; m[1, 2] = cz.y; m[2, 2] = cz.z;
        m[0, 3] = t.x; m[1, 3] = t.y; m[2, 3] = t.z;
        return m;
    }

    public static Matrix4x4 Perspective(float fov, float aspect, float zNear, float zFar)
    {
        var m = identity;
        float f = 1f / (float)Math.Tan(fov * Mathf.Deg2Rad / 2);
        m[0, 0] = f / aspect;
        m[1, 1] = f;
        m[2, 2] = (zFar + zNear) / (zNear - zFar);
        m[2, 3] = 2 * zFar * zNear / (zNear - zFar);
        m[3, 2] = -1;
        m[3, 3] = 0;
        return m;
    }

    public Matrix4x4 inverse
    {
        get
        {
            // Gauss-Jordan elimination with partial pivoting.
            var a = new float[4, 8];
            for (int r = 0; r < 4; r++)
                for (int c = 0; c < 4; c++) { a[r, c] = this[r, c]; a[r, c + 4] = r == c ? 1 : 0; }
            for (int c = 0; c < 4; c++)
            {
                int p = c;
                for (int r = c + 1; r < 4; r++) if (Math.Abs(a[r, c]) > Math.Abs(a[p, c])) p = r;
                if (Math.Abs(a[p, c]) < 1e-12f) return new Matrix4x4 { _m = new float[16] };
                for (int k = 0; k < 8; k++) (a[c, k], a[p, k]) = (a[p, k], a[c, k]);
                float d = a[c, c];
                for (int k = 0; k < 8; k++) a[c, k] /= d;
                for (int r = 0; r < 4; r++)
                {
                    if (r == c) continue;
                    float f = a[r, c];
                    for (int k = 0; k < 8; k++) a[r, k] -= f * a[c, k];
                }
            }
            var inv = identity;
            for (int r = 0; r < 4; r++)
                for (int c = 0; c < 4; c++) inv[r, c] = a[r, c + 4];
            return inv;
        }
    }

    public Vector3 MultiplyPoint3x4(Vector3 p) => new Vector3(
        this[0, 0] * p.x + this[0, 1] * p.y + this[0, 2] * p.z + this[0, 3],
        this[1, 0] * p.x + this[1, 1] * p.y + this[1, 2] * p.z + this[1, 3],
        this[2, 0] * p.x + this[2, 1] * p.y + this[2, 2] * p.z + this[2, 3]);

    public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
    {
        var m = identity;
        for (int r = 0; r < 4; r++)
            for (int c = 0; c < 4; c++)
                m[r, c] = a[r, 0] * b[0, c] + a[r, 1] * b[1, c] + a[r, 2] * b[2, c] + a[r, 3] * b[3, c];
        return m;
    }

    public static Vector4 operator *(Matrix4x4 m, Vector4 v) => new Vector4(
        m[0, 0] * v.x + m[0, 1] * v.y + m[0, 2] * v.z + m[0, 3] * v.w,
        m[1, 0] * v.x + m[1, 1] * v.y + m[1, 2] * v.z + m[1, 3] * v.w,
        m[2, 0] * v.x + m[2, 1] * v.y + m[2, 2] * v.z + m[2, 3] * v.w,
        m[3, 0] * v.x + m[3, 1] * v.y + m[3, 2] * v.z + m[3, 3] * v.w);
}
