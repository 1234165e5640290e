using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.BuildingInfo;

namespace Assets.Mobile.ViewModel.Base.Forms.Bioreactor
{
    /// <summary>
    /// Bioreactor form: the building's info and one entry per resource conversion the static data
    /// offers, with the jobs that run. Opened without a state.
    /// </summary>
    public class BioreactorContext : FormContext
    {
        private const int BioreactorTypeId = 149;

        public readonly BuildingInfoTabContext BuildingInfo = new BuildingInfoTabContext(false);
        public readonly ContextList<BioreactorJobItemContext> Jobs = new ContextList<BioreactorJobItemContext>();

        protected override void Initialize(UserReadGuard user)
        {
            var building = user.Sector.GetBuildingByType(BioreactorTypeId);
            if (building == null)
                return;

            TitleText.Set(building.Type.Name);
            BuildingInfo.Set(new UserRef<SceneObject>(user, building), TitleText.Value);
        }

        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable(user.ResourcesConversion.ResourcesConversionJobChanged);
            // Time left and the resources at hand change with every tick.
            Subscriber.EnableOnNormalized(user);
        }

        protected override void Refresh(UserReadGuard user)
        {
            Jobs.Set(user, StaticData.Current.ResourcesConversionData.ConversionJobTypes);
        }

        protected override void RefreshOnNormalized(UserReadGuard user)
        {
            Refresh(user);
        }
    }
}
