/*
 * Starts improving one dragon ability to its next level, adding the ability when the dragon lacks
 * it. Validate checks that no improvement is running, the level cap, the price and, for a new
 * ability, its prerequisites, and stores any ability it found. PreEdit creates the ability if
 * needed, stamps start and finish times and deducts a cloned price. Edit merges the returned
 * Output ability and schedules a local notification for its finish time. Undo clears the times or
 * removes the created ability, and refunds the price. The fields carry state from Validate to
 * PreEdit and from PreEdit to Undo.
 */
using System;
using System.Linq;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Core.Model.Gameplay.Dragon.Data;
using Assets.Core.Model.Gameplay.Normalization;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Dragon.Commands
{
    public class ImproveAbilityCmd : UserEditCmd<ImproveAbilityCmd.Input, ImproveAbilityCmd.Output>
    {
        private Ability _improvedAblility;
        private bool _created;
        private AbilityImprovementPrice _price;

        public ImproveAbilityCmd(int abilityTypeId)
        {
            Init("Dragon.ImproveAbility", new Input { AbilityTypeId = abilityTypeId });
        }

        protected override void Validate(UserReadGuard user, Input input)
        {
            // Only one improvement may run at a time across all of the dragon's abilities; any
            // ability with a start time blocks a new one.
            if (user.Dragon.Abilities.Any(s => s.ConstructionInfo.ConstructionStartTime.HasValue))
                throw new ClientLogicException(ErrorCode.DragonAbility_AbilityImprovementInProgress, "Ability improvement already in progress");

            var type = StaticData.Current.DragonAbilitiesData.GetAbilityType(input.AbilityTypeId);
            if (type == null) throw new ClientLogicException(ErrorCode.Generic_InvalidObjectType, "Invalid ability type");

            _improvedAblility = user.Dragon.GetAbility(input.AbilityTypeId);
            // An ability the dragon lacks counts as level 0. LevelInfos[level] prices the step
            // from that level to the next, so with three entries levels 0 to 2 can still improve
            // and level 3 is the cap.
            var currentLevel = _improvedAblility != null ? _improvedAblility.ConstructionInfo.Level : 0;
            if (_improvedAblility != null && currentLevel >= type.LevelInfos.Count)
                throw new ClientLogicException(ErrorCode.DragonAbility_MaximumLevelReached, "Ability maximum level reached");
            if (!user.Dragon.IsEnough(type.LevelInfos[currentLevel].ImprovementPrice))
                throw new ClientLogicException(ErrorCode.DragonAbility_NotEnoughAbilityPoints, "Not enough dragon points to improve Ability");

            if (_improvedAblility == null)
            {
                // Prerequisites are checked only when first acquiring the ability: each required
                // ability must exist at RequiredLevel or above. A null list means there are none.
                if (type.RequiredAbilities != null && type.RequiredAbilities.Any(rq =>
                {
                    var ability = user.Dragon.GetAbility(rq.AbilityTypeId);
                    return ability == null || ability.ConstructionInfo.Level < rq.RequiredLevel;
                })) throw new ClientLogicException(ErrorCode.DragonAbility_RequiredAbilityMissing, "Required ability missing");
            }
            else if ((currentLevel + 1) > _improvedAblility.AbilityType.LevelInfos.Count)
                throw new ClientLogicException(ErrorCode.DragonAbility_MaximumLevelReached, "Ability maximum level reached");
        }

        protected override void PreEdit(UserEditGuard user, Input input)
        {
            if (_improvedAblility == null)
            {
                _improvedAblility = new Ability
                {
                    TypeId = input.AbilityTypeId,
                    ConstructionInfo = new ConstructionObjInfo(),
                };
                _created = true;

                user.Dragon.AddAbility(_improvedAblility);
            }

            var type = _improvedAblility.AbilityType;
            var levelInfo = type.LevelInfos[_improvedAblility.ConstructionInfo.Level];
            // Cloned so that the refund in Undo works on its own copy, not on objects shared with
            // the static level data.
            _price = levelInfo.ImprovementPrice.Clone();

            var upgradeTime = user.Dragon.GetAbilityImprovementTime(levelInfo);
            var startTime = user.Normalization.Time;
            // Only the finish time passes through Normalizer.NormalizeTime; the start is the
            // normalization time as it stands.
            var finishTime = Normalizer.NormalizeTime(user.Normalization.Time.Add(upgradeTime));

            _improvedAblility.ConstructionInfo.ConstructionStartTime = startTime;
            _improvedAblility.ConstructionInfo.ConstructionFinishTime = finishTime;

            user.Dragon.SubstractResources(_price);
            user.Dragon.OnChanged.Enqueue();
        }

        protected override void Edit(UserEditGuard user, Input input, Output output)
        {
            // Copies the Output ability onto the local one, which also queues a dragon change when
            // the level differs.
            _improvedAblility.Update(user, output.Ability);
            user.Dragon.OnChanged.Enqueue();
            if (output.Ability.ConstructionInfo != null && output.Ability.ConstructionInfo.ConstructionFinishTime != null)
                AppModel.LocalNotifications.ScheduleAbility(input.AbilityTypeId, output.Ability.ConstructionInfo.ConstructionFinishTime.Value);
        }

        protected override bool Undo(UserEditGuard user, Input input)
        {
            // A created ability is removed entirely. An existing one keeps its level and only
            // loses its improvement times, which lifts the one-at-a-time block in Validate.
            if (_created) user.Dragon.RemoveAbility(_improvedAblility);
            else
            {
                _improvedAblility.ConstructionInfo.ConstructionStartTime = null;
                _improvedAblility.ConstructionInfo.ConstructionFinishTime = null;
            }

            user.Dragon.AddResources(_price);
            user.Dragon.OnChanged.Enqueue();
            return false;
        }

        public class Input
        {
            [Json.JsonAttribute("i")]
            public int AbilityTypeId;
        }

        public class Output
        {
            [Json.JsonAttribute("s")]
            public Ability Ability;
        }
    }
}
