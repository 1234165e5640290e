/*
 * Fetches map contents for a rectangle through a block cache, in two forms: the full map with user
 * and location notes, and a towers map with towers and cities only. MapCmd runs on a thread pool
 * thread and first works out which blocks of the rectangle are not cached. With none missing it
 * answers from the cache; otherwise it requests only the missing blocks and stores the reply in
 * the note stores before building the result. Both paths then refresh the map size when the cache
 * asks for it and fetch notes for unknown alliances, each step handing over from its request's
 * callback. Subclasses supply how the result is read and which size command runs.
 */
using System.Collections.Generic;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Gameplay.Alliances.Notes;
using Assets.Core.Model.Gameplay.Locations.Notes;
using Assets.Core.Model.Gameplay.Users.Notes;
using Assets.Core.Model.Network.GameServer;
using Json;
using System.Threading;

namespace Assets.Core.Model.Gameplay.Map.Commands
{
    public class GetMapCmd : MapCmd
    {
        public GetMapCmd(MapRect rect)
            : base(rect, "GetMap", MapCacheTypeId.Map) { }

        protected override void SetResult()
        {
            // The result is built from the shared note stores, not the server reply, so it also
            // holds notes cached by earlier requests in this rectangle.
            var userNotes = AppModel.UserNotes.GetByMapRect(Dto);
            var locationNotes = AppModel.LocationNotes.GetByMapRect(Dto);

            var result = new MapOutput();
            result.UserNotes = userNotes;
            result.LocationNotes = locationNotes;
            result.MapSize = AppModel.Map.GetMapSize(CacheId);

            ResultDto = result;
        }

        protected override GameCmd<MapSizeOutput> CreateMapSizeCmd()
        {
            return new GetMapSizeCmd();
        }
    }

    public class GetTowersMapCmd : MapCmd
    {
        public GetTowersMapCmd(MapRect rect)
            : base(rect, "GetTowersMap", MapCacheTypeId.TowersMap) { }

        protected override void SetResult()
        {
            var locationNotes = AppModel.LocationNotes.GetTowersByMapRect(Dto);
            var citiesNotes = AppModel.LocationNotes.GetCitiesByMapRect(Dto);
            // Cities are appended to the tower list; UserNotes stays null, so only location
            // occupants are checked for unknown alliances.
            locationNotes.AddRange(citiesNotes);

            var result = new MapOutput();
            result.LocationNotes = locationNotes;
            result.MapSize = AppModel.Map.GetMapSize(CacheId);

            ResultDto = result;
        }

        protected override GameCmd<MapSizeOutput> CreateMapSizeCmd()
        {
            return new GetTowersMapSizeCmd();
        }
    }

    public abstract class MapCmd : WrapperCmd<MapRect, MapOutput>
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        protected readonly MapCacheTypeId CacheId;

        private readonly string _commandName;
        /// <summary>
        /// Set by TryLoadFromCache and reused by Start and UpdateCache, so the request asks for,
        /// and then marks as known, the same blocks.
        /// </summary>
        private List<MapPos> _unknownBlocks;

        protected abstract void SetResult();
        protected abstract GameCmd<MapSizeOutput> CreateMapSizeCmd();

        protected MapCmd(MapRect rect, string commandName, MapCacheTypeId cacheId)
            : base(commandName)
        {
            Dto = rect;
            _commandName = commandName;
            CacheId = cacheId;
        }

        public override void Execute()
        {
            Notifier.OnStarting();
            ThreadPool.QueueUserWorkItem(Start);
        }

        private void Start(object o)
        {
            // A fully cached rectangle skips OnRequestStart and the block request.
            if(TryLoadFromCache())return;

            Notifier.OnRequestStart();
            Log.InfoFormat("[{0}] start loading from server with Rect : {1}", Tag, Dto);
            var cmd = new RealMapCmd(_commandName, _unknownBlocks);

            cmd.SwitchNotifierToSyncMode().IfOk(gameCmd =>
                {
                    var specialCmd = (RealMapCmd)gameCmd;
                    // The cache is updated before SetResult because SetResult reads from the
                    // stores, not from the reply.
                    UpdateCache(specialCmd.Response.Dto);
                    SetResult();
                    // Each Try step returns true when its own callback will finish the command, so
                    // returning here prevents a second OnOk.
                    if(TryUpdateMapSize())return;
                    if(TryGetUnknownAlliances())return;
                    Notifier.OnOk();
                    Notifier.OnFinished();
                }).IfError(gameCmd =>
                {
                    FaultDto = gameCmd.Response.FaultDto;
                    Notifier.OnError();
                    Notifier.OnFinished();
                }).Execute();
        }

