namespace Assets.Mobile.ViewModel.Base.Forms.AllianceCity
{
    using System.Reflection;
    using Controls;

    using Core.Dependencies.Logging;
    using Core.Model.Common.Localization;
    using Core.Model.Gameplay;
    using Core.Model.Gameplay.Alliances.Cities.Data;
    using Core.Model.Gameplay.Alliances.Data;
    using Core.Model.Gameplay.Static;
    using Core.ViewModel.Common.Contextes;
    using Core.ViewModel.Common.Contextes.Core;
    using Core.ViewModel.Common.Misc;
    using Helpers;
    using UnityEngine;

    public class AllianceCityHistoryItemContext : SimpleContext, ISettableContext<AllianceCityHistoryItemContext.State>
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public enum HistorySourceType
        {
            None,
            UserPurchasing,
            Tournament,
            DowngradeReturn,
            CanceledUpgrade,
            AllianceMission,
            TechUpgrade,
            CityUpgrade
        }

        public class State
        {
            public AllianceResourcesHistory.Item HistoryItem;
            public AllianceResourceType ResourceType;
        }

        public readonly UserNoteContext User = new UserNoteContext();
        public readonly StringProperty ResourceCount = new StringProperty();
        public readonly BoolProperty IsIncome = new BoolProperty();
        public readonly IntProperty SourceType = new IntProperty();
        public readonly StringProperty Title = new StringProperty();
        public readonly StringProperty TransactionDateTime = new StringProperty();
        public readonly IntProperty TechTypeId = new IntProperty();
        public readonly StringProperty IconUrl = new StringProperty();

        public void Set(State state)
        {
            if (state == null || state.HistoryItem == null)
            {
                Log.Error("Wrong state");
                Title.Set(string.Empty);
                TransactionDateTime.Set(string.Empty);
                TechTypeId.Set(0);
                User.Set(-1);
                ResourceCount.Set(0);
                SourceType.Set(0);
                IconUrl.Set(string.Empty);
                return;
            }

            var localizer = Localizer.Instance;
            var sourceType = HistorySourceType.None;
            var title = string.Empty;
            var technologyTypeId = 0;
            var userId = -1L;
            var iconUrl = string.Empty;
            if (state.HistoryItem.CityUpgrade != null)
            {
                sourceType = HistorySourceType.CityUpgrade;
                userId = state.HistoryItem.CityUpgrade.UserId;
                title = localizer.Localize("forms-allianceCityInfo-history-cityUpgrade");
            }
            else if (state.HistoryItem.CityTechnologyUpgrade != null)
            {
                sourceType = HistorySourceType.TechUpgrade;
                var technologyType = StaticData.Current.AllianceCityData.GetTechnologyType(state.HistoryItem.CityTechnologyUpgrade.TechnologyTypeId);
                if (technologyType == null)
                {
                    Log.Error("SceneObjectType isn't found for technology id");
                }
                else
                {
                    title = localizer.Localize("forms-allianceCityInfo-history-researchedTechnology",
                        technologyType.Name, state.HistoryItem.CityTechnologyUpgrade.ToLevel);
                }

                technologyTypeId = state.HistoryItem.CityTechnologyUpgrade.TechnologyTypeId;
            }
            else if (state.HistoryItem.CityDowngrade != null)
            {
                sourceType = HistorySourceType.DowngradeReturn;
                title = localizer.Localize("forms-allianceCityInfo-history-cityDowngrade");
            }
            else if (state.HistoryItem.MissionBonusObtain != null)
            {
                sourceType = HistorySourceType.AllianceMission;
                title = localizer.Localize(GetAllianceMissionLocalizationKey(state.HistoryItem));
                iconUrl = AllianceMissionsHelper.GetBannerPreviewName(state.HistoryItem.MissionBonusObtain.MissionStatsType);
            }
            else if (state.HistoryItem.QuestBonusObtain != null)
            {
                sourceType = HistorySourceType.Tournament;
                title = state.HistoryItem.QuestBonusObtain.TournamentName;
            }
            else if (state.HistoryItem.ResourcesBuy != null)
            {
                sourceType = HistorySourceType.UserPurchasing;
                title = localizer.Localize(state.ResourceType == AllianceResourceType.Cash
                    ? "forms-allianceCityInfo-history-cashPurchasing"
                    : "forms-allianceCityInfo-history-pointsPurchasing");
                userId = state.HistoryItem.ResourcesBuy.UserId;
            }
            else if (state.HistoryItem.CityCancelUpgrade != null)
            {
                sourceType = HistorySourceType.CanceledUpgrade;
                title = localizer.Localize("forms-allianceCityInfo-history-upgradeCanceling");
            }

            SourceType.Set((int)sourceType);
            Title.Set(title);
            TechTypeId.Set(technologyTypeId);
            User.Set(userId);
            IconUrl.Set(iconUrl);

            var count = (int)(state.ResourceType == AllianceResourceType.Cash ? state.HistoryItem.Resources.Cash : state.HistoryItem.Resources.TechPoints);
            var isIncome = count >= 0;
            IsIncome.Set(isIncome);
            ResourceCount.Set((isIncome ? "+" : "-") + FormatHelper.FormatNumber(Mathf.Abs(count)));
            TransactionDateTime.Set(Localizer.GetLocalDateTimeString(state.HistoryItem.Time, false, " "));
        }

        private string GetAllianceMissionLocalizationKey(AllianceResourcesHistory.Item historyItem)
        {
            switch (historyItem.MissionBonusObtain.MissionStatsType)
            {
                case AllianceMissionStatsType.TroopsTrained:
                    return "forms-allianceCityInfo-history-allianceMission-troopsTrained";
                case AllianceMissionStatsType.RaidLocationsCompleted:
                    return "forms-allianceCityInfo-history-allianceMission-raidLocationsCompleted";
                case AllianceMissionStatsType.ResourcesRobbed:
                    return "forms-allianceCityInfo-history-allianceMission-resourcesRobbed";
                case AllianceMissionStatsType.DailyQuestsCompleted:
                    return "forms-allianceCityInfo-history-allianceMission-dailyQuestsCompleted";
                case AllianceMissionStatsType.TroopsKilled:
                    return "forms-allianceCityInfo-history-allianceMission-troopsKilled";
                case AllianceMissionStatsType.EmittersCaptured:
                    return "forms-allianceCityInfo-history-allianceMission-emittersCaptured";
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }
    }
}
