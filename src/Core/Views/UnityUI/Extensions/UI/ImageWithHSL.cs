/*
 * An image that carries a hue/saturation/lightness adjustment in each vertex's normal and switches
 * to a keyword-enabled material whenever that adjustment is not neutral. Values are stored in _hsl
 * in internal units; Hue360 and the ±100 properties convert through HslHelper, and HslWide and
 * SetHsv set all three at once. Every change runs UpdateHsl, which swaps between this component's
 * default material and a single HSL material shared by all instances.
 */
namespace Assets.Core.Views.UnityUI.Extensions.UI
{
    using Base.Common.Configuration;
    using Base.Common.Rendering;
    using Dependencies.Config;
    using UnityEngine;
    using UnityEngine.UI;

    public class ImageWithHSL : UUIImage, IHsvChangeable
    {
        public Vector3 HslWide
        {
            get { return new Vector3(Hue360, SaturationPlusMinus100, LightnessPlusMinus100); }
            set
            {
                Hue360                = value.x;
                SaturationPlusMinus100 = value.y;
                LightnessPlusMinus100  = value.z;
                
                UpdateHsl();
            }
        }

        /// <summary>
        /// Neutral value: while _hsl equals it, the default material is used. The serialized field
        /// starts at (0, 0, 0), which differs, so a fresh component switches to the HSL material in
        /// Awake.
        /// </summary>
        private static readonly Vector3 DefaultHsl = new Vector3(1f, 0, 0);

        private const string HslKeyWord = "USE_HSL";
        /// <summary>
        /// Created once, from the material of the first instance that needs it, with USE_HSL
        /// enabled, and then shared by every instance.
        /// </summary>
        private static Material _hslMaterial;

        private Material _defaultMaterial;

        [SerializeField] private Vector3 _hsl = new Vector3(0f, 0, 0);

        public Vector3 Hsl
        {
            get { return _hsl; }
            set
            {
                _hsl = value;
                UpdateHsl();
            }
        }

        protected override void Awake()
        {
            base.Awake();
            // Switches to the configured HslMaterial when one exists and the current shader
            // differs; UpdateHsl may then keep it as the default.
            if (ProjectConfigurationObject<OptionsStorage>.Instance &&
                material.shader != ProjectConfigurationObject<OptionsStorage>.Instance.HslMaterial.shader)
                material = ProjectConfigurationObject<OptionsStorage>.Instance.HslMaterial;
            
            UpdateHsl();
        }

        private void UpdateHsl()
        {
            if (_hsl != DefaultHsl)
            {
                SetVerticesDirty();

                if (_hslMaterial == null)
                {
                    var mat = new Material(material)
                    {
                        name = HslKeyWord
                    };
                    _hslMaterial = mat;
                    _hslMaterial.EnableKeyword(HslKeyWord);
                }

                // The material in use before the first switch is kept, so a return to DefaultHsl
                // can restore it.
                if (!_defaultMaterial)
                    _defaultMaterial = material;

                material = _hslMaterial;
            }
            else if (_defaultMaterial)
                material = _defaultMaterial;
        }

        public float Hue360
        {
            get { return HslHelper.HueTo360(_hsl.x); }
            set
            {
                _hsl.x = HslHelper.HueFrom360(value);
                UpdateHsl();
            }
        }

        public float SaturationPlusMinus100
        {
            get { return HslHelper.SaturationOrLightnessTo100(_hsl.y); }
            set
            {
                _hsl.y = HslHelper.SaturationOrLightnessFrom100(value);
                UpdateHsl();
            }
        }

        public float LightnessPlusMinus100
        {
            get { return HslHelper.SaturationOrLightnessTo100(_hsl.z); }
            set
            {
                _hsl.z = HslHelper.SaturationOrLightnessFrom100(value);
                UpdateHsl();
            }
        }

        protected override void ProcessVertex(ref UIVertex vert)
        {
            // The normal carries _hsl in place of a real normal.
            vert.normal = _hsl;
        }

        public Vector3 CurrentHsv
        {
            get { return HslWide; }
        }

        public void SetHsv(Vector3 from, Vector3 to, float duration, AnimationCurve curve)
        {
        }

        public void SetHsv(Vector3 value)
        {
            HslWide = value;
        }

        /// <summary>
        /// Setting the neutral value restores the saved default material.
        /// </summary>
        public void ResetHsv()
        {
            Hsl = DefaultHsl;
        }

        public bool IsHaveOwnTweener
        {
            get { return false; }
        }
    }
}
