/*
 * Keeps one sector slot's view state in step with the building on it, if there is one. A slot
 * comes in through Set, and then Subscribe looks up the building on that slot. For an empty slot
 * it listens for a building being added there; for an occupied slot it listens for that building's
 * removal or type change. Refresh compares the slot's current building with the remembered
 * _buildingId; on any mismatch it clears Building and resubscribes, otherwise it updates Slot,
 * Building, Offset and State and lets subclasses fill in extra details. Click opens the building's
 * form when a building is known, or the building shop for the empty slot.
 */
using System;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Forms.BuildingShop;
using Assets.Mobile.ViewModel.Base.Forms.Radar;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Controls.MainScene.Sector.Buildings
{
    public class SectorBuildingInfoContext : RefreshableContext, ISettableContext<SlotInfo>
    {
        /// <summary>
        /// GetBuildingState here only ever yields Normal, Broken or Upgrading.
        /// </summary>
        public enum BuildingState
        {
            None,
            Normal,
            Broken,
            Upgrading,
            Notifying
        }

        /// <summary>
        /// Snapshot handed to the view through the Building property; GetBuildingInfo builds a new
        /// one rather than editing it, except for AnimationEnabled, which Refresh overwrites on
        /// every pass.
        /// </summary>
        public class SectorBuildingInfo
        {
            public long                  BuildingId;
            public int                   TypeId;
            public int                   Level;
            public string                FirstLvlSpriteName;
            public string                SpriteName;
            public bool                  AnimationEnabled;
            public SectorSlotPos         InitialOffset;
            public BuildingState         InitState;
        }

        protected SlotInfo _slot;
        /// <summary>
        /// _buildingId and TypeId are set together in Subscribe and are null while the slot is
        /// empty; Refresh uses _buildingId to detect that the building on the slot changed.
        /// </summary>
        protected long?    _buildingId;

        protected long? TypeId;

        /// <summary>
        /// Passed to the building form on click; reset when the slot is found empty.
        /// </summary>
        protected UserRef<SceneObject> _building;

        public readonly Property<SectorBuildingInfo>  Building = new Property<SectorBuildingInfo>();
        public readonly Property<BuildingState>             State = new Property<BuildingState>();
        public readonly Property<SectorSlotPos>            Offset = new Property<SectorSlotPos>();
        public readonly Property<SectorSlotInfo>              Slot = new Property<SectorSlotInfo>();
        public readonly BoolProperty                    ShowSelection = new BoolProperty();
        public readonly BoolProperty                        JustBuilt = new BoolProperty();

        /// <summary>
        /// Stores the slot and asks the base to redo subscriptions, so the lookup in Subscribe runs
        /// against the new slot.
        /// </summary>
        public void Set(SlotInfo slot)
        {
            _slot = slot;
            MarkAsDirtyAndResubscribe();
        }

        public void Set(SlotInfo slot, bool justBuilt)
        {
            JustBuilt.Set(justBuilt);
            Set(slot);
        }

        /// <summary>
        /// Sealed, so subclasses extend only SubscribeSlot or SubscribeBuilding; nothing is
        /// subscribed until a slot has been given.
        /// </summary>
        protected sealed override void Subscribe(UserReadGuard user)
        {
            if (_slot == null)
                return;

            SceneObject so = user.Sector.GetBuildingOnSlot(_slot.Id);
            if (so == null)
            {
                _buildingId = null;
                TypeId      = null;
                _building.Reset();
                SubscribeSlot(user, _slot.Id);
            }
            else
            {
                _buildingId = so.Id;
                TypeId      = so.TypeId;
                _building   = new UserRef<SceneObject>(user, so);
                SubscribeBuilding(user, so);
            }
        }

        protected virtual void SubscribeSlot(UserReadGuard user, int slotId)
        {
            // The filter keeps only additions whose graphics info names this slot.
            Subscriber.Enable(user.Sector.OnBuildingsAdded, o => _slot.Id == o.GraphicsInfo.SlotId);
        }

        protected virtual void SubscribeBuilding(UserReadGuard user, SceneObject so)
        {
            // Filtered by id, so removals of other buildings in the sector are ignored.
            Subscriber.Enable(user.Sector.OnBuildingsRemoved, o => _buildingId == o.Id);
            Subscriber.Enable(so.ConstructionInfo.Constructable.OnTypeChanged);
        }

        /// <summary>
        /// Sealed; repeats the slot lookup from Subscribe so it can tell when the subscriptions no
        /// longer match.
        /// </summary>
        protected sealed override void Refresh(UserReadGuard user)
        {
            if (_slot == null)
                return;

            SceneObject so = user.Sector.GetBuildingOnSlot(_slot.Id);
            // Any of these means the subscriptions are stale: a building appeared or vanished, was
            // replaced (for example _buildingId 5 while the slot now holds 7), or its type differs
            // from the last published Building. Building is then cleared and everything is rebuilt
            // from Subscribe instead of being updated in place.
            if ((so == null && _buildingId != null)
             || (so != null && _buildingId == null)
             || (so != null && so.Id != _buildingId.Value)
             || (so != null && Building.Value != null && Building.Value.TypeId != so.TypeId))
            {
                Building.Set(null);
                MarkAsDirtyAndResubscribe();
            }
            else
            {
                // UpdateSlot runs first because GetBuildingChanged, reached through
                // UpdateBuilding, writes Slot.Value.Name and needs it non-null.
                UpdateSlot();
                if (_buildingId == null || (so == null))
                    ResetDetails();
                else
                {
                    UpdateBuilding(so);
                    UpdateDetails(user, so);
                    // Applied after UpdateBuilding so that a freshly built SectorBuildingInfo also
                    // gets the current animation setting.
                    if (Building.Value != null) Building.Value.AnimationEnabled = AppModel.Settings.AnimationEnabled == SettingState.Enabled;
                }
            }
        }

        protected void UpdateSlot()
        {
            // Rebuilt only when no slot info exists yet or the slot id differs; the size is read
            // from the static slot size table, indexed by the slot kind id.
            if(Slot.Value == null || Slot.Value.SlotId != _slot.Id)
                Slot.Set(new SectorSlotInfo
                {
                    SlotId = _slot.Id,
                    Name = "Slot#"+_slot.Id,
                    PositionOnSector = new SectorSlotPos(_slot),
                    SlotSize = StaticData.Current.SlotData.SlotSizes[((int) _slot.KindId)],
                    SlotKind = GetSlotKind(_slot)
                });
        }
        protected void UpdateBuilding(SceneObject so)
        {
            // A changed building publishes a whole new info object whose InitialOffset carries the
            // offset; otherwise only Offset is pushed. State is published in both cases.
            if (GetBuildingChanged(so))
                Building.Set(GetBuildingInfo(so));
            else
                Offset.Set(GetBuildingOffset(so));

            State.Set(GetBuildingState(so));
        }

        /// <summary>
        /// Hooks for subclasses: ResetDetails runs when the slot has no building, and UpdateDetails
        /// runs after each update of an existing one.
        /// </summary>
        protected virtual void ResetDetails()
        {
        }

        protected virtual void UpdateDetails(UserReadGuard user, SceneObject so)
        {
        }

        /// <summary>
        /// Returns null while no building is tracked. Builds sprite names for both the current
        /// level and level 1, plus offset, level and initial state; AnimationEnabled stays false
        /// here and is set later by Refresh.
        /// </summary>
        protected virtual SectorBuildingInfo GetBuildingInfo(SceneObject so)
        {
            if (_buildingId == null)
                return null;
            string name = GetBuildingSpriteName(so), 
                   nameFirstLvl = GetBuildingSpriteName(so, 1);
            return new SectorBuildingInfo
            {
                BuildingId           = so.Id,
                SpriteName           = name,
                FirstLvlSpriteName   = nameFirstLvl,
                InitialOffset        = GetBuildingOffset(so),
                TypeId               = so.TypeId,
                Level                = so.Level,
                InitState            = GetBuildingState(so)
            };
        }

        protected virtual BuildingState GetBuildingState(SceneObject so)
        {
           // Broken takes priority over a construction in progress; anything else is Normal.
           var state = BuildingState.Normal;
            if (so.BuildingInfo.Broken)
                state = BuildingState.Broken;
            else if (so.ConstructionInfo.IsInProgress)
                state = BuildingState.Upgrading;
            return state;
        }

        protected virtual SectorSlotPos GetBuildingOffset(SceneObject so)
        {
            // Offsets come from the type's graphics for the current level; a missing X or Y counts
            // as 0.
            GraphicsLevelInfo gli = so.Type.GraphicsInfo.GetLevelInfo(so.Level);
            return new SectorSlotPos(gli.OffsetX ?? 0, gli.OffsetY ?? 0);
        }

        /// <summary>
        /// True when nothing is tracked, when no info has been published yet, or when the published
        /// info belongs to another building id. On a change it also renames the slot info to
        /// include the building id, type and slot id.
        /// </summary>
        protected virtual bool GetBuildingChanged(SceneObject so)
        {
            if (_buildingId == null)
                return true;
            bool hasChanged = (Building.Value == null || _buildingId.Value != Building.Value.BuildingId);
            if (hasChanged)
                Slot.Value.Name = String.Format("Building#{0}[t_{1},s_{2}]", so.Id, so.TypeId, _slot.Id);
            return hasChanged;
        }

        protected virtual string GetBuildingSpriteName(SceneObject so)
        {
            return so.Type.GraphicsInfo.GetLevelInfo(so.Level).FrameName;
        }

        protected virtual string GetBuildingSpriteName(SceneObject so, int lvl)
        {
            return so.Type.GraphicsInfo.GetLevelInfo(lvl).FrameName;
        }

        /// <summary>
        /// Maps the model's slot kind onto the view's kinds; a null slot or an unlisted kind falls
        /// back to Default.
        /// </summary>
        private SectorSlotInfo.SlotKinds GetSlotKind(SlotInfo slot)
        {
            if (slot == null) return SectorSlotInfo.SlotKinds.Default;
            switch (slot.KindId)
            {
                case SlotKindId.Decor:
                    return SectorSlotInfo.SlotKinds.Decor;
                case SlotKindId.ResourceCredits:
                    return SectorSlotInfo.SlotKinds.Credits;
                case SlotKindId.ResourceTitanium:
                    return SectorSlotInfo.SlotKinds.Titanite;
                case SlotKindId.ResourceUranium:
                    return SectorSlotInfo.SlotKinds.Uranium;
                case SlotKindId.Robots:
                    return SectorSlotInfo.SlotKinds.Robots;
                case SlotKindId.Turrets:
                    return SectorSlotInfo.SlotKinds.Turrets;
                default:
                    return SectorSlotInfo.SlotKinds.Default;
            }
        }

        public void Click()
        {
            // Clears the selection before any form opens.
            if (ShowSelection.Value)
                ToggleSelection(false);

            // With a building known, its info form opens; otherwise the building shop opens for
            // this slot id.
            if (_buildingId != null)
                OpenBuildingInfo();
            else
                OpenSlotInfo();
        }

        protected virtual void OpenBuildingInfo()
        {
            AppViewModel.Forms.OpenBuilding(_building, _slot.Id);
        }
        protected virtual void OpenSlotInfo()
        {
            AppViewModel.Forms.Open(FormType.BuildingShopForm, new BuildingShopContext.State {SlotId = _slot.Id});
        }

        public void ToggleSelection(bool show)
        {
            ShowSelection.Set(show);
        }
    }
}
