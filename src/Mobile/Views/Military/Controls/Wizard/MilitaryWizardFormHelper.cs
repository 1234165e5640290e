/*
 * Turns a click on a help control into help for the form it belongs to. The click handler picks a
 * routine by Type. That routine casts FormView to the expected form class and reads its current
 * tab. It then either launches one of the wizards in Wizards by position or opens a single
 * localized popup through the shared WizardManager. Some routines first read the user's sector and
 * show a locked-building message box instead when a given building fails a status or level check.
 * Nothing happens when FormView is unset, Type is None or has no case, or the cast fails.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.Views.Base.Common;
using Assets.Core.Views.Base.Common.Misc;
using Assets.Core.Views.UnityUI.Common;
using Assets.Mobile.ViewModel.Base.Forms.AllianceCity;
using Assets.Mobile.ViewModel.Base.Forms.AllianceMissionForm;
using Assets.Mobile.ViewModel.Base.Forms.Embassy;
using Assets.Mobile.ViewModel.Base.Forms.Gems;
using Assets.Mobile.ViewModel.Base.Forms.HospitalForm;
using Assets.Mobile.ViewModel.Base.Forms.Radar;
using Assets.Mobile.ViewModel.Base.Forms.Tournaments;
using Assets.Mobile.ViewModel.Base.Forms.UserInfo;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Military.Forms.Emitters;
using Assets.Mobile.Views.Base.Controls.Wizard;
using Assets.Mobile.Views.Base.Forms;
using Assets.Mobile.Views.Military.Forms;
using Assets.Mobile.Views.Military.Forms.UserInfo;
using UnityEngine;
using UnityEngine.EventSystems;
using Assets.Core.ViewModel;

namespace Assets.Mobile.Views.Military.Controls.Wizard
{
    /// <summary>
    /// Unity adds the required UUICustomEventTrigger when this component is added, so Awake can
    /// normally find it and register the click.
    /// </summary>
    [RequireComponent(typeof(UUICustomEventTrigger))]
    public class MilitaryWizardFormHelper : MonoBehaviour
    {
        /// <summary>
        /// The form whose tab state decides what help is shown; its runtime class must match the
        /// class the chosen routine casts to, or the click does nothing.
        /// </summary>
        public BaseView FormView;

        public Core.ViewModel.FormType Type;

        /// <summary>
        /// Wizard ids addressed by position: StartWizard(n) launches Wizards[n], so the order here
        /// must match the indexes each routine passes; for example, the gems Crafting tab needs an
        /// entry at position 1.
        /// </summary>
        [WizardEnumsHelpers.WizardIdAsIntAttribute]
        public List<int> Wizards;

        private UUICustomEventTrigger _eventTrigger;

        /// <summary>
        /// Registers the click callback once at startup; if no trigger is found, clicks never reach
        /// OnPointerClick.
        /// </summary>
        protected void Awake()
        {
            _eventTrigger = GetComponent<UUICustomEventTrigger>();
            if (_eventTrigger != null)
            {
                _eventTrigger.RegisterEventCallback(EventTriggerType.PointerClick, OnPointerClick);
            }
        }

        public void OnPointerClick()
        {
            if (FormView == null || Type == Core.ViewModel.FormType.None)
            {
                return;
            }

            switch (Type)
            {
                case Core.ViewModel.FormType.VipStatusForm:
                    ProcessVipStatusForm();
                    break;
                case Core.ViewModel.FormType.CurrentUserInfoForm:
                    ProcessCurrentUserInfoForm();
                    break;
                case Core.ViewModel.FormType.HospitalForm:
                    ProcessHospitalForm();
                    break;
                case Core.ViewModel.FormType.BunkerForm:
                    ProcessBunkerForm();
                    break;
                case Core.ViewModel.FormType.GemsForm:
                    ProcessGemsForm();
                    break;
                case Core.ViewModel.FormType.AllianceMissionForm:
                    ProcessAllianceMissionForm();
                    break;
                case Core.ViewModel.FormType.TournamentForm:
                    ProcessTournamentForm();
                    break;
                case Core.ViewModel.FormType.BattleResultForm:
                    ProcessBattleResultForm();
                    break;
                case Core.ViewModel.FormType.RadarForm:
                    ProcessRadarForm();
                    break;
                case Core.ViewModel.FormType.DailyQuestsForm:
                    ProcessDailyQuestsForm();
                    break;
                case Core.ViewModel.FormType.EmbassyForm:
                    ProcessEmbassyForm();
                    break;
                case Core.ViewModel.FormType.EmitterInfoForm:
                    ProcessEmitterInfoForm();
                    break;
                case Core.ViewModel.FormType.AllianceCityInfoForm:
                    ProcessAllianceCityInfoForm();
                    break;
            }
        }

        /// <summary>
        /// The form's tab index is used directly as the wizard position, so tab 2 starts
        /// Wizards[2]; an index past the end of the list is dropped by StartWizard.
        /// </summary>
        private void ProcessVipStatusForm()
        {
            var form = FormView as VipStatusForm;
            if (form == null)
            {
                return;
            }
            StartWizard((int)form.Context.TabIndex);
        }

        private void ProcessCurrentUserInfoForm()
        {
            var form = FormView as MilitaryUserInfoForm;
            if (form == null)
            {
                return;
            }
            // Only the Inventory and Profile tabs produce help; any other tab does nothing.
            switch ((UserInfoBaseContext.Tab)form.Context.Tabs.Index)
            {
                case UserInfoBaseContext.Tab.Inventory:
                    StartWizard();
                    break;
                case UserInfoBaseContext.Tab.Profile:
                    OpenWizardPopup("wizard-QuestionMark_UserInfo-profile");
                    break;
            }
        }

        private void ProcessHospitalForm()
        {
            var form = FormView as MilitaryHospitalForm;
            if (form == null)
            {
                return;
            }
            // The user is read inside a using block, so it is disposed before any wizard or popup
            // opens, including on the early return after the locked message.
            using (var user = AppModel.ReadUser())
            {
                var buildingForestation = user.Sector.GetBuildingByType(156);
                // Help is refused while building type 156 still reports LowUserLevel, or when the
                // sector has no building of type 152.
                if (buildingForestation.Buyable.Status == BuyableStatus.LowUserLevel || user.Sector.GetBuildingByType(152) == null)
                {
                    Core.ViewModel.AppViewModel.Dialogs.OpenMessageBox(Core.Model.Common.Localization.Localizer.Instance.Localize("wizard-QuestionMarks-LockedBuilding"), DialogResult.Ok, true, null, null, null, false, Core.ViewModel.Common.Navigation.ButtonColor.Red, null);
                    return;
                }
            }
            // The building-info and Hospital tabs show fixed popups; only the Heailing tab starts
            // a wizard, the first in the list.
            switch ((HospitalFormContext.Tab)form.Context.TabIndex.Value)
            {
                case HospitalFormContext.Tab.BuildingInfo:
                    OpenWizardPopup("wizard-QuestionMark_Common-buildingInfoTab");
                    break;

                case HospitalFormContext.Tab.Heailing:
                    StartWizard();
                    break;
                case HospitalFormContext.Tab.Hospital:
                    OpenWizardPopup("wizard-Segmented_Hospital-RestorationTabInformation");
                    break;
            }
        }

        private void ProcessBunkerForm()
        {
            var form = FormView as BunkerForm;
            if (form == null)
            {
                return;
            }
            using (var user = AppModel.ReadUser())
            {
                // Same lock rule as the hospital, but for building type 150, which must also be at
                // least level 2; at level 1 the locked message is shown instead of the wizard.
                var buildingForestation = user.Sector.GetBuildingByType(150);
                if (buildingForestation.Buyable.Status == BuyableStatus.LowUserLevel || buildingForestation.Level < 2)
                {
                    Core.ViewModel.AppViewModel.Dialogs.OpenMessageBox(Core.Model.Common.Localization.Localizer.Instance.Localize("wizard-QuestionMarks-LockedBuilding"), DialogResult.Ok, true, null, null, null, false, Core.ViewModel.Common.Navigation.ButtonColor.Red, null);
                    return;
                }
            }
            StartWizard();
        }

        private void ProcessGemsForm()
        {
            var form = FormView as MilitaryGemsForm;
            if (form == null)
            {
                return;
            }
            using (var user = AppModel.ReadUser())
            {
                // Building type 151 must be past the user-level lock and at least level 2 before
                // help for any tab is shown.
                var buildingForestation = user.Sector.GetBuildingByType(151);
                if (buildingForestation.Buyable.Status == BuyableStatus.LowUserLevel || buildingForestation.Level < 2)
                {
                    Core.ViewModel.AppViewModel.Dialogs.OpenMessageBox(Core.Model.Common.Localization.Localizer.Instance.Localize("wizard-QuestionMarks-LockedBuilding"), DialogResult.Ok, true, null, null, null, false, Core.ViewModel.Common.Navigation.ButtonColor.Red, null);
                    return;
                }
            }
            // Activation starts Wizards[0] and Crafting starts Wizards[1], so crafting help
            // appears only when Wizards has at least two entries.
            switch ((GemsFormContext.Tab)form.Context.TabIndex.Value)
            {
                case GemsFormContext.Tab.Info:
                    OpenWizardPopup("wizard-QuestionMark_Common-buildingInfoTab");
                    break;
                case GemsFormContext.Tab.Activation:
                    StartWizard();
                    break;
                case GemsFormContext.Tab.Crafting:
                    StartWizard(1);
                    break;
            }
        }

        private void ProcessAllianceMissionForm()
        {
            var form = FormView as MilitaryAllianceMissionForm;
            if (form == null)
            {
                return;
            }
            // The mission state is read before the tab switch so that the description popup can
            // differ for a completed mission.
            var state = form.Context.CurrentState;
            bool isComplete;
            using (var user = AppModel.ReadUser())
            {
                var mission = user.Alliance.Missions.GetAllianceMission(state.MissionId);
                isComplete = mission.MissionState == Core.Model.Gameplay.Alliances.Data.AllianceMissionState.Completed;
            }
            switch ((AllianceMissionContext.Tab)form.Context.Tabs.Index)
            {
                case AllianceMissionContext.Tab.Description:
                    // A completed mission shows the outro text in place of the description.
                    OpenWizardPopup(isComplete ? "wizard-QuestionMark_AllianceMission-outro" : "wizard-QuestionMark_AllianceMission-description");
                    break;
                case AllianceMissionContext.Tab.MissionInfo:
                    StartWizard();
                    break;
                case AllianceMissionContext.Tab.Ratings:
                    OpenWizardPopup("wizard-QuestionMark_AllianceMission-ratings");
                    break;
            }
        }

        private void ProcessTournamentForm()
        {
            var form = FormView as MilitaryTournamentForm;
            if (form == null)
            {
                return;
            }
            var state = form.Context.CurrentState;
            using (var user = AppModel.ReadUser())
            {
                var userState = state.TournamentUserRef.Get(user);
                // A completed tournament shows the outro popup whatever tab is open and skips the
                // tab logic below.
                if (userState.StateId == Core.Model.Gameplay.Quests.Data.QuestStateId.Completed)
                {
                    OpenWizardPopup("wizard-QuestionMark_Tournament-outro");
                    return;
                }
                var proto = user.Quests.GetByPrototype(userState.PrototypeId);
                // The tournament counts as multiplied when its maximum multiplier differs from 1
                // by more than double.Epsilon, so a maximum of exactly 1.0 means no multiplier.
                var isMultiplier = Math.Abs(TournamentHelper.GetMaxTournamentMultiplier(proto, userState) - 1d) > double.Epsilon;
                bool isTeamMarker = TournamentHelper.GetAllianceTournamentMarker(user, proto.Id);
                // Chooses the wizard for the description tab: 0 when neither flag is set, 1
                // whenever there is a multiplier (even with the alliance marker also set), and 2
                // only for an alliance marker without a multiplier.
                int typeStepIndex;
                if (!isMultiplier && !isTeamMarker)
                {
                    typeStepIndex = 0;
                }
                else if (isMultiplier)
                {
                    typeStepIndex = 1;
                }
                else
                {
                    typeStepIndex = 2;
                }
                switch ((TournamentContext.Tab)form.Context.Tabs.Index)
                {
                    case TournamentContext.Tab.Description:
                        StartWizard(typeStepIndex);
                        break;
                    case TournamentContext.Tab.PersonalRating:
                        // Solo rankings help is withheld only in the
                        // alliance-marker-without-multiplier case.
                        if (!isMultiplier && isTeamMarker)
                        {
                            break;
                        }
                        OpenWizardPopup("wizard-QuestionMark_Tournament-soloRankings");
                        break;
                    case TournamentContext.Tab.AllianceRating:
                        // Alliance rankings help needs at least one of the two flags; with
                        // neither, the tab gets no help.
                        if (!isTeamMarker && !isMultiplier)
                        {
                            break;
                        }
                        OpenWizardPopup("wizard-QuestionMark_Tournament-allianceRankings");
                        break;
                    case TournamentContext.Tab.AllianceMembersRating:
                        if (!isTeamMarker && !isMultiplier)
                        {
                            break;
                        }
                        OpenWizardPopup("wizard-QuestionMark_Tournament-allianceMembersRankings");
                        break;
                }
            }
        }

        private void ProcessBattleResultForm()
        {
            var form = FormView as MilitaryBattleResultForm;
            if (form == null)
            {
                return;
            }
            // Only report type 0 starts a wizard; other report types get no help.
            if (form.Context.ReportType.Value == 0)
            {
                StartWizard();
            }
        }

        private void ProcessRadarForm()
        {
            var form = FormView as MilitaryRadarForm;
            if (form == null)
            {
                return;
            }
            switch ((RadarContext.Tab)form.Context.Tabs.Index)
            {
                case RadarContext.Tab.BuildingInfo:
                    OpenWizardPopup("wizard-QuestionMark_Common-buildingInfoTab");
                    break;
                case RadarContext.Tab.RaidLocations:
                    OpenWizardPopup("wizard-QuestionMark_Radar-raidLocations");
                    break;
                case RadarContext.Tab.DynamicMines:
                    StartWizard();
                    break;

            }
        }

        private void ProcessDailyQuestsForm()
        {
            var form = FormView as DailyQuestsForm;
            if (form == null)
            {
                return;
            }
            StartWizard();
        }

        private void ProcessEmbassyForm()
        {
            var form = FormView as MilitaryEmbassyForm;
            if (form == null)
            {
                return;
            }
            using (var user = AppModel.ReadUser())
            {
                var embassyBuilding = user.Sector.GetBuildingByType(101);
                // Unlike the other building checks, the embassy is checked only for the user-level
                // lock, not for its level.
                if (embassyBuilding.Buyable.Status == BuyableStatus.LowUserLevel)
                {
                    Core.ViewModel.AppViewModel.Dialogs.OpenMessageBox(Core.Model.Common.Localization.Localizer.Instance.Localize("wizard-QuestionMarks-LockedBuilding"), DialogResult.Ok, true, null, null, null, false, Core.ViewModel.Common.Navigation.ButtonColor.Red, null);
                    return;
                }
            }
            switch ((EmbassyContext.Tab)form.Context.Tabs.Index)
            {
                case EmbassyContext.Tab.BuildingInfo:
                    OpenWizardPopup("wizard-QuestionMark_Common-buildingInfoTab");
                    break;
                case EmbassyContext.Tab.AllianceInfo:
                    StartWizard();
                    break;
                case EmbassyContext.Tab.Requests:
                    OpenWizardPopup("wizard-QuestionMark_Embassy-combatSupport");
                    break;
                case EmbassyContext.Tab.ConstructionRequests:
                    OpenWizardPopup("wizard-QuestionMark_Embassy-buildingSupport");
                    break;
                case EmbassyContext.Tab.Alliances:
                    OpenWizardPopup("wizard-QuestionMark_Embassy-alliances");
                    break;
                case EmbassyContext.Tab.CreateAlliance:
                    OpenWizardPopup("wizard-QuestionMark_Embassy-createAlliance");
                    break;
            }
        }

        private void ProcessEmitterInfoForm()
        {
            var form = FormView as MilitaryEmitterInfoForm;
            if (form == null)
            {
                return;
            }
            // index starts at -1, so popup-only tabs and tabs not listed still reach
            // StartWizard(-1), which ignores it. Info, Units and Conversion map to positions 0, 1
            // and 2.
            int index = -1;
            switch ((MilitaryEmitterInfoContext.Tab)form.Context.Tabs.Index)
            {
                case MilitaryEmitterInfoContext.Tab.Info:
                    index = 0;
                    break;
                case MilitaryEmitterInfoContext.Tab.Units:
                    index = 1;
                    break;
                case MilitaryEmitterInfoContext.Tab.Conversion:
                    index = 2;
                    break;
                case MilitaryEmitterInfoContext.Tab.Elixir:
                    OpenWizardPopup("wizard-QuestionMark_BlackSite-serum");
                    break;
                case MilitaryEmitterInfoContext.Tab.History:
                    OpenWizardPopup("wizard-QuestionMark_BlackSite-history");
                    break;
            }
            StartWizard(index);
        }

        private void ProcessAllianceCityInfoForm()
        {
            var form = FormView as AllianceCityInfoForm;
            if (form == null)
            {
                return;
            }
            // Same scheme as the emitter form: Info, Units and Technologies map to positions 0 to
            // 2, and History opens only a popup because -1 is ignored.
            int index = -1;
            switch ((AllianceCityInfoContext.Tab)form.Context.Tabs.Index)
            {
                case AllianceCityInfoContext.Tab.Info:
                    index = 0;
                    break;
                case AllianceCityInfoContext.Tab.Units:
                    index = 1;
                    break;
                case AllianceCityInfoContext.Tab.Technologies:
                    index = 2;
                    break;
                case AllianceCityInfoContext.Tab.History:
                    OpenWizardPopup("wizard-QuestionMark_AllianceCity-history");
                    break;
            }
            StartWizard(index);
        }

        /// <summary>
        /// Launches the wizard id stored at the given position through the singleton WizardManager.
        /// An empty list, a negative position or one past the end is ignored, which lets callers
        /// pass -1 to mean none. Whether the wizard actually starts is left to TryForceWizardStart.
        /// </summary>
        private void StartWizard(int index = 0)
        {
            if (Wizards.Count > 0 && index >= 0 && index < Wizards.Count)
            {
                SingletonBehavior<WizardManager>.Instance.TryForceWizardStart(Wizards[index]);
            }
        }

        /// <summary>
        /// Shows one step on the manager's shared popup, independent of the Wizards list. The step
        /// holds the localized text for key, with LockUi, ShowFullShade, ShowGirl and
        /// ShowCloseButton all on and a new default animation state.
        /// </summary>
        private void OpenWizardPopup(string key)
        {
            var popup = SingletonBehavior<WizardManager>.Instance.Popup;
            WizardStepUIState step = new WizardStepUIState();
            step.Text = Core.Model.Common.Localization.Localizer.Instance.Localize(key);
            step.LockUi = true;
            step.ShowFullShade = true;
            step.ShowGirl = true;
            step.ShowCloseButton = true;
            step.AnimationState = new WizardAnimationState();
            popup.Open(step);
        }
    }
}
