/*
 * Shows one external building slot on the global map. It is bound either to the current user's own
 * ExternalSlot or to another player's ExternalSlotNote. The two Set overloads exclude each other:
 * each clears the other source and forces a resubscribe. For an own slot, OnRefresh reads the live
 * building to fill level, upgrade and collect flags, and enables normalization ticks while
 * construction runs so RefreshOnNormalized can update progress and free-boost state. For a note,
 * only the note's data is shown. OpenMenu, OnRepair and OnCollectResources send clicks to a form,
 * popup or command depending on ownership.
 */
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.ExternalSlots;
using Assets.Core.Model.Gameplay.ExternalSlots.Commands;
using Assets.Core.Model.Gameplay.ExternalSlots.ExternalBuildings;
using Assets.Core.Model.Gameplay.Misc;
using Assets.Core.Model.Gameplay.Shop;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Gameplay.Users.Notes;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.States;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Military.Forms.ExternalBuildings;

namespace Assets.Mobile.ViewModel.Base.Controls.MainScene.Map
{
    public class GlobalMapExternalBuildingContext : GlobalMapItemContext<ExternalSlotNote>, ISettableContext<ExternalSlot>
    {
        #region Fields

        /// <summary>
        /// Set only through Set(ExternalSlot) and cleared when a note is bound, so a non-null value
        /// means this context shows a slot rather than a note.
        /// </summary>
        private ExternalSlot _slot;

        #endregion


        #region Properties

        public readonly BoolProperty IsCurrentUser = new BoolProperty();
        public readonly BoolProperty IsBroken = new BoolProperty();
        public readonly BoolProperty UpgradeAvailable = new BoolProperty();
        public readonly BoolProperty CollectAvailable = new BoolProperty();
        public readonly BoolProperty ProgressAvailable = new BoolProperty();
        public readonly IntProperty Level = new IntProperty();
        public readonly IntProperty TypeId = new IntProperty();
        public readonly FloatProperty ProgressValue = new FloatProperty();
        public readonly BoolProperty FreeBoost = new BoolProperty();
        public readonly MapPosProperty OwnerPosition = new MapPosProperty();
        /// <summary>
        /// Reset to false at the start of each collect attempt and set to true only when the
        /// collect is refused.
        /// </summary>
        public readonly BoolProperty ClickerAnimationTrigger = new BoolProperty();

        /// <summary>
        /// A bound note takes precedence over the slot; with neither bound the result is null.
        /// </summary>
        public override MapId MapId
        {
            get { return Note != null ? Note.GetMapId() : _slot?.GetMapId(); }
        }

        private bool IsMe
        {
            // Note-bound contexts are never "me", because this needs a non-null _slot whose map
            // entity is the logged-in user.
            get { return _slot != null && _slot.GetMapId().EntityId == AppModel.UserId; }
        }

        #endregion

        #region ISettableContext<ExternalSlot> Members

        /// <summary>
        /// Binding another slot object with the same map id is ignored, so rebinding the same
        /// position does not rebuild subscriptions.
        /// </summary>
        public void Set(ExternalSlot value)
        {
            if (_slot != null && (_slot == value || _slot.GetMapId() == value.GetMapId()))
            {
                return;
            }

            NoteChanged = true;

            _slot = value;
            // Clearing the note makes MapId and IsMe derive from the slot from here on.
            Note = null;

            MarkAsDirtyAndResubscribe();
        }

        #endregion

        #region ISettableContext<ExternalSlotNote> Members

        /// <summary>
        /// Clears _slot, so after this call IsMe is false and every ownership branch takes the
        /// other-player path.
        /// </summary>
        public override void Set(ExternalSlotNote value)
        {
            if (Note == value || CheckEquals(value))
            {
                return;
            }

            NoteChanged = true;

            Note = value;
            _slot = null;

            MarkAsDirtyAndResubscribe();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Called on each normalization tick. For an own building it updates progress only while
        /// construction runs; for anything else it turns the tick off.
        /// </summary>
        protected override void RefreshOnNormalized(UserReadGuard user)
        {
            if (IsMe)
            {
                var building = user.ExternalBuildings.GetBuildingBySlotId(_slot.Id);
                if (building != null && building.ConstructionInfo.IsInProgress)
                {
                    RefreshBuildingProgress(user);
                }
            }
            else
            {
                Subscriber.DisableOnNormalized();
            }
        }

        /// <summary>
        /// Note changes are always watched. Live building changes are watched only while the app is
        /// active and the slot is the user's own.
        /// </summary>
        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable<long>(AppModel.UserNotes.NoteChanged);
            if (!AppModel.IsActive || !IsMe)
            {
                return;
            }

            Subscriber.Enable(user.ExternalBuildings.OnChanged);

            var building = user.ExternalBuildings.GetBuildingBySlotId(_slot.Id);
            // Ticks are enabled here only if construction is already running; OnRefresh enables
            // them later if construction starts after subscribing.
            if (building != null && building.ConstructionInfo.IsInProgress)
            {
                Subscriber.EnableOnNormalized(user);
            }
        }

