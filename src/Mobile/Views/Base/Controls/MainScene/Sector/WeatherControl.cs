/*
 * Runs a random rain cycle and publishes weather values as global shader properties every frame.
 * Rain is a 0 to 1 blend. Update times dry and wet spells and starts RunSmooth to ramp Rain up or
 * down. The ramp toggles fog, the rain mesh and the rain sound when it crosses PreEnableValue, and
 * it blends the WindControl on the same object between sun and rain settings. The sun light's
 * colour also follows Rain.
 */
using Assets.Core.Views.Base.Common.Misc.PropertyAttributes;
using Assets.Core.Views.Base.Sound;
using System.Collections;
using UnityEngine;

namespace Assets.Mobile.Views.Base.Controls.MainScene.Sector
{
  [RequireComponent(typeof(WindControl))]
  public class WeatherControl : MonoBehaviour
  {
    [Header("Lightmap")]
    public Color RainColor;
    public Color SunColor;
    public Color ShadowColor;
    public Texture LightmapTexture;

    public Light Sun;

    [Range(0.5f, 4)]
    public float LightMapIntensity;

    [Range(1, 4)]
    public float BuldingBrightness = 1;

    [Header("Rain")]
    [ObservablePropertyFloatRange(EditedCallbackName = "RainUpdateEdtitor", Min = 0, Max = 1)]
    public float Rain;

    /// <summary>
    /// Each range is (min, max) for Random.Range: seconds Rain stays low before a rise, seconds it
    /// stays high before a fall, and ramp speed in Rain units per second.
    /// </summary>
    public Vector2 RainTimeRange = new Vector2(8, 20);
    public Vector2 RainOffTimeRange = new Vector2(2, 10);
    public Vector2 RainEnableSpeedRange = new Vector2(.2f, .9f);
    public GameObject RainPlane;

    [Header("Particle Systems")]
    public ParticleSystem FogParticles;
    public float FogStrength = 300;

    private MeshRenderer _rainMesh;

    [Header("Wind")]
    public Vector4 WindSun = new Vector4(.85f, .075f, 0, 1);
    public Vector4 WindRain = new Vector4(1.85f, .275f, 0, 1);
    [Range(0.0f, 2 * Mathf.PI)]
    public float WindFrequencySun = .15f;
    [Range(0.0f, 2 * Mathf.PI)]
    public float WindFrequencyRain = .85f;
    private WindControl _windControl;

    [Header("Clouds")]
    [ObservableProperty(EditedCallbackName = "EnableCloud")]
    [SerializeField]
    private bool _enabledCloud = true;

    public bool EnabledCloud
    {
      get { return this._enabledCloud; }
      set
      {
        this._enabledCloud = value;
        this.EnableCloud();
      }
    }

    private float _rainTimePast;
    private float _rainOffTimePast;
    private float _rainTime;
    private float _rainOffTime;
    private bool _enableRainSound = false;


    private int _rainColor;
    private int _sunColor;
    private int _shadowColor;
    private int _lmBlend;
    private int _lightMapIntensity;
    private int _bright;
    private int _rainIntensity;
    private int _rain;

    /// <summary>
    /// Threshold on the way up or down at which fog, the rain mesh and the sound are switched.
    /// </summary>
    private const float PreEnableValue = 0.3f;

    protected void Awake()
    {
      this._rainColor = Shader.PropertyToID("_RainColor");
      this._sunColor = Shader.PropertyToID("_SunColor");
      this._shadowColor = Shader.PropertyToID("_ShadowColor");
      this._lmBlend = Shader.PropertyToID("_LmBlend");
      this._lightMapIntensity = Shader.PropertyToID("_LightMapIntensity");
      this._bright = Shader.PropertyToID("_Bright");
      this._rainIntensity = Shader.PropertyToID("_RainIntensity");
      this._rain = Shader.PropertyToID("_Rain");
      // The first spell lengths are drawn here and the shader values pushed once, so shaders have
      // them before the first Update.
      this._rainTime = Random.Range(this.RainTimeRange.x, this.RainTimeRange.y);
      this._rainOffTime = Random.Range(this.RainOffTimeRange.x, this.RainOffTimeRange.y);
      this.UpdateRainParameters();
    }

    protected void Start()
    {
      this._windControl = this.GetComponent<WindControl>();
      // Wind starts at the sun settings; the ramps in RunSmooth move it toward the rain settings.
      this._windControl.WindFrequencyRaw = this.WindFrequencySun;
      this._windControl.Wind = this.WindSun;


      this.EnableCloud();
      if (this.RainPlane != null)
      {
        this._rainMesh = this.RainPlane.GetComponent<MeshRenderer>();
      }
    }

    protected void Update()
    {
      this.UpdateRain();
      this.UpdateRainParameters();

      // Example: Rain 0.25 gives a tint a quarter of the way from SunColor to RainColor.
      Color sunTint = Color.Lerp(this.SunColor, this.RainColor, this.Rain);
      if (this.Sun)
      {
        this.Sun.color = sunTint;
      }
    }

