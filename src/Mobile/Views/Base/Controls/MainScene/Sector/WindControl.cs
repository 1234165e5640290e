/*
 * Drives wind and cloud-shadow animation for the sector scene entirely through global shader
 * values, so every material that reads them sees the same animation. Each frame, Update first
 * advances three cloud offsets along the wind's XY direction and publishes them with the shadow
 * texture and tiling, then publishes a wind vector scaled by a sine wave. The wind frequency can
 * be changed through SetWindFreq, which shifts the stored phase so the wave carries on from its
 * current value. The CLOUDS_SHADOW keyword is switched by EnableCloud at Start and whenever
 * EnabledCloud is assigned.
 */
using UnityEngine;

namespace Assets.Mobile.Views.Base.Controls.MainScene.Sector
{
    public class WindControl : MonoBehaviour
    {
        private const string CloudShadowKeyWord = "CLOUDS_SHADOW";

        /// <summary>
        /// Phase offset added to the sine argument; only SetWindFreq changes it, so the wave stays
        /// continuous across frequency changes.
        /// </summary>
        private float _windPhase;

        public Texture CloudShadowTexture;

        /// <summary>
        /// Per-channel cloud texture offsets, accumulated every frame and wrapped by UpdateOffset.
        /// </summary>
        private Vector2 _cloudOfssetR;
        private Vector2 _cloudOfssetG;

        private Vector2 _cloudOfssetB;

        [Header("Wind")]
        public Vector4 Wind = new Vector4(0.85f, 0.075f, 0.0f, 1.0f);
        [Range(0, 2 * Mathf.PI)]
        private float _windFrequency = 0.15f;

        [Assets.Core.Views.Base.Common.Misc.PropertyAttributes.ObservableProperty(EditedCallbackName = "EnableCloud")]
        [SerializeField]
        [Header("Clouds")]
        private bool _enabledCloud = true;
        public Vector2 CloudShadowTextureTiling = new Vector2(0.001f, 0.001f);

        [Header("Sun channels")]
        [Range(0.0005f, 0.05f)]
        public float CloudSpeedR = 0.005f;
        [Range(0.0005f, 0.05f)]
        public float CloudSpeedG = 0.005f;
        [Range(0.0005f, 0.05f)]
        [Header("Rain channel")]
        public float CloudSpeedB = 0.005f;
        public float WindFrequency
        {
            get { return _windFrequency; }
            set { SetWindFreq(value); }
        }

        /// <summary>
        /// Sets the frequency without adjusting the phase, so the wind wave can jump to a different
        /// point of its cycle.
        /// </summary>
        public float WindFrequencyRaw
        {
            get { return _windFrequency; }
            set { _windFrequency = value; }
        }

        public bool EnabledCloud
        {
            get { return _enabledCloud; }
            set
            {
                _enabledCloud = value;
                EnableCloud();
            }
        }


        protected void Start()
        {
            UpdateWind();
            EnableCloud();
        }

        protected void Update()
        {
            UpdateCloudsOffsets();
            UpdateWind();
        }

        private void UpdateWind()
        {
            var shaderParamenter = Mathf.Sin(Time.time * _windFrequency + _windPhase);

            // Scales all four components by the sine, then restores alpha so w keeps its
            // configured value and only xyz oscillate.
            Color windAndFreq = Wind * shaderParamenter;
            windAndFreq.a = Wind.w;

            Shader.SetGlobalColor("_Wind", windAndFreq);
        }

        private void UpdateCloudsOffsets()
        {
            UpdateOffset(ref _cloudOfssetR, CloudSpeedR);
            UpdateOffset(ref _cloudOfssetG, CloudSpeedG);
            UpdateOffset(ref _cloudOfssetB, CloudSpeedB);
            // _CloudShadowTex_ST carries tiling in xy and the R channel offset in zw; G and B
            // offsets are packed together into _CloudShadowTex_SGB.
            var param = new Vector4(CloudShadowTextureTiling.x, CloudShadowTextureTiling.y, _cloudOfssetR.x, _cloudOfssetR.y);
            Shader.SetGlobalTexture("_CloudShadowTex", CloudShadowTexture);
            Shader.SetGlobalVector("_CloudShadowTex_ST", param);
            param = new Vector4(_cloudOfssetG.x, _cloudOfssetG.y, _cloudOfssetB.x, _cloudOfssetB.y);
            Shader.SetGlobalVector("_CloudShadowTex_SGB", param);
        }

        private void UpdateOffset(ref Vector2 cloudOfsset, float speed)
        {
            // Takes only Wind.x and Wind.y as the direction; the default (0.85, 0.075) normalizes
            // to about (0.996, 0.088), so clouds drift mostly along x.
            Vector2 normalized = Wind;
            cloudOfsset += normalized.normalized * Time.deltaTime * speed;
            // The remainder keeps each component between -1 and 1 while keeping its sign, so the
            // offset never grows without bound.
            cloudOfsset.x = cloudOfsset.x % 1.0f;
            cloudOfsset.y = cloudOfsset.y % 1.0f;
        }

        public void SetWindFreq(float frequencyNext)
        {
            float t = Time.time;
            // Picks the new phase so that t*new + phase equals the old argument modulo 2π.
            // Example: at t=10 with 0.15 and phase 0 the argument is 1.5; switching to 0.3 gives
            // 3.0, so the phase becomes -1.5 and the argument stays at 1.5.
            var prevShader = (t * _windFrequency + _windPhase) % (2 * Mathf.PI);
            var nextShader = (t * frequencyNext) % (2 * Mathf.PI);

            _windPhase = prevShader - nextShader;
            _windFrequency = frequencyNext;
        }
        private void EnableCloud()
        {
            if (EnabledCloud)
            {
                Shader.EnableKeyword(CloudShadowKeyWord);
            }
            else
            {
                Shader.DisableKeyword(CloudShadowKeyWord);
            }
        }
    }
}
