/*
 * Completes a dragon ability upgrade. It raises the ability's level, clears its construction
 * times, and queues level-changed and construction-finished notifications. When the ability type
 * resolves, a SlotOpen effect adds one active-ability slot up to the configured maximum. Selected
 * abilities are then refreshed, a global event is raised and dragon listeners are notified. A
 * missing type is logged, and everything after the level change is skipped.
 */
using System;
using Assets.Core.Model.Gameplay.Dragon.Data;

namespace Assets.Core.Model.Gameplay.Normalization
{
    public class NEventAbilityFinished : NEvent
    {
        private readonly Ability _ability;

        public NEventAbilityFinished(Ability ability, DateTime time)
            : base(time)
        {
            _ability = ability;
        }

        protected override void PostProcess(UserEditGuard user, DateTime fromTime)
        {
            _ability.ConstructionInfo.Level++;
            _ability.ConstructionInfo.ConstructionStartTime = null;
            _ability.ConstructionInfo.ConstructionFinishTime = null;
            _ability.ConstructionInfo.Constructable.OnLevelChanged.Enqueue();
            _ability.ConstructionInfo.Constructable.OnConstructionFinished.Enqueue();

            var abilityType = _ability.AbilityType;
            if (abilityType == null)
            {
                Log.ErrorFormat("Ability type {0} not found", _ability.TypeId);
                return;
            }

            var abilityEffectTypeId = abilityType.EffectTypeId;
            if (abilityEffectTypeId == AbilityEffectTypeId.SlotOpen)
            {
                // The cap stops repeated SlotOpen upgrades from adding slots once
                // MaxActiveAbilitiesCount is reached.
                if (user.Dragon.MaxActiveAbilitites < AppModel.Settings.Features.Dragon.MaxActiveAbilitiesCount)
                {
                    user.Dragon.MaxActiveAbilitites += 1;
                }
            }

            user.Dragon.UpdateSelectedAbilities();

            user.GlobalEvents.DragonAbilityFinished(_ability);
            user.Dragon.OnChanged.Enqueue();
        }
    }
}
