/*
 * Decides whether a unit type can be bought and, if not, why, filling the properties a unit info
 * view binds to. Set is the entry point. It clears the required list, reads the type's missing
 * prerequisites from the user's buying data and, depending on the purchase source, runs a
 * prerequisite check, a level and daily-limit check, or both. The two private checks share and
 * overwrite the Level text, RequiredItems, its count, ShowRequired and the Mode field, so the last
 * check to run decides the final Mode.
 */
namespace Assets.Mobile.ViewModel.Base.Forms.UnitInfo
{
    using System.Linq;

    using Assets.Core.Model.Common.Localization;
    using Assets.Core.Model.Gameplay;
    using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
    using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
    using Assets.Core.Model.Gameplay.Static;
    using Assets.Core.Model.Gameplay.Users;
    using Assets.Core.ViewModel.Common.Contextes;
    using Assets.Core.ViewModel.Common.Contextes.Core;
    using Assets.Mobile.ViewModel.Base.Controls;

    public class UnitRequiredObjectsContext : SimpleContext
    {
        /// <summary>
        /// The required items.
        /// </summary>
        public readonly ContextList<RelatedObjItemContext> RequiredItems = new ContextList<RelatedObjItemContext>();

        /// <summary>
        /// The level.
        /// </summary>
        public readonly StringProperty Level = new StringProperty();

        /// <summary>
        /// The show required.
        /// </summary>
        public readonly BoolProperty ShowRequired = new BoolProperty();

        /// <summary>
        /// The required items count.
        /// </summary>
        public readonly IntProperty RequiredItemsCount = new IntProperty();

        private UnitInfoContext.UnitInfoFormMode _mode;

        /// <summary>
        /// Gets Mode.
        /// </summary>
        public UnitInfoContext.UnitInfoFormMode Mode
        {
            get
            {
                return this._mode;
            }
        }

        public void Set(UserReadGuard user, SceneObjectType type, UnitInfoContext.UnitSource source = UnitInfoContext.UnitSource.Default)
        {
            // A unit counts as an attack unit only when its troops info carries support
            // parameters. On the black market this selects the strategy-troops minimum level and
            // daily limit instead of the regular troop settings.
            var isAttackUnit = type.TroopsInfo.SupportParameters != null;
            this.RequiredItems.Clear();
            var buyable = user.Buying.GetBuyingObject(type).Buyable;
            // A null missing list becomes an empty one, so the prerequisite check sees zero items
            // and hides the required section.
            var requiredItems = buyable.MissingObjects != null ? user.Buying.GetBuyingObject(type).Buyable.MissingObjects.ToList() : new System.Collections.Generic.List<RequiredObject>();

            switch (source)
            {
                case UnitInfoContext.UnitSource.BlackMarket:
                    // Hidden first, because the level check turns it back on when the user's level
                    // is too low.
                    this.ShowRequired.Set(false);
                    if (isAttackUnit)
                    {
                        AbilityPurchaseByLevel(user.Experience.Level, user.BlackMarket.StrategyTroopsPurchasesCount, StaticData.Current.BlackMarketData.StrategyTroopsMinimalUserLevel, StaticData.Current.BlackMarketData.StrategyTroopsPurchasesDailyLimit);
                    }
                    else
                    {
                        // Both checks run in this order, so the level and limit check overwrites
                        // the Mode set by the prerequisite check. For example, missing
                        // prerequisites give SomeMissing, and then a high enough level under the
                        // daily limit turns that into CanBuy.
                        AbilityPurchaseByTech(user, requiredItems, type);
                        AbilityPurchaseByLevel(user.Experience.Level, user.BlackMarket.TroopsPurchasesCount, StaticData.Current.BlackMarketData.TroopsMinimalUserLevel, StaticData.Current.BlackMarketData.TroopsPurchasesDailyLimit);
                    }

                    break;
                case UnitInfoContext.UnitSource.Default:
                case UnitInfoContext.UnitSource.Quest:
                    AbilityPurchaseByTech(user, requiredItems, type);
                    break;
                case UnitInfoContext.UnitSource.NonBuyingSource:
                    this.ShowRequired.Set(false);
                    break;
            }
        }

        /// <summary>
        /// Checks the minimum level first, then the daily purchase count. For example, level 8
        /// against a minimum of 10 shows the level message with 10 and gives SomeMissing. Level 12
        /// with 5 purchases against a limit of 5 gives DayPurchaseLimitReached, and level 12 with 3
        /// purchases gives CanBuy.
        /// </summary>
        private void AbilityPurchaseByLevel(int userLevel, int currentPurchaseCount, int buyingLevel, int purchaseLimit)
        {
            if (userLevel < buyingLevel)
            {
                this.Level.Set($"{Localizer.Instance.Localize("forms-unitInfo-notEboughLevelForStrategistPurchase")} {buyingLevel}");
                this._mode = UnitInfoContext.UnitInfoFormMode.SomeMissing;
                this.ShowRequired.Set(true);

                // The required list gets a single entry holding the level number itself rather
                // than a required object.
                System.Collections.Generic.ICollection<long> normalizeRequiredItems = new System.Collections.Generic.List<long>
                                                                                  {
                                                                                      buyingLevel
                                                                                  };
                this.RequiredItems.Set(normalizeRequiredItems);
                this.RequiredItemsCount.Set(this.RequiredItems.Count);
            }
            else if (currentPurchaseCount >= purchaseLimit)
            {
                this.Level.Set(Localizer.Instance.Localize("forms-unitInfo-dailyPurchaseLimitReached"));
                this._mode = UnitInfoContext.UnitInfoFormMode.DayPurchaseLimitReached;
            }
            else
            {
                this._mode = UnitInfoContext.UnitInfoFormMode.CanBuy;
            }
        }

        private void AbilityPurchaseByTech(UserReadGuard user, System.Collections.Generic.ICollection<RequiredObject> requiredItems, SceneObjectType type)
        {
            this.ShowRequired.Set(requiredItems.Count != 0);

            if (this.ShowRequired)
            {
                this.RequiredItems.Set(user, RequiredObjectsContext.GetRequiredObjList(requiredItems));
                this.RequiredItemsCount.Set(this.RequiredItems.Count);
                this._mode = UnitInfoContext.UnitInfoFormMode.SomeMissing;
            }
            else
            {
                // For these four type ids, when no prerequisites are missing, a level-only check
                // runs against the first level entry's required user level.
                if (type.Id == 45
                    || type.Id == 46
                    || type.Id == 47
                    || type.Id == 48)
                {
                    // Expects LevelInfos to hold at least one entry. A null entry or a missing
                    // required level yields 0, which passes the level check.
                    var info = type.SaleableInfo.LevelInfos[0];
                    int level = info != null && info.RequiredUserLevel.HasValue ? info.RequiredUserLevel.Value : 0;
                    // A purchase count of 0 against a limit of 1 means the daily-limit branch
                    // cannot trigger here, so the outcome is either SomeMissing for a low level or
                    // CanBuy.
                    this.AbilityPurchaseByLevel(user.Experience.Level, 0, level, 1);
                }
                else
                {
                    this._mode = UnitInfoContext.UnitInfoFormMode.CanBuy;
                }
            }
        }
    }
}
