/*
 * Cancels a dragon ability improvement that is in progress, within a configured number of minutes
 * of its start. Validate resolves the ability, checks that improvement has started and that the
 * window is still open, and keeps it in _ability. PreEdit removes a level-0 ability outright and
 * otherwise clears its construction times, saving the old times. Edit adds the server's
 * compensation, and Undo puts the ability back or restores its times.
 */
using System;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Dragon.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Dragon.Commands
{
    public class CancelImproveAbilityCmd : UserEditCmd<CancelImproveAbilityCmd.Input,
        CancelImproveAbilityCmd.Output>
    {
        /// <summary>
        /// Resolved in Validate and then shared by PreEdit and Undo.
        /// </summary>
        private Ability _ability;

        private DateTime _prevStartTime;
        private DateTime _prevFinishTime;

        public CancelImproveAbilityCmd(int abilityTypeId)
        {
            Init("Dragon.CancelImproveAbility", new Input { AbilityTypeId = abilityTypeId });
        }

        protected override void Validate(UserReadGuard user, Input input)
        {
            AbilityType abilityType = StaticData.Current.DragonAbilitiesData.GetAbilityType(input.AbilityTypeId);
            if (abilityType == null)
            {
                throw new ClientLogicException(ErrorCode.Generic_InvalidObjectType, "Invalid ability type");
            }

            _ability = user.Dragon.GetAbility(input.AbilityTypeId);
            if (_ability == null)
            {
                throw new ClientLogicException(ErrorCode.Generic_ObjectNotFound, "Object not found");
            }

            if (_ability.AbilityType.Id != input.AbilityTypeId)
            {
                throw new ClientLogicException(ErrorCode.Generic_ObjectNotFound, "Invalid object type");
            }

            DateTime? startTime = _ability.ConstructionInfo.ConstructionStartTime;
            if (!startTime.HasValue)
            {
                throw new ClientLogicException(ErrorCode.DragonAbility_AbilityImprovementNotInProgress,
                    "Ability improvement not in progress");
            }

            // Minutes since the start must be strictly below the setting. With a setting of 5, a
            // start 4.5 minutes ago is allowed and one 5 minutes ago is rejected.
            double minutes =
                (user.Normalization.Time - _ability.ConstructionInfo.ConstructionStartTime.Value).TotalMinutes;
            if (minutes >= AppModel.Settings.Features.Dragon.AbilityCancellationPerionInMinutes)
            {
                throw new ClientLogicException(ErrorCode.Cancel_CancellationPeriodIsOver,
                    "Cancellation period is over");
            }
        }

        protected override void PreEdit(UserEditGuard user, Input input)
        {
            // The start time is known to exist from Validate; both times are kept for Undo.
            _prevStartTime = _ability.ConstructionInfo.ConstructionStartTime.Value;
            _prevFinishTime = _ability.ConstructionInfo.ConstructionFinishTime.Value;

            // A level-0 ability is removed from the dragon, while a higher-level one stays at its
            // level with construction times cleared.
            if (_ability.ConstructionInfo.Level == 0)
            {
                user.Dragon.RemoveAbility(_ability);
            }
            else
            {
                _ability.ConstructionInfo.ConstructionStartTime = null;
                _ability.ConstructionInfo.ConstructionFinishTime = null;
            }

            user.Dragon.OnChanged.Enqueue();
        }

        protected override void Edit(UserEditGuard user, Input input, Output output)
        {
            // CompensationOld is added to dragon Points. Compensation, when sent, is added as
            // dragon resources.
            user.Dragon.Points += output.CompensationOld;
            if (output.Compensation != null)
            {
                user.Dragon.AddResources(output.Compensation);
            }

            user.Dragon.OnChanged.Enqueue();
        }

        protected override bool Undo(UserEditGuard user, Input input)
        {
            // Branches on the same level check as PreEdit, so a removed ability is added back and
            // any other gets its saved times.
            if (_ability.ConstructionInfo.Level == 0)
            {
                user.Dragon.AddAbility(_ability);
            }
            else
            {
                _ability.ConstructionInfo.ConstructionStartTime = _prevStartTime;
                _ability.ConstructionInfo.ConstructionFinishTime = _prevFinishTime;
            }

            user.Dragon.OnChanged.Enqueue();
            return false;
        }

        public class Input
        {
            [JsonAttribute("a")] public int AbilityTypeId;
        }

        public class Output
        {
            [JsonAttribute("c")] public double CompensationOld;

            /**
             * Компенсация НИ + IR (от отмены улучшения способности) 
             */
            [JsonAttribute("o")]
            public AbilityImprovementPrice Compensation;
        }
    }
}
