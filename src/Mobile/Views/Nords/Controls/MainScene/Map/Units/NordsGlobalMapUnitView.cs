/*
 * Shows a moving map unit either as an animated model or, when none is loaded, as a tinted stub
 * widget, and turns both to face along the unit's path. SelectAnimation picks a unit id, and
 * LoadAnimation either takes a ready object from the InstantiatedPrefabsPool or starts
 * ModuleLoader and shows the stub in the meantime. When the loader finishes, its ModuleLoaded
 * event calls OnChange, which adopts the loaded instance, finds its Animator, turns it and starts
 * the run animation. For some target types the target id is negated; the view then waits for a
 * matching UpdatedLocation from the units controller and follows that target view's
 * PositionUpdated. Attack and defence pin holders are switched on each dynamic state change and
 * turned toward the camera then and on every zoom.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Model.Common;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Views.Base;
using Assets.Core.Views.Base.Common;
using Assets.Core.Views.Base.Common.Cameras;
using Assets.Core.Views.Base.Common.Managing;
using Assets.Core.Views.Base.Common.Misc;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;
using Assets.Mobile.Views.Base.Controls.MainScene.Map;
using Assets.Mobile.Views.NGUI.Controls.MainScene.Map;
using Assets.Mobile.Views.NGUI.Controls.MainScene.Map.Raids;
using Assets.Mobile.Views.NGUI.Controls.MainScene.Map.Units;
using UnityEngine;

namespace Assets.Mobile.Views.Nords.Controls.MainScene.Map.Units
{
    public class NordsGlobalMapUnitView : GlobalMapUnitView
    {
        /// <summary>
        /// Exactly one of the two holders is active, chosen by IsAttack, and the direct children of
        /// both are turned to face the camera.
        /// </summary>
        public GameObject AttackPinsHolder;
        public GameObject DefPinsHolder;

        [SerializeField]
        public Vector3 AnimationModelScale = new Vector3(50, 50, 50);

        /// <summary>
        /// These are string.Format patterns that get the unit id as their only argument in
        /// SelectAnimation.
        /// </summary>
        public string AnimationNameFormat;
        public string ResourcesPathAnimUnits;
        public string ResourcesPathAnimOther;
        public ModuleLoader ModuleLoader;
        public UIWidget Stub;
        /// <summary>
        /// Indexed by GetColorIndex; an index of -1 or one past the end gives the fallback HSV (0,
        /// 1, 1).
        /// </summary>
        public Vector3[] StubHsvList;

        private InstantiatedPrefabsPool _pool;
        /// <summary>
        /// Holds either a pooled item whose Object is live, or a placeholder that holds only the
        /// Key while ModuleLoader is still loading; LoadAnimation compares the Key so the same
        /// animation is not requested twice.
        /// </summary>
        private InstantiatedPrefabsPool.CachedItem _currentItem;
        private NordsGlobalMapUnitsController _unitsController;
        /// <summary>
        /// Refreshed on every dynamic state change and compared against ids raised by
        /// UpdatedLocation.
        /// </summary>
        private long? _convertedTargetId;
        /// <summary>
        /// The target view whose PositionUpdated this view listens to; it is swapped in
        /// OnUpdateMapLocation and released in Unbind.
        /// </summary>
        private GlobalMapItemBaseView _targetView;
        private Animator _currentAnimator;

        /// <summary>
        /// Unit id used for the model when the static state carries no troops.
        /// </summary>
        public int StrangerActionOnMeUnitId = 16;

        /// <summary>
        /// True only for a robbery moving forward, so a robbery on its way back shows the defence
        /// pins.
        /// </summary>
        protected bool IsAttack
        {
            get { return Context.CurrentStaticState.Value.UnitType == BaseGlobalMapUnitContext.UnitType.Robbery && Context.CurrentDynamicState.Value.IsForwardDirection; }
        }

        /// <summary>
        /// Write-only; it does nothing when there is no stub or when the change is under 0.001.
        /// </summary>
        private float StubAlpha
        {
            set
            {
                if (!Stub || Mathf.Abs(Stub.alpha - value) < 0.001f)
                    return;
                Stub.alpha = value;
            }
        }

        /// <summary>
        /// _unitsController stays null if the controller is of another type, and Bind then skips
        /// its subscription; the pool is looked up among the parents only once.
        /// </summary>
        protected override void OnIntializing()
        {
            base.OnIntializing();
            _unitsController = Controller as NordsGlobalMapUnitsController;
            
            if (_pool == null)
            {
                _pool = gameObject.GetComponentInParent<InstantiatedPrefabsPool>();
            }
        }

        protected override void Bind()
        {
            base.Bind();
            if (_unitsController)
            {
                _unitsController.UpdatedLocation += OnUpdateMapLocation;
            }
            if (!ModuleLoader) return;
            ModuleLoader.ModuleLoaded += OnChange;
        }

        /// <summary>
        /// Also drops the target-view subscription that OnUpdateMapLocation adds, which Bind never
        /// created.
        /// </summary>
        protected override void Unbind()
        {
            base.Unbind();
            if (_unitsController)
            {
                _unitsController.UpdatedLocation -= OnUpdateMapLocation;
            }
            if (_targetView)
            {
                _targetView.PositionUpdated -= OnChange;
            }

            if (ModuleLoader)
            {
                ModuleLoader.ModuleLoaded -= OnChange;
            }
        }

        /// <summary>
        /// OnChange follows the base update so the model or stub is turned for the new position.
        /// </summary>
        protected override void UpdatePosition(MapPosStruct pos, int cellSize)
        {
            base.UpdatePosition(pos, cellSize);
            OnChange();
        }

        /// <summary>
        /// Runs on every position update, on target movement and when ModuleLoaded fires. If a
        /// placeholder is waiting and the loader has an instance, that instance becomes the item's
        /// Object, is reset to local origin, and is turned and played.
        /// </summary>
        protected void OnChange()
        {
            base.OnChange();
            
            if (_currentItem != null && ModuleLoader.Instance)
            {
                _currentItem.Object = ModuleLoader.Instance;
                _currentItem.Object.transform.localPosition = Vector3.zero;
                _currentAnimator = _currentItem.Object.GetComponentInChildren<Animator>();
                SetupAndPlayAnim();
            }

            // Hides the stub only when a model is loaded and the unit is not a caravan.
            if (_currentItem != null && _currentItem.Object &&
                Context.CurrentStaticState.Value.UnitType != BaseGlobalMapUnitContext.UnitType.Caravan)
            {
                StubAlpha = 0f;
            }
        }

        protected override void OnDynamicStateChange()
        {
            base.OnDynamicStateChange();
            // Computed before UpdateAttackState and colouring so that later UpdatedLocation events
            // are matched against the current target.
            _convertedTargetId = GetConvertedTargetId();

            UpdateAttackState();
            var colorIndex = GetColorIndex(Context.CurrentDynamicState.Value.IsForwardDirection);
            Stub.Hsv = colorIndex != -1 && StubHsvList.Length > colorIndex ? StubHsvList[colorIndex] : new Vector3(0, 1, 1);
        }

        private void UpdateAttackState()
        {
            var isAttack = IsAttack;
            AttackPinsHolder.SetActive(isAttack);
            DefPinsHolder.SetActive(!isAttack);
            UpdateAngle(AttackPinsHolder);
            UpdateAngle(DefPinsHolder);
        }

        /// <summary>
        /// Each direct child looks along the camera's back vector with the camera's up, so the pins
        /// face the viewer whatever the holder's own rotation is.
        /// </summary>
        private void UpdateAngle(GameObject holder)
        {
            if (!holder)
            {
                return;
            }
            var cameraZoom = Controller.CurrentCameraZoom;
            foreach (Transform tr in holder.transform)
            {
                var zoomTr = cameraZoom.GetTransform();
                tr.LookAt(tr.position + zoomTr.rotation * Vector3.back, zoomTr.rotation * Vector3.up);
            }
        }

        public override void OnCameraZoomed(ICameraZoom zoom)
        {
            base.OnCameraZoomed(zoom);
            UpdateAngle(AttackPinsHolder);
            UpdateAngle(DefPinsHolder);
        }

        /// <summary>
        /// Events for other ids are ignored. For example, a tower target with TargetId 12 matches
        /// only id -12; on a match the PositionUpdated subscription moves from the old target view
        /// to the new one.
        /// </summary>
        private void OnUpdateMapLocation(GlobalMapItemBaseView view, long id)
        {
            if (!(_convertedTargetId.HasValue && _convertedTargetId.Value == id)) return;
            OnChange();
            if (_targetView)
            {
                _targetView.PositionUpdated -= OnChange;
            }
            _targetView = view;
            if (_targetView)
            {
                _targetView.PositionUpdated += OnChange;
            }
        }

        /// <summary>
        /// The offset comes from the units controller for the converted id; a null offset, meaning
        /// no view was found, becomes zero.
        /// </summary>
        protected override Vector2 GetToOffset(MapPosStruct pos)
        {
            var state = Context.CurrentStaticState.Value;
            var convertedTargetId = GetConvertedTargetId();
            var offset = _unitsController.GetLocationOffset(pos, state.TargetType, convertedTargetId);
            return offset == null ? Vector2.zero : offset.Value;
        }

        /// <summary>
        /// For example, a Tower target with TargetId 12 gives -12, and an OtherUser target with
        /// TargetId 12 stays 12.
        /// </summary>
        private long GetConvertedTargetId()
        {
            var state = Context.CurrentStaticState.Value;
            switch (state.TargetType)
            {
                case BaseGlobalMapUnitContext.MapTargetType.Location:
                case BaseGlobalMapUnitContext.MapTargetType.Tower:
                case BaseGlobalMapUnitContext.MapTargetType.AllianceCity:
                    return -Context.TargetId;
                default: return Context.TargetId;
            }
        }

        private void SetupAndPlayAnim()
        {
            TurnAnimModel();
            PlayAnimationRun();
        }

        /// <summary>
        /// The angle is taken between the offset-adjusted start and end positions, negated, and
        /// turned by 180 when moving backward. For example, an angle of 30 going backward becomes
        /// 210. The stub gets a 90 tilt on X, the model none; with neither present it returns.
        /// </summary>
        protected void TurnAnimModel()
        {
            bool noAnim = _currentItem == null || _currentItem.Object == null;
            if (noAnim && !Stub) return;
            
            BaseGlobalMapUnitContext.UnitStaticState state = Context.CurrentStaticState.Value;
            MapPosStruct fromMapPos = state.FromMapPos;
            MapPosStruct toMapPos = state.ToMapPos;
            Vector2 fromOffset = GetFromOffset(fromMapPos);
            Vector2 toOffset = GetToOffset(toMapPos);
            var fromPos = GetModifiedPosition(fromMapPos, fromOffset);
            var toPos = GetModifiedPosition(toMapPos, toOffset);
            var angle = -GetLineAngle(fromPos, toPos);
            bool forwardDirection = Context.CurrentDynamicState.Value.IsForwardDirection;
            if (noAnim)
            {
                Stub.transform.localEulerAngles = new Vector3(90, (float) angle + (!forwardDirection ? 180 : 0), 0);
            }
            else
            {
                _currentItem.Object.transform.localEulerAngles = new Vector3(0, (float)angle +(!forwardDirection ? 180 : 0), 0);
                _currentItem.Object.transform.localScale = AnimationModelScale;
            }
        }

        /// <summary>
        /// Sets the Animator's integer parameter "State" to 1; with no animator it does nothing.
        /// </summary>
        protected void PlayAnimationRun()
        {
            if (_currentAnimator == null) return;
            _currentAnimator.SetInteger("State", 1);
        }

        /// <summary>
        /// Skips when there is no loader or name, or when the current item already has this key.
        /// The key is always resourcesPath plus animName, even when a bundle object is requested by
        /// animName alone.
        /// </summary>
        protected void LoadAnimation(string animName, string resourcesPath)
        {
            if (!ModuleLoader || string.IsNullOrEmpty(animName) || (_currentItem != null && _currentItem.Key == (resourcesPath + animName)))
                return;
            ModuleLoader.StopLoadOnDemand();
            bool partOfAssetbundle = AppView.Bundles.CanGetBundleForGameObject(animName);
            string bundleObjectName = partOfAssetbundle ? animName : resourcesPath + animName;
            _currentItem = _pool.GetFreeObject(bundleObjectName, _currentItem);
            // Pool hit: the stub is hidden, and the object is parented here, centred, activated
            // and played at once.
            if (_currentItem != null && _currentItem.Object)
            {
                StubAlpha = 0f;
                var go = _currentItem.Object;
                go.transform.parent = transform;
                go.transform.localPosition = Vector3.zero;
                go.SetActive(true);
                _currentAnimator = go.GetComponentInChildren<Animator>();
                SetupAndPlayAnim();
            }
            else
            {
                // Pool miss: the stub stays visible and a key-only placeholder is stored; OnChange
                // fills it when ModuleLoaded fires.
                StubAlpha = 1f;
                ModuleLoader.LoadSource = partOfAssetbundle ? ModuleLoader.LoadSources.RemoteBundle : ModuleLoader.LoadSources.LocalResource;
                _currentItem = new InstantiatedPrefabsPool.CachedItem()
                {
                    Key = resourcesPath + animName
                };
                ModuleLoader.BundleObjectName = bundleObjectName;
                ModuleLoader.LoadOnDemand();
            }
        }

        /// <summary>
        /// Caravans always show the stub and destroy any loaded instance. Other units fold their
        /// troop types with SelectMaxPowerTroop, map the result to a base unit id, and load that
        /// id's animation.
        /// </summary>
        protected override void SelectAnimation(float angle, bool forwardDirection)
        {
            var state = Context.CurrentStaticState.Value;
            if (state.UnitType == BaseGlobalMapUnitContext.UnitType.Caravan)
            {
                StubAlpha = 1f;
                if (ModuleLoader && ModuleLoader.Instance)
                {
                    Destroy(ModuleLoader.Instance);
                }
            }
            else
            {
                int id;
                if (Context.CurrentStaticState.Value.Troops == null)
                {
                    id = StrangerActionOnMeUnitId;
                }
                else
                {
                    KeyValuePair<int, long>? troop = null;
                    foreach (var ttype in Context.CurrentStaticState.Value.Troops.CountByType)
                    {
                        troop = troop == null
                            ? ttype
                            : SelectMaxPowerTroop(ttype, troop.Value, state.TroopsOrderId);
                    }
                    // An empty CountByType returns here, leaving the current model as it is and
                    // skipping SetupAndPlayAnim.
                    if (troop == null) return;
                    id = MutantsToBaseUnitsIds.GetBaseUnitId(troop.Value.Key);    
                }
                
                LoadAnimation(string.Format(AnimationNameFormat, id), string.Format(ResourcesPathAnimUnits, id));
            }

            // Also runs for caravans, so the stub is still turned to face along the path.
            SetupAndPlayAnim();
        }
    }
}
