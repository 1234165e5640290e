/*
 * Journal event applied to the member who asked for alliance help when another member responds. It
 * finds the target building, technology or inventory item by kind and id and moves both its
 * construction start and finish back by the boost seconds. It then records the responder on the
 * matching request, sets the request's expiry, and normalizes the user at the event's Time. Fields
 * are filled from JSON by their single-letter keys.
 */
using System;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Gameplay.Alliances.Help.Data;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Journal;
using Assets.Core.Model.Gameplay.Normalization;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Help.JournalEvents
{
    public class JUEventAllianceHelpRespondSceneObjectTarget : JEvent
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [JsonAttribute("b")]
        private Int64 _sceneObjectId;

        [JsonAttribute("k")]
        private UpgradableObjectKindId _upgradableObjectKindId;

        [JsonAttribute("s")]
        private Double _boostSeconds;

        [JsonAttribute("r")]
        private Int64 _requestId;

        [JsonAttribute("o")]
        private Int64 _originUserId;

        [JsonAttribute("m")]
        private Int32 _maxMembersAbleToRespond;

        #region Запрещаем конструктор по умолчанию для Json-сериализатора

        public JUEventAllianceHelpRespondSceneObjectTarget()
        {
        }

        #endregion

        public override void Apply(UserEditGuard user)
        {
            SceneObject so = null;
            // Any other kind leaves so null, which ends Apply below.
            switch (_upgradableObjectKindId)
            {
                case UpgradableObjectKindId.Building:
                    so = user.Sector.GetBuilding(_sceneObjectId);
                    break;
                case UpgradableObjectKindId.Technology:
                    so = user.Technologies[(Int32) _sceneObjectId];
                    break;
                case UpgradableObjectKindId.InventoryItem:
                    so = user.Inventory.GetInventoryItem(_sceneObjectId);
                    break;
            }
            // Apply stops without changes when the object is missing or not under construction, so
            // neither the times nor the request are touched.
            if (so == null || so.ConstructionInfo.ConstructionFinishTime == null ||
                so.ConstructionInfo.ConstructionStartTime == null)
                return;

            // Shifting both ends keeps the duration while moving completion earlier. For example,
            // a 600-second boost turns a finish due in 2 hours into one due in 1 hour 50 minutes.
            so.ConstructionInfo.ConstructionFinishTime =
                so.ConstructionInfo.ConstructionFinishTime.Value.AddSeconds(-_boostSeconds);
            so.ConstructionInfo.ConstructionStartTime =
                so.ConstructionInfo.ConstructionStartTime.Value.AddSeconds(-_boostSeconds);

            // The object has already been boosted at this point, so a missing request is only
            // logged and the boost stays applied.
            UserAllianceHelpRequest request = user.Alliance.Help.GetUserRequest(_requestId, false);
            if (request == null)
            {
                Log.ErrorFormat(
                    "Alliance help response ({0}) rejected in target journal event - request is not found\r\n  UserId: {1}, ObjId = {2}, BoostSeconds: {3}, RequestId: {4}",
                    _upgradableObjectKindId, user.Id, _sceneObjectId, _boostSeconds, _requestId);
                return;
            }
            request.RespondedUserIds.Add(_originUserId);
            request.ResponsesCount++;
            // Once responses reach the cap, the request expires at the event's Time; otherwise it
            // lasts until the boosted finish. For example, with a cap of 5, the fifth response
            // ends it immediately.
            request.ValidTill = request.ResponsesCount >= _maxMembersAbleToRespond
                                    ? Time
                                    : so.ConstructionInfo.ConstructionFinishTime.Value;

            Normalizer.Normalize(user, Time);

            user.Notifications.AllianceHelpRequestResponded();

            user.Alliance.Help.OnChanged.Enqueue();
        }
    }
}
