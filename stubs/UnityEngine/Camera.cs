// Stand-in of the Unity engine: cameras, rays and planes. Nothing is rendered; a camera holds its values
// and converts between screen, viewport and world space for an orthographic or perspective view.
using System;
using System.Linq;

namespace UnityEngine;

public struct Ray
{
    public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }

    public Vector3 origin { get; set; }
    public Vector3 direction { get; set; }

    public Vector3 GetPoint(float distance) => origin + direction * distance;
}

/// <summary>An infinite plane: its normal and its distance from the origin along it.</summary>
public struct Plane
{
    public Plane(Vector3 inNormal, Vector3 inPoint)
    {
        normal = inNormal.normalized;
        distance = -Vector3.Dot(normal, inPoint);
    }

    public Vector3 normal { get; set; }
    public float distance { get; set; }

    /// <summary>Where the ray meets the plane; false (and 0) when it runs parallel to it or points away.</summary>
    public bool Raycast(Ray ray, out float enter)
    {
        var along = Vector3.Dot(ray.direction, normal);
        var toPlane = -Vector3.Dot(ray.origin, normal) - distance;
        if (Mathf.Abs(along) < 1e-6f)
        {
            enter = 0;
            return false;
        }
        enter = toPlane / along;
        return enter > 0;
    }
}

public struct RaycastHit
{
    public Collider collider { get; set; }
    public Vector3 point { get; set; }
}

public static class Physics
{
    /// <summary>No physics here: a ray hits nothing.</summary>
    public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
    {
        hitInfo = default;
        return false;
    }
}

public class Camera : Behaviour
{
    public float orthographicSize { get; set; } = 5;
    public bool orthographic { get; set; }
    public float fieldOfView { get; set; } = 60;
    public float nearClipPlane { get; set; } = 0.3f;
    public float farClipPlane { get; set; } = 1000;
    public float depth { get; set; }
    public int cullingMask { get; set; } = -1;
    public int eventMask { get; set; } = -1;
    public RenderTexture targetTexture { get; set; }

    /// <summary>The part of the screen drawn to, in viewport units (0..1).</summary>
    public Rect rect { get; set; } = new Rect(0, 0, 1, 1);

    public Rect pixelRect
    {
        get => new Rect(rect.x * ScreenWidth, rect.y * ScreenHeight, rect.width * ScreenWidth, rect.height * ScreenHeight);
        set => rect = new Rect(value.x / ScreenWidth, value.y / ScreenHeight, value.width / ScreenWidth, value.height / ScreenHeight);
    }

    private float ScreenWidth => targetTexture != null ? targetTexture.width : Screen.width;
    private float ScreenHeight => targetTexture != null ? targetTexture.height : Screen.height;

    public int pixelWidth => (int)pixelRect.width;
    public int pixelHeight => (int)pixelRect.height;
    public float aspect => pixelRect.height == 0 ? 1 : pixelRect.width / pixelRect.height;

    public static Camera[] allCameras =>
        GameObject.All.Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<Camera>()).Where(c => c.enabled).ToArray();

    /// <summary>
    /// Draws nothing, not even into targetTexture, unlike Unity, which renders the camera's view
    /// there.
    /// </summary>
    public void Render() { }

    /// <summary>
    /// The shader is ignored, so it has no effect here, unlike in Unity.
    /// </summary>
    public void SetReplacementShader(Shader shader, string replacementTag) { }

    /// <summary>Viewport (0..1, z = distance from the camera) to world.</summary>
    public Vector3 ViewportToWorldPoint(Vector3 v)
    {
        float halfHeight = orthographic ? orthographicSize : v.z * (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2);
        var local = new Vector3((v.x * 2 - 1) * halfHeight * aspect, (v.y * 2 - 1) * halfHeight, v.z);
        return transform.TransformPoint(Vector3.Scale(local, Inverse(transform.lossyScale)));
    }

    public Vector3 WorldToViewportPoint(Vector3 w)
    {
        var local = Vector3.Scale(transform.InverseTransformPoint(w), transform.lossyScale);
        float halfHeight = orthographic ? orthographicSize : local.z * (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2);
        if (halfHeight == 0) return new Vector3(0.5f, 0.5f, local.z);
        return new Vector3(local.x / (halfHeight * aspect) / 2 + 0.5f, local.y / halfHeight / 2 + 0.5f, local.z);
    }

    private static Vector3 Inverse(Vector3 s) => new Vector3(s.x == 0 ? 0 : 1 / s.x, s.y == 0 ? 0 : 1 / s.y, s.z == 0 ? 0 : 1 / s.z);

    private Vector3 ScreenToViewport(Vector3 p) => new Vector3((p.x - pixelRect.x) / pixelRect.width, (p.y - pixelRect.y) / pixelRect.height, p.z);

    public Vector3 ScreenToWorldPoint(Vector3 p) => ViewportToWorldPoint(ScreenToViewport(p));

    public Vector3 WorldToScreenPoint(Vector3 w)
    {
        var v = WorldToViewportPoint(w);
        return new Vector3(pixelRect.x + v.x * pixelRect.width, pixelRect.y + v.y * pixelRect.height, v.z);
    }

    public Ray ViewportPointToRay(Vector3 v)
    {
        var near = ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane));
        var far = ViewportToWorldPoint(new Vector3(v.x, v.y, farClipPlane));
        return new Ray(near, far - near);
    }

    public Ray ScreenPointToRay(Vector3 p) => ViewportPointToRay(ScreenToViewport(p));
}
