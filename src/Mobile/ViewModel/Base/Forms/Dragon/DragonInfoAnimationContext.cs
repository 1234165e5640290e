/*
 * Holds the animation state shared by the dragon form's tabs: the loaded unit model, its animation
 * state, and one-shot triggers for hits, misses and criticals. The battle tab calls LoadUnit when
 * the monster changes and Hit after a successful strike. The info tab calls
 * SetDragonAnimationState. AnimationState holds values from either enum as plain ints, so its
 * meaning depends on the unit shown.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.Base.Common.Misc;

namespace Assets.Mobile.ViewModel.Base.Forms.Dragon
{
    /// <summary>
    /// Animation is here, because dragon and monster is common, or they react on common events.
    /// </summary>
    public class DragonInfoAnimationContext : SimpleContext
    {
        #region PublicData

        public readonly IntProperty AnimationState = new IntProperty();

        public readonly TriggerProperty AnimationTrigger = new TriggerProperty();

        /// <summary>
        /// Starts at -1, so the first real model id counts as a change.
        /// </summary>
        public readonly IntProperty UnitModelId = new IntProperty(-1);

        public readonly BoolProperty UnitLoadTrigger = new BoolProperty();

        public readonly TriggerProperty MissTrigger = new TriggerProperty();

        public readonly TriggerProperty CriticalTrigger = new TriggerProperty();

        public readonly IntProperty Damage = new IntProperty();

        public readonly IntProperty Points = new IntProperty();

        public readonly BoolProperty ShowDragon = new BoolProperty();

        public readonly BoolProperty IsPortraitView = new BoolProperty(true);

        #endregion


        #region Builders

        public DragonInfoAnimationContext()
        {
        }

        #endregion


        #region Enums

        public enum DragonAnimationStates
        {
            Idle = 0,
            Attack = 1,
            Hit = 2
        }

        public enum MonsterAnimationStates
        {
            Idle = 0,
            Attack1 = 1,
            Attack2 = 2,
            Hit1 = 3,
            Hit2 = 4,
            Death = 5,
            InstantDeath = 6
        }

        #endregion


        #region Methods

        public void LoadUnit(int unitModelId, bool dead)
        {
            // A dead monster starts in InstantDeath and skips the death animation.
            AnimationState.Set(dead ? (int)MonsterAnimationStates.InstantDeath : (int)MonsterAnimationStates.Idle);

            // A changed id is signalled through UnitModelId. When the id is unchanged,
            // UnitLoadTrigger is toggled so the view still gets a load signal.
            var unitIdNotChanged = !UnitModelId.Set(unitModelId);

            if (unitIdNotChanged)
                UnitLoadTrigger.Set(!UnitLoadTrigger);
        }

        public void Hit(double currentHp, double damage, double points)
        {
            // Zero damage counts as a miss, and no other property changes.
            if (MathHelper.IsZero(damage))
            {
                Miss();
                return;
            }

            var dragonIsDead = MathHelper.IsZero(currentHp);

            // Zero health gives Death. Otherwise the state alternates between Hit1 and Hit2, so
            // two hits in a row give different values.
            var monsterAnimState = dragonIsDead ? MonsterAnimationStates.Death : AnimationState.Value != (int)MonsterAnimationStates.Hit1 ? MonsterAnimationStates.Hit1 : MonsterAnimationStates.Hit2;

            Damage.Set((int)damage);
            Points.Set((int)points);
            AnimationState.Set((int)monsterAnimState);
            AnimationTrigger.Set();

            // CriticalTrigger fires only when damage is 40, compared by passing the difference to
            // IsZero.
            if (MathHelper.IsZero(damage - 40))
                CriticalTrigger.Set();
        }

        public void Miss()
        {
            MissTrigger.Set();
        }

        public void SetDragonAnimationState(UserReadGuard user)
        {
            // An active dragon shows Attack, an inactive one shows Hit.
            AnimationState.Set(user.Dragon.IsActive()
                                   ? (int)DragonAnimationStates.Attack
                                   : (int)DragonAnimationStates.Hit);
        }

        #endregion
    }
}
