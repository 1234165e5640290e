// Stand-in of the Unity engine: graphics assets and renderers. Nothing is drawn: they hold the
// values set on them.
using System;
using System.Collections.Generic;

namespace UnityEngine;

public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7 }

public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

public class Texture : Object
{
    public virtual int width { get; set; }
    public virtual int height { get; set; }
    public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
}

public class Texture2D : Texture
{
    public Texture2D(int width, int height) { this.width = width; this.height = height; }
    /// <summary>
    /// format and mipChain are ignored: unlike Unity, the texture keeps only its size.
    /// </summary>
    public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }

    /// <summary>
    /// Copies no pixels, unlike Unity, which reads the active render target into the texture; Apply
    /// likewise uploads nothing.
    /// </summary>
    public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) { }
    public void Apply() { }
}

public class RenderTexture : Texture
{
    /// <summary>
    /// depth, and format in the next constructor, are ignored; only the size is kept.
    /// </summary>
    public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
    public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth) { }

    public void Release() { }
}

public class Sprite : Object
{
    public Texture2D texture { get; private set; }
    public Rect rect { get; private set; }
    public Vector2 pivot { get; private set; }
    /// <summary>
    /// These three stay empty here, whereas Unity gives the sprite's generated mesh geometry.
    /// </summary>
    public Vector2[] uv { get; } = new Vector2[0];
    public Vector2[] vertices { get; } = new Vector2[0];
    public ushort[] triangles { get; } = new ushort[0];

    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
        new Sprite { texture = texture, rect = rect, pivot = pivot };
}

public class Shader : Object
{
    private static readonly Dictionary<string, int> Ids = new Dictionary<string, int>();
    private static readonly Dictionary<string, object> Globals = new Dictionary<string, object>();

    /// <summary>
    /// Always a new shader and never null, unlike Unity, which gives null for a name it cannot
    /// find.
    /// </summary>
    public static Shader Find(string name) => new Shader { name = name };

    public static int PropertyToID(string name)
    {
        if (!Ids.TryGetValue(name, out var id)) Ids[name] = id = Ids.Count + 1;
        return id;
    }

    public static void SetGlobalFloat(string name, float value) => Globals[name] = value;
    /// <summary>
    /// A value set by ID is stored under "#" plus the ID, apart from one set by name, so reading by
    /// name does not see it; in Unity an ID and the name it came from reach the same property, and
    /// Material's ID setters behave the same way here.
    /// </summary>
    public static void SetGlobalFloat(int nameID, float value) => Globals["#" + nameID] = value;
    public static void SetGlobalColor(string name, Color value) => Globals[name] = value;
    public static void SetGlobalColor(int nameID, Color value) => Globals["#" + nameID] = value;
    public static void SetGlobalVector(string name, Vector4 value) => Globals[name] = value;
    public static void SetGlobalVector(int nameID, Vector4 value) => Globals["#" + nameID] = value;
    public static void SetGlobalTexture(string name, Texture value) => Globals[name] = value;
    public static void SetGlobalTexture(int nameID, Texture value) => Globals["#" + nameID] = value;
    public static void EnableKeyword(string keyword) => Globals[keyword] = true;
    public static void DisableKeyword(string keyword) => Globals.Remove(keyword);
}

/// <summary>A material: its shader and the properties set on it.</summary>
public class Material : Object
{
    private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();

    public Material(Shader shader) { this.shader = shader; }
    // A blank one, as a serialized field of a scene or prefab names it (the host's filling).
    private Material() { }
    public Material(Material source) { shader = source.shader; CopyPropertiesFromMaterial(source); }

    public Shader shader { get; set; }
    public int renderQueue { get; set; } = -1;

    /// <summary>
    /// True only for a property set on this material by name, unlike Unity, which answers whether
    /// the shader has the property.
    /// </summary>
    public bool HasProperty(string name) => _properties.ContainsKey(name);
    public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
    public Texture mainTexture { get => _properties.TryGetValue("_MainTex", out var t) ? (Texture)t : null; set => _properties["_MainTex"] = value; }

    private protected override Object Copy() => new Material(this);

    public void CopyPropertiesFromMaterial(Material source)
    {
        foreach (var p in source._properties) _properties[p.Key] = p.Value;
    }

    public void SetColor(string name, Color value) => _properties[name] = value;
    public void SetColor(int nameID, Color value) => _properties["#" + nameID] = value;
    public Color GetColor(string name) => _properties.TryGetValue(name, out var c) ? (Color)c : Color.white;
    public void SetFloat(string name, float value) => _properties[name] = value;
    public void SetFloat(int nameID, float value) => _properties["#" + nameID] = value;
    public void SetInt(string name, int value) => _properties[name] = value;
    public void SetInt(int nameID, int value) => _properties["#" + nameID] = value;
    public void SetVector(string name, Vector4 value) => _properties[name] = value;
    public void SetVector(int nameID, Vector4 value) => _properties["#" + nameID] = value;
    public void SetMatrix(string name, Matrix4x4 value) => _properties[name] = value;
    public void SetTexture(string name, Texture value) => _properties[name] = value;
    public void EnableKeyword(string keyword) => _properties[keyword] = true;
    public void DisableKeyword(string keyword) => _properties.Remove(keyword);
}

