using System.Linq;
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.Radar;

namespace Assets.Mobile.ViewModel.Base.Popups
{
    /// <summary>
    /// A level-up mission of the story map: its level and state and, while the level's raid
    /// location exists, that location with its attack actions.
    /// </summary>
    public class LevelUpMissionContext : PopupContextRefreshable<LevelUpMissionContext.State>
    {
        public class State
        {
            public int Level;
            public StoryMapItemContext.MapItemState ItemState;
        }

        public readonly IntProperty Level = new IntProperty();
        public readonly IntProperty ItemState = new IntProperty();
        public readonly BoolProperty HasLocation = new BoolProperty();
        public readonly RaidLocationContext Location = new RaidLocationContext();

        protected override bool NullableState
        {
            get { return false; }
        }

        protected override void Set()
        {
            Level.Set(CurrentState.Level);
            ItemState.Set((int) CurrentState.ItemState);
        }

        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable(user.Raids.LocationChanged);
        }

        protected override void Refresh(UserReadGuard user)
        {
            // The same location the map point looks at: the first one of the mission's level.
            var locations = user.Raids.Locations;
            var location = locations == null ? null : locations.FirstOrDefault(l => l.Level == CurrentState.Level);

            HasLocation.Set(location != null);
            if (location != null)
                Location.Set(user, location);
        }
    }
}
