/*
 * Drives an emitter's troop-conversion tab: Set stores the emitter reference, and Refresh rebuilds
 * everything from it while location, unit, troop and alliance events are subscribed. Refresh loads
 * the troops held in the emitter and caps how many of each can be picked against the emitter's
 * antigen. It also builds the text listing which troop groups qualify at this level, and decides
 * whether mutation may be offered. Each selection change calls back into RefreshParameters, which
 * records the chosen troops and re-caps the other items. OnClickMutate sends a mutate command for
 * that selection and marks the context dirty once it succeeds.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Locations;
using Assets.Core.Model.Gameplay.Locations.Towers.Commands;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Forms.TroopsInfo.TroopItem;
using Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;


namespace Assets.Mobile.ViewModel.Base.Forms.Emitters.EmitterConversion
{
    public class EmitterConversionTabContext : RefreshableContext
    {
        public readonly ConversionTroopsContext Troops = new ConversionTroopsContext();
        public readonly StringProperty AvailableGroupsInfo = new StringProperty();
        public readonly StringProperty AvailableGroupsListText = new StringProperty();
        public readonly BoolProperty ShowAvailableTroops = new BoolProperty();
        public readonly IntProperty Antigen = new IntProperty();
        public readonly IntProperty TotalAntigen = new IntProperty();
        public readonly BoolProperty MutationAvailability = new BoolProperty();
        public readonly BoolProperty ShowMessage = new BoolProperty();
        public readonly StringProperty Message = new StringProperty();
        public readonly IntProperty EmitterLevel = new IntProperty();
        public readonly BoolProperty AntigenOverflow = new BoolProperty();

        protected Core.Model.Gameplay.UserRef<Location> EmitterRef { get; private set; }
        protected Troops SelectedTroops { get; private set; }
        /// <summary>
        /// True from the moment the mutate command starts until it finishes, so a second tap cannot
        /// send an overlapping command.
        /// </summary>
        protected bool IsConvertionInProgress { get; private set; }
        /// <summary>
        /// Captured in Refresh and used as the target of the mutate command, so the command goes to
        /// the emitter last refreshed.
        /// </summary>
        protected long EmitterId { get; private set; }
        /// <summary>
        /// Antigen cost of the troop list as recomputed on the latest selection change.
        /// </summary>
        protected float SelectedAntigen { get; private set; }

        public EmitterConversionTabContext()
        { }

        /// <summary>
        /// Must be called before the context is useful: while the reference is null, Refresh and
        /// RefreshParameters both return without doing anything.
        /// </summary>
        public void Set(Core.Model.Gameplay.UserRef<Location> location)
        {
            EmitterRef = location;
        }

        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable(user.Locations.LocationsChanged);
            Subscriber.Enable<Unit>(user.Units.OnUnitAdded);
            Subscriber.Enable<Unit>(user.Units.OnUnitRemoved);
            Subscriber.Enable<Unit>(user.Units.OnUnitStateChanged);
            Subscriber.Enable(user.Troops.OnTroopsChanged);
            Subscriber.Enable(user.Alliance.OnChanged);
        }

        protected override void Refresh(UserReadGuard user)
        {
            if (EmitterRef.IsNull)
            {
                return;
            }
            var emitter = EmitterRef.Get(user);
            if (emitter.GameData.TowerData == null)
            {
                return;
            }
            EmitterId = emitter.Id;
            double towerAntigen = emitter.GameData.TowerData.Antigen;
            // Cleared on every refresh, so mutation is refused until the user selects troops
            // again; CheckIsMutationAllowed returns false for null without showing a dialog.
            SelectedTroops = null;
            bool permitionExistance = user.Alliance.Permissions.HasPermission(user.Alliance.CurrentMember.RankId,
                AlliancePermissionType.Antigen);
            int emitterlevel = emitter.GameData.TowerData.Level;
            // The emitter counts as empty when its antigen is within double.Epsilon of zero, which
            // avoids an exact floating-point comparison.
            bool emitterEmpty = Math.Abs(towerAntigen) < double.Epsilon;
            bool emitterIsLevelOne = emitterlevel == 1;
            // Mutation is withheld when the emitter is empty, is level one, or the current
            // member's rank lacks the Antigen permission; any one of these is enough.
            var mutationAvailability = emitterEmpty || emitterIsLevelOne || permitionExistance == false
                ? TroopMutationType.None
                : TroopMutationType.Allowed;
            // OnChangeSelectionAction wires each selection change in the troop list back to
            // RefreshParameters.
            TroopsContext.Params parameters = new TroopsContext.Params
            {
                EmitterRef = EmitterRef,
                UsageType = TroopsUsageType.Selectable,
                OnChangeSelectionAction = RefreshParameters,
                TroopsLocationType = TroopsLocationType.EmitterConversion,
                AscendingSorting = true
            };
            Troops.Set(user, TroopsInEmitterHelper.GetTroopsInEmitter(user, emitter), parameters);
            // Passing -1 excludes no item, so every troop item gets its maximum capped against the
            // antigen left over.
            RestrictrTroopsAmount(user, Troops.TroopsList, emitter, -1);
            SetAvailableTroopsGroupText(emitterlevel);
            float troopsAnigen = TroopsParametersHelper.GetTroopsAntigen(user, Troops.TroopsList);
            // Both antigen amounts are truncated to int here, so an emitter holding 12.7 is
            // treated as 12 for the messages and the overflow check.
            SetAntigenParams(permitionExistance, (int)emitter.GameData.TowerData.Antigen, (int)troopsAnigen);
            // The integer check can disagree with emitterEmpty: an emitter holding 0.5 is not
            // "empty", but (int)0.5 is 0, so mutation stays unavailable.
            MutationAvailability.Set(Troops.TroopsList != null && Troops.TroopsList.Count > 0
                                     && mutationAvailability == TroopMutationType.Allowed &&
                                     (int)emitter.GameData.TowerData.Antigen > 0);
            EmitterLevel.Set(emitterlevel);
        }

        private void SetAvailableTroopsGroupText(int emitterlevel)
        {
            // Level-one emitters hide the group list entirely and skip the lookup below.
            if (emitterlevel == 1)
            {
                ShowAvailableTroops.Set(false);
                return;
            }
            ShowAvailableTroops.Set(true);
            // Keys of MutationRequiredLevel are group ids and values are minimum emitter levels;
            // for example, at level 3 with requirements {A: 2, B: 4}, only A is listed.
            List<TroopsGroupId> availableTroops =
                StaticData.Current.TowerData.MutationRequiredLevel.Where(pair => emitterlevel >= pair.Value)
                    .Select(pair => (TroopsGroupId)pair.Key).ToList();
            // The first qualifying group seeds the builder, so this relies on at least one group
            // qualifying at any level above one; the rest are appended comma-separated.
            System.Text.StringBuilder builder =
                new System.Text.StringBuilder(
                    Localizer.Instance.Localize(TroopsLocalizationHelper.GetTroopsGroupIdTitle(availableTroops[0])));
            for (int i = 1; i < availableTroops.Count; i++)
            {
                builder.Append(", ")
                    .Append(Localizer.Instance.Localize(TroopsLocalizationHelper.GetTroopsGroupIdTitle(availableTroops[i])));
            }
            AvailableGroupsListText.Set(builder.ToString());
            AvailableGroupsInfo.Set(Localizer.Instance.Localize("forms-emitter-convertionTab-emitterConvertionCapability", emitterlevel));
        }

        /// <summary>
        /// A missing permission takes priority over an empty emitter when choosing the message; the
        /// amounts and overflow flag are set either way.
        /// </summary>
        private void SetAntigenParams(bool permitionExistance, int emitterAntigen, int troopsAntigen)
        {
            if (!permitionExistance)
            {
                Message.SetLocalizedValue("forms-emitter-convertionTab-nopermitionForTroopsConvertion");
                ShowMessage.Set(true);
            }
            else if (emitterAntigen <= 0)
            {
                Message.SetLocalizedValue("forms-emitter-convertionTab-noBloodOfChaos");
                ShowMessage.Set(true);
            }
            else
            {
                ShowMessage.Set(false);
                Message.Set(string.Empty);
            }
            Antigen.Set(troopsAntigen);
            TotalAntigen.Set(emitterAntigen);

            // Overflow means the selected troops need more antigen than the emitter holds, e.g. 40
            // against 30 sets it true.
            AntigenOverflow.Set(emitterAntigen < troopsAntigen);
        }

        /// <summary>
        /// sotId identifies the item whose selection just changed; it is excluded from re-capping
        /// so the item being edited is not clamped by its own new value.
        /// </summary>
        private void RefreshParameters(UserReadGuard user, int sotId)
        {
            if (EmitterRef.IsNull)
            {
                return;
            }
            var idCountValuePair = Troops.GetAllSelectedTroops();
            SelectedTroops = TroopsSendingHelper.GetTroops(idCountValuePair);
            Location emitter = EmitterRef.Get(user);

            SelectedAntigen = TroopsParametersHelper.GetTroopsAntigen(user, Troops.TroopsList);
            // Permission is passed as true here, so after a selection change the message reflects
            // only the emitter's antigen, not the permission check done in Refresh.
            SetAntigenParams(true, (int)emitter.GameData.TowerData.Antigen, (int)SelectedAntigen);
            RestrictrTroopsAmount(user, Troops.TroopsList, emitter, sotId);
        }

        /// <summary>
        /// The remaining antigen is the emitter's antigen minus the cost of all listed troops,
        /// floored at zero: 100 - 70 leaves 30 as each item's cap, while 100 - 120 leaves 0.
        /// </summary>
        public static void RestrictrTroopsAmount(UserReadGuard user, IEnumerable<TroopItemContext> troops, Location emitter, int selectedSot)
        {
            List<TroopItemContext> troopItemContexts = troops.ToList();
            double availableAntigen = emitter.GameData.TowerData.Antigen - TroopsParametersHelper.GetTroopsAntigen(user, troopItemContexts);
            double availableAntigenResult = availableAntigen >= 0 ? availableAntigen : 0;
            // A negative selectedSot means no item is skipped.
            foreach (var troopsContext in troopItemContexts.Where(t => selectedSot < 0 || !(t.Id == selectedSot)))
            {
                troopsContext.SelectableTroop.RestictMaxToopsAmount(user, availableAntigenResult);
            }
        }

        /// <summary>
        /// Null selection or a running conversion fails silently; only a non-null but empty
        /// selection shows the "no troops selected" dialog.
        /// </summary>
        public static bool CheckIsMutationAllowed(Troops selectedTroops, bool isConversionInProgress)
        {
            if (selectedTroops == null || isConversionInProgress)
            {
                return false;
            }
            if (!selectedTroops.IsEmpty)
            {
                return true;
            }
            Core.ViewModel.AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-emitter-convertionTab-noTroopsWereSelected"),DialogResult.Ok,true);
            return false;
        }

        public void OnClickMutate()
        {
            if (!CheckIsMutationAllowed(SelectedTroops, IsConvertionInProgress))
            {
                return;
            }
            MutateTroopsCmd cmd = new MutateTroopsCmd(EmitterId, SelectedTroops);
            cmd
                .IfStarting(_ => { IsConvertionInProgress = true; })
                .IfFinished(_ => { IsConvertionInProgress = false; })
                .IfOk(_ => MarkAsDirty())
                .Execute();
        }
    }
}
