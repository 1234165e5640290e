/*
 * View model for one required-technology entry. Set looks up the technology type in static
 * alliance city data by id, then publishes the type's name together with the requested level and
 * an is-last flag.
 */
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Forms.AllianceCity
{
    public class AllianceCityRequiredTechnologyContext : SimpleContext, ISettableContext<AllianceCityRequiredTechnologyContext.State>
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public readonly StringProperty Name = new StringProperty();
        public readonly IntProperty Level = new IntProperty();
        public readonly IntProperty TechTypeId = new IntProperty();
        public readonly BoolProperty IsLast = new BoolProperty();


        public void Set(State state)
        {
            var type = StaticData.Current.AllianceCityData.GetTechnologyType(state.TechTypeId);
            // When the id matches no type, the error is logged and none of the four properties
            // change, so they keep whatever an earlier Set left in them.
            if (type == null)
            {
                Log.Error($"{nameof(type)} is null");
                return;
            }

            IsLast.Set(state.IsLast);
            Name.Set(type.Name);
            TechTypeId.Set(state.TechTypeId);
            Level.Set(state.Level);
        }

        public class State
        {
            public int TechTypeId;
            public int Level;
            public bool IsLast;
        }
    }
}
