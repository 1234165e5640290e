/*
 * Base for commands that resolve social users and then load their notes. LoadNotes starts a
 * user-notes request; when it succeeds it collects the alliance ids of those notes that are not
 * already in AppModel.AllianceNotes and fetches them as well. On the success path OnOk runs once,
 * either after the user notes or after the alliance notes. A failure in either request reaches
 * OnError with its fault. Subclasses supply OnOk and OnError and decide what to do when LoadNotes
 * starts nothing.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Gameplay.Alliances.Notes;
using Assets.Core.Model.Gameplay.Login;
using Assets.Core.Model.Gameplay.Users.Notes;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.Model.Network.GameServer.Dto;

namespace Assets.Core.Model.Common.SocialInteraction
{
    public abstract class BaseGetUsersCmd : WrapperCmd
    {
        protected BaseGetUsersCmd(string commandName)
            : base(commandName)
        {
        }

        /// <summary>
        /// Returns false without sending anything when the app is inactive, the id array is empty,
        /// or there is no current cluster; in that case the caller must complete on its own. A true
        /// result means OnOk or OnError will be called later.
        /// </summary>
        protected bool LoadNotes(string[] userSocialIds)
        {
            if (!AppModel.IsActive)
                return false;
            if (userSocialIds.Length <= 0)
                return false;
            if (!AppModel.Auth.GetCurrentClusterId().HasValue)
                return false;

            new UserGetNotesCmd(userSocialIds, true).
                SwitchNotifierToSyncMode().
                IfOk(cmd =>
                     {
                         UserGetNotesCmd userGetNotesCmd = (UserGetNotesCmd)cmd;
                         UserGetNotesCmd.Output dto = userGetNotesCmd.Response.Dto;
                         // When GetAllianceNotes has started a second request, that request calls
                         // OnOk itself, so returning here keeps OnOk from running twice.
                         if (dto != null && GetAllianceNotes(dto.Notes)){
                             return;
                         }
                         OnOk();
                     }).
                IfError(c =>
                        {
                            OnError(c.Response.FaultDto);
                        }).
                Execute();
            return true;
        }

        private bool GetAllianceNotes( List<UserNote> loadedNotes){
            // The set removes duplicates: notes with alliances 5, 5 and 7, where 7 is already
            // cached, produce a request for {5} only.
            var allNames = new HashSet<long>();
            foreach (UserNote userNote in loadedNotes){
                if (userNote.AllianceId == null ||
                    AppModel.AllianceNotes.Contains(userNote.AllianceId.Value))
                    continue;
                allNames.Add(userNote.AllianceId.Value);
            }

            // False tells the caller that no request was started and it must finish itself.
            if (allNames.Count == 0)
                return false;

            new AllianceGetNotesCmd(allNames.ToList(), true).
                SwitchNotifierToSyncMode().
                IfOk(cmd =>
                     {
                         OnOk();
                     }).
                IfError(cmd =>
                        {
                            OnError(cmd.Response.FaultDto);
                        }).
                Execute();
            return true;
        }

        protected abstract void OnOk();
        protected abstract void OnError(FaultDto dto);
    }
}