        protected override void OnRefresh(UserReadGuard user)
        {
            if (IsMe)
            {
                var building = user.ExternalBuildings.GetBuildingBySlotId(_slot.Id);
                // If the slot has no building yet, every property keeps its previous value.
                if (building == null)
                {
                    return;
                }

                IsCurrentUser.Set(true);
                IsBroken.Set(building.IsBroken);
                Level.Set(building.ConstructionInfo.Level);
                TypeId.Set((int)building.TypeId);
                OwnerPosition.Set(user.MapPos);
                Position.Set(_slot.Pos);

                // LevelInfos is indexed by the current level, so index Level holds the next
                // level's data. With 3 entries, Level 2 reads LevelInfos[2] and Level 3 means no
                // upgrade.
                if (Level.Value >= building.Type.LevelInfos.Count)
                {
                    UpgradeAvailable.Set(false);
                }
                else
                {
                    var nextLevelInfo = building.Type.LevelInfos[Level.Value];
                    // Upgrade needs enough screws, met building requirements and no missing
                    // resources (null from GetMissingResources), and the building must not be in
                    // the CanBeBought status.
                    UpgradeAvailable.Set(user.ExternalBuildings.GetScrews() >= nextLevelInfo.Price.Screws &&
                                        user.ExternalBuildings.CheckBuidlingRequirementsMet(building) &&
                                        MiniBankHelper.GetMissingResources(user, nextLevelInfo.Price.Resources) == null &&
                                        !(building.Buyable.Status == BuyableStatus.CanBeBought));
                }

                var isInProgress = building.ConstructionInfo.IsInProgress;
                ProgressAvailable.Set(isInProgress);
                if (isInProgress)
                {
                    // Restarts ticks when construction began after Subscribe ran.
                    Subscriber.EnableOnNormalized(user);
                }

                CollectAvailable.Set(HasBonus(building));
            }
            else if (Note != null && Note.BuildingInfo != null)
            {
                IsCurrentUser.Set(false);
                IsBroken.Set(Note.BuildingInfo.IsBroken);
                Level.Set(Note.BuildingInfo.Level);
                TypeId.Set((int)Note.BuildingInfo.BuildingTypeId);
                ProgressValue.Set(0);
                var note = AppModel.UserNotes[Note.UserId];
                OwnerPosition.Set(note?.MapPos);
                Position.Set(Note.MapPos);
            }
        }

        /// <summary>
        /// Progress is a percentage scaled to 0–1 (45 becomes 0.45). The free-boost flag is
        /// evaluated only when a finish time exists.
        /// </summary>
        private void RefreshBuildingProgress(UserReadGuard user)
        {
            var building = user.ExternalBuildings.GetBuildingBySlotId(_slot.Id);
            var progress = building.ConstructionInfo.Progress;
            if (progress.HasValue)
            {
                ProgressValue.Set(progress.Value / 100f);

                if (building.ConstructionInfo.ConstructionFinishTime != null)
                {
                    var price = user.Shop.GetInstantObjectPrice(BoostTypeId.InstantExternalBuilding, building.Id);

                    if (price == null)
                    {
                        // A missing instant price stops the refresh with an exception rather than
                        // guessing the boost state.
                        throw new System.ArgumentNullException(string.Format("GetInstantObjectPrice returned null for external building id: {0}.", building.Id));
                    }

                    // A boost is free only when the building is not broken and finishing instantly
                    // costs no gold.
                    FreeBoost.Set(!building.IsBroken && price.GoldMoney <= 0);
                }
            }
        }

