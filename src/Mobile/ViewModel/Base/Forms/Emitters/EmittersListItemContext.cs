/*
 * Backs one row of the emitter list. A row is filled either from a LocationNote, which carries
 * only public data, or from a Location held through a UserRef, which also exposes resources,
 * antigen and troops. Each Set records the source, resets the init flag and marks the context
 * dirty so Refresh runs. Refresh fills the static fields (title, level, image, map position,
 * distance) only on the first pass after a Set, and recomputes the live tower figures on every
 * pass when a Location is held. The click and menu handlers open the troop-sending form, the
 * emitter info form, the map or the alliance help popup, using the id and position captured
 * earlier.
 */
using System;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Help.Data;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Locations;
using Assets.Core.Model.Gameplay.Locations.Notes;
using Assets.Core.Model.Gameplay.Locations.Towers;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Forms.TroopsSending;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;
using Assets.Mobile.ViewModel.Base.Managers;
using Assets.Mobile.ViewModel.Base.Popups.AllianceHelp;
using TroopsHelpers = Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;

namespace Assets.Mobile.ViewModel.Base.Forms.Emitters {
   /// <summary>
   /// Implements both settable interfaces so a list can feed it either notes or locations;
   /// whichever Set ran last decides the id used for alliance help.
   /// </summary>
   public class EmittersListItemContext : RefreshableContext, ISettableContext<LocationNote>, ISettableContext2<Location> {
      /// <summary>
      /// Id from the last note or location passed to Set; it stays null until a Set with a non-null
      /// argument, and while null OnAllianceHelp does nothing.
      /// </summary>
      private long? _locationId;

      public readonly StringProperty Name = new StringProperty();
      public readonly IntProperty Level = new IntProperty();
      public readonly IntProperty MaxLevel = new IntProperty();
      public readonly BoolProperty IsMaxLevel = new BoolProperty();
      public readonly StringProperty Title = new StringProperty();
      public readonly IntProperty ImageIndex = new IntProperty();

      public readonly StringProperty MapPos = new StringProperty();
      public readonly StringProperty Range = new StringProperty();
      public readonly DoubleProperty RangeValue = new DoubleProperty();

      public readonly IntProperty UpgradesCount = new IntProperty();
      public readonly IntProperty UpgradesTotal = new IntProperty();

      public readonly IntProperty AntigenCount = new IntProperty();
      public readonly IntProperty AntigenTotal = new IntProperty();

      public readonly BoolProperty ShowHiddenInfo = new BoolProperty();
      public readonly BoolProperty ShowMenu = new BoolProperty();
      public readonly BoolProperty IsMenuOpened = new BoolProperty();
      public readonly BoolProperty IsAllianceHelpEnabled = new BoolProperty();

      public readonly LongProperty UnitsCount = new LongProperty();


      public readonly TowerAvatarContext TowerAvatarContext = new TowerAvatarContext();

      /// <summary>
      /// True until the first Refresh after a Set; it gates the one-time fill of title, level,
      /// image and range, so later refreshes only update the live figures.
      /// </summary>
      private bool _isInit = true;
      /// <summary>
      /// Tower position captured on the first refresh and reused by GoToOnMap.
      /// </summary>
      private MapPos _mapPos;
      /// <summary>
      /// Holds the location when this row may show hidden info; IsNull here is what makes
      /// ShowHiddenInfo false.
      /// </summary>
      protected UserRef<Location> LocationRef;

      private LocationNote _note;

      public EmittersListItemContext() {
      }

      /// <summary>
      /// A null location is ignored and the previous state kept; otherwise the next Refresh
      /// rebuilds every field from the new location.
      /// </summary>
      public void Set(UserReadGuard user, Location loc) {
         if (loc == null) {
            return;
         }

         LocationRef = new UserRef<Location>(user, loc);
         _isInit = true;
         _locationId = loc.Id;
         MarkAsDirty();
      }

