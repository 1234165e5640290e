/*
 * Lists the alliance city technologies the user's alliance still lacks before a given technology
 * level can be reached. Set looks up that level's requirements in static data and keeps only those
 * not active at the required level. It then flags the last entry through IsLast.
 */
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Cities.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.AllianceCity;

namespace Assets.Mobile.ViewModel.Base.Popups
{
    public class AllianceCityRequiredTechnologiesPopupContext : PopupContext<AllianceCityRequiredTechnologiesPopupContext.State>
    {
        public class State
        {
            public int TechTypeId;
            public int Level;
        }

        public readonly StringProperty Name = new StringProperty();
        public readonly ContextList<AllianceCityRequiredTechnologyContext> Technologies = new ContextList<AllianceCityRequiredTechnologyContext>();

        public AllianceCityRequiredTechnologiesPopupContext()
        {            
        }

        protected override void Set()
        {
            var tech = StaticData.Current.AllianceCityData.GetTechnologyType(CurrentState.TechTypeId);
            // GetLevelInfo is called with Level - 1, so a Level of 3 reads entry 2. If it returns
            // null, the popup keeps its earlier Name and list.
            var levelInfo = tech.GetLevelInfo(CurrentState.Level - 1);
            if (levelInfo == null) return;

            Name.Set(tech.Name);

            using (UserReadGuard user = AppModel.ReadUserOrUseCurrent())
            {
                // A requirement is dropped once the alliance city has it active at the required
                // level.
                var reqs = (from req in levelInfo.RequiredCityTechnologies
                            where !user.Alliance.City.Technology.HasActiveTechnology(req.TypeId, req.Level)
                            select new AllianceCityRequiredTechnologyContext.State
                                {
                                    TechTypeId = req.TypeId,
                                    Level = req.Level,
                                }).ToList();

                // Only the final entry gets IsLast, and an empty list flags nothing.
                var last = reqs.LastOrDefault();
                if (last != null) last.IsLast = true;

                Technologies.Set(reqs);
            }

        }

    }
}
