/*
 * Supplies one shared INormalizable for troop orders, created on first access and chosen by the
 * ClaimedTroopsOrdersEnabled shop feature setting: the pack-based one when it is on, the
 * order-based one otherwise.
 */
using Assets.Core.Model.Common;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Normalization;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Users;

namespace Assets.Core.Model.Gameplay.Troops
{
    public static class TroopsFactoryNormalizable
    {
        private static INormalizable _instance;
        private static readonly object SyncObject = new object();

        public static INormalizable Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock(SyncObject)
                    {
                        // The second check under the lock keeps two threads that both saw null
                        // from creating two instances. The setting is read only once, so later
                        // changes to it do not switch the instance.
                        if (_instance == null)
                        {
                            _instance = AppModel.Settings.Features.Shop.ClaimedTroopsOrdersEnabled
                                ? (INormalizable)new TroopsPackFactoryNormalizable()
                                : new TroopsOrderFactoryNormalizable();
                        }
                    }
                }
                return _instance;
            }
        }
    }
}
