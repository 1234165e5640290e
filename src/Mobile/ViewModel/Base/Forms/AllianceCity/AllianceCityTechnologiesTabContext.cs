/*
 * Tab-level view model for alliance city technologies. Initialize builds one item context per
 * technology type listed in static data and sets the maximum level from the number of city level
 * entries. Refresh runs when the city's change event, enabled in Subscribe, fires, and publishes
 * the city level, technology points and whether the user holds city permissions.
 */
using System.Linq;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Forms.AllianceCity
{
    public class AllianceCityTechnologiesTabContext : RefreshableContext
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public readonly IntProperty TechnologyPoints = new IntProperty();
        public readonly IntProperty Level = new IntProperty();
        public readonly IntProperty MaxLevel = new IntProperty();
        public readonly BoolProperty HasPermissions = new BoolProperty();
        public readonly ContextList<AllianceCityTechnologyItemContext> Technologies = new ContextList<AllianceCityTechnologyItemContext>();


        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable(user.Alliance.City.OnChanged);
        }

        protected override void Initialize(UserReadGuard user)
        {
            FillTechnologies();

            MaxLevel.Set(StaticData.Current.AllianceCityData.CityLevelInfos.Count);
        }

        protected override void Refresh(UserReadGuard user)
        {
            var city = user.Alliance.City;
            // A missing city logs an error and leaves the previous level, points and permission
            // values in place.
            if (city == null)
            {
                Log.Error("City is null");
                return;
            }

            Level.Set(user.Alliance.City.Level);
            TechnologyPoints.Set((int) city.Resources.TechPoints);
            HasPermissions.Set(city.HasCityPermissions());
        }

        private void FillTechnologies()
        {
            // Only type ids are passed in; each item implements ISettableContext<int> and takes
            // its id through its own Set.
            Technologies.Set(StaticData.Current.AllianceCityData.TechnologyTypes.Select(type => type.Id));
        }
    }
}
