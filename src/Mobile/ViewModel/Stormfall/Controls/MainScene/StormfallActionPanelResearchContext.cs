/*
 * Extends the research action panel with a dragon ability. The panel holds one item per research
 * worker, and Subscribe adds dragon change events to the base subscriptions. Refresh stores
 * whether dragon abilities apply, and GetNearest returns the in-progress dragon ability instead of
 * the base result when it finishes sooner. GetBage counts busy workers against unlocked workers,
 * adding the dragon ability as one more slot when it applies.
 */
using System.Linq;
using Assets.Core.Model.Common.Data;
using Assets.Core.Model.Gameplay.Dragon.Data;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls.ActionPanel;
using Assets.Mobile.ViewModel.Stormfall.Controls.ActionPanel;

namespace Assets.Mobile.ViewModel.Stormfall.Controls.MainScene
{
    public class StormfallActionPanelResearchContext : ActionPanelResearchContext
    {
        public readonly ActionPanelDragonAbilitiesContext DragonAbilities = new ActionPanelDragonAbilitiesContext(DragonType.Stormfall);
        public readonly BoolProperty IsDragonAbilityExists = new BoolProperty();

        protected override void Initialize(Assets.Core.Model.Gameplay.UserReadGuard user)
        {
            // Passes only worker indices, so three workers yield items 0, 1 and 2.
            Items.GetSetter(user.Researchers.Workers.Select((item, index) => index)).Set<StormfallActionPanelResearchItemContext>();
        }

        protected override void Subscribe(Assets.Core.Model.Gameplay.UserReadGuard user)
        {
            base.Subscribe(user);

            Subscriber.Enable(user.Dragon.OnChanged);
        }

        protected override void Refresh(Core.Model.Gameplay.UserReadGuard user)
        {
            base.Refresh(user);

            // Requires both the dragon feature flag and HasActiveBuilding with these arguments.
            IsDragonAbilityExists.Set(Assets.Core.Model.AppModel.Settings.Features.Dragon.Enabled && user.Sector.HasActiveBuilding(1000, 1, 1));
        }

        protected override ProgressInfo GetNearest(Assets.Core.Model.Gameplay.UserReadGuard user)
        {
            var constructionInfo = base.GetNearest(user);

            var dragonAbility = user.Dragon.Abilities.FirstOrDefault(ab => ab.ConstructionInfo != null && ab.ConstructionInfo.IsInProgress);
            // The dragon ability wins only with strictly less time left, so a tie keeps the base
            // result, which is read through GetLeftTime without a null check.
            if (dragonAbility != null && dragonAbility.ConstructionInfo != null && dragonAbility.ConstructionInfo.LeftTime < constructionInfo.GetLeftTime())
            {
                return new ConstructionProgressInfo(dragonAbility.ConstructionInfo);
            }

            return constructionInfo;
        }

        protected override string GetBage(Assets.Core.Model.Gameplay.UserReadGuard user)
        {
            var searchingCnt = 0;
            var total = 0;

            // Busy workers count as researching and every worker not Locked counts toward the
            // total; for example, one Busy, one Locked and one in another state give "1/2".
            foreach (var worker in user.Researchers.Workers)
            {
                if (worker.State == WorkerInfo.WorkerState.Busy)
                {
                    searchingCnt++;
                }

                if (worker.State != WorkerInfo.WorkerState.Locked)
                {
                    total++;
                }
            }

            // Uses the value stored by the latest Refresh, not a fresh check.
            if (IsDragonAbilityExists)
            {
                total++;

                // Only the first in-progress ability is looked at, so the dragon adds at most one
                // to each count.
                var dragonAbility = user.Dragon.Abilities.FirstOrDefault(ab => ab.ConstructionInfo != null && ab.ConstructionInfo.IsInProgress);
                if (dragonAbility != null && dragonAbility.ConstructionInfo != null && dragonAbility.ConstructionInfo.IsInProgress)
                {
                    searchingCnt++;
                }
            }

            return string.Format("{0}/{1}", searchingCnt, total);
        }
    }
}
