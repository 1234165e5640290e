/*
 * Skin loading binding that recursively replaces the materials of every descendant of the loaded
 * skin object. Each descendant with a Renderer gets its own copy of ReplacedMaterial that keeps
 * the renderer's original main texture, and when UpdateLayer is set it also takes this binding's
 * layer.
 */
namespace Assets.Mobile.Views.Military.Binding
{
    using Assets.Core.Views.UnityUI.Bindings;

    using UnityEngine;

    public class UUIMapTransferLoadingBinding : UUIMapSkinLoadingBinding
    {
        public Material ReplacedMaterial;

        public bool UpdateLayer;

        /// <summary>
        /// Only children are processed; the target's own renderer is left unchanged. The recursion
        /// continues into every child, whether or not that child has a Renderer.
        /// </summary>
        protected override void SetCurrentSkin(GameObject target)
        {
            foreach (Transform child in target.transform)
            {
                var childRenderer = child.GetComponent<Renderer>();
                if (childRenderer != null)
                {
                    if (UpdateLayer)
                    {
                        childRenderer.gameObject.layer = this.gameObject.layer;
                    }

                    // A fresh instance per renderer, so changing one renderer's material does not
                    // affect the others or the ReplacedMaterial asset.
                    var newMaterial = (Material)Instantiate(ReplacedMaterial);
                    // The texture is read from sharedMaterial before the new material is assigned,
                    // so it is the skin's original texture.
                    newMaterial.mainTexture = childRenderer.sharedMaterial.mainTexture;
                    childRenderer.material = newMaterial;
                }

                this.SetCurrentSkin(child.gameObject);
            }
        }
    }
}
