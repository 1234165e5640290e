/*
 * Draws an image, flipped as its base class allows, whose vertices also carry a second UV set
 * pointing into a mask sprite, so a material that reads _MaskTex can mask it. Awake gives the
 * instance its own copy of the material. SetMask, called on each enable with the default mask,
 * writes the mask texture to that copy and stores the sprite's UVs. OnPopulateMesh then copies
 * those UVs into uv1 after the base mesh is built, and OnDestroy frees the copy.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Assets.Core.Views.UnityUI.Extensions.UI
{
    public class MaskableImage : UUIImage
    {
        private Vector2[] _maskUVs;

        private Material _maskMaterial;

        [SerializeField]
        protected Sprite _defaultMask;

        protected override void Awake()
        {
            base.Awake();

            if (material == null)
                return;

            Material mat;
            // Cloned so that setting _MaskTex changes only this image and not the shared material
            // asset; the hide flags keep the clone from being saved or edited in the inspector.
            mat = new Material(material) {name = "TemporaryMaskableMaterial", hideFlags = HideFlags.DontSave | HideFlags.NotEditable};
            mat.CopyPropertiesFromMaterial(material);
            material = mat;
            _maskMaterial = mat;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_maskMaterial == null)
                return;

            // Destroy is not allowed outside play mode, so the editor path uses DestroyImmediate.
            if (Application.isPlaying)
                Destroy(_maskMaterial);
            else
                DestroyImmediate(_maskMaterial);
            _maskMaterial = null;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetMask(_defaultMask);
        }

        protected override void OnPopulateMesh(VertexHelper toFill)
        {
            base.OnPopulateMesh(toFill);

            var vertex = new UIVertex();
            for (var i = 0; i < toFill.currentVertCount; i++)
            {
                toFill.PopulateUIVertex(ref vertex, i);

                // Runs only when the sprite supplies at least as many UVs as the mesh has
                // vertices, so a mesh with more vertices than mask UVs keeps its default uv1; the
                // switch reorders the sprite's UVs onto the quad's corners and leaves vertices
                // past index 3 untouched.
                if (_maskUVs != null && _maskUVs.Length >= toFill.currentVertCount)
                {
                    switch (i)
                    {
                        case 0:
                            vertex.uv1 = _maskUVs[3];
                            break;
                        case 1:
                            vertex.uv1 = _maskUVs[1];
                            break;
                        case 2:
                            vertex.uv1 = _maskUVs[0];
                            break;
                        case 3:
                            vertex.uv1 = _maskUVs[2];
                            break;
                    }
                }
                toFill.SetUIVertex(vertex, i);
            }
        }

        public void SetMask(Sprite mask)
        {
            // Does nothing when there is no material or no sprite, leaving any earlier mask in
            // place.
            if (material == null || mask == null)
                return;

            material.SetTexture("_MaskTex", mask.texture);

            _maskUVs = mask.uv;

            SetAllDirty();
        }

        protected void Execute()
        {
            SetAllDirty();
        }
    }
}
