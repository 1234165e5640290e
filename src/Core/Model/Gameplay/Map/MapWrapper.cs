using System;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Gameplay.Users.Data;

namespace Assets.Core.Model.Gameplay.Map
{
    /// <summary>
    /// Provides data from User class.
    /// </summary>
    public abstract class MapWrapperReadOnly
    {
        /// <summary>
        /// User gameplay data.
        /// </summary>
        protected UserGameData GameData;
        
        /// <summary>
        /// Raised when changing to map pos changed.
        /// </summary>
        public UserEvent OnChangingToMapPos = new UserEvent("MapWrapper.OnChangingToMapPos");
        
        /// <param name="user">User object, changing of user properties notifies data provider.</param>
        protected MapWrapperReadOnly(User user)
        {
            GameData = user.GameData.MustBeUpdatable();
        }

        /// <summary>
        /// Position to which user is changing, null if user is not changing.
        /// </summary>
        public MapPos ChangingToMapPos
        {
            get { return GameData.ChangingToMapPos; }
        }

        /// <summary>
        /// Current state of map.
        /// </summary>
        public MapStateId StateId
        {
            get { return GameData.MapStateId; }
        }

        public MapV2StateId V2State
        {
            get { return GameData.MapData == null ? MapV2StateId.Active : GameData.MapData.V2State; }
        }

        /// <summary>
        /// Last teleportation time.
        /// </summary>
        public DateTime? LastTeleportationTime
        {
            get { return GameData.MapData == null ? null : GameData.MapData.LastTeleportationTime; }
        }

        /// <summary>
        /// Random teleportation time.
        /// </summary>
        public DateTime? LastRandomTeleportationTime
        {
            get { return GameData.MapData == null ? null : GameData.MapData.LastRandomTeleportationTime; }
        }

        public TimeSpan? TimeToNextDirectTeleportation
        {
            get{
                if (LastTeleportationTime == null)
                    return null;
                var settings = AppModel.Settings.Features.SectorTeleportation.RegularTeleportationDelayDays;
                var delay = TimeSpan.FromDays(settings);
                return LastTeleportationTime.Value + delay - AppModel.ServerTime.UtcNow;
            }
        }

        public TimeSpan? TimeToNextRandomTeleportation
        {
            get
            {
                if (LastRandomTeleportationTime == null)
                    return null;
                var settings = AppModel.Settings.Features.SectorTeleportation.RandomTeleportationDelayDays;
                var delay = TimeSpan.FromDays(settings);
                return LastRandomTeleportationTime.Value + delay - AppModel.ServerTime.UtcNow;
            }
        }
    }

    /// <summary>
    /// Provides data from User class.
    /// </summary>
    public class MapWrapper : MapWrapperReadOnly
    {
        public MapWrapper(User user)
            : base(user)
        { }

        /// <summary>
        /// Position to which user is changing, null if user is not changing.
        /// </summary>
        public new MapPos ChangingToMapPos
        {
            get { return base.ChangingToMapPos; }
            set
            {
                this.GameData.ChangingToMapPos = value;
                OnChangingToMapPos.Enqueue();
            }
        }

        /// <summary>
        /// Current state of map.
        /// </summary>
        public new MapStateId StateId
        {
            get { return base.StateId; }
            set { this.GameData.MapStateId = value; }
        }

        public new MapV2StateId V2State
        {
            get { return base.V2State; }
            set
            {
                if (GameData.MapData == null)
                    GameData.MapData = new UserMapData();
                GameData.MapData.V2State = value;
            }
        }

        /// <summary>
        /// Last directed teleportation time; setting it creates the map data when the user has
        /// none yet.
        /// </summary>
        public new DateTime? LastTeleportationTime
        {
            get { return base.LastTeleportationTime; }
            set
            {
                if (GameData.MapData == null)
                    GameData.MapData = new UserMapData();
                GameData.MapData.LastTeleportationTime = value;
            }
        }

        /// <summary>
        /// Last random teleportation time; setting it creates the map data when the user has none
        /// yet.
        /// </summary>
        public new DateTime? LastRandomTeleportationTime
        {
            get { return base.LastRandomTeleportationTime; }
            set
            {
                if (GameData.MapData == null)
                    GameData.MapData = new UserMapData();
                GameData.MapData.LastRandomTeleportationTime = value;
            }
        }
    }
}
