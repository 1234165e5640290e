/*
 * Fills the display properties of one tournament trophy step from a Params record: the point
 * strings, the progress percent, a scale type flag and a single trophy item context. Set stops at
 * once when Bonuses is null, so every property keeps the value it held before. Otherwise it
 * derives a received flag from collected and required points, and that flag drives both the
 * collected-points text and whether the percent is refreshed.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Controls.TrophyItems;
using Assets.Mobile.ViewModel.Base.Forms.Questinfo;
using static Assets.Mobile.ViewModel.Base.Forms.Questinfo.Trophies;
using Assets.Mobile.ViewModel.Base.Helpers;
using System.Linq;

namespace Assets.Mobile.ViewModel.Base.Forms.Tournaments
{
    public class TournamentTrophyStepContext : SimpleContext, ISettableContext2<TournamentTrophyStepContext.Params>
    {
        #region Fields

        public readonly StringProperty CollectedPointsAmount = new StringProperty();
        public readonly FloatProperty CollectedPointsPercent = new FloatProperty();

        public readonly BoolProperty IsCurrentStep = new BoolProperty();
        public readonly IntProperty TrophyScaleTypeId = new IntProperty();
        public readonly StringProperty RequiredPointsAmount = new StringProperty();
        public readonly StringProperty CurrentPointsAmount = new StringProperty();
        public readonly VariableContext<TrophyStepItemContext> Trophy = new VariableContext<TrophyStepItemContext>(null);

        #endregion Fields

        #region Methods

        public virtual void Set(UserReadGuard user, Params data)
        {
            if (data.Bonuses == null)
            {
                return;
            }

            // A coefficient above 1 selects type 0 and anything else selects 1; for example 1.5
            // gives 0, while 1.0 or 0.8 gives 1.
            TrophyScaleTypeId.Set(data.BonusScaleCoef > 1 ? 0 : 1);

            IsCurrentStep.Set(data.IsCurrentStep);

            // The helper compares collected with required points, and the same flag is reused
            // below for the text and the percent update.
            bool isRewardReceived = GlobalEventsHelper.IsRewardReceived(data.CollectedPoints, data.RequiredPoints);
            CollectedPointsAmount.Set(GlobalEventsHelper.GetCollectedPointsString(isRewardReceived, data.CollectedPoints, data.RequiredPoints));
            RequiredPointsAmount.Set(FormatHelper.FormatNumber(data.RequiredPoints));
            // Zero or negative collected points show as an empty string rather than a formatted
            // zero.
            CurrentPointsAmount.Set(data.CollectedPoints > 0 ? FormatHelper.FormatNumber(data.CollectedPoints) : string.Empty);
            // Once the reward counts as received, the percent is not written here and keeps
            // whatever value an earlier Set or the initial state left.
            if (!isRewardReceived)
            {
                CollectedPointsPercent.Set(GlobalEventsHelper.GetCollectedPointsPercent(data.CollectedPoints, data.RequiredPoints));
            }

            var trophies = new TrophyStepItemContext();
            // Only the first context the helper yields is used; if it yields none, trophyParams is
            // null and is still passed to trophies.Set.
            Parameters trophyParams = TrophiesHelper.GetTrophyItemContexts(
                user,
                data.Bonuses,
                new TrophiesHelper.MakerParams()
                {
                    ValueFormatRequired = true
                })
                .FirstOrDefault();
            trophies.Set(user, trophyParams);
            // Each Set call builds a fresh item context and replaces the previous one.
            Trophy.SetValue(trophies);
        }

        #endregion Methods

        #region Nested Types

        public class Params
        {
            #region Fields

            public UserPrize Bonuses;
            public double BonusScaleCoef;
            public long CollectedPoints;
            public long RequiredPoints;
            public bool IsCurrentStep;
            #endregion Fields
        }

        #endregion Nested Types
    }
}
