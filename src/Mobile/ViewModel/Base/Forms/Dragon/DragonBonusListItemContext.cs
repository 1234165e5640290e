/*
 * Fills one slot of a dragon ability list from a State: the slot is locked, empty, or holds the
 * user's ability of the given type. Set picks the slot state. It then either clears the display
 * properties or hands off to SetTypeParams. SetTypeParams reads the ability's type and the
 * level-info entry for the chosen level to fill the name, VIP flag, effect type, tree column and
 * bonus. OnOpenAbility opens the ability info form for the id that was last set.
 */
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Dragon.Data;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Navigation;
using System.Linq;
using System.Reflection;
using IContext = Assets.Core.ViewModel.Common.Contextes.Core.IContext;

namespace Assets.Mobile.ViewModel.Base.Forms.Dragon
{
    public class DragonBonusListItemContext : SimpleContext, ISettableContext2<DragonBonusListItemContext.State>
    {
        #region State
        public class State
        {
            public bool IsLocked;
            public int TypeId;
            /// <summary>
            /// When non-null, this value is shown as the level instead of the ability's built
            /// level.
            /// </summary>
            public int? LevelInfoByForce;
        }
        #endregion

        #region PublicData

        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty SimpleName = new StringProperty();
        public readonly IntProperty Level = new IntProperty();
        public readonly IntProperty AbilityId = new IntProperty();
        public readonly BoolProperty IsVip = new BoolProperty();
        public readonly IntProperty AbilityState = new IntProperty();
        public readonly IntProperty EffectTypeId = new IntProperty();
        public readonly DoubleProperty BonusValue = new DoubleProperty();
        public readonly IntProperty BonusTroopId = new IntProperty();
        public readonly IntProperty TreeNumber = new IntProperty();

        /// <summary>
        /// Stored as int in AbilityState for binding.
        /// </summary>
        public enum DragonAbilityState
        {
            Empty = 0,
            Locked = 1,
            Selected = 2
        }

        #endregion

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public DragonBonusListItemContext()
        {
        }

        #region Override

        public virtual void Set(UserReadGuard user, State state)
        {
            // A null state leaves all previous values in place.
            if (state == null)
                return;

            // A locked slot shows effect type None and cleared values; TreeNumber keeps its
            // previous value.
            if (state.IsLocked)
            {
                AbilityState.Set((int)DragonAbilityState.Locked);
                EffectTypeId.Set((int)AbilityEffectTypeId.None);
                SetDefaultValues();
                return;
            }

            // A null Abilities list gives null here and is treated as an empty slot. The first
            // ability whose TypeId matches is used.
            var selectedAbility = user.Dragon.Abilities?.FirstOrDefault(ab => ab.TypeId == state.TypeId);

            if (selectedAbility == null)
            {
                AbilityState.Set((int)DragonAbilityState.Empty);
                EffectTypeId.Set((int) AbilityEffectTypeId.None);
                SetDefaultValues();
            }
            else
            {
                AbilityState.Set((int)DragonAbilityState.Selected);
                SetTypeParams(selectedAbility, state);
            }
        }

        /// <summary>
        /// Does not touch AbilityState, EffectTypeId or TreeNumber; callers set the first two
        /// themselves.
        /// </summary>
        private void SetDefaultValues()
        {
            Name.Set(string.Empty);
            SimpleName.Set(string.Empty);
            Level.Set(0);
            AbilityId.Set(0);
            IsVip.Set(false);
            BonusValue.Set(0);
            BonusTroopId.Set(0);
        }

        protected void SetTypeParams(Ability ability, State state)
        {
            // Returns after Set has already marked the slot Selected, so every other property
            // keeps its previous value.
            if (ability.AbilityType == null)
            {
                Log.Error("Achtung! AbilityType is null!");
                return;
            }

            var level = state.LevelInfoByForce ?? ability.ConstructionInfo.Level;

            AbilityId.Set(ability.TypeId);
            Name.Set((string)ability.AbilityType.Name);
            // The localization key is built from the type id, for example
            // form-dragonInfo-abilitySimpleName_5 for id 5.
            SimpleName.SetLocalizedValue($"form-dragonInfo-abilitySimpleName_{ability.TypeId}");
            IsVip.Set(ability.AbilityType.GroupId == AbilityGroupId.Vip);
            Level.Set(level);
            EffectTypeId.Set((int)ability.AbilityType.EffectTypeId);
            TreeNumber.Set((int) ability.AbilityType.TreeId); //Colum

            // Levels start at 1 and LevelInfos indexes start at 0, so level 3 reads index 2. Level
            // 0, or a level above the count, logs an error and leaves BonusValue unchanged.
            if (ability.AbilityType.LevelInfos.Count >= level && level > 0)
            {
                var bonus = ability.AbilityType.LevelInfos[level - 1];

                if (bonus.Bonus != null)
                {
                    // For instant troops, the first pair in CountByType supplies both the count
                    // shown and the troop id.
                    if (ability.AbilityType.EffectTypeId == AbilityEffectTypeId.TroopsInstantly)
                    {
                        if (bonus.Bonus.Troops == null || bonus.Bonus.Troops.CountByType.Count == 0)
                        {
                            Log.Error("Troops bonus is null");
                            return;
                        }

                        var bonusTroops = bonus.Bonus.Troops.CountByType.FirstOrDefault();
                        BonusValue.Set(bonusTroops.Value);
                        BonusTroopId.Set(bonusTroops.Key);
                    }
                    else
                        BonusValue.Set(bonus.Bonus.EffectValue);
                }
            }
            else
                Log.Error("Ability level is out of range of LevelInfos list");
        }

        #endregion


        #region Commands

        public void OnOpenAbility()
        {
            // AbilityId is 0 for locked or empty slots, so the form opens with type 0.
            AppViewModel.Forms.Open(FormType.DragonAbilityInfoForm,
                                    new DragonAbilityInfoContext.State
                                      {
                                          TypeId = AbilityId.Value
                                      });
        }

        #endregion
    }
}