      public void Set(LocationNote note) {
         if (note == null) {
            return;
         }

         _note = note;
         _isInit = true;
         _locationId = note.Id;
         // Clears any location from an earlier Set, so the row falls back to the note's public
         // data and ShowHiddenInfo turns false on the next Refresh.
         LocationRef.Reset();

         MarkAsDirty();
      }

      protected override void Refresh(UserReadGuard user) {
         var localizer = Localizer.Instance;

         string levelText = localizer.Localize("forms-techInfo-level");

         // Hidden info is available exactly when a location reference is held.
         ShowHiddenInfo.Set(!LocationRef.IsNull);
         IsAllianceHelpEnabled.Set(user.Alliance.Help.IsEnabled);
         // The menu with attack, recon and help is offered only for rows without hidden info, and
         // only when the user has a map position.
         bool showMenu = !ShowHiddenInfo && user.MapPos != null;
         // Towers whose id is in BraredexTowerIds never show the menu, even when the other
         // conditions hold.
         if (_note != null && (StaticData.Current.BraredexTowerIds?.Contains(_note.Id) == true)) {
            showMenu = false;
         }

         ShowMenu.Set(showMenu);

         if (_isInit) {
            if (_note != null) {
               TowerAvatarContext.Set(_note);
            } else {
               TowerAvatarContext.Set(LocationRef.Get(user));
            }

            // Both branches build Title as the name followed by the localized level pattern in
            // parentheses, filled with the current and the maximum tower level; the note supplies
            // these when no location is held, the location otherwise.
            if (!ShowHiddenInfo) {
               Title.Set(string.Format("{0} ({1})", _note.Name, string.Format(levelText, _note.TowerInfo.Level, StaticData.Current.TowerData.MaximumTowerLevel)));
               Name.Set(_note.Name);
               Level.Set(_note.TowerInfo.Level);
               _mapPos = _note.MapPos;
            } else {
               Location loc = LocationRef.Get(user);
               Title.Set(string.Format("{0} ({1})", loc.GameData.Name, string.Format(levelText, loc.GameData.TowerData.Level, StaticData.Current.TowerData.MaximumTowerLevel)));
               Name.Set(loc.GameData.Name);
               Level.Set(loc.GameData.TowerData.Level);
               _mapPos = loc.GameData.MapPos;
            }

            // Image index is the level minus one, so level 1 maps to image 0.
            ImageIndex.Set(GetImageIndexByLevel(Level));
            MaxLevel.Set(StaticData.Current.TowerData.MaximumTowerLevel);
            IsMaxLevel.Set(Level.Value == MaxLevel.Value);

            string rangeName = localizer.Localize("forms-radar-rangeValue");

            MapPos.Set(LocationsHelper.GetMapPosString(_mapPos));
            // Distance from the user's map position to the tower, rounded to two decimals (3.14159
            // becomes 3.14), stored both as formatted text and as a number.
            double range = Math.Round(user.MapPos.GetDistance(_mapPos), 2);
            Range.Set(string.Format(rangeName, range));
            RangeValue.Set(range);

            _isInit = false;
         }

         // Live figures are recomputed on every refresh, not only the first, since resources,
         // antigen and units change while the row is visible.
         if (ShowHiddenInfo) {
            Location loc = LocationRef.Get(user);
            LocationTowerData towerData = loc.GameData.TowerData;
            StaticTowerData staticTowerData = StaticData.Current.TowerData;

            // UpgradePrice holds one entry per upgrade step, indexed by level minus one; a level
            // one past its last entry is the maximum, so with 4 prices level 5 is max.
            bool isMaxlevel = towerData.Level - 1 == staticTowerData.UpgradePrice.Length;
            // The price is scaled by 0.01 so the money ratio reads as a percentage: a price of
            // 2000 money gives 20 per percent, and 500 stored money gives a count of 25 out of
            // UpgradesTotal 100. At max level the count is set to a full 100.
            Resources upgradePrice = !isMaxlevel ? Resources.Scale(staticTowerData.UpgradePrice[towerData.Level - 1].Clone(), 0.01) : null;
            int upCount = !isMaxlevel ? (int)Math.Round(towerData.Resources.Money / upgradePrice.Money) : 100;

            AntigenCount.Set((int)towerData.Antigen);
            // The antigen limit is also indexed by level minus one.
            AntigenTotal.Set((int)staticTowerData.AntigenLimitByLevel[towerData.Level - 1]);
            UpgradesCount.Set(upCount);
            UpgradesTotal.Set(100);

            // Sums every troop count across all units in the location, skipping units whose
            // payload, troops or count map is null.
            long unitsCount = 0;
            if (loc.GameData != null && loc.GameData.WorldData != null && loc.GameData.WorldData.Units != null) {
               foreach (var unit in loc.GameData.WorldData.Units) {
                  if (unit.TroopsPayload != null && unit.TroopsPayload.Troops != null && unit.TroopsPayload.Troops.CountByType != null) {
                     foreach (var pair in unit.TroopsPayload.Troops.CountByType) {
                        unitsCount += pair.Value;
                     }
                  }
               }
            }

            UnitsCount.Set(unitsCount);
         }
      }

