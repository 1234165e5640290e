namespace Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers
{
    using System.Collections.Generic;
    using Core.Model;
    using Core.Model.Gameplay;
    using Core.Model.Gameplay.Common.SceneObjectTypes;
    using Core.Model.Gameplay.Locations;
    using Base.Controls;

    /// <summary>
    /// Публичный класс помощник, который помогает, получить 
    /// отфильтрованные данные о возможных юнитах для мутации в базе
    /// </summary>
    public static class TroopsInEmitterHelper
    {
        /// <summary>
        /// Возвращает доступных для мутации юнитов в базе
        /// </summary>
        /// <param name="user">Объект Guard'ящий класс юзера</param>
        /// <param name="emitter">Объект локации базы</param>
        public static Dictionary<SceneObjectType, TroopsCount> GetTroopsInEmitter(UserReadGuard user, Location emitter)
        {
            // A fresh empty map is returned when nothing is found, so callers never get null.
            var fakeResult = new Dictionary<SceneObjectType, TroopsCount> ();
            // Locations are addressed by negated id. GetMapPos and GetSendButtonVisibility read
            // the same convention back.
            var filter = new TroopsFilterHelper.FilterSettings
            {
                OwnerId = AppModel.UserId,
                TargetId = -emitter.Id,
                MapObjTypeId = Core.Model.Gameplay.Units.MapObjectTypeId.UserOrLocation
            };

            var troops = TroopsFilterHelper.GetFilteredTroops(user, TroopsFilterCategories.AllyUnitInEmitter, filter);

            // The mutation filter only runs on a non-empty set. The base's tower antigen decides
            // which units qualify.
            return troops.Count == 0 ? fakeResult : TroopsFilterHelper.GetAvailableForMutationTroops(troops, emitter.GameData.TowerData.Antigen);
        }
    }
}