    /// <summary>
    /// The dry timer only advances while Rain is below 0.05, and the wet timer only above 0.95.
    /// When one reaches its spell length, a new length is drawn, a ramp with a random speed starts
    /// (positive to rise, negative to fall), and the timer restarts. Between the two bounds neither
    /// timer moves.
    /// </summary>
    private void UpdateRain()
    {
      if (this.Rain < 0.05f)
      {
        this._rainTimePast += Time.deltaTime;
        if (this._rainTimePast >= this._rainTime)
        {
          this._rainTime = Random.Range(this.RainTimeRange.x, this.RainTimeRange.y);
          float rainSpeed = Random.Range(this.RainEnableSpeedRange.x, this.RainEnableSpeedRange.y);
          this.StartCoroutine(this.RunSmooth(rainSpeed));
          this._rainTimePast = 0;
        }
      }

      if (this.Rain > 0.95f)
      {
        this._rainOffTimePast += Time.deltaTime;
        if (this._rainOffTimePast >= this._rainOffTime)
        {
          this._rainOffTime = Random.Range(this.RainOffTimeRange.x, this.RainOffTimeRange.y);
          float rainSpeed = Random.Range(this.RainEnableSpeedRange.x, this.RainEnableSpeedRange.y);
          this.StartCoroutine(this.RunSmooth(-rainSpeed));
          this._rainOffTimePast = 0;
        }
      }
    }

    /// <summary>
    /// Each step waits for the end of the frame and adds speed times deltaTime, so at speed 0.5 a
    /// full ramp takes about two seconds. Falling below PreEnableValue calls PreDisabledRain once,
    /// and rising above it calls PreEnabledRain once. Past 0.0001 or 0.9999 Rain is clamped to 0 or
    /// 1, the end handler sets the final wind and the loop stops.
    /// </summary>
    private IEnumerator RunSmooth(float speed)
    {
      bool isPreFuncCall = false;
      bool run = true;
      while (run)
      {
        yield return new WaitForEndOfFrame();
        this.Rain += speed * Time.deltaTime;

        if (this.Rain < PreEnableValue)
        {
          if (!isPreFuncCall && speed < 0)
          {
            this.PreDisabledRain();
            isPreFuncCall = true;
          }
          if (this.Rain <  0.0001f)
          {
            this.Rain = 0;
            run = false;
            this.DisabledRain();
          }
        }
        else if (this.Rain > PreEnableValue)
        {
          if (speed > 0)
          {
            if (!isPreFuncCall)
            {
              this.PreEnabledRain();
              isPreFuncCall = true;
            }
            if (this.Rain > 0.9999f)
            {
              this.Rain = 1f;
              run = false;
              this.EnabledRain();
            }
          }
        }

        // Wind and its frequency follow Rain on every step, so at Rain 0.5 they sit halfway
        // between the sun and rain values.
        this._windControl.Wind = Vector4.Lerp(this.WindSun, this.WindRain, this.Rain);
        this._windControl.SetWindFreq(Mathf.Lerp(this.WindFrequencySun, this.WindFrequencyRain, this.Rain));
      }
    }

    private void PreEnabledRain()
    {
      if (this.FogParticles != null)
      {
        ParticleSystem.EmissionModule em = this.FogParticles.emission;
        // The fog rate uses Rain at the moment the threshold is crossed: just over 0.3 with
        // FogStrength 300 gives about 90, and it stays there for the rest of the ramp.
        em.rate = new ParticleSystem.MinMaxCurve(this.Rain * this.FogStrength);
      }

      if (this._rainMesh != null)
      {
        this._rainMesh.enabled = true;
      }

      this._enableRainSound = true;
      // The new sound flag is passed to the RainSoundController singleton.
      RainSoundController.Instance.RainStateChange(this._enableRainSound);
    }

    private void PreDisabledRain()
    {
      if (this.FogParticles != null)
      {
        ParticleSystem.EmissionModule em = this.FogParticles.emission;
        em.rate = new ParticleSystem.MinMaxCurve(0);
      }

      if (this._rainMesh != null)
      {
        this._rainMesh.enabled = false;
      }
      this._enableRainSound = false;
      RainSoundController.Instance.RainStateChange(this._enableRainSound);
    }

    private void EnabledRain()
    {
      this._windControl.SetWindFreq(this.WindFrequencyRain);
      this._windControl.Wind = this.WindRain;
    }

    private void DisabledRain()
    {
      this._windControl.SetWindFreq(this.WindFrequencySun);
      this._windControl.Wind = this.WindSun;
    }
    
    protected void UpdateRainParameters()
    {
      Shader.SetGlobalColor(this._rainColor, this.RainColor);
      Shader.SetGlobalColor(this._sunColor, this.SunColor);
      Shader.SetGlobalColor(this._shadowColor, this.ShadowColor);
      // Rain feeds three globals, _LmBlend, _RainIntensity and _Rain, alongside the colour and
      // brightness settings.
      Shader.SetGlobalFloat(this._lmBlend, this.Rain);
      Shader.SetGlobalFloat(this._lightMapIntensity, this.LightMapIntensity);
      Shader.SetGlobalFloat(this._bright, this.BuldingBrightness);
      Shader.SetGlobalFloat(this._rainIntensity, this.Rain);
      Shader.SetGlobalFloat(this._rain, this.Rain);
    }

    private void EnableCloud()
    {
      // Called from the EnabledCloud setter and from Start to forward the flag to WindControl.
      this._windControl.EnabledCloud = this.EnabledCloud;
    }
  }
}
