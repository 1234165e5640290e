/*
 * Sets render queues on the Renderer's shared materials: queue for the first material, then
 * queues[i] for each index both arrays cover.
 */
using Assets.Core.Views.Base.Common.Misc.PropertyAttributes;
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Misc
{    
    [RequireComponent(typeof (Renderer))]
	[AddComponentMenu("Effects/SetRenderQueue")]
    public class SetRenderQueue : MonoBehaviour
    {
		public int[] queues;

		[ObservableProperty(EditedCallbackName = "Start")]
		public int queue = 1;

        public void Start()
        {
            Renderer rendererComponent = GetComponent<Renderer>();
            // A null queues array also skips the queue assignment below.
            if (!rendererComponent || !rendererComponent.sharedMaterial || queues == null)
                return;

            rendererComponent.sharedMaterial.renderQueue = queue;
	        // sharedMaterial is element 0 of sharedMaterials, so a non-empty queues overrides
	        // queue for that material. Extra entries on either side are ignored.
	        for (int i = 0; i < queues.Length && i < rendererComponent.sharedMaterials.Length; i++)
	        {
		        rendererComponent.sharedMaterials[i].renderQueue = queues[i];
	        }
        }
    }
}
