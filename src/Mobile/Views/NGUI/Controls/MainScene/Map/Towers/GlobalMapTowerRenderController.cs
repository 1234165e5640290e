using Assets.Mobile.Views.NGUI.Extensions.Cameras;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Controls.MainScene.Map.Towers
{
    /// <summary>
    /// Renders towers through a dedicated camera into a screen-sized texture shown on the edge
    /// layer objects, optionally blurred in two passes. Resources live only while the component is
    /// enabled.
    /// </summary>
    public class GlobalMapTowerRenderController : MonoBehaviour
    {
        /// <summary>
        /// Reference to main draggable camera.
        /// </summary>
        public Camera MainCamera;

        /// <summary>
        /// Camera used for rendering towers.
        /// </summary>
        public Camera TowerRenderCamera;

        /// <summary>
        /// Edge layers tower render.
        /// </summary>
        public GameObject[] TowersRenders;

        /// <summary>
        /// Replacement shader for the tower render camera.
        /// </summary>
        public Shader ReplaceShader;

        /// <summary>
        /// Blur spread radius.
        /// </summary>
        public float BlurSpread = 1;

        /// <summary>
        /// Need blur towers texture?
        /// </summary>
        public bool NeedBlur;

        /// <summary>
        /// Size output texture multiplier.
        /// </summary>
        public float SizeMult = 1;

        /// <summary>
        /// Texture filter.
        /// </summary>
        public FilterMode RenderTextureFilter = FilterMode.Bilinear;

        /// <summary>
        /// Texture format.
        /// </summary>
        public RenderTextureFormat RenderTextureFormat = RenderTextureFormat.ARGB32;

        /// <summary>
        /// Temporary texture for bluring.
        /// </summary>
        private RenderTexture _renderTexTemp;

        /// <summary>
        /// Main render texture to which rendering takes place.
        /// </summary>
        private RenderTexture _renderTexTowers;

        /// <summary>
        /// Switch initialization.
        /// </summary>
        private bool _isInit;

        /// <summary>
        /// Material of the blurring.
        /// </summary>
        private Material _blurMaterial;

        /// <summary>
        /// Texture and render size.
        /// </summary>
        private Vector2 _size;

        /// <summary>
        /// Start is called once before the first execution of Update after the MonoBehaviour is created
        /// </summary>
        protected void Start()
        {
            // Start and OnEnable both guard on the init flag, so whichever runs first builds the
            // textures and the other does nothing.
            if (!_isInit)
                Init();
        }

        /// <summary>
        /// Initialize.
        /// </summary>
        private void Init()
        {
            var root = UIRoot.list != null && UIRoot.list.Count > 0 ? UIRoot.list[0] : null;
            // Without a UIRoot the size cannot be computed; initialisation is dropped and the flag
            // stays false, so the next enable tries again.
            if (!root)
            {
                Debug.LogError("Not find UIRoot");
                return;
            }

            _size = CalculateSize(root);
            // Depth 24 because the tower camera draws geometry into this texture; the temporary
            // blur texture needs none.
            _renderTexTowers = new RenderTexture((int)_size.x, (int)_size.y, 24, RenderTextureFormat)
            {
                hideFlags = HideFlags.HideAndDontSave,
                filterMode = RenderTextureFilter,
                name = "_renderTexTowers"
            };
            // The tower camera copies the main camera's zoom once here, so both views frame the
            // same map area at start.
            CopyCamZoom();

            TowerRenderCamera.targetTexture = _renderTexTowers;
            if (ReplaceShader)
                TowerRenderCamera.SetReplacementShader(ReplaceShader, string.Empty);
            // A null TowersRenders array throws here, before the init flag is set.
            foreach (var edgeLayer in TowersRenders) InitTowerRenderLayer(edgeLayer);

            // Blur resources are created only when blur is wanted at init time; turning NeedBlur
            // on later has no effect until the next re-init.
            if (NeedBlur) InitBlur();
            _isInit = true;
        }

        /// <summary>
        /// Calculate ui size.
        /// </summary>
        /// <param name="root">Parrent ui root.</param>
        private static Vector2 CalculateSize(UIRoot root)
        {
            var result = NGUITools.screenSize;
            // Converts the screen size into UIRoot units, so the texture matches the UI's virtual
            // resolution rather than raw pixels.
            result *= root.GetPixelSizeAdjustment(Mathf.RoundToInt(result.y));
            return result;
        }

        /// <summary>
        /// Copy zoom from main camera zoom.
        /// </summary>
        private void CopyCamZoom()
        {
            var towerZoom = TowerRenderCamera.GetComponent<CameraZoom>();
            var mainCameraZoom = MainCamera.GetComponent<CameraZoom>();
            if (towerZoom && mainCameraZoom)
                towerZoom.PerformZoomChange(mainCameraZoom.Zoom);
        }

        /// <summary>
        /// Initialize Tower render layer.
        /// </summary>
        /// <param name="edgeLayer">Render layer object.</param>
        private void InitTowerRenderLayer(GameObject edgeLayer)
        {
            // Layers without a renderer or material are skipped and left in their current active
            // state.
            if (!edgeLayer || !edgeLayer.GetComponent<Renderer>() || !edgeLayer.GetComponent<Renderer>().material)
                return;
            edgeLayer.SetActive(true);
            // The layer is scaled to the UI size so one texture pixel maps to one UI unit.
            edgeLayer.transform.localScale = _size;
            edgeLayer.GetComponent<Renderer>().material.mainTexture = _renderTexTowers;
            // Only shaders that declare _TexSize get it; SizeMult scales the reported size, not
            // the texture.
            if (edgeLayer.GetComponent<Renderer>().material.HasProperty("_TexSize"))
                edgeLayer.GetComponent<Renderer>().material.SetVector("_TexSize",
                    new Vector4(_size.x * SizeMult, _size.y * SizeMult, 0, 0));
        }

        /// <summary>
        /// Initialize blur.
        /// </summary>
        private void InitBlur()
        {
            // Guards against building the blur twice.
            if (_blurMaterial)
                return;

            _renderTexTemp = new RenderTexture((int)_size.x, (int)_size.y, 0, RenderTextureFormat)
            {
                hideFlags = HideFlags.HideAndDontSave,
                filterMode = RenderTextureFilter,
                name = "_renderTexTemp"
            };

            var tempMaterial = Shader.Find("Braredex/SeparableBlur");
            _blurMaterial = new Material(tempMaterial) { hideFlags = HideFlags.DontSave };
        }

        /// <summary>
        /// Clear towers render.
        /// </summary>
        private void Clear()
        {
            // The camera is detached before the textures are destroyed so it never renders into a
            // released target.
            TowerRenderCamera.targetTexture = null;
            foreach (var edgeLayer in TowersRenders)
                if (edgeLayer && edgeLayer.GetComponent<Renderer>() && edgeLayer.GetComponent<Renderer>().material)
                    edgeLayer.GetComponent<Renderer>().material.mainTexture = null;

            if (_blurMaterial)
            {
                _blurMaterial.mainTexture = null;
                DestroyImmediate(_blurMaterial);
            }
            ReleaseRenderTexture(_renderTexTowers);
            ReleaseRenderTexture(_renderTexTemp);

            // Resetting the flag lets OnEnable rebuild everything from scratch.
            _isInit = false;
        }

        /// <summary>
        /// Releases rendertexture data and removes it from memory
        /// </summary>
        /// <param name="renderTexture">Render texture.</param>
        private static void ReleaseRenderTexture(RenderTexture renderTexture)
        {
            if (!renderTexture)
                return;
            renderTexture.Release();
            DestroyImmediate(renderTexture);
        }

        
        /// <summary>
        /// OnEnable is called when the object becomes enabled and active
        /// </summary>
        private void OnEnable()
        {
            if (!_isInit)
                Init();
        }

        /// <summary>
        /// OnDisable is called when the behaviour becomes disabled () or inactive.
        /// </summary>
        private void OnDisable()
        {
            // Every disable frees the textures and material; each enable recreates them.
            Clear();
        }

        /// <summary>
        /// OnPostRender is called after a camera finished rendering the scene.
        /// </summary>
        private void OnPostRender()
        {
            // Separable blur: a vertical pass into the temporary texture, then a horizontal pass
            // back into the tower texture. Offsets are in UV units, e.g. spread 1 on a 720-high
            // texture gives 1/720.
            if (NeedBlur && _blurMaterial)
            {
                Graphics.SetRenderTarget(_renderTexTemp);
                GL.Clear(false, true, new Color(0, 0, 0, 0));
                _blurMaterial.SetVector("offsets", new Vector4(0f, BlurSpread * 1.0f / _renderTexTowers.height, 0f, 0f));
                Graphics.Blit(_renderTexTowers, _renderTexTemp, _blurMaterial);

                Graphics.SetRenderTarget(_renderTexTowers);
                // Depth is also cleared on the second pass, since this target still holds the
                // tower camera's depth buffer.
                GL.Clear(true, true, new Color(0, 0, 0, 0));
                _blurMaterial.SetVector("offsets", new Vector4(BlurSpread * 1.0f / _renderTexTowers.width, 0f, 0f, 0f));
                Graphics.Blit(_renderTexTemp, _renderTexTowers, _blurMaterial);
            }
        }
    }
}
