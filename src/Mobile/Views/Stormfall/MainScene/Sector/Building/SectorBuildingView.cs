/*
 * Shows one sector slot as either an empty-slot image or a building image, positions it on the
 * sector, and routes click and press input to a single active collider. Bind subscribes to the
 * context's Slot, Building, State and Offset change events and refreshes the slot and building at
 * once. UpdateView unbinds, runs the base update, then binds again. UpdateBuilding picks which
 * image is visible, and UpdateClickHandlerState then picks the collider: the slot image, the
 * building image, or the details component's collider. Only that collider is wired to ChildOnClick
 * and OnPress. Pressing tints both images through HSV tweens, and a click is forwarded to
 * Context.Click.
 */
using System;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.Views.Base.Common;
using Assets.Core.Views.Base.Common.Buttons;
using Assets.Core.Views.Base.Common.Misc;
using Assets.Core.Views.Base.Sound;
using Assets.Mobile.Views.Base.Controls.MainScene.Sector.Building;
using UnityEngine;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Sector;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Sector.Buildings;

namespace Assets.Mobile.Views.Stormfall.MainScene.Sector.Building
{
    public class SectorBuildingView : SectorBuildingDetailsView
    {
        /// <summary>
        /// Which image is visible. Bind resets it to None, and UpdateBuilding sets it to SlotActive
        /// when there is no building or BuildingActive when there is one.
        /// </summary>
        private ActiveStates _currentState;
        /// <summary>
        /// Start and end HSV vectors that OnPress tweens on the slot image. BuildingFrom and
        /// BuildingTo below do the same for the building image.
        /// </summary>
        public Vector3 SlotFrom = new Vector3(1, 1, 1);
        public Vector3 SlotTo = new Vector3(1, 1.5f, 1.5f);
        public Vector3 BuildingFrom = new Vector3(1, 1, 1);
        public Vector3 BuildingTo = new Vector3(1, 1.5f, 1.5f);
        /// <summary>
        /// Curve and Duration are passed unchanged to both images' SetHsv calls in OnPress.
        /// </summary>
        public AnimationCurve AnimationCurve = new AnimationCurve(
             new Keyframe(0, 0),
             new Keyframe(1, 1));
        public float Duration = 0.1f;
        public SectorSlotImage Building;
        public SectorSlotImage Slot;
        public AudioClip DefaultSound;
        /// <summary>
        /// Fallback click sound, used when there is no context or SectorBuildingsHelper has no
        /// audio for the building type.
        /// </summary>
        public SoundAsset DefaultSoundAsset;

        /// <summary>
        /// Written at runtime only, by UpdateClickHandlerState. NonSerialized keeps Unity from
        /// saving or showing it.
        /// </summary>
        [NonSerialized]
        public ColliderTypeStates ColliderState;

        private enum ActiveStates
        {
            None,
            SlotActive,
            BuildingActive
        }

        public enum ColliderTypeStates
        {
            None,
            Details,
            Slot,
            Building,
        }

        /// <summary>
        /// Resolved through GetHandler rather than the _handlers dictionary, so for Details it asks
        /// DetailsComponent for its collider at the time of the call.
        /// </summary>
        private IDragHandler CurrentHandler
        {
            get
            {
                return GetHandler(ColliderState);
            }
        }

        /// <summary>
        /// Keyed by ColliderTypeStates cast to int. Slot and Building are stored in Awake, the
        /// Details entry stays null until OnDetailsAdded, and None has no entry.
        /// </summary>
        private System.Collections.Generic.Dictionary<int, IDragHandler> _handlers;

        #region Unity Methods

        protected override void Awake()
        {
            base.Awake();

            // Built after base.Awake, so it captures the Slot and Building references assigned at
            // that moment.
            _handlers = new System.Collections.Generic.Dictionary<int, IDragHandler>
            {
                { (int)ColliderTypeStates.Slot, Slot },
                { (int)ColliderTypeStates.Building, Building },
                { (int)ColliderTypeStates.Details, null },
            };
        }

        protected override void OnDestroy()
        {
            // Detaches from the context's events before base teardown, so later context changes do
            // not call into this destroyed view.
            Unbind();
            base.OnDestroy();
        }

