/*
 * Gives a RawImage its own material built from BlurShader, then writes BlurStrength into the
 * shader's _texelOffset property every frame.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Core.Views.UnityUI.Common.Misc
{
    [RequireComponent(typeof(RawImage))]
    public class UUIBlurSprite : MonoBehaviour
    {
        [Range(0.0f, 0.04f)]
        public float BlurStrength;
        public Shader BlurShader;
        private RawImage _img;
        private bool _readyForBlur;

        private static int _blurFloat;

        protected void Awake()
        {
            // The id is shared by all instances; PropertyToID returns the same id for the same
            // name.
            _blurFloat = Shader.PropertyToID("_texelOffset");
            _img = gameObject.GetComponent(typeof(RawImage)) as RawImage;
            // Without a RawImage or a shader, _readyForBlur stays false and Update writes nothing.
            if (_img == null)
            {
                return;
            }
            if (BlurShader == null)
            {
                return;
            }
            var mat = new Material(BlurShader);
            _img.material = mat;
            _readyForBlur = true;
        }

        protected void Update()
        {
            if (_readyForBlur)
            {
                _img.material.SetFloat(_blurFloat, BlurStrength);
            }
        }
    }
}
