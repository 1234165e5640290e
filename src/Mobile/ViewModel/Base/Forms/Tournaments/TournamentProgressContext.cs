/*
 * Fills the tournament progress panel from a quest state: collected points, the multiplier scale
 * with its range markers, the explanatory texts, a display state id and the user's alliance
 * emblem. Set does this in one pass and returns early when the quest or its tournament completion
 * data is missing. Separately, a normalized refresh is enabled in Subscribe only for trial
 * alliance members. It updates the time left in the trial and switches itself off once trial
 * membership ends. TournamentProgressItemContext is the row bound for each threshold of the scale.
 */
using System;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Notes;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Gameplay.Users.Notes;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Forms.Embassy;
using Assets.Mobile.ViewModel.Base.Forms.Embassy.Emblem;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.Tournaments
{
    public class TournamentProgressContext : RefreshableContext, ISettableContext2<QuestState>
    {
        public readonly DoubleProperty TotalCollected = new DoubleProperty();
        public readonly DoubleProperty MaxPointsValue = new DoubleProperty();
        public readonly DoubleProperty ProgressValue = new DoubleProperty();
        public readonly DoubleProperty BonusScaleCoef = new DoubleProperty();

        public readonly StringProperty DescriptionText = new StringProperty();
        public readonly StringProperty AdditionalWarning = new StringProperty();
        public readonly StringProperty TraineeTimer = new StringProperty();
        public readonly IntProperty StateId = new IntProperty();
        public readonly BoolProperty MultiplierVisibility = new BoolProperty();

        public readonly AllianceEmblemContext AllianceEmblem = new AllianceEmblemContext();
        public readonly ContextList<TournamentProgressItemContext> RangeItemsList = new ContextList<TournamentProgressItemContext>();


        protected override void Subscribe(UserReadGuard user)
        {
            if (user.Alliance.UserIsTrial) Subscriber.EnableOnNormalized();
        }

        protected override void RefreshOnNormalized(UserReadGuard user)
        {
            // Turns the normalized refresh off once the user is no longer a trial member, so the
            // timer stops updating.
            if (!user.Alliance.UserIsTrial)
            {
                Subscriber.DisableOnNormalized();
                return;
            }

            // Remaining time is the expected finish date minus local DateTime.Now; the timer keeps
            // its old text when no date is known.
            if (user.Alliance.UserTrialFinishExpectedDate != null)
                TraineeTimer.Set(FormatHelper.GetDateTimeString(
                    user.Alliance.UserTrialFinishExpectedDate.Value - DateTime.Now, DateFormatModes.Full));
        }

        public void Set(UserReadGuard user, QuestState questState)
        {
            if (questState == null) return;
            var quest = user.Quests[questState.QuestId];
            if (quest == null || questState.Completions == null || questState.Completions[0].Tournament == null)
                return;

            var completion = questState.Completions[0].Tournament;

            Scale<long, double> multiplier;
            long collectedPoints;

            // The helper yields both the scale and the collected points. A null scale leaves
            // progress unset, and the multiplier is then hidden.
            TournamentHelper.GetMultiplierAndCollectedPoints(quest, completion, questState, out multiplier,
                out collectedPoints);
            SetMultiplierProgress(multiplier, collectedPoints);

            var isMultiplierExist = multiplier != null;
            var pointsToBonusCoeff = TournamentHelper.GetPointsToBonusCoeff(multiplier, collectedPoints);

            BonusScaleCoef.Set(pointsToBonusCoeff);

            var displayState = TournamentHelper.GetTournamentInfoDisplayState(user, quest, questState);
            StateId.Set((int) displayState);

            DescriptionText.Set(TournamentHelper.GetMultiplierProgressExplanationText(pointsToBonusCoeff,
                isMultiplierExist, quest, questState, displayState));
            AdditionalWarning.Set(TournamentHelper.GetAdditionalUserWarningText(displayState));
            // The multiplier is shown only when a scale exists and the display state is not
            // NotInAlliance.
            MultiplierVisibility.Set(isMultiplierExist &&
                                     displayState != TournamentMultiplierDisplayState.NotInAlliance);
            SetAllianceAvatar(user);
        }

        /// <summary>
        /// Scale keys are point thresholds, and the last one is used as the maximum. Example: with
        /// keys 100, 500 and 1000 and 1200 points collected, TotalCollected is 1000, while the
        /// progress value and range items still get the uncapped 1200.
        /// </summary>
        private void SetMultiplierProgress(Scale<long, double> multilier, long collectedPoints)
        {
            if (multilier == null) return;
            var bonusScale = multilier.Items;
            // An empty scale gives a maximum of 0, so any positive points display as 0.
            var maxPointsValue = bonusScale.Count > 0 ? bonusScale.Keys[bonusScale.Count - 1] : 0L;
            var totalPoints = collectedPoints <= maxPointsValue ? collectedPoints : maxPointsValue;

            TotalCollected.Set(totalPoints);
            MaxPointsValue.Set(maxPointsValue);

            var values = bonusScale.Keys.ToList();
            ProgressValue.Set(GlobalEventsHelper.GetRangeProgressValue(values, collectedPoints));

            RangeItemsList.Set(TournamentHelper.GetProgressItemParamsList(bonusScale, collectedPoints));
        }

        /// <summary>
        /// The emblem is set only when the user has an alliance, a user note with an alliance id
        /// and a matching alliance note; otherwise the previous emblem stays.
        /// </summary>
        private void SetAllianceAvatar(UserReadGuard user)
        {
            if (user.Alliance == null) return;
            var userNote = AppModel.UserNotes[user.Id];
            if (userNote == null || userNote.AllianceId == null) return;

            var allianceNote = AppModel.AllianceNotes[userNote.AllianceId.Value];
            if (allianceNote == null) return;

            var emblemData = new AllianceEmblemData().Set(allianceNote.Logo, allianceNote.Id);
            AllianceEmblem.Set(emblemData, allianceNote.Name);
        }

        /// <summary>
        /// Opens the embassy form on its alliances tab.
        /// </summary>
        public void OnOpenEmbassyForm()
        {
            AppViewModel.Forms.Open(FormType.EmbassyForm, new EmbassyContext.State { TabToOpen = EmbassyContext.Tab.Alliances });
        }
    }


    /// <summary>
    /// Binds one threshold row, passing its state and position enums as ints for the view.
    /// </summary>
    public class TournamentProgressItemContext : SimpleContext, ISettableContext<TournamentProgressItemContext.Params>
    {
        public readonly StringProperty RangeValue = new StringProperty();
        public readonly StringProperty PointsValue = new StringProperty();
        public readonly IntProperty ProgressItemStateId = new IntProperty();
        public readonly IntProperty PositionTypeId = new IntProperty();

        public class Params
        {
            public double RangeValue;
            public double PointsValue;
            public ProgressItemState State;
            public ProgressItemPositionType PositionType;
        }

        public void Set(Params data)
        {
            RangeValue.Set(data.RangeValue);
            PointsValue.Set(data.PointsValue);
            ProgressItemStateId.Set((int) data.State);
            PositionTypeId.Set((int) data.PositionType);
        }
    }
}
