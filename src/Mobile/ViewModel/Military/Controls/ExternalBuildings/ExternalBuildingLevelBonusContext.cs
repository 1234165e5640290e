/*
 * Shows one level bonus of an external building. It gets the computed level parameters from the
 * helper, publishes the bonus type as an int, and then fills only the properties that this type
 * uses.
 */
using Assets.Core.Model.Gameplay.ExternalSlots.ExternalBuildings;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls.TrophyItems;
using Assets.Mobile.ViewModel.Military.Helpers;

#pragma warning disable 169, 649

namespace Assets.Mobile.ViewModel.Military.Controls.ExternalBuildings
{
    public class ExternalBuildingLevelBonusContext : SimpleContext
    {
        public readonly IntProperty BonusType = new IntProperty();
        public readonly StringProperty Value = new StringProperty();
        public readonly StringProperty SecondValue = new StringProperty();
        public readonly IntProperty ResourceTypeId = new IntProperty();
        public readonly TrophyItemMiniContext Item = new TrophyItemMiniContext();
        public readonly ExternalBuildingTroopsBonusesContext TroopsBonus = new ExternalBuildingTroopsBonusesContext();

        public void Set(ExternalBuildingLevelInfo levelInfo)
        {
            var result = ExternalBuildingsHelper.GetLevelParams(levelInfo);

            BonusType.Set((int)result.BonusType);

            // Properties that the current type does not use are not cleared, so they keep values
            // from an earlier Set call; a type not listed here sets only BonusType.
            switch (result.BonusType)
            {
                case ExternalBuildingBonusType.Resource:
                    ResourceTypeId.Set(result.ResourceTypeId);
                    Value.Set(result.Value);
                    break;
                case ExternalBuildingBonusType.Screws:
                    Value.Set(result.Value);
                    SecondValue.Set(result.SecondValue);
                    break;
                case ExternalBuildingBonusType.Robot:
                    Value.Set(result.Value);
                    break;
                case ExternalBuildingBonusType.Items:
                    Value.Set(result.Value);
                    SecondValue.Set(result.SecondValue);
                    // The user guard is held only while the trophy item is filled, because
                    // Item.Set reads user data through it.
                    using (var guard = Assets.Core.Model.AppModel.ReadUserOrUseCurrent()){
                        Item.Set(guard,result.TrophyParams);
                    }
                    break;
                case ExternalBuildingBonusType.TroopsAttack:
                case ExternalBuildingBonusType.TroopsDefence:
                case ExternalBuildingBonusType.TroopsSpeed:
                    // All three troop bonus types pass the raw level info to the troops context
                    // instead of the helper's computed result.
                    TroopsBonus.Set(levelInfo);
                    break;
            }
        }
    }
}