public class Mesh : Object
{
    /// <summary>
    /// The getters give the stored arrays themselves, where Unity returns copies, so editing one in
    /// place changes this mesh.
    /// </summary>
    public Vector3[] vertices { get; set; } = new Vector3[0];
    public Vector2[] uv { get; set; } = new Vector2[0];
    public Color[] colors { get; set; } = new Color[0];
    public int[] triangles { get; set; } = new int[0];
    public int vertexCount => vertices.Length;

    public void Clear()
    {
        vertices = new Vector3[0];
        uv = new Vector2[0];
        colors = new Color[0];
        triangles = new int[0];
    }

    public void MarkDynamic() { }
    /// <summary>
    /// No bounds or normals are computed, unlike Unity.
    /// </summary>
    public void RecalculateBounds() { }
    public void RecalculateNormals() { }
    /// <summary>Nothing is drawn, so there is no GPU copy; the data stays readable either way.</summary>
    public void UploadMeshData(bool markNoLongerReadable) { }
}

public class MeshFilter : Component
{
    public Mesh mesh { get; set; }
    /// <summary>
    /// mesh and sharedMesh are one field here; Unity's mesh getter makes a copy of a shared mesh
    /// for this object.
    /// </summary>
    public Mesh sharedMesh { get => mesh; set => mesh = value; }
}

public class Renderer : Component
{
    private Material[] _materials = new Material[0];

    public bool enabled { get; set; } = true;
    public int sortingOrder { get; set; }
    /// <summary>
    /// Zero size at the transform's position, unlike Unity's world box around the drawn geometry.
    /// </summary>
    public Bounds bounds => new Bounds(transform.position, Vector3.zero);

    public Material sharedMaterial
    {
        get => _materials.Length > 0 ? _materials[0] : null;
        set => _materials = new[] { value };
    }

    /// <summary>
    /// Unity's material and materials getters copy the shared materials for this renderer; here
    /// they give the shared ones, and materials gives the stored array itself.
    /// </summary>
    public Material material { get => sharedMaterial; set => sharedMaterial = value; }
    public Material[] sharedMaterials { get => _materials; set => _materials = value ?? new Material[0]; }
    public Material[] materials { get => _materials; set => sharedMaterials = value; }
}

public class MeshRenderer : Renderer { }

public class SpriteRenderer : Renderer
{
    public Sprite sprite { get; set; }
    public Color color { get; set; } = Color.white;
    public bool flipX { get; set; }
    public bool flipY { get; set; }
}

public class TextMesh : Component
{
    public string text { get; set; }
}

/// <summary>A font. No glyph is rasterised here: it has no character info.</summary>
public class Font : Object
{
    public Material material { get; set; }

    public bool GetCharacterInfo(char ch, out CharacterInfo info, int size)
    {
        info = default;
        return false;
    }

    public void RequestCharactersInTexture(string characters, int size) { }
    /// <summary>Fonts are never rebuilt here.</summary>
    public static event Action<Font> textureRebuilt { add { } remove { } }
}

public class Light : Behaviour
{
    public Color color { get; set; } = Color.white;
}

public class ParticleSystem : Component
{
    public struct MinMaxCurve
    {
        public MinMaxCurve(float constant) { this.constant = constant; }

        public float constant { get; set; }
    }

    /// <summary>The emission settings; like the engine's, a copy writes through to its particle system.</summary>
    public struct EmissionModule
    {
        private readonly ParticleSystem _system;

        internal EmissionModule(ParticleSystem system) { _system = system; }

        public MinMaxCurve rate { get => _system._rate; set => _system._rate = value; }
    }

    private MinMaxCurve _rate;

    public EmissionModule emission => new EmissionModule(this);
}

public static class Graphics
{
    public static void Blit(Texture source, RenderTexture dest, Material mat) { }
    public static void SetRenderTarget(RenderTexture rt) { }
}

public static class GL
{
    public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
}

public static class Gizmos
{
    public static Color color { get; set; } = Color.white;
    public static void DrawLine(Vector3 from, Vector3 to) { }
    public static void DrawSphere(Vector3 center, float radius) { }
    public static void DrawCube(Vector3 center, Vector3 size) { }
    public static void DrawWireCube(Vector3 center, Vector3 size) { }
}

public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

public class Canvas : Behaviour
{
    public RenderMode renderMode { get; set; }
    public Camera worldCamera { get; set; }
    public bool overrideSorting { get; set; }
    public int sortingOrder { get; set; }
    public float scaleFactor { get; set; } = 1;
    public Rect pixelRect => new Rect(0, 0, Screen.width, Screen.height);
}

public class CanvasGroup : Behaviour
{
    public float alpha { get; set; } = 1;
    public bool interactable { get; set; } = true;
    public bool blocksRaycasts { get; set; } = true;
}

public class Collider : Component
{
    public bool enabled { get; set; } = true;
}

public class Collider2D : Behaviour { }

public class BoxCollider2D : Collider2D
{
    public Vector2 size { get; set; } = Vector2.one;
}

public class BoxCollider : Collider
{
    public Vector3 center { get; set; }
    public Vector3 size { get; set; } = Vector3.one;
    /// <summary>
    /// Size is scaled by lossyScale but rotation is ignored, unlike Unity, whose box encloses the
    /// rotated collider.
    /// </summary>
    public Bounds bounds => new Bounds(transform.TransformPoint(center), Vector3.Scale(size, transform.lossyScale));
}
