/*
 * Shows quest info for raid-location quests and handles its single button. Refresh lists the
 * user's open raid locations at the quest's demanded level, remembers that level and whether any
 * location was found, and picks the button text. OnClick reuses those two fields, so it acts on
 * the result of the last refresh. A completed quest opens a matching battle report or the military
 * reports mail tab, and an unfinished quest with no locations opens the radar on its raid
 * locations tab.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Gameplay.Raids.Data;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.Radar;
using Assets.Core.ViewModel;
using Assets.Core.Model.Gameplay.Messages;
using Assets.Mobile.ViewModel.Base.Forms.MailForm;

namespace Assets.Mobile.ViewModel.Base.Forms.Questinfo
{
    public class LocationsQuestContext : QuestBaseContext
    {
        /// <summary>
        /// Set by Refresh and read by OnClick to decide whether the radar should be opened.
        /// </summary>
        private bool _locationsExistence;
        private int _demandedWonLocationLevel;

        public readonly ContextList<RaidLocationContext> RaidLocations = new ContextList<RaidLocationContext>();
        public readonly StringProperty ButtonText = new StringProperty();

        public LocationsQuestContext(UserRef<QuestState> state) : base(state) { }

        protected override void Refresh(UserReadGuard user)
        {
            base.Refresh(user);

            var questState = QuestStateRef.Get(user);
            var byRaids = user.Quests.GetCompletionByRaidLocation(questState);

            if (byRaids == null) { return; }

            RaidLocations.Set(user, GetLocationContexts(user, questState, byRaids));
            _demandedWonLocationLevel = byRaids.MaxDemandedWonLocationLevel;

            _locationsExistence = RaidLocations != null && RaidLocations.Count > 0;

            // Only the final location gets the last-in-list flag; an empty list sets none.
            if (_locationsExistence)
            {
                RaidLocations.List.ElementAt(RaidLocations.Count - 1).IsLastInList.Set(true);
            }

            ButtonText.Set(GetLocationQuestButtonText(questState.StateId == QuestStateId.Completed, _locationsExistence));
        }

        private static string GetLocationQuestButtonText(bool isCompleted, bool locationsExistance)
        {
            // Completed quests always get the reports label; an unfinished quest with locations
            // gets an empty text.
            if (isCompleted)
            {
                return Localizer.Instance.Localize("forms-questInfo-openmilitaryReports");
            }

            if (!locationsExistance)
            {
                return Localizer.Instance.Localize("forms-questInfo-openEagleNest");
            }

            return string.Empty;
        }

        private static IEnumerable<RaidLocation> GetLocationContexts(UserReadGuard user, QuestState questState, QuestCompletionRaidLocation byRaids)
        {
            // A level of -1 or a completed quest yields no locations.
            if (questState.StateId == QuestStateId.Completed || byRaids == null || user.Raids == null
                || user.Raids.Locations == null || byRaids.MaxDemandedWonLocationLevel == -1)
            {
                yield break;
            }

            foreach (var location in user.Raids.Locations)
            {
                // Closed locations and locations at another level are skipped.
                if (location.Level != byRaids.MaxDemandedWonLocationLevel || location.Closed)
                {
                    continue;
                }

                yield return location;
            }
        }

        private void OpenReport()
        {
            long? messageId = null;

            using (var user = AppModel.ReadUser())
            {
                // Takes the first location at the demanded level that has a military report whose
                // battle result names it; reports without a battle result are filtered out first.
                foreach (var location in user.Raids.Locations.Where(r => r.Level == _demandedWonLocationLevel))
                {
                    var message = user.Messages.Repository
                        .GetReports(AdviserTypeId.Military)
                        .Where(m => m.Body.BattleResult != null)
                        .FirstOrDefault(r => r.Body.BattleResult.SectorUserId == location.Id);

                    if (message == null)
                    {
                        continue;
                    }

                    messageId = message.Header.Id;
                    break;
                }
            }

            // Forms are opened only after the read guard has been disposed.
            if (messageId != null)
            {
                AppViewModel.Forms.Open(FormType.BattleResultForm, new BattleResultContext.State { MessageId = messageId.Value });
                return;
            }

            AppViewModel.Forms.Open(FormType.MailForm, new MailBaseContext.State(MailBaseContext.Tab.MilitaryReports));
        }

        private static void OpenEagleNest()
        {
            AppViewModel.Forms.Open(FormType.RadarForm, new RadarContext.State(RadarContext.Tab.RaidLocations));
        }

        public void OnClick()
        {
            if (QuestStateRef.IsNull) { return; }

            QuestState state;

            using (var user = AppModel.ReadUser())
            {
                // The state is read inside its own read guard, which is disposed before any form
                // opens.
                state = QuestStateRef.Get(user);
            }

            if (state.StateId == QuestStateId.Completed)
            {
                OpenReport();
                return;
            }

            // An unfinished quest that already has locations does nothing on click.
            if (!_locationsExistence)
            {
                OpenEagleNest();
            }
        }
    }
}
