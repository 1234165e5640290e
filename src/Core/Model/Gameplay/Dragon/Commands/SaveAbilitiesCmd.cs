/*
 * Replaces the dragon's selected abilities with the given ability ids, each paired with that
 * ability's level at the moment of selection. Validate enforces the VIP cap, the optional total
 * cap and the rule that no activation is still running. PreEdit keeps the previous dictionary so
 * that Undo can put it back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Dragon.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Network.GameServer;
using Json;
using Void = Assets.Core.Model.Network.GameServer.Void;

namespace Assets.Core.Model.Gameplay.Dragon.Commands
{
    public class SaveAbilitiesCmd : UserEditCmd<SaveAbilitiesCmd.Input, Void>
    {
        private Dictionary<int, int> _oldAbilities;

        public SaveAbilitiesCmd(List<int> abilitiesIds)
        {
            Init("Dragon.SaveAbilities", new Input { AbilitiesIds = abilitiesIds });
        }

        protected override void Validate(UserReadGuard user, Input input)
        {
            // Counts only ids whose static type is in the Vip group. The general count limit below
            // applies only when ActiveAbilitiesLimitEnabled is set.
            if (input.AbilitiesIds.Count(IsVipAbility) > AppModel.Settings.Features.Dragon.MaxActiveVipAbilitiesCount)
                throw new ClientLogicException(ErrorCode.DragonActication_ActiveVipAbilitiesLimitReached, "Active vip abilities limit reached");
            if (AppModel.Settings.Features.Dragon.ActiveAbilitiesLimitEnabled && input.AbilitiesIds.Count > user.Dragon.MaxActiveAbilitites)
                throw new ClientLogicException(ErrorCode.DragonActication_ActiveAbilitiesLimitReached, "Active abilities limit reached");
            if (user.Dragon.ActivationFinishTime != null && user.Dragon.ActivationFinishTime > user.Normalization.Time)
                throw new ClientLogicException(ErrorCode.DragonActication_AlreadyActivated, "User can not activate abilities while ability expiration time did not pass");
        }

        protected override void PreEdit(UserEditGuard user, Input input)
        {
            _oldAbilities = user.Dragon.SelectedAbilitiesLevelById;
            // A new dictionary replaces the old one instead of editing it, so the reference kept
            // in _oldAbilities stays unchanged for Undo. Duplicate ids make ToDictionary throw
            // ArgumentException.
            user.Dragon.SelectedAbilitiesLevelById = input.AbilitiesIds.ToDictionary(x => x, x => user.Dragon.GetAbility(x).ConstructionInfo.Level);
        }

        protected override bool Undo(UserEditGuard user, Input input)
        {
            user.Dragon.SelectedAbilitiesLevelById = _oldAbilities;
            return false;
        }

        private static bool IsVipAbility(int abilityId)
        {
            var abilityType = StaticData.Current.DragonAbilitiesData.GetAbilityType(abilityId);
            return abilityType.GroupId == AbilityGroupId.Vip;
        }

        public class Input
        {
            [Json.JsonAttribute("i")]
            public List<int> AbilitiesIds;
        }
    }
}
