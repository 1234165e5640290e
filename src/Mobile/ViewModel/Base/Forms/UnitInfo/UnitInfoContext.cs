namespace Assets.Mobile.ViewModel.Base.Forms.UnitInfo
{
    using Assets.Core.Model.Gameplay;
    using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
    using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
    using Assets.Core.Model.Gameplay.Locations;
    using Assets.Core.ViewModel.Common.Contextes;
    using Assets.Core.ViewModel.Common.Contextes.Core;
    using Assets.Mobile.ViewModel.Base.Controls;

    /// <summary>
    /// Info form of one troop type: its description, battle parameters and what is still missing
    /// to get it from the place it was opened from.
    /// </summary>
    public class UnitInfoContext : FormContext<UnitInfoContext.State>
    {
        /// <summary>
        /// Where the form was opened from; it decides the purchase checks and the training time.
        /// </summary>
        public enum UnitSource
        {
            Default,
            BlackMarket,
            Quest,
            NonBuyingSource,
            Army,
            Shop,
            Production,
            ArtefactForge
        }

        public enum UnitInfoFormMode
        {
            CanBuy,
            SomeMissing,
            DayPurchaseLimitReached
        }

        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty Description = new StringProperty();
        public readonly IntProperty UnitTypeId = new IntProperty();
        public readonly IntProperty Mode = new IntProperty();
        public readonly UnitParametersContext Parameters = new UnitParametersContext();
        public readonly UnitRequiredObjectsContext RequiredObjects = new UnitRequiredObjectsContext();

        protected override void Subscribe(UserReadGuard user)
        {
            // New technologies and levels change what is still missing.
            Subscriber.Enable(user.Experience.OnChanged);
            Subscriber.Enable(user.Technologies.OnChanged);
        }

        protected override void Refresh(UserReadGuard user)
        {
            CheckEmptyState();
            var type = CurrentState.UnitType;
            if (type == null || type.TroopsInfo == null)
                return;

            TitleText.Set(type.Name);
            Name.Set(type.Name);
            Description.Set(type.Description);
            UnitTypeId.Set(type.Id);

            // Training time is based on the level-1 construction seconds; types that are not sold
            // have none.
            var trainingTime = type.SaleableInfo != null ? type.SaleableInfo.GetLevelInfo(1).ConstructionSeconds : 0;
            Parameters.Set(user, type, trainingTime, CurrentState.Source, CurrentState.ManagerType, CurrentState.BuildingLevelInfo, CurrentState.EmitterRef);

            RequiredObjects.Set(user, type, CurrentState.Source);
            Mode.Set((int) RequiredObjects.Mode);
        }

        public class State
        {
            public SceneObjectType UnitType;
            public UnitSource Source;
            public BuildingLevelInfo BuildingLevelInfo;
            public TroopsOwnerType ManagerType;
            public UserRef<Location> EmitterRef;

            public State()
            {
            }

            public State(SceneObjectType unitType, UnitSource source = UnitSource.Default, BuildingLevelInfo buildingLevelInfo = null,
                TroopsOwnerType managerType = TroopsOwnerType.Own, UserRef<Location> emitterRef = default(UserRef<Location>))
            {
                UnitType = unitType;
                Source = source;
                BuildingLevelInfo = buildingLevelInfo;
                ManagerType = managerType;
                EmitterRef = emitterRef;
            }
        }
    }
}
