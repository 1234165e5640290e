/*
 * Fills one row of a dragon ability's prerequisite list from a RequiredAbility: the required
 * ability's id, name and level. When the row is used, it opens the info form for that required
 * ability.
 */
using Assets.Core.Model;
using Assets.Core.Model.Gameplay.Dragon.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Navigation;

namespace Assets.Mobile.ViewModel.Base.Forms.Dragon
{
    public class DragonAbilityRequiredItemContext : SimpleContext, ISettableContext<RequiredAbility>
    {
        public readonly IntProperty AbilityId = new IntProperty();
        public readonly IntProperty Level = new IntProperty();
        public readonly StringProperty Name = new StringProperty();

        public DragonAbilityRequiredItemContext()
        {
        }

        public void Set(RequiredAbility requiredAbility)
        {
            // An ability type that static data does not know leaves the row's fields unchanged.
            var abilityType = StaticData.Current.DragonAbilitiesData.GetAbilityType(requiredAbility.AbilityTypeId);
            if(abilityType == null)
            {
                return;
            }

            AbilityId.Set(requiredAbility.AbilityTypeId);
            Name.Set(abilityType.Name);
            Level.Set(requiredAbility.RequiredLevel);
            
        }

        public void OnOpenRequired()
        {
            // OpenPreviousAfterResearch makes the opened form go back to the previous form when it
            // closes, instead of just closing.
            AppViewModel.Forms.Open(FormType.DragonAbilityInfoForm, new DragonAbilityInfoContext.State { TypeId = AbilityId.Value, OpenPreviousAfterResearch = true });
        }
    }
}
