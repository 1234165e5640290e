using System;
using System.Linq;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls.TrophyItems;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.Tournaments
{
    /// <summary>
    /// One reward track of a tournament: the reward reached so far (or the first one to reach), the
    /// next steps towards the following rewards, and whether it is a choice among several tracks.
    /// </summary>
    public class TournamentTrophyItemContext : TournamentTrophyItemContextBase
    {
        public readonly ContextList<TournamentTrophyStepContext> Steps = new ContextList<TournamentTrophyStepContext>();

        public override void Set(UserReadGuard user, Params value)
        {
            var item = value.TournamentRewardItem;
            UserPrize reward;
            int stepIndex;
            TournamentRewardHelper.GetCurrentRewardItem(item, value.CollectedPoints, out reward, out stepIndex);

            // The track's bonus id is its rewards' id; choosing the track reports it.
            var firstStep = item != null && item.Steps != null ? item.Steps.FirstOrDefault(s => s.Reward != null) : null;
            BonusId = firstStep != null ? firstStep.Reward.BonusesId : 0;

            var trophy = new TrophyItemRegularContext();
            trophy.Set(user, TournamentRewardHelper.GetCurrentGeneralInfoTrophy(user, item, reward));
            Trophy.SetValue(trophy);

            GroupFrameVisibility.Set(value.IsOptionalTrophy);
            IsSelected.Set(value.IsSelected);
            IsFirstInOptionalGroup.Set(value.IsFirstInOptionalGroup);
            // The "or" label sits between the tracks of a choice.
            ShowOrLabel.Set(value.IsFirstInOptionalGroup);
            BonusCoefficient.Set(value.BonusScaleCoef);
            TrophyScaleTypeId.Set(value.BonusScaleCoef > 1 ? 0 : 1);

            // An earned track shows no steps; otherwise at most MaxBonusStepsAmount from the
            // current one on.
            var stepsCount = item != null && item.Steps != null ? item.Steps.Count : 0;
            var steps = value.IsEarnedTrophy ? null : TournamentRewardHelper.GetTrophyStepsParams(item, value.CollectedPoints, stepIndex, value.BonusScaleCoef);
            Steps.Set(user, steps != null ? steps.Take(MaxBonusStepsAmount).ToList() : null);
            StepsText.SetFormat("{0}/{1}", Math.Min(stepIndex, stepsCount), stepsCount);
        }

        public override TournamentTrophyItemContextBase AddOnSelectBonusHandler(Action<int> handler)
        {
            OnSelectBonus += handler;
            return this;
        }

        public override TournamentTrophyItemContextBase AddOnHighlightHandler(Action handler)
        {
            OnHighlight += handler;
            return this;
        }
    }
}
