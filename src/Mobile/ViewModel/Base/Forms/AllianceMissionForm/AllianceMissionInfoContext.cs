/*
 * Fills the mission info tab: description text, a bottom button label and its action chosen by
 * mission type, a per-step bonus list and the shared progress bar. The parent tab sets the id
 * through `SetMissionId`. `Refresh` looks the mission up and passes it to the overridable
 * `SetInfo`. `SetInfo` stores the mission type, and `OnClickFirstButton` later uses it to open the
 * form or map matching the label chosen by `SetButtonsText`.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.DailyQuests;
using Assets.Mobile.ViewModel.Base.Forms.Radar;
using Assets.Mobile.ViewModel.Base.Managers;
using System.Collections.Generic;
using System.Linq;

namespace Assets.Mobile.ViewModel.Base.Forms.AllianceMissionForm
{
    public class AllianceMissionInfoContext : RefreshableContext
    {
        /// <summary>
        /// Written by `SetInfo`; until then it holds the enum default, which is what a button click
        /// would act on.
        /// </summary>
        AllianceMissionStatsType        _missionType;
        /// <summary>
        /// Unlike the description context, there is no same-id check; the value is simply stored.
        /// </summary>
        long                            _missionId;

        public readonly BoolProperty    ShowBottomInfo = new BoolProperty();
        public readonly StringProperty  MissionText = new StringProperty();
        public readonly StringProperty  BottomButtonText = new StringProperty();

        public readonly AllianceMissionProgressContext             Progress = new AllianceMissionProgressContext();

        public readonly ContextList<AllianceMissionBonusItemContext>  StepBonusesList = new ContextList<AllianceMissionBonusItemContext>();

        public readonly BoolProperty    HasAllianceBonus = new BoolProperty();

        protected override void Refresh(UserReadGuard user)
        {

            var mission                 = user.Alliance.Missions.GetAllianceMission(_missionId);

            // An unknown mission leaves the previous content in place.
            if(mission == null)
                return;

            SetInfo(user, mission);
        }

        protected virtual void SetInfo(UserReadGuard user, AllianceMission mission)
        {
            var missionSteps            = 
                StaticData.Current.AllianceData.MissionStepsByStatsType[(int)mission.StatsType];

            // Without a step table nothing is updated, not even `_missionType`.
            if(missionSteps == null)
                return;

            _missionType                = mission.StatsType;

            SetMissionText(mission.StatsType);
            SetButtonsText(mission.StatsType);

            // `ShowBottomInfo` is written only for daily-quest missions, true when the user has no
            // daily quest data; for other types it keeps its earlier value.
            if(mission.StatsType == AllianceMissionStatsType.DailyQuestsCompleted)
            {
                ShowBottomInfo.Set(user.Quests.DailyQuestData == null);
            }

            var newStepsParameters      = new List<AllianceMissionBonusItemContext.Params>();

            // One bonus item per static step; each gets the whole mission plus its step index.
            for (var i = 0; i < missionSteps.Count; i++)
            {
                newStepsParameters.Add(new AllianceMissionBonusItemContext.Params
                {
                    Mission             = mission,
                    Index               = i
                });
            }

            StepBonusesList.Set(user, newStepsParameters);

            // Runs after `StepBonusesList.Set` so it checks the new items; true if any step
            // carries an alliance bonus.
            HasAllianceBonus .Set(StepBonusesList.List.Any(b => b.HasAllianceBonus));

            Progress.Set(missionSteps, user.Alliance.Missions.GetAllProgress(mission), mission.LastCompletedStep);
        }

        public void SetMissionId(long id)
        {
            // No refresh is requested here; the id is read on the next `Refresh`.
            _missionId                  = id;
        }

        void SetMissionText(AllianceMissionStatsType missionType)
        {
            switch (missionType)
            {
                case AllianceMissionStatsType.TroopsTrained:
                    MissionText.SetLocalizedValue("forms-allianceMissionForm-descriptionText-trainTroops");
                    break;
                case AllianceMissionStatsType.RaidLocationsCompleted:
                    MissionText.SetLocalizedValue("forms-allianceMissionForm-descriptionText-completeRaidLocations");
                    break;
                case AllianceMissionStatsType.ResourcesRobbed:
                    MissionText.SetLocalizedValue("forms-allianceMissionForm-descriptionText-robberResources");
                    break;
                case AllianceMissionStatsType.DailyQuestsCompleted:
                    MissionText.SetLocalizedValue("forms-allianceMissionForm-descriptionText-completeDailyQuests");
                    break;
                case AllianceMissionStatsType.TroopsKilled:
                    MissionText.SetLocalizedValue("forms-allianceMissionForm-descriptionText-killTroops");
                    break;
                case AllianceMissionStatsType.EmittersCaptured:
                    MissionText.SetLocalizedValue("forms-allianceMissionForm-descriptionText-captureEmitter");
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// The three map-based types share one label, and `OnClickFirstButton` must keep the same
        /// grouping so the label matches the action.
        /// </summary>
        void SetButtonsText(AllianceMissionStatsType statsType)
        {
            switch (statsType)
            {
                case AllianceMissionStatsType.TroopsTrained:
                    BottomButtonText.SetLocalizedValue("forms-allianceMissionForm-goToUnitShopButtonTitle");
                    break;
                case AllianceMissionStatsType.ResourcesRobbed:
                case AllianceMissionStatsType.TroopsKilled:
                case AllianceMissionStatsType.EmittersCaptured:
                    BottomButtonText.SetLocalizedValue("forms-allianceMissionForm-goToMapButtonTitle");
                    break;
                case AllianceMissionStatsType.RaidLocationsCompleted:
                    BottomButtonText.SetLocalizedValue("forms-allianceMissionForm-goToRadarButtonTitle");
                    break;
                case AllianceMissionStatsType.DailyQuestsCompleted:
                    BottomButtonText.SetLocalizedValue("forms-allianceMissionForm-goToDailyQuestsButtonTitle");
                    break;
                default:
                    return;
            }
        }

        public void OnClickFirstButton()
        {
            switch (_missionType)
            {
                case AllianceMissionStatsType.TroopsTrained:
                    AppViewModel.Forms.Open(FormType.UnitShopForm);
                    break;
                case AllianceMissionStatsType.ResourcesRobbed:
                case AllianceMissionStatsType.TroopsKilled:
                case AllianceMissionStatsType.EmittersCaptured:
                    // The form is closed before the map opens.
                    AppViewModel.Forms.Close();
                    AppViewModel<MainSceneManager>.Impl.OpenMap();
                    break;
                case AllianceMissionStatsType.RaidLocationsCompleted:
                    // Opens the radar on its raid locations tab.
                    AppViewModel.Forms.Open(FormType.RadarForm, new RadarContext.State(RadarContext.Tab.RaidLocations));
                    break;
                case AllianceMissionStatsType.DailyQuestsCompleted:
                    // Opens the daily quests form on the Daily kind.
                    AppViewModel.Forms.Open(FormType.DailyQuestsForm, new DailyQuestsContext.State
                    {
                        Type            = Core.Model.Gameplay.Quests.Data.DailyQuestKind.Daily
                    });
                    break;
                // Any other type does nothing.
                default:
                    return;
            }
        }
    }
}