        private bool TryLoadFromCache()
        {
            _unknownBlocks = AppModel.Map.GetUnknownBlocks(Dto, CacheId);

            // An empty list, for a rectangle whose blocks were all fetched before, means the
            // result comes entirely from the cache.
            if (_unknownBlocks.Count == 0)
            {
                SetResult();
                if (TryUpdateMapSize()) return true;
                if (TryGetUnknownAlliances()) return true;
                Notifier.OnOk();
                Notifier.OnFinished();
                return true;
            }
            return false;
        }

        private bool TryUpdateMapSize()
        {
            if (AppModel.Map.IsMapSizeUpdateRequired(CacheId))
            {
                var cmd = CreateMapSizeCmd();

                cmd.SwitchNotifierToSyncMode().IfOk(gameCmd =>
                {
                    // Re-reads the size from AppModel.Map, where the size commands store it
                    // through SetMapInfo.
                    ResultDto.MapSize = AppModel.Map.GetMapSize(CacheId);
                    if (TryGetUnknownAlliances()) return;
                    Notifier.OnOk();
                    Notifier.OnFinished();
                }).IfError(gameCmd =>
                {
                    FaultDto = gameCmd.Response.FaultDto;
                    Notifier.OnError();
                    Notifier.OnFinished();
                }).Execute();
                return true;
            }
            return false;
        }

        private bool TryGetUnknownAlliances()
        {
            // Gathers alliance ids from user notes and from location occupants that
            // AppModel.AllianceNotes lacks; alliances already present are not requested.
            var ids = new List<long>();
            if (ResultDto.UserNotes != null)
            {
                foreach (var userNote in ResultDto.UserNotes)
                {
                    if (userNote.AllianceId != null && !AppModel.AllianceNotes.Contains(userNote.AllianceId.Value))
                    {
                        ids.Add(userNote.AllianceId.Value);
                    }
                }
            }
            if (ResultDto.LocationNotes != null)
            {
                foreach (var locationNote in ResultDto.LocationNotes)
                {
                    if (locationNote.OccupantAllianceId != null && !AppModel.AllianceNotes.Contains(locationNote.OccupantAllianceId.Value))
                    {
                        ids.Add(locationNote.OccupantAllianceId.Value);
                    }
                }
            }
            if (ids.Count > 0)
            {
                var cmd = new AllianceGetNotesCmd(ids, true);
                cmd.SwitchNotifierToSyncMode().IfOk(gameCmd =>
                {
                    Notifier.OnOk();
                    Notifier.OnFinished();
                }).IfError(gameCmd =>
                {
                    FaultDto = gameCmd.Response.FaultDto;
                    Notifier.OnError();
                    Notifier.OnFinished();
                }).Execute();
                return true;
            }
            return false;
        }

        private void UpdateCache(MapOutput dto)
        {
            // Marks the requested blocks as known for this cache type and merges the reply's user,
            // location and alliance notes into the shared stores.
            AppModel.Map.AddKnownBlocks(_unknownBlocks, CacheId);
            AppModel.UserNotes.Update(dto.UserNotes);
            AppModel.LocationNotes.Update(dto.LocationNotes);
            AppModel.AllianceNotes.Update(dto.AllianceNotes);
        }

        class RealMapCmd : GameCmd<Input, MapOutput>
        {
            public RealMapCmd(string commandName, List<MapPos> unknownBlocks)
            {
                Init(commandName, new Input { Blocks = unknownBlocks });
            }

            /// <summary>
            /// Nothing is stored here; MapCmd's callback takes the reply and passes it to
            /// UpdateCache.
            /// </summary>
            protected override void OnOk(MapOutput result)
            {  
            }
        }

        class Input
        {
            [Json("b")]
            public List<MapPos> Blocks;
        }
    }

    /// <summary>
    /// Map bounds and a missing rectangle returned by both size commands; the towers size command
    /// stores null in place of MissingRect.
    /// </summary>
    public class MapSizeOutput
    {
        [Json("m")]
        public MapRect MapSize;

        [Json("s")]
        public MapRect MissingRect;
    }

    public class GetMapSizeCmd : GameCmd<MapSizeOutput>
    {
        public GetMapSizeCmd()
        {
            Init("GetMapSize");
        }

        protected override void OnOk(MapSizeOutput result)
        {
            AppModel.Map.SetMapInfo(result.MapSize, result.MissingRect, MapCacheTypeId.Map);
        }
    }

    public class GetTowersMapSizeCmd : GameCmd<MapSizeOutput>
    {
        public GetTowersMapSizeCmd()
        {
            Init("GetTowersMapSize");
        }

        protected override void OnOk(MapSizeOutput result)
        {
            AppModel.Map.SetMapInfo(result.MapSize, null, MapCacheTypeId.TowersMap);
        }
    }
}
