/*
 * On Start, writes RenderQueue to the Renderer's first shared material, skipping when either the
 * renderer or the material is missing.
 */
using Assets.Core.Views.Base.Common.Misc.PropertyAttributes;
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Misc
{
    [RequireComponent(typeof (Renderer))]
	[AddComponentMenu("Effects/SetRenderQueueSingle")]
	public class SetRenderQueueSingle : MonoBehaviour
    {
        [ObservableProperty(EditedCallbackName = "Start")]
        public int RenderQueue;

        public void Start()
        {
            Renderer rendererComponent = GetComponent<Renderer>();
            if (!rendererComponent || !rendererComponent.sharedMaterial)
                return;

            // sharedMaterial changes the material asset itself, so every renderer using that
            // material gets this queue.
            rendererComponent.sharedMaterial.renderQueue = RenderQueue;
        }
    }
}