        #endregion

        protected override void UpdateView()
        {
            // Unbind runs against the context as it stands before base.UpdateView, and Bind
            // against it afterwards. This keeps the handlers from being attached twice to the same
            // context.
            Unbind();
            base.UpdateView();
            Bind();
        }

        protected void Bind()
        {
            if (Context == null)
            {
                return;
            }

            // Reset before the refreshes. UpdateSlot leaves this unchanged, and UpdateBuilding
            // always sets it to SlotActive or BuildingActive.
            _currentState = ActiveStates.None;

            Context.Slot.OnChange += UpdateSlot;
            // Called right after subscribing so the view shows the current values without waiting
            // for a change. State and Offset below are not refreshed here, only on their next
            // change.
            UpdateSlot();

            Context.Building.OnChange += UpdateBuilding;
            UpdateBuilding();

            Context.State.OnChange += UpdateBuildingState;
            Context.Offset.OnChange += UpdateBuildingOfset;
        }

        protected void Unbind()
        {
            if (Context == null)
            {
                return;
            }

            Context.Slot.OnChange -= UpdateSlot;
            Context.Building.OnChange -= UpdateBuilding;
            Context.State.OnChange -= UpdateBuildingState;
            Context.Offset.OnChange -= UpdateBuildingOfset;
        }

        protected override void OnDetailsRemoving()
        {
            // The handler is disabled first, which unsubscribes ChildOnClick and OnPress, and only
            // then cleared, so no subscription is left on the removed collider.
            DisableClickHandler(_handlers[(int)ColliderTypeStates.Details]);
            _handlers[(int)ColliderTypeStates.Details] = null;
        }

        protected override void OnDetailsAdded()
        {
            // Nothing is stored when there is no details collider. Otherwise it is stored and the
            // collider choice is forced again, so it becomes live if Details is the chosen state.
            if (DetailsComponent == null || DetailsComponent.GetColliderClick() == null)
            {
                return;
            }
            _handlers[(int)ColliderTypeStates.Details] = DetailsComponent.GetColliderClick();
            UpdateClickHandlerState(true);
        }

        private void UpdateSlot()
        {
            var slotInfo = Context.Slot.Value;
            if (slotInfo == null)
            {
                return;
            }

            gameObject.name = slotInfo.Name;

            var sectorSize = ParentView.SectorSize;
            var offset = ParentView.SlotsOffset;

            var slotSize = slotInfo.SlotSize;
            var pos = slotInfo.PositionOnSector;

            // Converts the slot's sector position to a position relative to the sector centre,
            // plus the parent's slot offset. Example: sector 1000x800, position (300,200), offset
            // (0,0) gives local position (-200,-200,0).
            transform.localPosition = new Vector3(pos.X - sectorSize.x / 2f + offset.x,
                pos.Y - sectorSize.y / 2f + offset.y,
                0);

            if (Slot != null)
            {
                // SlotKind is used as an index into the sector slot icon list. A null list or an
                // index out of range leaves the slot sprite unchanged.
                var slotsNames = GlobalSpriteNamesList.GetIconsNames(GlobalSpriteNamesList.IconsListType.SectorSlots);
                if (slotsNames != null)
                {
                    var slotTypeIndex = (int) (slotInfo.SlotKind);
                    if (slotTypeIndex >= 0 && slotTypeIndex < slotsNames.Count)
                    {
                        Slot.Set(slotsNames[slotTypeIndex]);
                    }
                }

                var slotId = slotInfo.SlotId;
                var isSlotNeedsDepth = SectorBuildingsHelper.SlotNeedsDepth(slotId);
                if (isSlotNeedsDepth)
                {
                    // For slots the helper marks, the slot image sits one below the default
                    // building depth for the slot's position.
                    Slot.Depth = GetBuildingDefaultDepth(slotInfo) - 1;
                }
            }

            if (DetailsComponent != null)
            {
                // The details collider is sized to the slot even when a building is shown.
                DetailsComponent.SetColliderDimensions(new Vector3(slotSize.Width, slotSize.Height));
            }
        }

