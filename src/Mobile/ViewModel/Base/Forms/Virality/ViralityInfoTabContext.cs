using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Forms.Virality
{
    /// <summary>
    /// What inviting friends brings: the invitations accepted and the invited friends who reached
    /// the reward level, the construction blocks earned by them and those still to earn, with the
    /// social connect panel. The block titles are shown in the virality form only.
    /// </summary>
    public class ViralityInfoTabContext : RefreshableContext
    {
        public readonly ConnectToFacebookControlContext ConnectControl = new ConnectToFacebookControlContext();
        public readonly BoolProperty ShowBlockTitles = new BoolProperty();
        public readonly IntProperty AcceptedInvitationsCount = new IntProperty();
        public readonly IntProperty ReachedLevelInvitationsCount = new IntProperty();
        public readonly IntProperty ConstructionBlocks = new IntProperty();
        public readonly IntProperty LeftConstructionBlocks = new IntProperty();

        public void SetBlockTitlesMode(bool showBlockTitles)
        {
            ShowBlockTitles.Set(showBlockTitles);
        }

        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable(AppModel.UserNotes.NotesChanged);
        }

        protected override void Refresh(UserReadGuard user)
        {
            // Without invitation data every count stays 0.
            var hasData = user.Invitation.HasData;
            AcceptedInvitationsCount.Set(hasData ? user.Invitation.AcceptedInvitations.Count : 0);
            ReachedLevelInvitationsCount.Set(hasData ? user.Invitation.ReachedLevelInvitations.Count : 0);
            ConstructionBlocks.Set(user.Invitation.ConstructionBlocks);
            LeftConstructionBlocks.Set(hasData ? user.Invitation.GetLeftConstructionBlocks() : 0);
        }
    }
}
