/*
 * Drives the units tab of an emitter's info view. Set stores a location reference; Refresh, rerun
 * on alliance, unit-state and location changes, decides whether allied troops can be returned,
 * which message to show and whether the user may open return-rights settings. The location id is
 * kept negated, the form passed to LocationsHelper.Send, and Math.Abs restores it for the server
 * commands. Returning attacking troops goes through a check for attacking units, a confirmation
 * dialog, a command guarded by an in-progress flag, and a reload of the location.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Locations;
using Assets.Core.Model.Gameplay.Locations.Towers.Commands;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;
using Assets.Mobile.ViewModel.Base.Forms.CommandCenter;
using Assets.Mobile.ViewModel.Base.Forms.TowerTroopsPermissionsForm;
using Assets.Mobile.ViewModel.Base.Helpers;
using TroopsHelpers = Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;

namespace Assets.Mobile.ViewModel.Base.Forms.Emitters.EmmiterUnits {
   public class EmitterUnitsTabContext : RefreshableContext
   {
      protected UserRef<Location> LocationRef;

      public readonly BoolProperty IsAllianceHead = new BoolProperty();

      public readonly BoolProperty CanBeReturned = new BoolProperty();
      public readonly BoolProperty ReturnRightsExitance = new BoolProperty();

      public readonly BoolProperty IsLoading = new BoolProperty();
      public readonly StringProperty Text = new StringProperty();

      /// <summary>
      /// While true, the next completed LoadLocations marks the context dirty and clears the flag,
      /// so only the first load forces a refresh.
      /// </summary>
      protected bool IsFirstResresh;

      protected long LocationId;
      protected long AllianceId;
      protected bool IsLowRang;
      /// <summary>
      /// Set while a return command runs, so repeated taps don't start another one.
      /// </summary>
      private bool atackUnitsReturnInProcess;

      public EmitterUnitsTabContext() {
      }

      /// <summary>
      /// A null reference is accepted here; Refresh returns early for it.
      /// </summary>
      public void Set(UserRef<Location> locationRef) {
         LocationRef = locationRef;
         MarkAsDirty();
      }

      /// <summary>
      /// Any of these events triggers a refresh, so return availability follows alliance, unit and
      /// location updates.
      /// </summary>
      protected override void Subscribe(UserReadGuard user) {
         Subscriber.Enable(user.Alliance.OnChanged);
         Subscriber.Enable<Unit>(user.Units.OnUnitStateChanged);
         Subscriber.Enable(user.Locations.LocationsChanged);
      }

      protected override void Refresh(UserReadGuard user) {
         if (LocationRef.IsNull) {
            return;
         }

         Location location = LocationRef.Get(user);
         // Stored negated; the commands below take Math.Abs of it, while LocationsHelper.Send
         // receives it unchanged.
         LocationId = -location.Id;
         IsLowRang = user.Alliance.HasOneOfThreeLowRangs;
         AllianceId = user.Alliance.Id;

         // Returning is offered whenever the helper counts any allied troops in the location.
         CanBeReturned.Set(LocationsHelper.GetAllyTroopsInEmitterAmount(location, true) != 0);

         IsAllianceHead.Set(user.Alliance.IsAllianceLead);
         // Members in one of the three low ranks get a new-member message instead of the
         // no-ally-units one.
         Text.Set(user.Alliance.HasOneOfThreeLowRangs ? Localizer.Instance.Localize("forms-emitter-unitsTab-newAllianceMemberMessage") : Localizer.Instance.Localize("forms-emitter-unitsTab-noAllyUnits"));

         // A unit present in the sector without troops marks a pending tower return; while it
         // exists the rights entry is hidden.
         Unit towerReturnUnit = location.GameData.WorldData.Units.FirstOrDefault(u => u.StateInTargetSector != null && u.TroopsPayload.Troops == null);

         var permittedIds = user.Alliance.Towers.MembersPermittedToReturnTowerTroops;

         // Otherwise the entry shows for the alliance lead or for members in the permitted list; a
         // null list leaves only the lead.
         ReturnRightsExitance.Set(towerReturnUnit == null && ((permittedIds != null && permittedIds.Contains(AppModel.UserId)) || user.Alliance.IsAllianceLead));
      }

      public void OpenCommandCenter() {
         AppViewModel.Forms.Open(
            FormType.CommandCenter,
            new CommandCenterContext.State {
               TabToOpen = CommandCenterContext.Tab.MovingUnits,
            }
         );
      }

      /// <summary>
      /// Ignores calls while a return command is running; otherwise only an Ok answer to the
      /// confirmation sends the command.
      /// </summary>
      private void SendUnitAttackingTroopsBack() {
         if (atackUnitsReturnInProcess) {
            return;
         }

         string msg = Localizer.Instance.Localize("forms-emitterInfo-unitsTab-returnAttackingConfirmation");
         AppViewModel.Dialogs.OpenMessageBox(msg, DialogResult.Ok | DialogResult.Cancel, true, result => {
            if (result == DialogResult.Ok) {
               ReturnTowerAttackingUnits();
            }
         });
      }

      /// <summary>
      /// On success shows a notice and reloads the location so its units reflect the return; the
      /// in-progress flag is cleared when the command finishes.
      /// </summary>
      private void ReturnTowerAttackingUnits() {
         ReturnTowerAttackingUnitsCmd cmd = new ReturnTowerAttackingUnitsCmd(Math.Abs(LocationId));

         cmd
            .IfStarting(c => { atackUnitsReturnInProcess = true; })
            .IfFinished(c => { atackUnitsReturnInProcess = false; })
            .IfOk(c => {
               AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-emitterInfo-unitsTab-attackingTroopsReturned"), DialogResult.Ok);

               LoadLocations();
            })
            .Execute();
      }

      /// <summary>
      /// Requests the single location by its positive id, showing the loading state for the
      /// command's duration.
      /// </summary>
      protected void LoadLocations() {
         var ids = new List<long>();
         ids.Add(Math.Abs(LocationId));
         GetOwnLocationsCmd cmd = new GetOwnLocationsCmd(ids);

         cmd.IfStarting(c => IsLoading.Set(true)).IfFinished(c => {
            IsLoading.Set(false);
            // we need this just for the first time this form is opened
            if (!IsFirstResresh) {
               return;
            }

            MarkAsDirty();
            IsFirstResresh = false;
         }).Execute();
      }

      /// <summary>
      /// Sends a return order for the user's troops in other sectors, aimed at this location.
      /// </summary>
      public void OnReturnYoursTroops() {
         LocationsHelper.Send(LocationId, TroopsHelpers.TroopsFilterCategories.ThisUserInOtherSector, TroopsOrderId.Return);
      }

      /// <summary>
      /// Nothing happens without a location or when the map is not allowed. The read guard is
      /// released before the confirmation dialog opens.
      /// </summary>
      public void OnReturnAllAttacking() {
         if (LocationRef.IsNull || !GlobalMapSectorsHelper.CheckIsMapAllowedWithPoup()) {
            return;
         }

         using (var user = AppModel.ReadUser()) {
            var loc = LocationRef.Get(user);
            // Keeps units in the sector whose troops include any type of the Attacking kind; with
            // none, a message replaces the confirmation.
            List<Unit> unitsEnumerable = loc.GameData.WorldData.Units.Where(u =>
                    u.StateInTargetSector != null && u.TroopsPayload.Troops != null && u.TroopsPayload.Troops.CountByType.Any(p => StaticData.GetObjectType(p.Key).TroopsInfo.KindId == Core.Model.Gameplay.Common.SceneObjectTypes.Info.TroopsKindId.Attacking)).ToList();
            if (unitsEnumerable.Count == 0) {
               AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-emitter-unitsTab-noAttackTroopsInEmitter"), DialogResult.Ok);
               return;
            }
         }
         SendUnitAttackingTroopsBack();
      }

      /// <summary>
      /// Opens the permissions form in return-attack mode for the alliance captured on the last
      /// refresh.
      /// </summary>
      public void OnOpenReturnBackRights() {
         AppViewModel.Forms.Open(
            FormType.TowerTroopsPermissionsForm,
            new TowerTroopsPermissionsContext.State {
               AllianceId = AllianceId,
               IsReturnAttackPermissions = true,
            }
         );
      }

      /// <summary>
      /// Reinforcement draws on all of the user's troops and needs map access, like returning
      /// attacking troops.
      /// </summary>
      public void OnSendTroops() {
         if (!GlobalMapSectorsHelper.CheckIsMapAllowedWithPoup()) {
            return;
         }
         LocationsHelper.Send(LocationId, TroopsHelpers.TroopsFilterCategories.ThisUserAll, TroopsOrderId.Reinforcement);
      }
   }
}