        private void UpdateBuilding()
        {
            var buildingInfo = Context.Building.Value;
            if (buildingInfo == null)
            {
                // With no building, the slot image is shown and the method returns before the
                // depth and offset updates.
                _currentState = ActiveStates.SlotActive;
                UpdateCurrentState();
                return;
            }
            
            // The animation path is null when the parent has animations disabled. Building.Set
            // still receives the sprite names, the initial state and the first-level sprite.
            Building.Set(buildingInfo.SpriteName, GetAnimationPrefabPath(), buildingInfo.InitState, buildingInfo.FirstLvlSpriteName);
            Building.Offset = buildingInfo.InitialOffset;
            _currentState = ActiveStates.BuildingActive;
            UpdateCurrentState();
            // Runs after the building image has been activated, so its depth reflects the current
            // slot.
            UpdateDepth();

            // The offset is looked up by building type and level. When there is none, the static
            // image offset and the details offset keep their previous values.
            var offset = SectorBuildingsHelper.GetOffset(buildingInfo.TypeId, buildingInfo.Level);
            if (offset == null)
            {
                return;
            }

            Building.SetStaticImageOffset(offset.StaticImageOffset);

            if (DetailsComponent != null)
            {
                DetailsComponent.UpdateOffset(offset.DetailsOffset);
            }
        }

        private void UpdateBuildingState()
        {
            Building.SetState(Context.State.Value);
        }

        private void UpdateBuildingOfset()
        {
            // Writes the building image's local position, replacing the InitialOffset that
            // UpdateBuilding set.
            Building.Offset = Context.Offset.Value;
        }

        /// <summary>
        /// Returns null when animation is disabled, an empty string when there is no building, and
        /// otherwise a folder built from the type id. For example, type 12 gives
        /// "Animation/Sector/b_12/".
        /// </summary>
        private string GetAnimationPrefabPath()
        {
            if (!ParentView.AnimationEnabled)
            {
                return null;
            }

            var buildingInfo = Context.Building.Value;
            if (buildingInfo == null)
            {
                return string.Empty;
            }

            return string.Format("Animation/Sector/b_{0}/", buildingInfo.TypeId);
        }

        private void UpdateCurrentState()
        {
            // At most one image is active. In the None state both are deactivated.
            if (Slot != null)
            {
                Slot.gameObject.SetActive(_currentState == ActiveStates.SlotActive);
            }

            if (Building != null)
            {
                Building.gameObject.SetActive(_currentState == ActiveStates.BuildingActive);
            }

            // Passes force so the handlers are rewired, and the click sound refetched, even when
            // the collider state does not change.
            UpdateClickHandlerState(true);
        }

        /// <summary>
        /// A custom depth for the slot id takes priority. Otherwise the depth comes from the slot
        /// position and sector size. With no slot the depth is left unchanged.
        /// </summary>
        private void UpdateDepth()
        {
            var slotInfo = Context.Slot.Value;
            if (slotInfo != null)
            {
                var slotId = slotInfo.SlotId;
                var slotCustomDepth = SectorBuildingsHelper.GetCustomDepth(slotId);
                if (slotCustomDepth != null)
                {
                    Building.Depth = slotCustomDepth.BuildingDepth;
                    return;
                }
            }
            if (slotInfo != null && ParentView != null)
            {
                Building.Depth = GetBuildingDefaultDepth(slotInfo);
            }
        }

        private int GetBuildingDefaultDepth(SectorSlotInfo slotInfo)
        {
            return GetBuildingDefaultDepth(slotInfo.PositionOnSector);
        }

        private int GetBuildingDefaultDepth(SectorSlotPos pos)
        {
            return SectorBuildingDepthManager.GetDepth(pos, ParentView.SectorSize);
        }

