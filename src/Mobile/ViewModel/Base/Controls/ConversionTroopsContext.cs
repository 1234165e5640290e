/*
 * Builds the troop list for an emitter's conversion tab. It filters troops by kind, groups and
 * orders them, and shows whether the user's alliance rank may use antigen. Set replaces the base
 * Set and rebuilds everything, with items created as ResettableTroopItemContext. Two overridden
 * hooks give each group's mutation state and header text from the emitter tower's level, its
 * antigen amount and the antigen permission.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Locations;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Forms.TroopsInfo.TroopItem;
using Assets.Mobile.ViewModel.Base.Forms.TroopsInfo.TroopsClassification;

namespace Assets.Mobile.ViewModel.Base.Controls
{
    public class ConversionTroopsContext : TroopsContext
    {
        public readonly BoolProperty HasPermissions = new BoolProperty();

        public ConversionTroopsContext()
        {
        }

        public override void Set(UserReadGuard user, Dictionary<SceneObjectType, TroopsCount> troops, Params data)
        {
            //clear & refill data
            data.KindIdTypes = ValidateKindIdTypes(data.KindIdTypes);
            // Filtering happens after the kinds are validated, so groups and the empty check only
            // see the requested kinds.
            troops = FilterTroopsByRequiredKindId(troops, data.KindIdTypes);
            var troopsGroupParams = GetTroopsGroupParamsList(user, troops, data);
            // Ascending order is taken as the reverse of the order GetTroopsGroupParamsList
            // returns.
            troopsGroupParams = data.AscendingSorting ? troopsGroupParams.Reverse() : troopsGroupParams;

            TroopsGroupsList.Set(user, troopsGroupParams);

            // Uses the same rank permission check as GetTroopMutationType.
            HasPermissions.Set(user.Alliance.Permissions.HasPermission(user.Alliance.CurrentMember.RankId, AlliancePermissionType.Antigen));

            TroopsList.GetSetter(GetTroopsParamsWithUiSettings(user, GetTroopsParametersList(), data).ToList())
                .Set<ResettableTroopItemContext>(user);

            SetTroopsCallbacks(TroopsList, data.OnChangeCountAction, data.OnChangeSelectionAction);

            // Judged on the filtered troops, so a kind filter alone can empty the list.
            IsEmpty.Set(troops == null || !troops.Any());
            EmptyText.Set(GetEmptyText(data));
        }

        protected override TroopMutationType GetTroopMutationType(UserReadGuard user, Location emitter, TroopsGroupId groupId)
        {
            // Without an emitter or tower data the result is None, which is different from
            // Forbidden.
            if (emitter == null || emitter.GameData.TowerData == null)
            {
                return TroopMutationType.None;
            }

            var hasPermissions = user.Alliance.Permissions.HasPermission(user.Alliance.CurrentMember.RankId, AlliancePermissionType.Antigen);
            var level = emitter.GameData.TowerData.Level;

            // Antigen within double.Epsilon of zero counts as none, and so does a missing
            // permission; either one forbids mutation.
            if (Math.Abs(emitter.GameData.TowerData.Antigen) < double.Epsilon || !hasPermissions)
            {
                // not has antigen
                return TroopMutationType.Forbidden;
            }

            var levelRequired = user.Troops.GetRequiredLevelForMutation(groupId);       
            // Level 1 never allows conversion, even if the required level is 1. With required 3,
            // level 2 is Forbidden and level 3 is Allowed.
            return level != 1 && level >= levelRequired
                ? TroopMutationType.Allowed : TroopMutationType.Forbidden;
        }

        protected override string GetHeaderText(UserReadGuard user, TroopsLocationType locationType,
            Location emitter = null, TroopsGroupId? groupId = null)
        {
            // No header without an emitter, tower data or group.
            if (emitter == null || emitter.GameData.TowerData == null || !groupId.HasValue)
            {
                return string.Empty;
            }

            var levelRequired = user.Troops.GetRequiredLevelForMutation(groupId.Value);          
            var message = string.Format(Localizer.Instance.Localize("forms-emitter-convertionTab-requiredEmitterLevel"), levelRequired);

            // The message shows only below the required level. Example: required 3 and tower level
            // 2 gives the message with 3.
            return emitter.GameData.TowerData.Level >= levelRequired
                 ? string.Empty : message;
        }
    }
}