      public static int GetImageIndexByLevel(int level) {
         return level - 1;
      }

      /// <summary>
      /// Opens the troop-sending form aimed at this row's note with the given order. The on-map
      /// check runs inside a read guard that is disposed before the form opens. The target id is
      /// the negated note id, the same sign the units tab uses for its location id.
      /// </summary>
      private void Send(TroopsOrderId orderId) {
         using (var user = AppModel.ReadUserOrUseCurrent()) {
            if (!TroopsSendingHelper.IfUserOnMap(user)) {
               return;
            }
         }

         AppViewModel.Forms.Open(
            FormType.TroopsSendingForm,
            new TroopsSendingContext.State {
               FilterSettings = new TroopsFilterHelper.FilterSettings
               {
                  TargetId = -_note.Id,
                  MapObjTypeId = MapObjectTypeId.UserOrLocation,
                  OwnerId = AppModel.UserId,
               },
               Filter = new TroopsFilterHelper.Filter
               {
                  CategoryFilter = TroopsHelpers.TroopsFilterCategories.ThisUserAll,
                  KindIdfilter = Core.Model.Gameplay.Common.SceneObjectTypes.Info.TroopsKindId.All,
               },
               OrderId = orderId,
               SelectedSectorTroopsPayload = null,
               SelectedBunkerTroops = null
            }
         );
      }

      /// <summary>
      /// Only rows holding a location open the info form, which receives the same reference.
      /// </summary>
      public virtual void OnClick() {
         if (ShowHiddenInfo) {
            AppViewModel.Forms.Open(FormType.EmitterInfoForm,
               new EmitterInfoContext.State {
                  LocationRef = LocationRef
               });
         }
      }

      /// <summary>
      /// Asks for confirmation; only a Yes answer moves the map to the position captured on the
      /// first refresh and then closes the current form.
      /// </summary>
      public void GoToOnMap() {
         AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("controls-emitterListItem-goToMapAlert"), DialogResult.Yes | DialogResult.No, true, result => {
            if (result != DialogResult.Yes) {
               return;
            }

            AppViewModel<MainSceneManager>.Impl.OpenMap(_mapPos, 0);
            AppViewModel.Forms.Close();
         });
      }

      public void OnShowMenu() {
         IsMenuOpened.Set(!IsMenuOpened);
      }

      /// <summary>
      /// Attack sends an occupation order and recon an intelligence order, both through Send.
      /// </summary>
      public void OnAttack() {
         Send(TroopsOrderId.Occupation);
      }

      public void OnRecon() {
         Send(TroopsOrderId.Intelligence);
      }

      /// <summary>
      /// Requests alliance help for attacking this sector, using the id of whichever note or
      /// location was set last.
      /// </summary>
      public void OnAllianceHelp() {
         if (_locationId == null) {
            return;
         }

         AppViewModel.Popups.Open(
            PopupType.AttackAllianceHelpPopup,
            new AllianceHelpPopupBaseContext.State(AllianceHelpRequestTypeId.AttackSector, _locationId.Value));
      }

   }
}