        /// <summary>
        /// Only screws factories and user prize factories can have something to collect; every
        /// other type, and any non-own slot, returns false.
        /// </summary>
        private bool HasBonus(ExternalBuilding building)
        {
            if (IsMe)
            {
                if (building.IsScrewsFactory)
                {
                    return !building.ScrewsFactory.IsBonusEmpty();
                }

                if (building.IsUserPrizeFactory)
                {
                    return !building.UserPrizeFactory.IsBonusEmpty();
                }
            }

            return false;
        }

        /// <summary>
        /// Runs after a successful collect. It only clears the flag, so a factory that still holds
        /// a bonus keeps it shown.
        /// </summary>
        private void HideCollectClicker(ExternalBuilding building)
        {
            if (!HasBonus(building))
            {
                CollectAvailable.Set(false);
            }
        }

        /// <summary>
        /// Own slots open the building form by slot id. For others, the owner's note is checked
        /// first so a building removed since the map loaded shows an alert instead of the menu.
        /// </summary>
        public override void OpenMenu()
        {
            if (IsMe)
            {
                AppViewModel.Forms.Open(FormType.ExternalBuildingForm, new MilitaryExternalBuildingFormContext.State()
                {
                    SlotId = _slot.Id
                });
            }
            else
            {
                var userNote = AppModel.UserNotes[Note.UserId];
                var note = userNote.ExternalSlots?.FirstOrDefault(n => n.SlotId == Note.SlotId);
                if (note == null)
                {
                    AppViewModel.Alerts.Open(PopupType.AlertPopup, new AlertPopupContextState
                    {
                        Message = Localizer.Instance.Localize("popups-globalMapAlert-removedExternalBuilding"),
                        Buttons = Core.ViewModel.Common.Misc.DialogResult.Ok,
                        IsCancellable = true
                    });
                }
                else
                {
                    AppViewModel.Popups.Open(PopupType.GlobalMapExternalBuildingMenuPopup, Note);
                }
            }
        }

        /// <summary>
        /// The building is read inside the read guard, and the command is executed only after the
        /// guard is released.
        /// </summary>
        public void OnRepair()
        {
            if (IsMe)
            {
                ExternalBuilding building;
                using (var user = AppModel.ReadUser())
                {
                    building = user.ExternalBuildings.GetBuildingBySlotId(_slot.Id);
                }

                new ReviveExternalBuildingCmd(building.Id).Execute();
            }
        }

        /// <summary>
        /// Collection is refused when the produced screws would overflow the ship's capacity, which
        /// is set by the command center level.
        /// </summary>
        public void OnCollectResources()
        {
            if (IsMe)
            {
                ClickerAnimationTrigger.Set(false);
                ExternalBuilding building;
                SceneObject commandCenter;
                double curScrewsOnShip;
                using (var user = AppModel.ReadUser())
                {
                    building = user.ExternalBuildings.GetBuildingBySlotId(_slot.Id);
                    commandCenter = user.Sector.GetBuildingByType(SceneObjectTypeId.CommandCenter, 0);
                    curScrewsOnShip = user.ExternalBuildings.GetScrews();
                }
                // The settings array is indexed from zero, so command center level 3 reads entry
                // 2.
                var maxScrews = AppModel.Settings.Features.ExternalSlots.BuildingsSettings.MaxScrewsByCommandCenterLevel[commandCenter.Level - 1];
                // Example: max 1000 and 800 on the ship leave room for 200; producing 250 refuses
                // the collect and plays the clicker animation. Factories without screws skip this
                // check.
                if (building == null || building.ScrewsFactory != null && building.ScrewsFactory.ProducedScrews > maxScrews - curScrewsOnShip)
                {
                    ClickerAnimationTrigger.Set(true);
                    return;
                }

                // On success, the collect marker is hidden only if nothing is left to collect.
                new CollectPrizesCmd(building.Id).IfOk(() =>
                {
                    HideCollectClicker(building);
                }).Execute();
            }
        }
        #endregion

        /// <summary>
        /// Supplies the shared user-notes store as the source of ExternalSlotNote entries.
        /// </summary>
        protected Core.Model.Gameplay.Misc.IMapObjectRepository<ExternalSlotNote> GetRepository(UserReadGuard user)
        {
            return AppModel.UserNotes;
        }
    }
}
