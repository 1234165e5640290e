/*
 * Fetches map notes for a rectangle, asking the server only when the tracked-map store builds a
 * request and otherwise serving from local data. Execute signals the start and moves the work to a
 * thread pool thread. From there a fixed chain runs: an optional server refresh, building the
 * result from the note stores, an optional map-size request and an optional request for unknown
 * notes. Each Try step returns true when it has taken over the call to Finish, so the caller
 * stops; false means the chain continues.
 */
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Locations.Notes;
using Assets.Core.Model.Gameplay.Map.Commands;
using Assets.Core.Model.Gameplay.Units.Notes;
using Assets.Core.Model.Gameplay.Users.Notes;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.Model.Network.GameServer.Dto;

namespace Assets.Core.Model.Gameplay.Map.Tracked.Commands
{
    /// <summary>
    /// Is used to get map blocks and notes in the specified rect.
    /// </summary>
    public class GetMapBlocksCmd : WrapperCmd<MapRect, MapOutput>
    {
        private const MapCacheTypeId CacheId = MapCacheTypeId.Map;

        /// <param name="rect">Rect to get.</param>
        public GetMapBlocksCmd(MapRect rect) : base("GetMapBlocks")
        {
            Dto = rect;
        }

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public override void Execute()
        {
            Notifier.OnStarting();
            System.Threading.ThreadPool.QueueUserWorkItem(Start);
        }

        private void Start(object obj)
        {
            MapRefreshInput input;
            if (TryLoadFromCache(out input))
                return;

            Notifier.OnRequestStart();
            Log.InfoFormat("[{0}] start loading from server with Rect : {1}", Tag, Dto);
            // The response Dto is passed to the tracked map here, since RealCmd.OnOk keeps
            // nothing.
            new RealCmd(input).SwitchNotifierToSyncMode().IfOk(cmd =>
            {
                var cmd_ = (RealCmd)cmd;
                if (cmd_.Response.Dto != null)
                    AppModel.TrackedMap.Process(cmd_.Response.Dto);
                SetMapResult();
                if (TryUpdateMapSize())
                    return;
                if (TryGetUnknownNotes())
                    return;
                Finish(null);

            }).IfError(cmd =>
            {
                Finish(cmd.Response.FaultDto);

            }).Execute();
        }

        private bool TryLoadFromCache(out MapRefreshInput input)
        {
            // A null input means nothing has to be requested, so the whole chain runs locally and
            // this method always reports that it handled the command.
            input = AppModel.TrackedMap.BuildAndTrack(Dto);
            if (input == null)
            {
                SetMapResult();
                if (TryUpdateMapSize())
                    return true;
                if (TryGetUnknownNotes())
                    return true;
                Finish(null);
                return true;
            }
            return false;
        }

        private bool TryUpdateMapSize()
        {
            if (!AppModel.Map.IsMapSizeUpdateRequired(CacheId))
            {
                // No size request is needed, so the cached size and missing rect are copied into
                // the result synchronously and the chain continues.
                ResultDto.MapSize = AppModel.Map.GetMapSize(CacheId);
                ResultDto.MissingRect = AppModel.Map.GetMapMissingRect(CacheId);
                return false;
            }

            var cmd = new GetMapSizeCmd();
            cmd.SwitchNotifierToSyncMode().IfOk(cmd_ =>
            {
                ResultDto.MapSize = AppModel.Map.GetMapSize(CacheId);
                ResultDto.MissingRect = AppModel.Map.GetMapMissingRect(CacheId);
                if (TryGetUnknownNotes())
                    return;
                Finish(null);

            }).IfError(cmd_ =>
            {
                Finish(cmd_.Response.FaultDto);

            }).Execute();
            // Returns true at once because the size request's callbacks now own the remaining
            // steps and the final Finish.
            return true;
        }

        private bool TryGetUnknownNotes()
        {
            // Reads the note lists set by SetMapResult, so that call must come first on every
            // path.
            var cmd = AppModel.TrackedMap.GetUnknownNotesCmd(
                ResultDto.UserNotes, 
                ResultDto.LocationNotes, 
                ResultDto.UnitNotes);

            if (cmd != null)
            {
                // The subcommand's FaultDto is handed to Finish, so its fault, if any, becomes
                // this command's outcome.
                cmd.SwitchNotifierToSyncMode().IfFinished(c => Finish(c.Response.FaultDto)).Execute();
                return true;
            }
            return false;
        }

        private void Finish(FaultDto faultDto)
        {
            // A null fault reports success; otherwise the fault is stored before OnError, and
            // OnFinished is raised in both cases.
            if (faultDto == null)
            {
                Notifier.OnOk();
                Notifier.OnFinished();
                return;
            }

            FaultDto = faultDto;
            Notifier.OnError();
            Notifier.OnFinished();
        }

        private void SetMapResult()
        {
            var map = new MapOutput
            {
                UserNotes = AppModel.UserNotes.GetByMapRect(Dto),
                LocationNotes = AppModel.LocationNotes.GetByMapRect(Dto),
                UnitNotes = AppModel.UnitNotes.GetByMapRect(Dto),
            };
            // Replaces ResultDto with a new object, so map size fields set before this call would
            // be lost; every path calls it before TryUpdateMapSize.
            ResultDto = map;
        }

        private class RealCmd : GameCmd<MapRefreshInput, MapRefreshOutput>
        {
            public RealCmd(MapRefreshInput input)
            {
                Init("GetMapBlocks", input);
            }

            protected override void OnOk(MapRefreshOutput output)
            {
                //Do not fill Dto
            }
        }
    }
}
