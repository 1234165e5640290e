using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Gameplay.Locations;
using Assets.Core.Model.Gameplay.Locations.Notes;
using Assets.Core.Model.Gameplay.Users.Notes;
using Assets.Core.Model.Network.GameServer;

namespace Assets.Core.Model.Gameplay.Map.Commands
{
    /// <summary>
    /// Server command "GetRadarLocations": the locations the user's radar sees, with the users
    /// that hold them. The user's location wrapper keeps the ids of the last answer; while the
    /// radar level is the same and the answer is younger than LocationWrapperReadOnly.UpdateTimeOut,
    /// the answer is rebuilt from the note caches instead (ResponseFromCache), and the caller may
    /// refresh those notes by id.
    /// </summary>
    public class GetRadarLocationsCmd : GameCmd<MapOutput>
    {
        public GetRadarLocationsCmd()
        {
            Init("GetRadarLocations");
        }

        /// <summary>
        /// True when the answer was rebuilt from the caches and no request was sent.
        /// </summary>
        public bool ResponseFromCache { get; private set; }

        protected override bool OnStarting()
        {
            MapOutput cached = null;

            using (var user = AppModel.ReadUser())
            {
                var ids = user.Locations.CachedRadarLocationsIds;
                if (ids != null
                    && user.Locations.CachedRadarLevel == user.Sector.GetRadarLevel()
                    && AppModel.ServerTime.UtcNow - user.Locations.RadarLocationsLastUpdate < LocationWrapperReadOnly.UpdateTimeOut)
                {
                    cached = BuildFromCache(ids);
                }
            }

            // A location no longer in the note cache makes the cached answer incomplete, so the
            // radar is asked again.
            if (cached == null)
                return false;

            ResponseFromCache = true;
            Response.InitFromCache(cached);
            return true;
        }

        protected override void OnOk(MapOutput result)
        {
            if (result == null)
                return;

            using (var user = AppModel.EditUser())
            {
                user.Locations.UpdateRadarLocations(user.Sector.GetRadarLevel(), Normalize(result), ResponseFromCache);
            }
        }

        private static MapOutput BuildFromCache(List<long> ids)
        {
            List<LocationNote> locationNotes = AppModel.LocationNotes.GetByIds(ids);
            if (locationNotes.Count != ids.Count)
                return null;

            // The holders of the locations that are known; an unknown holder is left to the
            // caller's refresh.
            var userNotes = new List<UserNote>();
            foreach (long userId in locationNotes
                         .Where(n => n.OccupantUserId != null)
                         .Select(n => n.OccupantUserId.Value)
                         .Distinct())
            {
                UserNote userNote = AppModel.UserNotes[userId];
                if (userNote != null)
                    userNotes.Add(userNote);
            }

            return new MapOutput
            {
                LocationNotes = locationNotes,
                UserNotes = userNotes
            };
        }

        /// <summary>
        /// The server leaves out a kind of note it has none of; the wrapper reads both lists.
        /// </summary>
        private static MapOutput Normalize(MapOutput output)
        {
            if (output.LocationNotes == null)
                output.LocationNotes = new List<LocationNote>();
            if (output.UserNotes == null)
                output.UserNotes = new List<UserNote>();
            return output;
        }
    }
}
