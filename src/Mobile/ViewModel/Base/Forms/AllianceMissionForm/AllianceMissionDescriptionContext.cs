/*
 * Fills the description tab for one alliance mission: countdown, title, intro text, banner and
 * step progress while it runs, plus reward chests and summed alliance resources once it is
 * completed. `SetMissionId` supplies the id, and `Refresh` reads the mission and caches its end
 * time. `RefreshOnNormalized` then ticks the countdown from that cached time. When time runs out
 * it stops ticking and marks the context dirty, so `Refresh` recomputes the title. On the first
 * refresh that sees the mission completed, a command setting the user's mission state is sent
 * once, guarded by a flag tied to the current id.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.Alliances.Commands;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using System;
using System.Collections.Generic;
using Assets.Mobile.ViewModel.Base.Forms.MyItems;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.AllianceMissionForm
{
    public class AllianceMissionDescriptionContext : RefreshableContext
    {
        public readonly BoolProperty    HasReward = new BoolProperty();
        public readonly BoolProperty    MissionCompleted = new BoolProperty();

        public readonly BoolProperty    ShowTimer = new BoolProperty();
        public readonly StringProperty  Duration = new StringProperty();
        public readonly StringProperty  Text = new StringProperty();
        public readonly StringProperty  TextTitle = new StringProperty();
        public readonly StringProperty  BannerUrl = new StringProperty();

        public readonly AllianceMissionProgressContext     Progress = new AllianceMissionProgressContext();

        public readonly ContextList<AllianceMissionChestContext>    RewardsList = new ContextList<AllianceMissionChestContext>();
        public readonly DoubleProperty  CashCount = new DoubleProperty();
        public readonly DoubleProperty  TechPointsCount = new DoubleProperty();

        /// <summary>
        /// Id of the shown mission; stays zero until `SetMissionId` is called.
        /// </summary>
        long                        _missionId;
        /// <summary>
        /// End time cached by `Refresh` so the per-tick countdown needs no mission lookup; null
        /// until a mission has been found.
        /// </summary>
        DateTime?                   _activeMissionTimeTo;
        /// <summary>
        /// Ensures the state command is sent once per mission id; cleared only when `SetMissionId`
        /// receives a different id.
        /// </summary>
        bool                        _isMissionCompleted;

        public void SetMissionId(long id)
        {
            // Repeating the same id keeps the flag, so the command is not sent again.
            if(id == _missionId)
                return;

            _missionId                  = id;
            _isMissionCompleted         = false;
        }

        protected override void Subscribe(UserReadGuard user)
        {
            // Normalized-time ticks drive the countdown in `RefreshOnNormalized`.
            Subscriber.EnableOnNormalized(user);
            Subscriber.Enable(user.Alliance.Missions.OnChanged);
            Subscriber.Enable(user.Alliance.Missions.OnMissionChanged);
        }

        protected override void Refresh(UserReadGuard user)
        {

            var mission                 = user.Alliance.Missions.GetAllianceMission(_missionId);

            // If the mission is not found, every property keeps its previous value.
            if(mission == null)
                return;

            _activeMissionTimeTo        = mission.DateTo;

            MissionCompleted.Set(mission.MissionState == AllianceMissionState.Completed);
            // The timer shows only while the mission is not completed and its end time is still
            // ahead; `GetMissionTime` returns empty at or after the end.
            ShowTimer.Set(!string.IsNullOrEmpty(GetMissionTime(user, mission.DateTo)) && !MissionCompleted);
            // `SetTitleText` reads `MissionCompleted` and `ShowTimer`, so it must run after both
            // are set.
            SetTitleText();

            if (MissionCompleted)
            {
                // Zero completed steps means the mission ended without a reward.
                HasReward.Set(!(mission.LastCompletedStep == 0));

                Text.SetLocalizedValue(HasReward ? "forms-allianceMissionForm-textForSuccessfullyCompletedMission" : "forms-allianceMissionForm-textForUnsuccessfullyCompletedMission");

                double cashCount        = 0;
                double techPointsCount  = 0;

                var newRewardsParameters= new List<AllianceMissionChestContext.Params>();
                bool hasAlliance        = user.Alliance.City.HasAllianceCity;

                if (HasReward)
                {
                    // One chest per completed step, e.g. `LastCompletedStep` 3 gives chests with
                    // `Index` 0, 1 and 2. Chests are listed even without an alliance city; only
                    // the resource sums skip those steps.
                    for (var i = 0; i < mission.LastCompletedStep; i++)
                    {
                        newRewardsParameters.Add(new AllianceMissionChestContext.Params
                        {
                            Index = i,
                            ItemId = null,
                            Callback = () => AppViewModel.Forms.Open(FormType.MyItemsForm)
                        });

                        if (!hasAlliance)
                            continue;

                        // Both static tables are indexed by step, so `MissionItemIdByStep` must
                        // hold an entry for every completed step.
                        var missionBonusId  = StaticData.Current.AllianceData.MissionItemIdByStep[i];
                        var missionItem     = StaticData.Current.BlackMarketData.StaticBonusPacks[missionBonusId];

                        if (mission.StepsCompleteTimes == null || !mission.StepsCompleteTimes.
                            TryGetValue(i, out var completeTime))
                            continue;

                        if(missionItem == null || missionItem.AllianceResources == null)
                            continue;

                        // Resources count only for steps completed at or after the alliance city
                        // was created; e.g. 100 cash per step on steps 0 and 1, with step 0
                        // finished before creation, gives `CashCount` 100.
                        if (!user.Alliance.City.TimeCreated.HasValue || completeTime < user.Alliance.City.TimeCreated.Value)
                            continue;

                        cashCount       += missionItem.AllianceResources.Cash;
                        techPointsCount += missionItem.AllianceResources.TechPoints;
                    }
                    
                    CashCount.Set(cashCount);
                    TechPointsCount.Set(techPointsCount);

                    RewardsList.Set(user, newRewardsParameters);
                }

                // Inside this branch the state is already Completed, so only the flag decides
                // whether the command is sent.
                if(mission.MissionState == AllianceMissionState.Completed && !_isMissionCompleted)
                {
                    _isMissionCompleted = true;
                    new SetUserAllianceMissionStateCmd(user.Alliance.Id, mission.Id).Execute();
                }

                // Completed missions take their banner from the helper's mission stats; running
                // ones take it from `mission.StatsType` below.
                var missionStats        = AllianceMissionsHelper.GetMissionStats(user, mission.Id);

                BannerUrl.Set(AllianceMissionsHelper.GetBannerName(missionStats));

                return;
            }

            BannerUrl.Set(AllianceMissionsHelper.GetBannerName(mission.StatsType));

            var missionSteps            = StaticData.Current.AllianceData.
                                                MissionStepsByStatsType[(int)mission.StatsType];

            // Without a static step table for this type, the banner is set but the intro text and
            // progress keep their old values.
            if(missionSteps == null)
                return;

            SetMissionText(mission.StatsType);
            Progress.Set(missionSteps, user.Alliance.Missions.GetAllProgress(mission), mission.LastCompletedStep);
        }

        protected override void RefreshOnNormalized(UserReadGuard user)
        {
            // Empty when no mission has been loaded yet or the end time has passed.
            var durationText            = _activeMissionTimeTo.HasValue ? GetMissionTime(user, _activeMissionTimeTo.Value) : string.Empty;

            Duration.Set(durationText);

            // The countdown is still running, so ticking continues.
            if(!string.IsNullOrEmpty(durationText))
                return;

            // Once time has expired, ticking stops, and `MarkAsDirty` forces a full `Refresh`.
            // That refresh sets `ShowTimer` to false, so the title switches to the completing text
            // until the mission state becomes Completed.
            Subscriber.DisableOnNormalized();
            MarkAsDirty();
        }

        static string GetMissionTime(UserReadGuard user, DateTime timeTo)
        {
            // Remaining time is measured against the user's normalized time, not the device clock.
            var eventTime               = timeTo - user.Normalization.Time;

            // A positive remainder, e.g. 90 seconds, gives a formatted string; zero or negative
            // gives empty, which callers read as "no timer".
            return eventTime.TotalSeconds <= 0
                    ? string.Empty
                    : FormatHelper.GetDateTimeString(eventTime, DateFormatModes.Full, true);
        }

        /// <summary>
        /// Priority order: completed, then timer running, then the still-completing fallback.
        /// </summary>
        void SetTitleText()
        {
            if (MissionCompleted)
                TextTitle.SetLocalizedValue("forms-allianceMissionForm-missionCompleted");
            else if (ShowTimer)
                TextTitle.SetLocalizedValue("forms-allianceMissionForm-completionTime");
            else
                TextTitle.SetLocalizedValue("forms-allianceMissionForm-missionIsCompleting");
        }

        void SetMissionText(AllianceMissionStatsType missionType)
        {
            switch (missionType)
            {
                case AllianceMissionStatsType.TroopsTrained:
                    Text.SetLocalizedValue("forms-allianceMissionForm-introText-trainTroops");
                    break;
                case AllianceMissionStatsType.RaidLocationsCompleted:
                    Text.SetLocalizedValue("forms-allianceMissionForm-introText-completeRaidLocations");
                    break;
                case AllianceMissionStatsType.ResourcesRobbed:
                    Text.SetLocalizedValue("forms-allianceMissionForm-introText-robberResources");
                    break;
                case AllianceMissionStatsType.DailyQuestsCompleted:
                    Text.SetLocalizedValue("forms-allianceMissionForm-introText-completeDailyQuests");
                    break;
                case AllianceMissionStatsType.TroopsKilled:
                    Text.SetLocalizedValue("forms-allianceMissionForm-introText-killTroops");
                    break;
                case AllianceMissionStatsType.EmittersCaptured:
                    Text.SetLocalizedValue("forms-allianceMissionForm-introText-captureEmitter");
                    break;
                // Other mission types leave `Text` unchanged.
                default:
                    return;
            }
        }

        /// <summary>
        /// Closes the form synchronously first, then opens the items form on the misc category only
        /// when rewards were given.
        /// </summary>
        public void OnComplete()
        {
            AppViewModel.Forms.CloseSync();

            if (HasReward)
                AppViewModel.Forms.Open(FormType.MyItemsForm,
                                        new MyItemsBaseContext.State(Categories.MiscItems));
        }
    }
}
