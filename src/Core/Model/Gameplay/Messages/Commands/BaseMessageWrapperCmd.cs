/*
 * Base for message commands that may be answered from a local flag instead of the server. Execute
 * reports success at once when ResultCached is true. Otherwise it runs the request built by
 * CreateCommand and, on success, fetches missing notes for known users, alliances or locations
 * before reporting. Each path ends in OnOk or OnError, and both close the notifier with
 * OnFinished.
 */
using System.Linq;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.Model.Network.GameServer.Dto;

namespace Assets.Core.Model.Gameplay.Messages.Commands
{
    public abstract class BaseMessageWrapperCmd<TIn> : WrapperCmd
    {
        protected abstract MessageCmd<TIn> CreateCommand();

        protected abstract System.Boolean ResultCached();

        protected BaseMessageWrapperCmd(string commandName) : base(commandName)
        {
        }

        public override void Execute()
        {
            Notifier.OnStarting();

            // A cached result skips OnRequestStart and the request entirely.
            if (ResultCached())
            {
                OnOk();
                return;
            }

            Notifier.OnRequestStart();

            var cmd = CreateCommand();

            cmd.SwitchNotifierToSyncMode()
               .IfOk(innerCmd =>
                     {
                         // When a notes request was launched, its OnFinished callback reports the
                         // outcome, so OnOk must not also run here.
                         if (TryGetNotes())
                             return;

                         OnOk();
                     })
               .IfError(innerCmd => OnError(innerCmd.Response.FaultDto))
               .Execute();
        }

        /// <summary>
        /// Returns false when every known id already has notes, and true once a GetNotesCmd has
        /// been started. On errors, only the first FaultDto recorded is kept.
        /// </summary>
        protected System.Boolean TryGetNotes()
        {
            using (var user = AppModel.ReadUser())
            {
                var userIds     = user.KnownUsers.GetKnownUserIds().Where(userId => AppModel.UserNotes.Contains(userId) == false).ToList();
                var allianceIds = user.KnownUsers.GetKnownAllianceIds().Where(allianceId => AppModel.AllianceNotes.Contains(allianceId) == false).ToList();
                var towerIds    = user.KnownUsers.GetKnownLocationIds().Where(towerId => AppModel.LocationNotes.Contains(towerId) == false).ToList();

                if (userIds.Count <= 0 && allianceIds.Count <= 0 && towerIds.Count <= 0)
                    return false;

                var cmd = new GetNotesCmd(userIds, allianceIds, towerIds, false, true, true);

                cmd.SwitchNotifierToSyncMode()
                   .IfError(c =>
                            {
                                if (FaultDto == null)
                                {
                                    FaultDto = c.Response.FaultDto;
                                }
                            })
                   .IfFinished(OnFinished)
                   .Execute();

                return true;
            }
        }

        /// <summary>
        /// Reports success only when no fault was recorded during the notes request.
        /// </summary>
        protected void OnFinished()
        {
            if (FaultDto == null)
            {
                OnOk();
            }
            else
            {
                OnError(FaultDto);
            }
        }

        protected void OnOk()
        {
            Notifier.OnOk();
            Notifier.OnFinished();
        }

        protected void OnError(FaultDto dto)
        {
            FaultDto = dto;
            Notifier.OnError();
            Notifier.OnFinished();
        }
    }
}
