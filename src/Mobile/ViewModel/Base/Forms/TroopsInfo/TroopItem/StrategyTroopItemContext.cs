/*
 * Works out how far a strategy troop type's support groups are filled and what bonus that gives,
 * for one unit type and troop count, and publishes the results as bindable properties. Set stores
 * the scene object type and a count, then the private Refresh asks the user's troops for the
 * filled support groups and the maximum bonus. From those it derives the capacity, the fill ratio
 * and a capped current bonus. The public Refresh recalculates with the last stored count.
 * UpdateCount only replaces that count, so the new value shows up at the next Refresh.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;
using JetBrains.Annotations;

namespace Assets.Mobile.ViewModel.Base.Forms.TroopsInfo.TroopItem
{
    public class StrategyTroopItemContext : SimpleContext
    {
        [CanBeNull] private SceneObjectType _soType;
        private long _count;
        public readonly StringProperty Capacity = new StringProperty();
        public readonly LongProperty MaxCapacity = new LongProperty();
        public readonly FloatProperty SupportGroupCapacityVal = new FloatProperty();
        public readonly StringProperty MaxBonus = new StringProperty();
        public readonly StringProperty CurrentBonus = new StringProperty();

        public double CurrBonus { get; private set; }

        public void Set(UserReadGuard user, Params data, TroopsCount count)
        {
            _soType = data.SoType;
            // A missing total count is treated as zero troops, which gives zero capacity and a
            // zero fill ratio.
            Refresh(user, data.SupportGroupTroops,
                (count.TotalCount != null ? count.TotalCount.Value : 0));
        }

        private void Refresh(UserReadGuard user, Dictionary<int, long> supportGroupTroops, long troopsCount)
        {
            // Until Set has given a type, every Refresh returns here and leaves all properties as
            // they were, including the stored count.
            if (_soType == null)
                return;

            _count = troopsCount;

            var filledSupportGroups = user.Troops.GetStrategyExistingSupportGroup(_soType, supportGroupTroops, _count);
            var maxBonus = user.Troops.GetStrategyMaxBonus(_soType, _count);
            var bonus = TroopsItemHelper.GetStrategyBonus(user, filledSupportGroups, _soType, maxBonus);

            // Capacity grows linearly with troop count: a per-unit capacity of 5 with 4 troops
            // gives a maximum of 20.
            var maxCapacity = _soType.TroopsInfo.SupportParameters.Capacity * _count;
            var supportGroupCount = TroopsItemHelper.GetSupportGroupCount(filledSupportGroups);

            MaxCapacity.Set(maxCapacity);
            Capacity.Set(supportGroupCount);
            // The fill ratio is filled groups over maximum capacity, e.g. 8 of 20 gives 0.4. The
            // zero check keeps an empty count from dividing by zero.
            SupportGroupCapacityVal.Set(maxCapacity != 0 ? (float)supportGroupCount / (float)maxCapacity : 0);

            // The helper's bonus can exceed the per-count maximum, so it is capped: a bonus of 12
            // against a maximum of 10 shows 10.
            CurrBonus = Math.Min(bonus, maxBonus);
            CurrentBonus.SetFormat("{0} {1}", Localizer.Instance.Localize("forms-troopsSending-strategyTroop-bonus"), CurrBonus);
            MaxBonus.Set(maxBonus);
        }

        public void Refresh(UserReadGuard user, Dictionary<int, long> supportGroupTroops)
        {
            Refresh(user, supportGroupTroops, _count);
        }

        /// <summary>
        /// The slider sends this when its selected value changes. It stores the count without
        /// recalculating, and the next public Refresh uses it.
        /// </summary>
        public void UpdateCount(int val)
        {
            _count = val;
        }

        public struct Params
        {
            public SceneObjectType SoType;
            public Dictionary<int, long> SupportGroupTroops;
        }
    }
}
