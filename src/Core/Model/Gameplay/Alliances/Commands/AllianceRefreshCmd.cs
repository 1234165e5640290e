/*
 * Refreshes alliance data from the server with HTTP failover disabled and no analytics category.
 * In OnFinished, queued temporary help responses are processed inside a user edit. Any exception
 * there is logged rather than rethrown. Errors are logged as warnings unless the command was
 * explicitly aborted.
 */
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Common.Analytics;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.Model.Network.GameServer.Dto;
using Assets.Core.Model.Network.HttpServer.Failover;

namespace Assets.Core.Model.Gameplay.Alliances.Commands
{
    public class AllianceRefreshCmd : AllianceCmd
    {
        public AllianceRefreshCmd()
        {
            EventCategory = EventCategory.None;
            SetFailover(HttpFailover.Disabled);
            
            Init("Alliance.Refresh");
        }

        static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected override void OnFinished()
        {
            try
            {
                using (var user = AppModel.EditUser())
                {
                    user.Alliance.Help.ProcessTemporaryResponses();
                }
            }
            catch (System.Exception ex)
            {
                // Catching here stops a failure while processing help responses from escaping the
                // finish handling.
                Log.Error("Error on command finish", ex);
            }
        }

        protected override void OnError(FaultDto faultDto)
        {
            // Explicit aborts are skipped so that a deliberate cancel writes no warning.
            if (!ExplicitlyAborted)
            {
                Log.WarnFormat("{0}: ERROR, FaultDto - {1}\n{2}/{3}", 
                    Request.Tag, Response.FaultDto.ToString(),
                    GameServerConnectionStatus.ErrorsInRaw, 3);
            }
        }
    }
}
