/*
 * Carries out an effect's periodic troops action: Give sends the stored troops to the user as a
 * unit with the Return order and unloads it at once.
 */
using System;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.Model.Gameplay.Units.Payloads;
using Json;

namespace Assets.Core.Model.Gameplay.Effects.PeriodicActionsPolicies
{
    public class TroopsPeriodicActionPolicy : IPeriodicActionsPolicy
    {
        public string PolicyName { get { return "TroopsPeriodicActionPolicy"; } }

        public bool ExecutePeriodicAction(UserEditGuard user, EffectItem item, DateTime time)
        {
            var troopsAction = item.ActiveState.PeriodicEffectActionState.ActionInfo.TroopsAction;
            // Without a troops action, false is returned and nothing changes.
            if (troopsAction == null)
                return false;
            switch (troopsAction.ActionTypeId)
            {
                case EffectPeriodicActionTroops.TroopsActionTypeId.Give:
                    var troops = troopsAction.Troops;
                    var payload = new TroopsPayload {Order = Troops.TroopsOrderId.Return, Troops = troops};
                    var unit = user.Units.CreateUnit(user.Id, 0, MapObjectTypeId.UserOrLocation);
                    unit.SetPayload(payload);
                    user.Units.Unload(unit);
                    return true;
                // Any other id, including the enum default 0, throws with the user id and the
                // effect serialized to JSON.
                default:
                    throw new Exception(string.Format("Invalid TroopsActionTypeId found UserId: {0}, Effect:{1}", user.Id, item.ToJsonStr()));
            }
        }
    }
}