        /// <summary>
        /// Only buildings that the helper gives a full click area use an image collider: the
        /// building image when it is active, the slot image otherwise. Every other case, including
        /// having no building, uses the Details collider.
        /// </summary>
        private void UpdateClickHandlerState(bool force)
        {
            var buildingInfo = Context != null ? Context.Building.Value : null;
            var clickOnAll = buildingInfo != null && SectorBuildingsHelper.IsBuildingWithFullCkickArea(buildingInfo.TypeId);
            var newColliderState = (clickOnAll
                    ? (_currentState == ActiveStates.BuildingActive ? ColliderTypeStates.Building : ColliderTypeStates.Slot)
                    : ColliderTypeStates.Details);
            // Only non-forced calls can stop here, and the calls in this class pass true.
            if (!force && newColliderState == ColliderState)
            {
                return;
            }
            // Only image colliders get the parent's drag camera. The details collider is left as
            // it is.
            switch (newColliderState)
            {
                case ColliderTypeStates.Building:
                    Building.SetDragCamera(ParentView.DragCamera);
                    break;
                case ColliderTypeStates.Slot:
                    Slot.SetDragCamera(ParentView.DragCamera);
                    break;
            }
            // The order matters. CurrentHandler still reads the old ColliderState here, so the old
            // handler is disabled before the state changes and the new one is enabled.
            DisableClickHandler(CurrentHandler);
            ColliderState = newColliderState;
            EnableCurrentClickHandler();
        }

        /// <summary>
        /// Disables every non-null handler except the one for ColliderState, then turns on click
        /// for that one. Drag and long press are not enabled, so they stay off after
        /// DisableClickHandler.
        /// </summary>
        private void EnableCurrentClickHandler()
        {
            IDragHandler currentHandler = null;
            foreach (var handler in _handlers)
            {
                if (handler.Value == null)
                {
                    continue;
                }
                if (handler.Key == (int)ColliderState)
                {
                    currentHandler = handler.Value;
                    continue;
                }
                DisableClickHandler(handler.Value);
            }

            if (currentHandler == null)
            {
                return;
            }

            currentHandler.ClickEnabled = true;
            currentHandler.Clicked += ChildOnClick;
            currentHandler.Pressed += OnPress;
            currentHandler.ClickSound = GetCurrentSound();
        }

        private SoundAsset GetCurrentSound()
        {
            // -1 is passed to the audio lookup when the context has no building.
            var buildingTypeId = -1;
            if (Context == null)
            {
                return DefaultSoundAsset;
            }
            if (Context.Building.Value != null)
            {
                buildingTypeId = Context.Building.Value.TypeId;
            }

            var parsedSound = SectorBuildingsHelper.GetBuildingAudio(buildingTypeId);
            if (parsedSound != null)
            {
                return parsedSound;
            }
            return DefaultSoundAsset;
        }

        /// <summary>
        /// A null handler is ignored. Otherwise click, drag and long press are switched off and
        /// both of this view's event handlers are removed.
        /// </summary>
        private void DisableClickHandler(IDragHandler handler)
        {
            if (handler == null)
            {
                return;
            }

            handler.ClickEnabled = false;
            handler.DragEnabled = false;
            handler.LongPressEnabled = false;
            handler.Clicked -= ChildOnClick;
            handler.Pressed -= OnPress;
        }

        private void ChildOnClick()
        {
            if (Context != null)
            {
                Context.Click();
            }
        }

        /// <summary>
        /// Unity's bool conversion treats destroyed components as absent. Both images are tinted
        /// whichever one is visible.
        /// </summary>
        private void OnPress(bool pressed)
        {
            if (Building)
            {
                if (pressed)
                {
                    Building.SetHsv(BuildingFrom, BuildingTo, Duration, AnimationCurve);
                }
                else
                {
                    Building.ResetHsv();
                }
            }

            if (Slot)
            {
                if (pressed)
                {
                    Slot.SetHsv(SlotFrom, SlotTo, Duration, AnimationCurve);
                }
                else
                {
                    Slot.ResetHsv();
                }
            }
        }

        /// <summary>
        /// None falls to the default branch with Details, so both resolve to the details
        /// component's collider, or null when there is no details component.
        /// </summary>
        private IDragHandler GetHandler(ColliderTypeStates state)
        {
            switch (state)
            {
                case ColliderTypeStates.Slot:
                    return Slot;
                case ColliderTypeStates.Building:
                    return Building;
                default:
                    return DetailsComponent == null ? null : DetailsComponent.GetColliderClick();
            }
        }
    }
}
