/*
 * Base view for an item on the global map that fades in and out, reacts to camera zoom and places
 * itself in a map cell. On initialization or EnableSmooth it starts a coroutine that raises Alpha
 * and TitleAlpha to 1 over the controller's ItemShowDuration. DisableSmooth stops that coroutine,
 * zeroes both alphas, turns off clicks and colliders, and unbinds. While no fade runs, zoom
 * changes drive the title alpha when NeedChangeAlphaByScale is on. Placement has two layers: Main
 * is put in the cell and Holder gets a per-position offset.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.Base.Common.Cameras;
using Assets.Core.Views.Base.Common.Misc;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;
using Assets.Mobile.ViewModel.Base.Managers;
using Assets.Mobile.Views.Base.Controls.MainScene.Map;
using Assets.Mobile.Views.NGUI.Extensions.Buttons;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Controls.MainScene.Map.Controls
{
    public abstract class NGUIGlobalMapItemView<TContext> : GlobalMapItemBaseView<TContext>, ICameraZoomListener
        where TContext : class, IContext
    {
        public DragHandler ImageClickHandler;
        public UIWidget TitleWidget;
        public bool NeedChangeAlphaByScale = false;
        public Renderer[] TitleRenderers;

        public Renderer[] OtherRenderers;

        /// <summary>
        /// Reference to the running fade coroutine; null means no fade runs, which lets
        /// ChangeMenuAlpha act and lets EnableSmooth start a new fade.
        /// </summary>
        private IEnumerator _runningShowAnimation;
        private List<BoxCollider> _colliders;

        private float _titleAlpha;
        private float _alpha;

        public abstract SpriteRenderer ImageRenderer { get; }
        public abstract Vector2 ImageSize { get; }

        public float CurrentScale { get; set; }

        /// <summary>
        /// Title alpha derived from the last zoom, from 1 at minimum zoom down to 0 at maximum
        /// zoom; AnimateShow uses it as the ceiling for TitleAlpha.
        /// </summary>
        private float _titleAlphaZoomCoef = 1f;

        /// <summary>
        /// When false, EnableSmooth and DisableSmooth only activate or deactivate the whole game
        /// object, with no fade.
        /// </summary>
        protected virtual bool CanDisableSmooth
        {
            get { return true; }
        }

        /// <summary>
        /// Box colliders under ImageClickHandler are found once and cached. With no handler and no
        /// cache, this yields a fresh empty list, so toggling colliders does nothing.
        /// </summary>
        private List<BoxCollider> Colliders
        {
            get
            {
                if (_colliders == null && ImageClickHandler == null)
                {
                    return new List<BoxCollider>();
                }
                return _colliders ?? (_colliders = ImageClickHandler.GetComponentsInChildren<BoxCollider>().ToList());
            }
        }

        protected float TitleAlpha
        {
            get
            {
                return _titleAlpha;
            }
            set
            {
                if (TitleWidget)
                {
                    TitleWidget.alpha = value;
                }
                foreach (var rend in TitleRenderers)
                {
                    rend.SetAlpha(value);
                }
                _titleAlpha = value;
            }
        }

        protected float Alpha
        {
            get
            {
                return _alpha;
            }
            set
            {
                foreach (var rend in OtherRenderers)
                {
                    rend.SetAlpha(value);
                }
                if (ImageRenderer)
                {
                    ImageRenderer.SetAlpha(value);
                }
                _alpha = value;
            }
        }

        protected override int CellSize
        {
            get { return GlobalMapUtils.CellSize; }
        }

        protected virtual void Start()
        {
            InitClickHandler(ImageClickHandler);
        }

        protected override void OnDisable()
        {
            // Clears the stored fade so a stale reference neither blocks ChangeMenuAlpha nor keeps
            // EnableSmooth from starting a new fade.
            _runningShowAnimation = null;
            base.OnDisable();
        }

        protected override void OnIntializing()
        {
            StartAnimatedShow();
            OnIntialized();
        }

        public override void EnableSmooth()
        {
            if (!CanDisableSmooth)
            {
                gameObject.SetActive(true);
                return;
            }
            // Does nothing on an inactive object, which leaves it unbound and without input.
            if (!gameObject.activeSelf || !gameObject.activeInHierarchy)
            {
                return;
            }
            BindInternal();
            // Lets a fade already in progress continue instead of restarting it from zero.
            if (_runningShowAnimation == null)
            {
                StartAnimatedShow();
            }
            if (ImageClickHandler != null)
            {
                ImageClickHandler.enabled = true;
            }
            SetCollidersActivity(true);
        }

        public override void DisableSmooth()
        {
            if (!CanDisableSmooth)
            {
                gameObject.SetActive(false);
                return;
            }
            // Stops the fade and clears its reference before forcing both alphas to 0, so the
            // coroutine cannot raise them again on the next frame.
            if (_runningShowAnimation != null)
            {
                StopCoroutine(_runningShowAnimation);
            }
            _runningShowAnimation = null;
            Alpha = 0f;
            TitleAlpha = 0f;
            if (ImageClickHandler != null)
            {
                ImageClickHandler.enabled = false;
            }
            SetCollidersActivity(false);
            UnbindInternal();
        }

        /// <summary>
        /// Empty override, so this view never repositions itself through this hook.
        /// </summary>
        protected override void UpdatePositionBySizeOnChange()
        {
            return;
        }

        public virtual void OnCameraZoomed(ICameraZoom zoom)
        {
            if (zoom != null)
            {
                ChangeMenuAlpha(zoom.GetZoom(), zoom.GetMinZoom(), zoom.GetMaxZoom());
            }
        }

        protected void ChangeMenuAlpha(float zoom, float minZoom, float maxZoom)
        {
            // Skipped while a fade runs, because AnimateShow sets TitleAlpha every frame then.
            // Also skipped while the view is not bound.
            if (!NeedChangeAlphaByScale || _runningShowAnimation != null || !_binded)
            {
                return;
            }
            // Linear map from zoom to title alpha, with no clamping. With min 1 and max 3, zoom 1
            // gives 1, zoom 2 gives 0.5 and zoom 3 gives 0.
            _titleAlphaZoomCoef = (maxZoom - zoom) / (maxZoom - minZoom);
            TitleAlpha = _titleAlphaZoomCoef;
        }

        protected void UpdateTowerPosition(MapPosStruct pos)
        {
            UpdatePosition(pos, GlobalMapUtils.MapTowerCellSize);
        }

        protected override void UpdatePosition(MapPosStruct pos)
        {
            // Holder's offset is applied before the base positioning.
            ApplyOffset(pos);
            base.UpdatePosition(pos);
        }

        protected override void UpdatePosition(MapPosStruct pos, int cellSize)
        {                        
            // Centers the image vertically in the cell. With cellSize 100 and an image 60 high,
            // localY is 20, or 80 when the Y axis is inverted, so the pivot passed on is (50, 20)
            // or (50, 80).
            var height = ImageSize.y;
            var localY = (cellSize - height) * 0.5f;
            if (SingletonBehavior<GlobalMapUtils>.Instance.InvertMapAxisY)
            {
                //расчет (снизу вверх)
                localY = cellSize - localY;
            }
            var oldLocalPosition = Main.localPosition;
            var newPos = SingletonBehavior<GlobalMapUtils>.Instance.ConvertToRealPositionVirtual(pos, cellSize, new Vector2(cellSize*0.5f, localY));
            // Writes only when x or y moved by more than 0.001; z is not compared.
            if (Mathf.Abs(oldLocalPosition.x - newPos.x) > 0.001f
                || Mathf.Abs(oldLocalPosition.y - newPos.y) > 0.001f)
            {
                Main.localPosition = newPos;
            }
        }

        protected virtual void ApplyOffset(MapPosStruct pos)
        {
            // Image width and height are truncated to int before the offset is computed.
            SetOffset(pos, (int)ImageSize.x, (int)ImageSize.y);
        }

        protected void SetOffset(MapPosStruct pos, int width, int height)
        {
            var oldPos = Holder.transform.localPosition;
            var x = GlobalMapUtils.GetOffset(pos.X, width);
            var y = GlobalMapUtils.GetOffset(pos.Y, height);

            // Holder is moved, with z set to 0, only when x or y changed by more than 0.001.
            if (Mathf.Abs(oldPos.x - x) > 0.001f || Mathf.Abs(oldPos.y - y) > 0.001f)
            {
                Holder.transform.localPosition = new Vector3(x, y);
            }
        }

        /// <summary>
        /// Editor context-menu helper that previews ApplyOffset for a random position, with each
        /// coordinate from 0 to 100.
        /// </summary>
        [ContextMenu("Apply Random offset")]
        public void ApplyRandomOffset()
        {
            var x = (int) (Random.value*100);
            var y = (int) (Random.value*100);
            ApplyOffset(new MapPosStruct(x, y));
        }

        protected void InitClickHandler(DragHandler handler)
        {
            // A missing handler leaves the item with no click handling.
            if (handler == null)
            {
                return;
            }
            handler.Clicked += ImageClickHandlerOnClickEvent;
            // The drag camera is assigned only if Controller exists when this runs.
            if (Controller != null)
            {
                handler.DragCamera = Controller.DraggableCamera;
            }
        }

        protected void OnIntialized()
        {
            if (Controller.CurrentCameraZoom != null)
            {
                Controller.CurrentCameraZoom.SendMessageToRoot(gameObject, true);
            }
        }

        protected override void ImageClickHandlerOnClickEvent()
        {
            // Any click on the item hides the map-position input.
            AppViewModel<MainSceneManager>.Impl.Context.GlobalMap.MapPosInputContext.IsShowMapPosInput.Set(false);
        }

        private void StartAnimatedShow()
        {
            // Skips when the component or its object is inactive, because StartCoroutine cannot
            // run on an inactive object.
            if (!enabled || !gameObject.activeSelf || !gameObject.activeInHierarchy)
            {
                return;
            }
            // Refreshes the zoom coefficient before this call sets _runningShowAnimation, so the
            // title fade is capped by the current zoom.
            if (Controller != null)
            {
                OnCameraZoomed(Controller.CurrentCameraZoom);
            }
            Alpha = 0f;
            TitleAlpha = 0f;
            _runningShowAnimation = AnimateShow(); ;
            StartCoroutine(_runningShowAnimation);
        }

        private void SetCollidersActivity(bool newValue)
        {
            foreach (var col in Colliders)
            {
                col.enabled = newValue;
            }
        }

        private IEnumerator AnimateShow()
        {
            // Ends when Alpha reaches 1 or ItemShowDuration has elapsed. On the first frame
            // goingTime is 0, so alpha stays unchanged.
            for (float goingTime = 0f, duration = Controller.ItemShowDuration; Alpha < 1f && goingTime < duration; goingTime += Time.deltaTime)
            {
                // Each step closes part of the remaining gap, so the fade runs faster than linear.
                // With duration 1 and 0.1 s frames, alpha goes 0, 0.1, 0.28, then about 0.5.
                var alpha = Mathf.Min(1f, Alpha + (1f - Alpha) * goingTime / duration);
                Alpha = alpha;
                TitleAlpha = NeedChangeAlphaByScale ? Mathf.Min(alpha, _titleAlphaZoomCoef) : alpha;
                yield return null;
            }
            // Snaps to the final values whether the loop ended on alpha or on time.
            Alpha = 1f;
            TitleAlpha = NeedChangeAlphaByScale ? Mathf.Min(1f, _titleAlphaZoomCoef) : 1f;
            // Cleared before OnCameraZoomed, otherwise ChangeMenuAlpha would return early and the
            // title would not follow the current zoom.
            _runningShowAnimation = null;
            if (Controller != null)
            {
                OnCameraZoomed(Controller.CurrentCameraZoom);
            }
        }
    }
}
