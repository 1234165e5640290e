using UnityEngine;

namespace Assets.Core.Views.Base.Common.Animations
{
    /// <summary>
    /// The brightness, saturation and contrast of the image the camera on this object renders; 1
    /// leaves each as it is. The values are handed to EffectMaterial each frame.
    /// </summary>
    [RequireComponent(typeof(Camera))]
    public class RenderImage : MonoBehaviour
    {
        public Material EffectMaterial;

        public float brightnessAmount = 1f;
        public float saturationAmount = 1f;
        public float contrastAmount = 1f;

        protected void LateUpdate()
        {
            if (EffectMaterial == null)
            {
                return;
            }

            EffectMaterial.SetFloat("_BrightnessAmount", brightnessAmount);
            EffectMaterial.SetFloat("_SaturationAmount", saturationAmount);
            EffectMaterial.SetFloat("_ContrastAmount", contrastAmount);
        }
    }
}
