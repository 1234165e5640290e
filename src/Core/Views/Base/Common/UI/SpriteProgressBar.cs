/*
 * Renders progress as a mesh that moves between the shapes of two sprites. Both sprites are turned
 * into meshes and passed to the required MeshMorpher, and Value is forwarded to that morpher.
 * Awake initializes the morpher, builds the meshes, applies the sorting order and pushes the
 * stored value. UpdateMeshes also makes sure there is a MeshRenderer whose material uses
 * SpriteFrom's texture, creating a Sprites/Default material with pixel snap when none is present.
 * Everything runs in edit mode too.
 */
namespace Assets.Core.Views.Base.Common.UI
{
    using Assets.Core.Views.Base.Common.Animations;
    using Assets.Core.Views.Base.Common.Managing;
    using UnityEngine;

    [RequireComponent(typeof(MeshMorpher))]
    [ExecuteInEditMode]
    public class SpriteProgressBar : ProgressBarBehaviour
    {
        public Sprite SpriteFrom;
        public Sprite SpriteTo;
        public int OrderInLayer;
        public bool UseNormals;
        /// <summary>
        /// Serialized, so the value persists with the object, and Awake reapplies it to the
        /// morpher.
        /// </summary>
        [SerializeField] private float _value;
        /// <summary>
        /// Vertex color baked into both generated meshes.
        /// </summary>
        [SerializeField] private Color _color = Color.white;

        private MeshMorpher _progressMorpher;

        public override float Value
        {
            get { return _value; }
            set { SetValue(value); }
        }

        protected void Awake()
        {
            _progressMorpher = GetComponent<MeshMorpher>();
            _progressMorpher.Init();

            // The meshes must exist before the value is pushed; UpdateMeshes already pushes it
            // once, and UpdateValue repeats it after the layer is set.
            UpdateMeshes();
            UpdateLayer();
            UpdateValue();
        }

        private void UpdateLayer()
        {
            GetComponent<Renderer>().sortingOrder = OrderInLayer;
        }

        protected void UpdateNormals()
        {
            // Does nothing unless normals are wanted and the morpher has a current mesh.
            if (!UseNormals || !_progressMorpher || !_progressMorpher.CurrentMesh)
            {
                return;
            }

            _progressMorpher.CurrentMesh.RecalculateNormals();
        }

        private void UpdateValue()
        {
            SetValue(Value);
        }

        private void SetValue(float value)
        {
            _value = value;
            // When there is no morpher yet, the value is only stored until Awake reapplies it.
            if (_progressMorpher)
            {
                _progressMorpher.Value = _value;
            }
        }

        /// <summary>
        /// Returns null for a missing sprite. Otherwise 2D vertices become 3D points with z 0, each
        /// vertex gets the same color, and 16-bit indices are widened to int. A sprite with 4
        /// vertices and 6 indices gives a mesh with 4 vertices, 4 colors and 6 triangle indices.
        /// </summary>
        private static Mesh SpriteToMesh(Sprite sprite, bool generateNormals, Color color)
        {
            if (!sprite)
            {
                return null;
            }

            Vector2[] vertices2d = sprite.vertices;
            Vector3[] vertices = new Vector3[vertices2d.Length];
            for (int i = 0; i < vertices2d.Length; i++)
            {
                vertices[i] = vertices2d[i];
            }

            var colors = new Color[vertices2d.Length];
            for (int i = 0; i < vertices2d.Length; i++)
            {
                colors[i] = color;
            }

            ushort[] triangles = sprite.triangles;
            var triangles32 = new int[triangles.Length];
            for (int i = 0; i < triangles32.Length; i++)
            {
                triangles32[i] = triangles[i];
            }

            // Vertices come before triangles in the initializer, because Unity rejects triangle
            // indices that refer to vertices not yet assigned.
            Mesh mesh = new Mesh
                {
                    name = "(src) " + sprite.name,
                    vertices = vertices,
                    uv = sprite.uv,
                    colors = colors,
                    triangles = triangles32
                };

            if (generateNormals)
            {
                mesh.RecalculateNormals();
            }

            return mesh;
        }

        private void UpdateMeshes()
        {
            if (!_progressMorpher)
            {
                _progressMorpher = GetComponent<MeshMorpher>();
            }

            _progressMorpher.MeshFrom = SpriteToMesh(SpriteFrom, UseNormals, _color);
            _progressMorpher.MeshTo = SpriteToMesh(SpriteTo, UseNormals, _color);

            _progressMorpher.UpdateMeshes();
            UpdateValue();

            // Renderer setup happens only when SpriteFrom exists, and its texture is the only one
            // assigned.
            if (SpriteFrom)
            {
                var meshRenderer = this.gameObject.GetOrAddComponent<MeshRenderer>();
                var rendererMaterial = meshRenderer.material;

                if (!rendererMaterial)
                {
                    // A new material gets pixel snap enabled; an existing one is changed only if
                    // it has that property.
                    var material = new Material(Shader.Find("Sprites/Default"));
                    material.SetFloat("PixelSnap", 1);
                    meshRenderer.sharedMaterial = material;
                    rendererMaterial = material;
                }
                else if (rendererMaterial.HasProperty("PixelSnap"))
                {
                    rendererMaterial.SetFloat("PixelSnap", 1);
                }
                rendererMaterial.mainTexture = SpriteFrom.texture;
            }
        }
    }
}
