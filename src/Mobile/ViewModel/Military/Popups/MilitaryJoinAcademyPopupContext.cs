/*
 * Offers the player an alliance academy to join. On enable it asks the server for matching
 * alliances based on the user's level and language. It keeps the first result that also exists in
 * the locally known alliance notes and fills name, member count and emblem from that note.
 * Accepting sends a join command and, on success, a respond command. Cancelling sends the respond
 * command with the opposite flag, and both paths close the popup.
 */
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay.Alliances.Commands; 
using Assets.Core.Model.Gameplay.Alliances.Notes;
using Assets.Core.Model.Common.Settings;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.Embassy.Emblem; 

namespace Assets.Mobile.ViewModel.Military.Popups
{
    public class MilitaryJoinAcademyPopupContext : PopupContext
    {
        /// <summary>
        /// Stays at its previous value, initially 0, when no search result matches a known alliance
        /// note.
        /// </summary>
        private long _allianceId;
        /// <summary>
        /// Null until SetAllianceParams finds the note; OnAcceptInvite does nothing while it is
        /// null.
        /// </summary>
        private AllianceNote _alliance;

        public readonly AllianceEmblemContext EmblemContext = new AllianceEmblemContext();
        public readonly BoolProperty JoinAllianceButtonLocked = new BoolProperty();
        public readonly StringProperty AllianceName = new StringProperty();
        public readonly LongProperty MembersCount = new LongProperty();

        protected override void OnEnabled()
        {
            LoadAlliance();
        }

        private void LoadAlliance()
        {
            int userLevel;
            // The level is copied out so the user guard is released before the command is built
            // and executed.
            using (var user = AppModel.ReadUserOrUseCurrent())
                userLevel = user.Experience.Level;

            new FindAppropriateAlliancesCmd(
                    userLevel,
                    LanguageHelper.GetLanguage(AppModel.GetCurrentCulture().Name),
                    0,
                    1)
                .IfOk(cmd =>
                {
                    var castCmd = (FindAppropriateAlliancesCmd) cmd;
                    // A missing command, response, payload or result list is handled as a
                    // cancelled invite, which also closes the popup.
                    if (castCmd == null || castCmd.Response.Dto == null || castCmd.Response.Dto.AllianceSearchItems == null)
                    {
                        OnCancelInvite();
                        return;
                    }
                    var allianceItem = castCmd.Response.Dto.AllianceSearchItems
                        .FirstOrDefault(i => i != null && AppModel.AllianceNotes.Contains(i.AllianceId));
                    if (allianceItem != null)
                        _allianceId = allianceItem.AllianceId;
                    SetAllianceParams();
                    
                }).Execute();
        }

        private void SetAllianceParams()
        {
            _alliance = AppModel.AllianceNotes[_allianceId];
            // Without a note the name, count and emblem keep their current values.
            if (_alliance == null)
                return;

            // Formats as the short name in brackets followed by the full name, e.g. "[ABC] Alpha
            // Bravo".
            AllianceName.Set(string.Format("[{0}] {1}", _alliance.ShortName, _alliance.Name));
            MembersCount.Set(_alliance.MembersCount);
            EmblemContext.Set(_alliance.Logo, _alliance.Id, _alliance.Name);
        }

        public void OnAcceptInvite()
        {
            if (_alliance == null)
                return;

            new AllianceJoinAcademyCmd(_alliance)
                .IfOk(cmd =>
                {
                    // The follow-up respond command is sent only after the join succeeds.
                    new AllianceRespondJoinAcademyCmd(false).Execute();
                })
                .Execute();
            // Closes at once, without waiting for the join command to complete.
            ClosePopup();
        }

        public void OnCancelInvite()
        {
            new AllianceRespondJoinAcademyCmd(true).Execute();
            ClosePopup();
        }
    }
}
