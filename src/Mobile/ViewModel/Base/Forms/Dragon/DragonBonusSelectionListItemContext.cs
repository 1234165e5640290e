/*
 * Fills one list row for choosing a dragon ability. On top of the base row data, it records
 * whether the row is first, the activation price of that single ability and the selection
 * callback. For abilities that grant troops instantly, it also sets the name of the granted troop
 * type. Set must run before OnSelectCallback, because Set copies the callback from the state.
 */
namespace Assets.Mobile.ViewModel.Base.Forms.Dragon
{
    using Assets.Core.Dependencies.Logging;
    using Assets.Core.Model.Gameplay;
    using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
    using Assets.Core.Model.Gameplay.Dragon.Data;
    using Assets.Core.Model.Gameplay.Static;
    using Assets.Core.ViewModel.Common.Contextes;
    using Assets.Core.ViewModel.Common.Contextes.Core;
    using System;
    using System.Linq;
    using System.Reflection;

    public class DragonBonusSelectionListItemContext : DragonBonusListItemContext,
        ISettableContext2<DragonBonusSelectionListItemContext.SelectionState>
    {
        public Action<DragonBonusSelectionListItemContext> OnSelect;
        public readonly DragonResourcesContext ActivationPrice = new DragonResourcesContext();
        public readonly BoolProperty IsSelected = new BoolProperty();
        public readonly BoolProperty IsLocked = new BoolProperty();
        public readonly StringProperty TroopName = new StringProperty();
        public readonly BoolProperty IsFirst = new BoolProperty();

        /// <summary>
        /// Extra input for a row: IsFirst is fixed at construction and is true only for index 0,
        /// while OnSelect is assigned by whoever builds the state.
        /// </summary>
        public class SelectionState : State
        {
            public readonly bool IsFirst;
            public Action<DragonBonusSelectionListItemContext> OnSelect;
            public SelectionState(int index)
            {
                IsFirst = index == 0;
            }
        }
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public void Set(UserReadGuard user, SelectionState state)
        {
            // A null state returns before the base Set, so every property keeps its previous
            // value.
            if (state == null)
            {
                return;
            }
            base.Set(user, state);
            IsFirst.Set(state.IsFirst);
            // Finds the user's ability by TypeId; a null ability list or no match gives null,
            // which SetTroopName treats as nothing to show.
            var ability = user.Dragon.Abilities?.FirstOrDefault(ab => ab.TypeId == state.TypeId);
            SetTroopName(ability, state);

            // The price covers this one ability alone, not the whole selection.
            ActivationPrice.Set(user.Dragon.GetActivationPrice(new[] { state.TypeId }));
            OnSelect = state.OnSelect;
        }

        private void SetTroopName(Ability ability, SelectionState state)
        {
            if (ability == null ||
                ability.AbilityType.EffectTypeId != AbilityEffectTypeId.TroopsInstantly)
            {
                return;
            }

            // A forced level from the state wins over the ability's own construction level. Levels
            // are 1-based, so level 3 reads LevelInfos[2], and a table with only 2 entries logs an
            // error instead.
            var level = state.LevelInfoByForce ?? ability.ConstructionInfo.Level;
            if (ability.AbilityType.LevelInfos.Count < level)
            {
                Log.Error("Level is out of levelInfos");
                return;
            }

            var levelInfo = ability.AbilityType.LevelInfos[level - 1];
            if (levelInfo.Bonus == null || levelInfo.Bonus.Troops == null || levelInfo.Bonus.Troops.CountByType == null)
            {
                Log.Error("Troops bonus is null");
                return;
            }
            // Only the first troop type in the bonus map is used; an empty map yields the default
            // key 0, which is reported as no troops bonus.
            var typeId = levelInfo.Bonus.Troops.CountByType.FirstOrDefault().Key;
            if (typeId == 0)
            {
                Log.Error("No troops bonus");
                return;
            }

            var troopType = StaticData.GetObjectType(typeId);
            if (troopType == null)
            {
                Log.Error("SceneObjectType isn't found");
                return;
            }
            TroopName.Set(troopType.Name);
        }

        /// <summary>
        /// Invokes the handler copied in Set with this row; does nothing before Set or when the
        /// state carried no handler.
        /// </summary>
        public void OnSelectCallback()
        {
            if (OnSelect != null)
            {
                OnSelect(this);
            }
        }
    }
}
